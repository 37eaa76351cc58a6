/*
 * Shows the current user's to-do items in a refreshable list and lets the user tick them done or
 * pending. Items come from a ToAndByUserTasksVM taken from the page's BindingContext, and
 * refreshing reloads them through that view model. When a checkbox changes, the user is asked to
 * confirm. With a connection the new state is sent through TeamMemberDS, and without one it is
 * written to the local SQLite store. If the server call fails or throws, the item's earlier state
 * is put back.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System;
using System.Threading.Tasks;
using ObreRel.ViewModel;
using Messier16.Forms.Controls;
using ObreRel.DataSource;
using ObreRel.Model;
using ObreRel.UiCustom;
using ObreRel.SQLite;
using Plugin.Connectivity;

namespace ObreRel.View.ToUserTaskDetails
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ToDoCurrentTaskDetailsToUser : ContentPage
    {
        /// <summary>
        /// Static, so every instance of this page shares the one SQLite data source; it is used
        /// only for offline state changes.
        /// </summary>
        static SQlLiteDataSource sql = SQlLiteDataSource.SQlLiteDataSourceTon;

        public ToDoCurrentTaskDetailsToUser()
        {

            InitializeComponent();

            ToDo();
        }


        protected override void OnAppearing()
        {
            base.OnAppearing();

            TodoList.BeginRefresh();
        }

        /// <summary>
        /// If the BindingContext is not a ToAndByUserTasksVM, nothing is loaded and the list keeps
        /// its current items.
        /// </summary>
        public async void ToDo()
        {
            try
            {

                var vm = this.BindingContext as ToAndByUserTasksVM;
                if (vm != null)
                {
                    await vm.LoadToDoTasksToUser();
                    TodoList.ItemsSource = vm.ToDoItemsToUser;
                }
            }
            catch (Exception ex)
            {
                await ((RootPage)(App.CustomePage ?? Application.Current.MainPage)).Detail.DisplayAlert("Task Manager", ex.Message, "OK");
            }
        }
        private void TodoList_Refreshing(object sender, EventArgs e)
        {
            ToDo();
            if (TodoList.IsRefreshing) TodoList.EndRefresh();
        }
        private async void OnSelection(object sender, EventArgs e)
        {
            var checkbox = (Checkbox)sender;

            var item = checkbox.BindingContext as ToDoInbox;
            // The old state is saved so the item can be restored if the server rejects the change
            // or an exception occurs.
            var old_state = item.State;
            var old_sel = item.IsSelected;

            try
            {
                var ds = new TeamMemberDS();

                var confirmed = await ((RootPage)(App.CustomePage ?? Application.Current.MainPage)).Detail.DisplayAlert("Task Manager", $"are you sure to change todo state ?", "Yes", "No");

                // If the user declines, IsSelected is flipped back, which undoes the checkbox
                // change without touching State.
                if (confirmed)
                {

                    // The checkbox has already changed IsSelected, so its new value sets the
                    // state: unticked becomes Pending and ticked becomes Done.
                    if (!(bool)item.IsSelected)
                    {
                        item.State = (int)State.Pending;
                        item.IsSelected = false;
                    }
                    else
                    {
                        item.State = (int)State.Done;
                        item.IsSelected = true;
                    }



                    if (CrossConnectivity.Current.IsConnected)
                    {
                        await ds.UpdateTodo(item.Id, ToAndByUserTasksVM.uid, (int)item.State);

                        if (ds.fullresult.Success)
                        {
                            if (App.CustomePage != null)
                                await ((RootPage)App.CustomePage).Detail.DisplayAlert("Task Manager", ds.fullresult.ArabicMessage + "\n" + ds.fullresult.EnglishMessage, "OK");
                            else
                                await ((RootPage)(App.CustomePage ?? Application.Current.MainPage)).Detail.DisplayAlert("Task Manager", ds.fullresult.ArabicMessage + "\n" + ds.fullresult.EnglishMessage, "OK");
                        }
                        else
                        {
                            item.State = old_state;
                            // The tick is rebuilt from the saved state: a Done item is ticked
                            // again, and any other state leaves it unticked.
                            item.IsSelected = old_state == (int)State.Done;
                            await ((RootPage)(App.CustomePage ?? Application.Current.MainPage)).Detail.DisplayAlert("Task Manager", ds.fullresult.ArabicMessage + "\n" + ds.fullresult.EnglishMessage, "OK");
                        }
                    }
                    else
                    {
                        // The true argument goes with the offline update so the change is stored
                        // on the device.
                        sql.UpdateInboxTodoOffline(item.Id, (int)item.State, true);
                        await ((RootPage)(App.CustomePage ?? Application.Current.MainPage)).Detail.DisplayAlert("Task Manager", $"Your ToDo Status is Changed offline \n تم تغيير حالتك", "OK");
                    }
                }
                else
                    item.IsSelected = !item.IsSelected;
            }
            catch(Exception ex)
            {
                item.State = old_state;
                item.IsSelected = old_state == (int)State.Done;
                await ((RootPage)(App.CustomePage ?? Application.Current.MainPage)).Detail.DisplayAlert("Task Manager", ex.Message, "OK");
            }
          
        }


    }
}
