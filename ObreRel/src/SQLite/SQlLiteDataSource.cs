using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ObreRel.Helper;
using ObreRel.Model;
using XamarinForms.SQLite.SQLite;
using Xamarin.Forms;
using Plugin.Connectivity;


namespace ObreRel.SQLite
{
    /// <summary>
    /// Single point of access to the local database; callers reach it only through
    /// SQlLiteDataSourceTon, because the constructor is private.
    /// </summary>
    public class SQlLiteDataSource
    {
        /// <summary>
        /// The one connection every method uses; it is set once in the constructor and never
        /// replaced, so tables dropped in ClearDataAdroid are recreated on this same connection.
        /// </summary>
        private SQLiteConnection sqlconnection;
        /// <summary>
        /// Backing field for the shared instance; it stays null until the first read of
        /// SQlLiteDataSourceTon.
        /// </summary>
        private static SQlLiteDataSource sqlLiteDataSourceTon;

        /// <summary>
        /// The first read builds the instance, which opens the connection and creates the tables;
        /// every later read returns that same object.
        /// </summary>
        public static SQlLiteDataSource SQlLiteDataSourceTon
        {
            get
            {
                // The null check is what makes creation lazy: nothing touches the database until
                // some code first asks for the instance.
                if (sqlLiteDataSourceTon == null)
                {
                    sqlLiteDataSourceTon = new SQlLiteDataSource();
                }
                return sqlLiteDataSourceTon;
            }

        }
        /// <summary>
        /// Registers every model type with the connection; sqlite-net's CreateTable creates a table
        /// only if it is absent, so this runs both at startup and after ClearDataAdroid drops the
        /// tables.
        /// </summary>
        private void CreateSQLiteTables()
        {
            sqlconnection.CreateTable<SQlLiteMobileUser>();
            sqlconnection.CreateTable<UserContact>();
            sqlconnection.CreateTable<UserContactGroup>();
            sqlconnection.CreateTable<TaskOfCurUser>();
            sqlconnection.CreateTable<TasksOfCurOwner>();
            sqlconnection.CreateTable<CommentsTaskDetails>();
            sqlconnection.CreateTable<TaskOfTeamMember>();
            sqlconnection.CreateTable<MessageDetials>();
            sqlconnection.CreateTable<OfflineTask>();
            sqlconnection.CreateTable<OfflineAttachments>();
            sqlconnection.CreateTable<AttatchTask>();
            sqlconnection.CreateTable<UpdateOfflineTask>();
            sqlconnection.CreateTable<ToDoTeamMembers>();
            sqlconnection.CreateTable<ToDoMemberOff>();
            sqlconnection.CreateTable<ToDoInbox>();
            sqlconnection.CreateTable<ToDoSent>();
            sqlconnection.CreateTable<ToDoSentOff>();
            sqlconnection.CreateTable<UnApprovedTasks>();
            sqlconnection.CreateTable<TaskOfMyTeam>();
            sqlconnection.CreateTable<ToDoMyTeam>();
            sqlconnection.CreateTable<Notifications>();
            sqlconnection.CreateTable<GroupListDetails>();
            sqlconnection.CreateTable<MessageDetialsOffline>();
            sqlconnection.CreateTable<DailyDate>();

            sqlconnection.CreateTable<UpdateDataDate>();
        }

        /// <summary>
        /// Inserts a new UpdateDataDate row; UpdateLastActionDate only edits an existing row, so a
        /// row for a MethodType must be added here before it can be updated.
        /// </summary>
        public void AddLastActionDate(UpdateDataDate Date)
        {
            sqlconnection.Insert(Date);
        }
        /// <summary>
        /// Empties UpdateDataDate with raw SQL, so afterwards GeLastActionDate returns null for
        /// every MethodType.
        /// </summary>
        public void ClearLastActionDate()
        {
            sqlconnection.Execute("delete  from UpdateDataDate");

        }
        /// <summary>
        /// Returns null when no row exists for methodType; otherwise returns LastUpdateDate of the
        /// first matching row, which may itself be null because the column is nullable.
        /// </summary>
        public DateTime? GeLastActionDate(MethodType methodType)
        {
            if (EmptLastActionDate(methodType))
            {
                return null;
            }
            // FirstOrDefault cannot yield null here, because the empty check above has already
            // found at least one row for this methodType.
            return sqlconnection.Table<UpdateDataDate>().FirstOrDefault(t => t.MethodType == methodType).LastUpdateDate;
        }
        /// <summary>
        /// True when no UpdateDataDate row has this MethodType; the Where is turned into SQL and
        /// Count runs it as a single query.
        /// </summary>
        public bool EmptLastActionDate(MethodType methodType)
        {
            return sqlconnection.Table<UpdateDataDate>().Where(x => x.MethodType == methodType).Count() == 0;
        }
        /// <summary>
        /// Overwrites LastUpdateDate on the first row for methodType and saves it by primary key;
        /// with no such row, setting is null and the assignment throws NullReferenceException.
        /// </summary>
        public void UpdateLastActionDate(DateTime? lastDate, MethodType methodType)
        {
            var setting = sqlconnection.Table<UpdateDataDate>().FirstOrDefault(t => t.MethodType == methodType);
            setting.LastUpdateDate = lastDate;
            sqlconnection.Update(setting);

        }


        /// <summary>
        /// Inserts one DailyDate row; GetDailyDates reads only the first row, so any further rows
        /// are never returned.
        /// </summary>
        public void AddDate(DailyDate Date)
        {
            sqlconnection.Insert(Date);
        }
        /// <summary>
        /// Removes every DailyDate row, after which GetDailyDates returns an empty string.
        /// </summary>
        public void ClearDateT()
        {
            sqlconnection.Execute("delete  from DailyDate");

        }
        /// <summary>
        /// Returns "" when the table is empty; otherwise returns the Date of the first row that the
        /// raw query yields, turned into a string.
        /// </summary>
        public string GetDailyDates()
        {
            if (EmptyDates())
            {
                return "";
            }
            // Only the Date column is selected, so the other properties of these DailyDate objects
            // keep their default values.
            var list = sqlconnection.Query<DailyDate>("select Date from DailyDate");
            return list.FirstOrDefault().Date.ToString();
        }
        /// <summary>
        /// Checks the whole DailyDate table, with no filter.
        /// </summary>
        public bool EmptyDates()
        {
            return sqlconnection.Table<DailyDate>().Count() == 0;
        }

        /// <summary>
        /// Private, so creation goes only through SQlLiteDataSourceTon; the connection comes from
        /// whatever ISQLite implementation the platform project has registered with
        /// DependencyService.
        /// </summary>
        private SQlLiteDataSource()
        {
            sqlconnection = Xamarin.Forms.DependencyService.Get<ISQLite>().GetConnection();
            // Tables are created right after the connection opens, so every method can assume its
            // table exists.
            CreateSQLiteTables();
        }
        #region Offline
        /// <summary>
        /// True when the OfflineTask table has no rows at all; the two getters below check this
        /// first.
        /// </summary>
        public bool EmptyOfflineTask()
        {
            return sqlconnection.Table<OfflineTask>().Count() == 0;
        }

        public void AddOfflineTask(OfflineTask offlineTask)
        {
            sqlconnection.Insert(offlineTask);
        }
        /// <summary>
        /// Returns null when the table is empty, but an empty list when rows exist and none has
        /// this Id; for example, with rows of Id 1 and 2, id 5 yields an empty list, not null.
        /// </summary>
        public List<OfflineTask> GetOfflineTaskForAttach(int id)
        {
            if (EmptyOfflineTask())
            {
                return null;
            }
            return sqlconnection.Table<OfflineTask>().Where(t => t.Id == id).ToList();
        }
        /// <summary>
        /// Materialises the whole table with ToList; returns null instead of an empty list when
        /// there are no rows.
        /// </summary>
        public List<OfflineTask> GetOfflineTask()
        {
            if (EmptyOfflineTask())
            {
                return null;
            }
            return sqlconnection.Table<OfflineTask>().ToList();
        }

        public void DeleteOfflineTask(OfflineTask offlineTask)
        {
            sqlconnection.Delete(offlineTask);
        }
        public bool EmptyOfflineAttachment()
        {
            return sqlconnection.Table<OfflineAttachments>().Count() == 0;
        }

        public void AddOfflineAttachment(OfflineAttachments offlineAttachment)
        {
            sqlconnection.Insert(offlineAttachment);
        }
        /// <summary>
        /// Selects attachments by TaskAttchmentId, not by their own key; returns null only when the
        /// whole OfflineAttachments table is empty.
        /// </summary>
        public List<OfflineAttachments> GetOfflineAttachment(int id)
        {
            if (EmptyOfflineAttachment())
            {
                return null;
            }
            return sqlconnection.Table<OfflineAttachments>().Where(t => t.TaskAttchmentId == id).ToList();
        }

