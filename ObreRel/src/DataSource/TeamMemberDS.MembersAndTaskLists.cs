/*
 * Calls the company web API for team-member and task operations and keeps the local SQLite store
 * in step with the answers. Each method opens its own MRestService, reads the bearer token from
 * the stored mobile user, and posts a JSON body. All methods but removeMember copy the service's
 * fullresult into this class's shared fullresult field for callers to inspect. The member calls
 * recover from an expired session by logging in again and retrying once. The inbox and sent-task
 * fetches merge server lists into local tables, and the inbox sync calls RemoveTaskOfOwner for
 * known tasks that the server flags as deleted.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Newtonsoft.Json;
using System.Threading.Tasks;
using System.Linq;
using ObreRel.Helper;
using ObreRel.Model;
using System.Net.Http;
using ObreRel.SQLite;
using Plugin.Connectivity;
using Newtonsoft.Json.Linq;

namespace ObreRel.DataSource
{
    public partial class TeamMemberDS
    {
        /// <summary>
        /// Sends a code to add a team member and returns the server's Arabic message; the
        /// credentials used come from the stored mobile user, not from any argument.
        /// </summary>
        public async Task<string> AddMember(string code)
        { 
            try
            {
                using (var restService = new MRestService())
                {
                    var mSQlLiteSource = SQlLiteDataSource.SQlLiteDataSourceTon;
                    string resultFatch = "";
                    // Token is set through the type name, so it is static and applies to every
                    // MRestService that reads it afterwards, not only this instance.
                    MRestService.Token = Utilities.SQlLiteMobileUser.AccessToken;
                    var result = await restService.MakePostRequestByHttpClient("api/Company/ADDTeamMemebr", MRestService.SerializeContent(new { code = code }));
                    // A failed response whose text contains "404" is taken as an expired session.
                    // The code then logs in again with the stored phone number, password and
                    // device key, and retries the add once. Any other first response is the
                    // answer, and its Arabic message is returned.
                    if (!restService.fullresult.Success && result.ToString().Contains("404"))
                    {
                        var result1 = await restService.MakePostRequestByHttpClient("api/Company/Login", MRestService.SerializeContent(new { MobileNumber = Utilities.SQlLiteMobileUser.PhoneNumber, Password = Utilities.SQlLiteMobileUser.StrPassword, MobileKey = Utilities.SQlLiteMobileUser.MobileKey, MobileType = Utilities.SQlLiteMobileUser.MobileType }), true, false);
                        DynamicData responsFatch = new DynamicData(result1);
                        // Success is read as text and lower-cased before the comparison, so "True"
                        // and "TRUE" both count as a successful login.
                        if (responsFatch.Success.ToLower().Equals("true"))
                        {
                            var mobileUser = Utilities.SQlLiteMobileUser;
                            // The new token is written to the local user record so that later
                            // calls to Utilities.SQlLiteMobileUser pick it up. Setting
                            // MRestService.Token below relies on this.
                            mobileUser.AccessToken = responsFatch.List.SelectToken("AccessToken").ToString();
                            mSQlLiteSource.UpdateMobileuser(mobileUser);
                        }
                        // This runs whether or not the login succeeded; after a failed login it
                        // reloads the same old token and the retry is still sent.
                        MRestService.Token = Utilities.SQlLiteMobileUser.AccessToken;
                        var result2 = await restService.MakePostRequestByHttpClient("api/Company/ADDTeamMemebr", MRestService.SerializeContent(new { code = code }));
                        // fullresult is taken after the retry, so callers see the outcome of the
                        // second call rather than the first 404.
                        fullresult = restService.fullresult;
                        DynamicData responsFatch2 = new DynamicData(result2);
                        // Only the Arabic message of the retried call is returned.
                        resultFatch = responsFatch2.ArabicMessage;
                    }
                    else
                    {
                        fullresult = restService.fullresult;
                        // On this path the message comes from fullresult, while the retry path
                        // parses the response body with DynamicData instead.
                        resultFatch = restService.fullresult.ArabicMessage;
                    }
                  
                    return resultFatch;
                }
            }
            catch (Exception ex)
            {
                // Rewrapping keeps only the message, so callers get a plain Exception without the
                // original exception type or stack trace.
                throw new Exception(ex.Message);
            }
        }


        /// <summary>
        /// Removes a team member by id and returns the server's Arabic message. It sends the
        /// request without checking connectivity first and does not write the shared fullresult
        /// field on either path.
        /// </summary>
        public async Task<string> removeMember(int memeberId)
        {
            try
            {
                using (var restService = new MRestService())
                {
                    var mSQlLiteSource = SQlLiteDataSource.SQlLiteDataSourceTon;
                    string resultFatch = "";
                    MRestService.Token = Utilities.SQlLiteMobileUser.AccessToken;
                    var result = await restService.MakePostRequestByHttpClient("api/Company/RemoveTeamMemebr", MRestService.SerializeContent(new { memberId = memeberId }));
                    // This follows the same expired-session rule as AddMember: on a failed "404" it
                    // logs in again and retries the removal once. Otherwise it returns the first
                    // response's Arabic message.
                    if (!restService.fullresult.Success && result.ToString().Contains("404"))
                    {
                        var result1 = await restService.MakePostRequestByHttpClient("api/Company/Login", MRestService.SerializeContent(new { MobileNumber = Utilities.SQlLiteMobileUser.PhoneNumber, Password = Utilities.SQlLiteMobileUser.StrPassword, MobileKey = Utilities.SQlLiteMobileUser.MobileKey, MobileType = Utilities.SQlLiteMobileUser.MobileType }), true, false);
                        DynamicData responsFatch = new DynamicData(result1);
                        if (responsFatch.Success.ToLower().Equals("true"))
                        {
                            var mobileUser = Utilities.SQlLiteMobileUser;
                            mobileUser.AccessToken = responsFatch.List.SelectToken("AccessToken").ToString();
                            mSQlLiteSource.UpdateMobileuser(mobileUser);
                        }
                        MRestService.Token = Utilities.SQlLiteMobileUser.AccessToken;
                        var result2 = await restService.MakePostRequestByHttpClient("api/Company/RemoveTeamMemebr", MRestService.SerializeContent(new { memberId = memeberId }));
                        DynamicData responsFatch2 = new DynamicData(result2);
                        resultFatch = responsFatch2.ArabicMessage;
                    }
                    else
                        resultFatch = restService.fullresult.ArabicMessage;
                    return resultFatch;
                }
            }
            catch (Exception ex)
            {
                // As in AddMember, only the message of the caught exception is passed on.
                throw new Exception(ex.Message);
            }
        }



        /// <summary>
        /// Fetches inbox tasks changed since the last stored inbox sync, merges them into the local
        /// inbox table, and patches matching items of TasksList in place. It returns the
        /// deserialized server list, or null when the call does not report success. Items that are
        /// new to the local table are stored but not added to TasksList.
        /// </summary>
        public async Task<List<TaskOfCurUser>> GetInboxTask(ObservableCollection<TaskOfCurUser> TasksList)
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                List<TaskOfCurUser> TasksListResult = null;
                try
                {
                    using (var restService = new MRestService())
                    {
                        var mSQlLiteSource = SQlLiteDataSource.SQlLiteDataSourceTon;
                        // With no stored time the request's Date is null; otherwise it carries the
                        // last inbox sync time. The same flag later decides whether the new sync
                        // time is added or updated.
                        bool emptLastActionDate = mSQlLiteSource.EmptLastActionDate(MethodType.Inbox);
                        string CheckDate;


                        if (emptLastActionDate)
                        {
                            CheckDate = null;
                        }
                        else
                        {
                            // The format is month first on a 12-hour clock with an AM/PM marker,
                            // written in the invariant culture whatever the phone's region. The
                            // server must parse this exact format.
                            CheckDate = mSQlLiteSource.GeLastActionDate(MethodType.Inbox).Value.ToString("MM/dd/yyyy hh:mm tt", System.Globalization.CultureInfo.InvariantCulture);
                        }


                        // Date travels as text: a stored time of 14:05, for example, goes out with
                        // the time part "02:05 PM". WorkerNumber is always sent as 0.
                        var result = await restService.MakePostRequestByHttpClient("api/Company/GetTasksOfCurUser", MRestService.SerializeContent(new { Date = CheckDate, WorkerNumber = 0 }));
                        fullresult = restService.fullresult;
                        if (restService.fullresult.Success)
                        {
                            // Deserialization happens only when fullresult reports success; on
                            // failure TasksListResult stays null and is returned as null.
                            TasksListResult = JsonConvert.DeserializeObject<List<TaskOfCurUser>>(result);
                            // An empty list skips the merge and also leaves the stored sync time
                            // unchanged, so the next call sends the same Date again.
                            if (TasksListResult.Count != 0)
                            {
                                foreach (var item in TasksListResult)
                                {
                                    // Each returned item is matched to the local inbox table by
                                    // Id.
                                    var FindID = mSQlLiteSource.FindIDInboxTasks(item.Id);
                                    if (FindID == null)
                                    {
                                        // This branch is reached only for Ids not yet stored, so
                                        // an item is added here even if it is flagged deleted.
                                        mSQlLiteSource.AddInboxTasks(item);
                                    }
                                    else
                                    {
                                        // A known task flagged deleted is first marked deleted on
                                        // the server through RemoveTaskOfOwner, keyed by TaskId
                                        // rather than Id, and only then removed locally. TaskId
                                        // must have a value or .Value throws, and an offline
                                        // device makes that call throw as well.
                                        if (item.IsDeleted == true)
                                        {
                                            await this.RemoveTaskOfOwner(item.TaskId.Value);
                                            mSQlLiteSource.DeleteInboxTask(item);
                                        }
                                        else
                                        {
                                            mSQlLiteSource.UpdateAllInboxTask(item);
                                            // The collection is patched in place: only Ameter,
                                            // Title and RDays are copied, with a null Ameter
                                            // written as 0.
                                            if (TasksList.Count > 0)
                                            {
                                                var UpdateInboxTasks = TasksList.FirstOrDefault(t => t.Id == item.Id);
                                                UpdateInboxTasks.Ameter = item.Ameter != null ? item.Ameter : 0;
                                                UpdateInboxTasks.Title = item.Title;
                                                UpdateInboxTasks.RDays = item.RDays;
                                            }
                                        }
                                    }

                                }

                                mSQlLiteSource.GetTaskOfInboxCurUser();
                                // The sync time is the device's local DateTime.Now taken after the
                                // merge, not a time supplied by the server.
                                var AddDateModel = new UpdateDataDate
                                {
                                    MethodType = MethodType.Inbox,
                                    LastUpdateDate = DateTime.Now
                                };
                                if (emptLastActionDate)
                                {
                                    mSQlLiteSource.AddLastActionDate(AddDateModel);
                                }
                                else
                                {

                                    mSQlLiteSource.UpdateLastActionDate(DateTime.Now, MethodType.Inbox);
                                }

                              
                                mSQlLiteSource.GetTaskOfInboxCurUser();
                             
                            }
                        }

                        return TasksListResult;
                    }
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.Message);
                }
            }
            // Offline, the method throws with an empty message, while the other task calls here
            // use "no internet connection".
            throw new Exception("");
        }

        /// <summary>
        /// Fetches the first page of tasks the current user created, three per page, and mirrors
        /// that page into the local sent-tasks table. It returns the deserialized list, or null
        /// when the call does not report success.
        /// </summary>
        public async Task<List<TasksOfCurOwner>> GetsentTask()
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                List<TasksOfCurOwner> TasksListResult = null;
                try
                {
                    using (var restService = new MRestService())
                    {
                        var mSQlLiteSource = SQlLiteDataSource.SQlLiteDataSourceTon;
                        var result = await restService.MakePostRequestByHttpClient("api/Company/GetUserCreatedTasks", MRestService.SerializeContent(new { PageSize = 3, CurrentPage = 0 }));
                        fullresult = restService.fullresult;
                        if (restService.fullresult.Success)
                        {
                            TasksListResult = JsonConvert.DeserializeObject<List<TasksOfCurOwner>>(result);
                            // An empty page adds and deletes nothing, so rows stored earlier
                            // remain in the local table.
                            if (TasksListResult.Count != 0)
                            {
                                foreach (var item in TasksListResult)
                                {
                                    var FindID = mSQlLiteSource.FindIDSentTasks(item.Id);
                                    if (FindID == null)
                                    {
                                        mSQlLiteSource.AddSentTasks(item);
                                    }
                                    else
                                    {
                                        mSQlLiteSource.UpdateAllSentTask(item);
                                    }
                                }
                                // After the adds and updates, every local sent task whose Id is
                                // absent from the returned page is deleted, so the table ends up
                                // matching that page. For example, with local Ids 1, 2 and 5 and
                                // returned Ids 1, 2 and 7, task 7 is added, 1 and 2 are updated
                                // and 5 is deleted.
                                var SentTasksList = mSQlLiteSource.GetSentTask();
                                foreach (var item in SentTasksList)
                                {
                                    if (!TasksListResult.Any(t => t.Id == item.Id))
                                    {
                                        mSQlLiteSource.DeleteSentTask(item);
                                    }
                                }
                            }
                        }
                        return TasksListResult;
                    }
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.Message);
                }
            }
            throw new Exception("no internet connection");
        }

        /// <summary>
        /// Asks the server to flag a task as deleted through ChangeISDeltedTask. On success it
        /// returns the Arabic and English messages joined by a newline; on failure it returns an
        /// empty string and leaves the details in fullresult.
        /// </summary>
        public async Task<string> RemoveTaskOfOwner(int Id)
        {
            // Connectivity is checked before the request, so nothing is sent while offline.
            if (CrossConnectivity.Current.IsConnected)
            {
                string message = "";
                try
                {
                    using (var restService = new MRestService())
                    {
                        var result = await restService.MakePostRequestByHttpClient("api/Company/ChangeISDeltedTask", MRestService.SerializeContent(new { Id = Id }));
                        fullresult = restService.fullresult;
                        if (restService.fullresult.Success)
                        {
                            message = restService.fullresult.ArabicMessage + "\n" + restService.fullresult.EnglishMessage;

                        }
                        return message;
                    }
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.Message);
                }
            }
            throw new Exception("no internet connection");

        }

        /// <summary>
        /// Follows the same steps and return rules as RemoveTaskOfOwner but posts to DeleteTask;
        /// the endpoint is the only difference between the two.
        /// </summary>
        public async Task<string> DeleteTaskOfOwner(int Id)
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                string message = "";
                try
                {
                    using (var restService = new MRestService())
                    {
                        var result = await restService.MakePostRequestByHttpClient("api/Company/DeleteTask", MRestService.SerializeContent(new { Id = Id }));
                        fullresult = restService.fullresult;
                        if (restService.fullresult.Success)
                        {
                            message = restService.fullresult.ArabicMessage + "\n" + restService.fullresult.EnglishMessage;

                        }
                        return message;
                    }
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.Message);
                }
            }
            // Offline, no request is made and callers get this fixed message instead of an empty
            // string.
            throw new Exception("no internet connection");

        }


    }
}
