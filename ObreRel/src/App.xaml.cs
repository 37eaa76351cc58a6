/*
 * Sets up the app at launch and reacts to push notifications and network changes. The constructor
 * applies the stored user's language, subscribes to connectivity changes, picks the first page
 * from the local database and the activation flag, and registers the OneSignal received and opened
 * handlers. HandleNotificationReceived parses the payload's additionalData by ActionType, saves
 * chat messages and a Notifications row locally, and keeps the parsed ids in instance fields. On
 * Android the opened result is kept in a static field and acted on in OnStart (or OnResume),
 * while on iOS HandleNotificationOpened navigates at once from the opened notification.
 * Current_ConnectivityChanged, once connected, replays offline chats, tasks, approvals, to-dos and
 * ratings to the server one category after another.
 */
using Com.OneSignal;
using Com.OneSignal.Abstractions;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Plugin.Connectivity;
using Plugin.Connectivity.Abstractions;
using Plugin.Media.Abstractions;
using Plugin.Multilingual;
using Plugin.Permissions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using ObreRel.DataSource;
using ObreRel.Helper;
using ObreRel.Model;
using ObreRel.SQLite;
using ObreRel.View;
using ObreRel.View.ContactsPages;
using ObreRel.View.GroupChat;
using ObreRel.View.ToUserTaskDetails;
using ObreRel.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.Permissions.Abstractions;
using Microsoft.AspNet.SignalR.Client;

