/*
 * Lists team members for a date range that defaults to the current calendar month, loading them
 * through the bound ContactsViweModel's LoadMyTeamMember. Loads run when the page is constructed,
 * on pull-to-refresh, and whenever either date picker changes. The constructor sets two range
 * pairs to the month bounds: ViewMembers always loads DFrom/DTo, while the picker handlers load
 * From/To. Tapping a row opens TeamMemberProgress with that contact's values as strings. Load
 * errors appear as an alert on the root page's detail.
 */
using ImageCircle.Forms.Plugin.Abstractions;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Linq;
using System.Threading.Tasks;
using ObreRel.Helpers;
using ObreRel.Model;
using ObreRel.UiCustom;
using ObreRel.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using AsNum.XFControls;
using Plugin.Connectivity;
using Plugin.Permissions;

namespace ObreRel.View.SideMenu
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyTeamMembers : ContentPage
    {
        ToolbarItem Net;
        /// <summary>
        /// DFrom and DTo are assigned only in the constructor, so ViewMembers and pull-to-refresh
        /// keep reloading the initial month, not the picked range.
        /// </summary>
        DateTime DFrom , DTo;
        DateTime From , To;
        public MyTeamMembers()
        {
            InitializeComponent();
            var now = DateTime.Now;
            DateTime monthStart = DFrom = From = new DateTime(now.Year, now.Month, 1);
            // The month end is the first of the next month minus one day, so a 30-day month gives
            // day 1 through day 30.
            DateTime monthEnd = DTo = To = monthStart.AddMonths(1).AddDays(-1);
            // ViewMembers is async void, so construction carries on from its first await while the
            // load is still pending.
            ViewMembers();
            Net = new ToolbarItem { Text = "back", Icon = "back.png" };
            this.ToolbarItems.Add(Net);

            // Add your handler
            Net.Clicked += async (sender, e) =>
            {
                ((RootPage)(App.CustomePage ?? Application.Current.MainPage)).Detail = new NavigationPage(new TappedHomeScreen());
            };

            from.Format = "dd/MM/yyyy";
            to.Format = "dd/MM/yyyy";
            from.Date = monthStart;
            to.Date = monthEnd;
        }

        async void ViewMembers()
        {
            try
            {
                loadNotifiy.IsRunning = true;
                loadNotifiy.IsVisible = true;

                base.OnAppearing();

                var vm = this.BindingContext as ContactsViweModel;
                if (vm != null)
                {

                    vm.IsLoading = true;
                    await vm.LoadMyTeamMember(DFrom, DTo);
                    vm.IsLoading = false;
                    loadNotifiy.IsRunning = false;
                    loadNotifiy.IsVisible = false;
                }
            }
            catch (Exception exc)
            {

                // The alert goes to the Detail of App.CustomePage, or of the current MainPage when
                // CustomePage is null; either must be a RootPage or the cast throws.
                await ((RootPage)(App.CustomePage ?? Application.Current.MainPage)).Detail.DisplayAlert("Task Manager", exc.Message, "OK");
            }
        }

        void SessionsList_Refreshing(object sender, EventArgs e)
        {
            // ViewMembers is not awaited, so EndRefresh is called once the load has started, not
            // after it finishes.
            ViewMembers();
            if (SessionsList.IsRefreshing)
                SessionsList.EndRefresh();
        }

        void SessionsList_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var listView = (ListView)sender;
            // Clearing the selection leaves no highlighted row, so tapping the same contact again
            // still raises ItemTapped.
            listView.SelectedItem = null;
        }

        void SessionsList_ItemTapped(object sender, ItemTappedEventArgs e)
        {

            if (e.Item != null)
            {

                UserContact Contact = (UserContact)e.Item;
                var contactCN = Contact.Contact_DisplayName;
                var contactPos = Contact.Contact_Postion;
                var contactImage = Contact.Contact_Image;

                // These four members are read through .Value, so each must hold a value or the tap
                // throws before navigating.
                var progress = Contact.TotalProgress.Value.ToString();
                var Danger = Contact.tasksinDanger.Value.ToString();
                var numofteam = Contact.numOfTeam.Value.ToString();
                var NumberOfTask = Contact.NumberOfTasks.Value.ToString();

                // The push is not awaited, so the handler returns before the new page is shown.
                this.Navigation.PushAsync(new TeamMemberProgress(contactCN, contactPos, contactImage, Danger, progress,NumberOfTask,numofteam));

            }
        }

        protected override bool OnBackButtonPressed()
        {
            return base.OnBackButtonPressed();
        }

        async void from_DateSelected(object sender, DateChangedEventArgs e)
        {
            // From keeps the new date even when the range is rejected. For example, with From on
            // day 20 and To on day 10, an alert is shown and nothing loads; picking To as day 25
            // then loads days 20 to 25.
            From = e.NewDate;
            if (To != default(DateTime) && To < From)
            {

                await DisplayAlert("Task Manager", "your selected End Date is before the Start Date.", "ok");
            }
            else
            {
                try
                {
                    var vm = this.BindingContext as ContactsViweModel;
                    if (vm != null)
                    {
                        vm.IsLoading = true;
                        await vm.LoadMyTeamMember(From, To);
                        vm.IsLoading = false;
                        loadNotifiy.IsRunning = false;
                        loadNotifiy.IsVisible = false;
                    }
                }
                catch (Exception exc)
                {
                    await ((RootPage)(App.CustomePage ?? Application.Current.MainPage)).Detail.DisplayAlert("Task Manager", exc.Message, "OK");
                }
            }
        }

        async void to_DateSelected(object sender, DateChangedEventArgs e)
        {
            To = e.NewDate;
            // No default check is needed here, because From is always set by the constructor
            // before any date is picked.
            if (To < From)
            {
                await DisplayAlert("Task Manager", "your selected End Date is before the Start Date.", "ok");
            }
            else
            {
                try
                {
                    var vm = this.BindingContext as ContactsViweModel;
                    if (vm != null)
                    {
                        vm.IsLoading = true;
                        await vm.LoadMyTeamMember(From, To);
                        vm.IsLoading = false;
                        loadNotifiy.IsRunning = false;
                        loadNotifiy.IsVisible = false;
                    }
                }
                catch (Exception exc)
                {
                    await ((RootPage)(App.CustomePage ?? Application.Current.MainPage)).Detail.DisplayAlert("Task Manager", exc.Message, "OK");
                }
            }
        }
    }
}
