/*
 * Keeps the list of messaging topic titles the app has subscribed to, in a synchronous SQLite
 * table in the same database file as the favourites. Each method calls Init first, which opens and
 * caches the connection and creates the table on first use. Adding stores a title, and removing by
 * title deletes every matching row.
 */
using System.Collections.Generic;
using System.IO;
using SelviMex.Models;
using SQLite;
using Xamarin.Essentials;

namespace SelviMex.Services
{
    public static class FirebaseTopicsService
    {
        private static SQLiteConnection db;

        private static void Init()
        {
            if (db != null)
                return;

            var databasePath = Path.Combine(FileSystem.AppDataDirectory, Settings.DatabaseName);
            db = new SQLiteConnection(databasePath);

            db.CreateTable<FirebaseTopic>();
        }

        public static int AddFirebaseTopic(string title)
        {
            Init();
            var firebaseTopic = new FirebaseTopic
            {
                Title = title
            };

            // Insert returns the number of rows added, not the new row's key.
            return db.Insert(firebaseTopic);
        }

        public static void RemoveFirebaseTopic(string title)
        {
            Init();
            // Deletes each row whose title matches exactly, so a title added twice is removed in
            // one call.
            foreach(var ft in db.Table<FirebaseTopic>().Where(ft => ft.Title.Equals(title)))
            {
                RemoveFirebaseTopic(ft);
            }
        }
 
        public static void RemoveFirebaseTopic(FirebaseTopic topic)
        {
            Init();
            db.Delete(topic);
        }

        public static List<string> GetSubscribedTopics()
        {
            Init();
            List<string> topics = new List<string>();

            // Titles come back as stored, duplicates included.
            foreach (var topic in db.Table<FirebaseTopic>())
                topics.Add(topic.Title);

            return topics;
        }
      
    }
}
