/*
 * Code-behind for a page that loads data through its bound NewTaskViewModel. It loads once on
 * construction with an empty string and shows a spinner meanwhile. It reloads on pull-to-refresh,
 * and reloads with the new text whenever the search bar changes. Load errors from the initial or
 * refresh path appear as an alert on the root page's Detail.
 */
using System;
using ObreRel.Helpers;
using ObreRel.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObreRel.View.NewTask
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChooseTeamMember : ContentPage
    {
        public ChooseTeamMember()
        {
            InitializeComponent();
            // Not awaited, so the constructor returns before loading finishes.
            ViewMembers();
        }
        private async void ViewMembers()
        {
            try
            {
                loadNotifiy.IsRunning = true;
                loadNotifiy.IsVisible = true;
                var model = this.BindingContext as NewTaskViewModel;
                if (model != null)
                {
                    model.IsLoading = true;
                    await model.LoadDataAsync("");
                    model.IsLoading = false;
                    loadNotifiy.IsRunning = false;
                    loadNotifiy.IsVisible = false;
                }
            }
            catch (Exception ex)
            {
                // Uses App.CustomePage when set, otherwise the application's MainPage, cast to
                // RootPage.
                await ((RootPage)(App.CustomePage ?? Application.Current.MainPage)).Detail.DisplayAlert("Task Manager", ex.Message, "OK");
            }
        }

        private void SessionsList_Refreshing(object sender, EventArgs e)
        {
            // ViewMembers is not awaited, so EndRefresh runs as soon as the load starts, not when
            // it ends.
            ViewMembers();
            if (SessionsList.IsRefreshing)
            {
                SessionsList.EndRefresh();
            }
        }

        private async void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            var model = this.BindingContext as NewTaskViewModel;
            if (model != null)
            {
                model.IsLoading = true;
                // Runs on each text change, so several loads can be in flight at once.
                await model.LoadDataAsync(e.NewTextValue);
                model.IsLoading = false;
            }
        }
    }
}
