/*
 * Shows two task lists for the signed-in user: tasks addressed to the user and tasks the user
 * created, switched with the Sent and Inbox buttons. The page's binding context, a
 * ToAndByUserTasksVM, loads the data into its collections, and the page then sets them as each
 * list's ItemsSource. Static fields on that view model (UserID, update, Sort) carry state between
 * the page and the view model. On construction the page fills the sort picker and runs a
 * repeated-tasks check at most once a day, using a date kept in the local SQLite store.
 */
using Plugin.Connectivity;
using System;
using System.Collections.Generic;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using ObreRel.ViewModel;
using ObreRel.UiCustom;
using ObreRel.Helper;
using ObreRel.SQLite;
using ObreRel.DataSource;
using ObreRel.Model;
using System.Threading.Tasks;

namespace ObreRel.View
{
    // Inside the namespace, so that SQlLiteMobileUser names the signed-in user, not the ObreRel.SQLite type.
    using static ObreRel.Helper.Utilities;
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Tasks : ContentPage
    {
        public MRestService WScaller;
        /// <summary>
        /// Shared SQLite access, used both to check the signed-in user's data and to keep the date
        /// of the last successful daily check.
        /// </summary>
        SQlLiteDataSource sql = SQlLiteDataSource.SQlLiteDataSourceTon;
        public Tasks()
        {
            // Any exception during setup is caught and ignored, so the page is still created with
            // whatever setup had finished before the failure.
            try
            {
                InitializeComponent();
                WScaller = new MRestService();
                // On iOS the initial text colours match the Sent-selected state that Toyou_Clicked
                // sets: white on the highlighted button, black on the other.
                if (Device.RuntimePlatform.Equals("iOS"))
                {
                    Sent.TextColor = Color.White;
                    Inbox.TextColor = Color.Black;
                    ToTaskListView.SeparatorVisibility.Equals(false);
                    ByMeTaskListView.SeparatorVisibility.Equals(false);
                }
                // Tapping the picker image opens the filter picker through Picker_Tapped.
                TapGestureRecognizer tapGestureRecognizerOne = new TapGestureRecognizer();
                tapGestureRecognizerOne.Tapped += Picker_Tapped;
                imgpicker.GestureRecognizers.Add(tapGestureRecognizerOne);
                sql = SQlLiteDataSource.SQlLiteDataSourceTon;
                // Only the keys are used. The selected picker text, not the number, becomes the
                // sort key in filterPicker_SelectedIndexChanged. If two resource strings were
                // equal, Add would throw and the constructor's catch would end setup early.
                Dictionary<string, int> flitterWord = new Dictionary<string, int>();
                flitterWord.Add(AppResources.Priority, 0);
                flitterWord.Add(AppResources.Date, 1);
                flitterWord.Add(AppResources.Progress, 2);
                
                foreach (string type in flitterWord.Keys)
                {
                    filterPicker.Items.Add(type);
                }
                // Grouping is needed because ToTask binds this list to the view model's
                // GroupInbox.
                ToTaskListView.IsGroupingEnabled = true;
                var b = sql.GetDailyDates().ToString();
                // Daily gate. With no stored date the check runs. With a stored date it runs only
                // when that date is not today: stored yesterday runs it, stored today skips it.
                if (sql.EmptyDates())
                {
                    CheckRepeated();
                }
                else
                {
                    if (!(Convert.ToDateTime(sql.GetDailyDates().ToString()).Date == DateTime.Today))
                    {
                        CheckRepeated();
                    }
                }
            }
            catch (Exception) { }
        }


        /// <summary>
        /// Runs unawaited from the constructor. Today's date is stored only when the check
        /// succeeds, so a failed check is tried again the next time the page is built. Stored dates
        /// are cleared before today's date is added.
        /// </summary>
        async void CheckRepeated()
        {
            ProfileDS p = new ProfileDS();
            await p.RepeatedTasksCheck();
            DailyDate d = new DailyDate()
            {
                Date = DateTime.Now.Date
            };
            if (p.fullresult.Success)
            {
                sql.ClearDateT();
                sql.AddDate(d);
            }
        }
        /// <summary>
        /// BeginRefresh on both lists raises their Refreshing handlers, so each appearance reloads
        /// both lists. When another screen has set the static update flag, the flag is cleared
        /// here.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            bool update = ObreRel.ViewModel.ToAndByUserTasksVM.update;
            ToTaskListView.BeginRefresh();
            ByMeTaskListView.BeginRefresh();
            if (update)
            {
                ToTaskListView.BeginRefresh();
                if (ToTaskListView.IsRefreshing)
                {
                    ObreRel.ViewModel.ToAndByUserTasksVM.update = false;
                    ToTaskListView.EndRefresh();
                }
            }
        }
        // Update to you list
        void Toyou_Clicked(object sender, EventArgs e)
        {

            // Shows the to-you list, reloads it and highlights the Sent button.
            ToTaskListView.IsVisible = true;
            ByMeTaskListView.IsVisible = false;
            ToTask();
            Sent.BackgroundColor = Color.FromHex("#2196F3");
            Inbox.BackgroundColor = Color.FromHex("#e3e4e5");
            if (Device.RuntimePlatform.Equals("iOS"))
            {
                Sent.TextColor = Color.White;
                Inbox.TextColor = Color.Black;
            }
        }
        // Update by me list
        void ByMe_Clicked(object sender, EventArgs e)
        {
            // Shows the by-me list, reloads it and highlights the Inbox button.
            ToTaskListView.IsVisible = false;
            ByMeTaskListView.IsVisible = true;
            FromTask();
            Inbox.BackgroundColor = Color.FromHex("#2196F3");
            Sent.BackgroundColor = Color.FromHex("#e3e4e5");
            if (Device.RuntimePlatform.Equals("iOS"))
            {
                Sent.TextColor = Color.Black;
                Inbox.TextColor = Color.White;
            }
        }

