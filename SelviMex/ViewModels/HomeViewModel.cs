/*
 * Backs the home news screen: it loads articles in pages of six from RestApiArticleService and
 * splits the first page among a carousel, a short top list and the main list. Later pages go to
 * the main list, each led by one queued advertorial article while the queue lasts. The constructor
 * builds the commands and empty collections, then starts the first load; a refresh clears
 * everything and resets the offset so the next load takes the first-page path again. LoadMoreAsync
 * and the refresh share IsBusy and currentArticleIndex, which decide whether a call loads, reloads
 * or is dropped. The other commands log Firebase analytics events for slide views and taps, and
 * open links in the browser or navigate through Shell.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelviMex.Models;
using SelviMex.Services;
using SelviMex.Views;
using MvvmHelpers;
using Xamarin.Essentials;
using Xamarin.Forms;
using MvvmHelpers.Commands;

namespace SelviMex.ViewModels
{
    public class HomeViewModel : ViewModelBase
    {
        private ObservableRangeCollection<Article> articlesToDisplay;
        private ObservableRangeCollection<Article> articlesTopToDisplay;
        private ObservableRangeCollection<SwipeAdItem> swipeAdItemsToDisplay;
        /// <summary>
        /// Holds both Article and SliderItem objects, so the carousel can show the lead article
        /// followed by the slider items; CurrentSlideChanged tells them apart by exact type.
        /// </summary>
        private ObservableRangeCollection<Object> carouselArticlesToDisplay;
        /// <summary>
        /// Offset for the next GetArticles call. It grows by batchSize after each successful load
        /// and goes back to 0 only on refresh, and the value 0 marks the first page that fills the
        /// carousel and top list.
        /// </summary>
        private int currentArticleIndex;

        public AsyncCommand LoadMoreArticlesCommand { get; set; }
        public AsyncCommand RefreshCommand { get; }
        public AsyncCommand<Article> NavToDetailCommand { get; }
        public AsyncCommand<SliderItem> NavToSliderItemCommand { get; }
        public AsyncCommand<Article> NavToTagCommand { get; }
        public AsyncCommand<SliderItem> OpenWebCommand { get; }
        public AsyncCommand<SwipeAdItem> OpenSwipeAdWebCommand { get; }
        public AsyncCommand<Object> CurrentSlideChangedCommand { get; }
        public AsyncCommand<Object> CurrentSwipeAdSlideChangedCommand { get; }
        public AsyncCommand NavToHomeCommand { get; }
        private int carouselHeightRequest;
        
        private int swipeAdImageHeightRequest;
        
        /// <summary>
        /// The setter raises a change notification only when the value differs, so bound views are
        /// not notified for an unchanged height.
        /// </summary>
        public int CarouselHeightRequest
        {
            get => carouselHeightRequest;
            set
            {
                if (value == carouselHeightRequest)
                    return;
                carouselHeightRequest = value;
                OnPropertyChanged(nameof(CarouselHeightRequest));
            }
        }
        
        public int SwipeAdImageHeightRequest
        {
            get => swipeAdImageHeightRequest;
            set
            {
                if (value == swipeAdImageHeightRequest)
                    return;
                swipeAdImageHeightRequest = value;
                OnPropertyChanged(nameof(SwipeAdImageHeightRequest));
            }
        }

        /// <summary>
        /// Queue of advertorial articles fetched with the first page. Each later page takes one
        /// from the front, so with three queued, the second, third and fourth pages each start with
        /// one and later pages get none.
        /// </summary>
        List<Article> advertorialArticle = new List<Article>();
        /// <summary>
        /// Offset step per load; it is added whether the fetch returned six articles or fewer.
        /// </summary>
        private int batchSize = 6;
        /// <summary>
        /// Resolved from DependencyService when the view model is built and shared by every
        /// analytics call below.
        /// </summary>
        private IFirebaseAnalyticsService analyticsService =
            DependencyService.Get<IFirebaseAnalyticsService>();

        /// <summary>
        /// The commands and the four collections are created before Init runs, because the first
        /// load adds straight into those collections.
        /// </summary>
        public HomeViewModel()
        {
            LoadMoreArticlesCommand = new AsyncCommand(LoadMoreAsync);
            CurrentSlideChangedCommand = new AsyncCommand<object>(CurrentSlideChanged);
            CurrentSwipeAdSlideChangedCommand = new AsyncCommand<object>(CurrentSwipeAdSlideChanged);
            RefreshCommand = new AsyncCommand(ExecuteRefreshCommand);
            NavToDetailCommand = new AsyncCommand<Article>(OnNavToDetail);
            NavToSliderItemCommand = new AsyncCommand<SliderItem>(OnNavToSliderItem);
            NavToTagCommand = new AsyncCommand<Article>(OnNavToTag);
            OpenWebCommand = new AsyncCommand<SliderItem>(OpenWebUrl);
            OpenSwipeAdWebCommand = new AsyncCommand<SwipeAdItem>(OpenWebUrl);
            NavToHomeCommand = new AsyncCommand(OnNavToHome);
            Title = "News";
            ArticlesTopToDisplay = new ObservableRangeCollection<Article>();
            ArticlesToDisplay = new ObservableRangeCollection<Article>();
            CarouselArticlesToDisplay = new ObservableRangeCollection<Object>();
            SwipeAdItemsToDisplay = new ObservableRangeCollection<SwipeAdItem>();
            // Sizes are computed once here; only OnSizeChanged recomputes ImgHeightRequest
            // afterwards.
            ImgHeightRequest = getImageHeight();
            ImgWidthRequest = getImageWidth();
            CarouselHeightRequest = getCarouselHeight();
            SwipeAdImageHeightRequest = getSwipeAdImageHeight();
            
            
            // Fire-and-forget first load; LoadMoreAsync catches its own failures, so none escapes
            // the async void Init.
            Init();
        }

        /// <summary>
        /// Being async void lets the constructor start the load without awaiting it; the
        /// constructor returns at the first await inside LoadMoreAsync, before any article arrives.
        /// </summary>
        protected async void Init()
        {
            await LoadMoreAsync();
        }
        
        /// <summary>
        /// Logs the screen view under fixed screen and class names; nothing is logged when the
        /// service lookup yielded null.
        /// </summary>
        public void TrackView()
        {
            analyticsService?.LogScreenView("Homepage","HomeView");
        }
        
        /// <summary>
        /// Logs the tap as home_slide_clicked with the slide's title and id, then opens LinkUrl in
        /// the browser. A slide with no link neither logs nor opens anything.
        /// </summary>
        private async Task OpenWebUrl(SliderItem sliderItem)
        {
            if(!String.IsNullOrEmpty(sliderItem.LinkUrl))
            {
                IDictionary<string,string> value= new Dictionary<string,string>();
                value.Add("title", sliderItem.Title);
                value.Add("id",  Convert.ToString(sliderItem.Id));
                analyticsService.LogEvent("home_slide_clicked",value);
                await Browser.OpenAsync(sliderItem.LinkUrl);
            }
        }
        
        /// <summary>
        /// Same pattern for swipe ads: the event carries URL, id, position and campaign data, and
        /// an empty ButtonUrl skips both logging and opening.
        /// </summary>
        private async Task OpenWebUrl(SwipeAdItem swipeAdItem)
        {
            if(!String.IsNullOrEmpty(swipeAdItem.ButtonUrl))
            {
                IDictionary<string,string> value= new Dictionary<string,string>();
                value.Add("url", swipeAdItem.ButtonUrl);
                value.Add("id", Convert.ToString(swipeAdItem.Id));
                value.Add("position", Convert.ToString(swipeAdItem.Position));
                value.Add("campaign_title", swipeAdItem.CampaignTitle);
                value.Add("campaign_id", Convert.ToString(swipeAdItem.CampaignId));
                analyticsService.LogEvent("swipe_ad_clicked",value);
                await Browser.OpenAsync(swipeAdItem.ButtonUrl);
            }
        }

        /// <summary>
        /// IsBusy guards against overlapping loads, for example the list asking for more while a
        /// refresh runs; a second call while busy is dropped, not queued. A failed load is written
        /// to the console and IsBusy is reset, so a later load or refresh tries again.
        /// </summary>
        async Task LoadMoreAsync()
        {
            if (IsBusy)
                return;
            IsBusy = true;
            try
            {
                int offset;
                IEnumerable<Article> newArticles;
                // A refresh while the batch loads resets the offset and is dropped as busy, so the
                // batch is fetched again from the new offset.
                do
                {
                    offset = currentArticleIndex;
                    newArticles = await RestApiArticleService.GetArticles(offset);
                } while (offset != currentArticleIndex);

                // Offset 0 marks the first page. Slider items and swipe ads are fetched only then,
                // and both are awaited before anything is added, so if either fetch fails the
                // carousel gets nothing.
                if (currentArticleIndex == 0)
                {
                      var newSliderItems = await RestApiArticleService.GetSliderItems();
                      var swipeAdItems = await RestApiArticleService.GetSwipeAdItems();
                      CarouselArticlesToDisplay.AddRange(newArticles.Take(1));
                      CarouselArticlesToDisplay.AddRange(newSliderItems);
                  
                      // ShowSwipeAd is set only when at least one swipe ad came back; with none,
                      // the flag keeps its value and the collection stays empty.
                      if(swipeAdItems.Any())
                      {
                        ShowSwipeAd = true;
                        SwipeAdItemsToDisplay.AddRange(swipeAdItems);
                      }
                }

            
                if (currentArticleIndex == 0)
                {
                    // Worked split of a six-article first page a to f: a already went to the
                    // carousel, b and c go to the top list here, and d, e and f go to the main
                    // list below.
                    ArticlesTopToDisplay.AddRange(newArticles.Skip(1).Take(2));
                    // Advertorial articles are fetched once per first page and only queued here;
                    // later pages draw on them.
                    var advertorialArticles = await RestApiArticleService.GetAdvertorialArticles();
                    advertorialArticle.AddRange(advertorialArticles);
                
                    ArticlesToDisplay.AddRange(newArticles.Skip(3));
                }
                else
                {
                    // On later pages one queued advertorial article is placed before the new batch
                    // and logged as advertorial_loaded with its teaser title. It is then removed
                    // from the front, so it appears once.
                    if (advertorialArticle.Count > 0)
                    {
                        var advert = advertorialArticle.First();
                        ArticlesToDisplay.Add(advert);
                    
                        IDictionary<string,string> value= new Dictionary<string,string>();
                        value.Add("article_name", advert.TeaserTitle);
                        analyticsService.LogEvent("advertorial_loaded",value);
                    
                        advertorialArticle.RemoveAt(0);
                    }
                    ArticlesToDisplay.AddRange(newArticles);
                }

                // Reached only when every fetch above succeeded, so after a failure the same
                // offset is requested again; for example, 0 becomes 6, then 12.
                currentArticleIndex += batchSize;
            }
            catch (Exception)
            {
                Console.WriteLine("Failed to load articles.");
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// The collections are cleared and the offset reset before loading, so that LoadMoreAsync
        /// takes its first-batch path and refills the carousel, the top list and the sponsored
        /// queue.
        /// </summary>
        private async Task ExecuteRefreshCommand()
        {
            advertorialArticle.Clear();
            ArticlesToDisplay.Clear();
            ArticlesTopToDisplay.Clear();
            CarouselArticlesToDisplay.Clear();
            SwipeAdItemsToDisplay.Clear();
            currentArticleIndex = 0;
            // If a load is already running, the call below returns at once as busy, so
            // IsRefreshing drops right away while the running load fetches again from offset 0.
            IsRefreshing = true;
            await LoadMoreAsync();
            IsRefreshing = false;
        }

        /// <summary>
        /// Logs home_slide_view only for SliderItem slides. The exact-type check leaves the lead
        /// Article in the carousel unlogged and would not match subclasses either. An id whose
        /// string form is empty skips logging. No await runs, so the returned task is already
        /// complete.
        /// </summary>
        async Task CurrentSlideChanged(object obj)
        {
            if (obj.GetType() == typeof(SliderItem))
            {
                var item = (SliderItem) obj;
                if (!String.IsNullOrEmpty(Convert.ToString(item.Id)))
                {
                    IDictionary<string, string> value = new Dictionary<string, string>();
                    value.Add("title", item.Title);
                    value.Add("id", Convert.ToString(item.Id));
                    analyticsService.LogEvent("home_slide_view", value);
                }
            }
        }
        
         /// <summary>
         /// Same check for swipe-ad slides, logging swipe_ad_view with the id and campaign data.
         /// </summary>
         async Task CurrentSwipeAdSlideChanged(object obj)
        {
            if (obj.GetType() == typeof(SwipeAdItem))
            {
                var item = (SwipeAdItem) obj;
                if (!String.IsNullOrEmpty(Convert.ToString(item.Id)))
                {
                    IDictionary<string, string> value = new Dictionary<string, string>();
                    value.Add("id",  Convert.ToString(item.Id));
                    value.Add("campaign_title", item.CampaignTitle);
                    value.Add("campaign_id", Convert.ToString(item.CampaignId));
                    analyticsService.LogEvent("swipe_ad_view", value);
                }
            }
        }

        /// <summary>
        /// Only the constructor assigns these collections; loads and refreshes fill and clear the
        /// same instances, so bound lists follow item changes through the collections' own
        /// notifications.
        /// </summary>
        public ObservableRangeCollection<Article> ArticlesTopToDisplay
        {
            get => articlesTopToDisplay;
            set => SetProperty(ref articlesTopToDisplay, value);
        }
        
        public ObservableRangeCollection<Article> ArticlesToDisplay
        {
            get => articlesToDisplay;
            set => SetProperty(ref articlesToDisplay, value);
        }
        
        
        public ObservableRangeCollection<Object> CarouselArticlesToDisplay
        {
            get => carouselArticlesToDisplay;
            set => SetProperty(ref carouselArticlesToDisplay, value);
        }
        
        public ObservableRangeCollection<SwipeAdItem> SwipeAdItemsToDisplay
        {
            get => swipeAdItemsToDisplay;
            set => SetProperty(ref swipeAdItemsToDisplay, value);
        }

        /// <summary>
        /// Logs the same home_slide_clicked event as the link path, then navigates to the
        /// SliderItemPage route with the slide id as query parameter; a null slide does nothing.
        /// </summary>
        protected async Task OnNavToSliderItem(SliderItem sliderItem)
        {
            if (sliderItem == null)
                return;
            
            IDictionary<string,string> value= new Dictionary<string,string>();
            value.Add("title", sliderItem.Title);
            value.Add("id",  Convert.ToString(sliderItem.Id));
            analyticsService.LogEvent("home_slide_clicked",value);

            await Shell.Current.GoToAsync($"SliderItemPage?id={sliderItem.Id}");
        }
        
        /// <summary>
        /// Divides the main page width by a fixed ratio and truncates the result; for example, a
        /// width of 375 gives 211. Any width below about 1.78, including one not yet laid out,
        /// truncates to 0, and 220 is used instead.
        /// </summary>
        void OnSizeChanged(object sender, EventArgs e)
        {
            ImgHeightRequest  = (int) Math.Truncate(Application.Current.MainPage.Width / 1.77725118483);
            if (ImgHeightRequest == 0)
            {
                ImgHeightRequest = 220;
            }
        }
    }
}
