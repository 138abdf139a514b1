using Newtonsoft.Json;
using SelviMex.Models;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace SelviMex.Services
{
    /// <summary>
    /// Reads articles, slider items, swipe ads, galleries and pages from the news REST server at
    /// Settings.RestApiBaseUrl, and posts ratings and comments to it. Lists are paged by offset;
    /// the batch size of each list is the limit asked for here.
    /// </summary>
    public static class RestApiArticleService
    {
        private static readonly HttpClient client = new HttpClient { BaseAddress = new Uri(Settings.RestApiBaseUrl) };

        /// <summary>
        /// The home feed, newest first, six at a time; sponsored articles are not part of it.
        /// </summary>
        public static Task<IEnumerable<Article>> GetArticles(int offset)
        {
            return Get<IEnumerable<Article>>($"api/articles?offset={offset}&limit=6");
        }

        public static Task<IEnumerable<Article>> GetArticlesFromRubric(int rubricId, int offset)
        {
            return Get<IEnumerable<Article>>($"api/articles?rubric={rubricId}&offset={offset}&limit=10");
        }

        public static Task<IEnumerable<Article>> GetArticlesFromTag(int tagId, int offset)
        {
            return Get<IEnumerable<Article>>($"api/articles?tag={tagId}&offset={offset}&limit=10");
        }

        /// <summary>
        /// Twenty hits at a time; null once the offset is past the last hit, as the server then
        /// answers 204 No Content.
        /// </summary>
        public static Task<IEnumerable<Article>> GetSearchArticles(int offset, string query)
        {
            return Get<IEnumerable<Article>>($"api/search?q={Uri.EscapeDataString(query ?? "")}&offset={offset}&limit=20");
        }

        public static Task<IEnumerable<SliderItem>> GetSliderItems()
        {
            return Get<IEnumerable<SliderItem>>("api/slider");
        }

        public static Task<IEnumerable<SwipeAdItem>> GetSwipeAdItems()
        {
            return Get<IEnumerable<SwipeAdItem>>("api/swipeads");
        }

        /// <summary>
        /// The sponsored articles (Type "advArticle"), which the home feed mixes into its list.
        /// </summary>
        public static Task<IEnumerable<Article>> GetAdvertorialArticles()
        {
            return Get<IEnumerable<Article>>("api/advertorials");
        }

        public static Task<Article> GetArticle(int id)
        {
            return Get<Article>($"api/articles/{id}");
        }

        public static Task<SliderItem> GetSliderItem(int id)
        {
            return Get<SliderItem>($"api/slider/{id}");
        }

        public static Task<Gallery> GetGallery(int id)
        {
            return Get<Gallery>($"api/galleries/{id}");
        }

        public static Task<SimpleContent> GetNavigationPage(int id)
        {
            return Get<SimpleContent>($"api/pages/{id}");
        }

        /// <summary>
        /// Sends the reader's single vote; the answer is not read, as the device already keeps
        /// the new figures.
        /// </summary>
        public static async Task PostStarRating(int articleId, int rating)
        {
            (await client.PostAsync($"api/articles/{articleId}/ratings", ToJson(new { Rating = rating }))).Dispose();
        }

        /// <summary>
        /// True when the server took the comment; it refuses one without author, e-mail or text,
        /// or for an unknown article.
        /// </summary>
        public static async Task<bool> PostComment(Comment comment)
        {
            using (var response = await client.PostAsync("api/comments", ToJson(comment)))
            {
                return response.IsSuccessStatusCode;
            }
        }

        /// <summary>
        /// GETs the path and reads its JSON; 204 No Content gives null, any other failure throws.
        /// </summary>
        private static async Task<T> Get<T>(string path)
        {
            using (var response = await client.GetAsync(path))
            {
                response.EnsureSuccessStatusCode();
                if (response.StatusCode == HttpStatusCode.NoContent)
                    return default(T);

                return JsonConvert.DeserializeObject<T>(await response.Content.ReadAsStringAsync());
            }
        }

        private static StringContent ToJson(object value)
        {
            return new StringContent(JsonConvert.SerializeObject(value), Encoding.UTF8, "application/json");
        }
    }
}
