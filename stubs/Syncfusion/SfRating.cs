// Stand-in for Syncfusion's SfRating: the star rating of the article page, with the unlicensed-build notice.
using System;
using Syncfusion.Licensing;
using Xamarin.Forms;

namespace Syncfusion.SfRating.XForms
{
    /// <summary>
    /// A row of ItemCount stars showing Value. Every change of Value, by the reader or by code,
    /// raises ValueChanged. Built without a valid licence, the control still rates but carries
    /// LicenseNotice, which is also written once to the console.
    /// </summary>
    public class SfRating : View
    {
        private static bool noticeWritten;

        public static readonly BindableProperty ValueProperty =
            BindableProperty.Create(nameof(Value), typeof(double), typeof(SfRating), 0d, propertyChanged: OnValueChanged);

        public SfRating()
        {
            if (!SyncfusionLicenseProvider.IsLicensed)
            {
                LicenseNotice = "This application was built using an unlicensed Syncfusion control (SfRating): no valid Syncfusion licence key is registered.";
                if (!noticeWritten)
                {
                    noticeWritten = true;
                    Console.WriteLine(LicenseNotice);
                }
            }
        }

        public event EventHandler<ValueEventArgs> ValueChanged;

        public int ItemCount { get; set; } = 5;

        public double Value
        {
            get => (double)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        /// <summary>
        /// Whether the reader may still change the value; code may always set it.
        /// </summary>
        public bool ReadOnly { get; set; }

        public double ItemSize { get; set; }

        public SfRatingSettings RatingSettings { get; set; }

        /// <summary>
        /// The notice shown over the control when no valid licence is registered; null otherwise.
        /// </summary>
        public string LicenseNotice { get; }

        private static void OnValueChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var rating = (SfRating)bindable;
            rating.ValueChanged?.Invoke(rating, new ValueEventArgs((double)newValue));
        }
    }
}
