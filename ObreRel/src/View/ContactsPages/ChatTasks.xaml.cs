/*
 * Shows a chat contact's task list on a Xamarin.Forms page. The constructor stores the given tasks
 * and contact id, sets SignalRClient.SendToID to that contact, then calls MemberTask. MemberTask
 * binds the stored list only when local data exists, the signed-in user is activated and the
 * page's BindingContext is a SignalRClient. Pull-to-refresh runs the same check again on the same
 * list.
 */
using ObreRel.Helper;
using ObreRel.Model;
using ObreRel.UiCustom;
using ObreRel.ViewModel;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ObreRel.SQLite;

namespace ObreRel.View.ContactsPages
{
    // Inside the namespace, so that SQlLiteMobileUser names the signed-in user, not the ObreRel.SQLite type.
    using static ObreRel.Helper.Utilities;
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChatTasks : ContentPage
    {
        SQlLiteDataSource sql = SQlLiteDataSource.SQlLiteDataSourceTon;

        int memberID;
        ToolbarItem CreateNewTask;
        List<TaskOfTeamMember> memberTasks;
        public ChatTasks(List<TaskOfTeamMember>tasks,int contactid)
        {
            InitializeComponent();
            sql = SQlLiteDataSource.SQlLiteDataSourceTon;
            memberID = contactid;
            // SendToID is static, so this contact id stays set for every SignalRClient user after
            // the page closes.
            SignalRClient.SendToID = contactid;
            memberTasks = tasks;
            MemberTask();
        }

        private void ToTaskListView_Refreshing(object sender, EventArgs e)
        {
            // MemberTask contains no await, so it finishes before EndRefresh runs.
            MemberTask();
            if (ToTaskListView.IsRefreshing)
            {
                ToTaskListView.EndRefresh();
            }
        }

        public async void MemberTask()
        {
            try
            {
                loadNotifiy.IsRunning = true;
                loadNotifiy.IsVisible = true;
                // If any check fails, the list and the loading indicator are left as they were.
                if (!sql.EmptyData() && SQlLiteMobileUser.IsActivated && BindingContext is SignalRClient)
                {
                    ToTaskListView.ItemsSource = memberTasks;
                    loadNotifiy.IsRunning = false;
                    loadNotifiy.IsVisible = false;
                }
            }
            catch (Exception ex)
            {
                // Hides the indicator before showing the exception message.
                loadNotifiy.IsRunning = false;
                loadNotifiy.IsVisible = false;
                Toast.LongMessage(ex.Message);
            }
        }
    }
}
