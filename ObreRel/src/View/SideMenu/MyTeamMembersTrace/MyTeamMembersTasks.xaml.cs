/*
 * A team-members task page that loads tasks into a pull-to-refresh list and lets the user re-sort
 * them. Showing the page starts a refresh, whose handler calls MemberTask; MemberTask checks the
 * local store and the signed-in user, loads tasks through the ToAndByUserTasksVM binding context
 * and binds them to the list. Picking a sort label stores it on the view model and reloads the
 * list sorted.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ObreRel.ViewModel;
using ObreRel.Helpers;
using System.Threading.Tasks;
using ObreRel.SQLite;

namespace ObreRel.View.SideMenu.MyTeamMembersTrace
{
    // Inside the namespace, so that SQlLiteMobileUser names the signed-in user, not the ObreRel.SQLite type.
    using static ObreRel.Helper.Utilities;
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyTeamMembersTasks : ContentPage
    {
        SQlLiteDataSource sql = SQlLiteDataSource.SQlLiteDataSourceTon;
        int memberID = 0;
        ToolbarItem Net;
        public MyTeamMembersTasks()
        {


            InitializeComponent();
            TapGestureRecognizer t = new TapGestureRecognizer();
            t.Tapped += Picker_Tapped;
            // Tapping the image focuses the hidden picker, which opens its selection list.
            imgpicker.GestureRecognizers.Add(t);
            sql = SQlLiteDataSource.SQlLiteDataSourceTon;
            Net = new ToolbarItem()
            {
                Text = "back",
                Icon = "back.png"
            };
            ToolbarItems.Add(Net);

            Net.Clicked += async (sender, e) =>
            {
                ((RootPage)(App.CustomePage ?? Application.Current.MainPage)).Detail =
                     new NavigationPage(new TappedHomeScreen());
            };
            // Only the localized keys become picker items, and the chosen label text is what gets
            // passed on as Sort.
            Dictionary<string, int> Sort = new Dictionary<string, int>() { { AppResources.Priority, 0 }, 
            { AppResources.Date, 1 },{ AppResources.Progress, 2 }};
            foreach (string key in Sort.Keys)
            {
                filterPicker.Items.Add(key);

            }
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            ToTaskListView.BeginRefresh();
        }
        void ToTaskListView_Refreshing(object sender, System.EventArgs e)
        {

            // MemberTask is async void and not awaited, so EndRefresh can run before loading ends;
            // loadNotifiy shows progress meanwhile.
            MemberTask();

            if (ToTaskListView.IsRefreshing) { ToTaskListView.EndRefresh(); }
        }
        void Picker_Tapped(object sender, System.EventArgs e)
        {
            filterPicker.Focus();
        }

        async void filterPicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            var vmURP = BindingContext as ToAndByUserTasksVM;
            // SelectedIndex is -1 when nothing is selected, so the view model is not asked to
            // sort.
            if (filterPicker.SelectedIndex != -1 && vmURP != null)
            {
                // Sort is static, so the choice is shared by every ToAndByUserTasksVM instance.
                ToAndByUserTasksVM.Sort = filterPicker.Items[filterPicker.SelectedIndex];
                ToTaskListView.IsRefreshing = true;
                if (ToTaskListView.IsRefreshing) { ToTaskListView.EndRefresh(); }
                vmURP.IsLoading = true;
                await vmURP.LoadTeamMemberTasksTraceSorting();
                // Sorted results come from the static newListTrace, not from the instance property
                // used in MemberTask.
                ToTaskListView.ItemsSource = ToAndByUserTasksVM.newListTrace;
                vmURP.IsLoading = false;
            }
        }
        public async void MemberTask()
        {
            try
            {
                this.loadNotifiy.IsRunning = true;
                loadNotifiy.IsVisible = true;

                // Loading stops here when sql.EmptyData() returns true.
                if (!sql.EmptyData()) { }
                else { return; }
                if (SQlLiteMobileUser.IsActivated)
                {
                    ToAndByUserTasksVM.UserID = SQlLiteMobileUser.Accid;

                }
                else { return; }
                var vmURP = BindingContext as ToAndByUserTasksVM;
                if (vmURP != null)
                {
                    await vmURP.LoadTeamMemberTasksTrace();
                    ToTaskListView.ItemsSource = vmURP.TeamMemberTaskTrace;

                    this.loadNotifiy.IsRunning = false;
                    loadNotifiy.IsVisible = false;
                }
            }
            catch (Exception e)
            {
                // Any exception during loading is shown to the user as an alert with its message.
                await DisplayAlert("Task Manager", e.Message, "OK");
            }

        }
    }
}
