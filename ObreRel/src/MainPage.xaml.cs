/*
 * Login screen that signs a user in through MRestService and offers links to company and staff
 * registration, password recovery and a language switch. The constructor wires tap recognizers on
 * the XAML labels to these handlers and takes the shared mobile user record from Utilities.
 * Login_Clicked checks connectivity and input, calls the login service, and opens either the
 * activation page or RootPage. The language handlers set the app culture and then replace the main
 * page, so the new page is built under that culture.
 */
using Plugin.Connectivity;
using Rg.Plugins.Popup.Extensions;
using System;
using ObreRel.View;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ObreRel.SQLite;
using ObreRel.Helper;
using Plugin.Multilingual;
using System.Globalization;
using Com.OneSignal;

namespace ObreRel
{
    public partial class MainPage : ContentPage
    {
        /// <summary>
        /// Assigned from SQlLiteDataSource.SQlLiteDataSourceTon right before each use, so it is
        /// null until the language sheet or a login sets it.
        /// </summary>
        private SQlLiteDataSource sql;
        /// <summary>
        /// The user object shared through Utilities; the language taps change its Language property
        /// in place.
        /// </summary>
        private SQlLiteMobileUser sqluser;

        public MainPage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            sqluser = Utilities.SQlLiteMobileUser;
            // Each link gets its own recognizer, attached to the matching named element from the
            // XAML.
            var tapeGestureRecognizer_Tapped1 = new TapGestureRecognizer();
            tapeGestureRecognizer_Tapped1.Tapped += CreateNewCoampany_Tapped;
            registerNewComapany.GestureRecognizers.Add(tapeGestureRecognizer_Tapped1);

            var tapeGestureRecognizer_Tapped2 = new TapGestureRecognizer();
            tapeGestureRecognizer_Tapped2.Tapped += CreateNewStuffTp_Tapped;
            registerNewStuff.GestureRecognizers.Add(tapeGestureRecognizer_Tapped2);


            var tapeGestureRecognizer_Tapped3 = new TapGestureRecognizer();
            tapeGestureRecognizer_Tapped3.Tapped += LanguagePopupTp_Tapped;

            var tapeGestureRecognizer_Tapped4 = new TapGestureRecognizer();
            tapeGestureRecognizer_Tapped4.Tapped += ForgetPass_Tapped;
            forgetpassword.GestureRecognizers.Add(tapeGestureRecognizer_Tapped4);


            var tapeGestureRecognizer_Tapped6 = new TapGestureRecognizer();
            tapeGestureRecognizer_Tapped6.Tapped += English_Tapped;
            eng.GestureRecognizers.Add(tapeGestureRecognizer_Tapped6);


            var tapeGestureRecognizer_Tapped7 = new TapGestureRecognizer();
            tapeGestureRecognizer_Tapped7.Tapped += Arabic_Tapped;
            arb.GestureRecognizers.Add(tapeGestureRecognizer_Tapped7);

            MessagingCenter.Subscribe<MainPage>(this, "newPage", (MainPage sender) =>
            {
            }, null);
        }

        /// <summary>
        /// Sets both the plugin culture and AppResources.Culture to "ar-AE", so resource lookups
        /// follow the current culture.
        /// </summary>
        private void Arabic_Tapped(object sender, EventArgs e)
        {
            CrossMultilingual.Current.CurrentCultureInfo = new CultureInfo("ar-AE");
            CrossMultilingual.Current.GetCultureInfo("ar-AE");
            AppResources.Culture = CrossMultilingual.Current.CurrentCultureInfo;
            sqluser.Language = "ar-AE";
            // Replaces the root page with a fresh instance so all text is loaded again under the
            // new culture; the new constructor reads the shared user object again.
            Application.Current.MainPage = new MainPage();
        }

        /// <summary>
        /// Same steps as Arabic_Tapped with "en"; only the Language property is changed here, and
        /// UpdateMobileuser is not called from this handler.
        /// </summary>
        private void English_Tapped(object sender, EventArgs e)
        {
            CrossMultilingual.Current.CurrentCultureInfo = new CultureInfo("en");
            CrossMultilingual.Current.GetCultureInfo("en");
            sqluser.Language = "en";
            AppResources.Culture = CrossMultilingual.Current.CurrentCultureInfo;
            Application.Current.MainPage = new MainPage();
        }

        /// <summary>
        /// Opens the password recovery view as an animated popup over this page.
        /// </summary>
        private void ForgetPass_Tapped(object sender, EventArgs e)
        {
            Navigation.PushPopupAsync(new ForgetPassword(), true);
        }

