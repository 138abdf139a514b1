using System;
using System.Globalization;
using Xamarin.Forms;

namespace SelviMex.Helpers.Converters
{
    /// <summary>
    /// Turns a CarouselView's CurrentItemChanged event args into the item that is now current, so
    /// the slide-changed commands receive the item itself.
    /// </summary>
    public class CurrentItemChangedEventArgsConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ((CurrentItemChangedEventArgs)value).CurrentItem;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