        /// <summary>
        /// Returns every pending offline attachment as a list, or null when there are none.
        /// </summary>
        public List<OfflineAttachments> GetAttachmentsAll()
        {
            if (EmptyOfflineAttachment())
            {
                return null;
            }
            return sqlconnection.Table<OfflineAttachments>().ToList();
        }
        public void DeleteOfflineAttachment(OfflineAttachments obj)
        {
            sqlconnection.Delete(obj);
        }
        #endregion Offline
        #region Attatchments
        /// <summary>
        /// Inserts a new AttatchTask row; UpdateAttachment rewrites an existing one by primary key.
        /// </summary>
        public void AddAttachment(AttatchTask attachment)
        {
            sqlconnection.Insert(attachment);
        }

        public void UpdateAttachment(AttatchTask attachment)
        {
            sqlconnection.Update(attachment);
        }

        /// <summary>
        /// Looks up by the row's Id; returns null when no row has it.
        /// </summary>
        public AttatchTask FindIDAttachment(int id)
        {
            return sqlconnection.Table<AttatchTask>().FirstOrDefault(t => t.Id == id);
        }
        /// <summary>
        /// Returns null when the task has no attachments; otherwise returns a deferred sqlite-net
        /// query, so the SQL runs again each time the result is enumerated.
        /// </summary>
        public IEnumerable<AttatchTask> GetAttachment(int id)
        {
            if (EmptyAttatchments(id))
            {
                return null;
            }
            return sqlconnection.Table<AttatchTask>().Where(t => t.TaskId == id);
        }
        public void ClearAttatchTask(AttatchTask attachment)
        {
            sqlconnection.Delete(attachment);
            var d = sqlconnection.Table<AttatchTask>().Count();
        }
        /// <summary>
        /// True when no AttatchTask row has this TaskId; GetAttachment uses it as its null guard.
        /// </summary>
        public bool EmptyAttatchments(int id)
        {
            return sqlconnection.Table<AttatchTask>().Where(t => t.TaskId == id).Count() == 0;
        }
        #endregion Attatchments
        #region Tasks of cur user
        /// <summary>
        /// True when no SQlLiteMobileUser row is stored; other methods use it to guard access to
        /// that table.
        /// </summary>
        public bool EmptyData()
        {
            return sqlconnection.Table<SQlLiteMobileUser>().Count() == 0;
        }
        /// <summary>
        /// Scoped to the Accid of Utilities.SQlLiteMobileUser, so a NullReferenceException follows
        /// if that object is not set when the query is built.
        /// </summary>
        public bool EmptyTasksInboxToUser()
        {
            return sqlconnection.Table<TaskOfCurUser>().Where(t => t.UserId == Utilities.SQlLiteMobileUser.Accid).Count() == 0;
        }
        /// <summary>
        /// Counts TasksOfCurOwner rows whose Owner equals the Accid of Utilities.SQlLiteMobileUser;
        /// GetSentTask, GetSentTaskDetails and GetLastTaskSentIDByme rely on it.
        /// </summary>
        public bool EmptyTasksSentByUser()
        {
            int accid = Utilities.SQlLiteMobileUser.Accid;
            return sqlconnection.Table<TasksOfCurOwner>().Where(t => t.Owner == Utilities.SQlLiteMobileUser.Accid).Count() == 0;
        }
        public bool EmptyComments(int id)
        {
            return sqlconnection.Table<CommentsTaskDetails>().Where(t => t.TaskId == id).Count() == 0;
        }
        /// <summary>
        /// Returns the first stored SQlLiteMobileUser, or null when the table is empty.
        /// </summary>
        public SQlLiteMobileUser GetSQlLiteMobileUser()
        {
            if (EmptyData())
            {
                return null;
            }
            return sqlconnection.Table<SQlLiteMobileUser>().FirstOrDefault();
        }
        /// <summary>
        /// Deletes by primary key value rather than by object; a key with no row deletes nothing.
        /// </summary>
        public void DeleteSQlLiteMobileUser(int id)
        {
            sqlconnection.Delete<SQlLiteMobileUser>(id);
        }
        public void AddSQlLiteMobileUser(SQlLiteMobileUser SQlLiteMobileUser)
        {
            var count = sqlconnection.Table<SQlLiteMobileUser>().Count();
            sqlconnection.Insert(SQlLiteMobileUser);
        }

        /// <summary>
        /// Writes the token into the first SQlLiteMobileUser row only; when no user row exists the
        /// call does nothing.
        /// </summary>
        public void UpdateTokenServer(string token)
        {
            if (!EmptyData())
            {
                var c = sqlconnection.Table<SQlLiteMobileUser>().First();
                {
                    c.AccessToken = token;
                    sqlconnection.Update(c);
                }
            }

        }

        /// <summary>
        /// Saves the object by its primary key; sqlite-net's Update changes only a row that already
        /// has that key.
        /// </summary>
        public void UpdateMobileuser(SQlLiteMobileUser MobileUSer)
        {
            sqlconnection.Update(MobileUSer);
        }

        /// <summary>
        /// Empties the data tables with DELETE statements but keeps their structure;
        /// SQlLiteMobileUser is not in this list, so the stored user row survives.
        /// </summary>
        public void ClearDataiOS()
        {

            sqlconnection.Execute("delete  from UserContact");
            var count = sqlconnection.Table<UserContact>().Count();
            sqlconnection.Execute("delete  from TaskOfCurUser");
            var count1 = sqlconnection.Table<UserContact>().Count();
            sqlconnection.Execute("delete  from CommentsTaskDetails");
            var count2 = sqlconnection.Table<UserContact>().Count();
            sqlconnection.Execute("delete  from TaskOfTeamMember");
            var count3 = sqlconnection.Table<UserContact>().Count();
            sqlconnection.Execute("delete  from TasksOfCurOwner");
            var count4 = sqlconnection.Table<UserContact>().Count();
            sqlconnection.Execute("delete  from CommentsTaskDetails");
            var count5 = sqlconnection.Table<CommentsTaskDetails>().Count();
            sqlconnection.Execute("delete  from MessageDetials");
            var count6 = sqlconnection.Table<MessageDetials>().Count();

            // From here on, the offline queues, to-do lists, notifications, groups and the date
            // tables are emptied too, so the checks built on Count report empty afterwards.
            sqlconnection.Execute("delete  from OfflineTask");
            sqlconnection.Execute("delete  from OfflineAttachments");
            sqlconnection.Execute("delete  from AttatchTask");
            sqlconnection.Execute("delete  from UpdateOfflineTask");
            sqlconnection.Execute("delete  from ToDoTeamMembers");
            sqlconnection.Execute("delete  from ToDoMemberOff");
            sqlconnection.Execute("delete  from ToDoInbox");
            sqlconnection.Execute("delete  from AttatchTask");
            sqlconnection.Execute("delete  from ToDoSent");
            sqlconnection.Execute("delete  from ToDoSentOff");
            sqlconnection.Execute("delete  from UnApprovedTasks");
            sqlconnection.Execute("delete  from TaskOfMyTeam");
            sqlconnection.Execute("delete  from ToDoMyTeam");
            sqlconnection.Execute("delete  from Notifications");
            sqlconnection.Execute("delete  from GroupListDetails");
            sqlconnection.Execute("delete  from MessageDetialsOffline");
            sqlconnection.Execute("delete  from UserContactGroup");
            sqlconnection.Execute("delete  from DailyDate");
            sqlconnection.Execute("delete  from UpdateDataDate");

        }

        /// <summary>
        /// Drops and recreates tables instead of deleting rows, so the SQlLiteMobileUser row is
        /// removed as well and every table starts again with the current model schema.
        /// </summary>
        public void ClearDataAdroid()
        {
            sqlconnection.DropTable<Notifications>();
            sqlconnection.DropTable<SQlLiteMobileUser>();
            sqlconnection.DropTable<UserContact>();
            sqlconnection.DropTable<UserContactGroup>();
            sqlconnection.DropTable<TaskOfCurUser>();
            sqlconnection.DropTable<CommentsTaskDetails>();
            sqlconnection.DropTable<TaskOfTeamMember>();
            sqlconnection.DropTable<TasksOfCurOwner>();
            sqlconnection.DropTable<CommentsTaskDetails>();
            sqlconnection.DropTable<MessageDetials>();
            sqlconnection.DropTable<OfflineTask>();
            sqlconnection.DropTable<OfflineAttachments>();
            sqlconnection.DropTable<AttatchTask>();
            sqlconnection.DropTable<UpdateOfflineTask>();
            sqlconnection.DropTable<ToDoTeamMembers>();
            sqlconnection.DropTable<ToDoMemberOff>();
            sqlconnection.DropTable<ToDoInbox>();
            sqlconnection.DropTable<AttatchTask>();
            sqlconnection.DropTable<ToDoSent>();
            sqlconnection.DropTable<ToDoSentOff>();
            sqlconnection.DropTable<UnApprovedTasks>();
            sqlconnection.DropTable<TaskOfMyTeam>();
            sqlconnection.DropTable<ToDoMyTeam>();
            sqlconnection.DropTable<Notifications>();
            sqlconnection.DropTable<GroupListDetails>();
            sqlconnection.DropTable<MessageDetialsOffline>();
            sqlconnection.DropTable<DailyDate>();
            sqlconnection.DropTable<UpdateDataDate>();

            // Recreation must follow the drops; without it, any later Table<T>() call would fail
            // on a missing table.
            CreateSQLiteTables();
            // Runs on the Notifications table just recreated above, so it operates on an empty
            // table.
            sqlconnection.Execute("delete  from Notifications");
        }
        #endregion Tasks of cur user

