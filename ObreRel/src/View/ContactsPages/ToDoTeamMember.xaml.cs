using Messier16.Forms.Controls;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Plugin.Connectivity;
using ObreRel.DataSource;
using ObreRel.Helper;
using ObreRel.Model;
using ObreRel.UiCustom;
using ObreRel.SQLite;
using ObreRel.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObreRel.View.ContactsPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ToDoTeamMember : ContentPage
    {
        public static bool List = false;
        public static bool Lable = false;
        /// <summary>
        /// Shared SQLite singleton, used here only to record to-do state changes made offline.
        /// </summary>
        private static SQlLiteDataSource sql = SQlLiteDataSource.SQlLiteDataSourceTon;

        public ToDoTeamMember()
        {
            InitializeComponent();
            // On iOS the bordered to-do container is hidden and the plain stack is shown in its
            // place.
            if (Device.OS == TargetPlatform.iOS)
            {
                borderTodo.IsVisible = false;
                stack.IsVisible = true;
            }
            ToDo();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Puts the list into its refreshing state each time the page appears, so the refresh
            // path reloads the items.
            TodoList.BeginRefresh();
        }

        public async void ToDo()
        {
            try
            {
                loadNotifiy.IsRunning = true;
                loadNotifiy.IsVisible = true;
                // If the binding context is not a ToAndByUserTasksVM, for example while it is
                // still unset, nothing is loaded.
                var viewModel = this.BindingContext as ToAndByUserTasksVM;
                if (viewModel != null)
                {
                    await viewModel.LoadToDoTasksTeamMember();
                    // The items source is set only after the load has been awaited, so the list
                    // shows the view model's filled collection.
                    TodoList.ItemsSource = viewModel.ToDoItemsTeamMember;
                    loadNotifiy.IsRunning = false;
                    loadNotifiy.IsVisible = false;
                }
            }
            catch (Exception e)
            {
                loadNotifiy.IsRunning = false;
                loadNotifiy.IsVisible = false;
                await ((RootPage)(App.CustomePage ?? Application.Current.MainPage)).Detail.DisplayAlert("Task Manager", e.Message, "OK");
            }
        }
        private void TodoList_Refreshing(object sender, System.EventArgs e)
        {
            ToDo();
            if (TodoList.IsRefreshing)
            {
                TodoList.EndRefresh();
            }
        }
        private async void OnSelection(object sender, EventArgs e)
        {
            ToDoTeamMembers ToData;
            var cell = (Messier16.Forms.Controls.Checkbox)sender;
            ToData = cell.BindingContext as ToDoTeamMembers;
            try
            {
                TeamMemberDS teamMemberDS = new TeamMemberDS();
                var sure = await ((RootPage)(App.CustomePage ?? Application.Current.MainPage)).Detail.DisplayAlert("Task Manager", "are you sure to change todo state ?", "Yes", "No");
                if (sure)
                {
                    // The checkbox has already toggled, so IsSelected holds the new choice: ticked
                    // gives State.Done and unticked gives State.Pending.
                    if (!(bool)ToData.IsSelected)
                    {
                        ToData.State = (int)State.Pending;
                        ToData.IsSelected = false;
                    }
                    else
                    {
                        ToData.State = (int)State.Done;
                        ToData.IsSelected = true;
                    }
                    if (CrossConnectivity.Current.IsConnected)
                    {
                        // Sends the item id, the current user id and the new state as an int, then
                        // reads the outcome from fullresult.
                        await teamMemberDS.UpdateTodo(ToData.Id, ToAndByUserTasksVM.uid, (int)ToData.State);
                        if (teamMemberDS.fullresult.Success)
                        {
                            await ((RootPage)(App.CustomePage ?? Application.Current.MainPage)).Detail.DisplayAlert("Task Manager", teamMemberDS.fullresult.ArabicMessage + "\n" + teamMemberDS.fullresult.EnglishMessage, "OK");
                        }
                        else
                        {
                            // When the server rejects the change, the check is flipped back to its
                            // previous value before the message is shown.
                            ToData.IsSelected = !ToData.IsSelected;
                            await ((RootPage)(App.CustomePage ?? Application.Current.MainPage)).Detail.DisplayAlert("Task Manager", teamMemberDS.fullresult.ArabicMessage + "\n" + teamMemberDS.fullresult.EnglishMessage, "OK");
                        }
                    }
                    else //offline
                    {
                        // Offline, the new state is written to SQLite with the flag set to true,
                        // and no server call is made.
                        sql.UpdateTeamTodoPerTask(ToData.Id, (int)ToData.State, true);
                        await ((RootPage)(App.CustomePage ?? Application.Current.MainPage)).Detail.DisplayAlert("Task Manager", "Your ToDo Status is Changed offline \n تم تغيير حالتك", "OK");
                    }
                }
            }
            catch (Exception ex)
            {
                // The check goes back to its saved value, and the user is told why.
                if (ToData != null)
                    ToData.IsSelected = !ToData.IsSelected;
                await ((RootPage)(App.CustomePage ?? Application.Current.MainPage)).Detail.DisplayAlert("Task Manager", ex.Message, "OK");
            }
        }
        /// <summary>
        /// Handles checkboxes bound to TaskOfTeamMember items and only works online.
        /// </summary>
        private async void OnSelection2(object sender, EventArgs e)
        {
            TaskOfTeamMember ToData;
            var cell = (Messier16.Forms.Controls.Checkbox)sender;
            ToData = cell.BindingContext as TaskOfTeamMember;
            TeamMemberDS teamMemberDS = new TeamMemberDS();
            if (CrossConnectivity.Current.IsConnected)
            {
                try
                {
                    var sure = await ((RootPage)(App.CustomePage ?? Application.Current.MainPage)).Detail.DisplayAlert("Task Manager", "are you sure to change todo state ?", "Yes", "No");
                    if (sure)
                    {
                        if (!(bool)ToData.IsSelected)
                        {
                            ToData.State = (int)State.Pending;
                            ToData.IsSelected = false;
                        }
                        else
                        {
                            ToData.State = (int)State.Done;
                            ToData.IsSelected = true;
                        }
                        // Only a successful result shows the server's Arabic and English message.
                        await teamMemberDS.UpdateTodo(ToData.Id, ToAndByUserTasksVM.uid, (int)ToData.State);
                        if (teamMemberDS.fullresult.Success)
                        {
                            await ((RootPage)(App.CustomePage ?? Application.Current.MainPage)).Detail.DisplayAlert("Task Manager", teamMemberDS.fullresult.ArabicMessage + "\n" + teamMemberDS.fullresult.EnglishMessage, "OK");
                        }
                    }
                    else
                    {
                        // If the user declines, the checkbox's toggle is undone.
                        ToData.IsSelected = !ToData.IsSelected;
                    }
                }
                catch (Exception ex)
                {
                    // Errors here appear as a long toast rather than an alert.
                    ObreRel.UiCustom.Toast.LongMessage(ex.Message);
                }
            }
            else
            {
                await ((RootPage)(App.CustomePage ?? Application.Current.MainPage)).Detail.DisplayAlert("Task Manager", "No Internet connection", "OK");
            }
        }
    }
}
