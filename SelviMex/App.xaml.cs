/*
 * Sets up the app at startup: it registers the Syncfusion license, loads the XAML resources, then
 * picks the first page by whether the app has launched before. OnStart records each launch with
 * Xamarin.Essentials version tracking.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using Syncfusion.Licensing;
using SelviMex.Views;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/winfx/2009/xaml/presentation", "SelviMex.ValueConverters")]
[assembly: XmlnsDefinition("http://schemas.microsoft.com/winfx/2009/xaml/presentation", "SelviMex.Controls")]
[assembly: XmlnsDefinition("http://schemas.microsoft.com/winfx/2009/xaml/presentation", "SelviMex.Views")]
[assembly: XmlnsDefinition("http://schemas.microsoft.com/winfx/2009/xaml/presentation", "SelviMex.Helpers")]

namespace SelviMex
{
    public partial class App : Application
    {

        public App()
        {
            // Done before InitializeComponent, so the license is in place before any Syncfusion
            // control is built from XAML.
            SyncfusionLicenseProvider.RegisterLicense("YOUR_SYNCFUSION_LICENSE_KEY");

            InitializeComponent();

            // OnStart calls Track, so later starts open AppShell instead of onboarding.
            if (VersionTracking.IsFirstLaunchEver)
            {
                MainPage = new OnboardingPage();
            }
            else
            {
                MainPage = new AppShell();
            }
        }

        protected override void OnStart()
        {
            VersionTracking.Track();
        }

        protected override void OnSleep()
        {
        }

        protected override void OnResume()
        {
        }
    }
}