        #region Send Task
        public void DeleteComment(CommentsTaskDetails obj)
        {
            sqlconnection.Delete(obj);
        }

        public void DeleteSentTask(TasksOfCurOwner obj)
        {
            sqlconnection.Delete(obj);
        }
        /// <summary>
        /// Does not remove the row; it finds it by Id and sets IsDelete and IsOffline, so
        /// GetDeletedTaskSentOffline can list it later. A missing Id throws NullReferenceException.
        /// </summary>
        public void DeleteSentTaskOffline(int tid, bool off, bool delete)
        {
            var task = sqlconnection.Table<TasksOfCurOwner>().FirstOrDefault(t => t.Id == tid);
            task.IsDelete = delete;
            task.IsOffline = off;


            sqlconnection.Update(task);
        }
        /// <summary>
        /// True when no sent task is marked both offline and deleted; it is the null guard for
        /// GetDeletedTaskSentOffline.
        /// </summary>
        public bool CheckDeleteTaskSentOffline()
        {
            return sqlconnection.Table<TasksOfCurOwner>()
                .Where(t => t.IsOffline == true && t.IsDelete == true)
                .Count() == 0;
        }
        /// <summary>
        /// Returns null when nothing is pending; otherwise a deferred query over rows flagged by
        /// DeleteSentTaskOffline with both flags true.
        /// </summary>
        public IEnumerable<TasksOfCurOwner> GetDeletedTaskSentOffline()
        {
            if (CheckDeleteTaskSentOffline())
            {
                return null;
            }
            return sqlconnection.Table<TasksOfCurOwner>()
                .Where(t => t.IsOffline == true && t.IsDelete == true);
        }
        public void ClearMobileuser(SQlLiteMobileUser MobileUSer)
        {
            sqlconnection.Delete(MobileUSer);
            var d = sqlconnection.Table<SQlLiteMobileUser>().Count();
        }
        public void ClearContact(UserContact contact)
        {
            sqlconnection.Delete(contact);
            var d = sqlconnection.Table<UserContact>().Count();
        }


        public void ClearTaskOfTeamMember(TaskOfTeamMember TaskOfTeamMember)
        {
            sqlconnection.Delete(TaskOfTeamMember);
            var d = sqlconnection.Table<TaskOfTeamMember>().Count();
        }

        public void ClearTaskOfCurUser(TaskOfCurUser TaskOfCurUser)
        {
            sqlconnection.Delete(TaskOfCurUser);
            var d = sqlconnection.Table<TaskOfCurUser>().Count();
        }

        public void ClearTasksOfCurOwner(TasksOfCurOwner TasksOfCurOwner)
        {
            sqlconnection.Delete(TasksOfCurOwner);
            var d = sqlconnection.Table<TasksOfCurOwner>().Count();
        }
        #endregion Task send

        #region Tasks INBox

        /// <summary>
        /// Inserts one inbox task row; the user scoping is whatever UserId the caller has set on
        /// the object.
        /// </summary>
        public void AddInboxTasks(TaskOfCurUser TaskOfCurUser)
        {
            sqlconnection.Insert(TaskOfCurUser);
        }

        public void UpdateAllInboxTask(TaskOfCurUser taskOfCurUser)
        {
            sqlconnection.Update(taskOfCurUser);
        }
        /// <summary>
        /// Looks up by the row's own Id, not by TaskId; returns null when absent.
        /// </summary>
        public TaskOfCurUser FindIDInboxTasks(int id)
        {
            return sqlconnection.Table<TaskOfCurUser>().FirstOrDefault(t => t.Id == id);
        }

        /// <summary>
        /// Returns null when the user has no inbox rows at all, and also when rows exist but none
        /// has this TaskId.
        /// </summary>
        public TaskOfCurUser GetOneTaskOfInboxCurUser(int tid)
        {
            if (EmptyTasksInboxToUser())
            {
                return null;
            }
            // Filters on both the Accid of Utilities.SQlLiteMobileUser and the TaskId, so tasks of
            // another UserId are never returned.
            return sqlconnection.Table<TaskOfCurUser>().FirstOrDefault(t => t.UserId == Utilities.SQlLiteMobileUser.Accid && t.TaskId == tid);
        }

        /// <summary>
        /// Returns a deferred query rather than a list; every enumeration runs the SQL again and
        /// reads Accid at that time.
        /// </summary>
        public IEnumerable<TaskOfCurUser> GetTaskOfInboxCurUser()
        {
            if (EmptyTasksInboxToUser())
            {
                return null;
            }
            return sqlconnection.Table<TaskOfCurUser>().Where(t => t.UserId == Utilities.SQlLiteMobileUser.Accid);
        }

        public void DeleteInboxTask(TaskOfCurUser obj)
        {
            sqlconnection.Delete(obj);
        }
        /// <summary>
        /// Changes Ameter on the first row with this TaskId for any UserId; a missing TaskId throws
        /// NullReferenceException.
        /// </summary>
        public void UpdateInboxTask(int tid, int meter)
        {
            var t = sqlconnection.Table<TaskOfCurUser>().FirstOrDefault(x => x.TaskId == tid);
            t.Ameter = meter;
            sqlconnection.Update(t);
        }
        #endregion Tasks INBox
        #region ToDo Inbox


        public void AddInboxTodo(ToDoInbox toDoInbox)
        {
            sqlconnection.Insert(toDoInbox);

        }
        public void UpdateAllInboxTodo(ToDoInbox toDoInbox)
        {
            sqlconnection.Update(toDoInbox);
        }
        /// <summary>
        /// Looks up by the row's own Id; returns null when absent.
        /// </summary>
        public ToDoInbox FindIDInboxTodo(int id)
        {
            return sqlconnection.Table<ToDoInbox>().Where(t => t.Id == id).FirstOrDefault();
        }


        /// <summary>
        /// Returns null when the task has no to-do rows; otherwise a deferred query by TaskId.
        /// </summary>
        public IEnumerable<ToDoInbox> GetTodoInboxCurUser(int tid)
        {
            if (EmptyTodoInboxToUser(tid))
            {
                return null;
            }
            return sqlconnection.Table<ToDoInbox>().Where(t => t.TaskId == tid);
        }

        public void DeleteInboxTodo(ToDoInbox obj)
        {
            sqlconnection.Delete(obj);
        }
        public bool EmptyTodoInboxToUser(int id)
        {
            return sqlconnection.Table<ToDoInbox>()
                .Where(t => t.TaskId == id).Count() == 0;


        }

        /// <summary>
        /// True when no inbox to-do is flagged offline; it is the guard for GetTodoInboxOffline.
        /// </summary>
        public bool CheckTodoInboxOffline()
        {
            return sqlconnection.Table<ToDoInbox>()
                .Where(t => t.IsOffline == true).Count() == 0;
        }

        public IEnumerable<ToDoInbox> GetTodoInboxOffline()
        {
            if (CheckTodoInboxOffline())
            {
                return null;
            }
            return sqlconnection.Table<ToDoInbox>().Where(t => t.IsOffline == true);
        }
        /// <summary>
        /// Finds the to-do by Id and stores its new State together with the offline flag, so
        /// GetTodoInboxOffline can list it for later sync; a missing Id throws.
        /// </summary>
        public void UpdateInboxTodoOffline(int tid, int state, bool off)
        {
            var t = sqlconnection.Table<ToDoInbox>().FirstOrDefault(x => x.Id == tid);
            t.State = state;
            t.IsOffline = off;
            sqlconnection.Update(t);
        }
        /// <summary>
        /// Matches TaskOfCurUser on TaskId and UserId together, sets Ameter, Rate and IsOffline,
        /// and throws NullReferenceException when no row matches.
        /// </summary>
        public void EditAmeterOfflineInbox(int meter, int tid, int uid, float rate, bool off)
        {
            var t = sqlconnection.Table<TaskOfCurUser>().FirstOrDefault(x => x.TaskId == tid && x.UserId == uid);
            t.Ameter = meter;
            t.Rate = rate;
            t.IsOffline = off;
            sqlconnection.Update(t);
        }
        /// <summary>
        /// True when no inbox task is flagged offline; the guard for GetInboxOfflineDetails.
        /// </summary>
        public bool CheckInboxOfflineDetails()
        {
            return sqlconnection.Table<TaskOfCurUser>()
                .Where(t => t.IsOffline == true).Count() == 0;
        }

        public IEnumerable<TaskOfCurUser> GetInboxOfflineDetails()
        {
            if (CheckInboxOfflineDetails())
            {
                return null;
            }
            return sqlconnection.Table<TaskOfCurUser>().Where(t => t.IsOffline == true);
        }
        #endregion ToDo INBOX

