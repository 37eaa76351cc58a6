/*
 * Handles attachment actions and rebuilds the task inbox for the user. Deleting an attachment asks
 * for confirmation, then removes it on the server, from the bound LoadTaskAttachment list and from
 * the local store. Opening an attachment streams it from the API into the shared audio player.
 * Opening a task's details passes its ids through static fields on ShowTaskDetialsViewModel. The
 * sort method reorders TasksList by Sort, and the load method fills TasksList, the four bucket
 * lists, InboxTaskList and GroupInbox. Alerts go through the Detail page of App.CustomePage, or of
 * MainPage when that is null, cast to RootPage.
 */
using Plugin.Connectivity;
using Plugin.SimpleAudioPlayer;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using ObreRel.DataSource;
using ObreRel.Helper;
using ObreRel.Model;
using ObreRel.View;
using Xamarin.Forms;

namespace ObreRel.ViewModel
{
    public partial class ToAndByUserTasksVM : INotifyPropertyChanged
    {
        /// <summary>
        /// obj must be an AttatchTask. With no connection it only shows an alert. The result alert
        /// joins ArabicMessage and EnglishMessage from teamMemberDS.fullresult, read after the
        /// delete has completed.
        /// </summary>
        async void DeletedFile(object obj)
        {
            if (CrossConnectivity.Current.IsConnected)
            {


                try
                {
                    // Set before the confirmation dialog, so isLoading stays true while the user
                    // decides.
                    isLoading = true;
                    var teamMemberDS = new TeamMemberDS();
                    // The attachment is deleted only if the user picks Yes.
                    var sure = await ((RootPage)(App.CustomePage ?? Application.Current.MainPage)).Detail.DisplayAlert("Task Manager", "are you sure to Delete this File ?", "Yes", "No");
                    if (sure)
                    {
                        var attach = (AttatchTask)obj;

                        // The server delete is awaited before the local removals. If it throws,
                        // the catch runs and the attachment stays in LoadTaskAttachment and in the
                        // local store.
                        await teamMemberDS.DeleteAttachments(attach.TaskAttchmentId);
                        LoadTaskAttachment.Remove(attach);
                        sql.ClearAttatchTask(attach);
                        await ((RootPage)(App.CustomePage ?? Application.Current.MainPage)).Detail.DisplayAlert("Task Manager", teamMemberDS.fullresult.ArabicMessage + "\n" + teamMemberDS.fullresult.EnglishMessage, "Yes");
                        attach = null;
                    }
                    // isLoading is reset here when no exception is thrown, else in the catch,
                    // which shows the failure.
                    isLoading = false;
                    teamMemberDS = null;


                }
                catch (Exception ex)
                {
                    isLoading = false;
                    await ((RootPage)(App.CustomePage ?? Application.Current.MainPage)).Detail.DisplayAlert("Task Manager", ex.Message, "OK");

                }
            }
            else
            {
                await ((RootPage)(App.CustomePage ?? Application.Current.MainPage)).Detail.DisplayAlert("Task Manger", "No connection", "ok");
            }

        }

        /// <summary>
        /// obj must be an AttatchTask. The URL is built as API_URL + "Uploads/Attachments" +
        /// filePath with no separator added, so filePath supplies any leading slash. The response
        /// stream goes to the shared CrossSimpleAudioPlayer instance, which loads and plays it.
        /// </summary>
        async void DowloadFile(object obj)
        {
            if (CrossConnectivity.Current.IsConnected)
            {


                try
                {
                    isLoading = true;
                    AttatchTask att = (AttatchTask)obj;
                    var url = Utilities.API_URL + "Uploads/Attachments" + att.filePath;


                    using (var client = new HttpClient())
                    {

                        // ResponseHeadersRead lets GetAsync return once the headers arrive, so the
                        // body is read as a stream rather than buffered first. Load and Play run
                        // before the stream, response and client are disposed at the end of these
                        // blocks.
                        using (var response = await client.GetAsync(url, HttpCompletionOption.ResponseHeadersRead))
                        {
                            using (var stream = await response.Content.ReadAsStreamAsync())
                            {




                                var instance = CrossSimpleAudioPlayer.Current;

                                instance.Load(stream);
                                instance.Play();
                            }
                        }
                    }
                    isLoading = false;


                }
                catch (Exception ex)
                {
                    // Any failure only resets isLoading and shows no message, unlike DeletedFile.
                    isLoading = false;

                }
            }
            else
            {
                await ((RootPage)(App.CustomePage ?? Application.Current.MainPage)).Detail.DisplayAlert("Task Manger", "No connection", "ok");
            }

        }
        /// <summary>
        /// obj must be a TeamTasksList. TaskId, UserId and Id are nullable, and .Value throws
        /// InvalidOperationException when one is null. The three static fields are set before the
        /// modal page is pushed.
        /// </summary>
        async void DetailsCommand(object obj)
        {
            var elements = (TeamTasksList)obj;
            ShowTaskDetialsViewModel.tid = elements.TaskId.Value;
            ShowTaskDetialsViewModel.uid = elements.UserId.Value;
            ShowTaskDetialsViewModel.refid = elements.Id.Value;
            await ((RootPage)(App.CustomePage ?? Application.Current.MainPage)).Detail.Navigation.PushModalAsync(new EditTaskDetailsCurUserPage());
        }

