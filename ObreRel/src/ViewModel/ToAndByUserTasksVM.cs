/*
 * Loads, filters, sorts and edits tasks for several roles: tasks the user sent, tasks sent to the
 * user, one team member's tasks, the team's tasks, approval requests, notifications, to-dos,
 * comments and attachments. Most loads follow one path: check connectivity, ask TeamMemberDS for
 * server data when online, then read the SQLite cache held in the shared `sql` singleton and copy
 * the rows into bound collections or properties. A row tap or icon command stores identifiers in
 * static fields such as tid and uid and then pushes a page; that page's own instance reads those
 * statics in its Load methods. The `screen` field, set by the detail and to-do loads, decides
 * which branch a later to-do add takes. Most failures are swallowed by empty catch blocks, so a
 * failed load leaves lists empty or unchanged.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using ObreRel.DataSource;
using System.ComponentModel;
using ObreRel.Model;
using Plugin.Connectivity;
using ObreRel.SQLite;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using ObreRel.Helper;
using ObreRel.Services;
using ObreRel.View;
using ObreRel.View.ContactsPages;
using ObreRel.View.NewTask;
using ObreRel.View.OwnerTaskDetails;
using ObreRel.View.SideMenu.MyTeamMembersTrace;
using ObreRel.View.ToUserTaskDetails;
using Xamarin.Forms;

namespace ObreRel.ViewModel
{
    public partial class ToAndByUserTasksVM : INotifyPropertyChanged
    {
        #region Methods

        /// <summary>
        /// Shows the owner's cached copy of sent task tid. The first cached record is copied into
        /// the bound properties, and a server refresh of the same task is then started in the
        /// background. If the cache returns an empty list, data[0] throws; the empty catch swallows
        /// it and the properties keep their previous values.
        /// </summary>
        public async Task GetOneTask()
        {
            try
            {
                // Created before the cache read because it is only needed for the background
                // refresh at the end.
                TeamMemberDS teamMemberDS = new TeamMemberDS();

                    List<TasksOfCurOwner> data = null;
                    // EmptySentTaskDetails(tid) returning true means nothing is cached for tid, so
                    // data stays null and the alert below is shown.
                    if (!sql.EmptySentTaskDetails(tid))
                    {
                        data = sql.GetSentTaskDetails(tid);
                    }
                    // If the cache holds no details for tid, the user is told so and every
                    // property stays unchanged.
                    if (data == null)
                    {
                        await Root.Detail.DisplayAlert("Task Manager", AppResources.NoData, "OK");
                        return;
                    }
                    var elements = data[0];
                    // The property setters raise PropertyChanged, so the copy runs on the main
                    // thread, where bindings update the page.
                    await Device.InvokeOnMainThreadAsync(() =>
                    {
                        Id = elements.Id;
                        TaskTitle = elements.Title;
                        TaskDesciption = elements.Decription;
                        OwnerId = elements.Owner;
                        UserId = elements.UserId;
                        TaskId = elements.TaskId;
                        // taskType is static, so this value is also what every other instance
                        // sees; a null group type becomes the enum's zero value.
                        taskType = elements.GroupTaskType ?? 0;
                        DateFinished = elements.Finishdate;
                        Ameter = elements.Ameter;
                        // Casting only when a value is present keeps the property null for a
                        // missing state, instead of turning it into the enum's zero member;
                        // Priority and TaskRepeatedPeriod below follow the same rule.
                        State = elements.State == null ? default(State?) : (State)elements.State;
                        TaskRepeatedPeriod = elements.TaskRepeatedPeriod == null ? default(TaskRepeatedPeriod?) : (TaskRepeatedPeriod)elements.TaskRepeatedPeriod;
                        Priority = elements.Priority == null ? default(Priority?) : (Priority)elements.Priority;
                        // A null Repeated is treated as false, and the setter also writes "Not
                        // Repeated" into the static isrepeted.
                        Repeated = elements.Repeated ?? false;
                        // From and To are assumed non-null; a null value throws here and abandons
                        // the assignments that follow.
                        From = elements.From.Value.ToLocalTime();
                        To = elements.To.Value.ToLocalTime();
                        // The time pickers only need the time of day, so a start of 14:30 local
                        // time gives FromTime 14:30:00 while From keeps the full date.
                        FromTime = elements.From.Value.ToLocalTime().TimeOfDay;
                        ToTime = elements.To.Value.ToLocalTime().TimeOfDay;
                        // With no end of repetition stored, the current moment is shown as the end
                        // date.
                        if (elements.EndTimeForRepeat != null)
                        {
                            EndRepeat = elements.EndTimeForRepeat;
                        }
                        else { EndRepeat = DateTime.Now; }

                        SoundDescriptions = elements.SoundDescriptionsbytes;

                    });

                    // The server call's result is not awaited or read, so it cannot change the
                    // values shown from the cache.
                    await Task.Run(() =>
                    {
                        if (CrossConnectivity.Current.IsConnected)
                        {
                            teamMemberDS.GetUserOwnerTaskDetail(tid);
                        }
                    });

            }

            catch (Exception)
            {
            }
        }



        /// <summary>
        /// Fills TasksListOwner with the tasks the user sent, keeping only titles that contain the
        /// filter text, ignoring case. The filter is kept in Filter so the search box shows it.
        /// Once the list is filled, a statistics refresh is started in the background.
        /// </summary>
        async Task GetOwnerTasks(string folter)
        {
            try
            {
                TeamMemberDS teamMemberDS = new TeamMemberDS();
                Filter = folter;
                List<TasksOfCurOwner> data = null;
                // Clearing before the load means any exception, or a load with no data, leaves the
                // page with an empty list rather than stale rows.
                TasksListOwner.Clear();


                // The server is only consulted when the cache is empty; a filled cache is always
                // used, even when online.
                if (sql.EmptyTasksSentByUser())
                {
                    if (CrossConnectivity.Current.IsConnected)
                    {
                        // Offline with an empty cache, data stays null and the list is left
                        // cleared.
                        data = await teamMemberDS.GetsentTask();
                    }

                }
                else
                {
                    // The cached rows are used as they are, so a filled but out-of-date cache is
                    // what the user sees.
                    data = sql.GetSentTask().ToList();
                }


                // The list was cleared just above, so the count check only guards against items
                // added while the server call was awaited.
                if (TasksListOwner.Count == 0 && data != null)
                {
                    foreach (var t in data)
                    {

                        // Assigneddate must be set for every task; one null aborts the loop,
                        // leaving only the tasks added before it.
                        t.AssigneddateString = t.Assigneddate.Value.ToString("dddd, dd MMMM yyyy");
                        // A null or empty filter keeps every task.
                        if (string.IsNullOrEmpty(Filter))
                        {
                            TasksListOwner.Add(t);
                        }
                        else if (t.Title.ToLower().Contains(Filter.ToLower()))
                        {
                            TasksListOwner.Add(t);
                        }
                    }

                }
                // The statistics call runs on a worker thread and its result is not read here, so
                // this method does not wait for the server.
                await Task.Run(() =>
                {
                    if (CrossConnectivity.Current.IsConnected)
                    {
                        teamMemberDS.GetCreatedandToStatistic();
                    }
                });
            }
            catch (Exception)
            {
            }
        }



        /// <summary>
        /// Rebuilds Notifi and replaces each notification's Date text with a relative age such as
        /// "5 minutes ago". The notifications come from the cache, or from the server when the
        /// cache is empty and the device is online.
        /// </summary>
        async Task LoadNotifications()
        {
            try
            {
                TeamMemberDS teamMemberDS = new TeamMemberDS();
                // Re-reads the singleton into the static field before using it.
                sql = SQlLiteDataSource.SQlLiteDataSourceTon;
                Notifi.Clear();

                List<Notifications> data = null;
                if (sql.EmptyNotifications())
                {
                    if (CrossConnectivity.Current.IsConnected)
                    {
                        data = await teamMemberDS.GetNotificationPanel();
                    }
                }
                else
                {

                    data = sql.GetNotifications().ToList();
                }


                if (data != null)
                {
                    // ToList makes a new list holding the same notification objects, so the Date
                    // labels written below are also carried by the replacement collection.
                    data = data.ToList();
                    foreach (var g in data)
                    {
                        // The current time is taken again for every item, so each age is measured
                        // from the moment that item is processed.
                        DateTime TimeNow = DateTime.Now;
                        // Notification dates are converted to local time so the difference with
                        // DateTime.Now is between two local times.
                        TimeSpan result = TimeNow - g.NotificationDate.ToLocalTime();
                        // Anything under a minute, including dates slightly in the future, reads
                        // "now".
                        if (result.TotalMinutes < 1)
                        {
                            g.Date = @"now";
                        }
                        else if (result.TotalMinutes > 0 && result.TotalMinutes < 60)
                        {
                            // 59.6 minutes rounds to "60 minutes ago" because the hour bucket
                            // starts only at 60. Only a value rounding to 1 takes the singular
                            // wording.
                            g.Date = Math.Round(result.TotalMinutes) != 1 ? Math.Round(result.TotalMinutes) + " minutes ago" : "1 minute";
                        }
                        else if (result.TotalMinutes >= 60 && result.TotalHours < 24)
                        {
                            g.Date = Math.Round(result.TotalHours) != 1 ? Math.Round(result.TotalHours) + " hrs ago" : "1 hour";

                        }
                        else if (result.TotalHours >= 24)
                        {
                            // Days are rounded, so 36 hours reads "2 Days".
                            g.Date = Math.Round(result.TotalDays) != 1 ? Math.Round(result.TotalDays) + " Days" : "1 Day";
                        }

                        // Items are added to the collection that was cleared above, before the
                        // whole collection is replaced.
                        Notifi.Add(g);


                    }

                    // The collection filled above is replaced with a new one built from the same
                    // items.
                    Notifi = new ObservableCollection<Notifications>(data);

                }
                await Task.Run(() =>
                {
                    if (CrossConnectivity.Current.IsConnected)
                    {
                        // This refresh is neither awaited nor read, so any new notifications
                        // appear only on a later load.
                        teamMemberDS.GetNotificationPanel();
                    }
                });
            }
            catch (Exception)
            {

            }
        }
        #endregion


        /// <summary>
        /// Reorders the collection shown on the sent-tasks page according to the static Sort text
        /// and keeps a plain-list copy in newListOwner. The keys here are fixed English words,
        /// unlike LoadTeamMemberTasksTraceSorting, which compares against AppResources texts. Any
        /// other Sort value, including the initial empty string, leaves both the list and
        /// newListOwner unchanged.
        /// </summary>
        public async Task GetSortedListOwner()
        {

            try
            {
                if (Sort.Equals("Priority"))
                {



                    // Ordering is descending, so the highest enum value of Priority comes first;
                    // null priorities sort last.
                    TasksListOwner = new ObservableCollection<TasksOfCurOwner>(TasksListOwner.OrderByDescending(t => t.Priority).ToList());
                    // newListOwner keeps a plain list copy in the same order as the collection now
                    // shown.
                    newListOwner = TasksListOwner.OrderByDescending(t => t.Priority).ToList();



                }

                else if (Sort.Equals("Date"))
                {


                    // Latest start first; a task without From sorts after all dated ones, because
                    // null compares lower than any value.
                    TasksListOwner = new ObservableCollection<TasksOfCurOwner>(TasksListOwner.OrderByDescending(t => t.From).ToList());
                    newListOwner = TasksListOwner.OrderByDescending(t => t.From).ToList();
                }
                else if (Sort.Equals("Progress"))
                {

                    // Progress is taken from Ameter, largest first.
                    TasksListOwner = new ObservableCollection<TasksOfCurOwner>(TasksListOwner.OrderByDescending(t => t.Ameter).ToList());
                    // A task with no Ameter value sorts after every task that has one.
                    newListOwner = TasksListOwner.OrderByDescending(t => t.Ameter).ToList();
                }
            }
            catch (Exception)
            {

            }
        }
            #region State
        /// <summary>
        /// Every page declares its own instance of this view model as a XAML resource, so what one
        /// page sets before opening the next travels through these statics.
        /// </summary>
        public static int tid;
        /// <summary>
        /// Account paired with tid to pick one assignee's copy of a task: the current user's own
        /// account for inbox and sent rows, or the row's UserId for team rows and requests.
        /// </summary>
        public static int uid;
        public static int UserID;
        /// <summary>
        /// Owner of the inbox task last opened, taken from the row's Owner; 0 when that is null.
        /// </summary>
        public static int TaskOwnerID;
        public static int MemberID;
        public static bool ChatTask;
        /// <summary>
        /// IsCopy, IsRepeated, titles and PRIORITY are set by ApplyCopyTask just before the
        /// new-task page opens.
        /// </summary>
        public static bool IsCopy;
        public static bool IsRepeated;
        /// <summary>
        /// True when the details page was opened from an approval request, false when it was opened
        /// from the inbox.
        /// </summary>
        public static bool RequestDetails;
        public static bool update;
        /// <summary>
        /// True when a task is opened from the sent list, false when it is opened from the inbox or
        /// the team lists.
        /// </summary>
        public static bool IsDelete;
        // Backing fields of IsEnabled and IsEnabledTM; static so the page that opens a task can
        // lock or unlock the detail pages it pushes.
        public static bool isEnabled = true;
        public static bool isEnabledTM = true;
        public static string titles;
        public static object PRIORITY;
        /// <summary>
        /// Written only by the Repeated setter: "Repeated" when Repeated is true, otherwise "Not
        /// Repeated".
        /// </summary>
        public static string isrepeted;
        /// <summary>
        /// Static and shared by every page, so a sort chosen on one list also applies to the next
        /// sort call on another.
        /// </summary>
        public static string Sort = "";
        public static List<TaskOfCurUser> newList;
        public static List<TasksOfCurOwner> newListOwner;
        /// <summary>
        /// Written by LoadTeamMemberTasksTraceSorting; the shown trace collection itself is not
        /// reordered.
        /// </summary>
        public static List<TaskOfMyTeam> newListTrace;
        /// <summary>
        /// Group type of the task last loaded; written by GetOneTask, FillDetails and
        /// LoadTaskDetailsTeamMember.
        /// </summary>
        public static GroupTaskType taskType;
        /// <summary>
        /// Static, so the attachments loaded by any instance are the ones every page bound to this
        /// collection shows; LoadAttachments clears it and refills it.
        /// </summary>
        public static ObservableCollection<AttatchTask> LoadTaskAttachment = new ObservableCollection<AttatchTask>();
        public static MRestService WScaller = new MRestService();
        /// <summary>
        /// The same cache object the rest of the app receives through SQlLiteDataSourceTon;
        /// LoadNotifications assigns it again.
        /// </summary>
        static SQlLiteDataSource sql = SQlLiteDataSource.SQlLiteDataSourceTon;

        // 1 = a team member's task (owner side), 2 = a task I sent, 3 = a task sent to me.
        int screen;
        int refid;
        public int UID;
        /// <summary>
        /// ForWordID and TaskID are set by OpenForward on the forward page's own instance rather
        /// than through statics.
        /// </summary>
        public int ForWordID;
        public int TaskID;
        /// <summary>
        /// Cached row of the member's task, kept as the offline fallback for
        /// LoadTaskDetailsTeamMember.
        /// </summary>
        public TaskOfTeamMember teamMember;
        public TaskOfCurUser taskOfCurUser;
        /// <summary>
        /// Members ticked on the forward page, matched by AccId; ApplyCheckedMemeber toggles
        /// entries and LoadDataTeamMemebreAsync restores the ticks from it.
        /// </summary>
        public ObservableCollection<TeamMember> teamMemebrsOfTask = new ObservableCollection<TeamMember>();
        public ContactsTasks contactsTasks;
        public Stream streamToReadFrom;
        /// <summary>
        /// The request whose reject overlay is open; it is held between ApplyUnApprovedMsg and the
        /// OK or cancel command of the overlay.
        /// </summary>
        UnApprovedTasks rejectedRequest;
        /// <summary>
        /// Unfiltered source of the member's task list; FilterTM rebuilds the visible list from it
        /// on every change, and allTeamMemberTrace plays the same part for FilterTrace.
        /// </summary>
        List<TaskOfTeamMember> allTeamMemberTasks = new List<TaskOfTeamMember>();
        List<TaskOfMyTeam> allTeamMemberTrace = new List<TaskOfMyTeam>();

        private int? id;
        private int? ownerId;
        private int? userId;
        private int? taskId;
        private string taskTitle;
        private string taskDesciption;
        private DateTime? from;
        private DateTime? to;
        private TimeSpan? fromTime;
        private TimeSpan? toTime;
        private DateTime? endRepeat;
        private DateTime? dateFinished;
        private float? ameter;
        private float? rate;
        private bool? repeated;
        private State? state;
        private TaskRepeatedPeriod? taskRepeatedPeriod;
        private Priority? priority;
        private byte[] soundDescriptions;
        /// <summary>
        /// The voice-note button starts with the play icon.
        /// </summary>
        private string recordIcon = "play.png";
        private string playLable;
        private bool rateView;
        private string reason;
        private bool isLoadingMain;
        private bool isLoadingTodo;
        private bool isEmpty;
        private bool isFull;
        private bool refreshingMyReq;
        private bool isVisibleR;
        private string filter;
        private string filterFor;
        private string filterTM;
        private string filterTrace;
        private string filterRequest;
        private float commentRate;
        private string newCommentText;
        private string newTodoText;
        private object objItemSelected;
        private object sentItemSelected;
        private object itemSelected;
        private object memberTasksSelected;
        private object attachSelected;
        private object rquestItemSelected;
        private ObservableCollection<TaskOfCurUser> tasksList = new ObservableCollection<TaskOfCurUser>();
        private ObservableCollection<TasksOfCurOwner> tasksListOwner = new ObservableCollection<TasksOfCurOwner>();
        private ObservableCollection<GroupingTasks> groupInbox = new ObservableCollection<GroupingTasks>();
        private ObservableCollection<GroupingTasks> inboxTaskList = new ObservableCollection<GroupingTasks>();
        private ObservableCollection<UnApprovedTasks> unApprovedTasksList = new ObservableCollection<UnApprovedTasks>();
        private ObservableCollection<Notifications> notifi = new ObservableCollection<Notifications>();
        private ObservableCollection<CommentsTaskDetails> comments = new ObservableCollection<CommentsTaskDetails>();
        private ObservableCollection<ToDoSent> toDoItemsSent = new ObservableCollection<ToDoSent>();
        private ObservableCollection<ToDoTeamMembers> toDoItemsTeamMember = new ObservableCollection<ToDoTeamMembers>();
        private ObservableCollection<ToDoInbox> toDoItemsToUser = new ObservableCollection<ToDoInbox>();
        private ObservableCollection<TaskOfTeamMember> teamMemberTaskList = new ObservableCollection<TaskOfTeamMember>();
        private ObservableCollection<TaskOfMyTeam> teamMemberTaskTrace = new ObservableCollection<TaskOfMyTeam>();
        private ObservableCollection<TeamMember> teamMemebrs = new ObservableCollection<TeamMember>();

        public List<TaskOfCurUser> newTasks = new List<TaskOfCurUser>();
        public List<TaskOfCurUser> isRatedTasks = new List<TaskOfCurUser>();
        public List<TaskOfCurUser> finishedTasks = new List<TaskOfCurUser>();
        public List<TaskOfCurUser> endedTasks = new List<TaskOfCurUser>();
        public List<TaskOfCurUser> restTasks = new List<TaskOfCurUser>();
        #endregion

        /// <summary>
        /// Wires each bound command to its handler; the commands have private setters and are
        /// assigned only here.
        /// </summary>
        public ToAndByUserTasksVM()
        {
            AddNewComment = new Command(ApplyAddNewComment);
            RemoveComment = new Command(ApplyRemoveComment);
            AddNewTodo = new Command(ApplyAddNewTodo);
            RemoveTodo = new Command(ApplyRemoveTodo);
            EditTodo = new Command(ApplyEditTodo);
            CopyTask = new Command(ApplyCopyTask);
            DeleteTask = new Command(ApplyDeleteTask);
            SHowDetails = new Command(ApplySHowDetails);
            ShowTaskMembersDetails = new Command(ApplyShowTaskMembersDetails);
            ShowMemeberList = new Command(ApplyShowMemeberList);
            ShowMemeberListApprove = new Command(ApplyShowMemeberListApprove);
            CheckedMemeber = new Command(ApplyCheckedMemeber);
            ForwardTask = new Command(ApproveOfTesksNow);
            SaveTMDetails = new Command(MakeMyTaskDone);
            // The play button reuses the playback-ended handler, passing the command parameter as
            // the sender and EventArgs.Empty as the arguments.
            Play = new Command(obj => Player_PlaybackEnded(obj, EventArgs.Empty));
            PlaySound = new Command(DowloadFile);
            RemoveAttach = new Command(DeletedFile);
            Approved = new Command(ApprovedCommand);
            UnApprovedMsg = new Command(ApplyUnApprovedMsg);
            UnApproved = new Command(ApplyUnApproved);
            NOUnApprovedMsg = new Command(ApplyNOUnApprovedMsg);
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The handler is copied to a local first, so a subscriber removed between the null test
        /// and the call cannot leave a null delegate to invoke. The setters in this class pass
        /// their names explicitly instead of relying on CallerMemberName.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Prefers App.CustomePage over the main page; the cast throws if the page found is not a
        /// RootPage. Every alert and navigation in this class goes through Root.Detail.
        /// </summary>
        static RootPage Root
        {
            get { return (RootPage)(App.CustomePage ?? Application.Current.MainPage); }
        }

        #region Properties
        public int? Id { get { return id; } set { id = value; OnPropertyChanged("Id"); } }
        public int? OwnerId { get { return ownerId; } set { ownerId = value; OnPropertyChanged("OwnerId"); } }
        public int? UserId { get { return userId; } set { userId = value; OnPropertyChanged("UserId"); } }
        public int? TaskId { get { return taskId; } set { taskId = value; OnPropertyChanged("TaskId"); } }
        public string TaskTitle { get { return taskTitle; } set { taskTitle = value; OnPropertyChanged("TaskTitle"); } }
        public string TaskDesciption { get { return taskDesciption; } set { taskDesciption = value; OnPropertyChanged("TaskDesciption"); } }
        public DateTime? From { get { return from; } set { from = value; OnPropertyChanged("From"); } }
        public DateTime? To { get { return to; } set { to = value; OnPropertyChanged("To"); } }
        public TimeSpan? FromTime { get { return fromTime; } set { fromTime = value; OnPropertyChanged("FromTime"); } }
        public TimeSpan? ToTime { get { return toTime; } set { toTime = value; OnPropertyChanged("ToTime"); } }
        public DateTime? EndRepeat { get { return endRepeat; } set { endRepeat = value; OnPropertyChanged("EndRepeat"); } }
        public DateTime? DateFinished { get { return dateFinished; } set { dateFinished = value; OnPropertyChanged("DateFinished"); } }
        public float? Ameter { get { return ameter; } set { ameter = value; OnPropertyChanged("Ameter"); } }
        public float? Rate { get { return rate; } set { rate = value; OnPropertyChanged("Rate"); } }
        /// <summary>
        /// Besides storing the value, the setter keeps the static isrepeted label in step and
        /// raises a change notification for both names.
        /// </summary>
        public bool? Repeated
        {
            get { return repeated; }
            set
            {
                repeated = value;
                isrepeted = repeated == true ? "Repeated" : "Not Repeated";
                OnPropertyChanged("Repeated");
                OnPropertyChanged("isrepeted");
            }
        }
        public State? State { get { return state; } set { state = value; OnPropertyChanged("State"); } }
        public TaskRepeatedPeriod? TaskRepeatedPeriod { get { return taskRepeatedPeriod; } set { taskRepeatedPeriod = value; OnPropertyChanged("TaskRepeatedPeriod"); } }
        public Priority? Priority { get { return priority; } set { priority = value; OnPropertyChanged("Priority"); } }
        public byte[] SoundDescriptions { get { return soundDescriptions; } set { soundDescriptions = value; OnPropertyChanged("SoundDescriptions"); } }
        public string RecordIcon { get { return recordIcon; } set { recordIcon = value; OnPropertyChanged("RecordIcon"); } }
        public string PlayLable { get { return playLable; } set { playLable = value; OnPropertyChanged("PlayLable"); } }
        /// <summary>
        /// The stars are shown once the member reports the task done, so the owner rates finished
        /// work.
        /// </summary>
        public bool RateView { get { return rateView; } set { rateView = value; OnPropertyChanged("RateView"); } }
        public string Reason { get { return reason; } set { reason = value; OnPropertyChanged("Reason"); } }

        /// <summary>
        /// Set by the list loads while they run; the Load wrappers set it back to false when their
        /// load finishes.
        /// </summary>
        public bool IsLoading { get { return isLoadingMain; } set { isLoadingMain = value; OnPropertyChanged("IsLoading"); } }
        /// <summary>
        /// Busy flag of the save, delete and to-do actions; separate from IsLoading, which the
        /// list loads drive.
        /// </summary>
        public bool isLoading { get { return isLoadingTodo; } set { isLoadingTodo = value; OnPropertyChanged("isLoading"); } }
        public bool IsEmpty { get { return isEmpty; } set { isEmpty = value; OnPropertyChanged("IsEmpty"); } }
        public bool IsFull { get { return isFull; } set { isFull = value; OnPropertyChanged("IsFull"); } }
        /// <summary>
        /// Backed by the static isEnabled, so a value set before a page opens is the one that page
        /// starts with; for example, an inbox task whose RDays is "Ended" opens with editing
        /// disabled.
        /// </summary>
        public bool IsEnabled { get { return isEnabled; } set { isEnabled = value; OnPropertyChanged("IsEnabled"); } }
        public bool IsEnabledTM { get { return isEnabledTM; } set { isEnabledTM = value; OnPropertyChanged("IsEnabledTM"); } }
        public bool RefreshingMyReq { get { return refreshingMyReq; } set { refreshingMyReq = value; OnPropertyChanged("RefreshingMyReq"); } }
        /// <summary>
        /// Shows the reject-reason overlay of the requests page.
        /// </summary>
        public bool IsVisibleR { get { return isVisibleR; } set { isVisibleR = value; OnPropertyChanged("IsVisibleR"); } }

        public string Filter { get { return filter; } set { filter = value; OnPropertyChanged("Filter"); } }
        public string FilterFor { get { return filterFor; } set { filterFor = value; OnPropertyChanged("FilterFor"); } }
        public string FilterRequest { get { return filterRequest; } set { filterRequest = value; OnPropertyChanged("FilterRequest"); } }
        /// <summary>
        /// The member's task list has no search handler of its own, so typing here filters the
        /// loaded tasks by title.
        /// </summary>
        public string FilterTM
        {
            get { return filterTM; }
            set
            {
                filterTM = value;
                OnPropertyChanged("FilterTM");
                // Clearing and re-adding from the unfiltered list means that setting FilterTM to
                // its current value refreshes the list, which LoadTeamMemberTasks relies on. A
                // task with a null title matches only an empty filter.
                TeamMemberTaskList.Clear();
                foreach (var t in allTeamMemberTasks.Where(t => string.IsNullOrEmpty(filterTM) || (t.Title ?? "").ToLower().Contains(filterTM.ToLower())))
                    TeamMemberTaskList.Add(t);
            }
        }
        /// <summary>
        /// Same as FilterTM for the list of my team's tasks.
        /// </summary>
        public string FilterTrace
        {
            get { return filterTrace; }
            set
            {
                filterTrace = value;
                OnPropertyChanged("FilterTrace");
                // Rebuilt from allTeamMemberTrace in the same way, so assigning the current value
                // re-applies the filter after a reload.
                TeamMemberTaskTrace.Clear();
                foreach (var t in allTeamMemberTrace.Where(t => string.IsNullOrEmpty(filterTrace) || (t.Title ?? "").ToLower().Contains(filterTrace.ToLower())))
                    TeamMemberTaskTrace.Add(t);
            }
        }

        public float CommentRate { get { return commentRate; } set { commentRate = value; OnPropertyChanged("CommentRate"); } }
        public string NewCommentText { get { return newCommentText; } set { newCommentText = value; OnPropertyChanged("NewCommentText"); } }
        public string NewTodoText { get { return newTodoText; } set { newTodoText = value; OnPropertyChanged("NewTodoText"); } }
        public ObservableCollection<ToDoSent> toDoItems { get { return toDoItemsSent; } }

        public ObservableCollection<TaskOfCurUser> TasksList { get { return tasksList; } set { tasksList = value; OnPropertyChanged("TasksList"); } }
        public ObservableCollection<TasksOfCurOwner> TasksListOwner { get { return tasksListOwner; } set { tasksListOwner = value; OnPropertyChanged("TasksListOwner"); } }
        public ObservableCollection<GroupingTasks> GroupInbox { get { return groupInbox; } set { groupInbox = value; OnPropertyChanged("GroupInbox"); } }
        public ObservableCollection<GroupingTasks> InboxTaskList { get { return inboxTaskList; } set { inboxTaskList = value; OnPropertyChanged("InboxTaskList"); } }
        public ObservableCollection<UnApprovedTasks> UnApprovedTasksList { get { return unApprovedTasksList; } set { unApprovedTasksList = value; OnPropertyChanged("UnApprovedTasksList"); } }
        public ObservableCollection<Notifications> Notifi { get { return notifi; } set { notifi = value; OnPropertyChanged("Notifi"); } }
        public ObservableCollection<CommentsTaskDetails> Comments { get { return comments; } set { comments = value; OnPropertyChanged("Comments"); } }
        public ObservableCollection<ToDoSent> ToDoItems { get { return toDoItemsSent; } set { toDoItemsSent = value; OnPropertyChanged("ToDoItems"); } }
        public ObservableCollection<ToDoTeamMembers> ToDoItemsTeamMember { get { return toDoItemsTeamMember; } set { toDoItemsTeamMember = value; OnPropertyChanged("ToDoItemsTeamMember"); } }
        public ObservableCollection<ToDoInbox> ToDoItemsToUser { get { return toDoItemsToUser; } set { toDoItemsToUser = value; OnPropertyChanged("ToDoItemsToUser"); } }
        public ObservableCollection<TaskOfTeamMember> TeamMemberTaskList { get { return teamMemberTaskList; } set { teamMemberTaskList = value; OnPropertyChanged("TeamMemberTaskList"); } }
        public ObservableCollection<TaskOfMyTeam> TeamMemberTaskTrace { get { return teamMemberTaskTrace; } set { teamMemberTaskTrace = value; OnPropertyChanged("TeamMemberTaskTrace"); } }
        public ObservableCollection<TeamMember> TeamMemebrs { get { return teamMemebrs; } set { teamMemebrs = value; OnPropertyChanged("TeamMemebrs"); } }

        /// <summary>
        /// Inbox row: opens the tabs of a task sent to me.
        /// </summary>
        public object ObjItemSelected
        {
            get { return objItemSelected; }
            set
            {
                objItemSelected = value;
                OnPropertyChanged("ObjItemSelected");
                if (value is TaskOfCurUser task)
                {
                    // The selection is cleared and announced again, so the list drops its
                    // highlight and a tap on the same row fires again. Values of any other type,
                    // including null, are stored and left as they are. The other selection
                    // properties below use the same reset.
                    objItemSelected = null;
                    OnPropertyChanged("ObjItemSelected");
                    OpenInboxTask(task);
                }
            }
        }
        /// <summary>
        /// Sent row: opens the owner's view of the task, like the row's info icon.
        /// </summary>
        public object SentItemSelected
        {
            get { return sentItemSelected; }
            set
            {
                sentItemSelected = value;
                OnPropertyChanged("SentItemSelected");
                if (value is TasksOfCurOwner)
                {
                    sentItemSelected = null;
                    OnPropertyChanged("SentItemSelected");
                    // The selected row is passed on as the command parameter the info icon would
                    // send.
                    ApplySHowDetails(value);
                }
            }
        }
        /// <summary>
        /// Row of a contact's task list: opens the member's task tabs.
        /// </summary>
        public object ItemSelected
        {
            get { return itemSelected; }
            set
            {
                itemSelected = value;
                OnPropertyChanged("ItemSelected");
                if (value is TaskOfTeamMember)
                {
                    itemSelected = null;
                    OnPropertyChanged("ItemSelected");
                    // The row object itself is handed on, typed as object.
                    GoToTMTaskDetails(value);
                }
            }
        }
        /// <summary>
        /// Row of my team's tasks: opens its details, to-dos and attachments.
        /// </summary>
        public object MemberTasksSelected
        {
            get { return memberTasksSelected; }
            set
            {
                memberTasksSelected = value;
                OnPropertyChanged("MemberTasksSelected");
                if (value is TaskOfMyTeam task)
                {
                    memberTasksSelected = null;
                    OnPropertyChanged("MemberTasksSelected");
                    OpenTeamTask(task);
                }
            }
        }
        /// <summary>
        /// Attachment row: a voice note is played, any other file is downloaded to the device.
        /// </summary>
        public object AttachSelected
        {
            get { return attachSelected; }
            set
            {
                attachSelected = value;
                OnPropertyChanged("AttachSelected");
                if (value is AttatchTask att)
                {
                    attachSelected = null;
                    OnPropertyChanged("AttachSelected");
                    OpenAttachment(att);
                }
            }
        }
        /// <summary>
        /// Request row: shows the details of the task waiting for approval.
        /// </summary>
        public object RquestItemSelected
        {
            get { return rquestItemSelected; }
            set
            {
                rquestItemSelected = value;
                OnPropertyChanged("RquestItemSelected");
                if (value is UnApprovedTasks request)
                {
                    rquestItemSelected = null;
                    OnPropertyChanged("RquestItemSelected");
                    OpenRequest(request);
                }
            }
        }

        /// <summary>
        /// Each command gets its handler in the constructor; the private setter keeps pages from
        /// replacing it.
        /// </summary>
        public ICommand AddNewComment { private set; get; }
        public ICommand RemoveComment { private set; get; }
        public ICommand AddNewTodo { private set; get; }
        public ICommand RemoveTodo { private set; get; }
        public ICommand EditTodo { private set; get; }
        public ICommand CopyTask { private set; get; }
        public ICommand DeleteTask { private set; get; }
        public ICommand SHowDetails { private set; get; }
        public ICommand ShowTaskMembersDetails { private set; get; }
        public ICommand ShowMemeberList { private set; get; }
        public ICommand ShowMemeberListApprove { private set; get; }
        public ICommand CheckedMemeber { private set; get; }
        public ICommand ForwardTask { private set; get; }
        public ICommand SaveTMDetails { private set; get; }
        public ICommand Play { private set; get; }
        public ICommand PlaySound { private set; get; }
        public ICommand RemoveAttach { private set; get; }
        public ICommand Approved { private set; get; }
        public ICommand UnApprovedMsg { private set; get; }
        public ICommand UnApproved { private set; get; }
        public ICommand NOUnApprovedMsg { private set; get; }
        #endregion

        #region Loads
        public async Task LoadTasksForCurUser(string filter)
        {
            // IsLoading is cleared only after the load has been awaited.
            await LoadNewResultOfMethodCurUser(filter);
            IsLoading = false;
        }

        public async Task LoadTasksByUser(string filter)
        {
            // Same as above for the tasks the user sent.
            await GetOwnerTasks(filter);
            IsLoading = false;
        }

        public async Task LoadTasksForCurUserBySorting()
        {
            await SortTasksByDrawerCommand();
        }

        public async Task LoadTasksByUserSort()
        {
            await GetSortedListOwner();
        }

        public async Task GetNotifications()
        {
            await LoadNotifications();
        }

        /// <summary>
        /// Owner's view of a sent task. When the cache does not hold the task yet, its details are
        /// fetched first so GetOneTask finds them.
        /// </summary>
        public async Task LoadTaskDetailsByUser()
        {
            // Marks this instance as the sent-task view, which is the branch ApplyAddNewTodo takes
            // for any screen other than 1.
            screen = 2;
            // The server is asked only when nothing is cached and the device is online. A failed
            // call is swallowed so GetOneTask still runs and reports that no data exists.
            if (sql.EmptySentTaskDetails(tid) && CrossConnectivity.Current.IsConnected)
            {
                try
                {
                    await new TeamMemberDS().GetUserOwnerTaskDetail(tid);
                }
                catch (Exception)
                {
                }
            }
            await GetOneTask();
        }

        /// <summary>
        /// A task sent to me: progress and rate are what the save writes (screen 3).
        /// </summary>
        public async Task LoadTaskDetailsToUser()
        {
            screen = 3;
            // Assigning the static's own value through the property raises PropertyChanged, so the
            // page picks up what OpenInboxTask decided before the push.
            IsEnabled = isEnabled;
            // The cached inbox row is loaded before LoadTaskDetails runs.
            taskOfCurUser = sql.GetOneTaskOfInboxCurUser(tid);
            await LoadTaskDetails();
        }

        /// <summary>
        /// A task waiting for my approval: read from the server for the assignee, else from the
        /// stored request.
        /// </summary>
        public async Task LoadTaskDetailsRequest()
        {
            screen = 3;
            // The backing field is static, so this also disables editing for any instance that
            // reads IsEnabled afterwards, until OpenInboxTask sets it again.
            IsEnabled = false;
            var data = await AssigneeTaskDetails();
            if (data != null)
            {
                FillDetails(data);
            }
            else
            {
                // Offline, only the title and the two ids are known from the stored request.
                var request = sql.GetRequestTaskDetails(tid, uid).FirstOrDefault();
                if (request != null)
                {
                    TaskTitle = request.title;
                    TaskId = request.TaskId;
                    UserId = request.UserId;
                }
            }
        }

        /// <summary>
        /// The owner's view of one member's task (screen 1: the save writes progress and rate).
        /// </summary>
        public async Task LoadTaskDetailsTeamMember()
        {
            screen = 1;
            IsEnabledTM = isEnabledTM;
            // Read before the server call so an offline fallback exists if the call returns null.
            teamMember = sql.GetOneTaskOfTeamMember(uid, tid);
            var data = await AssigneeTaskDetails();
            if (data != null)
            {
                FillDetails(data);
            }
            else if (teamMember != null)
            {
                Id = teamMember.Id;
                TaskTitle = teamMember.Title;
                TaskId = teamMember.TaskId;
                UserId = teamMember.UserId;
                Ameter = teamMember.Ameter;
                // A null rate shows as zero stars.
                Rate = teamMember.Rate ?? 0f;
                taskType = teamMember.GroupTaskType ?? 0;
            }
            // Ameter 100 shows the stars, 99.5 does not, and a null Ameter counts as 0, which
            // hides them.
            RateView = (Ameter ?? 0) >= 100;
        }

        /// <summary>
        /// A task of my team, read-only: the server is asked, the trace cache answers offline.
        /// </summary>
        public async Task LoadTaskDetailsMyTeam()
        {
            var data = await AssigneeTaskDetails();
            if (data != null)
            {
                FillDetails(data);
                return;
            }
            // Offline fallback from the trace cache; a null or empty result leaves the properties
            // as they were.
            var cached = sql.GetMyTeamTaskDetails(tid, uid);
            var elements = cached == null ? null : cached.FirstOrDefault();
            if (elements == null)
                return;
            Id = elements.Id;
            TaskTitle = elements.Title;
            TaskId = elements.TaskId;
            UserId = elements.UserId;
        }

        /// <summary>
        /// The whole task as one assignee holds it (tid, uid), from the server; null offline.
        /// </summary>
        async Task<TaskOfCurUser> AssigneeTaskDetails()
        {
            // Offline, null is returned without calling the server, which sends every caller to
            // its cache fallback.
            if (!CrossConnectivity.Current.IsConnected)
                return null;
            try
            {
                var data = await new TeamMemberDS().GetUserTaskDeatail(tid, uid);
                // Only the first record is used; a null or empty answer becomes null.
                return data == null ? null : data.FirstOrDefault();
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Copies one assignee's task into the bound properties. Unlike GetOneTask, a missing From
        /// or To keeps the previous date and time rather than throwing.
        /// </summary>
        void FillDetails(TaskOfCurUser elements)
        {
            Id = elements.Id;
            TaskTitle = elements.Title;
            TaskDesciption = elements.Decription;
            OwnerId = elements.Owner;
            UserId = elements.UserId;
            TaskId = elements.TaskId;
            Ameter = elements.Ameter;
            // A rating counts only when IsRated is true: a Rate of 4 with IsRated false shows 0.
            Rate = elements.IsRated == true ? elements.Rate : 0f;
            Priority = elements.Priority.HasValue ? (Priority)elements.Priority.Value : default(Priority?);
            TaskRepeatedPeriod = elements.TaskRepeatedPeriod;
            taskType = elements.GroupTaskType ?? 0;
            if (elements.From.HasValue)
            {
                From = elements.From.Value.ToLocalTime();
                FromTime = elements.From.Value.ToLocalTime().TimeOfDay;
            }
            if (elements.To.HasValue)
            {
                To = elements.To.Value.ToLocalTime();
                ToTime = elements.To.Value.ToLocalTime().TimeOfDay;
            }
            SoundDescriptions = elements.SoundDescriptionsbytes;
        }

        public async Task LoadToDoTasksToUser()
        {
            await LoadTodoItems();
        }

        public async Task LoadToDoTasksTeamMember()
        {
            // Screen 1 routes the next to-do add to the member's task.
            screen = 1;
            await GetToDoiemsTeam();
        }

        /// <summary>
        /// To-dos of a task I sent: refreshed from the server when online, then read from the
        /// cache, without the ones deleted offline.
        /// </summary>
        public async Task LoadToDoTasksByUser()
        {
            // Screen 2 routes the next to-do add to the sent task.
            screen = 2;
            if (CrossConnectivity.Current.IsConnected)
            {
                try
                {
                    await new TeamMemberDS().GetTodo(tid);
                }
                catch (Exception)
                {
                }
            }
            // The list is cleared only after the server call, so it always reflects what the cache
            // holds at this point.
            ToDoItems.Clear();
            foreach (var item in sql.GetTodoSent(tid) ?? new List<ToDoSent>())
            {
                if (item.IsDelete)
                    continue;
                // Every row starts as a read-only label with the edit icon; ApplyEditTodo checks
                // IsEdit to tell a first tap from a save.
                item.IsLable = true;
                item.IsEdit = false;
                item.IsEnable = true;
                item.ImageSource = "edit.png";
                ToDoItems.Add(item);
            }
            // IsFull and IsEmpty are always opposite, so exactly one of the list and the empty
            // placeholder is visible.
            IsFull = ToDoItems.Count > 0;
            IsEmpty = !IsFull;
        }

        /// <summary>
        /// To-dos of one member's task in my team (read-only).
        /// </summary>
        public async Task LoadToDoMemberTasks()
        {
            ToDoItemsToUser.Clear();
            // There is no connectivity check or catch here, so a failed call faults the task
            // returned to the caller, and the list stays empty.
            var items = await new TeamMemberDS().GetUserTaskTodoList(tid, uid);
            if (items == null)
                return;
            foreach (var item in items)
            {
                item.IsEnabled = false;
                // Done to-dos appear ticked, and IsEnabled false keeps the boxes from being
                // changed.
                item.IsSelected = item.State == (int)ObreRel.Model.State.Done;
                ToDoItemsToUser.Add(item);
            }
            IsFull = ToDoItemsToUser.Count > 0;
            IsEmpty = !IsFull;
        }

        /// <summary>
        /// Merges the server's reviews into the cache, then shows the cached comments for tid.
        /// Offline, only the cache is shown.
        /// </summary>
        public async Task LoadCommentTasksByUser()
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                var reviews = await new TeamMemberDS().GetUserReviews(tid, uid);
                if (reviews != null)
                {
                    // HashSet.Add returns false for an id it already holds, so a review already
                    // cached, or repeated in the server answer, is stored only once: with 3 and 5
                    // cached and 5 and 7 from the server, only 7 is added.
                    var stored = new HashSet<int>((sql.GetCommentsByUser(tid) ?? new List<CommentsTaskDetails>()).Select(c => c.Id));
                    foreach (var review in reviews)
                    {
                        // Stamped with tid so that the cache lookup by task finds the review.
                        review.TaskId = tid;
                        if (stored.Add(review.Id))
                            sql.AddComments(review);
                    }
                }
            }
            Comments = new ObservableCollection<CommentsTaskDetails>(sql.GetCommentsByUser(tid) ?? new List<CommentsTaskDetails>());
        }

        /// <summary>
        /// Tasks I gave one member: refreshed from the server when online, then read from the
        /// cache.
        /// </summary>
        public async Task LoadTeamMemberTasks(int memberId)
        {
            IsLoading = true;
            if (CrossConnectivity.Current.IsConnected)
            {
                try
                {
                    await new TeamMemberDS().GetTaskOfTeamMemebr(memberId);
                }
                catch (Exception)
                {
                }
            }
            allTeamMemberTasks = (sql.GetTaskOfTeamMember(memberId) ?? new List<TaskOfTeamMember>()).ToList();
            foreach (var t in allTeamMemberTasks)
            {
                // Rows with any other SeenState keep whatever color they already have.
                if (t.SeenState == SeenState.AddToListSeenReciver)
                    t.SeenColor = "#000";
                if (t.SeenState == SeenState.OpenDetailsSeenReciver)
                    t.SeenColor = "#35a5ff";
            }
            // Re-applies the current search text to the freshly read tasks.
            FilterTM = filterTM;
            IsLoading = false;
        }

        public async Task LoadTeamMemberTasksTrace()
        {
            IsLoading = true;
            if (CrossConnectivity.Current.IsConnected)
            {
                try
                {
                    await new TeamMemberDS().GetMyTeamTasks();
                }
                catch (Exception)
                {
                }
            }
            allTeamMemberTrace = (sql.GetTaskOfTrace() ?? new List<TaskOfMyTeam>()).ToList();
            FilterTrace = filterTrace;
            IsLoading = false;
        }

        /// <summary>
        /// Computes newListTrace from the trace list shown on screen, ordered by the chosen key,
        /// highest first. The keys are compared with the localized AppResources texts, and any
        /// other Sort value copies the current order. The work runs on a worker thread and only
        /// writes newListTrace.
        /// </summary>
        public async Task LoadTeamMemberTasksTraceSorting()
        {
            await Task.Run(() =>
            {
                if (Sort.Equals(AppResources.Priority))
                    newListTrace = TeamMemberTaskTrace.OrderByDescending(t => t.Priority).ToList();
                else if (Sort.Equals(AppResources.Date))
                    newListTrace = TeamMemberTaskTrace.OrderByDescending(t => t.Assigneddate).ToList();
                else if (Sort.Equals(AppResources.Progress))
                    newListTrace = TeamMemberTaskTrace.OrderByDescending(t => t.Ameter).ToList();
                else
                    newListTrace = TeamMemberTaskTrace.ToList();
            });
        }

        /// <summary>
        /// Requests waiting for my approval; the server list replaces the cache when online.
        /// </summary>
        public async Task LoadUnApprovedTasks(string filter)
        {
            IsLoading = true;
            FilterRequest = filter;
            if (CrossConnectivity.Current.IsConnected)
            {
                try
                {
                    var fresh = await new TeamMemberDS().GetUserNeedApprovedTasks();
                    // Only an empty server answer is acted on here: every cached request is
                    // cleared one by one. ToList copies the rows first so the loop does not walk
                    // the table it deletes from.
                    if (fresh != null && fresh.Count == 0)
                    {
                        foreach (var old in (sql.GetUnApprovedTasks() ?? new List<UnApprovedTasks>()).ToList())
                            sql.ClearUnApprovedTasks(old);
                    }
                }
                catch (Exception)
                {
                }
            }
            // Requests created offline are hidden, and a null title matches only an empty filter.
            var list = (sql.GetUnApprovedTasks() ?? new List<UnApprovedTasks>())
                .Where(t => !t.IsOffline && (string.IsNullOrEmpty(filter) || (t.title ?? "").ToLower().Contains(filter.ToLower())));
            UnApprovedTasksList = new ObservableCollection<UnApprovedTasks>(list);
            IsLoading = false;
        }

        /// <summary>
        /// Files of the current task: the server's list when online (it is stored in the cache
        /// too), else the cached one.
        /// </summary>
        public async Task LoadAttachments()
        {
            List<AttatchTask> fresh = null;
            if (CrossConnectivity.Current.IsConnected)
            {
                try
                {
                    fresh = await new TeamMemberDS().GetAttachments(tid);
                }
                catch (Exception)
                {
                }
            }
            LoadTaskAttachment.Clear();
            // The ?? operators fall back only on null: offline or after a failed call the cache is
            // used, but an empty server list is shown as it is, leaving no attachments.
            foreach (var att in fresh ?? sql.GetAttachment(tid) ?? new List<AttatchTask>())
                LoadTaskAttachment.Add(att);
        }

        /// <summary>
        /// Team members to forward a task to; the ones already ticked stay ticked.
        /// </summary>
        public async Task LoadDataTeamMemebreAsync(string filter)
        {
            // No connectivity check is made here. The name filter runs on EnglishName, and each
            // member's tick is re-derived from teamMemebrsOfTask, so picks survive a new search.
            var members = await new TeamMemberDS().GetTeamMembers();
            TeamMemebrs.Clear();
            if (members != null)
            {
                foreach (var m in members.Where(m => string.IsNullOrEmpty(filter) || (m.EnglishName ?? "").ToLower().Contains(filter.ToLower())))
                {
                    m.Selected = teamMemebrsOfTask.Any(s => s.AccId == m.AccId);
                    m.ImgSelected = m.Selected ? "checkedbox.png" : "emptyunch.png";
                    TeamMemebrs.Add(m);
                }
            }
            IsLoading = false;
        }
        #endregion

        #region Commands
        void OpenInboxTask(TaskOfCurUser task)
        {
            // The statics are set before the push because the new page builds its own instance,
            // which reads them while loading. A missing TaskId or Owner becomes 0.
            tid = task.TaskId ?? 0;
            uid = Utilities.SQlLiteMobileUser.Accid;
            TaskOwnerID = task.Owner ?? 0;
            SignalRClient.TaskID = tid;
            RequestDetails = false;
            IsDelete = false;
            // Editing is disabled only when RDays is exactly "Ended"; any other value, including
            // null, enables it.
            isEnabled = !"Ended".Equals(task.RDays);
            // The push is not awaited, so this method returns while the page is still opening.
            Root.Detail.Navigation.PushAsync(new ToUserTaskDetailsTabs());
        }

        void OpenTeamTask(TaskOfMyTeam task)
        {
            tid = task.TaskId ?? 0;
            // The row's assignee, not the current user, identifies whose copy of the task the tabs
            // load.
            uid = task.UserId ?? 0;
            IsDelete = false;
            Root.Detail.Navigation.PushAsync(new TaskTabs());
        }

        void OpenRequest(UnApprovedTasks request)
        {
            tid = request.TaskId ?? 0;
            uid = request.UserId ?? 0;
            RequestDetails = true;
            Root.Detail.Navigation.PushAsync(new ToUserCurrentTaskDetails());
        }

        void OpenAttachment(AttatchTask att)
        {
            // The match is exact and case-sensitive: only "Voice" plays the file in the app.
            if ("Voice".Equals(att.Filetype))
            {
                DowloadFile(att);
            }
            else
            {
                var name = Path.GetFileNameWithoutExtension(att.filePath);
                // No separator is added after "Uploads/Attachments", so filePath must start with
                // one: "/a/b.pdf" is requested under Attachments/a/b.pdf and saved as "b" with
                // extension ".pdf".
                DependencyService.Get<IPicture>().DownloadImage(name, Utilities.API_URL + "Uploads/Attachments" + att.filePath, Path.GetExtension(att.filePath));
            }
        }

        void ApplySHowDetails(object obj)
        {
            var task = (TasksOfCurOwner)obj;
            tid = task.TaskId ?? 0;
            uid = Utilities.SQlLiteMobileUser.Accid;
            // Marks the details as opened from the sent list.
            IsDelete = true;
            Root.Detail.Navigation.PushAsync(new TaskDetailsTab());
        }

        void ApplyShowTaskMembersDetails(object obj)
        {
            var task = (TasksOfCurOwner)obj;
            // The member-progress page reads its task and row ids from the statics of
            // ShowTaskDetialsViewModel, so they are set before the push.
            ShowTaskDetialsViewModel.tid = task.TaskId ?? 0;
            ShowTaskDetialsViewModel.refid = task.Id;
            Root.Detail.Navigation.PushAsync(new UsersOfATaskAmeterState());
        }

        /// <summary>
        /// Forward icon of an inbox row: the member list opens to pick who gets the task.
        /// </summary>
        void ApplyShowMemeberList(object obj)
        {
            var task = (TaskOfCurUser)obj;
            OpenForward(task.Id, task.TaskId ?? 0);
        }

        /// <summary>
        /// Forward of a request waiting for approval.
        /// </summary>
        void ApplyShowMemeberListApprove(object obj)
        {
            var request = (UnApprovedTasks)obj;
            OpenForward(request.Id, request.TaskId ?? 0);
        }

        void OpenForward(int forwardId, int taskID)
        {
            // The page creates its own view model as BindingContext; the ids go onto that
            // instance, and the cast requires that context to be this type.
            var page = new SelectTeamForward();
            var vm = (ToAndByUserTasksVM)page.BindingContext;
            vm.ForWordID = forwardId;
            vm.TaskID = taskID;
            Root.Detail.Navigation.PushModalAsync(page);
        }

        /// <summary>
        /// Toggles a member in the forward selection, matching by AccId rather than by object:
        /// tapping AccId 7 when it is absent adds it and ticks the box, and tapping it again
        /// removes the stored entry even if that entry is a different object loaded by an earlier
        /// search.
        /// </summary>
        void ApplyCheckedMemeber(object obj)
        {
            var member = (TeamMember)obj;
            var chosen = teamMemebrsOfTask.FirstOrDefault(m => m.AccId == member.AccId);
            if (chosen == null)
                teamMemebrsOfTask.Add(member);
            else
                teamMemebrsOfTask.Remove(chosen);
            // chosen is null exactly when the member was just added, so Selected follows the new
            // state.
            member.Selected = chosen == null;
            member.ImgSelected = member.Selected ? "checkedbox.png" : "emptyunch.png";
        }

        /// <summary>
        /// Delete icon of a sent task: the server deletes it when online, else the cache marks it
        /// for the replay.
        /// </summary>
        async void ApplyDeleteTask(object obj)
        {
            // A declined confirmation returns before the busy flag is set. Online, the row leaves
            // the list and the cache only when the server reports success, but the server's
            // message is shown either way. Offline, the cache row is found by its row Id rather
            // than by TaskId, and it leaves the list at once.
            try
            {
                var task = (TasksOfCurOwner)obj;
                var sure = await Root.Detail.DisplayAlert("Task Manager", "are you sure to Delete this Task ?", "Yes", "No");
                if (!sure)
                    return;
                isLoading = true;
                if (CrossConnectivity.Current.IsConnected)
                {
                    var teamMemberDS = new TeamMemberDS();
                    await teamMemberDS.DeleteTaskOfOwner(task.TaskId ?? 0);
                    if (teamMemberDS.fullresult.Success)
                    {
                        TasksListOwner.Remove(task);
                        sql.DeleteSentTask(task);
                    }
                    await Root.Detail.DisplayAlert("Task Manager", teamMemberDS.fullresult.ArabicMessage + "\n" + teamMemberDS.fullresult.EnglishMessage, "OK");
                }
                else
                {
                    sql.DeleteSentTaskOffline(task.Id, true, true);
                    TasksListOwner.Remove(task);
                    await Root.Detail.DisplayAlert("Task Manager", "Your Task is Deleted offline \n تم حذف المهمة", "OK");
                }
                isLoading = false;
            }
            catch (Exception)
            {
                isLoading = false;
            }
        }

        /// <summary>
        /// Copy icon of a team task: the new-task pages open filled with its title, priority,
        /// repeat and to-dos.
        /// </summary>
        async void ApplyCopyTask(object obj)
        {
            // tid and uid are overwritten with the team row's ids so that AssigneeTaskDetails
            // fetches that assignee's copy; later reads of these statics see them as well.
            var task = (TaskOfMyTeam)obj;
            IsCopy = true;
            titles = task.Title;
            tid = task.TaskId ?? 0;
            uid = task.UserId ?? 0;
            var details = await AssigneeTaskDetails();
            // Stored priority 0, 1 or 2 maps to Normal, Important or Critical, so 1 gives the
            // Important text. Any other value, missing details or offline use leaves PRIORITY
            // null, and IsRepeated false when no details were fetched.
            var priorities = new[] { AppResources.Normal, AppResources.Important, AppResources.Critical };
            PRIORITY = details != null && details.Priority.HasValue && details.Priority.Value >= 0 && details.Priority.Value < priorities.Length ? priorities[details.Priority.Value] : null;
            IsRepeated = details != null && details.TaskRepeatedPeriod.HasValue;
            await Root.Detail.Navigation.PushAsync(new AddNewTask());
        }

        /// <summary>
        /// Adds a to-do: to one member's task (screen 1) or to a task I sent (screen 2).
        /// </summary>
        async void ApplyAddNewTodo(object obj)
        {
            // Text made only of spaces counts as empty, and no busy flag is set.
            if (string.IsNullOrWhiteSpace(NewTodoText))
            {
                await Root.Detail.DisplayAlert("Task Manager", "Please write the ToDo first", "OK");
                return;
            }
            try
            {
                isLoading = true;
                var teamMemberDS = new TeamMemberDS();
                // Any screen other than 1, including 0 before any load has run, takes the
                // sent-task branch.
                if (screen == 1)
                {
                    if (CrossConnectivity.Current.IsConnected)
                    {
                        await teamMemberDS.AddToDoToTask(tid, NewTodoText, uid);
                        await Root.Detail.DisplayAlert("Task Manager", teamMemberDS.fullresult.ArabicMessage + "\n" + teamMemberDS.fullresult.EnglishMessage, "OK");
                        // The text is cleared only after the reply is shown, so a thrown exception
                        // leaves it in place for another try.
                        NewTodoText = "";
                        await GetToDoiemsTeamFromServer();
                    }
                    else
                    {
                        // Saved to the cache flagged IsOffline; nothing is added to the visible
                        // list by this branch.
                        sql.AddTeamTodoOffline(new ToDoMemberOff { TaskId = tid, UserId = uid, Title = NewTodoText, IsOffline = true });
                        NewTodoText = "";
                        await Root.Detail.DisplayAlert("Task Manager", "Your ToDo is Added offline \n تمت الإضافة", "OK");
                    }
                }
                else
                {
                    if (CrossConnectivity.Current.IsConnected)
                    {
                        await teamMemberDS.AddToDo(tid, NewTodoText);
                        await Root.Detail.DisplayAlert("Task Manager", teamMemberDS.fullresult.ArabicMessage + "\n" + teamMemberDS.fullresult.EnglishMessage, "OK");
                        NewTodoText = "";
                        // Reloading also sets screen to 2 again and recomputes IsFull and IsEmpty.
                        await LoadToDoTasksByUser();
                    }
                    else
                    {
                        sql.AddSentTodoOffline(new ToDoSentOff { TaskId = tid, Title = NewTodoText, IsOffline = true });
                        NewTodoText = "";
                        await Root.Detail.DisplayAlert("Task Manager", "Your ToDo is Added offline \n تمت الإضافة", "OK");
                    }
                }
                isLoading = false;
            }
            catch (Exception ex)
            {
                isLoading = false;
                await Root.Detail.DisplayAlert("Task Manager", ex.Message, "OK");
            }
        }

        /// <summary>
        /// The team to-do list reads the cache first; after an add the server copy is stored
        /// before the list is read again.
        /// </summary>
        async Task GetToDoiemsTeamFromServer()
        {
            // Has no connectivity check of its own; it is only reached from the online branch of
            // ApplyAddNewTodo.
            await new TeamMemberDS().GetTeamMemberTaskTodoList(tid, uid);
            await GetToDoiemsTeam();
        }

        async void ApplyRemoveTodo(object obj)
        {
            try
            {
                var todo = (ToDoSent)obj;
                var sure = await Root.Detail.DisplayAlert("Task Manager", "are you sure to Delete this ToDo ?", "Yes", "No");
                if (!sure)
                    return;
                if (CrossConnectivity.Current.IsConnected)
                {
                    var teamMemberDS = new TeamMemberDS();
                    await teamMemberDS.RemoveToDo(todo.Id);
                    // On failure the to-do stays in both the list and the cache, while the
                    // server's message is still shown.
                    if (teamMemberDS.fullresult.Success)
                    {
                        ToDoItems.Remove(todo);
                        sql.DeleteSentTodo(todo);
                    }
                    await Root.Detail.DisplayAlert("Task Manager", teamMemberDS.fullresult.ArabicMessage + "\n" + teamMemberDS.fullresult.EnglishMessage, "OK");
                }
                else
                {
                    // The offline delete is recorded by the to-do's id together with its title,
                    // and the row leaves the list at once.
                    sql.DeleteSentTodoOffline(todo.Id, todo.Title, true, true);
                    ToDoItems.Remove(todo);
                    await Root.Detail.DisplayAlert("Task Manager", "Your ToDo is Deleted offline \n تم الحذف", "OK");
                }
                // Recomputed after either branch so the empty placeholder appears once the last
                // to-do goes.
                IsFull = ToDoItems.Count > 0;
                IsEmpty = !IsFull;
            }
            catch (Exception ex)
            {
                await Root.Detail.DisplayAlert("Task Manager", ex.Message, "OK");
            }
        }

        /// <summary>
        /// First tap opens the to-do for editing, the second saves the new text.
        /// </summary>
        async void ApplyEditTodo(object obj)
        {
            try
            {
                var todo = (ToDoSent)obj;
                if (!todo.IsEdit)
                {
                    todo.IsEdit = true;
                    todo.IsLable = false;
                    todo.ImageSource = "save.png";
                    return;
                }
                if (CrossConnectivity.Current.IsConnected)
                {
                    var teamMemberDS = new TeamMemberDS();
                    await teamMemberDS.EditToDo(todo.Id, todo.Title);
                    // The cache is updated only on success, but edit mode closes in both cases.
                    if (teamMemberDS.fullresult.Success)
                        sql.UpdateAllSentTodo(todo);
                    await Root.Detail.DisplayAlert("Task Manager", teamMemberDS.fullresult.ArabicMessage + "\n" + teamMemberDS.fullresult.EnglishMessage, "OK");
                }
                else
                {
                    sql.UpdateSentTodoOffline(todo.Id, todo.Title, true);
                    await Root.Detail.DisplayAlert("Task Manager", "Your ToDo is Changed offline \n تم التعديل", "OK");
                }
                todo.IsEdit = false;
                todo.IsLable = true;
                todo.ImageSource = "edit.png";
            }
            catch (Exception ex)
            {
                await Root.Detail.DisplayAlert("Task Manager", ex.Message, "OK");
            }
        }

        async void ApplyAddNewComment(object obj)
        {
            try
            {
                // An empty comment is ignored without a message. CommentRate is sent together with
                // the text, and the reload then merges the new review into the cache.
                if (string.IsNullOrWhiteSpace(NewCommentText))
                    return;
                var teamMemberDS = new TeamMemberDS();
                await teamMemberDS.AddReview(tid, CommentRate, NewCommentText, uid);
                await Root.Detail.DisplayAlert("Task Manager", teamMemberDS.fullresult.ArabicMessage + "\n" + teamMemberDS.fullresult.EnglishMessage, "OK");
                NewCommentText = "";
                await LoadCommentTasksByUser();
            }
            catch (Exception ex)
            {
                await Root.Detail.DisplayAlert("Task Manager", ex.Message, "OK");
            }
        }

        async void ApplyRemoveComment(object obj)
        {
            try
            {
                var comment = (CommentsTaskDetails)obj;
                var teamMemberDS = new TeamMemberDS();
                // No confirmation and no offline branch here; the comment leaves the list and the
                // cache only when the server reports success.
                await teamMemberDS.DeleteReview(comment.Id);
                if (teamMemberDS.fullresult.Success)
                {
                    Comments.Remove(comment);
                    sql.DeleteComment(comment);
                }
            }
            catch (Exception ex)
            {
                await Root.Detail.DisplayAlert("Task Manager", ex.Message, "OK");
            }
        }

        /// <summary>
        /// Reject of a request: the reason overlay opens for that request.
        /// </summary>
        void ApplyUnApprovedMsg(object obj)
        {
            rejectedRequest = (UnApprovedTasks)obj;
            // The previous reason text is cleared each time the overlay opens.
            Reason = "";
            IsVisibleR = true;
        }

        /// <summary>
        /// OK of the reason overlay: the request is returned with the reason written.
        /// </summary>
        void ApplyUnApproved(object obj)
        {
            // Without a stored request, OK returns at once and leaves the overlay as it is.
            if (rejectedRequest == null)
                return;
            IsVisibleR = false;
            // The stored request is handed on while Reason still holds the typed text; clearing it
            // afterwards makes a second OK do nothing.
            ReturnedCommand(rejectedRequest);
            rejectedRequest = null;
        }

        void ApplyNOUnApprovedMsg(object obj)
        {
            // Cancel forgets the request, so a later OK cannot return it.
            rejectedRequest = null;
            IsVisibleR = false;
        }
        #endregion
    }
}
