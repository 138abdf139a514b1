/*
 * Shows the articles of one tag in pages of 10. Initialize creates the list, sets the tag, logs a
 * screen view and loads the first page, so it must run before the load-more and refresh commands.
 * Each load asks the article service for the tag's articles from the current offset and appends
 * them. Refresh clears the list and starts again from offset 0, and IsBusy lets only one load run
 * at a time.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SelviMex.Models;
using MvvmHelpers;
using MvvmHelpers.Commands;
using Xamarin.Essentials;
using Xamarin.Forms;
using SelviMex.Services;

namespace SelviMex.ViewModels
{
    public class TagViewModel : ViewModelBase
    {
        #region Commands

        public AsyncCommand RefreshCommand { get; }
        public AsyncCommand LoadMoreArticlesCommand { get; set; }

        public AsyncCommand<Article> NavToDetailCommand { get; }
        public AsyncCommand<Article> NavToTagCommand { get; }

        public AsyncCommand NavToHomeCommand { get; }

        #endregion

        ObservableRangeCollection<Article> articlesToDisplay;
        public ObservableRangeCollection<Article> ArticlesToDisplay
        {
            get => articlesToDisplay;
            set => SetProperty(ref articlesToDisplay, value);
        }

        /// <summary>
        /// Offset of the next page. It grows by batchSize after each successful load, however many
        /// items came back.
        /// </summary>
        int currentArticleIndex = 0;

        Tag tag;
        public Tag Tag
        {
            get => tag;
            set => SetProperty(ref tag, value);
        }

        int batchSize = 10;

        public TagViewModel()
        {
            LoadMoreArticlesCommand = new AsyncCommand(LoadMoreAsync);
            RefreshCommand = new AsyncCommand(ExecuteRefreshCommand);
            NavToDetailCommand = new AsyncCommand<Article>(OnNavToDetail);
            NavToTagCommand = new AsyncCommand<Article>(OnNavToTag);
            NavToHomeCommand = new AsyncCommand(OnNavToHome);
            // The title stays "News", and the tag's title is used here only for the analytics
            // screen view.
            Title = "News";
        }

        public async Task Initialize(Tag tag)
        {
            // A fresh collection is bound each time Initialize runs, but currentArticleIndex is
            // left as it is; only refresh resets it.
            ArticlesToDisplay = new ObservableRangeCollection<Article>();
            Tag = tag;
            ArticlesToDisplay.Clear();
            DependencyService.Get<IFirebaseAnalyticsService>()?.LogScreenView(Tag.Title, "TagView");
            await LoadMoreAsync();
        }

        async Task LoadMoreAsync()
        {
            if (IsBusy)
                return;

            IsBusy = true;

            try
            {
                int offset;
                IEnumerable<Article> items;
                // A refresh while the batch loads resets the offset and is dropped as busy, so the
                // batch is fetched again from the new offset.
                do
                {
                    offset = currentArticleIndex;
                    items = await RestApiArticleService.GetArticlesFromTag(Tag.Id, offset);
                } while (offset != currentArticleIndex);
                // Example: after the first page the offset is 10. A refresh while the second page
                // loads resets it to 0, so the loop fetches offset 0 again before appending.
                ArticlesToDisplay.AddRange(items);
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
        
        async Task ExecuteRefreshCommand()
        {
            // The clear and the offset reset run even while a load is in flight. LoadMoreAsync
            // then returns at once as busy, and the running load's loop refetches from 0.
            ArticlesToDisplay.Clear();
            currentArticleIndex = 0;
            await LoadMoreAsync();
        }
    }
}
