/*
 * Loads the signed-in mobile user's unapproved tasks into the bound view model when the page
 * appears, passing an empty string, and reloads them with the typed text on each search-bar
 * change, rebinding the list each time.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ObreRel.Helper;
using static ObreRel.Helper.Utilities;
using ObreRel.ViewModel;
namespace ObreRel.View
{
    public partial class RequestsTasks : ContentPage
    {
        protected override async void OnAppearing()
        {
            // Any exception from the checks or the load is caught and dropped, so the page still
            // appears.
            try
            {
                if (sql.EmptyData())
                    return;

                if (!SQlLiteMobileUser.IsActivated)
                    return;

                // UserID is static, so it is set before the load call.
                ObreRel.ViewModel.ToAndByUserTasksVM.UserID = SQlLiteMobileUser.Accid;

                if (BindingContext is ToAndByUserTasksVM ToAndByUserTasksVM)
                {
                    await ToAndByUserTasksVM.LoadUnApprovedTasks("");

                    // ItemsSource is reassigned after the await so the list shows whatever
                    // collection the load left in UnApprovedTasksList.
                    RequestList.ItemsSource = ToAndByUserTasksVM.UnApprovedTasksList;
                }
            }
            catch (Exception)
            {
            }

        }
        private async void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (BindingContext is ToAndByUserTasksVM ToAndByUserTasksVM)
            {
                // Nothing in this handler sets IsLoading back to false.
                ToAndByUserTasksVM.IsLoading = true;

                await ToAndByUserTasksVM.LoadUnApprovedTasks(e.NewTextValue);

                RequestList.ItemsSource = ToAndByUserTasksVM.UnApprovedTasksList;
            }
        }
    }
}
