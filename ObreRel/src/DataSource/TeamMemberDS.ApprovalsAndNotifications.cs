/*
 * Wraps company API calls for task approval, rejection, rating, the notification panel and task
 * lists. Each call is checked for connectivity and sent as a POST through a disposable
 * MRestService. Every method copies the service's fullresult into the class's fullresult field, so
 * a caller can inspect the server outcome after the await, even when the return value is null or
 * empty. The list methods deserialize the JSON reply, add display fields to each item, then sync a
 * SQLite cache through the SQlLiteDataSourceTon singleton: unknown IDs are inserted, known ones
 * updated, and cached rows absent from a non-empty reply deleted. The action methods return the
 * Arabic and English server messages joined by a newline, and failures surface as a new plain
 * Exception rather than the original one.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ObreRel.Helper;
using ObreRel.Model;
using ObreRel.SQLite;
using Plugin.Connectivity;

namespace ObreRel.DataSource
{
    public partial class TeamMemberDS
    {
        /// <summary>
        /// Fetches tasks awaiting the user's approval and mirrors them into the SQLite
        /// unapproved-task table. Returns null when the request does not report Success, so callers
        /// must null-check the list and read fullresult for the outcome.
        /// </summary>
        public async Task<List<UnApprovedTasks>> GetUserNeedApprovedTasks()
        {
            try
            {
                // Checked before any request is built. The thrown message passes unchanged through
                // the outer catch, which rewraps it with the same text.
                if (!CrossConnectivity.Current.IsConnected)
                    throw new Exception("no internet connection");
                // Stays null unless the server reports Success, and that null is what the method
                // returns when the request fails.
                List<UnApprovedTasks> tasks = null;
                try
                {
                    using (MRestService restService = new MRestService())
                    {
                        SQlLiteDataSource sqlite = SQlLiteDataSource.SQlLiteDataSourceTon;
                        // The raw response string is parsed only after Success is confirmed below,
                        // so the body of a failed reply is never deserialized.
                        var result = await restService.MakePostRequestByHttpClient("api/Company/GetUserNeedApprovedTasks", MRestService.SerializeContent(new { loc = 0 }), true, true);
                        // Copied before Success is checked, so the class field reflects this call
                        // even when it fails.
                        fullresult = restService.fullresult;
                        if (restService.fullresult.Success)
                        {
                            tasks = JsonConvert.DeserializeObject<List<UnApprovedTasks>>(result);
                            // An empty list skips both the upsert and the prune, so a reply with
                            // no tasks leaves every previously cached row in place.
                            if (tasks.Count != 0)
                            {
                                foreach (var item in tasks)
                                {
                                    // Upsert keyed on Id: a cache miss inserts the server copy and
                                    // a hit overwrites the stored row with it.
                                    if (sqlite.FindIDRequest(item.Id) == null)
                                    {
                                        sqlite.AddUnApprovedTasks(item);
                                    }
                                    else
                                    {
                                        sqlite.UpdateUnApprovedTasks(item);
                                    }
                                }
                                // Prune pass, run after the upsert: every cached row whose Id is
                                // absent from the reply is cleared. Example: the cache holds 1, 2,
                                // 3 and the reply has 2, 3, 4; 4 is added, 2 and 3 are updated,
                                // then 1 is cleared.
                                foreach (var item in sqlite.GetUnApprovedTasks())
                                {
                                    if (!tasks.Any(t => t.Id == item.Id))
                                    {
                                        sqlite.ClearUnApprovedTasks(item);
                                    }
                                }
                            }
                        }
                        // Returned from inside the using block, so the rest service is disposed
                        // once the value has been produced.
                        return tasks;
                    }
                }
                catch(Exception e)
                {
                    // Rewrapping keeps only the message; the original exception type and stack
                    // trace do not reach the caller.
                    throw new Exception(e.Message);
                }

            }
            catch (Exception e)
            {
                // Catches the connectivity exception and the inner rethrow alike, and wraps each
                // once more with the same message.
                throw new Exception(e.Message);
            }
        }

        /// <summary>
        /// Sends the approval for task Id. Returns the server's bilingual message on Success or an
        /// empty string otherwise; the outcome details stay in fullresult.
        /// </summary>
        public async Task<string> UpdateUserNeedApprovedTasks(int Id)
        {
            try
            {
                if (!CrossConnectivity.Current.IsConnected)
                    throw new Exception("no internet connection");
                string result = "";
                try
                {
                    using (MRestService restService = new MRestService())
                    {
                        // The response body is discarded; only the status and messages held in
                        // restService.fullresult are used.
                        await restService.MakePostRequestByHttpClient("api/Company/UpdateUserNeedApprovedTasks", MRestService.SerializeContent(new { id = Id }), true, true);
                        fullresult = restService.fullresult;
                        if (restService.fullresult.Success)
                        {
                            // Arabic text comes first and English second, separated by a newline.
                            result = restService.fullresult.ArabicMessage + "\n" + restService.fullresult.EnglishMessage;
                        }
                        return result;
                    }
                }
                catch(Exception e)
                {
                    throw new Exception(e.Message);
                }

            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
        }

        /// <summary>
        /// Rejects task Id on behalf of user uID with a free-text reason. It keeps the same result
        /// contract as the approval call: the bilingual message on Success, an empty string
        /// otherwise.
        /// </summary>
        public async Task<string> RejectTask(int uID , int Id , string reason)
        {
            try
            {
                if (!CrossConnectivity.Current.IsConnected)
                    throw new Exception("no internet connection");
                string result = "";
                try
                {
                    using (MRestService restService = new MRestService())
                    {
                        // reason is passed in as given; this method does not check it for null or
                        // empty text.
                        await restService.MakePostRequestByHttpClient("api/Company/RejectTask", MRestService.SerializeContent(new { userID = uID,id = Id,reason = reason}), true,true);
                        fullresult = restService.fullresult;
                        if (restService.fullresult.Success)
                        {
                            result = restService.fullresult.ArabicMessage + "\n" + restService.fullresult.EnglishMessage;
                        }
                        return result;
                    }
                }
                catch (Exception e)
                {
                    throw new Exception(e.Message);
                }

            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
        }

        /// <summary>
        /// Sends a rating for task id. rate is a float passed on without any range check, and the
        /// bilingual server message is returned on Success, an empty string otherwise.
        /// </summary>
        public async Task<string> RateUserTask(int id,float rate)
        {
            try
            {
                if (!CrossConnectivity.Current.IsConnected)
                    throw new Exception("no internet connection");
                string result = "";
                try
                {
                    using (MRestService restService = new MRestService())
                    {
                        // As in the other action calls, the reply body is ignored and success is
                        // judged only by restService.fullresult.
                        await restService.MakePostRequestByHttpClient("api/Company/RateUserTask", MRestService.SerializeContent(new { id = id ,rate = rate}), true,true);
                        fullresult = restService.fullresult;
                        if (restService.fullresult.Success)
                        {
                            result = restService.fullresult.ArabicMessage + "\n" + restService.fullresult.EnglishMessage;
                        }
                        return result;
                    }
                }
                catch (Exception e)
                {
                    throw new Exception(e.Message);
                }

            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
        }

        /// <summary>
        /// Fetches the notification panel, gives each entry an icon and a background color for
        /// display, and syncs the SQLite notifications table keyed on NotificationPanelID.
        /// </summary>
        public async Task<List<Notifications>> GetNotificationPanel()
        {
            try
            {
                if (!CrossConnectivity.Current.IsConnected)
                    throw new Exception("no internet connection");
                List<Notifications> notifications = null;
                try
                {
                    using (MRestService restService = new MRestService())
                    {
                        SQlLiteDataSource sqlite = SQlLiteDataSource.SQlLiteDataSourceTon;
                        // No request body is sent to this endpoint, unlike the other calls, which
                        // post an anonymous object.
                        var result = await restService.MakePostRequestByHttpClient("api/Company/GetNotificationPanel", null, true, true);
                        fullresult = restService.fullresult;
                        if (restService.fullresult.Success)
                        {
                            // Icon and Color are set on these deserialized objects themselves, so
                            // the returned list carries the display fields too.
                            notifications = JsonConvert.DeserializeObject<List<Notifications>>(result);
                            if (notifications.Count != 0)
                            {
                                foreach (var item in notifications)
                                {
                                    // The icon and color steps are the same in both branches. Only
                                    // the final cache call differs: insert for a new
                                    // NotificationPanelID, update for a known one.
                                    if (sqlite.FindIDNotifications(item.NotificationPanelID) == null)
                                    {
                                        // ActionType is compared as a string. Values other than 1
                                        // to 4 leave Icon as it came from the JSON, and the order
                                        // of the tests does not matter because the values are
                                        // distinct.
                                        if (item.ActionType.Equals("1"))
                                        {
                                            item.Icon = "notigroup.png";
                                        }
                                        else if (item.ActionType.Equals("2"))
                                        {
                                            item.Icon = "newtask.png";
                                        }
                                        else if (item.ActionType.Equals("3"))
                                        {
                                            item.Icon = "iconteskchat.png";
                                        }
                                        else if (item.ActionType.Equals("4"))
                                        {
                                            item.Icon = "iconAproved.png";
                                        }
                                        // Only Received and Seen set Color; any other state keeps
                                        // the deserialized value.
                                        if (item.NotificationState == NotificationState.Received)
                                        {
                                            item.Color = "#80039be6";
                                        }
                                        else if (item.NotificationState == NotificationState.Seen)
                                        {
                                            item.Color = "#70C0C0C0";
                                        }
                                        sqlite.AddNotifications(item);
                                    }
                                    else
                                    {
                                        // This mapping matches the insert branch, so a changed
                                        // icon name must be made in both places to keep new and
                                        // existing notifications consistent.
                                        if (item.ActionType.Equals("1"))
                                        {
                                            item.Icon = "notigroup.png";
                                        }
                                        else if (item.ActionType.Equals("2"))
                                        {
                                            item.Icon = "newtask.png";
                                        }
                                        else if (item.ActionType.Equals("3"))
                                        {
                                            item.Icon = "iconteskchat.png";
                                        }
                                        else if (item.ActionType.Equals("4"))
                                        {
                                            item.Icon = "iconAproved.png";
                                        }
                                        if (item.NotificationState == NotificationState.Received)
                                        {
                                            item.Color = "#80039be6";
                                        }
                                        else if (item.NotificationState == NotificationState.Seen)
                                        {
                                            item.Color = "#70C0C0C0";
                                        }
                                        // The update carries the freshly computed Icon and Color,
                                        // so a state change from Received to Seen reaches the
                                        // cached row on the next refresh.
                                        sqlite.UpdateNotification(item);
                                    }
                                }
                                // Removes cached notifications the server no longer lists. It runs
                                // only when the reply is non-empty, because the Count check above
                                // gates it.
                                foreach (var item in sqlite.GetNotifications())
                                {
                                    if (!notifications.Any(t => t.NotificationPanelID == item.NotificationPanelID))
                                    {
                                        sqlite.ClearNotifications(item);
                                    }
                                }
                            }
                        }
                        return notifications;
                    }
                }
                catch (Exception)
                {
                    // This catch discards the original exception and its message, so the outer
                    // catch rethrows with this new exception's text instead of the failure's own.
                    throw new Exception("");
                }

            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
        }

        /// <summary>
        /// Loads the tasks for member id within tid, adds rating and seen-state display fields, and
        /// syncs the SQLite team-member task table keyed on task Id.
        /// </summary>
        public async Task<List<TaskOfTeamMember>> GetTaskByID(int id,int tid)
        {
            try
            {
                if (!CrossConnectivity.Current.IsConnected)
                    throw new Exception("no internet connection");
                List<TaskOfTeamMember> tasks = null;
                try
                {
                    using (MRestService restService = new MRestService())
                    {
                        SQlLiteDataSource sqlite = SQlLiteDataSource.SQlLiteDataSourceTon;
                        // The overload below calls the same endpoint path; here both id and tid
                        // are posted, while that overload posts loc 0 with tid.
                        var result = await restService.MakePostRequestByHttpClient("api/Company/GetTaskByID", MRestService.SerializeContent(new { id = id,tid =tid }), true, true);
                        fullresult = restService.fullresult;
                        if (restService.fullresult.Success)
                        {
                            tasks = JsonConvert.DeserializeObject<List<TaskOfTeamMember>>(result);
                            if (tasks.Count != 0)
                            {
                                foreach (var item in tasks)
                                {
                                    if (sqlite.FindIDMember(item.Id) == null)
                                    {
                                        // Rated tasks get one ColorRate and all others another;
                                        // anything but true takes the else branch.
                                        if (item.IsRated==true)
                                        {
                                            item.ColorRate = "#f4bf42";
                                        }
                                        else
                                        {
                                            item.ColorRate = "#000";
                                        }
                                        // The four SeenState checks are separate ifs, not an
                                        // else-if chain. A task matches at most one, and a state
                                        // outside the four leaves Seen and SeenColor as
                                        // deserialized.
                                        if (item.SeenState == SeenState.Localwaiting)
                                        {
                                            item.Seen = "&#x2609;";
                                            item.SeenColor = "#000";
                                        }
                                        if (item.SeenState == SeenState.SentToNetworkOwner)
                                        {
                                            item.Seen = "✓";
                                            item.SeenColor = "#000";
                                        }
                                        if (item.SeenState == SeenState.AddToListSeenReciver)
                                        {
                                            item.Seen = "✓✓";
                                            item.SeenColor = "#000";
                                        }
                                        // OpenDetailsSeenReciver shares the double check mark with
                                        // AddToListSeenReciver; only SeenColor tells them apart.
                                        if (item.SeenState == SeenState.OpenDetailsSeenReciver)
                                        {
                                            item.Seen = "✓✓";
                                            item.SeenColor = "#2196F3";
                                        }
                                       
                                        sqlite.AddTasksTeamMember(item);
                                    }
                                    else
                                    {
                                        // Repeats the insert branch's display mapping before
                                        // updating, so a rating or seen-state change on the server
                                        // reaches the cached row.
                                        if (item.IsRated == true)
                                        {
                                            item.ColorRate = "#f4bf42";
                                        }
                                        else
                                        {
                                            item.ColorRate = "#000";
                                        }
                                        if (item.SeenState == SeenState.Localwaiting)
                                        {
                                            item.Seen = "&#x2609;";
                                            item.SeenColor = "#000";
                                        }
                                        if (item.SeenState == SeenState.SentToNetworkOwner)
                                        {
                                            item.Seen = "✓";
                                            item.SeenColor = "#000";
                                        }
                                        if (item.SeenState == SeenState.AddToListSeenReciver)
                                        {
                                            item.Seen = "✓✓";
                                            item.SeenColor = "#000";
                                        }
                                        if (item.SeenState == SeenState.OpenDetailsSeenReciver)
                                        {
                                            item.Seen = "✓✓";
                                            item.SeenColor = "#2196F3";
                                        }
                                      
                                        sqlite.UpdateTaskOfTeamMember(item);
                                    }
                                }
                                // The prune covers the rows that GetTaskOfTeamMember returns for
                                // id; any of them missing from this reply is cleared.
                                foreach (var item in sqlite.GetTaskOfTeamMember(id))
                                {
                                    if (!tasks.Any(t => t.Id == item.Id))
                                    {
                                        sqlite.ClearTaskOfTeamMember(item);
                                    }
                                }
                            }
                        }
                        return tasks;
                    }
                }
                catch (Exception e)
                {
                    throw new Exception(e.Message);
                }

            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
        }

        /// <summary>
        /// Loads the current user's tasks for tid and caches them in the inbox table, apart from the
        /// team-member tasks.
        /// </summary>
        public async Task<List<TaskOfCurUser>> GetTaskByID(int tid)
        {
            // Follows the same flow as the team-member overload, but writes to the inbox table and
            // sets no rating color.
            try
            {
                if (!CrossConnectivity.Current.IsConnected)
                    throw new Exception("no internet connection");
                List<TaskOfCurUser> tasks = null;
                try
                {
                    using (MRestService restService = new MRestService())
                    {
                        SQlLiteDataSource sqlite = SQlLiteDataSource.SQlLiteDataSourceTon;
                        // Posts loc 0 with tid, where the overload above posts id with tid; the
                        // endpoint path is the same.
                        var result = await restService.MakePostRequestByHttpClient("api/Company/GetTaskByID", MRestService.SerializeContent(new { loc = 0, tid = tid }), true, true);
                        fullresult = restService.fullresult;
                        if (restService.fullresult.Success)
                        {
                            tasks = JsonConvert.DeserializeObject<List<TaskOfCurUser>>(result);
                            if (tasks.Count != 0)
                            {
                                foreach (var item in tasks)
                                {
                                    // The cache lookup and the insert both go through the
                                    // inbox-task methods, not the team-member ones used by the
                                    // overload above.
                                    if (sqlite.FindIDInboxTasks(item.Id) == null)
                                    {
                                        if (item.SeenState == SeenState.Localwaiting)
                                        {
                                            // The Localwaiting glyph is a plain timer character.
                                            item.Seen = "⏲";
                                            item.SeenColor = "#000";
                                        }
                                        if (item.SeenState == SeenState.SentToNetworkOwner)
                                        {
                                            item.Seen = "✓";
                                            item.SeenColor = "#000";
                                        }
                                        if (item.SeenState == SeenState.AddToListSeenReciver)
                                        {
                                            item.Seen = "✓✓";
                                            item.SeenColor = "#000";
                                        }
                                        if (item.SeenState == SeenState.OpenDetailsSeenReciver)
                                        {
                                            item.Seen = "✓✓";
                                            item.SeenColor = "#2196F3";
                                        }

                                        sqlite.AddInboxTasks(item);
                                    }
                                    else
                                    {
                                        // The update branch applies its own seen-state mapping
                                        // before UpdateAllInboxTask writes the row back.
                                        if (item.SeenState == SeenState.Localwaiting)
                                        {
                                            item.Seen = "⏲";
                                            item.SeenColor = "#2196F3";
                                        }
                                        if (item.SeenState == SeenState.SentToNetworkOwner)
                                        {
                                            item.Seen = "✓";
                                            item.SeenColor = "#000";
                                        }
                                        if (item.SeenState == SeenState.AddToListSeenReciver)
                                        {
                                            item.Seen = "✓✓";
                                            item.SeenColor = "#000";
                                        }
                                        if (item.SeenState == SeenState.OpenDetailsSeenReciver)
                                        {
                                            item.Seen = "✓✓";
                                            item.SeenColor = "#2196F3";
                                        }

                                        sqlite.UpdateAllInboxTask(item);
                                    }
                                }
                                // Pruning covers the cached current-user rows of this tid. Any of
                                // them missing from this response is removed.
                                foreach (var item in sqlite.GetTaskOfInboxCurUser().Where(t => t.TaskId == tid).ToList())
                                {
                                    // ToList above takes a snapshot of the filtered rows before
                                    // any DeleteInboxTask call, so deletions do not alter the
                                    // sequence being walked. Example: for tid 7, cached rows 10
                                    // and 11 and a reply with 11 and 12; 12 was inserted above,
                                    // and 10 is deleted here.
                                    if (!tasks.Any(t => t.Id == item.Id))
                                    {
                                        sqlite.DeleteInboxTask(item);
                                    }
                                }
                            }
                        }
                        // Returns null when the request did not report Success. It returns an
                        // empty list, with the cache left unchanged, when the server had no tasks,
                        // and otherwise the list with its display fields set.
                        return tasks;
                    }
                }
                catch (Exception e)
                {
                    throw new Exception(e.Message);
                }

            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
        }
    }
}
