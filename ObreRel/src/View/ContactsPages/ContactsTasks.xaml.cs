/*
 * Shows the tasks of one contact and offers a toolbar button that opens AddNewTask. The
 * constructor stores the contact id on the page and in the static ToAndByUserTasksVM.MemberID,
 * then loads once. Each appearance starts a list refresh, and the refresh handler reloads through
 * MemberTask.
 */
using System;
using System.Threading.Tasks;
using ObreRel.SQLite;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObreRel.View.ContactsPages
{
    // Inside the namespace, so that SQlLiteMobileUser names the signed-in user, not the ObreRel.SQLite type.
    using static ObreRel.Helper.Utilities;
   [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ContactsTasks : ContentPage
    {
        SQlLiteDataSource sql = SQlLiteDataSource.SQlLiteDataSourceTon;
        int memberID;
        private ToolbarItem CreateNewTask;
        public ContactsTasks(int contactid)
        {
            InitializeComponent();
            sql = SQlLiteDataSource.SQlLiteDataSourceTon;
            this.memberID = contactid;
            ViewModel.ToAndByUserTasksVM.MemberID = contactid;
            MemberTask();

            CreateNewTask = new ToolbarItem()
            {
                Text = "Add New Task",
                Icon = "AddTask.png"
            };
            ToolbarItems.Add(CreateNewTask);
            CreateNewTask.Clicked += delegate
            {
                Navigation.PushAsync(new NewTask.AddNewTask());
            };

        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // BeginRefresh raises the list's Refreshing event, which reloads tasks after returning
            // from pages such as AddNewTask.
            ToTaskListView.BeginRefresh();
        }


        private void ToTaskListView_Refreshing(object sender, EventArgs e)
        {
            MemberTask();

            // MemberTask is not awaited, so this runs when loading reaches its first await, not
            // after the list is filled.
            if (ToTaskListView.IsRefreshing) ToTaskListView.EndRefresh();
        }

        public async void MemberTask()
        {

            try
            {
               

                // Nothing loads while local data is empty or the user is not activated, so the
                // list keeps its old items.
                if (!sql.EmptyData() && SQlLiteMobileUser.IsActivated)
                {
                    ViewModel.ToAndByUserTasksVM.UserID = SQlLiteMobileUser.Accid;


                    ViewModel.ToAndByUserTasksVM HomeVM = this.BindingContext as ViewModel.ToAndByUserTasksVM;
                    if (HomeVM != null)
                    {
                        HomeVM.contactsTasks = this;
                        await HomeVM.LoadTeamMemberTasks(memberID);
                        // Clearing ItemsSource first makes the list rebind even if the same
                        // collection comes back.
                        ToTaskListView.ItemsSource = null;
                        ToTaskListView.ItemsSource = HomeVM.TeamMemberTaskList;

                    }
                    HomeVM = null;
                }

            }
            catch (Exception ex)
            {
                await DisplayAlert("Task Manager", ex.Message, "OK");

            }
        }
    }
}
