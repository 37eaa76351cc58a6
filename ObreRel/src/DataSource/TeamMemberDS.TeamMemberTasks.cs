/*
 * Wraps a set of POST endpoints for team tasks, approvals, ratings, notifications, team members,
 * to-dos and account changes. Each method first checks connectivity through CrossConnectivity and
 * throws if offline, then opens a disposable MRestService, posts to a fixed endpoint, and copies
 * the service's fullresult into the class's fullresult field so the caller can inspect the outcome
 * of the latest call. Most list-returning methods deserialize the response with Newtonsoft.Json
 * only when fullresult.Success is true and otherwise return null. The team task and to-do methods
 * also mirror the server list into the SQLite singleton: they insert unknown ids, update known
 * ones, then remove local rows whose ids the server no longer returns. Exceptions raised inside
 * the try blocks are re-thrown as a plain Exception carrying only the original message.
 */
using Plugin.Connectivity;
using Plugin.Connectivity.Abstractions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using ObreRel.Helper;
using ObreRel.Model;
using ObreRel.SQLite;

namespace ObreRel.DataSource
{
    public partial class TeamMemberDS
    {
        //Network CLient
        public async Task<List<UnApprovedTasks>> GetUnApprovedTasks()
        {
            // The connectivity check sits before the try, so this exception reaches the caller as
            // thrown rather than being re-wrapped by the catch below.
            if (!CrossConnectivity.Current.IsConnected) throw new Exception("no internet connection");
            try
            {
                // Stays null when the server reports failure, so callers must tell null (request
                // failed) apart from an empty list (no unapproved tasks).
                List<UnApprovedTasks> myData = null;

                using (MRestService dataService = new MRestService())
                {
                    // Posts with no body content; the raw response text is kept so it can be
                    // deserialized only after the success flag is checked.
                    string result = await dataService.MakePostRequestByHttpClient("api/Company/GetUserUnAppprovedTask", null, needToken: true);
                    // fullresult is copied before Success is tested, so the class field reflects
                    // this call even when it failed and myData remains null.
                    fullresult = dataService.fullresult;
                    if (dataService.fullresult.Success)
                    {
                        // The response is expected to be a JSON array of UnApprovedTasks; text of
                        // any other shape throws here and is re-wrapped by the catch.
                        myData = Newtonsoft.Json.JsonConvert.DeserializeObject<List<UnApprovedTasks>>(result);
                    }

                }

                return myData;
            }
            catch (Exception ex)
            {
                // Re-wrapping keeps only the message, so callers always see the base Exception
                // type whatever the original failure was.
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Sends the task Id and returns the raw response string without checking Success; callers
        /// have to read fullresult to learn whether the approval was accepted.
        /// </summary>
        public async Task<string> ApprovedTasks(int Id)
        {

            if (!CrossConnectivity.Current.IsConnected) throw new Exception("no internet connection");
            try
            {
                // Starts as an empty string and is replaced by the awaited response before it is
                // returned.
                string result = "";

                using (MRestService dataService = new MRestService())
                {
                    result = await dataService.MakePostRequestByHttpClient("api/Company/ApproveUserTask", MRestService.SerializeContent(new { Id = Id }), needToken: true);
                    fullresult = dataService.fullresult;

                }

                return result;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Sends the task Id, the rejection reason as RejectedReason and uID as RejectorId, and
        /// returns the raw response, leaving success checks to the caller through fullresult.
        /// </summary>
        public async Task<string> RejectedTasks(int Id, string reason, int uID)
        {
            if (!CrossConnectivity.Current.IsConnected) throw new Exception("no internet connection");
            try
            {
                string result = "";

                using (MRestService dataService = new MRestService())
                {
                    // The anonymous object's property names become the JSON field names, so
                    // renaming Id, RejectedReason or RejectorId changes what the endpoint
                    // receives.
                    result = await dataService.MakePostRequestByHttpClient("api/Company/RejectUserTask", MRestService.SerializeContent(new { Id = Id, RejectedReason = reason, RejectorId = uID }), needToken: true);
                    fullresult = dataService.fullresult;

                }

                return result;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Rates a user task by sending id as UserTaskId and the float rate as Rate; the raw
        /// response is returned and the outcome is exposed through fullresult.
        /// </summary>
        public async Task<string> RateTasks(int id, float rate)
        {

            if (!CrossConnectivity.Current.IsConnected) throw new Exception("no internet connection");
            try
            {
                string result = "";

                using (MRestService dataService = new MRestService())
                {
                    SQlLiteDataSource.SQlLiteDataSourceTon.GetMaxContactsID();
                    result = await dataService.MakePostRequestByHttpClient("api/Company/RateUserTask", MRestService.SerializeContent(new { UserTaskId = id, Rate = rate }), true);
                    fullresult = dataService.fullresult;

                }

                return result;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Same flow as GetUnApprovedTasks but against the notification list endpoint; a null
        /// result means the server reported failure.
        /// </summary>
        public async Task<List<Notifications>> GetNotifications()
        {

            if (!CrossConnectivity.Current.IsConnected) throw new Exception("no internet connection");
            try
            {
                List<Notifications> myData = null;

                using (MRestService dataService = new MRestService())
                {
                    string result = await dataService.MakePostRequestByHttpClient("api/Company/GetNotificationList", null, needToken: true);
                    fullresult = dataService.fullresult;
                    if (dataService.fullresult.Success)
                    {
                        myData = Newtonsoft.Json.JsonConvert.DeserializeObject<List<Notifications>>(result);
                    }

                }

                return myData;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }
        /// <summary>
        /// Fetches team members incrementally, keyed on the largest contact id already stored
        /// locally, and returns them as an ObservableCollection for binding.
        /// </summary>
        public async Task<ObservableCollection<TeamMember>> GetTeamMembers()
        {
            if (!CrossConnectivity.Current.IsConnected) throw new Exception("no internet connection");
            try
            {

                using (MRestService dataService = new MRestService())
                {
                    ObservableCollection<TeamMember> myData = new ObservableCollection<TeamMember>();
                    // The highest locally stored contact id is read before the request and sent as
                    // mineLastRowID in the body.
                    int lastRowID = SQlLiteDataSource.SQlLiteDataSourceTon.GetMaxContactsID();
                    //from database
                    string result = await dataService.MakePostRequestByHttpClient("api/Company/GetTeamMemebr", MRestService.SerializeContent(new { mineLastRowID = lastRowID }), needToken: true);
                    fullresult = dataService.fullresult;

                    // On failure the method returns null, while a successful but empty reply
                    // yields an empty collection, so the two cases stay distinguishable.
                    if (dataService.fullresult.Success)
                    {


                        //deserialize data
                        List<TeamMember> teamMembers = Newtonsoft.Json.JsonConvert.DeserializeObject<List<TeamMember>>(result);

                        //add to observable collection
                        if (teamMembers.Count != 0)
                        {
                            // Items are copied one at a time into the ObservableCollection created
                            // above, preserving the server's order.
                            foreach (var item in teamMembers)
                            {

                                myData.Add(item);

                            }
                        }

                        return myData;
                    }
                    else
                        return null;
                }

            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }
        /// <summary>
        /// Downloads the tasks for id (sent as mineLastRowId with UserId 0), fills display fields
        /// on each, upserts them into SQLite and removes stale local rows, then returns the
        /// downloaded list.
        /// </summary>
        public async Task<List<TaskOfTeamMember>> GetTaskOfTeamMemebr(int id)
        {
            if (!CrossConnectivity.Current.IsConnected) throw new Exception("no internet connection");
            try
            {

                List<TaskOfTeamMember> myData = null;
                using (MRestService dataService = new MRestService())
                {
                    SQlLiteDataSource data = SQlLiteDataSource.SQlLiteDataSourceTon;
                    // Unlike most calls here, this one passes a fourth boolean argument to
                    // MakePostRequestByHttpClient, with both flags positional.
                    string result = await dataService.MakePostRequestByHttpClient("api/Company/GetTasksOfTeamMemebr", MRestService.SerializeContent(new { mineLastRowId = id, UserId = 0 }), true, true);
                    fullresult = dataService.fullresult;

                    if (dataService.fullresult.Success)
                    {
                        myData = Newtonsoft.Json.JsonConvert.DeserializeObject<List<TaskOfTeamMember>>(result);

                        if (myData.Count != 0)
                        {
                            foreach (var item in myData)
                            {
                                // IsRated and Rate arrive nullable; they are normalized so later
                                // comparisons and bindings see concrete values. For example, an
                                // item with IsRated null and Rate null becomes IsRated false, Rate
                                // 0.
                                if (item.IsRated == null)
                                {
                                    item.IsRated = false;
                                }
                                if (item.Rate == null)
                                {
                                    item.Rate = 0;
                                }
                                // ColorRate takes one color string when the task is rated and
                                // "#000" otherwise; after normalization IsRated is never null
                                // here, so exactly one branch applies.
                                if (item.IsRated == true)
                                {
                                    item.ColorRate = "#f4bf42";
                                }
                                else
                                {
                                    item.ColorRate = "#000";
                                }
                                // Maps SeenState to a Seen glyph and SeenColor.
                                // AddToListSeenReciver and OpenDetailsSeenReciver share the "✓✓"
                                // glyph and differ only in color; any state outside these four
                                // leaves Seen and SeenColor as deserialized.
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

                                // Upsert by task id: FindIDMember returning null means no local
                                // row yet, so the item is inserted; otherwise the stored row is
                                // updated with the server copy.
                                if (data.FindIDMember(item.Id) == null)
                                {
                                    data.AddTasksTeamMember(item);
                                }
                                else
                                {
                                    data.UpdateTaskOfTeamMember(item);
                                }
                            }
                            // Local rows for this id whose task id is absent from the server reply
                            // are cleared. Example: local ids {5, 7, 9} and server ids {5, 9}
                            // clear only 7. This runs only when the server returned at least one
                            // task, so an empty reply leaves local rows untouched.
                            foreach (var item in data.GetTaskOfTeamMember(id))
                            {
                                if (myData.Any(t => t.Id == item.Id) == false)
                                {
                                    data.ClearTaskOfTeamMember(item);
                                }
                            }
                        }

                    }

                }

                return myData;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }
        /// <summary>
        /// Performs the same download and SQLite sync as GetTaskOfTeamMemebr, but passes needToken
        /// by name with no fourth argument. The display normalization is repeated in both the
        /// insert and update branches, so a change to the mapping has to be made in three places.
        /// </summary>
        public async Task<List<TaskOfTeamMember>> GetTaskOfTeamMemebrNotificatiom(int id, int tid)
        {
            if (!CrossConnectivity.Current.IsConnected) throw new Exception("no internet connection");
            try
            {

                List<TaskOfTeamMember> myData = null;
                SQlLiteDataSource data = SQlLiteDataSource.SQlLiteDataSourceTon;
                using (MRestService dataService = new MRestService())
                {
                   
                    // Uses the same endpoint and body shape as GetTaskOfTeamMemebr, so both
                    // methods store and reconcile the same local rows.
                    string result = await dataService.MakePostRequestByHttpClient("api/Company/GetTasksOfTeamMemebr", MRestService.SerializeContent(new { mineLastRowId = id, UserId = 0 }), needToken: true);
                    fullresult = dataService.fullresult;

                    if (dataService.fullresult.Success)
                    {
                        myData = Newtonsoft.Json.JsonConvert.DeserializeObject<List<TaskOfTeamMember>>(result);

                        if (myData.Count != 0)
                        {
                            foreach (var item in myData)
                            {
                                // The insert branch normalizes the item and then calls
                                // AddTasksTeamMember; the else branch applies identical
                                // normalization before UpdateTaskOfTeamMember.
                                if (data.FindIDMember(item.Id)==null)
                                {
                                    if(item.IsRated== null)
                                    {
                                        item.IsRated = false;
                                    }
                                    if (item.Rate == null)
                                    {
                                        item.Rate = 0;
                                    }
                                    if (item.IsRated==true)
                                    {
                                        item.ColorRate = "#f4bf42";
                                    }
                                    else
                                    {
                                        item.ColorRate = "#000";
                                    }
                                    if(item.SeenState == SeenState.Localwaiting)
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
                                    data.AddTasksTeamMember(item);
                                }
                                else
                                {
                                    if (item.IsRated == null)
                                    {
                                        item.IsRated = false;
                                    }
                                    if (item.Rate == null)
                                    {
                                        item.Rate = 0;
                                    }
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
                                    data.UpdateTaskOfTeamMember(item);
                                }

                
                            }
                            // Reconciliation runs as in GetTaskOfTeamMemebr: any local task for
                            // this id that the server omitted is cleared, but only when the reply
                            // was non-empty.
                            foreach (var item in data.GetTaskOfTeamMember(id))
                            {
                                if(myData.Any(t=>t.Id== item.Id)==false)
                                {
                                    data.ClearTaskOfTeamMember(item);
                                }
                            }
                        }

                    }

                }

                return myData;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }
        /// <summary>
        /// Fetches one task's detail for a team member and refreshes the stored detail row if one
        /// exists; it never inserts a new detail row.
        /// </summary>
        public async Task<List<TaskOfTeamMember>> GetUserTaskMemberDeatail(int id, int userid)
        {
            if (!CrossConnectivity.Current.IsConnected) throw new Exception("no internet connection");
            try
            {

                List<TaskOfTeamMember> myData = null;
                SQlLiteDataSource data = SQlLiteDataSource.SQlLiteDataSourceTon;

                using (MRestService dataService = new MRestService())
                {
                   
                    string result = await dataService.MakePostRequestByHttpClient("api/Company/GetUserTaskDeatail", MRestService.SerializeContent(new { Id = id, UserId = userid }), true);
                    fullresult = dataService.fullresult;

                    // The raw response is searched for the "[weak connection]" marker before the
                    // success flag is read; when the marker is found the call fails with the same
                    // message as the offline check.
                    if (!result.Contains("[weak connection]"))
                    {
                        if (dataService.fullresult.Success)
                        {
                            myData = Newtonsoft.Json.JsonConvert.DeserializeObject<List<TaskOfTeamMember>>(result);
                            if (myData.Count != 0)
                            {
                                // Only the first returned element is used, and its TaskId and
                                // UserId are cast to int to look up the stored detail; a null in
                                // either would make the cast throw, which the catch re-wraps.
                                if (data.FindIDTeamTaskDetails((int)myData[0].TaskId, (int)myData[0].UserId) != null)
                                {
                                    data.UpdateTeamTaskDetails(myData[0]);
                                }
                               data.GetTaskOfTeamMember(userid);
                            }
                        }

                        // Returns null when the server reports failure and the deserialized list
                        // otherwise, whether or not a stored detail row was updated.
                        return myData;
                    }
                    else
                    {                        
                        throw new Exception("no internet connection");
                    }

                }
              
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }
        /// <summary>
        /// Calls the same detail endpoint as GetUserTaskMemberDeatail but deserializes into
        /// TaskOfCurUser, performs no weak-connection check and writes nothing to SQLite.
        /// </summary>
        public async Task<List<TaskOfCurUser>> GetUserTaskDeatail(int id, int userid)
        {
            if (!CrossConnectivity.Current.IsConnected) throw new Exception("no internet connection");
            try
            {
                List<TaskOfCurUser> myData = null;

                using (MRestService dataService = new MRestService())
                {
                    SQlLiteDataSource data = SQlLiteDataSource.SQlLiteDataSourceTon;
                    string result = await dataService.MakePostRequestByHttpClient("api/Company/GetUserTaskDeatail", MRestService.SerializeContent(new { Id = id, UserId = userid }), true, true);
                    fullresult = dataService.fullresult;

                    if (dataService.fullresult.Success)
                    {
                        myData = Newtonsoft.Json.JsonConvert.DeserializeObject<List<TaskOfCurUser>>(result);
                    }

                    // The return sits inside the using block, so the service is disposed after
                    // myData is chosen and before the task completes.
                    return myData;
                }

            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }
        /// <summary>
        /// Requests task detail with Id fixed at 0 and tid sent as UserId, returning the
        /// TaskOfCurUser list or null when the server reports failure.
        /// </summary>
        public async Task<List<TaskOfCurUser>> GetTaskOfCurUserNotification(int tid)
        {
            if (!CrossConnectivity.Current.IsConnected) throw new Exception("no internet connection");
            try
            {
                int id = 0;
                List<TaskOfCurUser> myData = null;
                
                using (MRestService dataService = new MRestService())
                {

                    string result = await dataService.MakePostRequestByHttpClient("api/Company/GetUserTaskDeatail", MRestService.SerializeContent(new { Id = id, UserId = tid }), true, true);
                    fullresult = dataService.fullresult;

                    if (dataService.fullresult.Success)
                    {
                        myData = Newtonsoft.Json.JsonConvert.DeserializeObject<List<TaskOfCurUser>>(result);

                    }

                    return myData;
                }
               

            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }
        /// <summary>
        /// Downloads the to-do list for task id and user userid, stamps both ids onto every item,
        /// upserts them into SQLite and deletes local to-dos for the task that the server no longer
        /// lists.
        /// </summary>
        public async Task<List<ToDoTeamMembers>> GetTeamMemberTaskTodoList(int id, int userid)
        {
            // These locals are set up before the connectivity check, so the SQLite singleton is
            // obtained even when the method then throws for being offline.
            List<ToDoTeamMembers> myData = null;
            SQlLiteDataSource data = SQlLiteDataSource.SQlLiteDataSourceTon;

            if (!CrossConnectivity.Current.IsConnected) throw new Exception("no internet connection");
            try
            {
                using (MRestService dataService = new MRestService())
                {
                    string result = await dataService.MakePostRequestByHttpClient("api/Company/GetUserTodoList", MRestService.SerializeContent(new { Id = id, UserId = userid }), needToken: true);
                    fullresult = dataService.fullresult;

                    if (dataService.fullresult.Success)
                    {
                        myData = Newtonsoft.Json.JsonConvert.DeserializeObject<List<ToDoTeamMembers>>(result);
                        if (myData.Count != 0)
                        {                          

                            foreach (var item in myData)
                            {
                                // Both branches overwrite UserId and TaskId with the request
                                // values before storing, so stored rows always carry the ids used
                                // to fetch them regardless of what the server sent.
                                if(data.FindIDTeamTodo(item.Id)==null)
                                {
                                    item.UserId = userid;
                                    item.TaskId = id;
                                    data.AddTeamTodo(item);
                                }
                                else
                                {
                                    item.UserId = userid;
                                    item.TaskId = id;
                                    data.UpdateAllTeamTodo(item);
                                }
                            }
                           

                            // ToList materializes the task's local to-dos before any are deleted,
                            // so DeleteTeamTodo runs against a fixed snapshot. Stale rows are
                            // found by task id alone, and this pass is skipped when the server
                            // returned no items.
                            foreach (var item in data.GetTodoTeam(id).ToList())
                            {
                                if (myData.Any(t => t.Id == item.Id) == false)
                                {
                                    data.DeleteTeamTodo(item);
                                }
                            }
                        }
                    }

                   return myData;
                }

            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }
        /// <summary>
        /// Marks a notification as read by posting its id as NotificationId, returning the raw
        /// response with the outcome available through fullresult.
        /// </summary>
        public async Task<string> ChangeNotificationsState(int id,NotificationState state)
        {
            if (!CrossConnectivity.Current.IsConnected) throw new Exception("no internet connection");
            try
            {
                string result = "";

                using (MRestService dataService = new MRestService())
                {
                    result = await dataService.MakePostRequestByHttpClient("api/Company/ReadNotificationById", MRestService.SerializeContent(new { NotificationId = id }), true);
                    fullresult = dataService.fullresult;

                }

                return result;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }
        /// <summary>
        /// Posts the new phone number together with the password in the body, returning the raw
        /// server response without checking Success.
        /// </summary>
        public async Task<string> ChangePhoneNumber(string Phonenumber,string pass)
        {

            if (!CrossConnectivity.Current.IsConnected) throw new Exception("no internet connection");
            try
            {
                string result = "";

                using (MRestService dataService = new MRestService())
                {
                    result = await dataService.MakePostRequestByHttpClient("api/Company/ChangePhoneNumber", MRestService.SerializeContent(new { PhoneNumber = Phonenumber, Password = pass }), true);
                    fullresult = dataService.fullresult;

                }

                return result;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Sends the contact list wrapped under a single userContacts property, so the body is an
        /// object holding an array rather than a bare array.
        /// </summary>
        public async Task<string> SendReport(List<UserContact> userContacts)
        {

            if (!CrossConnectivity.Current.IsConnected) throw new Exception("no internet connection");
            try
            {
                string result = "";

                using (MRestService dataService = new MRestService())
                {
                    result = await dataService.MakePostRequestByHttpClient("api/Company/SendReport", MRestService.SerializeContent(new { userContacts= userContacts }), true);
                    fullresult = dataService.fullresult;

                }

                return result;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }
    }
}
