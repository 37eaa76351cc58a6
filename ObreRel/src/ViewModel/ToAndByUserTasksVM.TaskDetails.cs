using Plugin.Connectivity;
using Plugin.Media;
using Plugin.Media.Abstractions;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using ObreRel.DataSource;
using ObreRel.Helper;
using static ObreRel.Helper.Utilities;
using ObreRel.Model;
using ObreRel.View;
using Xamarin.Forms;
namespace ObreRel.ViewModel
{
    public partial class ToAndByUserTasksVM : INotifyPropertyChanged
    {
        /// <summary>
        /// Awaits the server fetch for task tid and user uid first, then reads the stored detail
        /// rows and copies the first one into the bound properties. When no row is found, elements
        /// is null, the first assignment throws, and the empty catch leaves the properties
        /// unchanged.
        /// </summary>
        public async Task LoadTaskDetails()
        {
            try
            {
                TeamMemberDS teamMemberDS = new TeamMemberDS();
                await teamMemberDS.GetUserTaskDeatail(tid, uid);
                List<TaskOfCurUser> taskDetails = null;
                // EmptyInboxTaskDetails only tells whether rows are stored; it deletes nothing, so
                // the read below finds the details the inbox sync stored.
                sql.EmptyInboxTaskDetails(tid, uid);
                taskDetails = sql.GetInboxTaskDetails(tid, uid);
                TaskOfCurUser elements = taskDetails.FirstOrDefault();
                await Device.InvokeOnMainThreadAsync(() =>
                {
                    Id = elements.Id;
                    TaskTitle = elements.Title;
                    TaskDesciption = elements.Decription;
                    OwnerId = elements.Owner;
                    UserId = elements.UserId;
                    TaskId = elements.TaskId;
                    // A missing finish date falls back to the current time; DateTime.Now is
                    // already local, so ToLocalTime leaves it unchanged.
                    DateFinished = (elements.Finishdate ?? DateTime.Now).ToLocalTime();
                    Ameter = elements.Ameter;
                    // From and To must hold values; a null one throws InvalidOperationException,
                    // which stops the update part way and is swallowed by the catch.
                    From = elements.From.Value.ToLocalTime();
                    To = elements.To.Value.ToLocalTime();
                    taskType = elements.GroupTaskType.GetValueOrDefault();
                    // The time-of-day parts use the same local conversion, so 09:30 UTC on a UTC+2
                    // device gives FromTime 11:30.
                    FromTime = elements.From.Value.ToLocalTime().TimeOfDay;
                    ToTime = elements.To.Value.ToLocalTime().TimeOfDay;
                    SoundDescriptions = elements.SoundDescriptionsbytes;
                    // A null state stays null.
                    State = elements.State.HasValue ? (State)elements.State.Value : default(State?);
                    TaskRepeatedPeriod = elements.TaskRepeatedPeriod.HasValue ? elements.TaskRepeatedPeriod.Value : default(TaskRepeatedPeriod?);
                    Priority = elements.Priority.HasValue ? (Priority)elements.Priority.Value : default(Priority?);
                    // IsRated is nullable; both false and null give a rate of 0.
                    if (elements.IsRated == true)
                    {
                        Rate = elements.Rate;
                    }
                    else
                    {
                        Rate = 0f;
                    }
                });
            }
            catch (Exception)
            {
            }
        }

        public async Task LoadTodoItems()
        {
            TeamMemberDS teamMemberDS = new TeamMemberDS();
            try
            {
                UID = SQlLiteMobileUser.Accid;
                List<ToDoInbox> todoItems = null;
                // Cleared before loading so a reload never stacks items onto the previous ones.
                ToDoItemsToUser.Clear();
                if (sql.EmptyTodoInboxToUser(tid))
                {
                    if (CrossConnectivity.Current.IsConnected)
                    {
                        todoItems = await teamMemberDS.GetUserTaskTodoList(tid, UID);
                    }
                    else
                    {
                        await ((RootPage)App.CustomePage ?? (RootPage)Application.Current.MainPage).Detail.DisplayAlert("Task Manager", "No Internet Connections", "OK");
                        return;
                    }
                }
                else
                {
                    todoItems = sql.GetTodoInboxCurUser(tid).ToList();
                }
                await Device.InvokeOnMainThreadAsync(() =>
                {
                    if (todoItems.Count >= 0)
                    {
                        foreach (ToDoInbox item in todoItems)
                        {
                            // Each item's IsEnabled copies the view model's IsEnabled, and
                            // IsSelected is true only when the item's State equals Done, so the
                            // checkbox reflects the stored state.
                            if (IsEnabled)
                            {
                                item.IsEnabled = true;
                            }
                            else
                            {
                                item.IsEnabled = false;
                            }
                            if (item.State == (int)ObreRel.Model.State.Done)
                            {
                                item.IsSelected = true;
                            }
                            else
                            {
                                item.IsSelected = false;
                            }
                            ToDoItemsToUser.Add(item);
                        }
                        IsFull = true;
                        IsEmpty = false;
                    }
                });
            }
            catch (Exception)
            {
            }
            // Reached only when the offline return was not taken; when connected, the list is
            // fetched again on a worker thread and that request's task is not awaited, so this
            // method can finish before it does.
            await Task.Run(() =>
            {
                if (CrossConnectivity.Current.IsConnected)
                {
                    teamMemberDS.GetUserTaskTodoList(tid, UID);
                }
            });
        }

