/*
 * Backs the four tabs of a new task (details, members, to-dos, attachments) and its Save button.
 * Each tab declares its own instance, so what the task holds lives in statics that every instance
 * reads: the dates and task type set by the details page, the attachments, the to-dos, and the
 * member list with its ticks. Save posts the task to api/Company/CreateTask and uploads the
 * attachments to the first task created; offline it queues the task and its files in SQLite for
 * the replay when the network comes back.
 */
using Newtonsoft.Json;
using Plugin.Connectivity;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using ObreRel.DataSource;
using ObreRel.Helper;
using ObreRel.Model;
using ObreRel.SQLite;
using Xamarin.Forms;

namespace ObreRel.ViewModel
{
    /// <summary>
    /// The bound properties read and write static fields, so a value set on one tab is what Save
    /// sees from another. PropertyChanged, though, fires only on the instance whose setter ran, so
    /// other tabs' bindings are not told of the change.
    /// </summary>
    public class NewTaskViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Only the dates of From and To are used: Save adds fromTime and toTime to them to build
        /// the start and end.
        /// </summary>
        public static DateTime From = DateTime.Today;
        public static DateTime To = DateTime.Today;
        public static DateTime EndRepeat = DateTime.Today;
        /// <summary>
        /// A public copy of the end time; the ToTime setter and ResetForm keep it equal to toTime.
        /// </summary>
        public static TimeSpan TimeTo;
        /// <summary>
        /// Sent only in the online request; the offline record has no field for the task type.
        /// </summary>
        public static GroupTaskType taskType = GroupTaskType.Task;
        /// <summary>
        /// Each entry carries its bytes, file path and type. Save uploads every entry or queues
        /// every entry, and ResetForm empties the list.
        /// </summary>
        public static ObservableCollection<Attatchments> TaskAttachment = new ObservableCollection<Attatchments>();
        public static ObservableCollection<ToDoItem> toDoItems = new ObservableCollection<ToDoItem>();
        /// <summary>
        /// Kept across LoadDataAsync calls, so ticks can be carried over to a freshly loaded member
        /// list.
        /// </summary>
        static ObservableCollection<TeamMember> teamMemebrs = new ObservableCollection<TeamMember>();
        static string taskTitle;
        static string taskDesciption;
        static TimeSpan fromTime;
        static TimeSpan toTime;
        static bool byAdmin;
        static bool repeated;
        static Priority priority;
        static TaskRepeatedPeriod taskRepeatedPeriod;
        static SQlLiteDataSource sql = SQlLiteDataSource.SQlLiteDataSourceTon;

        private bool isLoading;
        private bool isBusy;
        private string newTodoText;
        private string filter;

