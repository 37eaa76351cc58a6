/*
 * Posts the typed phone number as LandLineNumber to api/Stuff/ForgetPassword through an
 * MRestService and reports the outcome in an alert, with a spinner shown while the request runs.
 * If the reply contains "404", the token is refreshed and the post is sent once more. Success or
 * failure is read from rest.fullresult after each call, not from the returned string. When the
 * device is offline, or an exception is thrown, the spinner is hidden and an alert is shown.
 */
using System;
using ObreRel.Helper;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Enums;
using Rg.Plugins.Popup.Pages;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Connectivity;
using Plugin.SimpleAudioPlayer;
using ObreRel.SQLite;
using Plugin.FilePicker;
using Plugin.FilePicker.Abstractions;
using Plugin.AudioRecorder;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;

namespace ObreRel.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ForgetPassword : PopupPage
    {
        SQlLiteDataSource sql;
        public ForgetPassword()
        {
            InitializeComponent();

        }

        /// <summary>
        /// Being async void, nothing outside can observe its exceptions, so the whole body sits in
        /// a try and errors become alerts.
        /// </summary>
        private async void Forgetpass_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (Plugin.Connectivity.CrossConnectivity.Current.IsConnected)
                {
                    // Disposing rest at the end of the block covers the retry too, since both
                    // calls use the same instance.
                    using (MRestService rest = new MRestService())
                    {
                        sql = SQlLiteDataSource.SQlLiteDataSourceTon;
                        loadNotifiy.IsVisible = true;
                         loadNotifiy.IsRunning = true;
                        if (rest.isConnectedToInternet)
                        {
                            // The entry text goes out unchecked, so an empty or null number still
                            // reaches the server.
                            var jsonResponse = await rest.MakePostRequestByHttpClient("api/Stuff/ForgetPassword", MRestService.SerializeContent(new { LandLineNumber = phone.Text }), true, false);
                            // A failed first call shows only the Arabic message and skips the
                            // token refresh and retry.
                            if (!rest.fullresult.Success)
                            {
                                await DisplayAlert("Task Manager", rest.fullresult.ArabicMessage, "ok");
                                loadNotifiy.IsVisible = false;
                                loadNotifiy.IsRunning = false;

                            }
                            else
                            {
                                // This is a plain substring test on the raw reply text; a null
                                // reply would throw here and land in the catch.
                                if (jsonResponse.Contains("404"))
                                {
                                    await rest.RefreshToken();
                                    // The retry differs from the first call only in its last
                                    // argument and happens at most once.
                                    jsonResponse = await rest.MakePostRequestByHttpClient("api/Stuff/ForgetPassword", MRestService.SerializeContent(new { LandLineNumber = phone.Text }), true, true);

                                    loadNotifiy.IsVisible = false;
                                    loadNotifiy.IsRunning = false;
                                }
                              
                                // fullresult now holds the retry's result if one ran, otherwise
                                // the first call's.
                                if (rest.fullresult.Success)
                                {
                                    // Both language messages are joined with a tab into one alert.
                                    await DisplayAlert("Task Manager", rest.fullresult.EnglishMessage+"\t"+rest.fullresult.ArabicMessage, "ok");
                                    loadNotifiy.IsVisible = false;
                                    loadNotifiy.IsRunning = false;
                                }
                                else
                                {
                                    loadNotifiy.IsVisible = false;
                                    loadNotifiy.IsRunning = false;
                                    await DisplayAlert("Task Manager", rest.fullresult.EnglishMessage, "ok");
                                }
                            }
                        }
                       
                    }
                }
                else
                {
                    loadNotifiy.IsVisible = false;
                    loadNotifiy.IsRunning = false;
                    await DisplayAlert("Task Manager", "Not connected to server", "ok");
                }

            }
            catch (Exception ex)
            {
                // The spinner is hidden before the alert so it does not keep spinning behind the
                // dialog.
                loadNotifiy.IsVisible = false;
                loadNotifiy.IsRunning = false;
                await DisplayAlert("Task Manager", ex.Message, "ok");

            }
        }

        private void backlogin_Clicked(object sender, EventArgs e)
        {
            Rg.Plugins.Popup.Services.PopupNavigation.PopAsync();
        }
    }
}
