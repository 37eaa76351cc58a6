/*
 * Shows a task's attachments in a list. On construction and on pull-to-refresh, it has the page's
 * view model load them, binds the list to the static attachment collection, and shows any failure
 * in an alert.
 */
using System;
using System.Threading.Tasks;
using ObreRel.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
// page that lists task attachments
namespace ObreRel.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AttachmentsTaskPages : ContentPage
    {
        public AttachmentsTaskPages()
        {
            InitializeComponent();
            // This call is not awaited, so the constructor returns as soon as loading first
            // yields.
            ViewAtachments();
        }

        async void ViewAtachments()
        {
            try
            {

                var vm = this.BindingContext as ToAndByUserTasksVM;
                // If the BindingContext is missing or of another type, the list stays empty.
                if (vm is null) { return; }
                vm.IsLoading = true;
                await vm.LoadAttachments();
                // The list binds to a static member of the type, not to the instance.
                SessionsList.ItemsSource = ToAndByUserTasksVM.LoadTaskAttachment;
                vm.IsLoading = false;

            }

            catch (Exception exc)
            {
                await ((RootPage)(App.CustomePage ?? Application.Current.MainPage)).Detail.DisplayAlert("Task Manager", exc.Message, "OK");
            }

        }

        private void SessionsList_Refreshing(object sender, EventArgs e)
        {
            // EndRefresh runs next, without waiting for the load to finish.
            ViewAtachments();
            if (SessionsList.IsRefreshing == true)
            {
                SessionsList.EndRefresh();
            }
        }
    }
}
