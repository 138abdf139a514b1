// Stand-in for the news site's REST server: its news, read from news.json, and the comments and
// ratings posted to it, kept in memory.
using System.Text.Json;
using System.Text.Json.Nodes;

namespace SelviMex.NewsApi
{
    /// <summary>
    /// The news of one server run. Answers are copies of the stored items with the fields the site
    /// derives: image and web addresses, rubric and tag titles, galleries, comment count, rating
    /// average and related articles. Requests run in parallel, so every call takes one lock.
    /// </summary>
    public class NewsStore
    {
        const string ImageBaseUrl = "https://images.example/magazine";
        const string WebBaseUrl = "https://www.dealer-news.example";

        /// <summary>
        /// The fields only the article page shows; lists leave them out.
        /// </summary>
        static readonly string[] BodyFields = { "Text", "Gallery", "TitleDownload", "Downloads", "Paragraphs", "Comments" };

        readonly object gate = new object();
        readonly JsonObject data;
        readonly List<JsonObject> articles;

        public NewsStore(string path)
        {
            var options = new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip };
            data = JsonNode.Parse(File.ReadAllText(path), documentOptions: options).AsObject();
            // ISO dates sort as text; newest first.
            articles = data["Articles"].AsArray().Select(a => a.AsObject())
                .OrderByDescending(a => (string)a["OnlineDate"], StringComparer.Ordinal).ToList();
        }

        /// <summary>
        /// Normal articles as teasers, in the rubric and with the tag unless those are 0.
        /// </summary>
        public JsonArray GetArticles(int offset, int limit, int rubric, int tag)
        {
            lock (gate)
                return Page(Normal().Where(a => (rubric == 0 || Int(a, "RubricId") == rubric)
                                             && (tag == 0 || Int(a, "TagId") == tag)), offset, limit);
        }

        /// <summary>
        /// Normal articles whose title or teaser holds the query, in any case; null when the offset
        /// is past the last hit.
        /// </summary>
        public JsonArray Search(string query, int offset, int limit)
        {
            lock (gate)
            {
                var hits = Normal().Where(a => Holds(a, "Title", query) || Holds(a, "TeaserTitle", query)
                                            || Holds(a, "Teaser", query)).ToList();
                return offset < hits.Count ? Page(hits, offset, limit) : null;
            }
        }

        /// <summary>
        /// The sponsored articles (Type "advArticle"), which no other list holds.
        /// </summary>
        public JsonArray GetAdvertorials()
        {
            lock (gate)
                return ToArray(articles.Where(a => !IsNormal(a)).Select(Teaser));
        }

        /// <summary>
        /// The whole article with up to three newer-first articles of its tag, or null.
        /// </summary>
        public JsonObject GetArticle(int id)
        {
            lock (gate)
            {
                var article = FindArticle(id);
                if (article == null)
                    return null;

                int tagId = Int(article, "TagId");
                var full = Derive(article);
                full["ArticlesByTag"] = ToArray(Normal()
                    .Where(a => tagId != 0 && Int(a, "TagId") == tagId && Int(a, "Id") != id)
                    .Take(3).Select(Teaser));
                return full;
            }
        }

        public JsonArray GetSliderItems()
        {
            lock (gate)
                return ToArray(data["SliderItems"].AsArray().Select(s => SliderItem(s.AsObject())));
        }

        public JsonObject GetSliderItem(int id)
        {
            lock (gate)
            {
                var item = Find("SliderItems", id);
                return item == null ? null : SliderItem(item);
            }
        }

        /// <summary>
        /// The swipe ads in their order, which is their Position from 1.
        /// </summary>
        public JsonArray GetSwipeAds()
        {
            lock (gate)
                return ToArray(data["SwipeAds"].AsArray().Select((ad, i) =>
                {
                    var o = ad.DeepClone().AsObject();
                    o["HasBadge"] = !string.IsNullOrEmpty((string)ad["Badge"]);
                    o["Position"] = i + 1;
                    return o;
                }));
        }

        public JsonObject GetGallery(int id)
        {
            lock (gate)
            {
                var gallery = Find("Galleries", id);
                if (gallery != null)
                    gallery["Weburl"] = $"{WebBaseUrl}/galerie/{id}";
                return gallery;
            }
        }

        public JsonObject GetPage(int id)
        {
            lock (gate)
                return Find("Pages", id);
        }

        /// <summary>
        /// Counts one vote of stars into the article's rating and returns the new rating, or null
        /// for an unknown article.
        /// </summary>
        public JsonObject AddRating(int articleId, int stars)
        {
            lock (gate)
            {
                var article = FindArticle(articleId);
                if (article == null)
                    return null;

                if (article["StarRating"] is not JsonObject rating)
                    article["StarRating"] = rating = new JsonObject();
                rating["Rating"] = Int(rating, "Rating") + stars;
                rating["NbrRate"] = Int(rating, "NbrRate") + 1;
                return Rating(article);
            }
        }

