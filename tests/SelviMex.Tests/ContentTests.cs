using System.Linq;
using SelviMex.Host;
using SelviMex.Models;
using SelviMex.ViewModels;
using SelviMex.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace SelviMex.Tests
{
    /// <summary>
    /// The content pages: legal pages from the settings tab, a gallery, a slider item page; and
    /// the rules they rest on.
    /// </summary>
    public class ContentTests
    {
        /// <summary>
        /// Each settings button opens the legal page with that content id, showing its title and a
        /// known phrase from its text.
        /// </summary>
        [Theory]
        [InlineData("Impressum", "2697131", "Musterstraße 1")]
        [InlineData("AGB", "2697132", "Kommentare werden vor der Veröffentlichung nicht geprüft.")]
        [InlineData("Datenschutz", "2697133", "nur auf dem Gerät")]
        public void SettingsButtonOpensItsLegalPage(string button, string id, string text)
        {
            TestApp.Run(async () =>
            {
                var config = await TestApp.OpenAtRoot("tab:Einstellungen");
                ((IButtonController)HeadlessHost.Find<Button>(config, b => b.Text == button)).SendClicked();

                var page = await HeadlessHost.ShowAsync(Shell.Current);
                var content = ((SimpleContentViewModel)page.BindingContext).MySimpleContentPage;
                // The expected id is given as a string, so the test data can stay as strings.
                Assert.Equal(id, content.Id.ToString());
                var screen = HeadlessHost.Render(page);
                Assert.Contains(button, screen);
                Assert.Contains(text, screen);
            });
        }

        [Theory]
        [InlineData("TagPage?TagId=1&TagTitle=Gebrauchtwagen")]
        [InlineData("SimpleContentPage?id=2697132")]
        [InlineData("SliderItemPage?id=503")]
        [InlineData("//NewsTab/HomePage")]
        public void LogoInTheTitleLeadsHome(string route)
        {
            TestApp.Run(async () =>
            {
                var page = await TestApp.Open(route);
                // The title view is expected to hold a single tap target, the logo.
                var logo = HeadlessHost.Find<TapGestureRecognizer>(Shell.GetTitleView(page), _ => true);

                logo.Command.Execute(logo.CommandParameter);
                await HeadlessHost.WaitIdleAsync(page);

                Assert.IsType<HomePage>(await HeadlessHost.ShowAsync(Shell.Current));
            });
        }

        [Fact]
        public void GalleryWrapsBothWaysSharesItsWebLinkAndCloses()
        {
            TestApp.Run(async () =>
            {
                var page = (GalleryDetailPage)await TestApp.Open("GalleryDetailPage?id=701");
                var carousel = HeadlessHost.Find<CarouselView>(page, _ => true);
                try
                {
                    Assert.Equal(5, page.Gallery.GalleryElements.Count);
                    // Starting at position 0, five steps right pass 1 to 4 and wrap to 0. One step
                    // left from 0 then wraps to 4.
                    foreach (var expected in new[] { 1, 2, 3, 4, 0 })
                    {
                        Click(page, "IconGalleryRight");
                        Assert.Equal(expected, carousel.Position);
                    }
                    Click(page, "IconGalleryLeft");
                    Assert.Equal(4, carousel.Position);

                    var shared = Share.Requested.Count;
                    Click(page, "IconShareWhite");
                    await HeadlessHost.WaitIdleAsync(page);
                    var request = Share.Requested.Skip(shared).Single();
                    Assert.StartsWith("https://", request.Uri);
                    // The share carries the gallery's own web link, which must be an https
                    // address.
                    Assert.Equal(page.Gallery.Weburl, request.Uri);
                }
                finally
                {
                    // Closed even on failure: the modal gallery would cover every later screen.
                    Click(page, "IconCloseWhite");
                    Assert.IsNotType<GalleryDetailPage>(await HeadlessHost.ShowAsync(Shell.Current));
                }
            });
        }

        [Fact]
        public void GalleryOfAnUnknownIdStaysEmptyAndSharesNothing()
        {
            TestApp.Run(async () =>
            {
                var page = (GalleryDetailPage)await TestApp.Open("GalleryDetailPage?id=799");
                try
                {
                    // An unknown id leaves Gallery null. Sharing must then do nothing, without
                    // throwing.
                    Assert.Null(page.Gallery);
                    var shared = Share.Requested.Count;
                    Click(page, "IconShareWhite");
                    await HeadlessHost.WaitIdleAsync(page);
                    Assert.Equal(shared, Share.Requested.Count);
                }
                finally
                {
                    // Closed even on failure, so the modal gallery doesn't cover later screens.
                    Click(page, "IconCloseWhite");
                    await HeadlessHost.ShowAsync(Shell.Current);
                }
            });
        }

        /// <summary>
        /// Clicks the gallery's image button that shows the App.xaml icon of that key.
        /// </summary>
        static void Click(Page page, string icon) => ((IButtonController)HeadlessHost.Find<ImageButton>(
            page, b => b.Source == Application.Current.Resources[icon])).SendClicked();

        [Fact]
        public void SliderItemPageBuildsABlockPerParagraphAndOpensADownload()
        {
            TestApp.Run(async () =>
            {
                var page = await TestApp.Open("SliderItemPage?id=502");
                var screen = HeadlessHost.Render(page);
                var at = 0;
                // Each paragraph block renders its heading and then its body, in source order. The
                // download list comes last.
                foreach (var part in new[]
                {
                    "Sonderheft Elektromobilität", "Alles zum Verkauf und Service von E-Autos in einem Heft.",
                    "Das steht im Heft", "Förderung, Ladetechnik, Werkstatt und Gebrauchtwagen.",
                    "[Image: https://images.example/magazine/thumb_750x422/slider/502-2.jpg]", "Blick ins Heft",
                    "Leseprobe", "[Web: Die ersten Seiten als Leseprobe.]",
                    "Bestellen", "Abonnenten erhalten das Heft kostenlos.",
                    "Zum Herunterladen", "Leseprobe (3,4 MB, PDF)"
                })
                {
                    var found = screen.IndexOf(part, at);
                    Assert.True(found >= 0, $"'{part}' missing after position {at} in:\n{screen}");
                    at = found + part.Length;
                }

                var url = "https://media1.dealer-news.example/downloads/leseprobe-emobil.pdf";
                var opened = Browser.Opened.Count;
                var tap = HeadlessHost.Find<TapGestureRecognizer>(page, t => (string)t.CommandParameter == url);
                tap.Command.Execute(tap.CommandParameter);
                await HeadlessHost.WaitIdleAsync(page);
                // Exactly this one URL is opened, and only once.
                Assert.Equal(new[] { url }, Browser.Opened.Skip(opened));
            });
        }

        [Fact]
        public void LegalPageOfAnUnknownIdStaysEmptyWithoutError()
        {
            TestApp.Run(async () =>
            {
                // An unknown id must not throw. The view model just keeps a null page.
                var page = await TestApp.Open("SimpleContentPage?id=2697199");
                Assert.Null(((SimpleContentViewModel)page.BindingContext).MySimpleContentPage);
            });
        }

        [Fact]
        public void ListTeaserAndTagLabelAreCutOnlyWhenTooLong()
        {
            var shortText = new string('a', 150);
            // The 154-character teaser is cut to its first 150 characters. These end in two
            // spaces, which do not survive before "...", leaving 148 b's. A 31-character tag is
            // cut to 30 plus "...".
            var cut = new Article { Teaser = new string('b', 148) + "  cdef", TagTitle = new string('t', 31) };
            // Exactly 150 teaser characters and 30 tag characters are the longest texts kept
            // whole.
            var kept = new Article { Teaser = shortText, TagTitle = new string('t', 30) };

            Assert.Equal(new string('b', 148) + "...", cut.TruncatedTeaser);
            Assert.Equal(new string('t', 30) + "...", cut.TruncatedTagLabel);
            Assert.Equal(shortText, kept.TruncatedTeaser);
            Assert.Equal(new string('t', 30), kept.TruncatedTagLabel);
            // A null teaser stays null instead of becoming "...".
            Assert.Null(new Article().TruncatedTeaser);
        }
    }
}
