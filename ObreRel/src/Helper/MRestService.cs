using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.Connectivity;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using ObreRel.Model;
using ObreRel.SQLite;

namespace ObreRel.Helper
{
    /// <summary>
    /// Posts requests to the company server (Utilities.API_URL + a relative "api/..." url). Every
    /// reply is the envelope {Success, Code, EnglishMessage, ArabicMessage, ServiceName, Data}; it
    /// is kept in fullresult after each call, whatever Success says.
    /// </summary>
    public class MRestService : IDisposable
    {
        /// <summary>
        /// Returned instead of a reply when the request could not reach the server.
        /// </summary>
        const string WeakConnection = "[weak connection]";

        HttpClient client;

        /// <summary>
        /// The access token of the signed-in user. It is static, so setting it once serves every
        /// instance; LogIn sets it from the returned user.
        /// </summary>
        public static string Token { get; set; }

        /// <summary>
        /// Envelope of the last request made by this instance.
        /// </summary>
        public DataServiceResponse fullresult { get; set; }

        /// <summary>
        /// Until a token is set, the stored user's access token is used (the app started with a
        /// user already logged in).
        /// </summary>
        public MRestService()
        {
            client = new HttpClient();
            if (string.IsNullOrEmpty(Token))
            {
                Token = Utilities.SQlLiteMobileUser.AccessToken;
            }
        }

        /// <summary>
        /// The device's own network state; the request itself reports a server that cannot be
        /// reached.
        /// </summary>
        public bool isConnectedToInternet
        {
            get { return CrossConnectivity.Current.IsConnected; }
        }

        /// <summary>
        /// JSON body of an object: its public property names become the JSON keys.
        /// </summary>
        public static HttpContent SerializeContent(object body)
        {
            return new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
        }

        public Task<string> MakePostRequestByHttpClient(string url, HttpContent content, bool needToken)
        {
            return MakePostRequestByHttpClient(url, content, isToken: needToken, IsClosedToken: true);
        }

        /// <summary>
        /// Posts content to API_URL + url, with the Token as bearer when isToken is true. Returns
        /// the envelope's Data text when IsClosedToken is true and Data is not empty, else the
        /// whole reply; "[weak connection]" when the server cannot be reached.
        /// </summary>
        public async Task<string> MakePostRequestByHttpClient(string url, HttpContent content, bool isToken = true, bool IsClosedToken = true)
        {
            string reply;
            try
            {
                var request = new HttpRequestMessage(HttpMethod.Post, Utilities.API_URL + url);
                request.Content = content;
                if (isToken && !string.IsNullOrEmpty(Token))
                {
                    request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", Token);
                }
                var response = await client.SendAsync(request);
                reply = await response.Content.ReadAsStringAsync();
            }
            catch (Exception ex) when (ex is HttpRequestException || ex is TaskCanceledException)
            {
                fullresult = new DataServiceResponse
                {
                    Success = false,
                    EnglishMessage = "weak connection",
                    ArabicMessage = "ضعف في الاتصال"
                };
                return WeakConnection;
            }
            return ReadEnvelope(reply, IsClosedToken);
        }

        /// <summary>
        /// Sets fullresult from the reply and picks what the caller gets back.
        /// </summary>
        string ReadEnvelope(string reply, bool dataOnly)
        {
            JObject envelope;
            try
            {
                envelope = JObject.Parse(reply);
            }
            catch (JsonException)
            {
                fullresult = new DataServiceResponse { Success = false, EnglishMessage = reply, ArabicMessage = reply };
                return reply;
            }
            fullresult = new DataServiceResponse
            {
                Success = envelope.Value<bool?>("Success") ?? false,
                EnglishMessage = envelope.Value<string>("EnglishMessage"),
                ArabicMessage = envelope.Value<string>("ArabicMessage")
            };
            var data = envelope["Data"]?.ToString();
            if (dataOnly && !string.IsNullOrEmpty(data))
            {
                return data;
            }
            return reply;
        }

        /// <summary>
        /// Logs in with phone and password. On success the returned user (with the password kept
        /// as StrPassword and the chosen language) replaces the stored SQLite user, and Token
        /// becomes its access token. State tells whether the server answered at all; fullresult
        /// whether it accepted the credentials.
        /// </summary>
        public async Task<LoginResult> LogIn(string phone, string password)
        {
            var logres = new LoginResult { Result = new List<SQlLiteMobileUser>() };
            var current = Utilities.SQlLiteMobileUser;
            var reply = await MakePostRequestByHttpClient("api/Company/Login", SerializeContent(new { MobileNumber = phone, Password = password, MobileKey = current.MobileKey, MobileType = current.MobileType }), true, false);
            if (reply == WeakConnection)
            {
                logres.State = REQUEST_STATUS.Failed;
                return logres;
            }
            logres.State = REQUEST_STATUS.Success;
            if (fullresult.Success)
            {
                var user = JObject.Parse(reply)["Data"].ToObject<SQlLiteMobileUser>();
                user.StrPassword = password;
                user.Language = current.Language;
                var sql = SQlLiteDataSource.SQlLiteDataSourceTon;
                var stored = sql.GetSQlLiteMobileUser();
                if (stored != null)
                {
                    sql.ClearMobileuser(stored);
                }
                sql.AddSQlLiteMobileUser(user);
                Utilities.SQlLiteMobileUser = user;
                Token = user.AccessToken;
                logres.Result.Add(user);
            }
            return logres;
        }

        /// <summary>
        /// Logs in again with the stored phone and password, which renews Token and the stored
        /// user.
        /// </summary>
        public async Task RefreshToken()
        {
            await LogIn(Utilities.SQlLiteMobileUser.PhoneNumber, Utilities.SQlLiteMobileUser.StrPassword);
        }

        /// <summary>
        /// Uploads a chat attachment as multipart form data (part "file" plus ChatID, MsgType and
        /// SendTo) to api/Chat/SendAttatch. The reply is read as MakePostRequestByHttpClient's:
        /// the Data text, the sent messages.
        /// </summary>
        public Task<string> SendAttatch(byte[] data, int chatId, string fileName, MsgType type, int sendTo)
        {
            var content = new MultipartFormDataContent();
            content.Add(new ByteArrayContent(data), "\"file\"", fileName);
            content.Add(new StringContent(chatId.ToString()), "ChatID");
            content.Add(new StringContent(((int)type).ToString()), "MsgType");
            content.Add(new StringContent(sendTo.ToString()), "SendTo");
            return MakePostRequestByHttpClient("api/Chat/SendAttatch", content, true, true);
        }

        /// <summary>
        /// Uploads one attachment of a task as multipart form data (part "file" plus TaskId and
        /// Filetype) to api/Company/UploadFiles.
        /// </summary>
        public Task<string> UploadFiles(byte[] data, int taskId, string fileName, string fileType)
        {
            var content = new MultipartFormDataContent();
            content.Add(new ByteArrayContent(data), "\"file\"", System.IO.Path.GetFileName(fileName));
            content.Add(new StringContent(taskId.ToString()), "TaskId");
            content.Add(new StringContent(fileType ?? ""), "Filetype");
            return MakePostRequestByHttpClient("api/Company/UploadFiles", content, true, true);
        }

        public void Dispose()
        {
            client.Dispose();
        }
    }

    /// <summary>
    /// What LogIn gives back: State tells whether the request went through, Result holds the
    /// logged-in user when the server accepted the credentials.
    /// </summary>
    public class LoginResult
    {
        public REQUEST_STATUS State { get; set; }
        public List<SQlLiteMobileUser> Result { get; set; }
    }
}
