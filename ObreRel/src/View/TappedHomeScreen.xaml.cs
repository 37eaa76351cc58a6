/*
 * Builds the home screen's tabs and toolbar. It reads the unread task-notification count and the
 * unapproved-task count from the shared SQLite data source and turns a zero into an empty badge
 * text. On iOS only the tasks tab is added; on Android the contacts, tasks, groups and requests
 * tabs are added, with badges on tasks and requests. The constructor then registers the page on
 * App.tappedHome and wires toolbar buttons that push the new-task form or the notifications panel.
 * The notifications button stores false under the "Notification" application property, which
 * OnAppearing reads back.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ObreRel.SQLite;
using ObreRel.View.NewTask;
using System.Resources;
using System.Threading.Tasks;
using Plugin.Connectivity;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Permissions.Abstractions;
using Plugin.FilePicker;
using Plugin.FilePicker.Abstractions;
using Plugin.Share.Abstractions;
using Plugin.Share;
using Plugin.Badge.Abstractions;

namespace ObreRel.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TappedHomeScreen : TabbedPage
    {
        /// <summary>
        /// Singleton data source, used for the badge counts at startup and for the member code when
        /// sharing.
        /// </summary>
        SQlLiteDataSource sql = SQlLiteDataSource.SQlLiteDataSourceTon;

        /// <summary>
        /// Public statics assigned in the constructor, so they always point at the most recently
        /// built tabs; RequestsTab is assigned only on Android.
        /// </summary>
        public static Tasks TasksTab;
        public static RequestsTasks RequestsTab;

        public static bool no;

        ToolbarItem CreateNewTask;
        ToolbarItem Share;
        static ToolbarItem Notifi;
        Picker picker;
        /// <summary>
        /// Badge texts are kept as strings so that zero can become empty, e.g. 0 unread gives ""
        /// while 3 gives "3".
        /// </summary>
        public static string TaskCount;
        public static string RequestCount;

        public TappedHomeScreen()
        {
            try
            {
                TabbedPage page = new TabbedPage();
                // The count is compared as text, so only an exact "0" is blanked.
                TaskCount = sql.GetNotificationsTaskCount().ToString();
                if (TaskCount.Equals("0"))
                    TaskCount = string.Empty;

                RequestCount = sql.GetUnApprovedTasksCount().ToString();
                if (RequestCount.Equals("0"))
                    RequestCount = string.Empty;

                // Platform names are compared exactly; a platform other than iOS or Android gets
                // no tabs at all.
                if (Xamarin.Forms.Device.RuntimePlatform.Equals("iOS"))
                {
                    TasksTab = new Tasks() { Title = AppResources.Tasks, Icon = "TASKSLIST.png" };
                    TabBadge.SetBadgeText(TasksTab, TaskCount);
                    Children.Add(TasksTab);
                }
                else if (Xamarin.Forms.Device.RuntimePlatform.Equals("Android"))
                {
                    Children.Add(new MobileContacts() { Title = AppResources.Contacts });
                    TasksTab = new Tasks() { Title = AppResources.Tasks };
                    TabBadge.SetBadgeText(TasksTab, TaskCount);
                    Children.Add(TasksTab);
                    Children.Add(new ObreRel.View.GroupChat.GroupList() { Title = AppResources.Groups });
                    RequestsTab = new RequestsTasks() { Title = AppResources.RequestsTasks };
                    TabBadge.SetBadgeText(RequestsTab, RequestCount);
                    Children.Add(RequestsTab);
                }
                InitializeComponent();
                // Set only after the tabs are added, so the instance published on App already has
                // its children.
                App.tappedHome = this;
                picker = new Picker
                {
                    Title = "Color",
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                Dictionary<string, int> Sort = new Dictionary<string, int>();
                Sort.Add("Priority", 0);
                Sort.Add("Date", 1);
                Sort.Add("Title", 2);
                foreach (string sortKey in Sort.Keys)
                    picker.Items.Add(sortKey);
                CreateNewTask = new ToolbarItem()
                {
                    Text = "Add New Task",
                    Icon = "AddTask.png"
                };
                Notifi = new ToolbarItem()
                {
                    Text = "Notifications",
                    Icon = "noti_off.png"
                };
                Share = new ToolbarItem()
                {
                    Text = "Invite",
                    Icon = "ic_share_whitedp.png"
                };
                ToolbarItems.Add(CreateNewTask);
                ToolbarItems.Add(Notifi);
                // Each tap pushes a fresh AddNewTask page onto this page's navigation stack.
                CreateNewTask.Clicked += (object sender, EventArgs e1) =>
                {
                    Navigation.PushAsync(new AddNewTask());
                };

                // Opening the panel resets the icon to its off state and records false, before
                // navigation, under the key that OnAppearing checks.
                Notifi.Clicked += (object sender, EventArgs e1) =>
                {
                    Notifi.Icon = "noti_off.png";
                    Application.Current.Properties["Notification"] = false;
                    Navigation.PushAsync(new NotificationsPanel());

                };
                Share.Clicked += Share_Clicked;
                picker.SelectedIndexChanged += (object sender, EventArgs args) =>
                {
                    if (picker.SelectedIndex != -1)
                    {
                        string selectedItem = picker.Items[picker.SelectedIndex];
                    }
                };
            }
            catch (Exception e)
            {

            }
        }

        /// <summary>
        /// Builds an invitation whose text carries the MemberCode of the locally stored mobile
        /// user, and passes it to the platform share sheet.
        /// </summary>
        private void Share_Clicked(object sender, EventArgs e)
        {
            // Returns silently with nothing shared when the platform has no share support.
            if (!CrossShare.IsSupported)
                return;

            var share = CrossShare.Current;
            var message = new ShareMessage();
            message.Title = "Task Managar invitation";
            message.Text = String.Format("please use this Managar Code {0} to join our Staff", sql.GetSQlLiteMobileUser().MemberCode);
            message.Url = "https://play.google.com/store/apps/details?id=com.example.taskmanager\n\nApple Store:\nhttps://itunes.apple.com/us/app/example-task-manager/id0000000000?mt=8";
            share.Share(message);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // The key exists only after something has stored it, for example the first tap on the
            // notifications button, so the bool cast runs only then.
            if (Application.Current.Properties.ContainsKey("Notification"))
            {
                var i = (bool)Application.Current.Properties["Notification"];
            }
        }
    }
}