        async  void DrawerItemNewTaskCommand(object obj)
        {
            try
            {
                if (((GroupingTasks)obj).Heading.Equals("New Tasks"))
                {

                }
            }
            catch (Exception ex) { }
        }
        /// <summary>
        /// The method contains no await, so it runs synchronously. Each branch replaces TasksList
        /// with a new ObservableCollection rather than sorting it in place, and stores a second
        /// ordering in newList. Any exception, including one from a null Sort, is swallowed.
        /// </summary>
        public async Task SortTasksByDrawerCommand()
        {
            
          

            try
            {
                if (Sort.Equals("Priority"))
                {

                }
                else if (Sort.Equals("Date"))
                {
                    // OrderByDescending on the bool IsRated puts rated tasks first, then Ameter
                    // ascending, RDays as a string, then From. Example: A (rated, Ameter 80), B
                    // (unrated, 20), C (unrated, 50) sorts as A, B, C.
                    TasksList = new ObservableCollection<TaskOfCurUser>
                        (TasksList.OrderByDescending(t => t.IsRated).ThenBy(t => t.Ameter).ThenBy(t => t.RDays).ThenBy(t => t.From).ToList());   

                    // newList holds the same tasks ordered by From, latest first.
                    newList = TasksList.OrderByDescending(t => t.From).ToList();  
                }
                else if (Sort.Equals("Progress"))
                {

                    TasksList = new ObservableCollection<TaskOfCurUser>
                              (TasksList.OrderByDescending(t => t.IsRated).ThenBy(t => t.Ameter).ThenBy(t => t.RDays).ThenBy(t => t.Ameter).ToList());
                    // newList holds the tasks ordered by Ameter, highest first.
                    newList = TasksList.OrderByDescending(t => t.Ameter).ToList();  
                } 
            }
            catch (Exception ex) { }
            
            
        }


