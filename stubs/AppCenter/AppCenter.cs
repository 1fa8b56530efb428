// Stand-in for the Microsoft.AppCenter package (not served here): starting App Center and naming the
// user. Both are only recorded; nothing is sent anywhere.
using System;
using System.Collections.Generic;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        private static readonly List<Type> services = new List<Type>();

        /// <summary>
        /// The secret given to Start; null before.
        /// </summary>
        public static string AppSecret { get; private set; }

        /// <summary>
        /// The services started (such as Crashes).
        /// </summary>
        public static IReadOnlyList<Type> Services => services;

        /// <summary>
        /// The user named by SetUserId; crash reports carry it.
        /// </summary>
        public static string UserId { get; private set; }

        public static void Start(string appSecret, params Type[] services)
        {
            AppSecret = appSecret;
            foreach (var service in services)
                if (!AppCenter.services.Contains(service))
                    AppCenter.services.Add(service);
        }

        public static void SetUserId(string userId)
        {
            UserId = userId;
        }
    }
}
