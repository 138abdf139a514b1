using SelviMex.Models;
using Xamarin.Forms;

namespace SelviMex.DataTemplateSelectors
{
    /// <summary>
    /// Picks a home carousel template: the lead Article gets the article slide, a SliderItem with
    /// a LinkUrl the linked slide, any other SliderItem the plain slide.
    /// </summary>
    public class HomeSliderTemplateSelector : DataTemplateSelector
    {
        public DataTemplate ArticleSliderTemplate { get; set; }
        public DataTemplate SliderItemTemplate { get; set; }
        public DataTemplate LinkedSliderItemTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            if (item is Article)
                return this.ArticleSliderTemplate;

            // Direct cast: items that are neither Article nor SliderItem throw InvalidCastException.
            var sliderItem = (SliderItem)item;
            return string.IsNullOrEmpty(sliderItem.LinkUrl) ? this.SliderItemTemplate : this.LinkedSliderItemTemplate;
        }
    }
}