        #region INBox Details
        /// <summary>
        /// Inserts into TaskOfCurUser, the same table AddInboxTasks writes to.
        /// </summary>
        public void AddInboxTaskDetails(TaskOfCurUser taskOfCurUser)
        {
            var c = sqlconnection.Table<TaskOfCurUser>().Count();
            sqlconnection.Insert(taskOfCurUser);
        }
        public void UpdateInboxTaskDetails(TaskOfCurUser taskOfCurUser)
        {

            sqlconnection.Update(taskOfCurUser);
        }
        /// <summary>
        /// Matches on TaskId and UserId; returns null when no row matches.
        /// </summary>
        public TaskOfCurUser FindIDInboxTaskDetails(int id, int uid)
        {
            return sqlconnection.Table<TaskOfCurUser>().FirstOrDefault(t => t.TaskId == id && t.UserId == uid);
        }
        /// <summary>
        /// Returns a list filtered by the given task and uid, but the null guard tests the rows of
        /// the Accid of Utilities.SQlLiteMobileUser.
        /// </summary>
        public List<TaskOfCurUser> GetInboxTaskDetails(int id, int uid)
        {
            // When that user has no inbox rows the method returns null for any uid; when they do,
            // a uid with no match gives an empty list instead.
            if (EmptyTasksInboxToUser())
            {
                return null;
            }
            return sqlconnection.Table<TaskOfCurUser>().Where(t => t.TaskId == id && t.UserId == uid).ToList();
        }

        public void DeleteInboxTaskDetails(TaskOfCurUser obj)
        {
            sqlconnection.Delete(obj);
        }
        public bool EmptyInboxTaskDetails(int id, int uid)
        {
            return sqlconnection.Table<TaskOfCurUser>().Where(t => t.TaskId == id && t.UserId == uid).Count() == 0;
        }

        #endregion INBox Details




        #region Comments



        public void AddComments(CommentsTaskDetails CommentsTaskDetails)
        {
            sqlconnection.Insert(CommentsTaskDetails);
        }
        #endregion Comments


        #region Sent Tasks
        public void AddSentTasks(TasksOfCurOwner tasksOfCurOwner)
        {
            sqlconnection.Insert(tasksOfCurOwner);
        }

        public void UpdateAllSentTask(TasksOfCurOwner tasksOfCurOwner)
        {
            sqlconnection.Update(tasksOfCurOwner);
        }

        public TasksOfCurOwner FindIDSentTasks(int id)
        {
            return sqlconnection.Table<TasksOfCurOwner>().FirstOrDefault(t => t.Id == id);
        }



        /// <summary>
        /// Returns null when the user owns no sent tasks; otherwise a deferred query of their
        /// tasks, newest From first.
        /// </summary>
        public IEnumerable<TasksOfCurOwner> GetSentTask()
        {
            if (EmptyTasksSentByUser())
            {
                return null;
            }
            // OrderByDescending on a sqlite-net table query becomes ORDER BY ... DESC in the SQL,
            // so sorting happens in the database.
            return sqlconnection.Table<TasksOfCurOwner>().Where
                (t => t.Owner == Utilities.SQlLiteMobileUser.Accid).OrderByDescending(t => t.From);

        }
         
        #endregion Sent Task
        #region Task Sent Details
     
        public void AddSentTaskDetails(TasksOfCurOwner tasksOfCurOwner)
        {
            var c = sqlconnection.Table<TasksOfCurOwner>().Count();
            sqlconnection.Insert(tasksOfCurOwner);
        }
        /// <summary>
        /// Rewrites the editable fields of a sent task in one step and marks it with the off flag,
        /// so GetSentOfflineDetails can pick it up later.
        /// </summary>
        public void EditDetailsOfflineSent(GroupTaskType groupTaskType,int tid, string TaskTitle, string TaskDesciption, DateTime f,
            DateTime tt, int? priority, bool? Repeated, TaskRepeatedPeriod? taskRepeatedPeriod, DateTime? EndRepeat, bool off)
        {
            // Looks up by TaskId rather than Id; with no match, t is null and the first assignment
            // throws NullReferenceException.
            var t = sqlconnection.Table<TasksOfCurOwner>().FirstOrDefault(x => x.TaskId == tid);
            t.Title = TaskTitle;
            t.Decription = TaskDesciption;
            t.From = f;
            t.To = tt;
            t.Priority = priority;
            t.Repeated = Repeated;
            t.TaskRepeatedPeriod = taskRepeatedPeriod;
            t.EndTimeForRepeat = EndRepeat;
            t.IsOffline = off;
            t.GroupTaskType = groupTaskType;
            sqlconnection.Update(t);
        }


        /// <summary>
        /// True when no sent task is flagged offline; this one does not look at IsDelete.
        /// </summary>
        public bool CheckSentOfflineDetails()
        {
            return sqlconnection.Table<TasksOfCurOwner>()
                .Where(t => t.IsOffline == true).Count() == 0;
        }

        public IEnumerable<TasksOfCurOwner> GetSentOfflineDetails()
        {
            if (CheckSentOfflineDetails())
            {
                return null;
            }
            return sqlconnection.Table<TasksOfCurOwner>().Where(t => t.IsOffline == true);
        }

        public void UpdateSentTaskDetails(TasksOfCurOwner tasksOfCurOwner)
        {
            sqlconnection.Update(tasksOfCurOwner);
        }
        public void UpdateSentTaskDetailsOffline(TasksOfCurOwner tasksOfCurOwner)
        {
            sqlconnection.Update(tasksOfCurOwner);
        }
        /// <summary>
        /// Looks up by TaskId, unlike FindIDSentTasks, which uses the row's Id.
        /// </summary>
        public TasksOfCurOwner FindIDSentTaskDetails(int id)
        {
            return sqlconnection.Table<TasksOfCurOwner>().FirstOrDefault(t => t.TaskId == id);
        }

        /// <summary>
        /// The null guard tests whether the user owns any sent tasks, but the list itself is
        /// filtered only by TaskId, with no Owner condition.
        /// </summary>
        public List<TasksOfCurOwner> GetSentTaskDetails(int id)
        {
            if (EmptyTasksSentByUser())
            {
                return null;
            }
            return sqlconnection.Table<TasksOfCurOwner>().Where(t => t.TaskId == id).ToList();
        }

        public void DeleteSentTaskDetails(TasksOfCurOwner obj)
        {
            sqlconnection.Delete(obj);
        }
        /// <summary>
        /// Scoped to both the TaskId and the Accid of Utilities.SQlLiteMobileUser as Owner.
        /// </summary>
        public bool EmptySentTaskDetails(int id)
        {
            return sqlconnection.Table<TasksOfCurOwner>().Where(t => t.TaskId == id && t.Owner == Utilities.SQlLiteMobileUser.Accid).Count() == 0;
        }
        #endregion  Sent Tasks details
        #region ToDo Sent
        public void AddSentTodo(ToDoSent toDoSent)
        {
            sqlconnection.Insert(toDoSent);
        }
        public void UpdateAllSentTodo(ToDoSent toDoSent)
        {
            sqlconnection.Update(toDoSent);
        }
        public ToDoSent FindIDSentTodo(int id)
        {
            return sqlconnection.Table<ToDoSent>().Where(t => t.Id == id).FirstOrDefault();
        }


        /// <summary>
        /// Returns null when the task has no sent to-dos; otherwise a deferred query by TaskId.
        /// </summary>
        public IEnumerable<ToDoSent> GetTodoSent(int tid)
        {
            if (EmptyTodoSentToUser(tid))
            {
                return null;
            }
            return sqlconnection.Table<ToDoSent>().Where(t => t.TaskId == tid);
        }

        public void DeleteSentTodo(ToDoSent obj)
        {
            sqlconnection.Delete(obj);
        }
        public bool EmptyTodoSentToUser(int id)
        {
            return sqlconnection.Table<ToDoSent>()
                .Where(t => t.TaskId == id).Count() == 0;


        }
        /// <summary>
        /// Replaces the title and sets the offline flag on the to-do with this Id; a missing Id
        /// throws NullReferenceException.
        /// </summary>
        public void UpdateSentTodoOffline(int tid, string Title, bool off)
        {
            var t = sqlconnection.Table<ToDoSent>().FirstOrDefault(x => x.Id == tid);

            t.Title = Title;

            t.IsOffline = off;
            sqlconnection.Update(t);
        }



        /// <summary>
        /// Counts offline rows that are not marked deleted, so edited to-dos and deleted ones are
        /// listed apart.
        /// </summary>
        public bool CheckTodoSentOffline()
        {
            return sqlconnection.Table<ToDoSent>()
                .Where(t => t.IsOffline == true && t.IsDelete == false).Count() == 0;
        }

        /// <summary>
        /// Lists offline-edited to-dos that are not deleted; together with
        /// GetDeletedTodoSentOffline it splits the offline rows by IsDelete.
        /// </summary>
        public IEnumerable<ToDoSent> GetTodoSentOffline()
        {
            if (CheckTodoSentOffline())
            {
                return null;
            }
            return sqlconnection.Table<ToDoSent>().Where(t => t.IsOffline == true && t.IsDelete == false);
        }

        /// <summary>
        /// Marks the to-do instead of removing it: the title, IsDelete and IsOffline are saved so
        /// the deletion can be sent later.
        /// </summary>
        public void DeleteSentTodoOffline(int tid, string Title, bool off, bool delete)
        {
            var t = sqlconnection.Table<ToDoSent>().FirstOrDefault(x => x.Id == tid);
            t.Title = Title;
            t.IsDelete = delete;
            t.IsOffline = off;
            sqlconnection.Update(t);
        }


