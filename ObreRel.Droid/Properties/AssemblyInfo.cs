using System.Reflection;
using Plugin.Badge.Droid;
using Xamarin.Forms;

[assembly: AssemblyTitle("ObreRelDroid")]
[assembly: AssemblyVersion("1.0.0.0")]
// Draws the tab badges TappedHomeScreen sets through Plugin.Badge's TabBadge.
[assembly: ExportRenderer(typeof(TabbedPage), typeof(BadgedTabbedPageRenderer))]
