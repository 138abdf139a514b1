// Stand-in for the Android head's Firebase Messaging topics: keeps and prints each subscription and unsubscription.
using System;
using System.Collections.Generic;
using SelviMex.Services;

namespace SelviMex.Firebase
{
    public class FirebaseNotificationsService : IFirebaseNotificationsService
    {
        /// <summary>
        /// Every call, oldest first, e.g. "subscribe TopNews" or "unsubscribe Handel".
        /// </summary>
        public static IList<string> Log { get; } = new List<string>();

        public void Subscribe(string topic)
        {
            Write($"subscribe {topic}");
        }

        public void Unsubscribe(string topic)
        {
            Write($"unsubscribe {topic}");
        }

        private static void Write(string entry)
        {
            Log.Add(entry);
            Console.WriteLine($"[push] {entry}");
        }
    }
}
