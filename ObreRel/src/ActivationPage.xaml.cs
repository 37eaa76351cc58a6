/*
 * Runs the account activation screen. The constructor picks whether the owner panel or the staff
 * panel is shown. Each button handler first checks device connectivity and shows the loadNotifiy
 * spinner during its server call. It then reads the call's outcome from the service's fullresult
 * and hides the spinner on the outcome branches it handles. A successful activation marks the
 * cached mobile user as activated in SQLite and opens RootPage modally. The resend handler
 * authenticates with the stored access token instead of a typed code.
 */
using System;
using System.Threading.Tasks;
using Plugin.Connectivity;
using ObreRel.Helper;
using ObreRel.SQLite;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing.Net.Mobile.Forms;

namespace ObreRel {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ActivationPage : ContentPage {
        SQlLiteDataSource sql;
        /// <summary>
        /// Only the exact string "1" shows slowner and hides slstuff; any other value, such as "2"
        /// or "", shows slstuff instead. Because Equals is called on stlay itself, stlay must not
        /// be null.
        /// </summary>
        public ActivationPage(string stlay) {


            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);

            if(stlay.Equals("1")) {
                slowner.IsVisible = true;
                slstuff.IsVisible = false;

            } else {
                slowner.IsVisible = false;
                slstuff.IsVisible = true;

            }

            // The sql field holds the shared SQLite data source singleton, which both button
            // handlers fetch again before use.
            sql = SQlLiteDataSource.SQlLiteDataSourceTon;


        }

        /// <summary>
        /// Validates in order: connectivity first, then a non-empty ActivationCode. Only then does
        /// it wrap the code in a BaseModel&lt;string&gt;, serialize it and post it to
        /// api/Company/Activation. The awaited call fills fullresult, which is read right after.
        /// </summary>
        async void ActivateButton_Clicked(object sender, EventArgs e) {
            if( CrossConnectivity.Current.IsConnected) {
                if( !string.IsNullOrEmpty(ActivationCode.Text)) {

                    try {
                        sql = SQlLiteDataSource.SQlLiteDataSourceTon;

                        loadNotifiy.IsVisible = true;
                        loadNotifiy.IsRunning = true;
                        using( MRestService MRestService = new MRestService()) {
                            if(MRestService.isConnectedToInternet) {
                                await MRestService.MakePostRequestByHttpClient("api/Company/Activation", MRestService.SerializeContent(new BaseModel<string>(ActivationCode.Text)), true, true);

                                // On a failed activation the server's Arabic message is shown, and
                                // the spinner is hidden after the alert is closed.
                                if( MRestService.fullresult.Success == false) {


                                    await DisplayAlert("Task Manager", MRestService.fullresult.ArabicMessage, "ok");

                                    this.loadNotifiy.IsVisible = false;
                                    this.loadNotifiy.IsRunning = false;



                                } else if( MRestService.fullresult.Success == true) {


                                    // The in-memory user from Utilities is changed and saved
                                    // through UpdateMobileuser before navigation. The activated
                                    // flag is therefore stored even if the push below fails.
                                    SQlLiteMobileUser user = Utilities.SQlLiteMobileUser;
                                    user.IsActivated = true;
                                    sql.UpdateMobileuser(user);
                                    this.loadNotifiy.IsVisible = false;
                                    this.loadNotifiy.IsRunning = false;
                                    // Kept in App.CustomePage, as login does, for the pages that navigate through it.
                                    App.CustomePage = new RootPage();
                                    await this.Navigation.PushModalAsync(App.CustomePage);
                                    this.loadNotifiy.IsVisible = false;
                                    this.loadNotifiy.IsRunning = false;

                                } else {
                                    this.loadNotifiy.IsVisible = false;
                                    this.loadNotifiy.IsRunning = false;
                                    await DisplayAlert("Task Manager", MRestService.fullresult.EnglishMessage, "ok");
                                }
                            }
                        }
                    } catch( Exception ex) {
                        // Any exception thrown while building, sending or reading the request
                        // lands here. Its message is shown with the spinner hidden.
                        loadNotifiy.IsVisible = false;
                        loadNotifiy.IsRunning = false;
                        await DisplayAlert("Task Manager", ex.Message, "ok");



                    }
                } else {
                    await DisplayAlert("Task Manager", "Enter the activation Code", "ok");

                }
            } else {
                this.loadNotifiy.IsVisible = false;
                this.loadNotifiy.IsRunning = false;
                await DisplayAlert("Task Manager", "Not connected to server", "ok");

            }
        }

        /// <summary>
        /// Returning true consumes the hardware back press, so this page can only be left through
        /// its buttons.
        /// </summary>
        protected override bool OnBackButtonPressed() {
            return true;
        }

        /// <summary>
        /// Pushes a new MainPage as another modal on top of this one rather than popping. The push
        /// is not awaited.
        /// </summary>
        void BackButton_Clicked(object sender, EventArgs e) {
            this.Navigation.PushModalAsync(new MainPage());


        }

        /// <summary>
        /// Asks the server to resend the activation message, so it needs no typed code. The stored
        /// user's AccessToken is set as the request token and the POST to
        /// api/Stuff/ResendActivationToStuff carries a null body.
        /// </summary>
        async void RActivateButton_Clicked(object sender, EventArgs e) {
            if( CrossConnectivity.Current.IsConnected) {


                try {
                    sql = SQlLiteDataSource.SQlLiteDataSourceTon;

                    loadNotifiy.IsVisible = true;
                    loadNotifiy.IsRunning = true;
                    using( MRestService MRestService = new MRestService()) {
                        if(MRestService.isConnectedToInternet) {
                            MRestService.Token = Utilities.SQlLiteMobileUser.AccessToken;
                            await MRestService.MakePostRequestByHttpClient("api/Stuff/ResendActivationToStuff", null, true, true);

                            if( MRestService.fullresult.Success == false) {


                                await DisplayAlert("Task Manager", MRestService.fullresult.ArabicMessage, "ok");

                                this.loadNotifiy.IsVisible = false;
                                this.loadNotifiy.IsRunning = false;



                            } else if( MRestService.fullresult.Success == true) {

                                // On success both messages are shown in one alert, English first,
                                // separated by a tab character.
                                await DisplayAlert("Task Manager", MRestService.fullresult.EnglishMessage + "\t" + MRestService.fullresult.ArabicMessage, "ok");
                                this.loadNotifiy.IsVisible = false;
                                this.loadNotifiy.IsRunning = false;

                            } else {
                                this.loadNotifiy.IsVisible = false;
                                this.loadNotifiy.IsRunning = false;
                                await DisplayAlert("Task Manager", MRestService.fullresult.EnglishMessage, "ok");
                            }
                        }
                    }
                } catch( Exception ex) {
                    loadNotifiy.IsVisible = false;
                    loadNotifiy.IsRunning = false;
                    await DisplayAlert("Task Manager", ex.Message, "ok");



                }

            } else {
                // The spinner was not shown on this path; it is hidden here just as in the
                // activate handler's offline branch.
                this.loadNotifiy.IsVisible = false;
                this.loadNotifiy.IsRunning = false;
                await DisplayAlert("Task Manager", "Not connected to server", "ok");

            }
        }
    }
}
