// Stand-in for FFImageLoading.Forms' CachedImage: an image view with the loading options the app sets.
using System;
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
    /// <summary>
    /// An image view. Source takes strings through ImageSourceConverter in XAML and through
    /// ImageSource's own conversion in code and bindings; the other members are the caching and
    /// decoding options a renderer reads when it loads the picture.
    /// </summary>
    public class CachedImage : View
    {
        public static readonly BindableProperty SourceProperty =
            BindableProperty.Create(nameof(Source), typeof(ImageSource), typeof(CachedImage));

        [TypeConverter(typeof(ImageSourceConverter))]
        public ImageSource Source
        {
            get => (ImageSource)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        public Aspect Aspect { get; set; }

        /// <summary>
        /// How long a loaded picture stays cached. XAML reads it as TimeSpan.Parse does, so "30"
        /// is thirty days and "0:0:0" none.
        /// </summary>
        public TimeSpan? CacheDuration { get; set; }

        public bool DownsampleToViewSize { get; set; }

        public bool BitmapOptimizations { get; set; }

        public int RetryCount { get; set; }

        /// <summary>
        /// Milliseconds between retries.
        /// </summary>
        public int RetryDelay { get; set; }
    }
}
