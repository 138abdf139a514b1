/*
 * Walks the onboarding from its first page into the tab shell. It sets an OnboardingPage as the
 * main page and presses the same button twice. After the first press it checks that the view model
 * shows page two and the button reads ABSCHLIESSEN. After the second it checks that the main page
 * is now the shell on its home page and that TopNews was subscribed exactly once more.
 */
using System.Linq;
using SelviMex.Firebase;
using SelviMex.Host;
using SelviMex.Services;
using SelviMex.ViewModels;
using SelviMex.Views;
using Xamarin.Forms;
using Xunit;

namespace SelviMex.Tests
{
    /// <summary>
    /// The first launch: the two onboarding pages and the hand-over to the tab shell.
    /// </summary>
    public class OnboardingTests
    {
        [Fact]
        public void ButtonTurnsToTopicsPageThenOpensTheShellWithTopNewsSubscribed()
        {
            TestApp.Run(async () =>
            {
                // Earlier tests may already have logged this subscription, so the count before the
                // presses is the base.
                var subscribed = FirebaseNotificationsService.Log.Count(e => e == "subscribe TopNews");
                var page = new OnboardingPage();
                Application.Current.MainPage = page;
                await HeadlessHost.ShowAsync(page);
                var vm = (OnboardingViewModel)page.BindingContext;
                var button = HeadlessHost.Find<Button>(page, b => b.Text == "WEITER");
                Assert.NotNull(button);

                ((IButtonController)button).SendClicked();
                // Waits for the first press to settle before the page flags are read.
                await HeadlessHost.WaitIdleAsync(page);
                Assert.True(vm.IsPage2Visible);
                Assert.False(vm.IsPage1Visible);
                Assert.Equal("ABSCHLIESSEN", button.Text);

                ((IButtonController)button).SendClicked();
                // Checked without waiting: the shell is already the main page when the second
                // press returns.
                Assert.IsType<AppShell>(Application.Current.MainPage);
                Assert.IsType<HomePage>(await HeadlessHost.ShowAsync(Shell.Current));
                Assert.Equal(subscribed + 1, FirebaseNotificationsService.Log.Count(e => e == "subscribe TopNews"));
                Assert.Contains("TopNews", FirebaseTopicsService.GetSubscribedTopics());
            });
        }
    }
}
