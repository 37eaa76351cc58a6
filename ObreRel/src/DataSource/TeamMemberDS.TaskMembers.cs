using Newtonsoft.Json.Linq;
using System;
using System.Net.Http;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using ObreRel.Helper;
using System.Threading.Tasks;
using ObreRel.Model;
using ObreRel.SQLite;
using Plugin.Connectivity;

namespace ObreRel.DataSource
{
    public partial class TeamMemberDS
    {

        public  async Task<ObservableCollection<TeamTasksList>> GetTodoAsync(int id)
        {
            try
            {
                using (MRestService client = new MRestService())
                {
                    // The shared sql field is set here because the re-login path below writes the
                    // refreshed token through it.
                    sql = SQlLiteDataSource.SQlLiteDataSourceTon;
                    ObservableCollection<TeamTasksList> myObs = new ObservableCollection<TeamTasksList>();
                    string JSON_result = "";
                    // The static token is read from the stored user before the first request, so
                    // the call uses whatever token was last saved.
                    MRestService.Token = Utilities.SQlLiteMobileUser.AccessToken;

                    JSON_result = await client.MakePostRequestByHttpClient("api/Company/GetTodo", MRestService.SerializeContent(new { taskid = id }), true, true);
                    // Any reply whose text contains "404" anywhere takes this re-login path, not
                    // only a reply carrying a not-found status.
                    if (JSON_result.Contains("404"))
                    {

                        JSON_result = await client.MakePostRequestByHttpClient("api/Company/Login", MRestService.SerializeContent(new
                        {
                            key = Utilities.SQlLiteMobileUser.PhoneNumber,
                            password = Utilities.SQlLiteMobileUser.StrPassword,
                            MobileKey = Utilities.SQlLiteMobileUser.MobileKey,
                            MobileType = Utilities.SQlLiteMobileUser.MobileType
                        }), true, false);
                        DynamicData Dresult = new DynamicData(JSON_result);
                        // Only a login reply with Success "true" replaces the saved token;
                        // otherwise the old token stays and the retry below goes out with it.
                        if (Dresult.Success.ToLower().Equals("true"))
                        {
                            SQlLiteMobileUser mobileuser = Utilities.SQlLiteMobileUser;
                            mobileuser.AccessToken = Dresult.List.SelectToken("AccessToken").ToString();
                            sql.UpdateMobileuser(mobileuser);
                        }
                        // The stored user is read again so that the retry carries the token just
                        // saved, if any.
                        MRestService.Token = Utilities.SQlLiteMobileUser.AccessToken;


                        // This second attempt is the last one: its reply is parsed as it is, with
                        // no further re-login.
                        JSON_result = await client.MakePostRequestByHttpClient("api/Company/GetTodo", MRestService.SerializeContent(new { taskid = id }), true, true);
                        DynamicData result2 = new DynamicData(JSON_result);
                            // The client's full result is copied to the shared fullresult field
                            // only on this retry path.
                            this.fullresult = client.fullresult;


                            if (result2.Success.ToLower().Equals("true"))
                            {
                                foreach (JObject item in result2.ListArr)
                                {
                                    TeamTasksList obj = new TeamTasksList();
                                    obj.Id = int.Parse(item.Properties().FirstOrDefault(t => t.Name.Equals("ToDoListId")).Value.ToString());
                                    obj.Title = item.Properties().FirstOrDefault(t => t.Name.Equals("ToDoTextAR")).Value.ToString();
                                    obj.State = State.running;
                                    obj.TaskId = int.Parse(item.Properties().FirstOrDefault(t => t.Name.Equals("Id")).Value.ToString());
                                    obj.Finishdate = null;
                                    myObs.Add(obj);
                                }
                            }

                        // Returning here means the parsing below only handles a first reply that
                        // did not contain "404".
                        return myObs;
                    }
                    DynamicData result1 = new DynamicData(JSON_result);
                    if (result1.Success.ToLower().Equals("true"))
                    {
                        foreach (JObject item in result1.ListArr)
                        {
                            TeamTasksList obj = new TeamTasksList();
                            obj.Id = int.Parse(item.Properties().FirstOrDefault(t => t.Name.Equals("ToDoListId")).Value.ToString());
                            obj.Title = item.Properties().FirstOrDefault(t => t.Name.Equals("ToDoTextAR")).Value.ToString();
                            obj.State = State.running;
                            obj.TaskId = int.Parse(item.Properties().FirstOrDefault(t => t.Name.Equals("Id")).Value.ToString());
                            obj.Finishdate = null;
                            myObs.Add(obj);
                        }
                    }
                    return myObs;
                }
            }
            catch (Exception ex)
            {
                // Wrapping the exception drops its original type and stack trace, so callers can
                // only inspect the message.
                throw new Exception(ex.Message);
            }
        }
        /// <summary>
        /// Returns the members of a task, with the task id sent under the JSON name "id", or an
        /// empty collection when Success is not "true".
        /// </summary>
        public async Task<ObservableCollection<TeamMember>> GetTeamMembersAsync(int taskid)
        {

            try
            {
                using (MRestService client = new MRestService())
                {
                    sql = SQlLiteDataSource.SQlLiteDataSourceTon;
                    ObservableCollection<TeamMember> myObs = new ObservableCollection<TeamMember>();
                    string JSON_result = "";
                    MRestService.Token = Utilities.SQlLiteMobileUser.AccessToken;

                    JSON_result = await client.MakePostRequestByHttpClient("api/Company/GetOwnerTaskDetailTeamMemebrs", MRestService.SerializeContent(new { id = taskid }), true, true);
                    if (JSON_result.Contains("404"))
                    {

                        // The token update below depends on the login's result.
                        var login = await client.LogIn(Utilities.SQlLiteMobileUser.PhoneNumber, Utilities.SQlLiteMobileUser.StrPassword);
                        // The login result is a list, and only its first entry's AccessToken is
                        // saved, and only when the list is not empty.
                        if (login.Result.Count > 0)
                        {
                            SQlLiteMobileUser mobileuser = Utilities.SQlLiteMobileUser;
                            mobileuser.AccessToken = login.Result[0].AccessToken;
                            sql.UpdateMobileuser(mobileuser);
                        }
                        MRestService.Token = Utilities.SQlLiteMobileUser.AccessToken;

                        JSON_result = await client.MakePostRequestByHttpClient("api/Company/GetOwnerTaskDetailTeamMemebrs", MRestService.SerializeContent(new { id = taskid }), true, true);
                        // As in GetTodoAsync, fullresult is set only after a retry.
                        this.fullresult = client.fullresult;
                        DynamicData result2 = new DynamicData(JSON_result);

                            if (result2.Success.ToLower().Equals("true"))
                            {
                                foreach (JObject item in result2.ListArr)
                                {
                                    TeamMember obj = new TeamMember();
                                    obj.AccId = int.Parse(item.Properties().FirstOrDefault(t => t.Name.Equals("AccId")).Value.ToString());
                                    obj.ArName = item.Properties().FirstOrDefault(t => t.Name.Equals("ArName")).Value.ToString();
                                    obj.EnglishName = item.Properties().FirstOrDefault(t => t.Name.Equals("EnglishName")).Value.ToString();
                                // On this path the picture URL is API_URL, then
                                // "/Uploads/ProfilePictures", then the item's Pic value, joined
                                // with no other separator.
                                obj.Pic = Utilities.API_URL + "/Uploads/ProfilePictures" + item.Properties().FirstOrDefault(t => t.Name.Equals("Pic")).Value.ToString();
                                myObs.Add(obj);
                                }
                            }

                        return myObs;
                    }
                    DynamicData result1 = new DynamicData(JSON_result);
                    if (result1.Success.ToLower().Equals("true"))
                    {
                        foreach (JObject item in result1.ListArr)
                        {
                            TeamMember obj = new TeamMember();
                            obj.AccId = int.Parse(item.Properties().FirstOrDefault(t => t.Name.Equals("AccId")).Value.ToString());
                            obj.ArName = item.Properties().FirstOrDefault(t => t.Name.Equals("ArName")).Value.ToString();
                            obj.EnglishName = item.Properties().FirstOrDefault(t => t.Name.Equals("EnglishName")).Value.ToString();
                            // On this path the folder text has no leading slash, so the URL is
                            // API_URL joined directly to "Uploads/ProfilePictures" and then to
                            // Pic.
                            obj.Pic = Utilities.API_URL + "Uploads/ProfilePictures" + item.Properties().FirstOrDefault(t => t.Name.Equals("Pic")).Value.ToString();
                            myObs.Add(obj);

                        }
                    }
                    return myObs;
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }
        /// <summary>
        /// Asks the API to add user userid to task taskId and returns the reply's ArabicMessage
        /// text rather than a success flag.
        /// </summary>
        public async Task<string> AddUserToTask(int taskId, int userid)
        {

            try
            {
                using (MRestService client = new MRestService())
                {
                    sql = SQlLiteDataSource.SQlLiteDataSourceTon;
                    string JSON_result = "";
                    string messageResult = "";
                    MRestService.Token = Utilities.SQlLiteMobileUser.AccessToken;

                    // The reply's Success flag is taken from client.fullresult, which this call
                    // fills in, not from the returned text.
                    JSON_result = await client.MakePostRequestByHttpClient("api/Company/AddUserToTask", MRestService.SerializeContent(new { taskId = taskId, userId = userid }), true, true);
                    // Only a failed add is taken as an expired token: a successful reply that
                    // contains "404" is not sent again.
                    if (!client.fullresult.Success && JSON_result.Contains("404"))
                    {

                        // As in GetTeamMembersAsync, the token comes from the login's result.
                        var result = await client.LogIn(Utilities.SQlLiteMobileUser.PhoneNumber, Utilities.SQlLiteMobileUser.StrPassword);
                        if (result.Result.Count > 0)
                        {
                            SQlLiteMobileUser mobileuser = Utilities.SQlLiteMobileUser;
                            mobileuser.AccessToken = result.Result[0].AccessToken;
                            sql.UpdateMobileuser(mobileuser);
                        }
                        MRestService.Token = Utilities.SQlLiteMobileUser.AccessToken;

                        JSON_result = await client.MakePostRequestByHttpClient("api/Company/AddUserToTask", MRestService.SerializeContent(new { taskId = taskId, userId = userid }), true, true);
                        this.fullresult = client.fullresult;
                        // The returned message comes from the retry reply, whether or not the
                        // re-login gave a new token.
                        messageResult = new DynamicData(JSON_result).ArabicMessage;
                    }

                    else
                    {
                        // When no retry happens, the message comes straight from the first reply,
                        // whether it succeeded or failed.
                        messageResult = new DynamicData(JSON_result).ArabicMessage;
                    }
                    return messageResult;
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Returns a user's task states and, unlike the methods above, first checks connectivity
        /// and never refreshes the token.
        /// </summary>
        public async Task<List<TeamTasksList>> GetUserTasksState(int id)
        {
            try
            {
                // The network state is checked before any request, so an offline device fails at
                // once without calling the API.
                if (CrossConnectivity.Current.IsConnected)
                {
                    using (MRestService client = new MRestService())
                    {
                        // Tasks stays null when the call fails, so callers get null rather than an
                        // empty list.
                        List<TeamTasksList> Tasks = null;
                        // No token is set here: the request uses whatever value the static
                        // MRestService.Token holds from earlier calls.
                        string result = await client.MakePostRequestByHttpClient("api/Company/GetUsersOfAtaskState", MRestService.SerializeContent(new { userId = id }), true, true);
                        // Here fullresult is always updated, whether the call succeeded or failed.
                        fullresult = client.fullresult;
                        if (client.fullresult.Success)
                        { 
                            // The whole reply text is deserialized directly into the list, without
                            // the DynamicData wrapper the other methods use.
                            Tasks = Newtonsoft.Json.JsonConvert.DeserializeObject<List<TeamTasksList>>(result);
                        }
                        return Tasks;
                    }

                }
                else
                {
                    // This offline exception is caught just below and rethrown with the same
                    // message.
                    throw new Exception("no internet connection");
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

    }
}
