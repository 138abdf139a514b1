/*
 * Stores article favourites in a local SQLite table in the app data folder and reads them back.
 * Every public method first awaits Init, which opens the async connection and creates the Favorite
 * table on first use, then reuses the cached connection. Each row is keyed by its own Id, while
 * ArticleId links it to an article. Callers remove a favourite either by row key or by article id.
 */
using SelviMex.Models;
using SQLite;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;
using Xamarin.Essentials;

namespace SelviMex.Services
{
    public static class FavoriteService
    {
        /// <summary>
        /// Created by Init on first use and shared by every later call.
        /// </summary>
        private static SQLiteAsyncConnection db;

        private static async Task Init()
        {

            if (db != null)
                return;

            var databasePath = System.IO.Path.Combine(FileSystem.AppDataDirectory, Settings.DatabaseName);
            db = new SQLiteAsyncConnection(databasePath);

            // CreateTableAsync keeps an existing table and its rows, so favourites saved earlier
            // survive a restart.
            await db.CreateTableAsync<Favorite>();
        }

        public static async Task AddFavorite(int articleId,
                                                string title,
                                                string navigationTitle,
                                                DateTime onlineDate,
                                                string imageUrl)
        {
            await Init();

            // No duplicate check is made, so adding the same article twice stores two rows;
            // getFavoriteCountByArticleId tells whether one exists. CreatedAt is stamped with
            // local time and drives the ordering in GetFavorites.
            Favorite favorite = new Favorite
            {
                ArticleId = articleId,
                Title = title,
                NavigationTitle = navigationTitle,
                OnlineDate = onlineDate,
                ImageUrl = imageUrl,
                CreatedAt = DateTime.Now
            };

            await db.InsertAsync(favorite);
        }

        public static async Task RemoveFavorite(int id)
        {
            await Init();
            // Deletes by the row's primary key, not by article id.
            await db.DeleteAsync<Favorite>(id);
        }

        public static async Task RemoveFavoriteByArticleId(int articleId)
        {
            await Init();
            var favorite = await db.Table<Favorite>()
                .Where(f => f.ArticleId.Equals(articleId))
                .FirstOrDefaultAsync();

            // Only the first matching row is deleted, so an article stored twice keeps one row.
            if (favorite != null)
            {
                await db.DeleteAsync<Favorite>(favorite.Id);
            }
        }

        public static async Task<Favorite> getFavoriteByArticleId(int articleId)
        {
            await Init();
            // FirstAsync throws when no row matches instead of returning null, unlike the
            // FirstOrDefaultAsync lookup above.
            return await db.Table<Favorite>().Where(f => f.ArticleId.Equals(articleId)).FirstAsync();
        }

        public static async Task<int> getFavoriteCountByArticleId(int articleId)
        {
            await Init();
            return await db.Table<Favorite>()
                .Where(f => f.ArticleId.Equals(articleId)).CountAsync();
        }

        public static async Task<IEnumerable<Favorite>> GetFavorites()
        {
            await Init();
            // Newest first by CreatedAt; the whole table is loaded into one list.
            return await db.Table<Favorite>().OrderByDescending(f => f.CreatedAt).ToListAsync();
        }
    }
}
