// Stands in for Microsoft.AppCenter: Start and SetUserId are recorded here, and nothing is sent anywhere.
using System;
using System.Collections.Generic;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        public static string AppSecret { get; private set; }
        public static List<Type> Services { get; } = new List<Type>();
        public static string UserId { get; private set; }

        /// <summary>
        /// Reports are recorded at once in this process; the real Crashes service saves them and
        /// sends them on the next launch.
        /// </summary>
        public static void Start(string appSecret, params Type[] services)
        {
            AppSecret = appSecret;
            Services.AddRange(services);
            if (Array.IndexOf(services, typeof(Crashes.Crashes)) >= 0)
                AppDomain.CurrentDomain.UnhandledException += (s, e) => Crashes.Crashes.Record(e.ExceptionObject as Exception);
        }

        public static void SetUserId(string userId) => UserId = userId;
    }
}
