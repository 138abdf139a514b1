/*
 * Shows the articles of one rubric in batches, fetched from the REST article service and appended
 * to a bound collection. Initialize must run first: it creates the collection, looks up the rubric
 * by id, takes the page title from it, logs a screen view and loads the first batch. Later batches
 * come from the load-more command, which moves the offset forward after each successful fetch.
 * Refresh clears the list and starts again at offset zero. IsBusy keeps loads from overlapping, so
 * a load requested while another runs returns at once.
 */
using SelviMex.Models;
using SelviMex.Services;
using MvvmHelpers;
using MvvmHelpers.Commands;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace SelviMex.ViewModels
{
    public class ArticlesOverviewViewModel : ViewModelBase
    {
        public AsyncCommand LoadMoreArticlesCommand { get; set; }
        public AsyncCommand RefreshCommand { get; }
        public AsyncCommand<Article> NavToDetailCommand { get; }
        public AsyncCommand<Article> NavToTagCommand { get; }
        public AsyncCommand NavToHomeCommand { get; }

        private ObservableRangeCollection<Article> articlesToDisplay;
        /// <summary>
        /// Offset of the next batch to request. It grows by batchSize after each successful load
        /// and is set back to 0 by a refresh.
        /// </summary>
        private int currentArticleIndex = 0;
        private int batchSize = 10;

        public ObservableRangeCollection<Article> ArticlesToDisplay
        {
            get { return articlesToDisplay; }
            set { SetProperty(ref articlesToDisplay, value); }
        }

        public ArticleRubric ArticleRubric
        {
            get { return articleRubric; }
            set { SetProperty(ref articleRubric, value); }
        }
        private ArticleRubric articleRubric;

        public ArticlesOverviewViewModel()
        {
            LoadMoreArticlesCommand = new AsyncCommand(LoadMoreAsync);
            RefreshCommand = new AsyncCommand(ExecuteRefreshCommand);
            NavToDetailCommand = new AsyncCommand<Article>(OnNavToDetail);
            NavToTagCommand = new AsyncCommand<Article>(OnNavToTag);
            NavToHomeCommand = new AsyncCommand(OnNavToHome);

            this.ImgHeightRequest = getImageHeight();
            Title = "News Overview";
        }

        public async Task Initialize(int articleRubricId)
        {
            this.ArticlesToDisplay = new ObservableRangeCollection<Article>();
            this.ArticleRubric = ArticleRubricService.getArticleRubric(articleRubricId);
            this.ArticlesToDisplay.Clear();
            this.Title = this.ArticleRubric.Title;

            DependencyService.Get<IFirebaseAnalyticsService>()?.LogScreenView(this.Title, "ArticlesOverview");
            
            await LoadMoreAsync();
        }

        private async Task LoadMoreAsync()
        {
            // A second trigger during a running load, such as scrolling to the end while a refresh
            // fetches, returns here instead of fetching the same batch twice.
            if (IsBusy)
            {
                return;
            }
            IsBusy = true;
            try
            {
                int offset;
                IEnumerable<Article> articles;
                // A refresh while the batch loads resets the offset and is dropped as busy, so the
                // batch is fetched again from the new offset.
                do
                {
                    offset = currentArticleIndex;
                    articles = await RestApiArticleService.GetArticlesFromRubric(ArticleRubric.Id, offset);
                } while (offset != currentArticleIndex);
                ArticlesToDisplay.AddRange(articles, System.Collections.Specialized.NotifyCollectionChangedAction.Add);
                // The offset moves by the batch size, not by the number of articles returned.
                // After a first load that returns 7 articles it is still 10.
                currentArticleIndex += batchSize;
            }
            catch (Exception)
            {
                // A failed load leaves the list as it was; a later load or refresh tries again.
                Console.WriteLine("Failed to load articles.");
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async Task ExecuteRefreshCommand()
        {
            IsRefreshing = true;
            this.ArticlesToDisplay.Clear();
            currentArticleIndex = 0;
            await LoadMoreAsync();
            // If a load was already running, the LoadMoreAsync call above returned at once, so
            // IsRefreshing goes back to false before that running load has finished.
            IsRefreshing = false;
        }
    }
}
