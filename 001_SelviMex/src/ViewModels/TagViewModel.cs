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
    /// <summary>
    /// View model for articles of one tag, paged in batches of 10.
    /// </summary>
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
            Title = "News";
        }

        /// <summary>
        /// Must run before LoadMoreArticlesCommand; LoadMoreAsync dereferences Tag and
        /// ArticlesToDisplay.
        /// </summary>
        public async Task Initialize(Tag tag)
        {
            ArticlesToDisplay = new ObservableRangeCollection<Article>();
            Tag = tag;
            // The paging offset is not reset here, so a second Initialize continues from the
            // previous offset.
            ArticlesToDisplay.Clear();
            DependencyService.Get<IFirebaseAnalyticsService>()?.LogScreenView(Tag.Title, "TagView");
            await LoadMoreAsync();
        }

        async Task LoadMoreAsync()
        {
            // Skips the call when a fetch is already running, so scroll events cannot request the
            // same offset twice.
            if (IsBusy)
                return;

            IsBusy = true;

            IEnumerable<Article> items =
                await RestApiArticleService.GetArticlesFromTag(Tag.Id, currentArticleIndex);
            // Unlike search, there is no end-of-results flag; each call requests the next offset
            // even after an empty batch.
            ArticlesToDisplay.AddRange(items);
            currentArticleIndex += batchSize; 
            IsBusy = false;
        }
        
        /// <summary>
        /// Clears and restarts from offset 0.
        /// </summary>
        async Task ExecuteRefreshCommand()
        {
            ArticlesToDisplay.Clear();
            currentArticleIndex = 0;
            await LoadMoreAsync();
        }
    }
}
