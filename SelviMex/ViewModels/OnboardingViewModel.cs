/*
 * Drives a two-step onboarding screen and its notification-topic switches. Position 0 shows the
 * first page and 1 the second; SkipCommand moves from 0 to 1 by swapping the page visibility
 * flags, and at 1 replaces the app's main page with AppShell, while each Position change updates
 * the button text. The constructor subscribes the TopNews topic by default and builds one
 * NotificationConfigItem per topic, whose initial IsToggled is read from the local
 * subscribedTopics list. ToggledConfigSwitch keeps the notification service, FirebaseTopicsService
 * and that list in step when a switch changes.
 */
using SelviMex.Models;
using SelviMex.Services;
using MvvmHelpers;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Xamarin.Forms;

namespace SelviMex.ViewModels
{
    public class OnboardingViewModel : BaseViewModel
    {
        /// <summary>
        /// One command serves as both next and finish; what it does depends on Position.
        /// </summary>
        public ICommand SkipCommand { get; private set; }

        #region Properties

        private ObservableCollection<OnboardingModel> items;
        public ObservableCollection<OnboardingModel> Items
        {
            get => items;
            set => SetProperty(ref items, value);
        }

        private string skipButtonText;
        public string SkipButtonText
        {
            get => skipButtonText;
            set => SetProperty(ref skipButtonText, value);
        }

        private int position;
        /// <summary>
        /// Page index, with 0 the first page and 1 the last. A real change refreshes
        /// SkipButtonText, while setting the same value does nothing.
        /// </summary>
        public int Position
        {
            get => position;
            set
            {
                if (SetProperty(ref position, value))
                {
                    UpdateSkipButtonText();
                }
            }
        }

        /// <summary>
        /// Visibility flags for the two pages; only SkipCommand switches them, from page 1 to page
        /// 2, and nothing here switches back.
        /// </summary>
        private bool isPage1Visible;
        public bool IsPage1Visible
        {
            get => isPage1Visible;
            set => SetProperty(ref isPage1Visible, value);
        }

        private bool isPage2Visible;
        public bool IsPage2Visible
        {
            get => isPage2Visible;
            set => SetProperty(ref isPage2Visible, value);
        }

        #endregion

        public OnboardingViewModel()
        {
            // Starts with the next-step label, matching Position 0. The Position setter updates
            // the text only on change, so the first value has to be set here.
            SetSkipButtonText("WEITER");

            IsPage1Visible = true;
            IsPage2Visible = false;

            InitializeOnBoarding();
            InitializeSkipCommand();

            // The toggle command flips the topic panel; the switch command receives the
            // NotificationConfigItem whose switch changed.
            ToogleNotificationsWidgetCommand = new Command(ToogleNotificationsWidget);
            ToggledConfigSwitchCommand = new Command<NotificationConfigItem>(ToggledConfigSwitch);

            // register / subscribe notifications for TopNews by default
            // since TopNews already set to true by default
            notificationService.Subscribe("TopNews");
            // TopNews is recorded in three places: the notification service, FirebaseTopicsService
            // and subscribedTopics. ToggledConfigSwitch later relies on the list to avoid adding
            // it to FirebaseTopicsService twice.
            FirebaseTopicsService.AddFirebaseTopic("TopNews");
            // Must come before the TopNews item below so its IsToggled reads true. At this point
            // the list holds only TopNews, so every other item starts untoggled.
            subscribedTopics.Add("TopNews");
            TopNews = new NotificationConfigItem()
            {
                Title = "TopNews",
                IsToggled = subscribedTopics.Contains("TopNews")
            };
            Autohandel = new NotificationConfigItem()
            {
                Title = "Autohandel",
                IsToggled = subscribedTopics.Contains("Autohandel")
            };

            Werkstatt = new NotificationConfigItem()
            {
                Title = "Werkstatt",
                IsToggled = subscribedTopics.Contains("Werkstatt")
            };

            Autohersteller = new NotificationConfigItem()
            {
                Title = "Autohersteller",
                IsToggled = subscribedTopics.Contains("Autohersteller")
            };

            // Title is the topic name sent to the services, and here its spelling differs from the
            // property name.
            GwTrends = new NotificationConfigItem()
            {
                Title = "GW-TRENDS",
                IsToggled = subscribedTopics.Contains("GW-TRENDS")
            };

            Politik = new NotificationConfigItem()
            {
                Title = "Politik",
                IsToggled = subscribedTopics.Contains("Politik")
            };

            Fahrberichte = new NotificationConfigItem()
            {
                Title = "Fahrberichte",
                IsToggled = subscribedTopics.Contains("Fahrberichte")
            };

            SchadenBusiness = new NotificationConfigItem()
            {
                Title = "SchadenBusiness",
                IsToggled = subscribedTopics.Contains("SchadenBusiness")
            };

            SteuerLuchs = new NotificationConfigItem()
            {
                Title = "SteuerLuchs",
                IsToggled = subscribedTopics.Contains("SteuerLuchs")
            };

            Urteile = new NotificationConfigItem()
            {
                Title = "Urteile",
                IsToggled = subscribedTopics.Contains("Urteile")
            };

            HbOhneFilter = new NotificationConfigItem()
            {
                Title = "HbOhneFilter",
                IsToggled = subscribedTopics.Contains("HbOhneFilter")
            };
            
            // Looked up locally just for this one screen-view log; ?. skips logging when the
            // lookup yields null.
            var analyticsService =
                DependencyService.Get<IFirebaseAnalyticsService>();
            analyticsService?.LogScreenView("Onboarding","OnboardingView");
        }

