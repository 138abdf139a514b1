using SelviMex.Models;
using Xamarin.Forms;

namespace SelviMex.DataTemplateSelectors
{
    /// <summary>
    /// Picks a swipe-ad card template: an ad with a ButtonUrl gets the card with its button, any
    /// other ad the plain swipe card.
    /// </summary>
    public class SwipeAdTemplateSelector : DataTemplateSelector
    {
        public DataTemplate SwipeAdSwipeTemplate { get; set; }
        public DataTemplate SwipeAdCtaTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // Direct cast: items that are not SwipeAdItem throw InvalidCastException.
            var swipeAdItem = (SwipeAdItem)item;
            return string.IsNullOrEmpty(swipeAdItem.ButtonUrl) ? this.SwipeAdSwipeTemplate : this.SwipeAdCtaTemplate;
        }
    }
}
