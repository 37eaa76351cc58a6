/*
 * Signs the user in to the web portal by scanning a QR code and sending its text over a SignalR
 * hub connection. The constructor starts the connection, shows an alert with the result, and
 * restarts the connection every ten seconds while it is neither connected nor connecting. It then
 * binds the label to the connection state and runs the camera permission check. Only a granted
 * camera opens the scanner, and the scanned text goes to QRLogin. Both the scan path and a denial
 * end by replacing the root page's Detail with the home screen.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing.Net.Mobile.Forms;
using Plugin.Connectivity;
using Plugin.Permissions.Abstractions;
using Plugin.Permissions;

namespace ObreRel.View.SideMenu
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TaskManagerWeb : ContentPage
    {
        /// <summary>
        /// The hub address is the shared API base URL with signalr/hubs appended, and this public
        /// field is also the label's binding source.
        /// </summary>
        public ViewModel.SignalRClient SignalRClient = new ViewModel.SignalRClient(Helper.Utilities.API_URL + "signalr/hubs");
        /// <summary>
        /// Holds the text of the last scanned code, set just before it is sent.
        /// </summary>
        string Code;

        public TaskManagerWeb()
        {
            InitializeComponent();

            // Start is not awaited, so the constructor returns at once and the alert appears
            // whenever the task completes.
            SignalRClient.Start().ContinueWith(task => Device.BeginInvokeOnMainThread(() =>
            {
                // Report the connection state if the connection attempt failed.
                if (task.IsFaulted)
                {
                    DisplayAlert("Error", "An error occurred when trying to connect to SignalR: " + task.Exception.Message, "OK");
                }
                else
                {
                    DisplayAlert("Done", "Connected to SignalR.", "OK");
                }
            }));

            // Reconnect every 10 seconds
            Device.StartTimer(TimeSpan.FromSeconds(10), () =>
            {
                if (!SignalRClient.IsConnectedOrConnecting)
                    SignalRClient.Start();

                // Returning true keeps the timer firing, and nothing here ever stops it, even
                // after this page is replaced.
                return true;
            });

            // Below code will print the connection state while connecting
            this.connectionLabel.BindingContext = SignalRClient;
            // The label text follows the client's ConnectionState property, replacing the binding
            // context set in the markup.
            this.connectionLabel.SetBinding(Label.TextProperty, "ConnectionState");

            Permissions();
        }
        public async void Scanner()
        {
            ZXingScannerPage scanPage;
            try
            {
                var overlay = new ZXingDefaultOverlay
                {
                    ShowFlashButton = false,
                    TopText = "http://portal.example",
                    BottomText = "http://portal.example"
                };
                // The overlay binds to itself, so its text and flash settings resolve against its
                // own properties.
                overlay.BindingContext = overlay;
                scanPage = new ZXingScannerPage(null, overlay);
                await Navigation.PushModalAsync(scanPage);
                // The handler is attached only after the page is pushed, and it turns scanning off
                // first so no further results arrive while the modal closes.
                scanPage.OnScanResult += (result) =>
                {
                    scanPage.IsScanning = false;

                    // Navigation and page changes are marshalled to the main thread because the
                    // scan event may be raised off it.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await Navigation.PopModalAsync();
                        this.Code = result.Text;
                        // Without a network the code is not sent, but the user is still returned
                        // to the home screen.
                        if (CrossConnectivity.Current.IsConnected)
                        {
                            try
                            {
                                // The login is sent only once the client reports Connected; the wait
                                // yields the main thread.
                                while (SignalRClient.ConnectionState != Microsoft.AspNet.SignalR.Client.ConnectionState.Connected)
                                {
                                    await System.Threading.Tasks.Task.Delay(100);
                                }

                                SignalRClient.QRLogin(this.Code);
                            }
                            catch (Exception ex)
                            {
                            }
                        }

                        ((RootPage)(App.CustomePage ?? Application.Current.MainPage)).Detail = new NavigationPage(new TappedHomeScreen());
                    });
                };
            }
            catch (Exception ex)
            {
                // Rethrowing from an async void method surfaces on the synchronization context,
                // not in any caller.
                throw;
            }
        }
        public async void Permissions()
        {
            try
            {
                var cameraStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Camera);
                if (cameraStatus != PermissionStatus.Granted)
                {
                    // The rationale alert appears only when the platform asks for one, and before
                    // the request so the user reads it first.
                    if (await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Permission.Camera))
                    {
                        await ((RootPage)(App.CustomePage ?? Application.Current.MainPage)).Detail.DisplayAlert("Need Camera", "you will need that Camera", "OK");
                    }
                    var results = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Camera);
                    // The request result replaces the earlier status, so the checks below see the
                    // user's answer.
                    cameraStatus = results[Permission.Camera];
                }

                if (cameraStatus == PermissionStatus.Granted)
                {
                    // Scanner is async void and not awaited, so this method finishes while the
                    // scan page is still opening.
                    Scanner();
                }
                else if (cameraStatus != PermissionStatus.Unknown)
                {
                    // A final status other than Granted or Unknown shows this alert and then sends
                    // the user back to the home screen.
                    await ((RootPage)(App.CustomePage ?? Application.Current.MainPage)).Detail.DisplayAlert("Camera Denied", "Can not continue, try again.", "OK");
                    ((RootPage)(App.CustomePage ?? Application.Current.MainPage)).Detail = new NavigationPage(new TappedHomeScreen());
                }
                else if (cameraStatus == PermissionStatus.Denied)
                {
                    await ((RootPage)(App.CustomePage ?? Application.Current.MainPage)).Detail.DisplayAlert("Camera Denied", "Can not continue, try again.", "OK");
                    ((RootPage)(App.CustomePage ?? Application.Current.MainPage)).Detail = new NavigationPage(new TappedHomeScreen());
                }
            }
            catch (Exception ex) { }
        }
    }
}