        /// <summary>
        /// Forwards task TaskID from ForWordID to the selected team members. It is async void, so
        /// each failure is caught here and shown as an alert, and IsLoading is cleared before every
        /// alert.
        /// </summary>
        public async void ApproveOfTesksNow(object obj)
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                try
                {
                    IsLoading = true;
                    if (teamMemebrsOfTask.Count == 0)
                    {
                        IsLoading = false;
                        await ((RootPage)App.CustomePage ?? (RootPage)Application.Current.MainPage).Detail.DisplayAlert("Task Manger", "Please Select at least one Employee", "ok");
                    }
                    else
                    {
                        // Builds a comma-terminated id list; members with AccId 5 and 9 give
                        // "5,9,".
                        string teams = "";
                        foreach (var t in teamMemebrsOfTask)
                        {
                            teams = teams + t.AccId.ToString() + ",";
                        }
                        // Posts the ids with ForWordID and TaskID as one serialized three-item
                        // tuple; the outcome is read afterwards from WScaller.fullresult rather
                        // than from a return value.
                        await ToAndByUserTasksVM.WScaller.MakePostRequestByHttpClient("api/Company/ForwardTask", MRestService.SerializeContent(new Tuple<int, int, string>(ForWordID, TaskID, teams)), true, true);

                        // On success the Arabic and English messages are shown and the modal page
                        // is closed; on failure the same messages are shown and the page stays
                        // open.
                        if (ToAndByUserTasksVM.WScaller.fullresult.Success)
                        {
                            string msgToShow = ToAndByUserTasksVM.WScaller.fullresult.ArabicMessage + "\n" + ToAndByUserTasksVM.WScaller.fullresult.EnglishMessage;
                            IsLoading = false;
                            await ((RootPage)App.CustomePage ?? (RootPage)Application.Current.MainPage).Detail.DisplayAlert("Task Manager", msgToShow, "OK");
                            await ((RootPage)App.CustomePage ?? (RootPage)Application.Current.MainPage).Detail.Navigation.PopModalAsync();
                        }
                        else
                        {
                            IsLoading = false;
                            await ((RootPage)App.CustomePage ?? (RootPage)Application.Current.MainPage).Detail.DisplayAlert("Task Manager", ToAndByUserTasksVM.WScaller.fullresult.ArabicMessage + "\n" + ToAndByUserTasksVM.WScaller.fullresult.EnglishMessage, "OK");
                        }
                    }
                }
                catch (Exception ex)
                {
                    IsLoading = false;
                    await ((RootPage)App.CustomePage ?? (RootPage)Application.Current.MainPage).Detail.DisplayAlert("Task Manager", ex.Message, "OK");
                }
            }
            else
            {
                await ((RootPage)App.CustomePage ?? (RootPage)Application.Current.MainPage).Detail.DisplayAlert("Task Manger", "No connection", "ok");

            }

        }

        /// <summary>
        /// Toggles a to-do item after the user confirms; obj must be a TaskOfCurUser, and a
        /// different object or a null IsSelected makes the code throw into the empty catch.
        /// </summary>
        public async void ChangeTaskStatus(object obj)
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                try
                {
                    TeamMemberDS teamMemberDS = new TeamMemberDS();
                    TaskOfCurUser todoItem = (TaskOfCurUser)obj;
                    bool sure = await ((RootPage)App.CustomePage ?? (RootPage)Application.Current.MainPage).Detail.DisplayAlert("Task Manager", "are you sure to change todo state ?", "Yes", "No");
                    if (sure)
                    {
                        // The new state comes from the selection before it is flipped. A selected
                        // item becomes Pending (unchecked), and any other item becomes Done.
                        if (todoItem.IsSelected.Value)
                        {
                            todoItem.State = (int)ObreRel.Model.State.Pending;
                        }
                        else
                        {
                            todoItem.State = (int)ObreRel.Model.State.Done;
                        }
                        todoItem.IsSelected = !todoItem.IsSelected;

                        // The server gets the item's Id, uid and the new state; the local item has
                        // already changed by now, and a message appears only when the result
                        // reports success.
                        await teamMemberDS.UpdateTodo(todoItem.Id, uid, todoItem.State.Value);
                        if (teamMemberDS.fullresult.Success)
                        {
                            // Both branches show the same alert; the second falls back to the main
                            // page's Detail because CustomePage is null there.
                            if (App.CustomePage != null)
                            {
                                await ((RootPage)App.CustomePage).Detail.DisplayAlert("Task Manager", teamMemberDS.fullresult.ArabicMessage + "\n" + teamMemberDS.fullresult.EnglishMessage, "OK");
                            }
                            else
                            {
                                await ((RootPage)App.CustomePage ?? (RootPage)Application.Current.MainPage).Detail.DisplayAlert("Task Manager", teamMemberDS.fullresult.ArabicMessage + "\n" + teamMemberDS.fullresult.EnglishMessage, "OK");
                            }

                        }
                    }
                    teamMemberDS = null;
                    todoItem = null;
                }
                catch (Exception)
                {
                }
            }
            else
            {
                await ((RootPage)App.CustomePage ?? (RootPage)Application.Current.MainPage).Detail.DisplayAlert("Task Manager", "No Internet connection", "OK");
            }


        }

    }
}
