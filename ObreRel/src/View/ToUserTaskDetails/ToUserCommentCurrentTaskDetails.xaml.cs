/*
 * Fills the comment list from the page's view model when the page is built and on each
 * pull-to-refresh, showing a spinner while loading and an alert if loading throws. On iOS it hides
 * borderTodo and shows stack instead.
 */
using System;
using ObreRel.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObreRel.View.ToUserTaskDetails
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ToUserCommentCurrentTaskDetails : ContentPage
    {
       
        public ToUserCommentCurrentTaskDetails()
        {
            InitializeComponent();
            Comments();
            if (Device.OS == TargetPlatform.iOS)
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
                // Loading happens only when BindingContext is already a ToAndByUserTasksVM at this
                // point.
                if (BindingContext is ToAndByUserTasksVM viewModel)
                {
                    await viewModel.LoadCommentTasksByUser();
                    SessionsList.ItemsSource = viewModel.Comments;
                    loadNotifiy.IsRunning = false;
                    loadNotifiy.IsVisible = false;
                }
            }
            catch (Exception ex)
            {
                loadNotifiy.IsRunning = false;
                loadNotifiy.IsVisible = false;
                // The alert goes to the Detail of whichever page is used, App.CustomePage or else
                // the main page, cast to RootPage.
                await ((RootPage)(App.CustomePage ?? Application.Current.MainPage)).Detail.DisplayAlert("Task Manager", ex.Message, "OK");
            }
        }

        private void SessionsList_Refreshing(object sender, EventArgs e)
        {
            // Comments is not awaited, so EndRefresh runs once the load first yields, and the
            // spinner covers the rest of the load.
            Comments();
            if (SessionsList.IsRefreshing)
            {
                SessionsList.EndRefresh();
            }
        }
    }
}