        /// <summary>
        /// folter becomes Filter. Everything is cleared first. Tasks come from the server only when
        /// the local store is empty and the device is connected. When the store is empty and
        /// offline, an alert shows and result stays null. Otherwise they come from the local store.
        /// This alert casts MainPage directly, not CustomePage.
        /// </summary>
        public async Task LoadNewResultOfMethodCurUser( string folter)
        {
            try
            {
                var teamMemberDS = new TeamMemberDS();
                Filter = folter;


                List<TaskOfCurUser> result = null;
                TasksList.Clear();
                GroupInbox.Clear();
                this.isRatedTasks.Clear();
                this.finishedTasks.Clear();
                this.newTasks.Clear();
                this.endedTasks.Clear();


                if (sql.EmptyTasksInboxToUser())
                {
                    if (!CrossConnectivity.Current.IsConnected)
                    {
                        await ((RootPage)Application.Current.MainPage).Detail.DisplayAlert(
                                                                 "Task Manager",
                                                                  "No Internet Connections",
                                                                  "OK");
                    }
                    else
                    {
                        result = await teamMemberDS.GetInboxTask(TasksList);
                    }
                }
                else
                {

                    result = sql.GetTaskOfInboxCurUser().ToList();


                }


                // GroupInbox was just cleared, so in practice this checks that result is non-null.
                if (GroupInbox.Count == 0 && result != null)
                {
                    foreach (var items in result)
                    {

                        // With no filter, each item lands in exactly one bucket, and the first
                        // match wins: rated, then Ameter >= 100, then RDays "Ended", else new.
                        // Example: unrated, Ameter 100, RDays "Ended" goes to finishedTasks, not
                        // endedTasks.
                        if (string.IsNullOrEmpty(Filter))
                        {

                            if (items.IsRated == true)
                            {
                                items.IsGroup = false;
                                this.isRatedTasks.Add(items);
                            }
                            else if (items.Ameter >= 100)
                            {
                                items.IsGroup = false;
                                this.finishedTasks.Add(items);
                            }
                            else if (items.RDays == "Ended")
                            {
                                items.IsGroup = false;
                                this.endedTasks.Add(items);
                            }
                            else
                            {
                                items.IsGroup = false;
                                this.newTasks.Add(items);
                            }

                            // Only these two seen states set SeenColor. Any other state leaves its
                            // current value.
                            if ((items.SeenState) == SeenState.AddToListSeenReciver)
                            {
                                items.SeenColor = "#000";
                            }
                            if ((items.SeenState) == SeenState.OpenDetailsSeenReciver)
                            {
                                items.SeenColor = "#35a5ff";
                            }
                            TasksList.Add(items);

                        }
                        else
                        {
                            // The match ignores case by lowering both sides. A null Title throws,
                            // and the outer catch then abandons the rest of the rebuild.
                            if ((items.Title.ToLower().Contains(Filter.ToLower())))
                            {
                                if ((items.SeenState) == SeenState.AddToListSeenReciver)
                                {
                                    items.SeenColor = "#000";
                                }
                                if ((items.SeenState) == SeenState.OpenDetailsSeenReciver)
                                {
                                    items.SeenColor = "#35a5ff";
                                }
                                TasksList.Add(items);
                            }


                        }


                    }


                    // Groups are appended to InboxTaskList in the order new, rated, finished,
                    // ended, then GroupInbox points at it. InboxTaskList is not cleared in this
                    // method, so groups add to whatever it already holds.
                    if (string.IsNullOrEmpty(Filter))
                    {
                        // restTasks refers to the same list object as newTasks, not a copy.
                        restTasks = this.newTasks;

                        GroupingTasks newGroup = new GroupingTasks(this.newTasks);
                        newGroup.Heading = AppResources.NewTasks;

                        InboxTaskList.Add(newGroup);

                        GroupingTasks ratedGroup = new GroupingTasks(this.isRatedTasks);
                        ratedGroup.Heading = AppResources.RatedTasks;

                        InboxTaskList.Add(ratedGroup);

                        GroupingTasks finishedGroup = new GroupingTasks(this.finishedTasks);
                        finishedGroup.Heading = AppResources.FinishedTasks;

                        InboxTaskList.Add(finishedGroup);


                        GroupingTasks endedGroup = new GroupingTasks(this.endedTasks);
                        endedGroup.Heading = AppResources.EndedTasks;

                        InboxTaskList.Add(endedGroup);

                        GroupInbox = InboxTaskList;



                    }
                    else
                    {
                        // With a filter, one group holds a copy of the matched TasksList, headed
                        // for example "Searching for rep.." when Filter is "rep".
                        GroupingTasks searchGroup = new GroupingTasks(this.TasksList.ToList());
                        searchGroup.Heading = "Searching for " + Filter + "..";

                        InboxTaskList.Add(searchGroup);
                        GroupInbox = InboxTaskList;
                    }
                }

                // When connected, the lambda starts another GetInboxTask on TasksList. Task.Run
                // finishes once the call is started, and exceptions thrown while starting it are
                // swallowed inside the lambda.
                await Task.Run(() =>
                {
                    try
                    {
                        if (CrossConnectivity.Current.IsConnected)
                        {
                            teamMemberDS.GetInboxTask(TasksList);
                        }
                    }
                    catch (Exception ex)
                    {

                    }
                });
                teamMemberDS = null;
                result = null;

            }
            catch (Exception ex)
            {


            }
            
        }



    }

}