        /// <summary>
        /// True when no sent to-do is both offline and deleted; the guard for
        /// GetDeletedTodoSentOffline.
        /// </summary>
        public bool CheckDeleteTodoSentOffline()
        {
            return sqlconnection.Table<ToDoSent>()
                .Where(t => t.IsOffline == true && t.IsDelete == true).Count() == 0;
        }

        public IEnumerable<ToDoSent> GetDeletedTodoSentOffline()
        {
            if (CheckDeleteTodoSentOffline())
            {
                return null;
            }
            return sqlconnection.Table<ToDoSent>().Where(t => t.IsOffline == true && t.IsDelete == true);
        }
        #endregion ToDo Sent
        #region ToDo Sent Offline
        public void AddSentTodoOffline(ToDoSentOff toDoSentOff)
        {
            sqlconnection.Insert(toDoSentOff);

        }
        public bool CheckTodoSentOfflineForAdd()
        {
            return sqlconnection.Table<ToDoSentOff>()
                .Where(t => t.IsOffline == true).Count() == 0;
        }

        public IEnumerable<ToDoSentOff> GetTodoSentOfflineForAdd()
        {
            if (CheckTodoSentOfflineForAdd())
            {
                return null;
            }
            return sqlconnection.Table<ToDoSentOff>().Where(t => t.IsOffline == true);
        }
        public void DeleteSentTodoForAdd(ToDoSentOff obj)
        {
            sqlconnection.Delete(obj);
        }




        #endregion ToDo Sent Offline
        #region Comments

        /// <summary>
        /// Filters only by TaskId, not by author; returns null when the task has no comments.
        /// </summary>
        public IEnumerable<CommentsTaskDetails> GetCommentsByUser(int taskId)
        {
            if (EmptyComments(taskId))
            {
                return null;
            }
            return sqlconnection.Table<CommentsTaskDetails>().Where(t => t.TaskId == taskId).ToList();
        }

        /// <summary>
        /// Returns the largest comment Id for the task, or 0 when it has none.
        /// </summary>
        public int GetLastCommentIDByme(int tID)
        {
            try
            {


                if (EmptyComments(tID))
                {
                    return 0;
                }

                // Max here is LINQ over the query results and throws InvalidOperationException on
                // an empty set, which the catch turns into 0.
                return sqlconnection.Table<CommentsTaskDetails>().Where(t => t.TaskId == tID).Max(x => x.Id);
            }
            catch (Exception)
            {

                return 0;
            }
        }

        #endregion Comments


        #region Last ID
        /// <summary>
        /// Highest Id among sent tasks owned by Accid, or 0 when there are none or the lookup
        /// throws.
        /// </summary>
        public int GetLastTaskSentIDByme()
        {
            try
            {

                if (EmptyTasksSentByUser())
                {
                    return 0;
                }

                return sqlconnection.Table<TasksOfCurOwner>().Where(t => t.Owner == Utilities.SQlLiteMobileUser.Accid).Max(x => x.Id);
            }
            catch (Exception)
            {

                return 0;
            }
        }
        /// <summary>
        /// Highest Id among inbox rows of Accid, or 0 when there are none; for example, rows with
        /// Id 4, 9 and 7 give 9.
        /// </summary>
        public int GetLastTaskIDToInbox()
        {
            try
            {

                if (EmptyTasksInboxToUser())
                {
                    return 0;
                }
                return sqlconnection.Table<TaskOfCurUser>().Where(t => t.UserId == Utilities.SQlLiteMobileUser.Accid).Max(x => x.Id);

            }
            catch (Exception)
            {

                return 0;
            }

        }

        /// <summary>
        /// Largest Contact_ID over all contacts, with no -1 filter; see GetLastContactId for the
        /// filtered form.
        /// </summary>
        public int GetMaxContactsID()
        {
            try
            {


                if (EmptyContacts())
                {
                    return 0;
                }
                return sqlconnection.Table<UserContact>().Max(x => x.Contact_ID);

            }
            catch (Exception)
            {

                return 0;
            }
        }
        public void AddTasksTeamMember(TaskOfTeamMember TaskOfTeamMember)
        {
            sqlconnection.Insert(TaskOfTeamMember);
        }
        /// <summary>
        /// Highest TaskOfTeamMember Id for this UserId, or 0 when the member has no rows or the
        /// query throws.
        /// </summary>
        public int GetLastTaskIDTeam(int id)
        {
            try
            {


                if (EmptyTasksOfTeamMember(id))
                {
                    return 0;
                }
                return sqlconnection.Table<TaskOfTeamMember>().Where(t => t.UserId == id).Max(x => x.Id);
            }
            catch (Exception)
            {

                return 0;
            }
        }
        #endregion Last id
        #region Task Team
        /// <summary>
        /// Returns null when the member has no tasks, otherwise a materialised list of their rows.
        /// </summary>
        public IEnumerable<TaskOfTeamMember> GetTaskOfTeamMember(int id)
        {
            if (EmptyTasksOfTeamMember(id))
            {
                return null;
            }
            return sqlconnection.Table<TaskOfTeamMember>().Where(t => t.UserId == id).ToList();
        }

        /// <summary>
        /// The null guard checks only whether the member has any tasks; a member with tasks but
        /// none matching tid still gives null, through FirstOrDefault.
        /// </summary>
        public TaskOfTeamMember GetOneTaskOfTeamMember(int uid, int tid)
        {
            if (EmptyTasksOfTeamMember(uid))
            {
                return null;
            }
            return sqlconnection.Table<TaskOfTeamMember>().FirstOrDefault(t => t.UserId == uid && t.TaskId == tid);
        }

        public TaskOfTeamMember FindIDMember(int id)
        {
            return sqlconnection.Table<TaskOfTeamMember>().FirstOrDefault(t => t.Id == id);
        }

        public void UpdateTaskOfTeamMember(TaskOfTeamMember taskOfTeamMember)
        {
            sqlconnection.Update(taskOfTeamMember);
        }
        /// <summary>
        /// Writes Ameter to the TaskOfCurUser row matching task and user id, not to
        /// TaskOfTeamMember; a missing row throws NullReferenceException.
        /// </summary>
        public void UpdateTaskOfTeamMemberSave(int tid, int meter, int id)
        {
            var t = sqlconnection.Table<TaskOfCurUser>().FirstOrDefault(x => x.TaskId == tid && x.UserId == id);
            t.Ameter = meter;
            sqlconnection.Update(t);
        }


        /// <summary>
        /// True when no TaskOfTeamMember row has this UserId; it guards the team-task getters.
        /// </summary>
        public bool EmptyTasksOfTeamMember(int contactid)
        {
            return sqlconnection.Table<TaskOfTeamMember>().Where(t => t.UserId == contactid).Count() == 0;
        }
        #endregion Task Team
        #region Task Team Details
   

        public void AddTeamTaskDetails(TaskOfTeamMember taskOfTeamMember)
        {
            var c = sqlconnection.Table<TaskOfTeamMember>().Count();
            sqlconnection.Insert(taskOfTeamMember);
        }
        public void UpdateTeamTaskDetails(TaskOfTeamMember taskOfTeamMember)
        {
            var listTTTT = (sqlconnection.Table<TaskOfTeamMember>().Where(t => t.UserId == taskOfTeamMember.UserId).ToList());


            sqlconnection.Update(taskOfTeamMember);
        }
        /// <summary>
        /// Matches on TaskId and UserId; returns null when no row matches.
        /// </summary>
        public TaskOfTeamMember FindIDTeamTaskDetails(int id, int uid)
        {
            return sqlconnection.Table<TaskOfTeamMember>().FirstOrDefault(t => t.TaskId == id && t.UserId == uid);
        }
        public List<TaskOfTeamMember> GetTeamTaskDetails(int id, int uid)
        {
            if (EmptyTasksOfTeamMember(uid))
            {
                return null;
            }
            return sqlconnection.Table<TaskOfTeamMember>().Where(t => t.TaskId == id && t.UserId == uid).ToList();
        }

        /// <summary>
        /// True when no team task is flagged offline; the guard for GetTeamOfflineDetails.
        /// </summary>
        public bool CheckTeamOfflineDetails()
        {
            return sqlconnection.Table<TaskOfTeamMember>()
                .Where(t => t.IsOffline == true).Count() == 0;
        }

        public IEnumerable<TaskOfTeamMember> GetTeamOfflineDetails()
        {
            if (CheckTeamOfflineDetails())
            {
                return null;
            }
            return sqlconnection.Table<TaskOfTeamMember>().Where(t => t.IsOffline == true);
        }

        public void DeleteTeamTaskDetails(TaskOfTeamMember obj)
        {

        }
        public bool EmptyTeamTaskDetails(int id, int uid)
        {
            return sqlconnection.Table<TaskOfTeamMember>().Where(t => t.TaskId == id && t.UserId == uid).Count() == 0;
        }
        #endregion Task Team Details
        #region ToDo Team


