/*
 * Stands in for the Microsoft.AppCenter, Microsoft.AppCenter.Analytics and
 * Microsoft.AppCenter.Crashes packages. There is no App Center service to report to here; Start
 * only remembers which services the app started.
 */
using System;
using System.Collections.Generic;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        /// <summary>
        /// The services passed to Start, in order.
        /// </summary>
        public static List<Type> StartedServices { get; } = new List<Type>();

        public static void Start(string appSecret, params Type[] services)
        {
            foreach (var service in services)
                if (!StartedServices.Contains(service))
                    StartedServices.Add(service);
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
