/*
 * Registers a new staff member. The user takes a photo with the camera or picks one from the
 * gallery; the image is shown and its bytes are kept as a base64 string in a field. The create
 * button checks the email and required fields, then posts the details and that string through the
 * shared REST client. If that works, it logs in with the same credentials and opens the activation
 * page. The code reads the client's fullresult right after each awaited call to decide what to
 * show next.
 */
using ImageCircle.Forms.Plugin.Abstractions;
using Plugin.Connectivity;
using Plugin.Media;
using Plugin.Media.Abstractions;
using System;
using System.IO;
using System.Threading.Tasks;
using ObreRel.Helper;
using ObreRel.SQLite;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObreRel.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StuffRegistrationPage : ContentPage
    {
        public StuffRegistrationPage()
        {
            InitializeComponent();

            // WScaller is static, so each new page replaces the client that every other reader of
            // StuffRegistrationPage.WScaller sees.
            WScaller = new MRestService();

            // The camera and gallery views respond to taps through gesture recognizers: one takes
            // a photo and the other picks an existing one.
            var camerag = new TapGestureRecognizer();
            var galleryg = new TapGestureRecognizer();
            camerag.Tapped += Button_Clicked;
            camera.GestureRecognizers.Add(camerag);
            galleryg.Tapped += Button_Clicked_1;
            gallery.GestureRecognizers.Add(galleryg);
        }
        private void RpasswordEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The mark is green only when the new text exactly equals passwordEntry.Text; any
            // difference, including case, gives the red cross.
            if (e.NewTextValue == passwordEntry.Text)
            {
                valid.Text = "✔";
                valid.TextColor = Color.Green;
            }
            else
            {
                valid.Text = "✘";
                valid.TextColor = Color.Red;
            }
        }

        /// <summary>
        /// Holds the base64 of the last photo taken or picked. It stays null until one is chosen,
        /// so a registration without a photo sends a null Logo.
        /// </summary>
        private string logobase64;

        public static MRestService WScaller;
        async void Button_Clicked(object sender, EventArgs e)
        {
            if (CrossMedia.Current.IsCameraAvailable && CrossMedia.Current.IsTakePhotoSupported)
            {
                // Asks for a small photo at quality 60. The result is null when no file comes
                // back, which the next check covers.
                var file = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
                {
                    Directory = "Sample",
                    Name = "test.jpg",
                    CompressionQuality = 60,
                    PhotoSize = PhotoSize.Small
                 });


                if (file != null)
                {
                    ImageSource.FromStream(() => {
                        var stream = file.GetStream();
                        byte[] bytearr = new byte[stream.Length];
                        stream.Read(bytearr, 0, (int)stream.Length);
                        logobase64 = Convert.ToBase64String(bytearr);
                        return stream;
                    }
                    );
                    // The preview is loaded from the file path, while the bytes come from a
                    // separate stream that is read into an array sized to its length and encoded.
                    // Base64 turns every 3 bytes into 4 characters, so a 30,000-byte photo becomes
                    // 40,000 characters.
                    image.Source = file.Path;
                    var strem = file.GetStream();
                    byte[] bytearr1 = new byte[strem.Length];
                    strem.Read(bytearr1, 0, (int)strem.Length);
                    logobase64 = Convert.ToBase64String(bytearr1);
                }
            }
            else
            {
                await DisplayAlert("No Camera", ":( No camera avaialble.", "OK");
            }
        }

        async void Button_Clicked_1(object sender, EventArgs e)
        {
            try
            {
                if (CrossMedia.Current.IsPickPhotoSupported)
                {
                    // Gallery picks are resized to medium, unlike camera shots, which are small.
                    var file = await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions
                    {
                        PhotoSize = PhotoSize.Medium
                    });

                    if (file != null)
                    {
                        image.Source = file.Path;
                        var strem = file.GetStream();
                        byte[] bytearr1 = new byte[strem.Length];
                        strem.Read(bytearr1, 0, (int)strem.Length);
                        logobase64 = Convert.ToBase64String(bytearr1);
                        strem.Dispose();
                    }
                }
            }
            catch (Exception) { }
        }

        async void CreateCompanyBtn_Clicked(object sender, System.EventArgs e)
        {
            // The email is checked first. When it fails, none of the other checks or requests run.
            if (!Utilities.ValidateEmail(email.Text))
            {
                await DisplayAlert("Task Manager", "Please enter correct email formate \n  يرجى إدخال بريدك الإلكتروني بشكل صحيح أولاً ", "ok");
            }
            else
            {
                // These are null checks only, so empty strings pass. enCompanyNameEntry is not
                // checked, and its text is sent as both Branch and Department.
                if (usernameEntry.Text != null && passwordEntry.Text != null && Postion.Text != null && mangcode.Text != null && email.Text != null)
                {
                    // When offline, the request is skipped and a message is shown instead.
                    if (CrossConnectivity.Current.IsConnected)
                    {
                        string msg = "";
                        try
                        {
                            loadNotifiy.IsVisible = true;
                            loadNotifiy.IsRunning = true;
                            await WScaller.MakePostRequestByHttpClient("api/Stuff/AddStuffMemeber", MRestService.SerializeContent(new { Name = usernameEntry.Text, Password = passwordEntry.Text, Branch = enCompanyNameEntry.Text, Department = enCompanyNameEntry.Text, ManagerCode = mangcode.Text, Position = Postion.Text, Logo = logobase64, Email = email.Text }), isToken: true, IsClosedToken: false);
                            if (WScaller.fullresult.Success)
                            {

                                // Logs in with the same credentials. After this, fullresult
                                // describes the login, not the registration.
                                await WScaller.LogIn(usernameEntry.Text, passwordEntry.Text);
                                if (WScaller.fullresult.Success) { loadNotifiy.IsVisible = false; loadNotifiy.IsRunning = false; await Navigation.PushModalAsync(new ActivationPage("1")); }
                                else
                                {
                                    loadNotifiy.IsVisible = false;
                                    loadNotifiy.IsRunning = false; await DisplayAlert("Task Manager", WScaller.fullresult.ArabicMessage + "\n" + WScaller.fullresult.EnglishMessage, "try again");
                                }


                                // This login message is shown in both outcomes: after the
                                // activation page has been pushed, or after the retry alert.
                                msg = WScaller.fullresult.ArabicMessage + "\n" + WScaller.fullresult.EnglishMessage;
                                await DisplayAlert("Task Manager", msg, "ok");
                            }
                            else
                            {
                                loadNotifiy.IsVisible = false;
                                loadNotifiy.IsRunning = false;
                                msg = WScaller.fullresult.ArabicMessage + "\n" + WScaller.fullresult.EnglishMessage;
                                await DisplayAlert("Task Manager", msg, "ok");
                                loadNotifiy.IsVisible = false;
                                loadNotifiy.IsRunning = false;
                            }

                            // Every path without an exception ends with the spinner hidden.
                            loadNotifiy.IsVisible = false;
                            loadNotifiy.IsRunning = false;
                        }
                        catch (Exception ex)
                        {
                            loadNotifiy.IsVisible = false;
                            loadNotifiy.IsRunning = false;
                            // The exception text is appended to the connection message.
                            await DisplayAlert("Task Manager", "Please  check the internet connection " + ex.Message, "ok");
                        }
                    }
                    else
                    {
                        await DisplayAlert("Task Manager", "Please  check the internet connection ", "ok");
                    }
                }
                else
                {
                    await DisplayAlert("Task Manager", "Please Enter all the Data", "ok");
                }
            }
        }

        void BackToLoginBtn_Clicked(object sender, System.EventArgs e)
        {
                // The pop is not awaited, so the handler returns before the page has closed.
                Navigation.PopModalAsync();
        }
    }
}
