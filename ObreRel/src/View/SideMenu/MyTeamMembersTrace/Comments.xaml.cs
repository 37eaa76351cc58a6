/*
 * Loads a user's task comments through the ToAndByUserTasksVM in the binding context, binds them
 * to the list, and shows a spinner while loading.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using ObreRel.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObreRel.View.SideMenu.MyTeamMembersTrace
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Comments : ContentPage
    {
        public Comments()
        {
            InitializeComponent();

            // Comment is async void and not awaited, so the iOS layout switch below runs before
            // loading finishes.
            Comment();
            if (Device.OS == TargetPlatform.iOS)
            {
                borderTodo.IsVisible = false;
                stack.IsVisible = true;
            }
            
            
        }

        /// <summary>
        /// load the comments from the server
        /// populate the list view with the comments
        /// </summary>
        public async void Comment()
        {
            try
            {
                loadNotifiy.IsRunning = true;
                loadNotifiy.IsVisible = true;
                // If the binding context is not a ToAndByUserTasksVM, nothing is loaded and the
                // list keeps its items.
                var vm = BindingContext as ToAndByUserTasksVM;
                if (vm != null)
                {
                    await vm.LoadCommentTasksByUser();
                    SessionsList.ItemsSource = vm.Comments;
                    loadNotifiy.IsRunning = false;
                    loadNotifiy.IsVisible = false;
                }
                vm = null;
            }
            catch (Exception err)
            {
                loadNotifiy.IsRunning = false;
                loadNotifiy.IsVisible = false;
                // The alert goes to the Detail page, using App.CustomePage before the main page;
                // the cast needs a RootPage.
                await ((RootPage)(App.CustomePage ?? Application.Current.MainPage)).Detail.DisplayAlert("Task Manager", err.Message, "OK");
            }
        }

        void SessionsList_Refreshing(object sender, EventArgs e)
        {
            // Not awaited, so EndRefresh stops the indicator at once while the reload continues.
            Comment();
            if (SessionsList.IsRefreshing)
            {
                SessionsList.EndRefresh();
            }

            
        }
    }
}