namespace ObreRel
{
    public partial class App : Application
    {
        public static TappedHomeScreen tappedHome;
        /// <summary>
        /// Receives whatever MainPage held just before the constructor assigns the first page;
        /// every navigation below casts `CustomePage ?? MainPage` to RootPage, so whichever one is
        /// non-null must be a RootPage or the cast throws.
        /// </summary>
        public static Page CustomePage;
        SQlLiteDataSource sql;
        /// <summary>
        /// Shared static caller used by the offline task upload; its fullresult reflects the last
        /// request it made, so it is read right after each post.
        /// </summary>
        public static MRestService WScaller;
        SQlLiteMobileUser sqluser;
        /// <summary>
        /// True from OnSleep until OnStart or OnResume sets it back to false.
        /// </summary>
        public static bool isSleep;
        /// <summary>
        /// Only assigned in HandleNotificationOpened on Android; OnStart reads it to decide where
        /// to navigate, then clears it.
        /// </summary>
        static OSNotificationOpenedResult results;
        /// <summary>
        /// Last notification seen by HandleNotificationReceived, or the one the iOS branch of
        /// HandleNotificationOpened was given.
        /// </summary>
        static OSNotification notifications;
        /// <summary>
        /// Filled by HandleNotificationReceived according to ActionType and copied into the stored
        /// Notifications row; a field the current ActionType does not set keeps the value an
        /// earlier notification left in it.
        /// </summary>
        int IdFrom,IdGroup,IdTask,Iduser,IdNotifi,chatmsgid,ChatEnum;
        string fromName,Grouptitle,TaskType,icon;
        /// <summary>
        /// Message deserialized from the payload's MessageDetails for ActionTypes 0, 1 and 3.
        /// </summary>
        MessageDetials ChatMsg;
        /// <summary>
        /// Everything runs inside one try, so a failure in any step leaves the later steps,
        /// including the page choice and OneSignal setup, undone and is dropped silently.
        /// </summary>
        public App()
        {
            try
            {
                InitializeComponent();
                // Local database access shared through a static instance, used for page selection
                // and for all offline queues.
                sql = SQlLiteDataSource.SQlLiteDataSourceTon;
                WScaller = new MRestService();
                sqluser = Utilities.SQlLiteMobileUser;
                
                // The language is applied only when a stored user exists; with no user the
                // resource culture is left as it was.
                if (sqluser != null)
                {
                    if (String.IsNullOrEmpty(sqluser.Language))
                    {
                        // An empty stored language falls back to "en" on the in-memory user
                        // object; nothing here writes it back to the database.
                        sqluser.Language = "en";
                        CrossMultilingual.Current.CurrentCultureInfo = new CultureInfo("en");
                        CrossMultilingual.Current.GetCultureInfo("en");
                        // Pointing AppResources at the same culture makes localized resource
                        // strings follow the chosen language.
                        AppResources.Culture = CrossMultilingual.Current.CurrentCultureInfo;
                    }
                    else
                    {
                        CrossMultilingual.Current.CurrentCultureInfo = new CultureInfo(sqluser.Language);
                        CrossMultilingual.Current.GetCultureInfo(sqluser.Language);
                        AppResources.Culture = CrossMultilingual.Current.CurrentCultureInfo;
                    }
                }
                // Subscribed before the first page is chosen, so every later network change
                // triggers Current_ConnectivityChanged for the lifetime of this App.
                CrossConnectivity.Current.ConnectivityChanged += Current_ConnectivityChanged;
                // EmptyData true shows MainPage; stored data with IsActivated false shows
                // ActivationPage("1"); stored data with IsActivated true shows RootPage, the page
                // type that all notification and connectivity navigation casts to.
                if (sql.EmptyData())
                {
                    CustomePage = MainPage;
                    MainPage = new MainPage();
                }
                else if (!sql.EmptyData() && !Utilities.SQlLiteMobileUser.IsActivated)
                {
                    CustomePage = MainPage;
                    MainPage = new ActivationPage("1");                   
                }
                else if(!sql.EmptyData() && Utilities.SQlLiteMobileUser.IsActivated)
                {
                    CustomePage = MainPage;
                    MainPage = new RootPage();
                }
                else
                {
                    CustomePage = MainPage;
                    MainPage = new MainPage();
                }

                // Registers both handlers and shows a system notification even while the app is in
                // the foreground; the received handler always runs before the opened handler for
                // the same notification.
                OneSignal.Current.StartInit("YOUR_ONESIGNAL_APP_ID").HandleNotificationReceived(HandleNotificationReceived).InFocusDisplaying(OSInFocusDisplayOption.Notification).HandleNotificationOpened(HandleNotificationOpened).EndInit();



            }
            catch (Exception ex)
            {
            }
          

        }
        /// <summary>
        /// Declared async void, so callers cannot await it and any exception from SeenStateChat is
        /// not seen by the caller; note its arguments reach SeenStateChat as (msgID, fromID, toID),
        /// not in this method's own parameter order.
        /// </summary>
        public async void DBSeenStat(int msgID,int toID,int fromID)
        {
            ChatDS chatDS = new ChatDS();
      
            await chatDS.SeenStateChat(msgID,fromID,toID, MSGState.Recivied);
        }
        /// <summary>
        /// Checks the camera permission, shows a rationale alert when the platform asks for one,
        /// requests the permission, and alerts on any final status other than Granted or Unknown;
        /// alerts go through the RootPage Detail, so this needs RootPage to be the current page.
        /// </summary>
        public async void Permissions()
        {
            var status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Camera);
            if (status != Plugin.Permissions.Abstractions.PermissionStatus.Granted)
            {
                if (await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Permission.Camera))
                {
                    await ((RootPage)(CustomePage ?? Application.Current.MainPage)).Detail.DisplayAlert("Need Camera", "you will need that Camera", "OK");
                }
                var results = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Camera);
                // The request returns a dictionary keyed by permission, so the camera entry
                // replaces the first status checked.
                status = results[Permission.Camera];
            }
            if (status == Plugin.Permissions.Abstractions.PermissionStatus.Granted)
            {

            }
            else if (status != Plugin.Permissions.Abstractions.PermissionStatus.Unknown)
            {
                await ((RootPage)(CustomePage ?? Application.Current.MainPage)).Detail.DisplayAlert("Camera Denied", "Can not continue, try again.", "OK");
            }
            
        }
        /// <summary>
        /// App Center starts before anything else so analytics and crash reporting cover the rest
        /// of start-up; then a notification the user opened on Android, stored in results, is
        /// turned into navigation.
        /// </summary>
        protected override void OnStart()
        {
           AppCenter.Start("android=YOUR_ANDROID_APP_SECRET;ios=YOUR_IOS_APP_SECRET;",
                                      typeof(Analytics), typeof(Crashes));
            // Handle when your app starts
            try
            {
                TeamMemberDS teamMemberDS = new TeamMemberDS();
                isSleep = false;
                if (results != null)
                {
                    var additionalData = results.notification.payload.additionalData;
                    var message = results.notification.payload.body;
                    var actionType = results.notification.payload.additionalData;
                    var actionID = results.action.actionID;
                    // Keeps the raw payload in Application properties under "payload" for code
                    // elsewhere to read.
                    Application.Current.Properties["payload"] = results.notification.payload;

                    Debug.WriteLine("Notification opened with text: " + message);
                    string type = results.notification.payload.additionalData["ActionType"].ToString();
                    // Marks the notification seen both locally and on the server by the panel id
                    // read from this opened result.
                    IdNotifi = int.Parse(results.notification.payload.additionalData["NotificationPanelID"].ToString());
                    sql.UpdateNotificationState(IdNotifi, NotificationState.Seen, "#70C0C0C0");
                    teamMemberDS.ChangeNotificationsState(IdNotifi, NotificationState.Seen);
                    // An ActionType of "-1" or empty stops here, after the seen marking but with
                    // no navigation.
                    if (!type.Equals("-1") && !string.IsNullOrEmpty(type))
                    {
                        // ActionType "0" opens a private ChatPage for the sender Id and FromName;
                        // missing keys or non-numeric ids throw and are swallowed by the catch
                        // below, so nothing is pushed.
                        if (type.Equals("0"))
                        {
                            int NotificationPanelID = int.Parse(results.notification.payload.additionalData["NotificationPanelID"].ToString());
                            // PushAsync calls in this method are not awaited, so navigation
                            // completes after OnStart has returned.
                            int Id = int.Parse(results.notification.payload.additionalData["Id"].ToString());
                            string FromName = results.notification.payload.additionalData["FromName"].ToString();
                          
                            ((RootPage)(CustomePage ?? Application.Current.MainPage)).Detail.Navigation.PushAsync(new ChatPage(Id, FromName));


                        }
                        else if (type.Equals("1"))
                        {
                            int NotificationPanelID = int.Parse(results.notification.payload.additionalData["NotificationPanelID"].ToString());
                            // ActionType "1" opens GroupChatPage with the group id and title from
                            // the payload.
                            int GroupId = int.Parse(results.notification.payload.additionalData["GroupId"].ToString());
                            string Grouptitle = results.notification.payload.additionalData["GroupTitle"].ToString();
                            ((RootPage)(CustomePage ?? Application.Current.MainPage)).Detail.Navigation.PushAsync(new GroupChatPage(GroupId, Grouptitle));

                        }
                        else if (type.Equals("2"))
                        {
                            int NotificationPanelID = int.Parse(results.notification.payload.additionalData["NotificationPanelID"].ToString());
                            string TaskType = results.notification.payload.additionalData["TaskType"].ToString();
                            int TaskId = int.Parse(results.notification.payload.additionalData["TaskId"].ToString());
                            int UserId = int.Parse(results.notification.payload.additionalData["UserId"].ToString());
                          
                            // ActionType "2": the task id goes into a static view-model field
                            // before the page is created; TaskType "1" uses the payload's UserId,
                            // TaskType "2" uses the signed-in account's Accid, and any other
                            // TaskType sets tid but pushes nothing.
                            ToAndByUserTasksVM.tid = TaskId;
                            if (TaskType.Equals("1"))
                            {
                                ToAndByUserTasksVM.uid = UserId;
                                ((RootPage)(CustomePage ?? Application.Current.MainPage)).Detail.Navigation.PushAsync(new TeamMemberTaskDetailsTabs());
                            }
                            else if (TaskType.Equals("2"))
                            {
                                ToAndByUserTasksVM.uid = Utilities.SQlLiteMobileUser.Accid;
                                ((RootPage)(CustomePage ?? Application.Current.MainPage)).Detail.Navigation.PushAsync(new ToUserTaskDetailsTabs());

                            }
                        }
                        else if (type.Equals("3"))
                        {
                            int NotificationPanelID = int.Parse(results.notification.payload.additionalData["NotificationPanelID"].ToString());
                            string TaskType = results.notification.payload.additionalData["TaskType"].ToString();
                            int TaskId = int.Parse(results.notification.payload.additionalData["TaskId"].ToString());
                            int UserId = int.Parse(results.notification.payload.additionalData["UserId"].ToString());
                            // ActionType "3" stores the task id on SignalRClient; TaskType "1"
                            // also sets the SignalR target user and opens ChatPageForTaskSent,
                            // TaskType "2" sets the task owner and opens ChatPageForTaskInbox.
                            SignalRClient.TaskID = TaskId;
                            if (TaskType.Equals("1"))
                            {
                                SignalRClient.SendToID = UserId;

                                ((RootPage)(CustomePage ?? Application.Current.MainPage)).Detail.Navigation.PushAsync(new ChatPageForTaskSent());

                            }
                            else if (TaskType.Equals("2"))
                            {
                                ToAndByUserTasksVM.TaskOwnerID = UserId;
                                ((RootPage)(CustomePage ?? Application.Current.MainPage)).Detail.Navigation.PushAsync(new ChatPageForTaskInbox());

                            }
                        }
                        else if (type.Equals("4"))
                        {
                            // ActionType "4" navigates nowhere; it only sets IdNotifi (the id
                            // marked seen above) and the icon field.
                            string idnOti = results.notification.payload.additionalData["NotificationPanelID"].ToString();
                            IdNotifi = int.Parse(idnOti);
                            icon = "iconAproved.png";

                        }

                    }

                }
            }
            catch(Exception ex)
            {
                
            }
            // Handled once: a later start or resume does not open it again.
            results = null;
        }

        /// <summary>
        /// Closes both SignalR connections before handing off to the base class; isSleep is set
        /// first so it is true even if closing fails.
        /// </summary>
        protected override void OnSleep()
        {
            // Handle when your app sleeps
            try
            {
                isSleep = true;
                SignalRClient.Connection_Closed();
                ChatGroupVM.Connection_Closed();
                base.OnSleep();
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Clears isSleep and opens a notification tapped while the app was in the background, as
        /// OnStart does; the connections closed in OnSleep are not reopened in this method.
        /// </summary>
        protected override void OnResume()
        {
            // Handle when your app resumes
            isSleep = false;
            if (results != null)
                OnStart();
            base.OnResume();
        }
        public void OnBackButtonPressed(object sender, EventArgs e)
        {

        }
       
        /// <summary>
        /// On Android the result is only stored for OnStart (or OnResume, when the app was in the
        /// background) to handle. On iOS it navigates immediately for the opened notification.
        /// </summary>
        private void HandleNotificationOpened(OSNotificationOpenedResult result)
        {
            if (Device.OS == TargetPlatform.Android)
            {
                results = result;
                return;
            }
            if (Device.OS == TargetPlatform.iOS)
            {
                try
                {
                TeamMemberDS teamMemberDS = new TeamMemberDS();
                notifications = result.notification;
                if (notifications != null)
                {
                    var additionalData = notifications.payload.additionalData;
                    var message = notifications.payload.body;
                    var actionType = notifications.payload.additionalData;
                    Application.Current.Properties["payload"] = notifications.payload;

                    Debug.WriteLine("Notification opened with text: " + message);
                    string type = notifications.payload.additionalData["ActionType"].ToString();
                    // Same seen marking as OnStart: by the opened notification's panel id.
                    IdNotifi = int.Parse(notifications.payload.additionalData["NotificationPanelID"].ToString());
                    sql.UpdateNotificationState(IdNotifi, NotificationState.Seen, "#70C0C0C0");
                    teamMemberDS.ChangeNotificationsState(IdNotifi, NotificationState.Seen);
                    if (!type.Equals("-1") && !string.IsNullOrEmpty(type))
                    {
                        // NotificationPanelID is parsed for every ActionType, so a payload
                        // without it aborts all branches through the catch.
                        int NotificationPanelID = int.Parse(notifications.payload.additionalData["NotificationPanelID"].ToString());
                        if (type.Equals("0"))
                        {

                            int Id = int.Parse(notifications.payload.additionalData["Id"].ToString());
                            string FromName = notifications.payload.additionalData["FromName"].ToString();
                         
                            ((RootPage)(CustomePage ?? Application.Current.MainPage)).Detail.Navigation.PushAsync(new ChatPage(Id, FromName));


                        }
                        else if (type.Equals("1"))
                        {

                            int GroupId = int.Parse(notifications.payload.additionalData["GroupId"].ToString());
                            string Grouptitle = notifications.payload.additionalData["GroupTitle"].ToString();
                            ((RootPage)(CustomePage ?? Application.Current.MainPage)).Detail.Navigation.PushAsync(new GroupChatPage(GroupId, Grouptitle));


                        }
                        else if (type.Equals("2"))
                        {

                            string TaskType = notifications.payload.additionalData["TaskType"].ToString();
                            int TaskId = int.Parse(notifications.payload.additionalData["TaskId"].ToString());
                            int UserId = int.Parse(notifications.payload.additionalData["UserId"].ToString());
                            // Same static-field setup as OnStart: tid first, then uid from the
                            // payload for TaskType "1" or from the signed-in account for TaskType
                            // "2".
                            ToAndByUserTasksVM.tid = TaskId;
                        

                            if (TaskType.Equals("1"))
                            {
                                ToAndByUserTasksVM.uid = UserId;
                                ((RootPage)(CustomePage ?? Application.Current.MainPage)).Detail.Navigation.PushAsync(new TeamMemberTaskDetailsTabs());
                            }
                            else if (TaskType.Equals("2"))
                            {
                                ToAndByUserTasksVM.uid = Utilities.SQlLiteMobileUser.Accid;
                                ((RootPage)(CustomePage ?? Application.Current.MainPage)).Detail.Navigation.PushAsync(new ToUserTaskDetailsTabs());

                            }
                        }
                        else if (type.Equals("3"))
                        {

                            string TaskType = notifications.payload.additionalData["TaskType"].ToString();
                            int TaskId = int.Parse(notifications.payload.additionalData["TaskId"].ToString());
                            int UserId = int.Parse(notifications.payload.additionalData["UserId"].ToString());
                            SignalRClient.TaskID = TaskId;
                            if (TaskType.Equals("1"))
                            {
                                SignalRClient.SendToID = UserId;
                                ((RootPage)(CustomePage ?? Application.Current.MainPage)).Detail.Navigation.PushAsync(new ChatPageForTaskSent());
                            }
                            else if (TaskType.Equals("2"))
                            {
                                ToAndByUserTasksVM.TaskOwnerID = UserId;
                                ((RootPage)(CustomePage ?? Application.Current.MainPage)).Detail.Navigation.PushAsync(new ChatPageForTaskInbox());

                            }
                        }
                        else if (type.Equals("4"))
                        {
                            // ActionType "4" only sets the icon here.
                            icon = "iconAproved.png";

                        }

                    }

                }
            }
            catch(Exception ex)
            {
                
            }
            }
        }
        /// <summary>
        /// Runs for every incoming notification with no try/catch, so a payload missing ActionType
        /// or NotificationDate, or holding a non-numeric id, throws out of this handler. Fields set
        /// here are read later by the opened handlers and by OnStart.
        /// </summary>
        private void HandleNotificationReceived(OSNotification notification)
        {    
            TeamMemberDS tm = new TeamMemberDS();

            var payload = notification.payload;
            var message = payload.body;
            notifications = notification;
            // Flags in Application properties that a notification has arrived.
            Application.Current.Properties["Notification"] = true;
            string type = payload.additionalData["ActionType"].ToString();
            string NotificationDate = payload.additionalData["NotificationDate"].ToString();
            DateTimeFormatInfo enUSDateTimeFormat = new CultureInfo("en-US").DateTimeFormat;
            // NotificationDate is read month-first (en-US), whatever the device's culture, with its
            // time of day.
            DateTime notificationTime = Convert.ToDateTime(NotificationDate, enUSDateTimeFormat);
 
            if (!type.Equals("-1") && !string.IsNullOrEmpty(type))
            {
                // ActionType "0" is a private chat: ChatMessagType "1" stores the message as new,
                // "3" rewrites it as a deleted-message text entry and updates the stored copy, and
                // any other value stores nothing; the row keeps this notification's panel id.
                if (type.Equals("0"))
                {
            string ChatMsgType = payload.additionalData["ChatMessagType"].ToString();
                    IdNotifi = int.Parse(payload.additionalData["NotificationPanelID"].ToString());
                    ChatEnum = int.Parse(ChatMsgType);
                    string id = payload.additionalData["Id"].ToString();
                    IdFrom = int.Parse(id);
                    fromName = payload.additionalData["FromName"].ToString();
                    icon = "notichat.png";
                    string ChatMsgId = payload.additionalData["ChatMsgId"].ToString();
                    chatmsgid = int.Parse(ChatMsgId);
                    string Msg = payload.additionalData["MessageDetails"].ToString();
                    ChatMsg = JsonConvert.DeserializeObject<MessageDetials>(Msg);
                    if (ChatMsgType.Equals("1"))
                    {
                        sql.AddMessage(ChatMsg);
                    }
                    if (ChatMsgType.Equals("3"))
                    {

                        // Clearing the image, file and task flags makes the stored row render as
                        // plain text showing the deletion marker.
                        ChatMsg.IsText = true;
                        ChatMsg.IsTask = false;
                        ChatMsg.IsImage = false;
                        ChatMsg.IsFile = false;
                        ChatMsg.Message = "⊘ This Message was deleted";
                        sql.UpdateChat(ChatMsg);


                    }
                }
                else if (type.Equals("1"))
                {
                    // ActionType "1" is a group chat message; it always stores the message and
                    // records the group id and title for the notification row.
                    string idnOti = payload.additionalData["NotificationPanelID"].ToString();
                    IdNotifi = int.Parse(idnOti);
                    string GroupId = payload.additionalData["GroupId"].ToString();
                    IdGroup = int.Parse(GroupId);
                    Grouptitle = payload.additionalData["GroupTitle"].ToString();
                    icon = "notigroup.png";
                    string ChatMsgId = payload.additionalData["ChatMsgId"].ToString();
                    chatmsgid = int.Parse(ChatMsgId);
                    string Msg = payload.additionalData["MessageDetails"].ToString();
                    ChatMsg = JsonConvert.DeserializeObject<MessageDetials>(Msg);
                    sql.AddMessage(ChatMsg);



                }
                else if (type.Equals("2"))
                {
                    // ActionType "2" is a task notification; it records ids and TaskType only and
                    // stores no chat message.
                    string id = payload.additionalData["NotificationPanelID"].ToString();
                    IdNotifi = int.Parse(id);
                    TaskType = payload.additionalData["TaskType"].ToString();
                    string TaskId = payload.additionalData["TaskId"].ToString();
                    IdTask = int.Parse(TaskId);
                    string UserId = payload.additionalData["UserId"].ToString();
                    Iduser = int.Parse(UserId);
                    icon = "newtask.png";


                }
                else if (type.Equals("3"))
                {
                    // ActionType "3" is a task chat message; it records task and user ids and
                    // stores the message like the group branch.
                    string idnOti = payload.additionalData["NotificationPanelID"].ToString();
                    IdNotifi = int.Parse(idnOti);
                    TaskType = payload.additionalData["TaskType"].ToString();
                    string TaskId = payload.additionalData["TaskId"].ToString();
                    IdTask = int.Parse(TaskId);
                    string UserId = payload.additionalData["UserId"].ToString();
                    icon = "iconteskchat.png";
                    Iduser = int.Parse(UserId);
                    string ChatMsgId = payload.additionalData["ChatMsgId"].ToString();
                    chatmsgid = int.Parse(ChatMsgId);
                    string Msg = payload.additionalData["MessageDetails"].ToString();
                    ChatMsg = JsonConvert.DeserializeObject<MessageDetials>(Msg);
                    sql.AddMessage(ChatMsg);
                }
                else if (type.Equals("4"))
                {
                    // ActionType "4" records only the panel id and the approval icon.
                    string idnOti = payload.additionalData["NotificationPanelID"].ToString();
                    IdNotifi = int.Parse(idnOti);
                    icon = "iconAproved.png";
                }

            }

            // The row is built from the instance fields, so ids for other ActionTypes keep earlier
            // values; it is stored with state Received and a fixed color.
            var notificationRow = new Notifications
            {

                ActionType = type,
                IdFrom = IdFrom,
                NotificationPanelID = IdNotifi,
                FromName = fromName,
                GroupId = IdGroup,
                GroupTitle = Grouptitle,
                TaskType = TaskType,
                TaskId = IdTask,
                UserId = Iduser,
                Message = message,
                Icon = icon,
                NotificationDate = notificationTime,
                NotificationState = NotificationState.Received,
                Color = "#80039be6"
            };
            // Called for every ActionType with the current chatmsgid field, which ActionTypes 2
            // and 4 do not set, so it carries the id of the last chat notification.
            DBSeenStat(chatmsgid,IdFrom, Utilities.SQlLiteMobileUser.Accid);
            sql.AddNotifications(notificationRow);
            // Reports Received to the server for the same panel id just stored locally.
            tm.ChangeNotificationsState(IdNotifi, NotificationState.Received);
            // Setting the display type on the notification object makes OneSignal show it as a
            // normal system notification.
            notification.displayType = OSNotification.DisplayType.Notification;
            string screen = payload.title;

        }

        private static void HandleNotification(string message, Dictionary<string, object> additionalData, bool isActive)
        {
            if (additionalData != null)
            {
                if (additionalData.ContainsKey("stacked_notifications"))
                {
                    var stackedNotifications = (List<object>)additionalData["stacked_notifications"];

                    foreach (Dictionary<string, object> notification in stackedNotifications)
                    {
                    }
                }
            }
        }
        /// <summary>
        /// Wraps a new RootPage in a NavigationPage; the constructor does not use this.
        /// </summary>
        public static Page GetMainPage()
        {
            return new NavigationPage(new RootPage());
        }

        /// <summary>
        /// Runs on every connectivity change, online or offline, and is async void, so the event
        /// raiser neither waits for it nor sees its errors. The whole body is one try: any failure
        /// ends the sync, and items already processed stay updated locally while later ones wait
        /// for the next change.
        /// </summary>
        private async void Current_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            try
            {
            // The top page's ToString, which for a page class that does not override it is its
            // full type name, is checked for the two edit-or-delete task pages; when matched, two
            // pages are popped without awaiting.
            if (((RootPage)(App.CustomePage ?? App.Current.MainPage)).Detail.Navigation.NavigationStack.LastOrDefault() != null)
            {
                if (((RootPage)(App.CustomePage ?? App.Current.MainPage)).Detail.Navigation.NavigationStack.LastOrDefault().ToString().Contains("EditOrDeleteStateTeamTask") ||
                               ((RootPage)(App.CustomePage ?? App.Current.MainPage)).Detail.Navigation.NavigationStack.LastOrDefault().ToString().Contains("EditOrDeleteStateInboxTask"))
                {
                    ((RootPage)(App.CustomePage ?? Application.Current.MainPage)).Detail.Navigation.PopAsync();
                    ((RootPage)(App.CustomePage ?? Application.Current.MainPage)).Detail.Navigation.PopAsync();
                }
            }

            // Uploading happens only on a connected event; a disconnect event only runs the page
            // check above.
            if (e.IsConnected)
            {

                TeamMemberDS teamMemberDS = new TeamMemberDS();
                ChatDS chatDS = new ChatDS();

                    // Offline chats go up in three groups, private, group and task-private, each
                    // in list order and one awaited call at a time. Voice and attachment items go
                    // through AddAttach, image and text items through AddNewMessage.
                    if (sql.GetOfflineChar(ChatType.PRV) != null)
                {
                    var chatofflines = sql.GetOfflineChar(ChatType.PRV);
                    foreach (var chat in chatofflines)
                    {
                        if (chat.MsgType == MsgType.Voice)
                        {
                            await chatDS.AddAttach(chat.Stream, chat.ChatId, chat.Value, chat.MsgType, chat.ChatTo);


                        }
                        else if (chat.MsgType == MsgType.Image)
                        {
                           ObservableCollection<MessageDetials> newslist= await chatDS.AddNewMessage(true, chat.ChatTo, ObreRel.Model.MsgType.Image, chat.Message, chat.ChatId, chat.ImgFile,null, ChatType.PRV);

                        }
                        else if (chat.MsgType == MsgType.Attachment)
                        {
                            await chatDS.AddAttach(chat.Stream, chat.ChatId, chat.Value, chat.MsgType, chat.ChatTo);

                        }
                        else if (chat.MsgType == MsgType.Text)
                        {
                           ObservableCollection<MessageDetials> newslist= await chatDS.AddNewMessage(true, chat.ChatTo, ObreRel.Model.MsgType.Text, chat.Message, chat.ChatId, "",null, ChatType.PRV);

                        }

                        // The row is marked sent and no longer offline right after the call
                        // returns; the call's result is not checked first.
                        chat.Seen = "✔";
                        chat.IsOffline = false;

                        sql.EditOfflineChat(chat);
                    }


                }
                if (sql.GetOfflineChar(ChatType.Group) != null)
                {
                    var chatofflines = sql.GetOfflineChar(ChatType.Group);
                    foreach (var chat in chatofflines)
                    {
                        if (chat.MsgType == MsgType.Voice)
                        {
                            await chatDS.AddAttach(chat.Stream, chat.ChatId, chat.Value, chat.MsgType, chat.ChatTo);


                        }
                        else if (chat.MsgType == MsgType.Image)
                        {
                           // Group messages pass -1 as the recipient, where private messages pass
                           // ChatTo.
                           ObservableCollection<MessageDetials> newslist= await chatDS.AddNewMessage(true, -1, ObreRel.Model.MsgType.Image, chat.Message, chat.ChatId, chat.ImgFile, null, ChatType.Group);

                        }
                        else if (chat.MsgType == MsgType.Attachment)
                        {
                            await chatDS.AddAttach(chat.Stream, chat.ChatId, chat.Value, chat.MsgType, chat.ChatTo);

                        }
                        else if (chat.MsgType == MsgType.Text)
                        {
                            ObservableCollection<MessageDetials> newslist = await chatDS.AddNewMessage(true, -1, ObreRel.Model.MsgType.Text, chat.Message, chat.ChatId, "",null, ChatType.Group);

                        }

                        chat.IsOffline = false;
                        chat.Seen = "✔";
                        
                        sql.EditOfflineChat(chat);
                    }
                }
                if (sql.GetOfflineChar(ChatType.TaskPRV) != null)
                {
                    var chatofflines = sql.GetOfflineChar(ChatType.TaskPRV);
                    foreach (var chat in chatofflines)
                    {
                        if (chat.MsgType == MsgType.Voice)
                        {
                            await chatDS.AddAttach(chat.Stream, chat.ChatId, chat.Value, chat.MsgType, chat.ChatTo);


                        }
                        else if (chat.MsgType == MsgType.Image)
                        {
                            // Task chats pass the stored TaskId, where private and group chats
                            // pass null.
                            ObservableCollection<MessageDetials> newslist = await chatDS.AddNewMessage(true, chat.ChatTo, ObreRel.Model.MsgType.Image, chat.Message, chat.ChatId, chat.ImgFile, chat.TaskId, ChatType.TaskPRV);

                        }
                        else if (chat.MsgType == MsgType.Attachment)
                        {
                            await chatDS.AddAttach(chat.Stream, chat.ChatId, chat.Value, chat.MsgType, chat.ChatTo);

                        }
                        else if (chat.MsgType == MsgType.Text)
                        {
                           ObservableCollection<MessageDetials> newslist = await chatDS.AddNewMessage(true, chat.ChatTo, ObreRel.Model.MsgType.Text, chat.Message, chat.ChatId, "", chat.TaskId, ChatType.TaskPRV);

                        }
                        chat.Seen = "✔";

                        chat.IsOffline = false;
                        sql.EditOfflineChat(chat);
                    }
                }

                var mylist = sql.GetOfflineTask();
                var tasklist = new List<CreatedTaskResult>();
                // Each offline task is posted to CreateTask with State fixed at 3 and
                // ComitteToList fixed at 0; the anonymous object's property names become the JSON
                // keys, so renaming them changes the request body.
                if (sql.GetOfflineTask() != null)
                {
                    List<OfflineTask> offline = sql.GetOfflineTask();
                    foreach (var task in offline)
                    {
                        // Attachments are loaded by the local task id before the post, since after
                        // a successful post the local task row is deleted.
                        var Attach = sql.GetOfflineAttachment(task.Id);
                        string requestContent = await WScaller.MakePostRequestByHttpClient("api/Company/CreateTask", MRestService.SerializeContent(
                    new
                    {


                        IsReapted = task.IsReapted,
                        TaskRepeatedPeriod = task.TaskRepeatedPeriodd,
                        EndTimeForRepeat = task.EndTimeForRepeatt,
                        OwnerId = task.OwnerIdd,
                        Title = task.Title,
                        Decription = task.Decription,
                        StartDate = task.StartDatee,
                        EndDate = task.EndDatee,
                        State = 3,
                        Priority = task.Priorityy,
                        ByOwner = task.ByOwnerr,
                        AssignToList = task.AssignToListt,
                        TodoList = task.TodoList,
                        ComitteToList = 0,
                    }));

                        // Success is read from the shared WScaller.fullresult, which the post just
                        // set; a failed post leaves the task and its attachments queued for the
                        // next connected event.
                        if (WScaller.fullresult.Success)
                        {
                            tasklist = JsonConvert.DeserializeObject<List<CreatedTaskResult>>(requestContent);


                            if (Attach != null)
                            {
                                foreach (var att in Attach)
                                {
                                    // Every attachment is uploaded against the first task in the
                                    // response; for example a response of one created task with Id
                                    // 57 sends all of this task's files to task 57. Each local
                                    // attachment row is deleted right after its upload call.
                                    WScaller.UploadFiles(att.Stream, tasklist[0].Id, att.filePath, att.Filetype);
                                    sql.DeleteOfflineAttachment(att);
                                }

                            }
                            sql.DeleteOfflineTask(task);

                        }
                        Attach = null;
                    }

                }
                // Offline approvals are sent one by one, and each local record is cleared after
                // its server call.
                if (sql.GetApprovedOffline() != null)
                {
                    var appList = sql.GetApprovedOffline().ToList();
                    foreach (var a in appList)
                    {

                        await teamMemberDS.ApprovedTasks(a.Id);
                        sql.ClearUnApprovedTasks(a);
                    }

                }
                // Sent tasks deleted offline are reported to the server by TaskId and then removed
                // locally.
                if (sql.GetDeletedTaskSentOffline() != null)
                {
                    var DelList = sql.GetDeletedTaskSentOffline().ToList();
                    foreach (var a in DelList)
                    {
                        await teamMemberDS.RemoveTaskOfOwner((int)a.TaskId);
                        sql.DeleteSentTask(a);
                    }

                }
                // Offline edits of sent tasks go to UpdateTask; a null GroupTaskType defaults to
                // Task, while a null TaskId, From, To or EndTimeForRepeat throws on the cast or
                // .Value and ends the sync. The local row is then rewritten with the same values
                // and false as its last argument.
                if (sql.GetSentOfflineDetails() != null)
                {
                    var EditTask = sql.GetSentOfflineDetails().ToList();
                    foreach (var a in EditTask)
                    {

                        await teamMemberDS.UpdateTask(a.GroupTaskType ?? GroupTaskType.Task, a.TaskId.Value, a.Title, a.Decription, a.From.Value, a.To.Value, (Priority)a.Priority, a.Repeated, a.TaskRepeatedPeriod,(DateTime)a.EndTimeForRepeat);
                        sql.EditDetailsOfflineSent(a.GroupTaskType ?? GroupTaskType.Task, a.TaskId.Value, a.Title, a.Decription, a.From.Value, a.To.Value, (int)a.Priority, a.Repeated, a.TaskRepeatedPeriod,(DateTime)a.EndTimeForRepeat, false);
                    }

                }
                // To-dos added offline to sent tasks are posted with AddToDo, then their local add
                // records are deleted.
                if (sql.GetTodoSentOfflineForAdd() != null)
                {
                    var EditTask = sql.GetTodoSentOfflineForAdd().ToList();
                    foreach (var a in EditTask)
                    {
                        await teamMemberDS.AddToDo((int)a.TaskId, a.Title);
                        sql.DeleteSentTodoForAdd(a);
                    }

                }
                // Offline to-do title edits are sent, then the local copy is saved again with
                // false as its last argument.
                if (sql.GetTodoSentOffline() != null)
                {
                    var EditTask = sql.GetTodoSentOffline().ToList();
                    foreach (var a in EditTask)
                    {
                        await teamMemberDS.EditToDo(a.Id, a.Title);
                        sql.UpdateSentTodoOffline(a.Id, a.Title, false);
                    }

                }
                // To-dos removed offline are deleted on the server by Id, then their local records
                // are removed.
                if (sql.GetDeletedTodoSentOffline() != null)
                {
                    var DelList = sql.GetDeletedTodoSentOffline().ToList();
                    foreach (var a in DelList)
                    {

                        await teamMemberDS.RemoveToDo(a.Id);
                        sql.DeleteSentTodo(a);
                    }

                }
                // Team and inbox to-do state changes both go to UpdateTodo with the same id,
                // user and state, and differ only in which local table is updated afterwards.
                if (sql.GetTodoTeamOffline() != null)
                {
                    var EditTask = sql.GetTodoTeamOffline().ToList();
                    foreach (var a in EditTask)
                    {
                        await teamMemberDS.UpdateTodo(a.Id, (int)a.UserId, (int)a.State);
                        sql.UpdateTeamTodoPerTask(a.Id, (int)a.State, false);
                    }

                }
                if (sql.GetTodoInboxOffline() != null)
                {
                    var EditTask = sql.GetTodoInboxOffline().ToList();
                    foreach (var a in EditTask)
                    {
                        await teamMemberDS.UpdateTodo(a.Id, (int)a.UserId, (int)a.State);
                        sql.UpdateInboxTodoOffline(a.Id, (int)a.State, false);
                    }

                }
                // To-dos added offline for a specific team member are posted with the task and
                // user ids, then their local records are deleted.
                if (sql.GetTodoTeamOfflineForAdd() != null)
                {
                    var EditTask = sql.GetTodoTeamOfflineForAdd().ToList();
                    foreach (var a in EditTask)
                    {
                        await teamMemberDS.AddToDoToTask((int)a.TaskId, a.Title, (int)a.UserId);
                        sql.DeleteTeamTodoForAdd(a);
                    }

                }
                // Offline rating changes go to UpdateTaskAmeterOfMemeber; each nullable Ameter, TaskId,
                // UserId and Rate must hold a value or .Value throws. The team variant passes
                // GroupTaskType to the local update and the inbox variant does not.
                if (sql.GetTeamOfflineDetails() != null)
                {
                    var TaskList = sql.GetTeamOfflineDetails().ToList();
                    foreach (var task in TaskList)
                    {
                        await teamMemberDS.UpdateTaskAmeterOfMemeber(task.GroupTaskType ?? GroupTaskType.Task, task.TaskId.Value, task.UserId.Value, (int)task.Ameter.Value, task.Rate.Value);

                        sql.EditAmeterOfflineTeam(task.GroupTaskType ?? GroupTaskType.Task, (int)task.Ameter.Value, task.TaskId.Value, task.UserId.Value, task.Rate.Value, false);
                    }

                }
                if (sql.GetInboxOfflineDetails() != null)
                {
                    var TaskList = sql.GetInboxOfflineDetails().ToList();
                    foreach (var task in TaskList)
                    {
                        await teamMemberDS.UpdateTaskAmeterOfMemeber(task.GroupTaskType ?? GroupTaskType.Task, task.TaskId.Value, task.UserId.Value, (int)task.Ameter.Value, task.Rate.Value);

                        sql.EditAmeterOfflineInbox((int)task.Ameter.Value, task.TaskId.Value, task.UserId.Value, task.Rate.Value, false);
                    }

                }
                    teamMemberDS = null;
                   chatDS = null;

            }
            }
            catch (Exception ex)
            {

            }

        }

    }
}