        /// <summary>
        /// Keeps a comment with author, e-mail and text for a known article, first among its
        /// comments, and returns it as shown (the e-mail address is not shown); null when refused.
        /// </summary>
        public JsonObject AddComment(JsonObject comment)
        {
            string author = (string)comment["Author"], email = (string)comment["Email"], text = (string)comment["Text"];
            if (string.IsNullOrWhiteSpace(author) || string.IsNullOrWhiteSpace(email) || string.IsNullOrWhiteSpace(text))
                return null;

            lock (gate)
            {
                var article = FindArticle(Int(comment, "ArticleId"));
                if (article == null)
                    return null;

                var stored = new JsonObject { ["Author"] = author, ["Text"] = text, ["OnlineDate"] = DateTime.Now.ToString("s") };
                if (article["Comments"] is not JsonArray comments)
                    article["Comments"] = comments = new JsonArray();
                comments.Insert(0, stored);
                return stored.DeepClone().AsObject();
            }
        }

        IEnumerable<JsonObject> Normal()
        {
            return articles.Where(IsNormal);
        }

        static bool IsNormal(JsonObject article)
        {
            return (string)article["Type"] != "advArticle";
        }

        JsonObject FindArticle(int id)
        {
            return articles.FirstOrDefault(a => Int(a, "Id") == id);
        }

        /// <summary>
        /// A copy of the item of that id in the named list, or null.
        /// </summary>
        JsonObject Find(string list, int id)
        {
            return data[list].AsArray().FirstOrDefault(o => Int(o.AsObject(), "Id") == id)?.DeepClone().AsObject();
        }

        JsonArray Page(IEnumerable<JsonObject> list, int offset, int limit)
        {
            return ToArray(list.Skip(offset).Take(limit).Select(Teaser));
        }

        JsonObject Teaser(JsonObject article)
        {
            var o = Derive(article);
            foreach (var field in BodyFields)
                o.Remove(field);
            return o;
        }

        /// <summary>
        /// A copy of the stored article with the derived fields in place of RubricId and GalleryId.
        /// </summary>
        JsonObject Derive(JsonObject article)
        {
            int id = Int(article, "Id"), tagId = Int(article, "TagId");
            var o = article.DeepClone().AsObject();
            o.Remove("RubricId");
            o.Remove("GalleryId");

            o["Type"] ??= "article";
            o["TeaserTitle"] ??= (string)article["Title"];
            o["NavigationTitle"] = (string)data["Rubrics"][Int(article, "RubricId").ToString()];
            o["HasTag"] = tagId != 0;
            if (tagId != 0)
                o["TagTitle"] = (string)data["Tags"][tagId.ToString()];
            o["ImageUrl"] = $"{ImageBaseUrl}/thumb_750x422/artikel/{id}.jpg";
            o["TeaserImageUrl"] = $"{ImageBaseUrl}/thumb_360x203/artikel/{id}.jpg";
            o["Weburl"] = $"{WebBaseUrl}/artikel/{id}";

            var gallery = Find("Galleries", Int(article, "GalleryId"));
            o["HasGallery"] = gallery != null ? "1" : "0";
            if (gallery != null)
                o["Gallery"] = gallery;
            if (o["Paragraphs"] is JsonArray paragraphs)
            {
                foreach (var paragraph in paragraphs.OfType<JsonObject>().Where(p => p["GalleryId"] != null))
                {
                    paragraph["Gallery"] = Find("Galleries", Int(paragraph, "GalleryId"));
                    paragraph.Remove("GalleryId");
                }
            }

            o["CommentCount"] = (article["Comments"] as JsonArray)?.Count ?? 0;
            var rating = Rating(article);
            o["HasRating"] = Int(rating, "NbrRate") > 0;
            o["StarRating"] = rating;
            return o;
        }

        /// <summary>
        /// Rating is the sum of all stars, NbrRate the number of votes, Average their quotient to
        /// one place.
        /// </summary>
        static JsonObject Rating(JsonObject article)
        {
            var stored = article["StarRating"] as JsonObject;
            int total = stored == null ? 0 : Int(stored, "Rating"), votes = stored == null ? 0 : Int(stored, "NbrRate");
            return new JsonObject
            {
                ["Rating"] = total,
                ["NbrRate"] = votes,
                ["Average"] = votes == 0 ? 0 : Math.Round((double)total / votes, 1)
            };
        }

        JsonObject SliderItem(JsonObject item)
        {
            var o = item.DeepClone().AsObject();
            o["HasKicker"] = !string.IsNullOrEmpty((string)item["Kicker"]);
            return o;
        }

        static bool Holds(JsonObject article, string field, string query)
        {
            return ((string)article[field] ?? "").Contains(query, StringComparison.OrdinalIgnoreCase);
        }

        static int Int(JsonObject o, string name)
        {
            return (int?)o[name] ?? 0;
        }

        static JsonArray ToArray(IEnumerable<JsonObject> items)
        {
            return new JsonArray(items.ToArray<JsonNode>());
        }
    }
}
