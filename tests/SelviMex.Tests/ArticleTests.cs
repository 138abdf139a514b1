using System;
using System.Linq;
using System.Threading.Tasks;
using SelviMex.Firebase;
using SelviMex.Host;
using SelviMex.Models;
using SelviMex.Services;
using SelviMex.ViewModels;
using SelviMex.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace SelviMex.Tests
{
    /// <summary>
    /// The article page as the shell opens it: body, related articles, comments, favourite,
    /// rating, comment form, share and downloads, and the stores and posts behind them.
    /// </summary>
    public class ArticleTests
    {
        [Fact]
        public void ArticlePageBuildsBodyRelatedArticlesAndComments()
        {
            TestApp.Run(async () =>
            {
                var page = (ArticleDetailPage)await TestApp.Open("ArticleDetailPage?id=1001");
                // Each part is searched for only after the end of the previous match, so this
                // checks on-screen order as well as presence. That is also why "[Button: Zur
                // Bildergallerie]" is listed twice, once per gallery block.
                AssertInOrder(HeadlessHost.Render(page),
                    "20.06.2025", "#Elektromobilität", "Händler erwarten Schub bei E-Auto-Leasing",
                    "Rund zwei Drittel", "Bildergalerie: Leasing im Autohaus", "[Button: Zur Bildergallerie]",
                    "Downloads zum Artikel", "Umfrage Leasing 2025 (1,2 MB, PDF)",
                    "Flotten stellen schneller um",
                    "[Image: https://images.example/magazine/thumb_750x422/artikel/1001-2.jpg]", "Leasingberatung im Autohaus",
                    "[Web: iframe https://video.example/embed/4711]",
                    "Bildergalerie: Stimmen aus dem Handel", "[Button: Zur Bildergallerie]",
                    "Zur Umfrage", "Befragt wurden 400 Autohäuser", "Methodik (90 KB, PDF)",
                    "portrait/lindner.jpg]", "Petra Lindner", "Ohne Leasing verkaufen",
                    "[Button: Weitere Meldungen]", "Autohaus Weber", "[Button: Weitere Kommentare]");

                var related = page.FindByName<StackLayout>("ArticlesByTagWrapper");
                var relatedIds = new System.Collections.Generic.List<int>();
                // The predicate always returns false so the search never stops early and every
                // recognizer under the wrapper is seen. Ids are taken once each, in first-seen
                // order, because one related article may carry more than one tap target.
                HeadlessHost.Find<TapGestureRecognizer>(related, t =>
                {
                    if (t.Command == page.NavToDetailCommand && !relatedIds.Contains(((Article)t.CommandParameter).Id))
                        relatedIds.Add(((Article)t.CommandParameter).Id);
                    return false;
                });
                Assert.Equal(new[] { 1003, 1005, 1008 }, relatedIds);

                var more = page.FindByName<StackLayout>("ArticleMoreCommentsWrapper");
                // Further comments start hidden. The button shows them and then hides itself.
                Assert.False(more.IsVisible);
                Assert.DoesNotContain("M. Schulte", HeadlessHost.Render(page));
                var moreButton = HeadlessHost.Find<Button>(page, b => b.Text == "Weitere Kommentare");
                ((IButtonController)moreButton).SendClicked();
                await HeadlessHost.WaitIdleAsync(page);
                Assert.True(more.IsVisible);
                Assert.False(moreButton.IsVisible);
                Assert.Contains("M. Schulte", HeadlessHost.Render(page));
            });
        }

        [Fact]
        public void ShareSharesWebLinkAndDownloadOpensFileAndIsLogged()
        {
            TestApp.Run(async () =>
            {
                var page = (ArticleDetailPage)await TestApp.Open("ArticleDetailPage?id=1001");
                // Share.Requested, Browser.Opened and the analytics log keep entries from earlier
                // tests, so only what is added after these counts is checked.
                int shares = Share.Requested.Count, opened = Browser.Opened.Count, logged = FirebaseAnalyticsService.Log.Count;

                ((IButtonController)HeadlessHost.Find<Button>(page, b => b.Text == "Teilen")).SendClicked();
                var tap = HeadlessHost.Find<TapGestureRecognizer>(page, t => t.CommandParameter is Download d && d.Id == 803);
                tap.Command.Execute(tap.CommandParameter);
                await HeadlessHost.WaitIdleAsync(page);

                Assert.Equal(page.Article.Weburl, Assert.Single(Share.Requested.Skip(shares)).Uri);
                Assert.StartsWith("https://", page.Article.Weburl);
                Assert.Equal("https://media1.dealer-news.example/downloads/methodik.pdf", Assert.Single(Browser.Opened.Skip(opened)));
                // One download gives exactly one analytics entry. Its file_name and link_domain
                // match the last path segment and the host of the opened URL.
                var entry = Assert.Single(FirebaseAnalyticsService.Log.Skip(logged));
                Assert.StartsWith("event file_download ", entry);
                Assert.Contains("file_name=methodik.pdf", entry);
                Assert.Contains("link_domain=media1.dealer-news.example", entry);
            });
        }

        [Fact]
        public void FavoriteButtonAddsTheFavoritesTabListsNewestFirstAndRemoves()
        {
            TestApp.Run(async () =>
            {
                // 1010 is marked before 1011, so 1011 is the newer favourite. A count of 1
                // afterwards assumes neither id was marked before.
                foreach (var id in new[] { 1010, 1011 })
                {
                    var article = (ArticleDetailPage)await TestApp.Open($"ArticleDetailPage?id={id}");
                    int logged = FirebaseAnalyticsService.Log.Count;
                    var button = HeadlessHost.Find<Button>(article, b => b.Command == article.FavoriteCommand);
                    Assert.Equal("Merken", button.Text);
                    ((IButtonController)button).SendClicked();
                    await HeadlessHost.WaitIdleAsync(article);
                    Assert.Equal("Gemerkt", button.Text);
                    Assert.Equal(1, await FavoriteService.getFavoriteCountByArticleId(id));
                    Assert.StartsWith("event add_to_favorite ", Assert.Single(FirebaseAnalyticsService.Log.Skip(logged)));
                }

                var page = await TestApp.OpenAtRoot("tab:Favoriten");
                var vm = (StoredFavoritesViewModel)page.BindingContext;
                var ids = vm.StoredFavorites.Select(f => f.ArticleId).ToList();
                // The >= 0 check is needed because a missing 1011 gives IndexOf -1, which would
                // pass the "<" comparison on its own.
                Assert.True(ids.IndexOf(1011) >= 0 && ids.IndexOf(1011) < ids.IndexOf(1010));

                var swipe = HeadlessHost.Find<SwipeView>(page, s => ((Favorite)s.BindingContext).ArticleId == 1011)
                    .RightItems.OfType<SwipeItemView>().Single();
                swipe.Command.Execute(swipe.CommandParameter);
                await HeadlessHost.WaitIdleAsync(page);
                Assert.DoesNotContain(vm.StoredFavorites, f => f.ArticleId == 1011);
                Assert.Equal(0, await FavoriteService.getFavoriteCountByArticleId(1011));

                // The kept favourite opens from the list, marked, and its button removes it.
                var open = HeadlessHost.Find<TapGestureRecognizer>(page, t => (t.CommandParameter as Favorite)?.ArticleId == 1010);
                open.Command.Execute(open.CommandParameter);
                // Executing the tap navigates, and ShowAsync returns the page the shell now shows.
                var detail = (ArticleDetailPage)await HeadlessHost.ShowAsync(Shell.Current);
                var again = HeadlessHost.Find<Button>(detail, b => b.Command == detail.FavoriteCommand);
                Assert.Equal("Gemerkt", again.Text);
                ((IButtonController)again).SendClicked();
                await HeadlessHost.WaitIdleAsync(detail);
                Assert.Equal("Merken", again.Text);
                Assert.Equal(0, await FavoriteService.getFavoriteCountByArticleId(1010));
                // Back to the root, so later tests don't open on top of this detail page.
                await Shell.Current.Navigation.PopToRootAsync(false);
            });
        }

        [Fact]
        public void RatingIsCountedOnceKeptAndPosted()
        {
            TestApp.Run(async () =>
            {
                // Read before the page opens, because voting posts to the server and changes these
                // numbers.
                var server = (await RestApiArticleService.GetArticle(1003)).StarRating;
                var page = (ArticleDetailPage)await TestApp.Open("ArticleDetailPage?id=1003");
                Assert.False(page.rating.ReadOnly);

                page.rating.Value = 4;
                await HeadlessHost.WaitIdleAsync(page);
                // Code may still set Value after the control turns read-only, so this second
                // change checks that the page itself counts only the first vote.
                page.rating.Value = 2;
                await HeadlessHost.WaitIdleAsync(page);

                // Rating is the running sum of votes, so the new average is (sum + 4) / (count +
                // 1), rounded to one place. The later 2 never enters the sum.
                double average = Math.Round((server.Rating + 4.0) / (server.NbrRate + 1), 1);
                Assert.Equal(4.0, average); // 12 + 4 over 4 votes with the data as shipped
                Assert.Equal(server.NbrRate + 1, page.Article.StarRating.NbrRate);
                Assert.Equal(average, page.Article.StarRating.Average);
                Assert.True(page.rating.ReadOnly);
                Assert.Contains($"{average:0.0} ({server.NbrRate + 1} Bewertungen)", HeadlessHost.Render(page));

                // Exactly one local record, which the reopened page below uses to show the rating
                // and keep it read-only.
                Assert.Equal(1, await StarRatingService.getRatingCountByArticleId(1003));
                var kept = await StarRatingService.getRatingByArticleId(1003);
                Assert.Equal((server.Rating + 4, average, server.NbrRate + 1), (kept.Rating, kept.Average, kept.NbrRate));
                Assert.Equal(server.NbrRate + 1, (await RestApiArticleService.GetArticle(1003)).StarRating.NbrRate);

                var reopened = (ArticleDetailPage)await TestApp.Open("ArticleDetailPage?id=1003");
                Assert.True(reopened.Article.IsRated);
                Assert.Equal(average, reopened.rating.Value);
                Assert.True(reopened.rating.ReadOnly);
            });
        }

        [Fact]
        public void RatingRoundedToZeroIsNoVote()
        {
            TestApp.Run(async () =>
            {
                // An article without any votes may have no StarRating, which counts as 0.
                var before = (await RestApiArticleService.GetArticle(1027)).StarRating?.NbrRate ?? 0;
                var page = (ArticleDetailPage)await TestApp.Open("ArticleDetailPage?id=1027");
                // 0.4 rounds to 0 stars: no vote is stored or posted, and the reader may still
                // rate.
                page.rating.Value = 0.4;
                await HeadlessHost.WaitIdleAsync(page);

                Assert.False(page.Article.IsRated);
                Assert.False(page.rating.ReadOnly);
                Assert.Equal(0, await StarRatingService.getRatingCountByArticleId(1027));
                Assert.Equal(before, (await RestApiArticleService.GetArticle(1027)).StarRating?.NbrRate ?? 0);
            });
        }

        [Fact]
        public void CommentFormRefusesEmptyOrBadFieldsAndPostsGoodOne()
        {
            TestApp.Run(async () =>
            {
                int count = (await RestApiArticleService.GetArticle(1012)).CommentCount;
                var page = (ArticleDetailPage)await TestApp.Open("ArticleDetailPage?id=1012");
                var form = page.FindByName<StackLayout>("CommentForm");
                var send = (IButtonController)HeadlessHost.Find<Button>(page, b => b.Text == "Absenden");

                send.SendClicked();
                await HeadlessHost.WaitIdleAsync(page);
                Assert.False(page.CommentNameValid || page.CommentEmailValid || page.CommentTextValid);

                page.FindByName<Entry>("CommentName").Text = "Autohaus Kramer";
                page.FindByName<Editor>("CommentText").Text = "Bei uns sieht es genauso aus.";
                // Name and text are now valid, but "a@b" is refused as an email. Nothing is posted
                // and the form stays with its button.
                page.FindByName<Entry>("CommentEmail").Text = "a@b";
                send.SendClicked();
                await HeadlessHost.WaitIdleAsync(page);
                Assert.True(page.CommentNameValid && page.CommentTextValid);
                Assert.False(page.CommentEmailValid);
                Assert.Contains(form.Children, c => c is Button);
                Assert.Equal(count, (await RestApiArticleService.GetArticle(1012)).CommentCount);

                page.FindByName<Entry>("CommentEmail").Text = "kramer@autohaus.example";
                send.SendClicked();
                await HeadlessHost.WaitIdleAsync(page);
                // On success the whole form is replaced by a single label.
                Assert.Equal("You did it (finally)!", ((Label)Assert.Single(form.Children)).Text);
                var article = await RestApiArticleService.GetArticle(1012);
                Assert.Equal(count + 1, article.CommentCount);
                Assert.Contains(article.Comments, c => c.Author == "Autohaus Kramer" && c.Text == "Bei uns sieht es genauso aus.");
            });
        }

        [Fact]
        public void ImagesFollowThePageWidth()
        {
            TestApp.Run(async () =>
            {
                var page = (ArticleDetailPage)await TestApp.Open("ArticleDetailPage?id=1002");
                // SvgCachedImage derives from CachedImage, so SVG icons are excluded to reach the
                // header photo.
                var header = HeadlessHost.Find<FFImageLoading.Forms.CachedImage>(page, i => !(i is FFImageLoading.Svg.Forms.SvgCachedImage));
                try
                {
                    var wide = new Rectangle(0, 0, 720, 780);
                    Application.Current.MainPage.Layout(wide);
                    page.Layout(wide);

                    // The height follows a 16:9 ratio of the width: 720 * 9 / 16 = 405. The 780
                    // height plays no part.
                    Assert.Equal(405, page.ImgHeightRequest);
                    Assert.Equal(405, header.HeightRequest);
                }
                finally
                {
                    // Shown again even on failure, so the 720-wide layout set here does not carry
                    // into later tests.
                    await HeadlessHost.ShowAsync(Shell.Current);
                }
            });
        }

        [Fact]
        public void ArticlePageShownAgainIsNotBuiltTwice()
        {
            TestApp.Run(async () =>
            {
                var page = (ArticleDetailPage)await TestApp.Open("ArticleDetailPage?id=1001");
                var loaded = page.Article;
                var gallery = HeadlessHost.Find<Button>(page, b => b.Text == "Zur Bildergallerie");
                gallery.Command.Execute(gallery.CommandParameter);
                Assert.IsType<GalleryDetailPage>(await HeadlessHost.ShowAsync(Shell.Current));
                await Shell.Current.GoToAsync("..");
                // Returning from the gallery shows the same page instance, but the article is
                // loaded again as a new object.
                Assert.Same(page, await HeadlessHost.ShowAsync(Shell.Current));
                Assert.NotSame(loaded, page.Article);

                // Reloading must not add controls twice: each container keeps the child count of
                // the first build.
                Assert.Single(page.FindByName<Grid>("RatingGrid").Children);
                Assert.Single(page.FindByName<StackLayout>("ExtraContentWrapper").Children);
                Assert.Equal(4, page.FindByName<StackLayout>("ArticlesByTagWrapper").Children.Count);
                Assert.Equal(2, page.FindByName<StackLayout>("ArticleCommentsWrapper").Children.Count);
                Assert.Single(page.FindByName<StackLayout>("ArticleMoreCommentsWrapper").Children);
            });
        }

        [Fact]
        public void FavoriteStoreKeepsDuplicatesAndRemovalByArticleTakesOne()
        {
            TestApp.Run(async () =>
            {
                for (int i = 0; i < 2; i++)
                    await FavoriteService.AddFavorite(990001, "T", "N", DateTime.Now, "");
                Assert.Equal(2, await FavoriteService.getFavoriteCountByArticleId(990001));
                await FavoriteService.RemoveFavoriteByArticleId(990001);
                Assert.Equal(1, await FavoriteService.getFavoriteCountByArticleId(990001));
                // Removes the second copy, so no test favourite stays in the store.
                await FavoriteService.RemoveFavoriteByArticleId(990001);
            });
        }

        [Fact]
        public void CommentForUnknownArticleIsRefused()
        {
            TestApp.Run(async () =>
                Assert.False(await RestApiArticleService.PostComment(new Comment { ArticleId = 990002, Author = "A", Email = "a@b.de", Text = "T" })));
        }

        /// <summary>
        /// Matches are ordinal and start after the previous match's end, so a repeated part needs
        /// its own later occurrence.
        /// </summary>
        static void AssertInOrder(string text, params string[] parts)
        {
            int at = 0;
            foreach (var part in parts)
            {
                int found = text.IndexOf(part, at, StringComparison.Ordinal);
                Assert.True(found >= 0, $"\"{part}\" not found after position {at} in:\n{text}");
                at = found + part.Length;
            }
        }
    }
}
