/*
 * Exercises the settings tab and the topic store behind it. The tests expand the notifications
 * section, flip a topic switch and check the notifications log, the stored topics and a fresh
 * settings page, then collapse the section again. The contact button must compose exactly one mail
 * to the contact address. The last test drives the store directly and removes its own topics so
 * later tests start without them.
 */
using System.Linq;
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
    /// The settings tab: push topic switches, the topics they keep, and the contact mail.
    /// </summary>
    public class SettingsTests
    {
        [Fact]
        public void TopicSwitchSubscribesKeepsAndUnsubscribes()
        {
            TestApp.Run(async () =>
            {
                // OpenAtRoot pops anything an earlier test pushed onto this tab, so its root page
                // is the one searched.
                var page = await TestApp.OpenAtRoot("tab:Einstellungen");
                var header = HeadlessHost.Find<TapGestureRecognizer>(page, t => (t.Parent as Label)?.Text == "Benachrichtigungen");
                // Tapping the section header expands it to show the topic switches.
                header.Command.Execute(header.CommandParameter);
                await HeadlessHost.WaitIdleAsync(page);
                Assert.Contains("Fahrberichte", HeadlessHost.Render(page));

                var topic = TopicSwitch(page, "Fahrberichte");
                int logged = FirebaseNotificationsService.Log.Count;
                topic.IsToggled = true;
                // Single: switching on writes exactly one log entry.
                Assert.Equal("subscribe Fahrberichte", Assert.Single(FirebaseNotificationsService.Log.Skip(logged)));
                Assert.Contains("Fahrberichte", FirebaseTopicsService.GetSubscribedTopics());

                // A new page reads the stored topics, so both its view model and its switch show
                // the topic as on.
                var fresh = new ConfigPage();
                Assert.True(((ConfigViewModel)fresh.BindingContext).Fahrberichte.IsToggled);
                Assert.True(TopicSwitch(fresh, "Fahrberichte").IsToggled);

                topic.IsToggled = false;
                // Switching off unsubscribes the topic and drops it from the store.
                Assert.Equal("unsubscribe Fahrberichte", FirebaseNotificationsService.Log.Last());
                Assert.DoesNotContain("Fahrberichte", FirebaseTopicsService.GetSubscribedTopics());

                // A second tap collapses the section, and its topics leave the rendered page.
                header.Command.Execute(header.CommandParameter);
                await HeadlessHost.WaitIdleAsync(page);
                Assert.DoesNotContain("Fahrberichte", HeadlessHost.Render(page));
            });
        }

        [Fact]
        public void ContactButtonComposesMailToTheEditors()
        {
            TestApp.Run(async () =>
            {
                var page = await TestApp.OpenAtRoot("tab:Einstellungen");
                // Mails composed earlier in the run are skipped.
                int composed = Email.Composed.Count;
                ((IButtonController)HeadlessHost.Find<Button>(page, b => b.Text == "Kontakt")).SendClicked();
                await HeadlessHost.WaitIdleAsync(page);
                // Exactly one mail, addressed only to the contact address.
                Assert.Equal(new[] { Settings.ContactEmail }, Assert.Single(Email.Composed.Skip(composed)).To);
            });
        }

        [Fact]
        public void TopicStoreKeepsOneRowPerSwitchAndRemovalTakesEveryRowOfTheTitle()
        {
            TestApp.Run(() =>
            {
                var item = new NotificationConfigItem { Title = "t-article-switch", IsToggled = true };
                var vm = new ConfigViewModel();
                // The same switched-on item goes through twice, yet only one row of its title is
                // kept.
                vm.ToggledConfigSwitch(item);
                vm.ToggledConfigSwitch(item);
                Assert.Single(FirebaseTopicsService.GetSubscribedTopics(), t => t == item.Title);
                // Removed so that later tests do not find this topic.
                FirebaseTopicsService.RemoveFirebaseTopic(item.Title);

                FirebaseTopicsService.AddFirebaseTopic("t-article-twice");
                FirebaseTopicsService.AddFirebaseTopic("t-article-twice");
                FirebaseTopicsService.AddFirebaseTopic("t-article-other");
                // Even after two adds, one removal leaves no row of that title and other titles
                // stay.
                FirebaseTopicsService.RemoveFirebaseTopic("t-article-twice");
                var topics = FirebaseTopicsService.GetSubscribedTopics();
                Assert.DoesNotContain("t-article-twice", topics);
                Assert.Contains("t-article-other", topics);
                FirebaseTopicsService.RemoveFirebaseTopic("t-article-other");
                return System.Threading.Tasks.Task.CompletedTask;
            });
        }

        /// <summary>
        /// Finds the switch whose parent StackLayout holds a label with this text; the cast expects
        /// each switch to sit in a StackLayout.
        /// </summary>
        static Switch TopicSwitch(Element page, string label) =>
            HeadlessHost.Find<Switch>(page, s => ((StackLayout)s.Parent).Children.OfType<Label>().Any(l => l.Text == label));
    }
}
