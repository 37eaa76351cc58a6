/*
 * Shows a chat group's title, creation date, icon and member list, reading the title, date and
 * icon from static fields on ChatGroupVM. Members are loaded through the page's BindingContext,
 * which must be a ChatGroupVM, on construction, on appearing while ChatGroupVM.Reload is set, on
 * pull-to-refresh and on each search text change. Tapping the icon picks an image and stores its
 * base64 text back into ChatGroupVM.icon.
 */
using System;
using ObreRel.Helper;
using ObreRel.Helpers;
using ObreRel.ViewModel;
using Xamarin.Forms;
using Rg.Plugins.Popup.Services;
using Message = ObreRel.Model.Message;
using ObreRel.Model;

namespace ObreRel.View.GroupChat
{
    public partial class GroupDetails : ContentPage
    {
        ChatGroupVM viewmodel;
        int GroupID;
        public GroupDetails(int GID)
        {
            InitializeComponent();

            // On iOS only the title label is set; other platforms also set the page Title.
            if (Device.RuntimePlatform.Equals("iOS"))
            {
                title.Text = ChatGroupVM.groupTitelDetail;
            }
            else
            {
                Title = title.Text = ChatGroupVM.groupTitelDetail;

            }
            date.Text = ChatGroupVM.createdDate;
            GroupID = GID;
            ViewMembers();
            TapGestureRecognizer tab = new TapGestureRecognizer();
            tab.Tapped += Icon_Tapped; gIcon.GestureRecognizers.Add(tab);
            if (SessionsList.IsRefreshing == true)
            {
                SessionsList.EndRefresh();
            }
            // The icon is base64 image text; when null a bundled image is shown.
            if (ChatGroupVM.icon != null)
            {
                // The factory decodes the base64 each time the image source opens its stream.
                gIcon.Source = ImageSource.FromStream(() =>
                {
                    return new System.IO.MemoryStream(Convert.FromBase64String(ChatGroupVM.icon));
                });
            }
            else
            {
                gIcon.Source = "loginicon.png";
            }
        }
        private async void Icon_Tapped(object sender, EventArgs e)
        {
            // The picked image comes back as base64 text, or null when nothing is chosen.
            var pic = await Utilities.SelectImage();
            if (pic != null)
            {
                Convert.FromBase64String(pic);
                gIcon.Source = ImageSource.FromStream(() =>
                {
                    return new System.IO.MemoryStream(Convert.FromBase64String(pic));
                });
                // Writing the static field lets other code reading ChatGroupVM.icon see the new
                // image.
                ChatGroupVM.icon = pic;
            }
        }
        protected override void OnAppearing()
        {
            if (ChatGroupVM.Reload)
            {
                ViewMembers();
            }
            else
            {
                ChatGroupVM.Reload = false;
            }
        }
        async void ViewMembers()
        {
            try
            {
                loadNotifiy.IsRunning = true;
                loadNotifiy.IsVisible = true;
                base.OnAppearing();
                // The spinner is hidden only after a load through a ChatGroupVM context completes.
                viewmodel = BindingContext as ChatGroupVM;
                if (viewmodel != null)
                {
                    // Passes an empty search term, unlike the search handler, which passes the
                    // typed text.
                    await viewmodel.LoadGroupMembers(GroupID, "");
                    viewmodel.groupDetails = this;
                    loadNotifiy.IsRunning = false;
                    loadNotifiy.IsVisible = false;
                }
            }
            catch (Exception ex)
            {
                // Errors appear as an alert on the Detail of the RootPage taken from
                // App.CustomePage, or else the main page.
                await (((RootPage)(App.CustomePage ?? Application.Current.MainPage)).Detail).DisplayAlert("Task Manager", ex.Message, "OK");
            }

        }
        void SessionsList_Refreshing(object sender, EventArgs e)
        {
            // ViewMembers is not awaited, so EndRefresh runs once it first yields, before loading
            // finishes.
            ViewMembers();
            if (SessionsList.IsRefreshing == true)
            {
                SessionsList.EndRefresh();
            }
        }
        async void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Every text change reloads the members filtered by the new text.
            viewmodel = BindingContext as ChatGroupVM;
            if (viewmodel != null)
            {
                await viewmodel.LoadGroupMembers(GroupID, e.NewTextValue);
                viewmodel.groupDetails = this;
                loadNotifiy.IsRunning = false;
                loadNotifiy.IsVisible = false;
            }
        }
    }
}
