/*
 * Launcher activity that shows the splash theme and at once starts MainActivity; NoHistory removes
 * it from the back stack, so Back never returns to it.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
namespace ObreRel.Droid
{
    [Activity(Label ="Task Manger" ,Theme = "@style/splashscreen", MainLauncher = true ,NoHistory =true)]
    public class SplashScreen : Activity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            StartActivity(typeof(MainActivity));   
            
        }
    }
}
