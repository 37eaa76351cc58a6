/*
 * Loads the task comments from a bound ToAndByUserTasksVM into TeamCommentsList, shows a busy
 * indicator during loading and reports failures in an alert. The slider sets the view model's
 * priority, and pull-to-refresh reloads the comments.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Internals;
using ObreRel.Model;
using ObreRel.UiCustom;
using ObreRel.ViewModel;
using Rg.Plugins.Popup.Extensions;

namespace ObreRel.View.ContactsPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TeamMemberTaskComments : ContentPage
    {


        public TeamMemberTaskComments()
        {
            InitializeComponent();
            // Comments only loads if BindingContext is already a ToAndByUserTasksVM at this point.
            Comments();
            
            if(Device.OS==TargetPlatform.iOS)
            {
                borderTodo.IsVisible = false;
                stack.IsVisible = true;
            }
        }

        public async void Comments()

        {
            try
            {
                loadNotifiy.IsRunning = true;
                loadNotifiy.IsVisible = true;
             
                if (BindingContext is ToAndByUserTasksVM vm)
                {
                    await vm.LoadCommentTasksByUser();
                   
                    TeamCommentsList.ItemsSource = vm.Comments;

                    loadNotifiy.IsRunning = false;
                    loadNotifiy.IsVisible = false;
                }
            }
            catch (Exception ex)
            {

                loadNotifiy.IsRunning = false;
                loadNotifiy.IsVisible = false;
                // Prefers App.CustomePage, falling back to MainPage, and shows the alert on its
                // Detail page.
                await((RootPage)(App.CustomePage??Application.Current.MainPage)).Detail.DisplayAlert("Task Manager", ex.Message, "OK");

            }

        }
        private void Slider_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            // Rounds to the nearest whole step, e.g. 2.6 becomes 3; assigning it raises
            // ValueChanged again with that whole value.
            var newStep = Math.Round(e.NewValue / 1);

            ((Slider)sender).Value = newStep * 1 ;
            var vm = BindingContext as ToAndByUserTasksVM;
            if (vm != null)
                vm.Priority = ((Priority)e.NewValue);
        }

        
        private void SessionsList_Refreshing(object sender, EventArgs e)
        {
            Comments();

            // Comments is not awaited, so the refresh spinner can end before loading finishes.
            if (TeamCommentsList.IsRefreshing)
                TeamCommentsList.EndRefresh();
        }
    }
}