        public ICommand ToogleNotificationsWidgetCommand { get; }
        public ICommand ToggledConfigSwitchCommand { get; }

        private void SetSkipButtonText(string skipButtonText)
        {
            SkipButtonText = skipButtonText;
        }

        private void InitializeOnBoarding()
        {
        }

        private void InitializeSkipCommand()
        {
            // At Position 1 onboarding ends. At 0 the visibility flags swap to page 2 and Position
            // moves to 1. Any other value only increments Position.
            SkipCommand = new Command(() =>
            {
                if (LastPositionReached())
                    ExitOnBoarding();
                else if (SecondPositionReached())
                {
                    IsPage1Visible = false;
                    IsPage2Visible = true;
                    MoveToNextPosition();
                }
                else
                    MoveToNextPosition();
            });
        }

        /// <summary>
        /// Replacing MainPage with a new AppShell drops the onboarding page entirely instead of
        /// pushing a page on top of it.
        /// </summary>
        private static void ExitOnBoarding()
        {
            Application.Current.MainPage = new AppShell();
        }

        private static void RegisterForNotification()
        {
        }

        private void MoveToNextPosition()
        {
            // Goes through the Position setter so the button text follows; for example, 0 to 1
            // changes the label to ABSCHLIESSEN, and the next tap exits.
            this.Position = this.Position + 1;
        }

        private bool LastPositionReached()
        {
            return Position == 1;
        }
        
        private bool SecondPositionReached()
        {
            return Position == 0;
        }

        private void UpdateSkipButtonText()
        {
            if (LastPositionReached())
                SetSkipButtonText("ABSCHLIESSEN");
            else
                SetSkipButtonText("WEITER");
        }

        /// <summary>
        /// Field initializers run before the constructor body, so this service is already resolved
        /// when the constructor subscribes TopNews.
        /// </summary>
        private IFirebaseNotificationsService notificationService =
            DependencyService.Get<IFirebaseNotificationsService>();

        public void ToogleNotificationsWidget()
        {
            // Reads the backing field but writes through the property, so the change notification
            // still fires.
            IsNotificicationTopicsVisible = !isNotificicationTopicsVisible;
        }

        /// <summary>
        /// Local record of topics added to FirebaseTopicsService. It keeps that service from
        /// getting duplicate adds, or removals of topics that were never added.
        /// </summary>
        private List<string> subscribedTopics = new List<string>();

        /// <summary>
        /// Expects the item's IsToggled to already hold the new switch state. The notification
        /// service is called on every toggle, while FirebaseTopicsService is called only when
        /// subscribedTopics actually changes; for example, switching Politik on twice subscribes
        /// twice but adds the topic once.
        /// </summary>
        public void ToggledConfigSwitch(NotificationConfigItem topic)
        {
            if (topic.IsToggled)
            {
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

        private bool isNotificicationTopicsVisible;

        public bool IsNotificicationTopicsVisible
        {
            get => isNotificicationTopicsVisible;
            set => SetProperty(ref isNotificicationTopicsVisible, value);
        }

        /// <summary>
        /// One item per topic, each built once in the constructor; its Title is the topic key that
        /// ToggledConfigSwitch passes to the services.
        /// </summary>
        private NotificationConfigItem topNews;
        public NotificationConfigItem TopNews
        {
            get => topNews;
            set => SetProperty(ref topNews, value);
        }
        private NotificationConfigItem autohandel;
        public NotificationConfigItem Autohandel
        {
            get => autohandel;
            set => SetProperty(ref autohandel, value);
        }
        private NotificationConfigItem werkstatt;
        public NotificationConfigItem Werkstatt
        {
            get => werkstatt;
            set => SetProperty(ref werkstatt, value);
        }

        private NotificationConfigItem autohersteller;
        public NotificationConfigItem Autohersteller
        {
            get => autohersteller;
            set => SetProperty(ref autohersteller, value);
        }

        private NotificationConfigItem gwTrends;
        public NotificationConfigItem GwTrends
        {
            get => gwTrends;
            set => SetProperty(ref gwTrends, value);
        }

        private NotificationConfigItem politik;
        public NotificationConfigItem Politik
        {
            get => politik;
            set => SetProperty(ref politik, value);
        }

        private NotificationConfigItem fahrberichte;
        public NotificationConfigItem Fahrberichte
        {
            get => fahrberichte;
            set => SetProperty(ref fahrberichte, value);
        }

        private NotificationConfigItem schadenBusiness;
        public NotificationConfigItem SchadenBusiness
        {
            get => schadenBusiness;
            set => SetProperty(ref schadenBusiness, value);
        }

        private NotificationConfigItem steuerLuchs;
        public NotificationConfigItem SteuerLuchs
        {
            get => steuerLuchs;
            set => SetProperty(ref steuerLuchs, value);
        }

        private NotificationConfigItem urteile;
        public NotificationConfigItem Urteile
        {
            get => urteile;
            set => SetProperty(ref urteile, value);
        }

        private NotificationConfigItem hbOhneFilter;
        public NotificationConfigItem HbOhneFilter
        {
            get => hbOhneFilter;
            set => SetProperty(ref hbOhneFilter, value);
        }
    }
}