        public void AddTeamTodo(ToDoTeamMembers toDoTeamMembers)
        {
            sqlconnection.Insert(toDoTeamMembers);

        }
        public void UpdateAllTeamTodo(ToDoTeamMembers toDoTeamMembers)
        {
            sqlconnection.Update(toDoTeamMembers);
        }
        public ToDoTeamMembers FindIDTeamTodo(int id)
        {
            return sqlconnection.Table<ToDoTeamMembers>().Where(t => t.Id == id).FirstOrDefault();
        }


        public IEnumerable<ToDoTeamMembers> GetTodoTeam(int tid)
        {
            if (EmptyTodoTeam(tid))
            {
                return null;
            }
            return sqlconnection.Table<ToDoTeamMembers>().Where(t => t.TaskId == tid);
        }
        public IEnumerable<ToDoTeamMembers> GetTodoAllTeam()
        {
            return sqlconnection.Table<ToDoTeamMembers>();
        }

        public void DeleteTeamTodo(ToDoTeamMembers obj)
        {
            sqlconnection.Delete(obj);
        }
        public bool EmptyTodoTeam(int id)
        {
            return sqlconnection.Table<ToDoTeamMembers>()
                .Where(t => t.TaskId == id).Count() == 0;


        }

        /// <summary>
        /// Despite the tid name, the lookup is by the row's Id; State and IsOffline are saved
        /// together, and a missing Id throws.
        /// </summary>
        public void UpdateTeamTodoPerTask(int tid, int state, bool off)
        {
            var t = sqlconnection.Table<ToDoTeamMembers>().FirstOrDefault(x => x.Id == tid);
            t.State = state;
            t.IsOffline = off;
            sqlconnection.Update(t);
        }
        #endregion ToDo Team Task
        #region ToDoTeam ToDoMemberOff
        public void AddTeamTodoOffline(ToDoMemberOff toDoMemberOff)
        {
            sqlconnection.Insert(toDoMemberOff);

        }
        public bool CheckTodoTeamOfflineForAdd()
        {
            return sqlconnection.Table<ToDoMemberOff>()
                .Where(t => t.IsOffline == true).Count() == 0;
        }

        public IEnumerable<ToDoMemberOff> GetTodoTeamOfflineForAdd()
        {
            if (CheckTodoTeamOfflineForAdd())
            {
                return null;
            }
            return sqlconnection.Table<ToDoMemberOff>().Where(t => t.IsOffline == true);
        }
        public void DeleteTeamTodoForAdd(ToDoMemberOff obj)
        {
            sqlconnection.Delete(obj);
        }

        #endregion Todo Team ToDoMemberOff
        #region ToDoTeam  ToDoTeamMembers
        public bool CheckTodoTeamOffline()
        {
            return sqlconnection.Table<ToDoTeamMembers>()
                .Where(t => t.IsOffline == true).Count() == 0;
        }

        public IEnumerable<ToDoTeamMembers> GetTodoTeamOffline()
        {
            if (CheckTodoTeamOffline())
            {
                return null;
            }
            return sqlconnection.Table<ToDoTeamMembers>().Where(t => t.IsOffline == true);
        }
        /// <summary>
        /// Matches TaskOfTeamMember on TaskId and UserId, stores Ameter, Rate, GroupTaskType and
        /// the offline flag, and throws NullReferenceException when no row matches.
        /// </summary>
        public void EditAmeterOfflineTeam(GroupTaskType groupTaskType, int meter, int tid, int uid, float rate, bool off)
        {
            var t = sqlconnection.Table<TaskOfTeamMember>().FirstOrDefault(x => x.TaskId == tid && x.UserId == uid);
            t.Ameter = meter;
            t.Rate = rate;
            t.IsOffline = off;
            t.GroupTaskType = groupTaskType;
            sqlconnection.Update(t);
        }
        #endregion Todo Team  ToDoTeamMembers
        #region MyTeams


        /// <summary>
        /// Returns every stored comment for all tasks as a list, never null.
        /// </summary>
        public List<CommentsTaskDetails> getallcomments()
        {
            return sqlconnection.Table<CommentsTaskDetails>().Select(t => t).ToList();

        }
        public void AddTraceTasks(TaskOfMyTeam taskOfMyTeam)
        {
            sqlconnection.Insert(taskOfMyTeam);
        }

        public void UpdateAllTraceTask(TaskOfMyTeam taskOfMyTeam)
        {
            sqlconnection.Update(taskOfMyTeam);
        }

        public TaskOfMyTeam FindIDTraceTasks(int id)
        {
            return sqlconnection.Table<TaskOfMyTeam>().FirstOrDefault(t => t.Id == id);
        }

        /// <summary>
        /// Returns the whole TaskOfMyTeam table as a list, or null when it is empty.
        /// </summary>
        public IEnumerable<TaskOfMyTeam> GetTaskOfTrace()
        {
            if (EmptyTasksTraceToUser())
            {
                return null;
            }
            return sqlconnection.Table<TaskOfMyTeam>().ToList();
        }
        public void DeleteTraceTask(TaskOfMyTeam obj)
        {
            sqlconnection.Delete(obj);
        }

        /// <summary>
        /// The null guard tests the whole table, so an empty table gives null, while rows that
        /// exist without a match give an empty list.
        /// </summary>
        public List<TaskOfMyTeam> GetMyTeamTaskDetails(int id, int uid)
        {
            if (EmptyTasksTraceToUser())
            {
                return null;
            }
            return sqlconnection.Table<TaskOfMyTeam>().Where(t => t.TaskId == id && t.UserId == uid).ToList();
        }

        public bool EmptyMyTeamTaskDetails(int id, int uid)
        {
            return sqlconnection.Table<TaskOfMyTeam>().Where(t => t.TaskId == id && t.UserId == uid).Count() == 0;

        }

        /// <summary>
        /// True when TaskOfMyTeam has no rows at all, with no user filter.
        /// </summary>
        public bool EmptyTasksTraceToUser()
        {
            return sqlconnection.Table<TaskOfMyTeam>().Count() == 0;
        }
        #endregion MyTeams

        #region ChatMsg  


        public void UpdateChatMsg(MessageDetials obj)
        {
            sqlconnection.Update(obj);
        }
        public void DeleteChatMsg(MessageDetials obj)
        {
            sqlconnection.Delete(obj);
        }


        #region Private message

        /// <summary>
        /// Matches both directions of one conversation because &amp;&amp; binds tighter than ||;
        /// for example, ufrom 3 and uto 7 match rows 3→7 and 7→3 of the given chat type.
        /// </summary>
        public bool EmptyChat(int ufrom, int uto, ChatType chatType)
        {
            return sqlconnection.Table<MessageDetials>().Where(t => t.ChatFrom == ufrom && t.ChatTo == uto && t.ChatType == chatType || t.ChatFrom == uto && t.ChatTo == ufrom && t.ChatType == chatType).Count() == 0;
        }

        /// <summary>
        /// Highest ChatMsgId in either direction of the conversation, or 0 when it has no messages
        /// or Max throws.
        /// </summary>
        public int GetMaxMessageID(int ufrom, int uto, ChatType chatType)
        {
            try
            {
                if (EmptyChat(ufrom, uto, chatType))
                {
                    return 0;
                }

                return sqlconnection.Table<MessageDetials>().Where(t => t.ChatFrom == ufrom && t.ChatTo == uto && t.ChatType == chatType
                 || t.ChatFrom == uto && t.ChatTo == ufrom && t.ChatType == chatType).Max(x => x.ChatMsgId);
            }
            catch (Exception)
            {

                return 0;
            }
        }

        /// <summary>
        /// Identifies a message by ChatMsgId within ChatId; returns null when there is no match or
        /// the query throws.
        /// </summary>
        public MessageDetials FindMessageID(int id, int chatid)
        {
            try
            {
                return sqlconnection.Table<MessageDetials>().FirstOrDefault(t => t.ChatMsgId == id && t.ChatId == chatid);
            }
            catch (Exception)
            {

                return null;
            }
        }


        /// <summary>
        /// Private chat history in both directions, oldest first by MsgDate, materialised into a
        /// list that may be empty but is never null.
        /// </summary>
        public IEnumerable<MessageDetials> GetPRIVMessages(int ufrom, int uto)
        {
            return sqlconnection.Table<MessageDetials>().Where(t => t.ChatFrom == ufrom && t.ChatTo == uto && t.ChatType == ChatType.PRV
            || t.ChatFrom == uto && t.ChatTo == ufrom && t.ChatType == ChatType.PRV).OrderBy(t => t.MsgDate).ToList();


        }

        #endregion Private message


        #region Task Message
        /// <summary>
        /// Same two-way match as EmptyChat, further limited to one TaskId.
        /// </summary>
        public bool EmptyTaskChat(int ufrom, int uto, ChatType chatType, int TaskID)
        {
            return sqlconnection.Table<MessageDetials>().Where(t => t.ChatFrom == ufrom && t.ChatTo == uto && t.ChatType == chatType && t.TaskId == TaskID || t.ChatFrom == uto && t.ChatTo == ufrom && t.ChatType == chatType && t.TaskId == TaskID).Count() == 0;
        }

