using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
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
    /// The news tab: its rubric top tabs, the home feed with carousel, swipe ads and paged list,
    /// the taps on it, and the alternative home page.
    /// </summary>
    public class HomeTests
    {
        /// <summary>
        /// Tests read this log as a delta: they count the matching entries before acting and
        /// compare afterwards, so entries left by other tests don't matter.
        /// </summary>
        static readonly IList<string> Analytics = FirebaseAnalyticsService.Log;

        [Fact]
        public void NewsTabHasATopTabPerRubricShowingThatRubricsArticles()
        {
            TestApp.Run(async () =>
            {
                await TestApp.Open("//NewsTab/HomePage");
                // The first top tab is "NEWS". After it comes one tab per rubric, in the service's
                // order, each titled in upper case.
                var titles = new[] { "NEWS" }.Concat(ArticleRubricService.getArticleRubrics().Select(r => r.Title.ToUpper()));
                Assert.Equal(titles, Shell.Current.CurrentItem.CurrentItem.Items.Select(c => c.Title));

                var page = Assert.IsType<ArticlesOverviewPage>(await HeadlessHost.OpenAsync("tab:AUTOHANDEL"));
                var vm = (ArticlesOverviewViewModel)page.BindingContext;
                // The first ten articles of that rubric, with ids in ascending order.
                Assert.Equal(new[] { 1001, 1005, 1007, 1009, 1011, 1013, 1015, 1017, 1019, 1021 }, vm.ArticlesToDisplay.Select(a => a.Id));
            });
        }

        [Fact]
        public void HomeFeedSplitsFirstBatchAddsSponsoredArticleOnMoreAndStartsOverOnRefresh()
        {
            TestApp.Run(async () =>
            {
                var views = Analytics.Count(e => e == "screen_view Homepage/HomeView");
                // A new shell builds the home page anew, so its screen view is logged inside this
                // test.
                Application.Current.MainPage = new AppShell();
                var page = Assert.IsType<HomePage>(await TestApp.Open("//NewsTab/HomePage"));
                var vm = (HomeViewModel)page.BindingContext;
                Assert.Equal(views + 1, Analytics.Count(e => e == "screen_view Homepage/HomeView"));
                AssertFirstBatch(vm);
                // The swipe-ad carousel's container is shown once ads have loaded.
                Assert.True(((VisualElement)Carousel(page, vm.SwipeAdItemsToDisplay).Parent).IsVisible);
                Assert.Equal(new[] { 601, 602, 603 }, vm.SwipeAdItemsToDisplay.Select(a => a.Id));

                var adverts = Analytics.Count(e => e.StartsWith("event advertorial_loaded"));
                // Reaching the items threshold stands in for scrolling near the end, and loads the
                // next batch.
                HeadlessHost.Find<CollectionView>(page, _ => true).SendRemainingItemsThresholdReached();
                await HeadlessHost.WaitIdleAsync(page);
                // The next batch puts sponsored article 1901 straight after the first three, then
                // six articles, 1007 to 1012. Loading it logs one advertorial_loaded event.
                Assert.Equal(new[] { 1004, 1005, 1006, 1901 }.Concat(Enumerable.Range(1007, 6)), vm.ArticlesToDisplay.Select(a => a.Id));
                Assert.Equal(adverts + 1, Analytics.Count(e => e.StartsWith("event advertorial_loaded")));

                // Pulling to refresh replaces every list with the first batch.
                HeadlessHost.Find<RefreshView>(page, _ => true).Command.Execute(null);
                await HeadlessHost.WaitIdleAsync(page);
                AssertFirstBatch(vm);

                // The sponsored articles start over with the list, each queued once.
                HeadlessHost.Find<CollectionView>(page, _ => true).SendRemainingItemsThresholdReached();
                await HeadlessHost.WaitIdleAsync(page);
                // 1901 comes again, not the next sponsored article, so the refresh restarted the
                // sponsored queue.
                Assert.Equal(new[] { 1004, 1005, 1006, 1901 }.Concat(Enumerable.Range(1007, 6)), vm.ArticlesToDisplay.Select(a => a.Id));
            });
        }

        [Fact]
        public void HomeFeedLeftEmptyOfflineLoadsOnRefresh()
        {
            TestApp.Run(async () =>
            {
                Page page = null;
                // The page is built while offline. Its list stays empty instead of failing.
                await TestApp.Offline(async () => page = await HeadlessHost.ShowAsync(new HomePage()));
                var vm = (HomeViewModel)page.BindingContext;
                Assert.Empty(vm.ArticlesToDisplay);

                HeadlessHost.Find<RefreshView>(page, _ => true).Command.Execute(null);
                await HeadlessHost.WaitIdleAsync(page);
                AssertFirstBatch(vm);
            });
        }

        [Fact]
        public void TapsOnHomeOpenArticleTagAndSlidePages()
        {
            TestApp.Run(async () =>
            {
                // Each tap starts from the home page at the shell's root, so the page shown next
                // is the one the tap pushed.
                var home = await BackHome();
                var vm = (HomeViewModel)home.BindingContext;
                Tap(home, vm.NavToDetailCommand, Article(vm, 1004));
                var detail = Assert.IsType<ArticleDetailPage>(await HeadlessHost.ShowAsync(Shell.Current));
                Assert.Equal(1004, detail.Article.Id);

                home = await BackHome();
                Tap(home, vm.NavToTagCommand, Article(vm, 1004));
                var tag = Assert.IsType<TagPage>(await HeadlessHost.ShowAsync(Shell.Current));
                // Article 1004 carries tag "1", whose page lists six articles.
                Assert.Equal("1", tag.TagId);
                Assert.Equal(6, ((TagViewModel)tag.BindingContext).ArticlesToDisplay.Count);

                home = await BackHome();
                // Only clicks on slide 502 are counted, so earlier clicks on other slides are left
                // out.
                var clicks = Analytics.Count(e => e.StartsWith("event home_slide_clicked") && e.EndsWith("id=502"));
                Tap(home, vm.NavToSliderItemCommand, Slide(vm, 502));
                var slide = Assert.IsType<SliderItemPage>(await HeadlessHost.ShowAsync(Shell.Current));
                Assert.Equal(502, slide.SliderItem.Id);
                Assert.Equal(clicks + 1, Analytics.Count(e => e.StartsWith("event home_slide_clicked") && e.EndsWith("id=502")));
                await BackHome();
            });
        }

        [Fact]
        public void TapsOnLinkedSlideAndAdButtonOpenTheBrowser()
        {
            TestApp.Run(async () =>
            {
                var home = await BackHome();
                var vm = (HomeViewModel)home.BindingContext;
                // 501 is a linked slide. Tapping it opens its address in the browser instead of
                // pushing a page.
                Tap(home, vm.OpenWebCommand, Slide(vm, 501));
                Assert.Equal("https://www.dealer-news.example/kongress", Browser.Opened.Last());

                var clicks = Analytics.Count(e => e.StartsWith("event swipe_ad_clicked url=https://ads.example/werkstattsoftware"));
                // Ad 601 is a call-to-action card with a button. Ad 602, further down, has no
                // button.
                var button = HeadlessHost.Find<Button>(home, b => (b.CommandParameter as SwipeAdItem)?.Id == 601);
                ((IButtonController)button).SendClicked();
                await HeadlessHost.WaitIdleAsync(home);
                Assert.Equal("https://ads.example/werkstattsoftware", Browser.Opened.Last());
                Assert.Equal(clicks + 1, Analytics.Count(e => e.StartsWith("event swipe_ad_clicked url=https://ads.example/werkstattsoftware")));
            });
        }

        [Fact]
        public void TemplateSelectorsBuildEachCarouselItemAndAdCardFromItsTemplate()
        {
            TestApp.Run(async () =>
            {
                var home = await BackHome();
                var vm = (HomeViewModel)home.BindingContext;
                // Assert.Same checks that each selector returns the exact template instance from
                // the page resources.
                var slides = (DataTemplateSelector)home.Resources["homeSliderTemplateSelector"];
                var ads = (DataTemplateSelector)home.Resources["swipeAdTemplateSelector"];
                // An article gets the article template, 501 the linked slide template, 502 the
                // plain slide template, 601 the call-to-action card and 602 the swipe card.
                Assert.Same(home.Resources["ArticleSliderTemplate"], slides.SelectTemplate(Article(vm, 1001), null));
                Assert.Same(home.Resources["LinkedSliderItemTemplate"], slides.SelectTemplate(Slide(vm, 501), null));
                Assert.Same(home.Resources["SliderItemTemplate"], slides.SelectTemplate(Slide(vm, 502), null));
                Assert.Same(home.Resources["SwipeAdCtaTemplate"], ads.SelectTemplate(Ad(vm, 601), null));
                Assert.Same(home.Resources["SwipeAdSwipeTemplate"], ads.SelectTemplate(Ad(vm, 602), null));

                // Each carousel is found by its ItemsSource reference, which tells the slide
                // carousel from the ad carousel.
                var carousel = Carousel(home, vm.CarouselArticlesToDisplay);
                Assert.Same(vm.NavToDetailCommand, TapIn(ItemView(carousel, Article(vm, 1001))));
                Assert.Same(vm.OpenWebCommand, TapIn(ItemView(carousel, Slide(vm, 501))));
                Assert.Same(vm.NavToSliderItemCommand, TapIn(ItemView(carousel, Slide(vm, 502))));
                var adCarousel = Carousel(home, vm.SwipeAdItemsToDisplay);
                Assert.NotNull(HeadlessHost.Find<Button>(ItemView(adCarousel, Ad(vm, 601)), _ => true));
                Assert.Null(HeadlessHost.Find<Button>(ItemView(adCarousel, Ad(vm, 602)), _ => true));
            });
        }

        [Fact]
        public void ParagraphSelectorPicksTemplateByTypeAndTextForOthers()
        {
            var selector = new ArticleParagraphDataTemplateSelector
            {
                ParaTextTemplate = new DataTemplate(), ParaImageTemplate = new DataTemplate(),
                ParaColoredBoxTemplate = new DataTemplate(), ParaHTMLTemplate = new DataTemplate(),
                ParaVideoTemplate = new DataTemplate(), ParaGalleryTemplate = new DataTemplate(),
            };
            // Only Type is set, so the selector can decide by type alone.
            DataTemplate For(string type) => selector.SelectTemplate(new ArticleParagraph { Type = type }, null);
            Assert.Same(selector.ParaImageTemplate, For("block_image"));
            Assert.Same(selector.ParaColoredBoxTemplate, For("block_colored_box"));
            Assert.Same(selector.ParaHTMLTemplate, For("block_html"));
            Assert.Same(selector.ParaVideoTemplate, For("block_video"));
            Assert.Same(selector.ParaGalleryTemplate, For("block_gallery"));
            // Any other type, null included, falls back to the text template.
            foreach (var type in new[] { "block_heading", "block_text", "block_quote", null })
                Assert.Same(selector.ParaTextTemplate, For(type));
        }

        [Fact]
        public void AltHomepageFillsCarouselAndList()
        {
            TestApp.Run(async () =>
            {
                var page = await HeadlessHost.ShowAsync(new AltHomepage());
                var vm = (HomeViewModel)page.BindingContext;
                // Same carousel as the home page. The list holds only the first three articles
                // because nothing more was requested.
                Assert.Equal(new[] { 1001, 501, 502, 503 }, vm.CarouselArticlesToDisplay.Select(Id));
                Assert.Equal(new[] { 1004, 1005, 1006 }, vm.ArticlesToDisplay.Select(a => a.Id));
                var screen = HeadlessHost.Render(page);
                Assert.Contains(Slide(vm, 501).Title, screen);
                Assert.Contains(Article(vm, 1006).Title, screen);
                // Tapping the title view leads back home.
                Assert.Same(vm.NavToHomeCommand, HeadlessHost.Find<TapGestureRecognizer>(Shell.GetTitleView(page), _ => true).Command);
            });
        }

        [Fact]
        public void OnlySliderItemSlidesAndAdCardsAreLoggedAsViewed()
        {
            TestApp.Run(async () =>
            {
                var home = await BackHome();
                var vm = (HomeViewModel)home.BindingContext;
                var slides = Carousel(home, vm.CarouselArticlesToDisplay);
                var ads = Carousel(home, vm.SwipeAdItemsToDisplay);
                // Both carousels are moved to a known item before the log is read. That way only
                // the changes below are checked.
                slides.CurrentItem = Article(vm, 1001);
                ads.CurrentItem = Ad(vm, 601);
                var before = Analytics.Count;

                slides.CurrentItem = Slide(vm, 502);
                slides.CurrentItem = Article(vm, 1001);
                ads.CurrentItem = Ad(vm, 602);
                await HeadlessHost.WaitIdleAsync(home);
                // Moving back to article 1001 logs nothing. Only a slider item and an ad card log
                // a view, in the order they were shown.
                Assert.Equal(new[]
                {
                    "event home_slide_view title=Sonderheft Elektromobilität id=502",
                    "event swipe_ad_view id=602 campaign_title=Reifen Herbst 2025 campaign_id=9002"
                }, Analytics.Skip(before));
            });
        }

        [Fact]
        public void OpenWebIgnoresSlidesAndAdsWithoutAddress()
        {
            TestApp.Run(async () =>
            {
                var vm = (HomeViewModel)(await BackHome()).BindingContext;
                var opened = Browser.Opened.Count;
                var logged = Analytics.Count;
                // Slide 502 and ad 602 have no address. Neither opens the browser or logs an
                // event.
                await vm.OpenWebCommand.ExecuteAsync(Slide(vm, 502));
                await vm.OpenSwipeAdWebCommand.ExecuteAsync(Ad(vm, 602));
                Assert.Equal(opened, Browser.Opened.Count);
                Assert.Equal(logged, Analytics.Count);
            });
        }

        [Fact]
        public void MoreRequestedWhileBusyIsDropped()
        {
            TestApp.Run(async () =>
            {
                var page = await HeadlessHost.ShowAsync(new HomePage());
                var vm = (HomeViewModel)page.BindingContext;
                // A request made while busy is dropped, not queued. After busy clears, the list
                // still holds only the first batch.
                vm.IsBusy = true;
                HeadlessHost.Find<CollectionView>(page, _ => true).SendRemainingItemsThresholdReached();
                vm.IsBusy = false;
                await HeadlessHost.WaitIdleAsync(page);
                Assert.Equal(new[] { 1004, 1005, 1006 }, vm.ArticlesToDisplay.Select(a => a.Id));
            });
        }

        [Fact]
        public void SponsoredArticlesRunOutAfterThreeLoads()
        {
            TestApp.Run(async () =>
            {
                var page = await HeadlessHost.ShowAsync(new HomePage());
                var vm = (HomeViewModel)page.BindingContext;
                var cv = HeadlessHost.Find<CollectionView>(page, _ => true);
                // Three sponsored articles, 1901 to 1903, each come before six articles. The
                // fourth load adds six articles, 1025 to 1030, with none in front: 3 + 3 × 7 + 6 =
                // 30 items.
                for (var load = 0; load < 4; load++)
                {
                    cv.SendRemainingItemsThresholdReached();
                    await HeadlessHost.WaitIdleAsync(page);
                }
                var expected = new[] { 1004, 1005, 1006, 1901 }.Concat(Enumerable.Range(1007, 6))
                    .Append(1902).Concat(Enumerable.Range(1013, 6))
                    .Append(1903).Concat(Enumerable.Range(1019, 12));
                Assert.Equal(expected, vm.ArticlesToDisplay.Select(a => a.Id));
            });
        }

        static void AssertFirstBatch(HomeViewModel vm)
        {
            // The carousel mixes article 1001 with slides 501 to 503. Articles 1002 and 1003 fill
            // the top list, and the paged list starts at 1004.
            Assert.Equal(new[] { 1001, 501, 502, 503 }, vm.CarouselArticlesToDisplay.Select(Id));
            Assert.Equal(new[] { 1002, 1003 }, vm.ArticlesTopToDisplay.Select(a => a.Id));
            Assert.Equal(new[] { 1004, 1005, 1006 }, vm.ArticlesToDisplay.Select(a => a.Id));
        }

        /// <summary>
        /// Back to the home page as the app's logo tap does it.
        /// </summary>
        static Task<Page> BackHome() => TestApp.OpenAtRoot("//NewsTab/HomePage");

        static void Tap(Element root, ICommand command, object item)
        {
            // The parameter is an object, so == compares references. The tap must carry this very
            // item instance.
            var tap = HeadlessHost.Find<TapGestureRecognizer>(root, t => t.Command == command && t.CommandParameter == item);
            // Fails here with a clear message instead of a null reference on the next line.
            Assert.NotNull(tap);
            tap.Command.Execute(tap.CommandParameter);
        }

        /// <summary>
        /// Null when the view holds no tap with a command.
        /// </summary>
        static ICommand TapIn(View view) => HeadlessHost.Find<TapGestureRecognizer>(view, t => t.Command != null)?.Command;

        /// <summary>
        /// Only direct children of the items view count. The child bound to the item is its
        /// realized view.
        /// </summary>
        static View ItemView(ItemsView owner, object item) =>
            HeadlessHost.Find<View>(owner, v => v.Parent == owner && v.BindingContext == item);

        static CarouselView Carousel(Page page, IEnumerable items) =>
            HeadlessHost.Find<CarouselView>(page, c => c.ItemsSource == items);

        /// <summary>
        /// Carousel items are either an Article or a SliderItem. Any other item throws on the cast.
        /// </summary>
        static int Id(object item) => item is Article article ? article.Id : ((SliderItem)item).Id;

        /// <summary>
        /// Looks through the carousel, the top list and the paged list. First throws if the id is
        /// in none of them.
        /// </summary>
        static Article Article(HomeViewModel vm, int id) =>
            vm.CarouselArticlesToDisplay.OfType<Article>().Concat(vm.ArticlesTopToDisplay).Concat(vm.ArticlesToDisplay).First(a => a.Id == id);

        static SliderItem Slide(HomeViewModel vm, int id) => vm.CarouselArticlesToDisplay.OfType<SliderItem>().First(s => s.Id == id);

        static SwipeAdItem Ad(HomeViewModel vm, int id) => vm.SwipeAdItemsToDisplay.First(a => a.Id == id);
    }
}
