/*
 * Shows the signed-in user's notifications and opens the page that each one points to. Notify
 * fills notifiList from the ToAndByUserTasksVM found in BindingContext. It runs when the page is
 * built and on pull-to-refresh. The tap and selection handlers share one flow: mark the
 * notification Seen in the local SQLite store and through TeamMemberDS, then branch on its
 * ActionType string to a chat, group chat, task details or requests page. Before opening a task
 * page they set static fields on ToAndByUserTasksVM or SignalRClient and check that the target row
 * exists locally, showing an alert instead when it doesn't.
 */
using AsNum.XFControls;
using System;
using System.Linq;
using ObreRel.DataSource;
using ObreRel.Model;
using ObreRel.SQLite;
using ObreRel.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObreRel.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotificationsPanel : ContentPage
    {
        
        /// <summary>
        /// Every method here reads and updates the local store through this one static instance
        /// rather than creating its own.
        /// </summary>
        SQlLiteDataSource sql = SQlLiteDataSource.SQlLiteDataSourceTon;

        public NotificationsPanel()
        {
            InitializeComponent();
            // Notify is async void, so the constructor returns once Notify reaches its first
            // await, and the list fills in later on its own.
            Notify();
        }
        //------------------------------------------------------ Methods -------------------------------------------------------------//

        public async void Notify()
        {
            // Shows the loading indicator, then loads and sorts notifications, but only when the
            // local store has data and the mobile user is activated; otherwise the list is left as
            // it was. The empty catch swallows any exception, so a failed load raises nothing to
            // the constructor or the refresh handler.
            try
            {
                loadNotifiy.IsRunning = true;
                loadNotifiy.IsVisible = true;
                // IsActivated is compared with true, so any value other than true skips the load.
                if (!sql.EmptyData() && Helper.Utilities.SQlLiteMobileUser.IsActivated == true)
                {
                    ToAndByUserTasksVM.UserID = Helper.Utilities.SQlLiteMobileUser.Accid;
                    // If BindingContext is unset or is another type, the as-cast gives null and
                    // nothing is fetched or shown.
                    ToAndByUserTasksVM Vm = BindingContext as ToAndByUserTasksVM;

                    if (Vm != null)
                    {
                        await Vm.GetNotifications();
                        // Sorts by NotificationState ascending, then newest first by local time.
                        // For example, two items in the same state dated 09:00 and 10:00 list the
                        // 10:00 one first. ToList takes a snapshot, so later changes to Vm.Notifi
                        // don't appear until Notify runs again.
                        notifiList.ItemsSource =
                        Vm.Notifi.OrderBy(t => t.NotificationState).ThenByDescending(t => t.NotificationDate.ToLocalTime()).ToList();

                        // The indicator is hidden only after the sorted list has been assigned.
                        loadNotifiy.IsRunning = false;
                        loadNotifiy.IsVisible = false;
                    }
                    Vm = null;
                }
            }
            catch { }
        }
   
        //------------------------------------------------------ Overrides -------------------------------------------------------------//
        protected override void OnAppearing()
        {

            // Nothing reloads here. The list is loaded in the constructor and on pull-to-refresh,
            // so coming back to this page shows the earlier results.
            base.OnAppearing();

        }

        //------------------------------------------------------ Events -------------------------------------------------------------//

        private async void notifiList_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Handles a tap by marking the item Seen and then dispatching on ActionType. An empty
            // value or "-1" only marks the item Seen. The server fetches for action 2 are wrapped
            // in their own try blocks, so a thrown fetch falls through to the locally stored copy,
            // and the navigation and alert calls in this handler are not awaited.
            if (e.Item == null)
            {
                return;
            }

            if (e.Item != null)
            {
                TeamMemberDS TM = new TeamMemberDS();
                Notifications obj = e.Item as Notifications;

                // The Seen state is written to the local store first and then passed to
                // TeamMemberDS. Both handlers pass the same colour string with it.
                sql.UpdateNotificationState(obj.NotificationPanelID, NotificationState.Seen, "#70C0C0C0");
                TM.ChangeNotificationsState(obj.NotificationPanelID, NotificationState.Seen);

                string ActionType = obj.ActionType;

                if (!string.IsNullOrEmpty(ActionType) && !ActionType.Equals("-1"))
                {
                    if (ActionType.Equals("0"))//go to chat page
                    {
                        // A missing sender id becomes 0 and is passed to ChatPage as it is.
                        var otherUserID = obj.IdFrom ?? 0;


                        var otherUserName = obj.FromName;
                        (((RootPage) (App.CustomePage ?? Xamarin.Forms.Application.Current.MainPage)).Detail)
                            .Navigation.PushAsync(new ContactsPages.ChatPage(otherUserID, otherUserName));

                    }
                    else if (ActionType.Equals("1"))//go to group chat page
                    {
                        var otherPersonID = obj.GroupId ?? 0;
                        var otherPersonName = obj.GroupTitle;
                        // A group chat opens only for a group already in the local store.
                        // Otherwise an alert is shown and the handler returns.
                        if (sql.GetGroup(otherPersonID) == null)
                        {

                            ((RootPage)(App.CustomePage ?? Xamarin.Forms.Application.Current.MainPage)).Detail.DisplayAlert("Task Manager", "This Group doesn't Exist", "ok");
                            return;

                        }


                        (((RootPage) (App.CustomePage ?? Xamarin.Forms.Application.Current.MainPage)).Detail)
                            .Navigation.PushAsync(new GroupChat.GroupChatPage(otherPersonID, otherPersonName));
                    }
                    else if (ActionType.Equals("2"))
                    {
                        string TaskType = obj.TaskType;//1=>to , 2 => by

                        // A null TaskId or UserId becomes 0. For example, TaskId 15 with a null
                        // UserId gives tID 15 and uID 0.
                        int tID = obj.TaskId == null ? 0 : (int) obj.TaskId, uID = obj.UserId == null ? 0 : (int) obj.UserId;

                        // Action 2 hands the task over through ToAndByUserTasksVM.tid and uid,
                        // which are set before the details page is pushed. Action 3 uses the
                        // SignalRClient fields instead.
                        ToAndByUserTasksVM.tid = tID;
                        if (TaskType.Equals("1"))
                        {
                            // The server fetch is awaited, so the local lookup that follows finds
                            // a task it stored; offline (it throws) the stored copy is looked up.
                            try { await TM.GetTaskOfTeamMemebrNotificatiom(uID, tID); } catch { }
                            TaskOfTeamMember objTeam = sql.GetOneTaskOfTeamMember(uID, tID);
                            // uid is assigned before the existence check, so it keeps the member
                            // id even when the alert is shown and no page opens.
                            ToAndByUserTasksVM.uid = uID;//member id
                            if (objTeam == null)
                            {

                                ((RootPage)(App.CustomePage ?? Xamarin.Forms.Application.Current.MainPage)).Detail.DisplayAlert("Task Manager", "This Task doesn't Exist", "ok");
                                return;

                            }


                            (((RootPage) (App.CustomePage ?? Xamarin.Forms.Application.Current.MainPage)).Detail)
                                .Navigation.PushAsync(new ContactsPages.TeamMemberTaskDetailsTabs());


                        }
                        else if (TaskType.Equals("2"))
                        {
                            // For TaskType "2" the task is fetched by id alone and then looked up
                            // among the current user's inbox tasks. uid is set to the signed-in
                            // account rather than to uID.
                            try { await TM.GetTaskByID(tID); } catch { }
                            TaskOfCurUser objCurUser = sql.GetOneTaskOfInboxCurUser(tID);
                            ToAndByUserTasksVM.uid = Helper.Utilities.SQlLiteMobileUser.Accid;//cur user id
                            if (objCurUser == null)
                            {

                                ((RootPage) (App.CustomePage ?? Xamarin.Forms.Application.Current.MainPage)).Detail
                                    .DisplayAlert("Task Manager", "This Task doesn't Exist", "ok");
                                return;
                            }



                            (((RootPage) (App.CustomePage ?? Xamarin.Forms.Application.Current.MainPage)).Detail)
                                .Navigation.PushAsync(new View.ToUserTaskDetails.ToUserTaskDetailsTabs());
                        }


                    }
                    else if (ActionType.Equals("3"))
                    {
                        string TaskType = obj.TaskType;//1=>to , 2 => by
                        int tID = obj.TaskId == null ? 0 : (int) obj.TaskId, uID = obj.UserId == null ? 0 : (int) obj.UserId;
                        // Action 3 makes no server fetch and only checks the local store. It
                        // records the task id on SignalRClient before branching on TaskType.
                        SignalRClient.TaskID = tID;
                        if (TaskType.Equals("1"))
                        {
                            // For TaskType "1", uID goes to SignalRClient.SendToID. For TaskType
                            // "2", uID is stored as ToAndByUserTasksVM.TaskOwnerID instead.
                            SignalRClient.SendToID = uID;
                            TaskOfTeamMember objTeam = sql.GetOneTaskOfTeamMember(uID, tID);
                            if (objTeam == null)
                            {

                                ((RootPage)(App.CustomePage ?? Xamarin.Forms.Application.Current.MainPage)).Detail.DisplayAlert("Task Manager", "This Task doesn't Exist", "ok");
                                return;

                            }


                            (((RootPage) (App.CustomePage ?? Xamarin.Forms.Application.Current.MainPage)).Detail)
                                .Navigation.PushAsync(new ContactsPages.TeamMemberTaskDetailsTabs());
                        }
                        else if (TaskType.Equals("2"))
                        {
                            ToAndByUserTasksVM.TaskOwnerID = uID;

                            TaskOfCurUser objCurUser = sql.GetOneTaskOfInboxCurUser(tID);
                            ToAndByUserTasksVM.uid = Helper.Utilities.SQlLiteMobileUser.Accid;
                            if (objCurUser == null)
                            {

                                ((RootPage) (App.CustomePage ?? Xamarin.Forms.Application.Current.MainPage)).Detail
                                    .DisplayAlert("Task Manager", "This Task doesn't Exist", "ok");
                                return;

                            }

                            (((RootPage) (App.CustomePage ?? Xamarin.Forms.Application.Current.MainPage)).Detail)
                            .Navigation.PushAsync(new View.ToUserTaskDetails.ToUserTaskDetailsTabs());

                        }
                    }
                    else if (ActionType.Equals("4"))
                    {
                        // The requests page is pushed onto this page's own navigation stack, not
                        // onto RootPage's Detail as the other actions are.
                        Navigation.PushAsync(new RequestsTasks());
                    }
                }
            }
        }

        private void notifiList_Refreshing(object sender, EventArgs e)
        {
            // Notify isn't awaited, so EndRefresh runs once Notify reaches its first await, and
            // loadNotifiy keeps showing until the new list is set.
            Notify();
            if (notifiList.IsRefreshing)
            {
                notifiList.EndRefresh();
            }
        }

        private async void notifiList_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Runs the same dispatch as notifiList_ItemTapped, with three differences. It awaits
            // every navigation and alert. It lets a thrown server fetch end the handler through
            // the outer catch. It sets the isEnabledTM or isEnabled flag from the task's RDays
            // before opening task details.
            try
            {
                // A null selection returns at once without marking anything.
                if (e.SelectedItem == null)
                {
                    return;
                }
               
                if (e.SelectedItem != null)
                {
                    TeamMemberDS TM = new TeamMemberDS();
                    Notifications obj = e.SelectedItem as Notifications;

                    // Same order as in the tap handler: the local store is updated first, then
                    // TeamMemberDS.
                    sql.UpdateNotificationState(obj.NotificationPanelID, NotificationState.Seen, "#70C0C0C0");
                    TM.ChangeNotificationsState(obj.NotificationPanelID, NotificationState.Seen);

                    string ActionType = obj.ActionType;

                    if (!string.IsNullOrEmpty(ActionType) && !ActionType.Equals("-1"))
                    {
                        if (ActionType.Equals("0"))//go to chat page
                        {
                            var OtherPersonID = obj.IdFrom ?? 0;
                   

                            var OtherPersonName = obj.FromName;
                            await (((RootPage)(App.CustomePage ?? Xamarin.Forms.Application.Current.MainPage)).Detail).Navigation.PushAsync(new ContactsPages.ChatPage(OtherPersonID, OtherPersonName));

                        }
                        else if (ActionType.Equals("1"))//go to group chat page
                        {
                            var OtherPersonID = obj.GroupId ?? 0;
                            var OtherPersonName = obj.GroupTitle;
                            // The group must already be in the local store. The alert is awaited
                            // before returning.
                            if (sql.GetGroup(OtherPersonID)==null)
                            {

                                await ((RootPage)(App.CustomePage ?? Xamarin.Forms.Application.Current.MainPage)).Detail.DisplayAlert("Task Manager", "This Group doesn't Exist", "ok");
                                return;

                            }

              
                            await (((RootPage)(App.CustomePage ?? Xamarin.Forms.Application.Current.MainPage)).Detail).Navigation.PushAsync(new GroupChat.GroupChatPage(OtherPersonID, OtherPersonName));
                        }
                        else if (ActionType.Equals("2"))
                        {
                            string TaskType = obj.TaskType;//1=>to , 2 => by

                            int tID = obj.TaskId == null ? 0 : (int)obj.TaskId,
                                uID = obj.UserId == null ? 0 : (int)obj.UserId;

                            ToAndByUserTasksVM.tid = tID;
                            if (TaskType.Equals("1"))
                            {
                                // This fetch isn't wrapped. If it throws, the outer catch ends the
                                // handler with no lookup, flag or navigation.
                                await TM.GetTaskOfTeamMemebrNotificatiom(uID, tID);
                                TaskOfTeamMember objTeam = sql.GetOneTaskOfTeamMember(uID, tID);
                                ToAndByUserTasksVM.uid = uID;//member id
                                if (objTeam == null)
                                {

                                    await ((RootPage)(App.CustomePage ?? Xamarin.Forms.Application.Current.MainPage)).Detail.DisplayAlert("Task Manager", "This Task doesn't Exist", "ok");
                                    return;

                                }

                                // An RDays value of exactly "Ended" sets isEnabledTM to false, and
                                // any other value sets it to true. For example, "3" gives true.
                                // The flag is set before the page is pushed.
                                if (objTeam.RDays.Equals("Ended"))
                                {
                                    ToAndByUserTasksVM.isEnabledTM = false;
                                }
                                else
                                {
                                    ToAndByUserTasksVM.isEnabledTM = true;
                                }
                                await (((RootPage)(App.CustomePage ?? Xamarin.Forms.Application.Current.MainPage)).Detail)
                                    .Navigation.PushAsync(new ContactsPages.TeamMemberTaskDetailsTabs());


                            }
                            else if (TaskType.Equals("2"))
                            {
                                // This fetch is also unwrapped, so a failure skips the inbox
                                // lookup and uid assignment below.
                                await TM.GetTaskByID(tID);
                                TaskOfCurUser objCurUser = sql.GetOneTaskOfInboxCurUser(tID);
                                ToAndByUserTasksVM.uid = Helper.Utilities.SQlLiteMobileUser.Accid;
                                if (objCurUser == null)
                                {

                                    await ((RootPage)(App.CustomePage ?? Xamarin.Forms.Application.Current.MainPage)).Detail
                                        .DisplayAlert("Task Manager", "This Task doesn't Exist", "ok");
                                    return;
                                }

                                // The same "Ended" rule sets ToAndByUserTasksVM.isEnabled for
                                // tasks in the current user's inbox.
                                if (objCurUser.RDays.Equals("Ended"))
                                {
                                    ToAndByUserTasksVM.isEnabled = false;
                                }
                                else
                                {
                                    ToAndByUserTasksVM.isEnabled = true;
                                }
                                await (((RootPage)(App.CustomePage ?? Xamarin.Forms.Application.Current.MainPage)).Detail)
                                    .Navigation.PushAsync(new View.ToUserTaskDetails.ToUserTaskDetailsTabs());
                            }


                        }
                        else if (ActionType.Equals("3"))
                        {
                            string TaskType = obj.TaskType;//1=>to , 2 => by
                            int tID = obj.TaskId == null ? 0 : (int)obj.TaskId,
                                uID = obj.UserId == null ? 0 : (int)obj.UserId;
                            // As in the tap handler's action 3, only local lookups happen here,
                            // and the ids are passed through SignalRClient and ToAndByUserTasksVM.
                            SignalRClient.TaskID = tID;
                            if (TaskType.Equals("1"))
                            {
                                SignalRClient.SendToID = uID;
                                TaskOfTeamMember objTeam = sql.GetOneTaskOfTeamMember(uID, tID);
                                if (objTeam == null)
                                {

                                    await ((RootPage)(App.CustomePage ?? Xamarin.Forms.Application.Current.MainPage)).Detail.DisplayAlert("Task Manager", "This Task doesn't Exist", "ok");
                                    return;

                                }


                                await (((RootPage)(App.CustomePage ?? Xamarin.Forms.Application.Current.MainPage)).Detail)
                                    .Navigation.PushAsync(new ContactsPages.TeamMemberTaskDetailsTabs());
                            }
                            else if (TaskType.Equals("2"))
                            {
                                // uID is recorded as TaskOwnerID before the inbox lookup, so it is
                                // set even when the task is missing and only the alert appears.
                                ToAndByUserTasksVM.TaskOwnerID = uID;

                                TaskOfCurUser objCurUser = sql.GetOneTaskOfInboxCurUser(tID);
                                ToAndByUserTasksVM.uid = Helper.Utilities.SQlLiteMobileUser.Accid;
                                if (objCurUser == null)
                                {

                                    await ((RootPage)(App.CustomePage ?? Xamarin.Forms.Application.Current.MainPage)).Detail
                                        .DisplayAlert("Task Manager", "This Task doesn't Exist", "ok");
                                    return;

                                }

                                await (((RootPage)(App.CustomePage ?? Xamarin.Forms.Application.Current.MainPage)).Detail)
                                    .Navigation.PushAsync(new View.ToUserTaskDetails.ToUserTaskDetailsTabs());

                            }
                        }
                        else if (ActionType.Equals("4"))
                        {
                            // Awaited push onto this page's own navigation stack, unlike the
                            // Detail pushes used by the other actions.
                            await Navigation.PushAsync(new RequestsTasks());
                        }


                    }
                }

            }
            catch (Exception ex)
            {
              
            }
        }
    }
}
