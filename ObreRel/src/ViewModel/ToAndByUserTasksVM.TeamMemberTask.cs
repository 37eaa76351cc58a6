/*
 * Handles the team-member side of the task screens in a shared view-model: opening a member's
 * task, loading its to-do list, toggling a to-do's state, saving progress or task edits, and
 * attaching a file. GoToTMTaskDetails has to run first. It stores the selected task's ids in tid,
 * uid and refid, sets screen to 1 and sets IsEnabledTM, and the other methods read these fields.
 * To-dos come from the local SQLite store (sql) when it has cached rows and from TeamMemberDS over
 * the network otherwise. Saves go to the server when connected and to local offline-edit tables
 * when not. Most failures end in empty catch blocks.
 */
using Newtonsoft.Json;
using Plugin.Connectivity;
using Plugin.Share.Abstractions;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using ObreRel.DataSource;
using ObreRel.Model;
using ObreRel.SQLite;
using ObreRel.View.ContactsPages;
using Xamarin.Forms;

namespace ObreRel.ViewModel
{
    public partial class ToAndByUserTasksVM : INotifyPropertyChanged
    {

        /// <summary>
        /// Expects a TaskOfTeamMember bound from the list. Any other type fails the cast, and the
        /// empty catch then leaves the page unopened. The task id goes to both SignalRClient.TaskID
        /// and tid, so the client and this view-model refer to the same task, and SendToID is set
        /// to the member's user id.
        /// </summary>
        public async void GoToTMTaskDetails(object obj)
        {
            try
            {

                TaskOfTeamMember task = (TaskOfTeamMember)obj;
                teamMember = task;
                SignalRClient.TaskID = tid = task.TaskId.Value;
                uid = task.UserId.Value;

                refid = task.Id;
                SignalRClient.SendToID = task.UserId.Value;


                // Screen 1 marks member-task mode. MakeMyTaskDone reads it to pick the
                // progress-save branch and, when offline, the team table.
                screen = 1;
                IsDelete = true;
                // An RDays value of "Ended" makes the task read-only. IsEnabledTM becomes false,
                // and GetToDoiemsTeam later copies that flag onto every to-do item.
                if (task.RDays.Equals("Ended"))
                {

                    IsEnabledTM = false;
                }
                else
                {
                    IsEnabledTM = true;
                }


                // The fields above are set before the push so the detail tabs find them.
                // Navigation uses the Detail page of the RootPage, and App.CustomePage is
                // preferred over the application's main page.
                await ((RootPage)(App.CustomePage ?? Application.Current.MainPage)).Detail.Navigation.PushAsync(new TeamMemberTaskDetailsTabs());

            }
            catch
            {

            }
        }
        /// <summary>
        /// Loads the to-dos for the current tid. Cached rows are used first, and the server is
        /// fetched only when the cache holds none. The collection is cleared and the empty state
        /// shown before loading, so an early exit or failure leaves the empty view.
        /// </summary>
        public async Task GetToDoiemsTeam()
        {
            try
            {
                TeamMemberDS teamMemberDS = new TeamMemberDS();
                List<ToDoTeamMembers> todoitemsteam = null;
                ToDoItemsTeamMember.Clear();
                IsEmpty = true;
                IsFull = false;
                // A true result from EmptyTodoTeam(tid) means no cached rows for this task, and
                // only then is the network path tried.
                if (!sql.EmptyTodoTeam(tid))
                {
                    todoitemsteam = sql.GetTodoTeam(tid).ToList();
                }
                else
                {
                    if (CrossConnectivity.Current.IsConnected)
                    {
                        todoitemsteam = await teamMemberDS.GetTeamMemberTaskTodoList(tid, uid);
                    }
                    else
                    {
                        // With nothing cached and no connection there is nothing to show, so the
                        // method alerts and returns with the list still empty.
                        await ((RootPage)(App.CustomePage ?? Application.Current.MainPage)).Detail.DisplayAlert("Task Manager", "No Internet Connections", "OK");
                        return;
                    }

                }
                await Device.InvokeOnMainThreadAsync(() =>
                {
                    if (todoitemsteam.Count > 0)
                    {
                        foreach (var item in todoitemsteam)
                        {
                            if (IsEnabledTM)
                            {
                                item.IsEnabled = true;
                            }
                            else
                            {
                                item.IsEnabled = false;
                            }
                            // The checkbox mirrors the stored state. An item whose State equals
                            // Done appears checked, and every other state appears unchecked.
                            if (item.State == (int)ObreRel.Model.State.Done)
                            {
                                item.IsSelected = true;
                            }
                            else
                            {
                                item.IsSelected = false;
                            }


                            ToDoItemsTeamMember.Add(item);
                        }
                        // The flags switch to the full view only when at least one item was added.
                        // Zero rows keep the empty view set above.
                        IsFull = true;
                        IsEmpty = false;
                    }
                });

                // When connected, a further server fetch for the same tid and uid starts in the
                // background after the list is shown. Its result is not used here.
                await Task.Run(() =>
                {
                    if (CrossConnectivity.Current.IsConnected)
                    {
                        teamMemberDS.GetTeamMemberTaskTodoList(tid, uid);
                    }
                });


            }
            catch
            {

            }

        }
        /// <summary>
        /// Toggles one to-do after the user confirms, and only while online. The new state comes
        /// from the current IsSelected. A selected item becomes Pending with the empty-box image,
        /// and an unselected one becomes Done with the checked image. IsSelected is then negated,
        /// and the new state is sent with the item id and uid. The model changes before the server
        /// call.
        /// </summary>
        public async void CheckBoxChanged(object obj)
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                try
                {
                    TeamMemberDS teamMemberDS = new TeamMemberDS();
                    TaskOfTeamMember todomodel = (TaskOfTeamMember)obj;
                    var changestate = await ((RootPage)(App.CustomePage ?? Application.Current.MainPage)).Detail.DisplayAlert("Task Manager", "are you sure to change todo state ?", "Yes", "No");
                    if (changestate)
                    {
                        if (todomodel.IsSelected.Value)
                        {
                            todomodel.State = (int)ObreRel.Model.State.Pending;
                            todomodel.ImgSelected = "emptyunch.png";
                        }
                        else
                        {
                            todomodel.State = (int)ObreRel.Model.State.Done;
                            todomodel.ImgSelected = "checkedbox.png";
                        }
                        todomodel.IsSelected = !todomodel.IsSelected;

                        await teamMemberDS.UpdateTodo(todomodel.Id, uid, todomodel.State.Value);
                    }
                }
                catch
                {

                }
            }
            else
            {
                await ((RootPage)(App.CustomePage ?? Application.Current.MainPage)).Detail.DisplayAlert("Task Manger", "No connection", "ok");
            }

        }
        /// <summary>
        /// Saves the current screen's changes. An "Ended" taskOfCurUser blocks saving, and a null
        /// taskOfCurUser skips that check. Screens 1 and 3 save progress (Ameter and Rate), and
        /// every other screen value saves the full task details.
        /// </summary>
        public async void MakeMyTaskDone(object obj)
        {
            try
            {
                TeamMemberDS teamMemberDS = new TeamMemberDS();
                if (taskOfCurUser != null && taskOfCurUser.RDays.Equals("Ended"))
                {
                    await ((RootPage)(App.CustomePage ?? Application.Current.MainPage)).Detail.DisplayAlert("Task Manager", "your tasks time is ended you can`t save", "OK");


                }
                else
                {
                    isLoading = true;
                    var issave = await ((RootPage)(App.CustomePage ?? Application.Current.MainPage)).Detail.DisplayAlert("Task Manager", "are you sure to save changes ?", "Yes", "No");

                    if (issave)
                    {
                        if (screen == 1 || screen == 3)
                        {
                            if (CrossConnectivity.Current.IsConnected)
                            {
                                // Ameter is sent as an int, so any fractional part is dropped.
                                await teamMemberDS.UpdateTaskAmeterOfMemeber(taskType, tid, uid, (int)Ameter.Value, Rate.Value);
                                // The local inbox row (screen 3, a task sent to me) is updated
                                // even if the server reports failure. Only a success shows a
                                // message.
                                if (screen == 3)
                                {
                                    sql.UpdateInboxTask(tid, (int)Ameter.Value);
                                    sql.UpdateTaskOfTeamMemberSave(tid, (int)Ameter.Value, uid);
                                }
                                // The update flag records that a change was saved. It is set on
                                // both the online and offline progress paths.
                                update = true;

                                if (teamMemberDS.fullresult.Success)
                                {
                                    await ((RootPage)(App.CustomePage ?? Application.Current.MainPage)).Detail.DisplayAlert("Task Manager", teamMemberDS.fullresult.ArabicMessage + "\n" + teamMemberDS.fullresult.EnglishMessage, "OK");
                                }

                            }
                            else
                            {
                                // The change is queued on the table that holds the task: the
                                // member's task (screen 1) or my inbox task (screen 3).
                                if (screen == 1)
                                    sql.EditAmeterOfflineTeam(taskType, (int)Ameter.Value, tid, uid, rate.Value, true);
                                else
                                    sql.EditAmeterOfflineInbox((int)Ameter.Value, tid, uid, rate.Value, true);
                                update = true;
                                await ((RootPage)(App.CustomePage ?? Application.Current.MainPage)).Detail.DisplayAlert("Task Manager", "Your Task Ameter is Changed offline \n تم تغيير حالتك", "OK");


                            }
                        }

                        else
                        {
                            // Combines each date with its time of day. For example, From's date at
                            // midnight plus a fromTime of 9:30 (34200 seconds) gives 09:30 on that
                            // date. Any time already on From is discarded by .Date.
                            DateTime fromtimervalue = From.Value.Date.AddSeconds(fromTime.Value.TotalSeconds);
                            DateTime totimervalue = To.Value.Date.AddSeconds(ToTime.Value.TotalSeconds);
                            if (CrossConnectivity.Current.IsConnected)
                            {
                                // Sends the title, description, the combined start and end,
                                // priority and the repetition settings for tid. On success the
                                // server's Arabic and English messages are shown together.
                                await teamMemberDS.UpdateTask(taskType, tid, TaskTitle, TaskDesciption, fromtimervalue, totimervalue, Priority.Value, Repeated, TaskRepeatedPeriod, EndRepeat.Value);


                                if (teamMemberDS.fullresult.Success)
                                {
                                    await ((RootPage)(App.CustomePage ?? Application.Current.MainPage)).Detail.DisplayAlert("Task Manager", teamMemberDS.fullresult.ArabicMessage + "\n" + teamMemberDS.fullresult.EnglishMessage, "OK");
                                }

                            }
                            else
                            {
                                // Offline detail edits are written to the local sent-task table,
                                // with the same fields as the online call.
                                sql.EditDetailsOfflineSent(taskType, tid, TaskTitle, TaskDesciption, fromtimervalue, totimervalue, (int)Priority.Value, Repeated, TaskRepeatedPeriod, EndRepeat.Value, true);

                                update = true;
                                await ((RootPage)(App.CustomePage ?? Application.Current.MainPage)).Detail.DisplayAlert("Task Manager", "Your Task  is Changed offline \n تم تغيير حالتك", "OK");


                            }
                        }

                        isLoading = false;

                    }
                }
            }
            catch
            {

            }

        }
        /// <summary>
        /// Uploads an attachment for the current tid and uid after confirmation, and only while
        /// online. obj is cast to AttatchTask and its ServerFileStram is sent. The server's
        /// combined Arabic and English message is shown whether the upload succeeds or fails.
        /// Unlike the other methods, this one uses the application's main page as RootPage
        /// directly.
        /// </summary>
        public async void AttachTaskfile(object obj)
        {
            try
            {

                TeamMemberDS teamMemberDS = new TeamMemberDS();


                if (CrossConnectivity.Current.IsConnected)
                {
                    var result = await (Application.Current.MainPage as RootPage).Detail.DisplayAlert("Task Manager", "Are your sure to save attached file ?", "Yes", "No");
                    if (result)
                    {
                        AttatchTask at = (AttatchTask)obj;
                        await teamMemberDS.AttatchTask(tid, uid, at.ServerFileStram);

                        if (teamMemberDS.fullresult.Success)
                        {
                            await (Application.Current.MainPage as RootPage).Detail.DisplayAlert("Task Manager", teamMemberDS.fullresult.ArabicMessage + "\n" + teamMemberDS.fullresult.EnglishMessage, "OK");
                        }
                        else
                        {

                            await (Application.Current.MainPage as RootPage).Detail.DisplayAlert("Task Manager", teamMemberDS.fullresult.ArabicMessage + "\n" + teamMemberDS.fullresult.EnglishMessage, "OK");
                        }

                    }

                }
                else
                {
                    await (Application.Current.MainPage as RootPage).Detail.DisplayAlert("Task Manager", "There is no Internet Connection", "OK");

                }


            }
            catch
            {

            }



        }


    }
}
