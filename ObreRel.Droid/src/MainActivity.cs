/*
 * Starts the shared Forms app on Android. OnCreate initialises the current-activity, popup, Forms,
 * checkbox, image-circle and ZXing plugins, and only then loads App. Permission results go to the
 * permissions plugin and ZXing before the base class, and the back button is offered to any open
 * popup first.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using ImageCircle.Forms.Plugin.Droid;
using Plugin.CurrentActivity;
using Plugin.Permissions;

namespace ObreRel.Droid
{
    /// <summary>
    /// Started by SplashScreen; hosts the shared Forms app.
    /// </summary>
    [Activity(Label = "Task Manger", Theme = "@style/MainTheme", ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation)]
    public class MainActivity : Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            CrossCurrentActivity.Current.Init(this, savedInstanceState);
            Rg.Plugins.Popup.Popup.Init(this);
            Xamarin.Forms.Forms.Init(this, savedInstanceState);
            Messier16.Forms.Droid.Controls.CheckboxRenderer.Init();
            ImageCircleRenderer.Init();
            ZXing.Net.Mobile.Forms.Android.Platform.Init();
            // Runs last, after every Forms and plugin Init call, so pages are created with their
            // renderers already registered.
            LoadApplication(new App());
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            // Every permission result goes to both handlers, because neither call filters by
            // requestCode.
            PermissionsImplementation.Current.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            ZXing.Net.Mobile.Android.PermissionsHandler.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        public override void OnBackPressed()
        {
            // Lets an open popup page handle back before the navigation stack does.
            Rg.Plugins.Popup.Popup.SendBackPressed(base.OnBackPressed);
        }
    }
}
