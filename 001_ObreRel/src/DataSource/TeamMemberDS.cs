/*
 * Builds query-string URLs for team, task, to-do, review, attachment and performance endpoints and
 * sends each one through AppRestConnection.GetDataFromServer, whether it reads or changes data.
 * Every URL is AppMethods.ConnectType, AppSetting.BaseServerUrl, a WebAPI path and the
 * AppMethods.Token and AppMethods.PermntToken strings, followed by the method's own parameters.
 * Each call stores its response in the shared fullresult property. On success, read methods parse
 * responseData with AppMethods.ObjectFromString and write methods return a response string. An
 * unsuccessful response becomes an Exception carrying responseText, and a few contact and
 * performance methods also copy each server record into a new UserContact on the main thread.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Plugin.Connectivity;
using Plugin.Media;
using Plugin.Media.Abstractions;
using ObreRel.Helper;
using ObreRel.Model;
using PCLStorage;
using Xamarin.Forms;
using static ObreRel.Helper.PerfectiOSHelper;

namespace ObreRel.DataSource
{
    /// <summary>
    /// Holds no state of its own apart from fullresult, so one instance can serve several screens,
    /// but each call replaces what the previous call left in that property.
    /// </summary>
    public class TeamMemberDS
    {
        /// <summary>
        /// Holds the response of the most recent request made through this instance; every method
        /// except RemoveTeamMemebr assigns it before reading Success, responseData, responseMessage
        /// or responseText from it.
        /// </summary>
        public DataServiceResponse fullresult { get; set; }
        /// <summary>
        /// Fetches one task's details for a given user by TaskID and UserID.
        /// GetTeamMemberTaskDeatail sends exactly the same URL and differs only in parsing the
        /// payload as TaskOfTeamMember.
        /// </summary>
        public async Task<List<TaskOfCurUser>> GetUserTaskDeatail(int id, int userid)
        {
            // Resets the property first, so while the request is awaited fullresult holds an empty
            // response instead of the previous call's result.
            fullresult = new DataServiceResponse();
            string URI = AppMethods.ConnectType + AppSetting.BaseServerUrl + WebAPI.GetTaskDetails + AppMethods.Token + AppMethods.PermntToken + "&TaskID=" + id + "&UserID=" + userid;
            fullresult = await AppRestConnection.GetDataFromServer(URI);
            if (fullresult.Success)
            {
                // responseData is converted to text with ToString and parsed again, so the payload
                // must be a list whose fields map onto TaskOfCurUser.
                var serverTask = AppMethods.ObjectFromString<List<TaskOfCurUser>>(fullresult.responseData.ToString());
                return serverTask;
            }
            else
                throw new Exception(fullresult.responseText);
        }
        /// <summary>
        /// Reads the current user's team in two stages. The outer payload is parsed as a
        /// Connected_Between_2_Devices_Info_Response, and its SharedRelationships value is turned
        /// back into text and parsed a second time into TeamMember items.
        /// </summary>
        public async Task<ObservableCollection<TeamMember>> GetTeamMemeb()
        {
            try
            {
                string URI = AppMethods.ConnectType + AppSetting.BaseServerUrl + WebAPI.GetMyTeamMember + AppMethods.Token + AppMethods.PermntToken;
                fullresult = await AppRestConnection.GetDataFromServer(URI);
                if (fullresult.Success)
                {
                    var ServerData1 = AppMethods.ObjectFromString<Connected_Between_2_Devices_Info_Response>(fullresult.responseData.ToString());
                    // SharedRelationships is read without a null check, so a response lacking it
                    // raises NullReferenceException here, which the catch below passes on to the
                    // caller.
                    var ServerData = AppMethods.ObjectFromString<ObservableCollection<TeamMember>>(ServerData1.SharedRelationships.ToString());
                    return ServerData;
                }
                else
                    throw new Exception(fullresult.responseText);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Requests the team members' task list with CalledFrom=A. GetTasksOfMyMembers calls the
        /// same WebAPI.GetTasksOfTeamMemebr endpoint with CalledFrom=B and parses into
        /// TaskOfMyTeam, so the two differ only in that value and the parsed type.
        /// </summary>
        public async Task<List<TaskOfTeamMember>> GetTasksOfTeamMemebr(int id, string y)
        {
            string URI = AppMethods.ConnectType + AppSetting.BaseServerUrl + WebAPI.GetTasksOfTeamMemebr + AppMethods.Token + AppMethods.PermntToken + "&CalledFrom=A";
            fullresult = await AppRestConnection.GetDataFromServer(URI);
            if (fullresult.Success)
            {
                var serverTask = AppMethods.ObjectFromString<List<TaskOfTeamMember>>(fullresult.responseData.ToString());
                return serverTask;
            }
            else
                throw new Exception(fullresult.responseText);
        }
        /// <summary>
        /// Same request as GetUserTaskDeatail, for screens that bind to TaskOfTeamMember items.
        /// </summary>
        public async Task<List<TaskOfTeamMember>> GetTeamMemberTaskDeatail(int id, int userid)
        {
            fullresult = new DataServiceResponse();
            string URI = AppMethods.ConnectType + AppSetting.BaseServerUrl + WebAPI.GetTaskDetails + AppMethods.Token + AppMethods.PermntToken + "&TaskID=" + id + "&UserID=" + userid;
            fullresult = await AppRestConnection.GetDataFromServer(URI);
            if (fullresult.Success)
            {
                var serverTask = AppMethods.ObjectFromString<List<TaskOfTeamMember>>(fullresult.responseData.ToString());
                return serverTask;
            }
            else
                throw new Exception(fullresult.responseText);
        }
        public async Task<List<ToDoTeamMembers>> GetTeamMemberTaskTodoList(int id, int userid)
        {
            string URI = AppMethods.ConnectType + AppSetting.BaseServerUrl + WebAPI.GetTaskUserToDoList + AppMethods.Token + AppMethods.PermntToken + "&TaskID=" + id + "&UserID=" + userid;
            fullresult = await AppRestConnection.GetDataFromServer(URI);
            if (fullresult.Success)
            {
                var serverTask = AppMethods.ObjectFromString<List<ToDoTeamMembers>>(fullresult.responseData.ToString());
                return serverTask;
            }
            else
                throw new Exception(fullresult.responseText);
        }
        /// <summary>
        /// Uses CalledFrom=B on the team task endpoint and returns the rows as TaskOfMyTeam.
        /// </summary>
        public async Task<List<TaskOfMyTeam>> GetTasksOfMyMembers()
        {
            string URI = AppMethods.ConnectType + AppSetting.BaseServerUrl + WebAPI.GetTasksOfTeamMemebr + AppMethods.Token + AppMethods.PermntToken + "&CalledFrom=B";
            fullresult = await AppRestConnection.GetDataFromServer(URI);
            if (fullresult.Success)
            {
                var serverTask = AppMethods.ObjectFromString<List<TaskOfMyTeam>>(fullresult.responseData.ToString());
                return serverTask;
            }
            else
                throw new Exception(fullresult.responseText);
        }
        /// <summary>
        /// Loads the review comments on a task for one user, parsed into CommentsTaskDetails items;
        /// AddReview and DeleteReview change this same list.
        /// </summary>
        public async Task<List<CommentsTaskDetails>> GetUserReviews(int id, int userid, int MaxID)
        {
            string URI = AppMethods.ConnectType + AppSetting.BaseServerUrl + WebAPI.GetTaskReviews + AppMethods.Token + AppMethods.PermntToken + "&TaskID=" + id + "&UserID=" + userid;
            fullresult = await AppRestConnection.GetDataFromServer(URI);
            if (fullresult.Success)
            {
                var serverTask = AppMethods.ObjectFromString<List<CommentsTaskDetails>>(fullresult.responseData.ToString());
                return serverTask;
            }
            else
                throw new Exception(fullresult.responseText);
        }
        /// <summary>
        /// Sends every editable task field in a single request and returns the server's
        /// responseMessage when the update succeeds.
        /// </summary>
        public async Task<string> UpdateTask(GroupTaskType groupTaskType, int taskid, string title, string description, DateTime startDate, DateTime endDate, Priority priority,bool? isReapted,TaskRepeatedPeriod? taskRepeatedPeriodDB, DateTime EndRepeat)
        {
            // isReapted maps both null and false to 0 and only true to 1, so isReapted = null
            // sends NewIsRepeated=0. priority and taskRepeatedPeriodDB go out as their integer
            // enum values, and casting a null taskRepeatedPeriodDB throws
            // InvalidOperationException before any request is made. The three DateTime values use
            // their default ToString, so their text follows the device's current culture, unlike
            // the yyyy-MM-dd dates in the performance queries.
            string URI = AppMethods.ConnectType + AppSetting.BaseServerUrl + WebAPI.UpdateTaskDetails + AppMethods.Token + AppMethods.PermntToken + "&TaskID=" + taskid + "&NewTitle=" + title + "&NewDescription=" + description + "&NewStartDate=" + startDate + "&NewDueDate=" + endDate + "&NewProrityLevel=" + (int)priority +"&NewIsRepeated="+ (isReapted == true ?1:0) + "&NewRepeatedPeriod=" +(int)taskRepeatedPeriodDB+ "&EndRepeatDate="+EndRepeat;
            fullresult = await AppRestConnection.GetDataFromServer(URI);
            if (fullresult.Success)
            {
                return fullresult.responseMessage;
            }
            else
                throw new Exception(fullresult.responseText);
        }
        /// <summary>
        /// Sends a completion percentage and a rating for one user on one task. percen goes out as
        /// Percent and rate as the lowercase rate parameter, both in their default string form, and
        /// neither is range-checked here.
        /// </summary>
        public async Task<string> UpdateTaskAmeter(GroupTaskType groupTaskType, int percen, int taskid, int userid, float rate)
        {
            string URI = AppMethods.ConnectType + AppSetting.BaseServerUrl + WebAPI.UpdateTaskRate + AppMethods.Token + AppMethods.PermntToken + "&TaskID=" + taskid + "&UserID=" + userid + "&Percent="+ percen+ "&rate="+rate;
            fullresult = await AppRestConnection.GetDataFromServer(URI);
            if (fullresult.Success)
            {
                return fullresult.responseMessage;
            }
            else
                throw new Exception(fullresult.responseText);
        }
        public async Task<List<ToDoInbox>> GetUserTaskTodoList(int id, int userid)
        {
            string URI = AppMethods.ConnectType + AppSetting.BaseServerUrl + WebAPI.GetTaskUserToDoList + AppMethods.Token + AppMethods.PermntToken + "&TaskID=" + id+"&UserID="+userid;
            fullresult = await AppRestConnection.GetDataFromServer(URI);
            if (fullresult.Success)
            {
                var serverTask = AppMethods.ObjectFromString<List<ToDoInbox>>(fullresult.responseData.ToString());
                return serverTask;
            }
            else
                throw new Exception(fullresult.responseText);
        }
        /// <summary>
        /// Fetches a task's details as its owner sees them, using the WebAPI.GetTaskDetail endpoint
        /// with only TaskID. The user-specific lookups above use WebAPI.GetTaskDetails and also
        /// send a UserID.
        /// </summary>
        public async Task<List<TasksOfCurOwner>> GetUserOwnerTaskDetail(int id)
        {
            string URI = AppMethods.ConnectType + AppSetting.BaseServerUrl + WebAPI.GetTaskDetail + AppMethods.Token + AppMethods.PermntToken + "&TaskID=" + id;
            fullresult = await AppRestConnection.GetDataFromServer(URI);
            if (fullresult.Success)
            {
                var serverTask = AppMethods.ObjectFromString<List<TasksOfCurOwner>>(fullresult.responseData.ToString());
                return serverTask;
            }
            else
                throw new Exception(fullresult.responseText);
        }
        public async Task<List<ToDoSent>> GetTaskTodoList(int id)
        {
            string URI = AppMethods.ConnectType + AppSetting.BaseServerUrl + WebAPI.GetTaskToDoList + AppMethods.Token + AppMethods.PermntToken + "&TaskID=" + id;
            fullresult = await AppRestConnection.GetDataFromServer(URI);
            if (fullresult.Success)
            {
                var serverTask = AppMethods.ObjectFromString<List<ToDoSent>>(fullresult.responseData.ToString());
                return serverTask;
            }
            else
                throw new Exception(fullresult.responseText);
        }
        /// <summary>
        /// Replaces the description of a task-level to-do. AddToDo and RemoveToDo act on the same
        /// list through InsertTododList and RemoveTododList and, like this method, return
        /// responseMessage.
        /// </summary>
        public async Task<string> EditToDo(int todoid, string text)
        {
            string URI = AppMethods.ConnectType + AppSetting.BaseServerUrl + WebAPI.EditTododList + AppMethods.Token + AppMethods.PermntToken + "&ToDoID=" + todoid + "&Description=" + text;
            fullresult = await AppRestConnection.GetDataFromServer(URI);
            if (fullresult.Success)
            {
                return fullresult.responseMessage;
            }
            else
                throw new Exception(fullresult.responseText);
        }
        public async Task<string> RemoveToDo(int todoid)
        {
            string URI = AppMethods.ConnectType + AppSetting.BaseServerUrl + WebAPI.RemoveTododList + AppMethods.Token + AppMethods.PermntToken + "&ToDoID=" + todoid;
            fullresult = await AppRestConnection.GetDataFromServer(URI);
            if (fullresult.Success)
            {
                return fullresult.responseMessage;
            }
            else
                throw new Exception(fullresult.responseText);
        }
        /// <summary>
        /// Adds a to-do to the task as a whole by TaskID; AddNewToDoToUser adds one to a single
        /// user's list instead.
        /// </summary>
        public async Task<string> AddToDo(int taskid, string text)
        {
            string URI = AppMethods.ConnectType + AppSetting.BaseServerUrl + WebAPI.InsertTododList + AppMethods.Token + AppMethods.PermntToken + "&TaskID=" + taskid + "&Description=" + text;
            fullresult = await AppRestConnection.GetDataFromServer(URI);
            if (fullresult.Success)
            {
                return fullresult.responseMessage;
            }
            else
                throw new Exception(fullresult.responseText);
        }

        /// <summary>
        /// Sets the state of one user's to-do item. stateval is sent unchanged as SetNewState, with
        /// no range check in this method.
        /// </summary>
        public async Task<string> UpdateTodoState(int todoId,int userid,int stateval)
        {
            string URI = AppMethods.ConnectType + AppSetting.BaseServerUrl + WebAPI.UpdateUserToDoList + AppMethods.Token + AppMethods.PermntToken + "&ToDoID=" + todoId + "&UserID="+userid+"&SetNewState="+stateval;
            fullresult = await AppRestConnection.GetDataFromServer(URI);
            if (fullresult.Success)
            {
                return fullresult.responseMessage;
            }
            else
                throw new Exception(fullresult.responseText);
        }
        public async Task<string> RemoveToDoOfUser(int todoId)
        {
            string URI = AppMethods.ConnectType + AppSetting.BaseServerUrl + WebAPI.RemoveUserToDoList + AppMethods.Token + AppMethods.PermntToken + "&ToDoID=" + todoId;
            fullresult = await AppRestConnection.GetDataFromServer(URI);
            if (fullresult.Success)
            {
                return fullresult.responseMessage;
            }
            else
                throw new Exception(fullresult.responseText);
        }
        /// <summary>
        /// Adds a to-do for one user on a task and always sends CalledFrom=A along with TaskID,
        /// Description and UserID.
        /// </summary>
        public async Task<string> AddNewToDoToUser(int taskid, int userid, string text)
        {
            string URI = AppMethods.ConnectType + AppSetting.BaseServerUrl + WebAPI.InsertUserToDoList + AppMethods.Token + AppMethods.PermntToken + "&TaskID=" + taskid + "&Description="+text+"&CalledFrom=A" + "&UserID="+userid;
            fullresult = await AppRestConnection.GetDataFromServer(URI);
            if (fullresult.Success)
            {
                return fullresult.responseMessage;
            }
            else
                throw new Exception(fullresult.responseText);
        }
        /// <summary>
        /// Removes a review by its own ID rather than by task and user.
        /// </summary>
        public async Task<string> DeleteReview(int id)
        {
            string URI = AppMethods.ConnectType + AppSetting.BaseServerUrl + WebAPI.RemoveTaskReview + AppMethods.Token + AppMethods.PermntToken + "&ID=" + id;
            fullresult = await AppRestConnection.GetDataFromServer(URI);
            if (fullresult.Success)
            {
                return fullresult.responseMessage;
            }
            else
                throw new Exception(fullresult.responseText);
        }
        /// <summary>
        /// Posts a comment and a numeric rate for one user on a task; rate is appended in double's
        /// default string form.
        /// </summary>
        public async Task<string> AddReview(int taskid, int userid, string comm, double rate)
        {
            string URI = AppMethods.ConnectType + AppSetting.BaseServerUrl + WebAPI.InsertTaskReview + AppMethods.Token + AppMethods.PermntToken + "&TaskID=" + taskid + "&UserID=" + userid + "&Comment=" + comm + "&Rate=" + rate;
            fullresult = await AppRestConnection.GetDataFromServer(URI);
            if (fullresult.Success)
            {
                return fullresult.responseMessage;
            }
            else
                throw new Exception(fullresult.responseText);
        }
        /// <summary>
        /// Unassigns one user from one task; both IDs are required by the request.
        /// </summary>
        public async Task<string> RemoveUserfromTask(int taskid, int userid)
        {
            string URI = AppMethods.ConnectType + AppSetting.BaseServerUrl + WebAPI.RemoveUserFromTask + AppMethods.Token + AppMethods.PermntToken + "&TaskID=" + taskid + "&UserID=" + userid;
            fullresult = await AppRestConnection.GetDataFromServer(URI);
            if (fullresult.Success)
            {
                return fullresult.responseMessage;
            }
            else
                throw new Exception(fullresult.responseText);
        }
        /// <summary>
        /// Links a new team member by a code and also sends Settings.Udid as DeviceID. It uses
        /// WebAPI.AddUserToTask, a different path from WebAPI.GetAddUserToTask used by the
        /// AddUserToTask method below.
        /// </summary>
        public async Task<string> ADDTeamMemebr(string code)
        {
            string URI = AppMethods.ConnectType + AppSetting.BaseServerUrl + WebAPI.AddUserToTask + AppMethods.Token + AppMethods.PermntToken + "&Code=" + code + "&DeviceID=" + Settings.Udid;
            fullresult = await AppRestConnection.GetDataFromServer(URI);
            if (fullresult.Success)
            {
                return fullresult.responseMessage;
            }
            else
                throw new Exception(fullresult.responseText);
        }
        /// <summary>
        /// Removes a team link by sending memeberId as LinkID.
        /// </summary>
        public async Task<string> RemoveTeamMemebr(int memeberId)
        {
            string URI = AppMethods.ConnectType + AppSetting.BaseServerUrl + WebAPI.RemoveTeamMemeber + AppMethods.Token + AppMethods.PermntToken + "&LinkID=" + memeberId;
            // Declares a local fullresult that hides the property, so after this method the shared
            // fullresult still holds the previous request's response.
            var fullresult = await AppRestConnection.GetDataFromServer(URI);
            if (fullresult.Success)
            {
                return fullresult.responseMessage;
            }
            else
                throw new Exception(fullresult.responseText);
        }
        /// <summary>
        /// Loads the tasks assigned to the current user with CalledFrom=A. GetCreatedTasksByUser
        /// sends CalledFrom=B to the same GetTasksOfCurUser endpoint and parses the rows as
        /// TasksOfCurOwner.
        /// </summary>
        public async Task<List<TaskOfCurUser>> GetTasksOfCurUser(ObservableCollection<TaskOfCurUser> TasksList)
        {
            try
            {
                string URI = AppMethods.ConnectType + AppSetting.BaseServerUrl + WebAPI.GetTasksOfCurUser + AppMethods.Token + AppMethods.PermntToken + "&CalledFrom=A";


                fullresult = await AppRestConnection.GetDataFromServer(URI);
                if (fullresult.Success)
                {
                    var serverTask = AppMethods.ObjectFromString<List<TaskOfCurUser>>(fullresult.responseData.ToString());
                    return serverTask;
                }
                else
                    throw new Exception(fullresult.responseText);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Returns the task list for CalledFrom=B as TasksOfCurOwner records, the same type
        /// GetUserOwnerTaskDetail returns for a single task.
        /// </summary>
        public async Task<List<TasksOfCurOwner>> GetCreatedTasksByUser(int tasktype)
        {
            string URI = URI = AppMethods.ConnectType + AppSetting.BaseServerUrl + WebAPI.GetTasksOfCurUser + AppMethods.Token + AppMethods.PermntToken + "&CalledFrom=B";
            fullresult = await AppRestConnection.GetDataFromServer(URI);
            if (fullresult.Success)
            {
                var serverTask = AppMethods.ObjectFromString<List<TasksOfCurOwner>>(fullresult.responseData.ToString());
                return serverTask;
            }
            else
                throw new Exception(fullresult.responseText);
        }

        /// <summary>
        /// Calls UpdateTaskInDevices for one task ID and returns responseMessage. Any exception,
        /// including the one built from responseText, reaches the caller through the catch.
        /// </summary>
        public async Task<string> ChangeISDeltedTask(int Id)
        {
            try
            {
                string URI = AppMethods.ConnectType + AppSetting.BaseServerUrl + WebAPI.UpdateTaskInDevices + AppMethods.Token + AppMethods.PermntToken + "&TaskID=" + Id;

                fullresult = await AppRestConnection.GetDataFromServer(URI);
                if (fullresult.Success)
                {
                    return fullresult.responseMessage;
                }
                else
                    throw new Exception(fullresult.responseText);

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Deletes an owner's task through WebAPI.DeletTask with CalledFrom=B and returns the
        /// server's message.
        /// </summary>
        public async Task<string> RemoveTaskOfOwner(int Id)
        {
            try
            {
                string URI = AppMethods.ConnectType + AppSetting.BaseServerUrl + WebAPI.DeletTask + AppMethods.Token + AppMethods.PermntToken + "&TaskID=" + Id + "&CalledFrom=B";

                fullresult = await AppRestConnection.GetDataFromServer(URI);
                if (fullresult.Success)
                {
                    return fullresult.responseMessage;
                }
                else
                    throw new Exception(fullresult.responseText);

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Returns the members of a task with their per-task data for the current user, always
        /// starting from SqlMaxID=0. GetUsersOfAtaskState sends the identical URL and differs only
        /// in returning a List instead of an ObservableCollection.
        /// </summary>
        public async Task<ObservableCollection<TeamTasksList>> GetTodo(int id)
        {
            // Settings.User must be set before this call, because its UserID is read while the URL
            // is built; a null User throws NullReferenceException before any request.
            string URI = AppMethods.ConnectType + AppSetting.BaseServerUrl + WebAPI.GetTeamMembersOfATask + AppMethods.Token + AppMethods.PermntToken + "&UserID=" + Settings.User.UserID + "&TaskID=" + id + "&SqlMaxID=0&CalledFrom=B";
            fullresult = await AppRestConnection.GetDataFromServer(URI);
            if (fullresult.Success)
            {
                var serverTask = AppMethods.ObjectFromString<ObservableCollection<TeamTasksList>>(fullresult.responseData.ToString());
                return serverTask;
            }
            else
                throw new Exception(fullresult.responseText);

        }
        /// <summary>
        /// The taskid value is sent as LinkID to the GetTeamMembers endpoint; GetAPIContacts calls
        /// the same endpoint with the current user's ID as LinkID.
        /// </summary>
        public async Task<ObservableCollection<TeamMember>> GetTeamMemebrOfOwnerTask(int taskid)
        {
            string URI = AppMethods.ConnectType + AppSetting.BaseServerUrl + WebAPI.GetTeamMembers + AppMethods.Token + AppMethods.PermntToken + "&LinkID=" + taskid;
            fullresult = await AppRestConnection.GetDataFromServer(URI);
            if (fullresult.Success)
            {
                var serverTask = AppMethods.ObjectFromString<ObservableCollection<TeamMember>>(fullresult.responseData.ToString());
                return serverTask;
            }
            else
                throw new Exception(fullresult.responseText);
        }
        /// <summary>
        /// Assigns a user to a task with CalledFrom=A. On success it returns responseText, while
        /// the other write methods return responseMessage.
        /// </summary>
        public async Task<string> AddUserToTask(int taskId, int userid)
        {
            string URI = AppMethods.ConnectType + AppSetting.BaseServerUrl + WebAPI.GetAddUserToTask + AppMethods.Token + AppMethods.PermntToken + "&TaskID=" + taskId + "&UserID=" + userid+"&CalledFrom=A";

            fullresult = await AppRestConnection.GetDataFromServer(URI);
            if (fullresult.Success)
            {
                return fullresult.responseText;
            }
            else
                throw new Exception(fullresult.responseText);
        }
        /// <summary>
        /// Same URL as GetTodo, including the dependency on Settings.User, parsed into a plain List
        /// of TeamTasksList.
        /// </summary>
        public async Task<List<TeamTasksList>> GetUsersOfAtaskState(int id)
        {
            string URI = AppMethods.ConnectType + AppSetting.BaseServerUrl + WebAPI.GetTeamMembersOfATask + AppMethods.Token + AppMethods.PermntToken + "&UserID=" + Settings.User.UserID + "&TaskID=" + id + "&SqlMaxID=0&CalledFrom=B";
            fullresult = await AppRestConnection.GetDataFromServer(URI);
            if (fullresult.Success)
            {
                var serverTask = AppMethods.ObjectFromString<List<TeamTasksList>>(fullresult.responseData.ToString());
                return serverTask;
            }
            else
                throw new Exception(fullresult.responseText);
        }
        /// <summary>
        /// First probes AppSetting.BaseServerUrl1 for reachability and fails with "No internet
        /// connection Found" when that host does not answer. Only after that does it request the
        /// member list and turn each TeamMember into a UserContact.
        /// </summary>
        public async Task<ObservableCollection<UserContact>> GetAPIContacts()
        {
            // IsReachable gets a 5000 ms timeout. The probe targets BaseServerUrl1, while the
            // request itself goes to BaseServerUrl.
            var listApiResult = await CrossConnectivity.Current.IsReachable(AppSetting.BaseServerUrl1, 5000);
            if (listApiResult)
            {
                var mainCheakedList = new ObservableCollection<UserContact>();
                string URI = AppMethods.ConnectType + AppSetting.BaseServerUrl + WebAPI.GetTeamMembers + AppMethods.Token + AppMethods.PermntToken + "&LinkID=" + Settings.User.UserID;

                fullresult = await AppRestConnection.GetDataFromServer(URI);
                if (fullresult.Success)
                {
                    var serverTask = AppMethods.ObjectFromString<ObservableCollection<TeamMember>>(fullresult.responseData.ToString());
                    // The copy loop is queued to the UI thread with
                    // Device.BeginInvokeOnMainThread, so the ObservableCollection raises its
                    // change notifications on the thread that bound views expect.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        foreach (var item in serverTask)
                        {
                            var userContact = new UserContact();
                             userContact.Contact_DisplayName = item.Name;
                            userContact.Contact_Number = item.Mobile;
                            userContact.Contact_Postion = item.Job;
                            userContact.Contact_ID = item.ID;
                            // Every contact starts unselected with TaskType 0, and
                            // Contact_TaskPersetage and ImageArrayString set to empty strings.
                            userContact.IsSeleted = false;
                            userContact.TaskType = 0;
                            // The server's relative PhotoPath is prefixed with Settings.baseurl,
                            // and ImageUrl is then given the same value. Unlike the performance
                            // methods, no file-extension filter is applied here.
                            userContact.Contact_Image =Settings.baseurl+ item.PhotoPath;
                            userContact.Contact_TaskPersetage = "";
                            userContact.ImageUrl = userContact.Contact_Image;

                            userContact.ImageArrayString = "";
                            // UniqueMemberId is copied only in this method; the performance
                            // conversions below leave it unset.
                            userContact.UniqueMemberId = item.UniqueMemberId;
                            mainCheakedList.Add(userContact);
                        }
                    });
                    return mainCheakedList;
                }
                else
                    throw new Exception(fullresult.responseText);
            }
            else
                throw new Exception("No internet connection Found");
        }
        /// <summary>
        /// Uses the same two-stage parse as GetTeamMemeb, but maps the SharedRelationships payload
        /// straight onto UserContact objects with no field copying. GetTeamMemebrIOS below is
        /// identical.
        /// </summary>
        public async Task<List<UserContact>> GetTeamMemebr()
        {
            string URI = AppMethods.ConnectType + AppSetting.BaseServerUrl + WebAPI.GetMyTeamMember + AppMethods.Token + AppMethods.PermntToken;
            fullresult = await AppRestConnection.GetDataFromServer(URI);
            if (fullresult.Success)
            {
                var ServerData1 = AppMethods.ObjectFromString<Connected_Between_2_Devices_Info_Response>(fullresult.responseData.ToString());
                var serverTask = AppMethods.ObjectFromString<List<UserContact>>(ServerData1.SharedRelationships.ToString());
                return serverTask;
            }
            else
                throw new Exception(fullresult.responseText);
        }
        /// <summary>
        /// Sends the same request and parses the response the same way as GetTeamMemebr.
        /// </summary>
        public async Task<List<UserContact>> GetTeamMemebrIOS()
        {
            string URI = AppMethods.ConnectType + AppSetting.BaseServerUrl + WebAPI.GetMyTeamMember + AppMethods.Token + AppMethods.PermntToken;
            fullresult = await AppRestConnection.GetDataFromServer(URI);
            if (fullresult.Success)
            {
                var ServerData1 = AppMethods.ObjectFromString<Connected_Between_2_Devices_Info_Response>(fullresult.responseData.ToString());
                var serverTask = AppMethods.ObjectFromString<List<UserContact>>(ServerData1.SharedRelationships.ToString());
                return serverTask;
            }
            else
                throw new Exception(fullresult.responseText);
        }
        /// <summary>
        /// Returns a fixed in-memory list of sample contacts filtered to IDs greater than max, and
        /// never contacts the server. With max = 4 only the entry with ID 1038 remains, and with
        /// max = 0 all five are returned.
        /// </summary>
        public IEnumerable<UserContact> GetAPIContactsTest(int max)
        {
            try
            {
                List<UserContact> l1 = new List<UserContact>() { 
                 
                 new UserContact(){ Contact_DisplayName = "me1",Contact_Number="00000000001",Contact_Postion="wrftf",Contact_ID=1,Contact_Image="",Contact_TaskPersetage=""},
                 new UserContact(){ Contact_DisplayName = "me",Contact_Number="00000000002",Contact_Postion="rwtwrt",Contact_ID=2,Contact_Image="",Contact_TaskPersetage=""},
                 new UserContact(){ Contact_DisplayName = "Member3",Contact_Number="00000000003",Contact_Postion="sdvv vff",Contact_ID=3,Contact_Image="",Contact_TaskPersetage=""},
                 new UserContact(){ Contact_DisplayName = "Member4",Contact_Number="00000000004",Contact_Postion="fsrt rw",Contact_ID=4,Contact_Image="",Contact_TaskPersetage=""},
                 new UserContact(){ Contact_DisplayName = "tt",Contact_Number="0000005",Contact_Postion="wrrwtrtwqr tw",Contact_ID=1038,Contact_Image="",Contact_TaskPersetage=""}
                };

                // ToList runs the filter inside the try. Any exception is re-raised as a new
                // Exception that keeps only the original message.
                return l1.Where(x => x.Contact_ID > max).ToList();

            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }

        }


        /// <summary>
        /// Lists the files attached to a task by TaskID, parsed into AttatchTask items;
        /// DeleteAttachment removes one by its own ID.
        /// </summary>
        public async Task<List<AttatchTask>> GetTaskAttachments(int id)
        {
            try
            {

                string URI = AppMethods.ConnectType + AppSetting.BaseServerUrl + WebAPI.GetTaskAttachments + AppMethods.Token + AppMethods.PermntToken + "&TaskID=" + id;

                fullresult = await AppRestConnection.GetDataFromServer(URI);
                if (fullresult.Success)
                {
                    var serverTask = AppMethods.ObjectFromString<List<AttatchTask>>(fullresult.responseData.ToString());
                    return serverTask;
                }
                else
                    throw new Exception(fullresult.responseText);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Deletes one attachment through RemoveTaskAttachments, sending AttachId as ID, and
        /// returns responseMessage.
        /// </summary>
        public async Task<string> DeleteAttachment(int AttachId)
        {
            try
            {
                string URI = AppMethods.ConnectType + AppSetting.BaseServerUrl + WebAPI.RemoveTaskAttachments + AppMethods.Token + AppMethods.PermntToken + "&ID=" + AttachId;

                fullresult = await AppRestConnection.GetDataFromServer(URI);
                if (fullresult.Success)
                {
                     return fullresult.responseMessage;
                }
                else
                    throw new Exception(fullresult.responseText);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Requests performance figures for the span between two dates. Each returned record is
        /// copied into a new UserContact ready for display, with a filtered image path and a
        /// percent-formatted figure.
        /// </summary>
        public async Task<IEnumerable<UserContact>> GetMyTeamMemeber(DateTime from, DateTime to)
        {
            try
            {
                var mainCheakedList = new List<UserContact>();

                // Both dates are formatted as yyyy-MM-dd, so only their calendar day is sent and
                // any time of day is dropped.
                string URI = AppMethods.ConnectType + AppSetting.BaseServerUrl + WebAPI.GetMyPerformance + AppMethods.Token + AppMethods.PermntToken + "&StartDate=" + from.ToString("yyyy-MM-dd") + "&EndDate=" + to.ToString("yyyy-MM-dd") + "";

                fullresult = await AppRestConnection.GetDataFromServer(URI);
                if (fullresult.Success)
                {
                    // The payload is parsed as UserContact records. Their Name, Mobile, Job, ID,
                    // PhotoPath and Contact_TaskPersetage fields are then copied into fresh
                    // instances.
                    var serverTask = AppMethods.ObjectFromString<IEnumerable<UserContact>>(fullresult.responseData.ToString());
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        try
                        {

                            foreach (var item in serverTask)
                            {
                                var userContact = new UserContact();
                                userContact.Contact_DisplayName = item.Name;
                                userContact.Contact_Number = item.Mobile;
                                userContact.Contact_Postion = item.Job;
                                userContact.Contact_ID = item.ID;
                                userContact.IsSeleted = false;
                                userContact.TaskType = 0;
                                userContact.Contact_Image = Settings.baseurl + item.PhotoPath;
                           // An image path that does not contain ".jpg" is blanked, so ImageUrl
                           // also ends up empty; for example, a PhotoPath ending in ".png" yields
                           // an empty string.
                           if (!userContact.Contact_Image.Contains(".jpg"))
                                {
                                    userContact.Contact_Image = "";
                                }
                                // Appends a percent sign to the server figure, so 75 becomes
                                // "75%". A null figure becomes just "%", because C# string
                                // concatenation treats null as empty.
                                userContact.Contact_TaskPersetage = item.Contact_TaskPersetage + "%";
                                userContact.ImageUrl = userContact.Contact_Image;

                                userContact.ImageArrayString = "";
                                mainCheakedList.Add(userContact);
                            }
                        }
                        catch (Exception ex)
                        {
                            throw ex;
                        }
                    });
                    return mainCheakedList;
                }
                else
                    throw new Exception(fullresult.responseText);
            }
            catch  (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Converts records the same way as GetMyTeamMemeber, but StartDate and EndDate are both
        /// today's date, so the query covers only the current day.
        /// </summary>
        public async Task<IEnumerable<UserContact>> MyPerformance()
        {
            try
            {
                var mainCheakedList = new List<UserContact>();
                string URI = AppMethods.ConnectType + AppSetting.BaseServerUrl + WebAPI.GetMyPerformance + AppMethods.Token + AppMethods.PermntToken + "&StartDate=" + DateTime.Now.ToString("yyyy-MM-dd") + "&EndDate=" + DateTime.Now.ToString("yyyy-MM-dd") + "";
                fullresult = await AppRestConnection.GetDataFromServer(URI);
                if (fullresult.Success)
                {
                    var serverTask = AppMethods.ObjectFromString<IEnumerable<UserContact>>(fullresult.responseData.ToString());
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        try
                        {

                            foreach (var item in serverTask)
                            {
                                var userContact = new UserContact();
                                userContact.Contact_DisplayName = item.Name;
                                userContact.Contact_Number = item.Mobile;
                                userContact.Contact_Postion = item.Job;
                                userContact.Contact_ID = item.ID;
                                userContact.IsSeleted = false;
                                userContact.TaskType = 0;
                                userContact.Contact_Image = Settings.baseurl + item.PhotoPath;
                                    // Same ".jpg" rule as in GetMyTeamMemeber: any other image
                                    // path is replaced by an empty string.
                                    if (!userContact.Contact_Image.Contains(".jpg"))
                                {
                                    userContact.Contact_Image = "";
                                }
                                // The figure is suffixed with "%" exactly as in GetMyTeamMemeber.
                                userContact.Contact_TaskPersetage = item.Contact_TaskPersetage + "%";
                                userContact.ImageUrl = userContact.Contact_Image;

                                userContact.ImageArrayString = "";
                                mainCheakedList.Add(userContact);
                            }
                        }
                        catch (Exception ex)
                        {
                            throw ex;
                        }
                    });
                    return mainCheakedList;
                }
                else
                    throw new Exception(fullresult.responseText);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        public async Task<List<ToDoItem>> GetMyTeamTasksTODO(int id, int userid)
        {
            string URI = AppMethods.ConnectType + AppSetting.BaseServerUrl + WebAPI.GetTaskUserToDoList + AppMethods.Token + AppMethods.PermntToken + "&TaskID=" + id + "&UserID=" + userid;
            fullresult = await AppRestConnection.GetDataFromServer(URI);
            if (fullresult.Success)
            {
                var serverTask = AppMethods.ObjectFromString<List<ToDoItem>>(fullresult.responseData.ToString());
                return serverTask;
            }
            else
                throw new Exception(fullresult.responseText);
        }
    }
}
