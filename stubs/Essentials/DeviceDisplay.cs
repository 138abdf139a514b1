// Stand-in for Xamarin.Essentials' DeviceDisplay: the screen of a phone.
namespace Xamarin.Essentials
{
    public static class DeviceDisplay
    {
        /// <summary>
        /// A phone screen of 1080 x 2340 pixels at density 3, i.e. 360 x 780 device-independent
        /// units.
        /// </summary>
        public static DisplayInfo MainDisplayInfo => new DisplayInfo(1080, 2340, 3);
    }
}
