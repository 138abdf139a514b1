// Stand-in for Syncfusion's SfRatingSettings: the star colours of an SfRating.
using Xamarin.Forms;

namespace Syncfusion.SfRating.XForms
{
    /// <summary>
    /// Fill and outline colours of rated and unrated stars.
    /// </summary>
    public class SfRatingSettings
    {
        public Color RatedFill { get; set; }

        public Color RatedStroke { get; set; }

        public Color UnRatedFill { get; set; }

        public Color UnRatedStroke { get; set; }
    }
}
