/*
 * Drives a settings page: eleven notification topic switches, a toggle that shows or hides them,
 * three page ids read from Settings, and a contact email. The constructor reads the stored topic
 * list from FirebaseTopicsService, and each switch starts on when its title is in that list.
 * Flipping a switch runs ToggledConfigSwitch. It subscribes or unsubscribes with the platform
 * notification service each time, and it updates the stored list and the local copy only when the
 * title's membership changes. The item title is also the subscription name and the stored value,
 * so renaming a title changes which topic is used.
 */
using SelviMex.Models;
using SelviMex.Services;
using MvvmHelpers;
using MvvmHelpers.Commands;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace SelviMex.ViewModels
{
    public class ConfigViewModel : ViewModelBase
    {
        public AsyncCommand<string> NavToSimpleContentCommand { get; }
        public AsyncCommand SendContactEmailCommand { get; }
        public System.Windows.Input.ICommand ToogleNotificationsWidgetCommand { get; }
        public System.Windows.Input.ICommand ToggledConfigSwitchCommand { get; }
        public AsyncCommand NavToHomeCommand { get; }

        public NotificationConfigItem TopNews
        {
            get { return topNews; }
            set { SetProperty(ref topNews, value); }
        }
        public NotificationConfigItem Autohandel
        {
            get { return autohandel; }
            set { SetProperty(ref autohandel, value); }
        }
        public NotificationConfigItem Werkstatt
        {
            get { return werkstatt; }
            set { SetProperty(ref werkstatt, value); }
        }
        public NotificationConfigItem Autohersteller
        {
            get { return autohersteller; }
            set { SetProperty(ref autohersteller, value); }
        }
        public NotificationConfigItem GwTrends
        {
            get { return gwTrends; }
            set { SetProperty(ref gwTrends, value); }
        }
        public NotificationConfigItem Politik
        {
            get { return politik; }
            set { SetProperty(ref politik, value); }
        }
        public NotificationConfigItem Fahrberichte
        {
            get { return fahrberichte; }
            set { SetProperty(ref fahrberichte, value); }
        }
        public NotificationConfigItem SchadenBusiness
        {
            get { return schadenBusiness; }
            set { SetProperty(ref schadenBusiness, value); }
        }
        public NotificationConfigItem SteuerLuchs
        {
            get { return steuerLuchs; }
            set { SetProperty(ref steuerLuchs, value); }
        }
        public NotificationConfigItem Urteile
        {
            get { return urteile; }
            set { SetProperty(ref urteile, value); }
        }
        public NotificationConfigItem HbOhneFilter
        {
            get { return hbOhneFilter; }
            set { SetProperty(ref hbOhneFilter, value); }
        }
        private NotificationConfigItem topNews;
        private NotificationConfigItem autohandel;
        private NotificationConfigItem werkstatt;
        private NotificationConfigItem autohersteller;
        private NotificationConfigItem gwTrends;
        private NotificationConfigItem politik;
        private NotificationConfigItem fahrberichte;
        private NotificationConfigItem schadenBusiness;
        private NotificationConfigItem steuerLuchs;
        private NotificationConfigItem urteile;
        private NotificationConfigItem hbOhneFilter;
        private bool isNotificicationTopicsVisible;
        /// <summary>
        /// Fetched from the Xamarin.Forms DependencyService when the instance is built, and used
        /// for every subscribe and unsubscribe call.
        /// </summary>
        private IFirebaseNotificationsService notificationService = DependencyService.Get<IFirebaseNotificationsService>();

        /// <summary>
        /// Local copy of the stored subscribed titles, replaced in the constructor and kept in step
        /// by ToggledConfigSwitch. It sets the initial switch states and decides whether the stored
        /// list needs an add or a remove.
        /// </summary>
        private List<string> subscribedTopics = new List<string>();

        public ConfigViewModel()
        {
            Title = "Einstellungen";
            NavToSimpleContentCommand = new AsyncCommand<string>(OnNavToSimpleContent);
            SendContactEmailCommand = new AsyncCommand(SendContactEmail);
            ToogleNotificationsWidgetCommand = new Xamarin.Forms.Command(ToogleNotificationsWidget);
            // The switch command receives the NotificationConfigItem itself and reads its
            // IsToggled as the wanted state, so that property must already hold the new value when
            // the command runs.
            ToggledConfigSwitchCommand = new Xamarin.Forms.Command<NotificationConfigItem>(ToggledConfigSwitch);
            NavToHomeCommand = new AsyncCommand(OnNavToHome);



            DependencyService.Get<IFirebaseAnalyticsService>()?.LogScreenView("Einstellungen", "ConfigView");
            // Read before the items are built, because each item's initial IsToggled is a
            // membership test against this list.
            subscribedTopics = getSubscribedTopics();
            
            TopNews = new NotificationConfigItem() { Title = "TopNews", IsToggled = subscribedTopics.Contains("TopNews") };
            Autohandel = new NotificationConfigItem() { Title = "Autohandel", IsToggled = subscribedTopics.Contains("Autohandel") };
            Werkstatt = new NotificationConfigItem() { Title = "Werkstatt", IsToggled = subscribedTopics.Contains("Werkstatt") };
            Autohersteller = new NotificationConfigItem() { Title = "Autohersteller", IsToggled = subscribedTopics.Contains("Autohersteller") };
            // This is the one item whose title differs from its property name. The string
            // GW-TRENDS is what is looked up, subscribed to and stored.
            GwTrends = new NotificationConfigItem() { Title = "GW-TRENDS", IsToggled = subscribedTopics.Contains("GW-TRENDS") };
            Politik = new NotificationConfigItem() { Title = "Politik", IsToggled = subscribedTopics.Contains("Politik") };
            Fahrberichte = new NotificationConfigItem() { Title = "Fahrberichte", IsToggled = subscribedTopics.Contains("Fahrberichte") };
            SchadenBusiness = new NotificationConfigItem() { Title = "SchadenBusiness", IsToggled = subscribedTopics.Contains("SchadenBusiness") };
            SteuerLuchs = new NotificationConfigItem() { Title = "SteuerLuchs", IsToggled = subscribedTopics.Contains("SteuerLuchs") };
            Urteile = new NotificationConfigItem() { Title = "Urteile", IsToggled = subscribedTopics.Contains("Urteile") };
            HbOhneFilter = new NotificationConfigItem() { Title = "HbOhneFilter", IsToggled = subscribedTopics.Contains("HbOhneFilter") };
        }

        /// <summary>
        /// Example: turning on Politik while it is absent from subscribedTopics subscribes, then
        /// adds Politik to the stored and local lists. Turning it on again only subscribes again,
        /// because the title is already present. Turning it off mirrors this, with Unsubscribe and
        /// removal.
        /// </summary>
        public void ToggledConfigSwitch(NotificationConfigItem topic)
        {
            if (topic.IsToggled == true)
            {
                // The platform call comes before the membership check, so it repeats even when the
                // stored list already holds the title.
                notificationService.Subscribe(topic.Title);
                if (!subscribedTopics.Contains(topic.Title))
                {
                    FirebaseTopicsService.AddFirebaseTopic(topic.Title);
                    subscribedTopics.Add(topic.Title);
                }
            }
            else
            {
                notificationService.Unsubscribe(topic.Title);
                if (subscribedTopics.Contains(topic.Title))
                {
                    FirebaseTopicsService.RemoveFirebaseTopic(topic.Title);
                    subscribedTopics.Remove(topic.Title);
                }
            }
        }

        public bool IsNotificicationTopicsVisible
        {
            get { return isNotificicationTopicsVisible; }
            set { SetProperty(ref isNotificicationTopicsVisible, value); }
        }

        /// <summary>
        /// These page ids are read through to Settings on each access, and no change notification
        /// is raised for them.
        /// </summary>
        public string PageIdImpress
        {
            get { return Settings.PageIdImpress; }
        }
        public string PageIdGtc
        {
            get { return Settings.PageIdGtc; }
        }
        public string PageIdPrivacy
        {
            get { return Settings.PageIdPrivacy; }
        }

        public void ToogleNotificationsWidget()
        {
            // Reads the backing field but writes through the property, so SetProperty raises the
            // change the view needs in order to show or hide the topic switches.
            IsNotificicationTopicsVisible = !isNotificicationTopicsVisible;
        }

        private List<string> getSubscribedTopics()
        {
            return FirebaseTopicsService.GetSubscribedTopics();
        }

        /// <summary>
        /// Opens the device mail composer with the Settings contact address and a subject built
        /// from the website name. The body is left empty for the user to fill.
        /// </summary>
        public async Task SendContactEmail()
        {
            try
            {
                var recipientList = new List<string> { Settings.ContactEmail };

                var message = new EmailMessage
                {
                    Subject = $"Kontakt {Settings.WebsiteName} App",
                    Body = "",
                    To = recipientList,
                };

                // Devices without email support raise FeatureNotSupportedException, which is
                // caught and ignored below. Any other error is only written to the debug output.
                await Email.ComposeAsync(message);
            }
            catch (FeatureNotSupportedException)
            {
            }
            catch (Exception ex)
            {
                // Some other exception occurred
                System.Diagnostics.Debug.WriteLine(ex);
            }
        }
    }
}
