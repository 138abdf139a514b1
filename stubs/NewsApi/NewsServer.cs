// Stand-in for the news site's REST server: the routes that the app's RestApiArticleService
// calls, bound to the address it is given (127.0.0.1 here).
using System.Text.Json.Nodes;

namespace SelviMex.NewsApi
{
    /// <summary>
    /// Routes, all JSON with the app's property names:
    /// GET api/articles?offset=&amp;limit=&amp;rubric=&amp;tag= (normal articles, newest first),
    /// GET api/search?q=&amp;offset=&amp;limit= (204 No Content past the last hit),
    /// GET api/articles/{id}, api/advertorials, api/slider, api/slider/{id}, api/swipeads,
    /// api/galleries/{id}, api/pages/{id} (404 for an unknown id),
    /// POST api/articles/{id}/ratings with {"Rating": 1..5}, POST api/comments with a comment
    /// (400 when refused).
    /// </summary>
    public static class NewsServer
    {
        /// <summary>
        /// Starts a server with a fresh copy of news.json on url, e.g. http://127.0.0.1:5099 (port 0
        /// takes a free port, which app.Urls then names), and returns it running; posted comments
        /// and ratings last until it is stopped.
        /// </summary>
        public static WebApplication Start(string url)
        {
            var builder = WebApplication.CreateSlimBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
            builder.Logging.ClearProviders();
            var app = builder.Build();
            app.Urls.Add(url);

            var store = new NewsStore(Path.Combine(AppContext.BaseDirectory, "news.json"));

            app.MapGet("/api/articles", (int offset = 0, int limit = 10, int rubric = 0, int tag = 0) =>
                store.GetArticles(offset, limit, rubric, tag));
            app.MapGet("/api/search", (string q = "", int offset = 0, int limit = 20) =>
                store.Search(q, offset, limit) is JsonArray hits ? Results.Json(hits) : Results.NoContent());
            app.MapGet("/api/articles/{id:int}", (int id) => Found(store.GetArticle(id)));
            app.MapGet("/api/advertorials", () => store.GetAdvertorials());
            app.MapGet("/api/slider", () => store.GetSliderItems());
            app.MapGet("/api/slider/{id:int}", (int id) => Found(store.GetSliderItem(id)));
            app.MapGet("/api/swipeads", () => store.GetSwipeAds());
            app.MapGet("/api/galleries/{id:int}", (int id) => Found(store.GetGallery(id)));
            app.MapGet("/api/pages/{id:int}", (int id) => Found(store.GetPage(id)));

            app.MapPost("/api/articles/{id:int}/ratings", (int id, JsonObject vote) =>
            {
                int stars = (int?)vote["Rating"] ?? 0;
                if (stars < 1 || stars > 5)
                    return Results.BadRequest();
                return Found(store.AddRating(id, stars));
            });
            app.MapPost("/api/comments", (JsonObject comment) =>
                store.AddComment(comment) is JsonObject stored ? Results.Json(stored, statusCode: 201) : Results.BadRequest());

            app.StartAsync().GetAwaiter().GetResult();
            return app;
        }

        static IResult Found(JsonNode node)
        {
            return node == null ? Results.NotFound() : Results.Json(node);
        }
    }
}