        /// <summary>
        /// Returns the highest ChatMsgId for the task conversation, or 0 when the query throws.
        /// </summary>
        public int GetMaxTaskMessageID(int ufrom, int uto, ChatType chatType, int TaskID)
        {
            try
            {

                sqlconnection.Table<MessageDetials>().Where(t => t.ChatFrom == ufrom && t.ChatTo == uto && t.ChatType == chatType && t.TaskId == TaskID
              || t.ChatFrom == uto && t.ChatTo == ufrom && t.ChatType == chatType && t.TaskId == TaskID).Max(x => x.ChatMsgId);
                sqlconnection.Table<MessageDetials>();
                sqlconnection.Table<MessageDetials>().Where(t => t.ChatFrom == ufrom && t.ChatTo == uto && t.ChatType == chatType && t.TaskId == TaskID
                || t.ChatFrom == uto && t.ChatTo == ufrom && t.ChatType == chatType && t.TaskId == TaskID).Select(t => t);
                // This early return is based on EmptyChat, which ignores TaskId: it gives 0 only
                // when the pair has no messages of this type for any task.
                if (EmptyChat(ufrom, uto, chatType))
                {
                    return 0;
                }

                return sqlconnection.Table<MessageDetials>().Where(t => t.ChatFrom == ufrom && t.ChatTo == uto && t.ChatType == chatType && t.TaskId == TaskID
                 || t.ChatFrom == uto && t.ChatTo == ufrom && t.ChatType == chatType && t.TaskId == TaskID).Max(x => x.ChatMsgId);
            }
            catch (Exception)
            {

                return 0;
            }
        }

        public MessageDetials FindTaskMessageID(int MSgid, int chatid, int TaskID)
        {
            try
            {
                return sqlconnection.Table<MessageDetials>().FirstOrDefault(t => t.ChatMsgId == MSgid && t.ChatId == chatid && t.TaskId == TaskID);
            }
            catch (Exception)
            {

                return null;
            }
        }


        /// <summary>
        /// Task conversation in both directions, oldest first; no ChatType condition is applied, so
        /// messages of every chat type for the task are included.
        /// </summary>
        public IEnumerable<MessageDetials> GetTaskPRIVMessages(int ufrom, int uto,int TaskID)
        {
            return sqlconnection.Table<MessageDetials>().Where(t => t.ChatFrom == ufrom && t.ChatTo == uto && t.TaskId == TaskID 
            || t.ChatFrom == uto && t.ChatTo == ufrom && t.TaskId == TaskID).OrderBy(t => t.MsgDate).ToList();


        }
        #endregion Task Message


        #region groupchat
        /// <summary>
        /// True when the chat has no messages of this type; the guard for GetMaxGroupMessageID.
        /// </summary>
        public bool EmptyGroupChat(int chatid, ChatType chatType)
        {
            return sqlconnection.Table<MessageDetials>().Where(t => t.ChatId == chatid && t.ChatType == chatType).Count() == 0;
        }
        public int GetMaxGroupMessageID(int chatid, ChatType chatType)
        {
            try
            {
                if (EmptyGroupChat(chatid, chatType))
                {
                    return 0;
                }
                return sqlconnection.Table<MessageDetials>().Where(t => t.ChatId == chatid && t.ChatType == chatType).Max(x => x.ChatMsgId);
            }
            catch (Exception)
            {

                return 0;
            }
        }
        /// <summary>
        /// Messages of one chat and type, oldest first, as a list that is never null.
        /// </summary>
        public IEnumerable<MessageDetials> GetGroupMessages(int chatID, ChatType chatType)
        {
            return sqlconnection.Table<MessageDetials>().Where(t => t.ChatId == chatID && t.ChatType == chatType).OrderBy(t => t.MsgDate).ToList();
        }



        /// <summary>
        /// Fixes ChatType to Group, so a private message with the same ids is never returned.
        /// </summary>
        public MessageDetials FindMsgIDGroup(int id, int GID)
        {
            return sqlconnection.Table<MessageDetials>().FirstOrDefault(t => t.ChatMsgId == id && t.ChatType == ChatType.Group && t.ChatId == GID);
        }

        #endregion groupchat
        #endregion ChatMsg  










        #region Groups
        public void AddGroups(GroupListDetails groupListDetails)
        {
            sqlconnection.Insert(groupListDetails);
        }
        /// <summary>
        /// Only rows whose ChatType is Group are returned; other GroupListDetails rows are skipped.
        /// </summary>
        public IEnumerable<GroupListDetails> GetGroups()
        {
            return sqlconnection.Table<GroupListDetails>().Select(t => t).Where(t => t.ChatType == ChatType.Group).ToList();
        }

        /// <summary>
        /// Same lookup as FindIDGroup: the first row with this ChatId, or null.
        /// </summary>
        public GroupListDetails GetGroup(int id)
        {
            return sqlconnection.Table<GroupListDetails>().FirstOrDefault(t => t.ChatId == id);
        }

        /// <summary>
        /// Highest ChatId that is not -1; with no such row, Max throws and the catch returns 0.
        /// </summary>
        public int GetLastGroupsId()
        {
            try
            {
                return sqlconnection.Table<GroupListDetails>().Where(t => t.ChatId != -1).Max(x => x.ChatId);
            }
            catch (Exception)
            {

                return 0;
            }
        }
        public GroupListDetails FindIDGroup(int id)
        {
            return sqlconnection.Table<GroupListDetails>().FirstOrDefault(t => t.ChatId == id);
        }

        public void UpdateGroups(GroupListDetails groupListDetails)
        {
            sqlconnection.Update(groupListDetails);

        }
        public bool EmptyGroups()
        {

            return sqlconnection.Table<GroupListDetails>().Count() == 0;
        }
        public void DeleteGroup(GroupListDetails obj)
        {
            sqlconnection.Delete(obj);
        }
        #endregion Groups




        #region GroupMembers
        public void AddGroupMember(UserContactGroup groupmember)
        {
            sqlconnection.Insert(groupmember);
        }


        /// <summary>
        /// Members of one group as a list, possibly empty, never null.
        /// </summary>
        public IEnumerable<UserContactGroup> GetGroupMembers(int id)
        {
            return sqlconnection.Table<UserContactGroup>().Where(t => t.GroupID == id).Select(t => t).ToList();
        }

        /// <summary>
        /// Highest Contact_ID in the group, skipping -1; 0 when the group has none.
        /// </summary>
        public int GetLastGroupMemberId(int id)
        {
            try
            {
                return sqlconnection.Table<UserContactGroup>().Where(t => t.Contact_ID != -1 && t.GroupID == id).Max(x => x.Contact_ID);
            }
            catch (Exception)
            {

                return 0;
            }
        }

        /// <summary>
        /// A member is identified by the pair of Contact_ID and GroupID, so one contact can appear
        /// once per group.
        /// </summary>
        public UserContactGroup FindIDGroupMember(int id, int gID)
        {
            return sqlconnection.Table<UserContactGroup>().FirstOrDefault(t => t.Contact_ID == id && t.GroupID == gID);
        }

        public void UpdateGroupMembers(UserContactGroup contact)
        {
            sqlconnection.Update(contact);

        }
        public bool EmptyGroupMembers()
        {

            return sqlconnection.Table<UserContactGroup>().Count() == 0;
        }
        public void DeleteGroupMember(UserContactGroup obj)
        {
            sqlconnection.Delete(obj);
        }
        #endregion GroupMembers


        #region Messages

        /// <summary>
        /// Matches on ChatMsgId within the message's own chat (ChatId). The call throws if no row
        /// matches.
        /// </summary>
        public void UpdateChat(MessageDetials chat)
        {
            // Only MSGState, Message, Seen and SeenColor are copied onto the stored row; every
            // other column keeps its stored value.
            var msg = sqlconnection.Table<MessageDetials>().
        FirstOrDefault(t => t.ChatMsgId == chat.ChatMsgId && t.ChatId == chat.ChatId);
            msg.MSGState = chat.MSGState;
            msg.Message = chat.Message;
            msg.Seen = chat.Seen;
            msg.SeenColor = chat.SeenColor;
            sqlconnection.Update(msg);
            GetPRIVMessages(chat.ChatTo, Utilities.SQlLiteMobileUser.Accid);
        }
        /// <summary>
        /// Inserts the message as given; sqlite-net writes every mapped property of the object.
        /// </summary>
        public void AddMessage(MessageDetials msg)
        {
            msg.Seen = msg.Seen;
            msg.SeenColor = msg.SeenColor;
            sqlconnection.Insert(msg);
        }

        /// <summary>
        /// Every message in the chat chatId is deleted.
        /// </summary>
        public void DeleteChat(int chatId)
        {
            var cc = sqlconnection.Table<MessageDetials>().Count();
            sqlconnection.Table<MessageDetials>().Delete(t => t.ChatId == chatId);
            var d = sqlconnection.Table<MessageDetials>().Count();
        }

        #endregion Messages
        #region Api-Contacts

        /// <summary>
        /// Inserts one contact; the list read right after it is not returned.
        /// </summary>
        public void AddAPiContacts(UserContact contact)
        {

            sqlconnection.Insert(contact);
            List<UserContact> contact1 = sqlconnection.Query<UserContact>("select * from UserContact").ToList();


        }

