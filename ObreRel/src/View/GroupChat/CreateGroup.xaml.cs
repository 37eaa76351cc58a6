/*
 * Lets the user pick a group icon, and loads the bound ChatGroupVM's data under a busy indicator
 * both at construction and on pull-to-refresh of SessionsList. Errors from either path appear as
 * an alert on the RootPage's Detail page.
 */
using System;
using System.Threading.Tasks;
using ObreRel.Helper;
using ObreRel.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObreRel.View.GroupChat
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CreateGroup : ContentPage
    {
        ChatGroupVM viewmodel;
        public CreateGroup()
        {
            InitializeComponent();
            ViewMembers();
            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += Icon_Tapped;
            gIcon.GestureRecognizers.Add(tapGestureRecognizer);
        }
        private async void Icon_Tapped(object sender, EventArgs e)
        {
            try
            {
                var PicOrLogoBase64 = await Utilities.SelectImage();
                if (PicOrLogoBase64 != null)
                {
                    // The lambda decodes the base64 string again each time the image source asks
                    // for a stream.
                    gIcon.Source = ImageSource.FromStream(() => new System.IO.MemoryStream(Convert.FromBase64String(PicOrLogoBase64)));
                    // icon is static, so the chosen image is shared by every ChatGroupVM rather
                    // than held per instance.
                    ChatGroupVM.icon = PicOrLogoBase64;
                }
            }
            catch (Exception ex)
            {
                await ((RootPage)(App.CustomePage ?? Application.Current.MainPage)).Detail.DisplayAlert("Task Manager", ex.Message, "OK");
            }
        }
        async private void ViewMembers()
        {
            try
            {
                loadNotifiy.IsRunning = true;
                loadNotifiy.IsVisible = true;
                base.OnAppearing();

                viewmodel = this.BindingContext as ChatGroupVM;
                // With no ChatGroupVM bound yet, nothing loads and the indicator stays visible.
                if (viewmodel != null)
                {
                    await viewmodel.LoadDataAsync();

                    loadNotifiy.IsRunning = false;
                    loadNotifiy.IsVisible = false;
                }
            }
            catch (Exception ex)
            {
                await ((RootPage)(App.CustomePage ?? Application.Current.MainPage)).Detail.DisplayAlert("Task Manager", ex.Message, "OK");
            }
        }
        void SessionsList_Refreshing(object sender, EventArgs e)
        {
            // ViewMembers is async void, so refreshing ends here before the load finishes.
            ViewMembers();
            if (SessionsList.IsRefreshing)
            {
                SessionsList.EndRefresh();
            }
        }
    }
}
