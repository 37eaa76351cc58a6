/*
 * Fetches a team's task data from the company API and, for some calls, mirrors the result into the
 * local SQLite store through the shared SQlLiteDataSourceTon instance. Every method takes the same
 * path: check connectivity, open an MRestService in a using block, post to one endpoint, copy the
 * service's fullresult into this class's fullresult field, and read the response body only when
 * that result reports Success. Three methods reconcile the local tables with the server list: they
 * insert rows whose Id is unknown locally, update rows that exist, then delete local rows the
 * server no longer returns. Going offline throws "no internet connection", and errors inside a
 * request come back as a plain Exception carrying only the original message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Plugin.Connectivity;
using ObreRel.Helper;
using ObreRel.Model;
using ObreRel.SQLite;
using Xamarin.Forms;

namespace ObreRel.DataSource
{
    public partial class TeamMemberDS
    {

        /// <summary>
        /// Returns null when the server reports failure, because tasks is only assigned inside the
        /// Success branch. Otherwise it returns the deserialized list, which may be empty.
        /// </summary>
        public async Task<List<TaskOfMyTeam>> GetMyTeamTasks()
        {
            try
            {

                // The connectivity check comes before any request. Offline, the else branch
                // throws, and the outer catch passes that same exception object on to the caller.
                if (CrossConnectivity.Current.IsConnected)
                {

                    List<TaskOfMyTeam> tasks = null;


                    try
                    {



                        using (MRestService service = new MRestService())
                        {
                            var TodosDB = SQlLiteDataSource.SQlLiteDataSourceTon;

                            // Posts with a null body, so the request carries no task filter. The
                            // list is whatever the endpoint returns for the current session.
                            var PostRequest = await service.MakePostRequestByHttpClient("api/Company/GetMyTeamTasks", null, true, true);
                            // fullresult is copied before the Success test. Callers can therefore
                            // read the server's status and messages even when the method returns
                            // null.
                            fullresult = service.fullresult;
                            if (service.fullresult.Success)
                            {
                                tasks = JsonConvert.DeserializeObject<List<TaskOfMyTeam>>(PostRequest);

                                // Reconciliation only runs for a non-empty list. If the server
                                // returns an empty list, the local trace-task table is left
                                // untouched rather than cleared.
                                if (tasks.Count > 0)
                                {


                                    foreach (TaskOfMyTeam sentit in tasks)
                                    {
                                        // Upsert keyed on Id. Example: the server returns ids 3
                                        // and 5 and the local table holds 5 and 7. Then 3 is
                                        // added, 5 is updated, and 7 is removed by the next loop.
                                        if (TodosDB.FindIDTraceTasks(sentit.Id) == null)
                                        {
                                            TodosDB.AddTraceTasks(sentit);
                                        }
                                        else
                                        {
                                            TodosDB.UpdateAllTraceTask(sentit);
                                        }
                                    }  
                                    // The delete pass runs after the upsert, so freshly added rows
                                    // appear in GetTaskOfTrace. They survive because their Id is
                                    // in tasks.
                                    foreach (TaskOfMyTeam item in TodosDB.GetTaskOfTrace())
                                    {
                                        if (!(tasks.Any(t => t.Id == item.Id)))
                                        {
                                            TodosDB.DeleteTraceTask(item);
                                        }
                                    }
                                   var data = TodosDB.GetTaskOfTrace();
                                }
                            }
                        }

                    }
                    catch (Exception ex)
                    {
                        // The rewrap keeps only ex.Message. Code that catches a specific type,
                        // such as HttpRequestException, sees a plain Exception with no inner
                        // exception.
                        throw new Exception(ex.Message);
                    }
                    return tasks;
                }
                else
                {
                    // The offline case is reported as an exception, never as a null or empty
                    // result. Callers must catch it.
                    throw new Exception("no internet connection");
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Sends the edited task fields to the server and leaves the local store unchanged. Returns
        /// "" when the server reports failure. On success it returns the Arabic and English
        /// messages joined by a newline, e.g. "A" and "B" give "A\nB".
        /// </summary>
        public async Task<String> UpdateTask(ObreRel.Model.GroupTaskType groupTaskType, int taskid, string title, string description,DateTime startDate,DateTime endDate,ObreRel.Model.Priority priority,bool? isReapted, TaskRepeatedPeriod? taskRepeatedPeriodDB,DateTime EndRepeat)
        {
            try
            {

                if (CrossConnectivity.Current.IsConnected)
                {

                    string message = "";

                    try
                    {

                       

                        using (MRestService service = new MRestService())
                        {

                            // The anonymous object takes its member names from the parameters,
                            // including isReapted, taskRepeatedPeriodDB and EndRepeat. Renaming a
                            // parameter therefore renames that member in the serialized content.
                            var PostRequest = await service.MakePostRequestByHttpClient("api/Company/UpdateTask", MRestService.SerializeContent(new { groupTaskType, taskid, title, description, startDate, endDate, priority, isReapted, taskRepeatedPeriodDB, EndRepeat}), true, true);
                            fullresult = service.fullresult;
                            if (service.fullresult.Success)
                            {
                              

                                // The message is built only on Success. A failed update returns
                                // the initial empty string, so callers must check fullresult to
                                // tell why.
                                message = service.fullresult.ArabicMessage + "\n" + service.fullresult.EnglishMessage;

                            }
                        }

                    }
                    catch (Exception ex)
                    {
                        throw new Exception(ex.Message);
                    }
                    return message;
                }
                else
                {
                    throw new Exception("no internet connection");
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Posts a member's percentage and rate for one task and returns the same joined
        /// Arabic/English message on success, or "" otherwise. Nothing is written locally.
        /// </summary>
        public async Task<String> UpdateTaskAmeterOfMemeber(ObreRel.Model.GroupTaskType groupTaskType, int taskid, int userid, int percen, float rate)
        {
            try
            {

                if (CrossConnectivity.Current.IsConnected)
                {

                    string message = "";

                    try
                    {


                        using (MRestService service = new MRestService())
                        {

                            // The member names groupTaskType, taskid, userid, percen and rate come
                            // straight from the parameter names. Changing a parameter name changes
                            // the content sent.
                            var PostRequest = await service.MakePostRequestByHttpClient("api/Company/UpdateTaskAmeterOfMemeber", MRestService.SerializeContent(new { groupTaskType, taskid, userid, percen, rate }), true, true);
                            fullresult = service.fullresult;
                            if (service.fullresult.Success)
                            {


                                message = service.fullresult.ArabicMessage + "\n" + service.fullresult.EnglishMessage;

                            }
                        }

                    }
                    catch (Exception ex)
                    {
                        throw new Exception(ex.Message);
                    }
                    return message;
                }
                else
                {
                    throw new Exception("no internet connection");
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Fetches the to-do list of one user under one task and syncs it into the local inbox
        /// to-do table. Returns null on server failure, or the server list with UserId and TaskId
        /// set from the arguments.
        /// </summary>
        public async Task<List<ToDoInbox>> GetUserTaskTodoList(int id,int userid)
        {
            try
            {

                if (CrossConnectivity.Current.IsConnected)
                {

                    List<ToDoInbox> todos = null;

                    try
                    {

                       

                        using (MRestService service = new MRestService())
                        {
                            var TodosDB = SQlLiteDataSource.SQlLiteDataSourceTon;

                            var PostRequest = await service.MakePostRequestByHttpClient("api/Company/GetUserTodoList", MRestService.SerializeContent(new { id, userid }), true, true);
                            fullresult = service.fullresult;
                            if (service.fullresult.Success)
                            {
                                todos = JsonConvert.DeserializeObject<List<ToDoInbox>>(PostRequest);

                                if (todos.Count > 0)
                                {

                                    foreach (ToDoInbox sentit in todos)
                                    {
                                        if (TodosDB.FindIDInboxTodo(sentit.Id) == null)
                                        {
                                            // The server rows are stamped with the requested
                                            // userid and task id before storing, and the update
                                            // branch does the same. This way stored rows stay
                                            // linked to the task and user this call asked about.
                                            sentit.UserId = userid;
                                            sentit.TaskId = id;
                                            TodosDB.AddInboxTodo(sentit);
                                        }
                                        else
                                        {
                                            sentit.UserId = userid;
                                            sentit.TaskId = id;
                                            TodosDB.UpdateAllInboxTodo(sentit);
                                        }
                                    }
                                    // Only rows returned by GetTodoInboxCurUser for this task id
                                    // are candidates for deletion. Rows stored under other task
                                    // ids are never removed here.
                                    foreach (ToDoInbox item in TodosDB.GetTodoInboxCurUser(id))
                                    {
                                        if (!(todos.Any(t => t.Id == item.Id)))
                                        {
                                            TodosDB.DeleteInboxTodo(item);
                                        }
                                    }
                                    var data = TodosDB.GetTodoInboxCurUser(id);
                                }
                            }

                        }

                    }
                    catch (Exception ex)
                    {
                        throw new Exception(ex.Message);
                    }
                    return todos;
                }
                else
                {
                    throw new Exception("no internet connection");
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        
        /// <summary>
        /// Fetches owner-side details for one task and stores only the first element locally,
        /// though the whole list is returned.
        /// </summary>
        public async Task<List<TasksOfCurOwner>> GetUserOwnerTaskDetail(int id)
        {
            try
            {

                if (CrossConnectivity.Current.IsConnected)
                {

                    List<TasksOfCurOwner> details = null;

                    try
                    {

                       

                        using (MRestService service = new MRestService())
                        {
                            var TodosDB = SQlLiteDataSource.SQlLiteDataSourceTon;

                            var PostRequest = await service.MakePostRequestByHttpClient("api/Company/GetUserOwnerTaskDetail", MRestService.SerializeContent(new { id }), true, true);
                            fullresult = service.fullresult;
                            if (service.fullresult.Success)
                            {
                                details = JsonConvert.DeserializeObject<List<TasksOfCurOwner>>(PostRequest);
                                if (details.Count > 0)
                                {
                                    // The local key is details[0].TaskId.Value. If TaskId is null,
                                    // .Value throws InvalidOperationException, which the inner
                                    // catch rewraps as a plain Exception.
                                    if (TodosDB.FindIDSentTaskDetails(details[0].TaskId.Value) == null)
                                    {
                                        TodosDB.AddSentTaskDetails(details[0]);
                                    }
                                    else
                                    {
                                        TodosDB.UpdateSentTaskDetails(details[0]);
                                    }
                                }
                            }

                        }

                    }
                    catch (Exception ex)
                    {
                        throw new Exception(ex.Message);
                    }
                    return details;
                }
                else
                {
                    throw new Exception("no internet connection");
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Fetches the to-dos sent for one task and syncs them into the local sent to-do table. The
        /// store reference is taken before the connectivity check, but it is used only when online.
        /// </summary>
        public async Task<List<ToDoSent>> GetTodo(int id)
        {
            try
            {
                List<ToDoSent> todos = null;
                var TodosDB = SQlLiteDataSource.SQlLiteDataSourceTon;

                if (CrossConnectivity.Current.IsConnected)
                {


                    try
                    {

                      

                        using (MRestService service = new MRestService())
                        {


                            var PostRequest = await service.MakePostRequestByHttpClient("api/Company/GetTodo", MRestService.SerializeContent(new { id }), true, true);
                            fullresult = service.fullresult;
                            if (service.fullresult.Success)
                            {
                                todos = JsonConvert.DeserializeObject<List<ToDoSent>>(PostRequest);
                                var TodoSentdb = TodosDB.GetTodoSent(id);
                                if (todos.Count > 0)
                                {
                                    foreach (ToDoSent sentit in todos)
                                    {
                                        if (TodosDB.FindIDSentTodo(sentit.Id) == null)
                                        {
                                            // TaskId is set from the argument in both branches, so
                                            // every stored row is tied to the task id this call
                                            // was made for.
                                            sentit.TaskId = id;
                                            TodosDB.AddSentTodo(sentit);
                                        }
                                        else
                                        {
                                            sentit.TaskId = id;
                                            TodosDB.UpdateAllSentTodo(sentit);
                                        }
                                    }
                                    // Only rows that GetTodoSent returns for this task id are
                                    // checked. A local row missing from the server list is
                                    // deleted, but only when the server list is non-empty.
                                    foreach (ToDoSent item in TodosDB.GetTodoSent(id))
                                    {
                                        if (!(todos.Any(t => t.Id == item.Id)))
                                        {
                                            TodosDB.DeleteSentTodo(item);
                                        }
                                    }
                                    var data = TodosDB.GetTodoSent(id);
                                }
                            }

                        }

                    }
                    catch (Exception ex)
                    {
                        // As in the other methods, the rewrap drops the original exception type
                        // and keeps only its message.
                        throw new Exception(ex.Message);
                    }
                    return todos;
                }
                else
                {
                    throw new Exception("no internet connection");
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }


        /// <summary>
        /// Fetches the review comments for one user on one task without touching the local store.
        /// Returns null when the server reports failure.
        /// </summary>
        public async Task<List<CommentsTaskDetails>> GetUserReviews(int id, int userid)
        {
            try
            {

                if (CrossConnectivity.Current.IsConnected)
                {
                    List<CommentsTaskDetails> reviews = null;
                    
                    try
                    {

                       
                        using (MRestService service = new MRestService())
                        {
                            var TasksDB = SQlLiteDataSource.SQlLiteDataSourceTon;

                            // cunt is always sent as 0 alongside id and userid, so callers cannot
                            // vary it through this method.
                            var PostRequest = await service.MakePostRequestByHttpClient("api/Company/GetUserReviews", MRestService.SerializeContent(new { id, userid, cunt = 0 }), true, true);
                            fullresult = service.fullresult;
                            if (service.fullresult.Success)
                            {
                                reviews = JsonConvert.DeserializeObject<List<CommentsTaskDetails>>(PostRequest);
                            }


                        }

                    }
                    catch (Exception ex)
                    {
                        throw new Exception(ex.Message);
                    }
                    // Returns null when the service was not successful, or the deserialized list,
                    // possibly empty, when it was.
                    return reviews;
                }
                else
                {
                    throw new Exception("no internet connection");
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
