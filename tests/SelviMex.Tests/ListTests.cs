/*
 * Drives the paged article lists through the headless host and checks the list rules the service
 * layer keeps. Each test runs inside TestApp.Run and opens a page by shell route. It then acts
 * through the Ids, More, Refresh and Search helpers, which find the page's first matching view;
 * every helper but Ids waits for the page to go idle before the assertions read the list back. The
 * app, its shell and the analytics log are shared across tests, so a test that counts log entries
 * first notes the log's length and looks only past it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using SelviMex.Firebase;
using SelviMex.Host;
using SelviMex.Models;
using SelviMex.Services;
using SelviMex.Views;
using Xamarin.Forms;
using Xunit;

namespace SelviMex.Tests
{
    /// <summary>
    /// The paged lists: a rubric tab, a tag page and the search tab, as the reader scrolls,
    /// pulls to refresh, searches and taps; and the list rules they rest on.
    /// </summary>
    public class ListTests
    {
        [Fact]
        public void RubricTabPagesOnAndRefreshStartsOverWithItsFirstTen()
        {
            // Run hosts the body on the main thread and fails the test if app code threw there
            // meanwhile.
            TestApp.Run(async () =>
            {
                // A new shell, so the rubric page loads now rather than in an earlier test.
                Application.Current.MainPage = new AppShell();
                // The log keeps entries from earlier tests, so only entries after this mark are
                // searched.
                var logged = FirebaseAnalyticsService.Log.Count;
                var page = await TestApp.Open("tab:AUTOHANDEL");
                Assert.IsType<ArticlesOverviewPage>(page);
                Assert.Contains("screen_view Autohandel/ArticlesOverview", FirebaseAnalyticsService.Log.Skip(logged));
                var first = Ids(page);
                Assert.Equal(10, first.Count);

                await More(page);
                var all = Ids(page);
                // Counted after Distinct, so this checks that 14 different articles show: 10 from
                // the first batch and 4 from the next.
                Assert.Equal(14, all.Distinct().Count());
                // The second batch is appended; the first ten keep their place and order at the
                // front.
                Assert.Equal(first, all.Take(10));

                await Refresh(page);
                // Refresh replaces the whole list with the first batch rather than adding to it.
                Assert.Equal(first, Ids(page));
            });
        }

        [Fact]
        public void TagPageShowsItsTitlePagesOnAndRefreshStartsOver()
        {
            TestApp.Run(async () =>
            {
                var page = await TestApp.Open("TagPage?TagId=5&TagTitle=Elektromobilität");
                Assert.IsType<TagPage>(page);
                var screen = HeadlessHost.Render(page);
                // The range needs the title's index to be at least 0, so it is present, and no
                // later than the first list item; if either text is missing, IndexOf gives -1 and
                // the check fails.
                Assert.InRange(screen.IndexOf("#Elektromobilität"), 0, screen.IndexOf("-- item 1 of"));
                var first = Ids(page);
                Assert.Equal(10, first.Count);

                await More(page);
                Assert.Equal(12, Ids(page).Distinct().Count());

                await Refresh(page);
                Assert.Equal(first, Ids(page));
            });
        }

        [Fact]
        public void SearchPagesUntilNoMoreHitsAndANewQueryStartsOverAndOpensAHit()
        {
            TestApp.Run(async () =>
            {
                var page = await TestApp.Open("tab:Suche");
                // Marked after the tab opens, so only entries from the searches below are counted.
                var logged = FirebaseAnalyticsService.Log.Count;

                await Search(page, "Händler");
                // A search batch holds 20 hits against 10 on the rubric and tag lists.
                Assert.Equal(20, Ids(page).Count);
                await More(page);
                Assert.Equal(24, Ids(page).Distinct().Count());
                await More(page);
                // Count without Distinct: once hits run out, a further More adds nothing, not even
                // repeats.
                Assert.Equal(24, Ids(page).Count);

                await Search(page, "Wasserstoff");
                // A new query replaces the earlier hits instead of joining them.
                Assert.Equal(new[] { 1022 }, Ids(page));
                // One view_search_results per query; the two More calls log none.
                Assert.Equal(2, FirebaseAnalyticsService.Log.Skip(logged).Count(e => e.StartsWith("event view_search_results")));

                // The tap recognizer whose parameter is article 1022 is executed as a tap would
                // run it.
                var tap = HeadlessHost.Find<TapGestureRecognizer>(page, t => (t.CommandParameter as Article)?.Id == 1022);
                tap.Command.Execute(tap.CommandParameter);
                // The shell navigates to the detail page, which holds the id as a string.
                var detail = Assert.IsType<ArticleDetailPage>(await HeadlessHost.ShowAsync(Shell.Current));
                Assert.Equal("1022", detail.ArticleId);
            });
        }

        [Fact]
        public void NewSearchWhileMoreHitsLoadShowsOnlyTheNewQuery()
        {
            TestApp.Run(async () =>
            {
                var page = await TestApp.Open("tab:Suche");
                await Search(page, "Händler");
                // The threshold is raised without waiting, so the second query starts while the
                // first query's next batch is still loading; the assertion checks that this late
                // batch is not added to the new hits.
                HeadlessHost.Find<CollectionView>(page, _ => true).SendRemainingItemsThresholdReached();
                await Search(page, "Wasserstoff");
                Assert.Equal(new[] { 1022 }, Ids(page));
            });
        }

        [Fact]
        public void ListsLeftEmptyOfflineLoadOnceBackOnline()
        {
            TestApp.Run(async () =>
            {
                // The pages open for the first time while the server is down, not as already
                // loaded pages.
                Application.Current.MainPage = new AppShell();
                Page rubric = null, tag = null, search = null;
                // Offline stops the server for the block and restarts it at the same address with
                // its first data.
                await TestApp.Offline(async () =>
                {
                    rubric = await TestApp.Open("tab:AUTOHANDEL");
                    tag = await TestApp.Open("TagPage?TagId=5&TagTitle=Elektromobilität");
                    search = await TestApp.Open("tab:Suche");
                    await Search(search, "Händler");
                });
                // Failed loads leave each list empty, and Run fails the test if an exception
                // reached the main thread.
                Assert.Empty(Ids(rubric));
                Assert.Empty(Ids(tag));
                Assert.Empty(Ids(search));

                await Refresh(rubric);
                Assert.Equal(10, Ids(rubric).Count);
                await Refresh(tag);
                Assert.Equal(10, Ids(tag).Count);
                // The same query again loads once the server is back.
                await Search(search, "Händler");
                Assert.Equal(20, Ids(search).Count);
            });
        }

        /// <summary>
        /// A short list asks past its end and gets an empty batch: the list stays whole and
        /// the app keeps working.
        /// </summary>
        [Theory]
        [InlineData("tab:WERKSTATT", 2)]
        [InlineData("TagPage?TagId=1&TagTitle=Gebrauchtwagen", 6)]
        public void ListPastItsEndKeepsWhatItHas(string route, int count)
        {
            TestApp.Run(async () =>
            {
                var page = await TestApp.Open(route);
                // Both lists are shorter than one batch of ten.
                Assert.Equal(count, Ids(page).Count);
                await More(page);
                // Each More asks past the end and gets an empty batch; the list keeps its count.
                await More(page);
                Assert.Equal(count, Ids(page).Count);
            });
        }

        [Fact]
        public void ServiceThrowsForAnUnknownArticleAndAnswersNullForASearchWithoutHits()
        {
            TestApp.Run(async () =>
            {
                // An unknown article surfaces as an HttpRequestException that carries the 404
                // status.
                var error = await Assert.ThrowsAsync<HttpRequestException>(() => RestApiArticleService.GetArticle(999999));
                Assert.Equal(HttpStatusCode.NotFound, error.StatusCode);
                // No hits comes back as null, not as an empty collection.
                Assert.Null(await RestApiArticleService.GetSearchArticles(0, "zzz"));
            });
        }

        /// <summary>
        /// Takes the page's first CollectionView as its list; Cast throws if any item is not an
        /// Article.
        /// </summary>
        static List<int> Ids(Page page) =>
            HeadlessHost.Find<CollectionView>(page, _ => true).ItemsSource.Cast<Article>().Select(a => a.Id).ToList();

        static async Task More(Page page)
        {
            // Raises the event a scroll near the list's end would raise.
            HeadlessHost.Find<CollectionView>(page, _ => true).SendRemainingItemsThresholdReached();
            await HeadlessHost.WaitIdleAsync(page);
        }

        static async Task Refresh(Page page)
        {
            // Runs the pull-to-refresh command as the gesture would, with no parameter.
            HeadlessHost.Find<RefreshView>(page, _ => true).Command.Execute(null);
            await HeadlessHost.WaitIdleAsync(page);
        }

        /// <summary>
        /// Types text and presses the keyboard's search key.
        /// </summary>
        static async Task Search(Page page, string text)
        {
            // Setting Text alone starts no search; the search key press below is what triggers it.
            var bar = HeadlessHost.Find<SearchBar>(page, _ => true);
            bar.Text = text;
            ((ISearchBarController)bar).OnSearchButtonPressed();
            await HeadlessHost.WaitIdleAsync(page);
        }
    }
}
