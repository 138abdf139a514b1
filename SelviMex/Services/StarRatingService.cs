using SelviMex.Models;
using SQLite;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace SelviMex.Services
{
    /// <summary>
    /// Stores the reader's article ratings in the app database, beside the favourites, through one
    /// lazily opened async connection.
    /// </summary>
    public static class StarRatingService
    {
        private static SQLiteAsyncConnection db;

        private static async Task Init()
        {
            if (db != null)
                return;

            var databasePath = System.IO.Path.Combine(FileSystem.AppDataDirectory, Settings.DatabaseName);
            db = new SQLiteAsyncConnection(databasePath);

            await db.CreateTableAsync<StarRating>();
        }

        public static async Task<int> getRatingCountByArticleId(int articleId)
        {
            await Init();
            return await db.Table<StarRating>()
                .Where(r => r.ArticleId.Equals(articleId)).CountAsync();
        }

        /// <summary>
        /// The first stored rating of the article, or null when it has none.
        /// </summary>
        public static async Task<StarRating> getRatingByArticleId(int articleId)
        {
            await Init();
            return await db.Table<StarRating>()
                .Where(r => r.ArticleId.Equals(articleId)).FirstOrDefaultAsync();
        }

        /// <summary>
        /// Keeps the article's figures after the reader's vote: the sum of all stars, their
        /// average and the number of votes.
        /// </summary>
        public static async Task AddRating(int articleId, int total, double average, int nbrRate)
        {
            await Init();

            StarRating starRating = new StarRating
            {
                ArticleId = articleId,
                Rating = total,
                Average = average,
                NbrRate = nbrRate
            };

            await db.InsertAsync(starRating);
        }
    }
}
