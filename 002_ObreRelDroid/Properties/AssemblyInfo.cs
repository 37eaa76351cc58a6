using System.Reflection;
using Android.App;

[assembly: AssemblyTitle("ObreRelDroid")]
[assembly: AssemblyVersion("1.0.0.0")]

[assembly: UsesPermission(Android.Manifest.Permission.Internet)]
[assembly: UsesPermission(Android.Manifest.Permission.AccessNetworkState)]
