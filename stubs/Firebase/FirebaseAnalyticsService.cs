// Stand-in for the Android head's Firebase Analytics service: keeps and prints each screen view and event.
using System;
using System.Collections.Generic;
using System.Linq;
using SelviMex.Services;

namespace SelviMex.Firebase
{
    public class FirebaseAnalyticsService : IFirebaseAnalyticsService
    {
        /// <summary>
        /// Every call, oldest first, e.g. "screen_view Homepage/HomeView" or
        /// "event home_slide_view title=... id=12".
        /// </summary>
        public static IList<string> Log { get; } = new List<string>();

        public void LogScreenView(string screenName, string screenClass)
        {
            Write($"screen_view {screenName}/{screenClass}");
        }

        public void LogEvent(string eventName, IDictionary<string, string> parameters)
        {
            Write($"event {eventName} " + string.Join(" ", parameters.Select(p => $"{p.Key}={p.Value}")));
        }

        private static void Write(string entry)
        {
            Log.Add(entry);
            Console.WriteLine($"[analytics] {entry}");
        }
    }
}