        public NewTaskViewModel()
        {
            SaveNewTask = new Command(ApplySaveNewTask);
            AddNewTodo = new Command(ApplyAddNewTodo);
            RemoveTodo = new Command(ApplyRemoveTodo);
            RemoveAttach = new Command(ApplyRemoveAttach);
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        static RootPage Root
        {
            get { return (RootPage)(App.CustomePage ?? Application.Current.MainPage); }
        }

        public string TaskTitle { get { return taskTitle; } set { taskTitle = value; OnPropertyChanged("TaskTitle"); } }
        public string TaskDesciption { get { return taskDesciption; } set { taskDesciption = value; OnPropertyChanged("TaskDesciption"); } }
        public TimeSpan FromTime { get { return fromTime; } set { fromTime = value; OnPropertyChanged("FromTime"); } }
        public TimeSpan ToTime { get { return toTime; } set { toTime = value; TimeTo = value; OnPropertyChanged("ToTime"); } }
        /// <summary>
        /// The task goes through the manager's approval unless the owner creates it as admin.
        /// </summary>
        public bool ByAdmin { get { return byAdmin; } set { byAdmin = value; OnPropertyChanged("ByAdmin"); } }
        public bool Repeated { get { return repeated; } set { repeated = value; OnPropertyChanged("Repeated"); } }
        public Priority Priority { get { return priority; } set { priority = value; OnPropertyChanged("Priority"); } }
        public TaskRepeatedPeriod TaskRepeatedPeriod { get { return taskRepeatedPeriod; } set { taskRepeatedPeriod = value; OnPropertyChanged("TaskRepeatedPeriod"); } }
        public bool IsLoading { get { return isLoading; } set { isLoading = value; OnPropertyChanged("IsLoading"); } }
        public bool IsBusy { get { return isBusy; } set { isBusy = value; OnPropertyChanged("IsBusy"); } }
        public string NewTodoText { get { return newTodoText; } set { newTodoText = value; OnPropertyChanged("NewTodoText"); } }
        public string Filter { get { return filter; } set { filter = value; OnPropertyChanged("Filter"); } }
        /// <summary>
        /// There are no setters: the same collections stay bound, and ResetForm clears them in
        /// place rather than replacing them.
        /// </summary>
        public ObservableCollection<ToDoItem> ToDoItems { get { return toDoItems; } }
        public ObservableCollection<TeamMember> TeamMemebrs { get { return teamMemebrs; } }

        public ICommand SaveNewTask { private set; get; }
        public ICommand AddNewTodo { private set; get; }
        public ICommand RemoveTodo { private set; get; }
        public ICommand RemoveAttach { private set; get; }

        /// <summary>
        /// The team members to assign, filtered by name; ticks already made are kept.
        /// </summary>
        public async Task LoadDataAsync(string filter)
        {
            var members = await new TeamMemberDS().GetTeamMembers();
            // Ticks are collected by AccId from the current list before Clear, then reapplied to
            // the new objects from the server.
            var ticked = teamMemebrs.Where(m => m.Selected).Select(m => m.AccId).ToList();
            teamMemebrs.Clear();
            // A null result leaves the list empty.
            if (members == null)
                return;
            // Only EnglishName is searched, without regard to case; an empty filter lists
            // everyone.
            foreach (var m in members.Where(m => string.IsNullOrEmpty(filter) || (m.EnglishName ?? "").ToLower().Contains(filter.ToLower())))
            {
                m.Selected = ticked.Contains(m.AccId);
                teamMemebrs.Add(m);
            }
        }

        /// <summary>
        /// When a task is copied, its to-dos become the new task's to-dos.
        /// </summary>
        public async Task LoadToDoMemberTasks()
        {
            IsBusy = true;
            // The source task and user come from the static tid and uid of ToAndByUserTasksVM.
            var items = await new TeamMemberDS().GetUserTaskTodoList(ToAndByUserTasksVM.tid, ToAndByUserTasksVM.uid);
            toDoItems.Clear();
            if (items != null)
            {
                foreach (var item in items)
                    toDoItems.Add(new ToDoItem { ToDoListId = toDoItems.Count + 1, Title = item.Title });
            }
            IsBusy = false;
        }

        void ApplyAddNewTodo(object obj)
        {
            // Blank or whitespace-only input adds nothing and leaves the entry text as it is.
            if (string.IsNullOrWhiteSpace(NewTodoText))
                return;
            // Ids follow the count, so they can repeat: with 1, 2, 3 listed and 2 removed, the
            // next to-do gets 3 again. Save sends only the titles.
            toDoItems.Add(new ToDoItem { ToDoListId = toDoItems.Count + 1, Title = NewTodoText });
            NewTodoText = "";
        }

        void ApplyRemoveTodo(object obj)
        {
            // Removes the exact item instance that the tapped row is bound to.
            toDoItems.Remove((ToDoItem)obj);
        }

        void ApplyRemoveAttach(object obj)
        {
            TaskAttachment.Remove((Attatchments)obj);
        }

        async void ApplySaveNewTask(object obj)
        {
            try
            {
                // The title is checked first, then the members. IsBusy is set only once both
                // checks pass, so a rejected save never leaves the page busy.
                if (string.IsNullOrWhiteSpace(TaskTitle))
                {
                    await Root.Detail.DisplayAlert("Task Manager", "Please enter the task title", "OK");
                    return;
                }
                var members = teamMemebrs.Where(m => m.Selected).ToList();
                if (members.Count == 0)
                {
                    await Root.Detail.DisplayAlert("Task Manger", "Please Select at least one Employee", "ok");
                    return;
                }
                IsBusy = true;
                // The times are added to the bare dates. For example, a fromTime of 09:30 gives
                // From's day at 09:30, and a default toTime gives midnight at the start of To's
                // day.
                DateTime start = From.Date.Add(fromTime);
                DateTime end = To.Date.Add(toTime);
                // Assignees as "5,9," like a forward; the to-do texts as a JSON list.
                string assignTo = string.Join("", members.Select(m => m.AccId + ","));
                // Only the titles are serialized, for example ["Buy","Call"]; the to-do ids stay
                // on the page.
                string todoList = JsonConvert.SerializeObject(toDoItems.Select(t => t.Title).ToList());
                int owner = Utilities.SQlLiteMobileUser.Accid;
                string message;
                // Connectivity is checked once here. If the connection drops during the request,
                // the exception goes to the catch, not to the offline path.
                if (CrossConnectivity.Current.IsConnected)
                {
                    var WScaller = new MRestService();
                    // The repeat period and repeat end are sent as null unless Repeated is set.
                    // State 3 and ComitteToList 0 are sent as fixed values.
                    string requestContent = await WScaller.MakePostRequestByHttpClient("api/Company/CreateTask", MRestService.SerializeContent(
                        new
                        {
                            IsReapted = Repeated,
                            TaskRepeatedPeriod = Repeated ? (TaskRepeatedPeriod?)TaskRepeatedPeriod : null,
                            EndTimeForRepeat = Repeated ? (DateTime?)EndRepeat : null,
                            OwnerId = owner,
                            Title = TaskTitle,
                            Decription = TaskDesciption,
                            StartDate = start,
                            EndDate = end,
                            State = 3,
                            Priority = (int)Priority,
                            ByOwner = ByAdmin,
                            AssignToList = assignTo,
                            TodoList = todoList,
                            ComitteToList = 0,
                            GroupTaskType = taskType,
                        }));
                    // A server refusal shows its message and keeps the form filled, because
                    // ClearTask runs only on the paths that get past this point.
                    if (!WScaller.fullresult.Success)
                    {
                        IsBusy = false;
                        await Root.Detail.DisplayAlert("Task Manager", WScaller.fullresult.ArabicMessage + "\n" + WScaller.fullresult.EnglishMessage, "OK");
                        return;
                    }
                    // The reply lists the created tasks. Every attachment goes to the first one
                    // only, each upload awaited in turn.
                    var tasklist = JsonConvert.DeserializeObject<List<CreatedTaskResult>>(requestContent);
                    message = WScaller.fullresult.ArabicMessage + "\n" + WScaller.fullresult.EnglishMessage;
                    foreach (var att in TaskAttachment)
                        await WScaller.UploadFiles(att.stream, tasklist[0].Id, att.filePath, att.Filetype);
                }
                else
                {
                    // Unlike the online request, this record carries no State, ComitteToList or
                    // GroupTaskType.
                    var offline = new OfflineTask
                    {
                        IsReapted = Repeated,
                        TaskRepeatedPeriodd = Repeated ? (TaskRepeatedPeriod?)TaskRepeatedPeriod : null,
                        EndTimeForRepeatt = Repeated ? (DateTime?)EndRepeat : null,
                        OwnerIdd = owner,
                        Title = TaskTitle,
                        Decription = TaskDesciption,
                        StartDatee = start,
                        EndDatee = end,
                        Priorityy = (int)Priority,
                        ByOwnerr = ByAdmin,
                        AssignToListt = assignTo,
                        TodoList = todoList
                    };
                    // The task is added before its files, and each file takes offline.Id as its
                    // TaskAttchmentId.
                    sql.AddOfflineTask(offline);
                    foreach (var att in TaskAttachment)
                    {
                        sql.AddOfflineAttachment(new OfflineAttachments
                        {
                            TaskAttchmentId = offline.Id,
                            Stream = att.stream,
                            filePath = att.filePath,
                            Filetype = att.Filetype
                        });
                    }
                    // Offline, the alert shows this fixed text instead of a server message.
                    message = "Your Task is Saved offline \n تم حفظ المهمة";
                }
                IsBusy = false;
                // Runs on both paths before the alert and the pop, so the shared statics are
                // already reset for the next form.
                ClearTask();
                await Root.Detail.DisplayAlert("Task Manager", message, "OK");
                await Root.Detail.Navigation.PopAsync();
            }
            catch (Exception ex)
            {
                // Any exception on either path shows its message and leaves the form filled and
                // the page open.
                IsBusy = false;
                await Root.Detail.DisplayAlert("Task Manager", ex.Message, "OK");
            }
        }

        /// <summary>
        /// The next new task starts empty.
        /// </summary>
        void ClearTask()
        {
            // These go through the setters, so this instance's bindings see the cleared title,
            // description and switches; ResetForm then resets the statics directly, without
            // notifications.
            TaskTitle = "";
            TaskDesciption = "";
            Repeated = false;
            ByAdmin = false;
            ResetForm();
            // Ends copy mode on ToAndByUserTasksVM and sets its update flag.
            ToAndByUserTasksVM.IsCopy = false;
            ToAndByUserTasksVM.update = true;
        }

        /// <summary>
        /// The shared values start where the form's controls start; AddNewTask calls this before
        /// it builds its tabs, so a form left without saving leaves nothing behind.
        /// </summary>
        public static void ResetForm()
        {
            taskTitle = taskDesciption = "";
            repeated = byAdmin = false;
            From = To = EndRepeat = DateTime.Today;
            // Times go back to midnight, so a new task starts and ends at the start of its days
            // until the user picks times.
            TimeTo = fromTime = toTime = default(TimeSpan);
            taskType = GroupTaskType.Task;
            priority = default(Priority);
            taskRepeatedPeriod = default(TaskRepeatedPeriod);
            toDoItems.Clear();
            TaskAttachment.Clear();
            // The member objects are kept; only their ticks are cleared, and the list itself stays
            // until the next LoadDataAsync.
            foreach (var m in teamMemebrs)
                m.Selected = false;
        }
    }
}
