/*
 * Stands in for the Microsoft.AppCenter, Microsoft.AppCenter.Analytics and
 * Microsoft.AppCenter.Crashes packages. There is no App Center service to report to here; Start
 * does nothing.
 */
using System;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        public static void Start(string appSecret, params Type[] services)
        {
        }
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public class Analytics
    {
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public class Crashes
    {
    }
}
