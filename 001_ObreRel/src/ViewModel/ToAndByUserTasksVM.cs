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

namespace ObreRel.ViewModel
{
    public partial class ToAndByUserTasksVM : INotifyPropertyChanged
    {
        #region Methods

        public async Task GetOneTask()
        {
            try
            {
                TeamMemberDS teamMemberDS = new TeamMemberDS();

                    List<TasksOfCurOwner> data = null;
                    if (!sql.EmptySentTaskDetails(tid))
                    {
                        data = sql.GetSentTaskDetails(tid);
                    }
                    // If the cache holds no details for tid, data stays null and this throws; the
                    // empty catch below then leaves every property unchanged.
                    var elements = data[0];
                    State? sss = default(State?);
                    TaskRepeatedPeriod? ff = default(TaskRepeatedPeriod?);
                    Priority? fff = default(Priority?);
                    await Task.Run(() =>
                    {
                        Id = elements.Id;
                        TaskTitle = elements.Title;
                        TaskDesciption = elements.Decription;
                        OwnerId = elements.Owner;
                        UserId = elements.UserId;
                        TaskId = elements.TaskId;
                        taskType = elements.GroupTaskType ?? 0;
                        DateFinished = elements.Finishdate;
                        Ameter = elements.Ameter;
                        State = elements.State == null ? sss : (State)elements.State;
                        TaskRepeatedPeriod = elements.TaskRepeatedPeriod == null ? ff : (TaskRepeatedPeriod)elements.TaskRepeatedPeriod;
                        Priority = elements.Priority == null ? fff : (Priority)elements.Priority;
                        Repeated = elements.Repeated ?? false;
                        // From and To are assumed non-null; a null value throws here and abandons
                        // the assignments that follow.
                        From = elements.From.Value.ToLocalTime();
                        To = elements.To.Value.ToLocalTime();
                        FromTime = elements.From.Value.ToLocalTime().TimeOfDay;
                        ToTime = elements.To.Value.ToLocalTime().TimeOfDay;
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



        async Task GetOwnerTasks(string folter)
        {
            try
            {
                TeamMemberDS teamMemberDS = new TeamMemberDS();
                Filter = folter;
                var listsInfo = TasksListOwner.Count;
                List<TasksOfCurOwner> data = null;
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



        async Task GetMyTask()
        {
            try
            {
                TeamMemberDS teamMemberDS = new TeamMemberDS();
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
                    data = data.ToList();
                    foreach (var g in data)
                    {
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
                        teamMemberDS.GetNotificationPanel();
                    }
                });
            }
            catch (Exception)
            {

            }
        }
        #endregion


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


                    TasksListOwner = new ObservableCollection<TasksOfCurOwner>(TasksListOwner.OrderByDescending(t => t.From).ToList());
                    newListOwner = TasksListOwner.OrderByDescending(t => t.From).ToList();
                }
                else if (Sort.Equals("Progress"))
                {

                    // Progress is taken from Ameter, largest first.
                    TasksListOwner = new ObservableCollection<TasksOfCurOwner>(TasksListOwner.OrderByDescending(t => t.Ameter).ToList());
                    newListOwner = TasksListOwner.OrderByDescending(t => t.Ameter).ToList();
                }
            }
            catch (Exception)
            {

            }
        }
    }
}
