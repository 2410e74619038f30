// Stand-in for the App Center SDK (Microsoft.AppCenter, .Analytics, .Crashes): no telemetry
// service is reached; each call prints one line to the log.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        /// <summary>
        /// appSecret is ignored here, while the real SDK needs it to reach the app's App Center
        /// project.
        /// </summary>
        public static void Start(string appSecret, params Type[] services)
        {
            Console.Error.WriteLine("APPCENTER: start " + string.Join(",", services.Select(s => s.Name)));
        }
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public class Analytics
    {
        public static void TrackEvent(string name, IDictionary<string, string> properties = null)
        {
            Console.Error.WriteLine("EVENT: " + name + Crashes.Crashes.Format(properties));
        }
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public class Crashes
    {
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null)
        {
            Console.Error.WriteLine("CRASH: " + exception.GetType().Name + ": " + exception.Message + Format(properties));
        }

        internal static string Format(IDictionary<string, string> properties)
        {
            return properties == null ? "" : " " + string.Join(" ", properties.Select(p => p.Key + "=" + p.Value));
        }
    }
}