        private void CreateNewStuffTp_Tapped(object sender, EventArgs e)
        {
            Navigation.PushModalAsync(new StuffRegistrationPage());
        }

        /// <summary>
        /// Shows a language choice sheet, then writes the shared user record back through the data
        /// source once the sheet is closed.
        /// </summary>
        private async void LanguagePopupTp_Tapped(object sender, EventArgs e)
        {
            // The data source and user are fetched again here because sql is not set by the
            // constructor.
            sql = SQlLiteDataSource.SQlLiteDataSourceTon;
            sqluser = Utilities.SQlLiteMobileUser;
            var s =await DisplayActionSheet(
            "من فضلك اختر اللغة ", 
            "إلغاء", // cancel button
            null, // destructive button
            "العربية", "الإنجليزية");
            // Saves whatever Language the shared user object holds at this point.
            sql.UpdateMobileuser(sqluser);

           
            
        }
        private void CreateNewCoampany_Tapped(object sender, EventArgs e)
        {
            Navigation.PushModalAsync(new CreateNewCompanyPage());
        }

        /// <summary>
        /// Runs three gates in turn (device connectivity, non-null entries, then the service's own
        /// connectivity flag) and shows a separate alert for each failure.
        /// </summary>
        private async void Login_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (CrossConnectivity.Current.IsConnected == true)
                {
                    // Only null is rejected; an empty entry still goes on to the login call.
                    if (usernameEntry.Text != null && passwordEntry.Text != null)
                    {
                        // The using block disposes the service once this handler finishes,
                        // including on the alert paths.
                        using (var restService = new MRestService())
                        {
                            // The spinner is turned on here and turned off on every later branch,
                            // including the exception handler.
                            loadNotifiy.IsRunning = true;
                            loadNotifiy.IsVisible = true;
                            if (restService.isConnectedToInternet == true)
                            {
                                sql = SQlLiteDataSource.SQlLiteDataSourceTon;
                                var logres = await restService.LogIn(usernameEntry.Text, passwordEntry.Text);
                                // State reports whether the request went through, while
                                // fullresult.Success reports whether the server accepted the
                                // credentials.
                                if(logres.State == REQUEST_STATUS.Success)
                                {
                                    loadNotifiy.IsVisible = false;
                                    loadNotifiy.IsRunning = false;
                                    if (restService.fullresult.Success == true)
                                    {
                                        // Only the first result entry is checked; an account that
                                        // is not activated goes to ActivationPage with "1" instead
                                        // of the main app.
                                        if (logres.Result[0].IsActivated == false)
                                        {
                                            loadNotifiy.IsVisible = false;
                                            loadNotifiy.IsRunning = false;
                                            await Navigation.PushModalAsync(new ActivationPage("1"));
                                            // Tags the push notification subscription with the
                                            // entered username under the key "PhoneNumber" on both
                                            // login paths.
                                            OneSignal.Current.SendTag("PhoneNumber", usernameEntry.Text);
                                        }
                                        else
                                        {
                                            RootPage root = new RootPage();
                                            // RootPage is stored on App.CustomePage before it is
                                            // pushed, so other code can reach the active root.
                                            App.CustomePage = root;

                                            await Navigation.PushModalAsync(root);
                                            OneSignal.Current.SendTag("PhoneNumber", usernameEntry.Text);
                                        }
                                    }
                                    else
                                    {
                                        // Shows the server's ArabicMessage text, whatever the
                                        // current culture.
                                        await DisplayAlert("Task Manager", restService.fullresult.ArabicMessage, "try again");
                                    }
                                }
                                else
                                {
                                    loadNotifiy.IsVisible = false;
                                    loadNotifiy.IsRunning = false;
                                    await DisplayAlert("Task Manager", "Server Error !", "try again");
                                }

                            }
                            else
                            {
                                loadNotifiy.IsVisible = false;
                                loadNotifiy.IsRunning = false;
                                await DisplayAlert("Task Manager", "Not connected to server", "ok");
                            }

                        }
                    }
                    else
                    {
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
                loadNotifiy.IsVisible = false;
                loadNotifiy.IsRunning = false;
                await DisplayAlert("Task Manager", ex.Message, "ok");
            }
        }

        /// <summary>
        /// When the switch is on the password is shown as plain text; when it is off the entry
        /// masks it again.
        /// </summary>
        private void Switch_Toggled(Object sender, ToggledEventArgs e)
        {
            if (Switch.IsToggled == true)
            {
                passwordEntry.IsPassword = false;
            }
            else
            {
                passwordEntry.IsPassword = true;
            }
        }
    }
}