        /// <summary>
        /// Returns every contact as a list; the list that is returned comes from the plain select *
        /// query, which has no ORDER BY.
        /// </summary>
        public List<UserContact> GetContacts()
        {
            var listT = sqlconnection.Table<UserContact>().OrderBy(x => x.IsPin).Select(t => t).ToList();
            List<UserContact> contact = sqlconnection.Query<UserContact>("select * from UserContact").ToList();
            var listTT = sqlconnection.Table<UserContact>().OrderBy(x => x.IsPin).Select(t => t).ToList();
            return contact;
        }

        /// <summary>
        /// Highest Contact_ID other than -1, or 0 when there is none, because Max on an empty set
        /// throws and is caught.
        /// </summary>
        public int GetLastContactId()
        {
            try
            {
                return sqlconnection.Table<UserContact>().Where(t => t.Contact_ID != -1).Max(x => x.Contact_ID);
            }
            catch (Exception)
            {

                return 0;
            }
        }

        public UserContact FindIDContact(int id)
        {
            return sqlconnection.Table<UserContact>().FirstOrDefault(t => t.Contact_ID == id);
        }

        public void UpdateAPiContacts(UserContact contact)
        {
            sqlconnection.Update(contact);

        }
        /// <summary>
        /// True when the UserContact table has no rows; GetMaxContactsID uses it as its guard.
        /// </summary>
        public bool EmptyContacts()
        {
            var c = sqlconnection.Table<UserContact>();
            return sqlconnection.Table<UserContact>().Count() == 0;
        }
        #endregion Api-Contacts
        #region Request details
        public UnApprovedTasks FindIDRequest(int id)
        {
            return sqlconnection.Table<UnApprovedTasks>().FirstOrDefault(t => t.Id == id);
        }
        /// <summary>
        /// Unlike most getters here, it never returns null: no match gives an empty list.
        /// </summary>
        public List<UnApprovedTasks> GetRequestTaskDetails(int id, int uid)
        {

            return sqlconnection.Table<UnApprovedTasks>().Where(t => t.TaskId == id && t.UserId == uid).ToList();
        }
        #endregion Request details
        #region Un Approved Task
        public void AddUnApprovedTasks(UnApprovedTasks unApprovedTasks)
        {
            sqlconnection.Insert(unApprovedTasks);

        }
        public void UpdateUnApprovedTasks(UnApprovedTasks unApprovedTasks)
        {
            sqlconnection.Update(unApprovedTasks);

        }
        /// <summary>
        /// Returns the row count of UnApprovedTasks; an empty table gives 0 through the first
        /// branch.
        /// </summary>
        public int GetUnApprovedTasksCount()
        {
            if (sqlconnection.Table<UnApprovedTasks>().Count() == 0)
            {
                return 0;
            }
            return sqlconnection.Table<UnApprovedTasks>().Count();
        }
        /// <summary>
        /// Reads the whole table with raw SQL into a list, or returns null when it is empty.
        /// </summary>
        public IEnumerable<UnApprovedTasks> GetUnApprovedTasks()
        {
            if (EmptyUnApprovedTasks())
            {
                return null;
            }
            return sqlconnection.Query<UnApprovedTasks>("select * from UnApprovedTasks").ToList();


        }
        public bool EmptyUnApprovedTasks()
        {
            return sqlconnection.Table<UnApprovedTasks>().Count() == 0;
        }


        public void ClearUnApprovedTasks(UnApprovedTasks unApprovedTasks)
        {
            sqlconnection.Delete(unApprovedTasks);
            var d = sqlconnection.Table<UnApprovedTasks>().Count();
        }

        /// <summary>
        /// Finds the request by Id and stores the approval and offline flags; GetApprovedOffline
        /// lists the rows where both are true. A missing Id throws.
        /// </summary>
        public void ApprovedTasksOffline(int tid, bool off, bool approved)
        {
            var t = sqlconnection.Table<UnApprovedTasks>().FirstOrDefault(x => x.Id == tid);
            t.ISApproved = approved;
            t.IsOffline = off;
            sqlconnection.Update(t);
        }

        /// <summary>
        /// True when no request is both offline and approved.
        /// </summary>
        public bool CheckApprovedOffline()
        {
            return sqlconnection.Table<UnApprovedTasks>()
                .Where(t => t.IsOffline == true && t.ISApproved == true).Count() == 0;
        }

        public IEnumerable<UnApprovedTasks> GetApprovedOffline()
        {
            if (CheckApprovedOffline())
            {
                return null;
            }
            return sqlconnection.Table<UnApprovedTasks>().Where(t => t.IsOffline == true && t.ISApproved == true);
        }


        #endregion Un Approved Task
        #region Notifications
        public void AddNotifications(Notifications notifications)
        {
            sqlconnection.Insert(notifications);
        }

        /// <summary>
        /// Returns every notification as a list, or null when the table is empty.
        /// </summary>
        public IEnumerable<Notifications> GetNotifications()
        {
            if (EmptyNotifications())
            {
                return null;
            }
            var d = sqlconnection.Table<Notifications>();
            return sqlconnection.Query<Notifications>("select * from Notifications").ToList();
        }

        /// <summary>
        /// Counts TaskOfCurUser rows whose SeenState is AddToListSeenReciver, over all users; an
        /// empty table gives 0.
        /// </summary>
        public int GetNotificationsTaskCount()
        {
            if (sqlconnection.Table<TaskOfCurUser>().Count() == 0)
            {
                return 0;
            }
            return sqlconnection.Table<TaskOfCurUser>().Where(t => t.SeenState == SeenState.AddToListSeenReciver).Count();
        }
        public bool EmptyNotifications()
        {
            return sqlconnection.Table<Notifications>().Count() == 0;
        }



        /// <summary>
        /// Matches the stored row by NotificationPanelID and copies six fields onto it; Color and
        /// any other columns keep their stored values.
        /// </summary>
        public void UpdateNotification(Notifications notifications)
        {
            // With no stored row for this NotificationPanelID, stored is null and the next
            // assignment throws NullReferenceException.
            var stored = sqlconnection.Table<Notifications>().FirstOrDefault(t => t.NotificationPanelID == notifications.NotificationPanelID);

            stored.TaskId = notifications.TaskId;
            stored.ActionType = notifications.ActionType;
            stored.NotificationDate = notifications.NotificationDate;
            stored.NotificationState = notifications.NotificationState;
            stored.Date = notifications.Date;
            stored.TaskType = notifications.TaskType;



            sqlconnection.Update(stored);
        }

        public Notifications FindIDNotifications(int id)
        {
            return sqlconnection.Table<Notifications>().FirstOrDefault(t => t.NotificationPanelID == id);
        }

        /// <summary>
        /// Changes only NotificationState and Color; tid is a NotificationPanelID, not a task id.
        /// </summary>
        public void UpdateNotificationState(int tid, NotificationState seen, string color)
        {
            // A missing notification makes the call a silent no-op instead of an exception, unlike
            // UpdateNotification.
            if (sqlconnection.Table<Notifications>().FirstOrDefault(t => t.NotificationPanelID == tid) == null)
                return;
            var notification = sqlconnection.Table<Notifications>().FirstOrDefault(t => t.NotificationPanelID == tid);
            notification.NotificationState = seen;
            notification.Color = color;
            sqlconnection.Update(notification);
        }

        public void ClearNotifications(Notifications notifications)
        {
            sqlconnection.Delete(notifications);
            var d = sqlconnection.Table<Notifications>().Count();
        }

        #endregion Notifications

        #region OfflineChat

        /// <summary>
        /// True when no message of this chat type is flagged offline; the guard for GetOfflineChar.
        /// </summary>
        public bool CheckOfflineChar(ChatType chatType)
        {
            return sqlconnection.Table<MessageDetials>()
                .Where(t => t.IsOffline == true && t.ChatType == chatType).Count() == 0;
        }

        public IEnumerable<MessageDetials> GetOfflineChar(ChatType chatType)
        {
            if (CheckOfflineChar(chatType))
            {
                return null;
            }
            return sqlconnection.Table<MessageDetials>().Where(t => t.IsOffline == true && t.ChatType == chatType);
        }

        /// <summary>
        /// Saves the whole message object by primary key; the caller sets IsOffline and any other
        /// fields beforehand.
        /// </summary>
        public void EditOfflineChat(MessageDetials msg)
        {

            sqlconnection.Update(msg);

        }


        /// <summary>
        /// Counts messages sent by uto to the Accid of Utilities.SQlLiteMobileUser whose MSGState
        /// is not Seen; an empty message table gives 0 at once.
        /// </summary>
        public int GetChatCount(int uto)
        {

            if (sqlconnection.Table<MessageDetials>().Count() == 0)
            {
                return 0;
            }
            // For example, with Accid 5 and uto 8, only rows from 8 to 5 count; messages from 5 to
            // 8 never add to the total.
            return sqlconnection.Table<MessageDetials>().Where(t => t.ChatFrom == uto
            && t.ChatTo == Utilities.SQlLiteMobileUser.Accid
            && t.MSGState != MSGState.Seen).Count();
        }

        #endregion OfflineChat
    }
}
