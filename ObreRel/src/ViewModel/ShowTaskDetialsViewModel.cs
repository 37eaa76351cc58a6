/*
 * Backs the pages about one task and its assignees: the list of who the task went to with their
 * progress, rating and state (the Sent list's members icon), the task's details as one assignee
 * holds them, and the team to pick from when members are added. tid, uid and refid are set by the
 * page that opens them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using ObreRel.DataSource;
using ObreRel.Model;

namespace ObreRel.ViewModel
{
    public class ShowTaskDetialsViewModel : INotifyPropertyChanged
    {
        public static int tid;
        public static int uid;
        public static int refid;

        private bool isLoading;
        private bool isBusy;
        private float ameter;
        private string taskTitle;
        private string taskDesciption;
        private DateTime from;
        private DateTime to;
        private TimeSpan fromTime;
        private TimeSpan toTime;
        private Priority priority;
        private ObservableCollection<TeamTasksList> taskRefrences = new ObservableCollection<TeamTasksList>();
        private ObservableCollection<TeamMember> teamMemebrs = new ObservableCollection<TeamMember>();

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        public bool IsLoading { get { return isLoading; } set { isLoading = value; OnPropertyChanged("IsLoading"); } }
        public bool IsBusy { get { return isBusy; } set { isBusy = value; OnPropertyChanged("IsBusy"); } }
        public float Ameter { get { return ameter; } set { ameter = value; OnPropertyChanged("Ameter"); } }
        public string TaskTitle { get { return taskTitle; } set { taskTitle = value; OnPropertyChanged("TaskTitle"); } }
        public string TaskDesciption { get { return taskDesciption; } set { taskDesciption = value; OnPropertyChanged("TaskDesciption"); } }
        public DateTime From { get { return from; } set { from = value; OnPropertyChanged("From"); } }
        public DateTime To { get { return to; } set { to = value; OnPropertyChanged("To"); } }
        public TimeSpan FromTime { get { return fromTime; } set { fromTime = value; OnPropertyChanged("FromTime"); } }
        public TimeSpan ToTime { get { return toTime; } set { toTime = value; OnPropertyChanged("ToTime"); } }
        public Priority Priority { get { return priority; } set { priority = value; OnPropertyChanged("Priority"); } }
        public ObservableCollection<TeamTasksList> TaskRefrences { get { return taskRefrences; } set { taskRefrences = value; OnPropertyChanged("TaskRefrences"); } }
        public ObservableCollection<TeamMember> TeamMemebrs { get { return teamMemebrs; } set { teamMemebrs = value; OnPropertyChanged("TeamMemebrs"); } }

        /// <summary>
        /// Who the task went to, each with progress, rating and state.
        /// </summary>
        public async Task LoadDataTaskRefrencesAsync()
        {
            var list = await new TeamMemberDS().GetUserTasksState(tid);
            TaskRefrences = new ObservableCollection<TeamTasksList>(list ?? new List<TeamTasksList>());
        }

        /// <summary>
        /// The task as the assignee uid holds it.
        /// </summary>
        public async Task LoadDataAsync()
        {
            IsBusy = true;
            var data = await new TeamMemberDS().GetUserTaskDeatail(tid, uid);
            var task = data == null ? null : data.FirstOrDefault();
            if (task != null)
            {
                TaskTitle = task.Title;
                TaskDesciption = task.Decription;
                Ameter = task.Ameter ?? 0;
                Priority = (Priority)(task.Priority ?? 0);
                if (task.From.HasValue)
                {
                    From = task.From.Value.ToLocalTime();
                    FromTime = From.TimeOfDay;
                }
                if (task.To.HasValue)
                {
                    To = task.To.Value.ToLocalTime();
                    ToTime = To.TimeOfDay;
                }
            }
            IsBusy = false;
        }

        /// <summary>
        /// The team, to pick members to add to the task.
        /// </summary>
        public async Task LoadTeamMembers()
        {
            var members = await new TeamMemberDS().GetTeamMembers();
            TeamMemebrs = members ?? new ObservableCollection<TeamMember>();
        }
    }
}
