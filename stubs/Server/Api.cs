// Stand-in backend: request reading, the reply envelope and the route table of the api/... endpoints.
using System.Globalization;
using System.Text;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ObreRelServer
{
    /// <summary>A reply: written as {Success, Code, EnglishMessage, ArabicMessage, ServiceName, Data}.</summary>
    public class Reply
    {
        public bool Success; public int Code; public string En, Ar; public object Data;
        public static Reply Ok(object data, string en = "Done successfully", string ar = "تمت العملية بنجاح") => new Reply { Success = true, Code = 200, En = en, Ar = ar, Data = data };
        public static Reply Fail(string en, string ar, int code = 400) => new Reply { Success = false, Code = code, En = en, Ar = ar, Data = "" };
        public static Reply NoToken() => Fail("Session expired, please log in again", "انتهت الجلسة، سجل الدخول مرة أخرى", 404);
    }

    /// <summary>One request: its fields (form or JSON body, case-insensitive keys), uploaded files and caller.</summary>
    public class Req
    {
        public Dictionary<string, string> Fields = new(StringComparer.OrdinalIgnoreCase);
        public List<(string Name, string FileName, byte[] Bytes)> Files = new();
        public User User; public string Token; public Store S;

        public bool Has(string k) => Fields.TryGetValue(k, out var v) && !string.IsNullOrEmpty(v) && v != "null";
        public string Str(params string[] keys)
        {
            foreach (var k in keys) if (Fields.TryGetValue(k, out var v) && v != null && v != "null") return v;
            return null;
        }
        public int Int(params string[] keys) => IntN(keys) ?? 0;
        public int? IntN(params string[] keys)
        {
            var v = Str(keys);
            if (v == null) return null;
            if (int.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out var i)) return i;
            if (double.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out var d)) return (int)d;
            return null;
        }
        public double? Num(params string[] keys)
        {
            var v = Str(keys);
            return v != null && double.TryParse(v.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : null;
        }
        public bool? Bool(params string[] keys)
        {
            var v = Str(keys);
            if (v == null) return null;
            if (bool.TryParse(v, out var b)) return b;
            return v == "1";
        }
        public DateTime? Date(params string[] keys) => Api.ParseDate(Str(keys));
        /// <summary>The ids in a list field: "5,9," or a JSON array of ids or of member objects.</summary>
        public List<int> Ids(params string[] keys)
        {
            var v = Str(keys);
            var ids = new List<int>();
            if (string.IsNullOrWhiteSpace(v)) return ids;
            if (v.TrimStart().StartsWith("["))
            {
                try
                {
                    foreach (var t in JArray.Parse(v))
                    {
                        if (t is JObject o)
                        {
                            var p = o.Properties().FirstOrDefault(x => new[] { "AccId", "Contact_ID", "Id", "ID", "UserId" }.Contains(x.Name, StringComparer.OrdinalIgnoreCase));
                            if (p != null && int.TryParse(p.Value.ToString(), out var oi)) ids.Add(oi);
                        }
                        else if (int.TryParse(t.ToString(), out var ti)) ids.Add(ti);
                    }
                    return ids;
                }
                catch (JsonException) { }
            }
            foreach (var part in v.Split(new[] { ',', ';', '|', ' ' }, StringSplitOptions.RemoveEmptyEntries))
                if (int.TryParse(part.Trim(), out var i)) ids.Add(i);
            return ids;
        }
    }

    public static partial class Api
    {
        delegate Reply Handler(Req r);
        static readonly Dictionary<string, (Handler H, bool Anonymous)> routes = new(StringComparer.OrdinalIgnoreCase);
        static void Route(string name, Handler h, bool anonymous = false) => routes[name] = (h, anonymous);

        public static readonly JsonSerializerSettings Json = new JsonSerializerSettings
        {
            DateFormatString = "yyyy'-'MM'-'dd'T'HH':'mm':'ss",
            NullValueHandling = NullValueHandling.Include,
        };

        static Api()
        {
            AccountRoutes();
            TaskRoutes();
            ChatRoutes();
        }

        public static async Task<IResult> Handle(HttpContext ctx, Store s, string path)
        {
            var name = path.TrimEnd('/');
            var r = new Req { S = s };
            await ReadBody(ctx.Request, r);
            foreach (var q in ctx.Request.Query) if (!r.Fields.ContainsKey(q.Key)) r.Fields[q.Key] = q.Value.ToString();
            r.Token = TokenOf(ctx.Request, r);
            Reply reply;
            lock (s.Lock)
            {
                r.User = s.UserByToken(r.Token);
                if (!routes.TryGetValue(name, out var route))
                    reply = Reply.Fail("Unknown service " + name, "خدمة غير معروفة", 400);
                else if (!route.Anonymous && r.User == null)
                    reply = Reply.NoToken();
                else
                {
                    try { reply = route.H(r); }
                    catch (Exception ex) { Console.WriteLine($"[error] {name}: {ex}"); reply = Reply.Fail("Server error: " + ex.Message, "خطأ في الخادم", 500); }
                }
                if (r.User != null) r.User.LastAction = DateTime.Now;
            }
            Console.WriteLine($"[api] {name} ({(r.User != null ? "account " + r.User.Id : "no account")}) -> {reply.Code} {reply.En}");
            var envelope = new Dictionary<string, object>
            {
                ["Success"] = reply.Success,
                ["Code"] = reply.Code,
                ["EnglishMessage"] = reply.En ?? "",
                ["ArabicMessage"] = reply.Ar ?? "",
                ["ServiceName"] = name,
                ["Data"] = reply.Data ?? "",
            };
            return Results.Text(JsonConvert.SerializeObject(envelope, Json), "application/json", Encoding.UTF8);
        }

        /// <summary>The login token: Authorization (Bearer or bare), a Token/AccessToken header, or a token field.</summary>
        static string TokenOf(HttpRequest h, Req r)
        {
            string t = h.Headers["Authorization"].ToString();
            if (!string.IsNullOrEmpty(t))
            {
                var sp = t.IndexOf(' ');
                return sp > 0 ? t.Substring(sp + 1).Trim() : t.Trim();
            }
            foreach (var k in new[] { "Token", "AccessToken", "access_token", "X-Token" })
                if (!string.IsNullOrEmpty(h.Headers[k].ToString())) return h.Headers[k].ToString().Trim();
            return r.Str("AccessToken", "access_token", "token");
        }

        static async Task ReadBody(HttpRequest h, Req r)
        {
            if (h.HasFormContentType)
            {
                var form = await h.ReadFormAsync();
                foreach (var f in form) r.Fields[f.Key] = f.Value.ToString();
                foreach (var file in form.Files)
                {
                    using var ms = new MemoryStream();
                    await file.CopyToAsync(ms);
                    r.Files.Add((file.Name, file.FileName, ms.ToArray()));
                }
                return;
            }
            using var reader = new StreamReader(h.Body, Encoding.UTF8);
            var text = await reader.ReadToEndAsync();
            if (string.IsNullOrWhiteSpace(text)) return;
            try
            {
                var tok = JToken.Parse(text);
                if (tok is JObject o)
                    foreach (var p in o.Properties())
                        r.Fields[p.Name] = p.Value.Type == JTokenType.Null ? null
                            : p.Value.Type == JTokenType.Date ? ((DateTime)p.Value).ToString("o", CultureInfo.InvariantCulture)
                            : p.Value is JValue v ? Convert.ToString(v.Value, CultureInfo.InvariantCulture) : p.Value.ToString(Formatting.None);
            }
            catch (JsonException)
            {
                foreach (var kv in text.Split('&'))
                {
                    var i = kv.IndexOf('=');
                    if (i > 0) r.Fields[Uri.UnescapeDataString(kv.Substring(0, i).Replace('+', ' '))] = Uri.UnescapeDataString(kv.Substring(i + 1).Replace('+', ' '));
                }
            }
        }

        public static DateTime? ParseDate(string v)
        {
            if (string.IsNullOrWhiteSpace(v) || v == "null") return null;
            v = v.Trim('"');
            string[] formats = { "MM/dd/yyyy hh:mm tt", "M/d/yyyy h:mm:ss tt", "M/d/yyyy h:mm tt", "M/d/yyyy H:mm:ss", "M/d/yyyy", "yyyy-MM-dd" };
            if (DateTime.TryParseExact(v, formats, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out var d)
                || DateTime.TryParse(v, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out d)
                || DateTime.TryParse(v, new CultureInfo("en-US"), DateTimeStyles.None, out d))
            {
                if (d.Kind == DateTimeKind.Utc) d = d.ToLocalTime();
                return new DateTime(d.Year, d.Month, d.Day, d.Hour, d.Minute, d.Second);
            }
            return null;
        }

        public static DateTime Now() { var d = DateTime.Now; return new DateTime(d.Year, d.Month, d.Day, d.Hour, d.Minute, d.Second); }

        public static string ContentType(string path) => Path.GetExtension(path).ToLowerInvariant() switch
        {
            ".jpg" or ".jpeg" => "image/jpeg", ".png" => "image/png", ".gif" => "image/gif", ".pdf" => "application/pdf",
            ".mp3" => "audio/mpeg", ".m4a" or ".aac" => "audio/aac", ".3gp" => "audio/3gpp", ".wav" => "audio/wav", ".mp4" => "video/mp4",
            ".txt" => "text/plain", _ => "application/octet-stream",
        };

        /// <summary>Bytes from a base64 text (a data: prefix allowed); null when empty or not base64.</summary>
        public static byte[] FromBase64(string b64)
        {
            if (string.IsNullOrWhiteSpace(b64) || b64 == "null") return null;
            var i = b64.IndexOf("base64,", StringComparison.Ordinal);
            if (i >= 0) b64 = b64.Substring(i + 7);
            try { return Convert.FromBase64String(b64.Trim()); } catch (FormatException) { return null; }
        }

        /// <summary>Keeps an uploaded file under Uploads/{folder}{relative} and returns the relative path.</summary>
        public static string Keep(Store s, string folder, string relative, byte[] bytes)
        {
            s.PutFile("/" + folder + relative, bytes);
            return relative;
        }

        public static string Base64Of(Store s, string folder, string relative)
        {
            if (relative == null) return null;
            var b = s.GetFile("/" + folder + relative);
            return b == null ? null : Convert.ToBase64String(b);
        }
    }
}