        /// <summary>
        /// ToTask is not awaited, so EndRefresh runs as soon as ToTask first yields. The list
        /// receives its ItemsSource later, when the load completes.
        /// </summary>
        private void ToTaskListView_Refreshing(object sender, EventArgs e)
        {
            ToTask();
            if (ToTaskListView.IsRefreshing)
            {
                ToTaskListView.EndRefresh();
              
            }
                
        }

        private void ByMeTaskListView_Refreshing(object sender, EventArgs e)
        {
            FromTask();
            if (ByMeTaskListView.IsRefreshing)
            {
                ByMeTaskListView.EndRefresh();
              
            }
               
        }

        /// <summary>
        /// Unlike ToTask, this load has no connectivity check. The spinner is hidden whether the
        /// load succeeds, is skipped or throws.
        /// </summary>
        public async void FromTask()
        {
            loadNotifiy.IsVisible = true;
            try
            {
                // Loads only when the local store has data and the signed-in user is activated.
                if (!((sql.EmptyData()) || (!SQlLiteMobileUser.IsActivated)))
                {
                    // The static UserID must be set before loading so the view model queries this
                    // account.
                    ObreRel.ViewModel.ToAndByUserTasksVM.UserID = SQlLiteMobileUser.Accid;
                    var vm = this.BindingContext as ToAndByUserTasksVM;
                    if (vm != null)
                    {
                        vm.IsLoading = true;
                        // Passes empty search text; SearchBar_TextChanged passes the typed text to
                        // the same method.
                        await vm.LoadTasksByUser("");
                        ByMeTaskListView.ItemsSource = vm.TasksListOwner;
                    }
                }
                loadNotifiy.IsRunning = false;
                loadNotifiy.IsVisible = false;
            }
            catch (Exception ex)
            {
                loadNotifiy.IsRunning = false;
                loadNotifiy.IsVisible = false;
            }

        }
        public async void ToTask()
        {
            // Without a connection, no load is attempted and an alert is shown instead.
            if ((CrossConnectivity.Current.IsConnected))
            {
                #region ViewModel

                try
                {
                    if (!(sql.EmptyData() || (!SQlLiteMobileUser.IsActivated)))
                    {
                        ObreRel.ViewModel.ToAndByUserTasksVM.UserID = SQlLiteMobileUser.Accid;
                        var vm = this.BindingContext as ToAndByUserTasksVM;
                        if (vm != null)
                        {
                            await vm.LoadTasksForCurUser("");
                            ToTaskListView.ItemsSource = vm.GroupInbox;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Load errors are shown to the user as a long toast.
                    Toast.LongMessage(ex.Message);
                }

                #endregion
            }
            else
            {
                await DisplayAlert("Task Manger", "No connection", "ok");
            }

        }

        void Picker_Tapped(object sender, System.EventArgs e)
        {
            filterPicker.Focus();
        }

        /// <summary>
        /// SelectedIndex is -1 when nothing is selected, and then nothing happens.
        /// </summary>
        private async void filterPicker_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            var vm = this.BindingContext as ToAndByUserTasksVM;
            if (filterPicker.SelectedIndex != -1 && vm != null)
            {
                // The picker's display text is stored as the static sort key that the sorting
                // loads read.
                ToAndByUserTasksVM.Sort = filterPicker.Items[filterPicker.SelectedIndex];
                ToTaskListView.IsRefreshing = true;
                if (ToTaskListView.IsRefreshing)
                {
                    ToTaskListView.EndRefresh();
                    
                }
                ByMeTaskListView.IsRefreshing = true;
                if (ByMeTaskListView.IsRefreshing)
                {
                    ByMeTaskListView.EndRefresh();
                    
                }
                vm.IsLoading =true;
                // The two sorted loads run one after the other. Their results come from the static
                // newList and newListOwner, not from the collections that the unsorted loads fill.
                await vm.LoadTasksForCurUserBySorting();
                await vm.LoadTasksByUserSort();
                ByMeTaskListView.ItemsSource = ToAndByUserTasksVM.newListOwner;
                ToTaskListView.ItemsSource = ToAndByUserTasksVM.newList;
                vm.IsLoading = false;

            }

        }
        private void ToTaskListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {

        }

        /// <summary>
        /// Every text change reloads both lists with the typed text as the filter.
        /// </summary>
        async private void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            var vm = this.BindingContext as ToAndByUserTasksVM;
            if (vm != null)
            {
                vm.IsLoading = true;
                await vm.LoadTasksForCurUser(e.NewTextValue);
                await vm.LoadTasksByUser(e.NewTextValue);
                // Setting ItemsSource to null first makes the list rebind even when the view model
                // returns the same collection instance.
                ByMeTaskListView.ItemsSource = null;
                ByMeTaskListView.ItemsSource = vm.TasksListOwner;
                ToTaskListView.ItemsSource = null;
                ToTaskListView.ItemsSource = vm.GroupInbox;
                loadNotifiy.IsRunning = false;
                loadNotifiy.IsVisible = false;
            }

        }

    }
}
