/*
 * Base for the app's view models. It adds bindable refresh, swipe-ad and image-size properties,
 * the Shell navigation helpers the screens share, and sizes derived from the main display.
 * Navigation goes through Shell routes built as query strings. The size helpers turn display
 * pixels into device-independent units before deriving image, swipe-ad and carousel sizes.
 */
using System.Threading.Tasks;
using SelviMex.Models;
using MvvmHelpers;
using Xamarin.Essentials;
using Xamarin.Forms;
using Math = System.Math;

namespace SelviMex.ViewModels
{
    public class ViewModelBase : BaseViewModel
    {
        private bool isRefreshing;
        public bool IsRefreshing
        {
            get => isRefreshing;
            set => SetProperty(ref isRefreshing, value); 
        }

        private int imgHeightRequest;
        public int ImgHeightRequest
        {
            get => imgHeightRequest;
            set
            {
                // These setters raise PropertyChanged only when the value actually changes.
                if (value == imgHeightRequest) 
                    return;
                imgHeightRequest = value;
                OnPropertyChanged(nameof(ImgHeightRequest));
            }
        }

        private bool showSwipeAd;
        public bool ShowSwipeAd
        {
            get => showSwipeAd;
            set
            {
                if (value == showSwipeAd) 
                    return;
                showSwipeAd = value; 
                OnPropertyChanged(nameof(ShowSwipeAd));
            }
        }

        private int imgWidthRequest;
        public int ImgWidthRequest
        {
            get => imgWidthRequest;
            set
            {
                if (value == imgWidthRequest) 
                    return;
                imgWidthRequest = value;
                OnPropertyChanged(nameof(ImgWidthRequest));
            }
        }

        protected async Task OnNavToDetail(Article article)
        {
            if (article == null)
                return;
            await Shell.Current.GoToAsync($"ArticleDetailPage?id={article.Id}");
        }

        protected async Task OnNavToTag(Article article)
        {
            if (article == null)
                return;
            // The tag title is encoded, so characters like '&' stay in it; Shell decodes it.
            await Shell.Current.GoToAsync($"TagPage?TagId={article.TagId}&TagTitle={System.Net.WebUtility.UrlEncode(article.TagTitle)}");
        }

        protected async Task OnNavToSimpleContent(string id)
        {
            // The id is appended as given, and SimpleContentViewModel URL-decodes it on arrival.
            await Shell.Current.GoToAsync($"SimpleContentPage?id=" + id);
        }

        protected async Task OnNavToHome()
        {
            // The absolute route switches to the home tab, and PopToRootAsync then takes the
            // navigation stack back to its root page.
            await Shell.Current.GoToAsync($"//NewsTab/HomePage");
            await Shell.Current.Navigation.PopToRootAsync();
        }

        protected double GetViewWidth()
        {
            var mainDisplayInfo = DeviceDisplay.MainDisplayInfo;
            var width = mainDisplayInfo.Width;
            var density = mainDisplayInfo.Density;
            // Dividing pixels by density gives device-independent units, for example 1080 / 2.625
            // = about 411.4.
            return width / density;
        }

        protected double GetViewHeight()
        {
            DisplayInfo mainDisplayInfo = DeviceDisplay.MainDisplayInfo;
            var height = mainDisplayInfo.Height;
            var density = mainDisplayInfo.Density;
            return height / density;
        }

        protected int getImageHeight()
        {
            // Height follows the width at this fixed ratio. Example: a width of 411.4 gives 411.4
            // / 1.77725 = 231.5, truncated to 231; a zero width falls back to 220.
            const double aspectRatio = 1.77725118483;
            var viewWidth = GetViewWidth();
            int imgHeight = (int)Math.Truncate(viewWidth / aspectRatio);
            imgHeight = imgHeight == 0 ? 220 : imgHeight;
            return imgHeight;
        }

        protected int getImageWidth()
        {
            double viewWidth = GetViewWidth();
            // Truncated, not rounded, so 411.4 becomes 411.
            int imgWidth = (int)Math.Truncate(viewWidth);
            return imgWidth;
        }
        protected int getCarouselHeight()
        {
            return getSwipeAdImageHeight() + 110;
        }

        protected int getSwipeAdImageHeight()
        {
            // The swipe ad is square, as tall as the view is wide, and uses 300 when the width is
            // 0. getCarouselHeight adds 110, so a 411-wide screen gives 521.
            int imgWidth = (int)Math.Truncate(GetViewWidth());
            imgWidth = imgWidth == 0 ? 300 : imgWidth;
            return imgWidth;
        }


    }
}
