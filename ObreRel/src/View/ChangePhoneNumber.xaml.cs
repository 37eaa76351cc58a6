/*
 * Drives a modal page that sends the values of two entries to a phone-number change request and
 * then logs in with the same values. A tap on the back element closes the page. The button handler
 * checks device connectivity, then the rest service's own connectivity flag, then calls the
 * team-member data source and, on success, the service's login. Each step's outcome is shown in an
 * alert, and a successful login leads to the activation page.
 */
using Plugin.Connectivity;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ObreRel.SQLite;
using ObreRel.Helper;
using ObreRel.DataSource;
using ObreRel.View;
using System.Threading.Tasks;

namespace ObreRel.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChangePhoneNumber : ContentPage
    {
        SQlLiteDataSource sql;

        public ChangePhoneNumber()
        {
            InitializeComponent();
            // The back element gets a tap recognizer so that a tap on it runs Back_Tapped and
            // closes this modal page.
            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += Back_Tapped;
            back.GestureRecognizers.Add(tapGestureRecognizer);
        }
        void Back_Tapped(object sender, System.EventArgs e)
        {
            Navigation.PopModalAsync();
        }


        async void Button_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (CrossConnectivity.Current.IsConnected)
                {
                    // Only null is rejected here, so an empty entry passes and reaches the data
                    // source.
                    if (usernameEntry.Text != null && passwordEntry.Text != null)
                    {
                        // The using block disposes the service when the block ends, including when
                        // a call throws into the catch below.
                        using (MRestService _MRestServ = new MRestService())
                        {
                            TeamMemberDS _teamMember = new TeamMemberDS();
                            // The indicator is hidden again before every alert below and in the
                            // catch.
                            loadNotifiy.IsRunning = true;
                            loadNotifiy.IsVisible = true;
                            if (_MRestServ.isConnectedToInternet)
                            {
                                // The data source keeps the change request's result in its own fullresult.
                                await _teamMember.ChangePhoneNumber(usernameEntry.Text, passwordEntry.Text);
                                if (_teamMember.fullresult.Success)
                                {
                                    // Login runs only after the change request succeeds, and it
                                    // reuses the same two entry values.
                                    await _MRestServ.LogIn(usernameEntry.Text, passwordEntry.Text);
                                    if (_MRestServ.fullresult.Success)
                                    {

                                        loadNotifiy.IsVisible = false;
                                        loadNotifiy.IsRunning = false;
                                        await DisplayAlert("Task Manager", _MRestServ.fullresult.ArabicMessage, "ok");

                                            // Because the alert is awaited, the activation page is
                                            // pushed only after the user dismisses it.
                                            await Navigation.PushModalAsync(new ActivationPage("1"));
                                    }
                                    else
                                    {
                                        loadNotifiy.IsVisible = false;
                                        loadNotifiy.IsRunning = false;
                                        await DisplayAlert("Task Manager", _MRestServ.fullresult.ArabicMessage, "try again");
                                    }
                                }
                                else
                                {
                                    loadNotifiy.IsVisible = false;
                                    loadNotifiy.IsRunning = false;
                                    await DisplayAlert("Task Manager", _teamMember.fullresult.ArabicMessage, "try again");
                                }
                            }
                            else
                            {
                                loadNotifiy.IsVisible = false;
                                loadNotifiy.IsRunning = false;
                                await DisplayAlert("Task Manager", "Server Error !", "try again");
                            }
                        }

                    }
                    else
                    {
                        // The indicator has not been started on this path, so it is not hidden
                        // here.
                        await DisplayAlert("Task Manager", "Please Enter your Data", "ok");
                    }
                }
                else
                {
                    await DisplayAlert("Task Manager", "There is no Internet connection", "ok");
                }
            }
            catch (Exception ex)
            {

                // The indicator is hidden here even when the exception came before it was shown;
                // hiding it again has no effect.
                loadNotifiy.IsVisible = false;
                loadNotifiy.IsRunning = false;
                await DisplayAlert("Task Manager", ex.Message, "ok");
            }
        }
    }
}
