/*
 * Drives the search screen. A new search resets paging state and the result list, logs the search
 * term to analytics and loads the first batch. Further scrolling loads later batches until the
 * service reports no more. Offsets advance by a fixed batch of 20, and IsBusy lets only one load
 * run at a time, while the loop in LoadMoreAsync catches a search that starts meanwhile.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MvvmHelpers;
using MvvmHelpers.Commands;
using Xamarin.Forms;
using SelviMex.Models;
using SelviMex.Services;

namespace SelviMex.ViewModels
{
    public class SearchViewModel : ViewModelBase
    {
        private IFirebaseAnalyticsService analyticsService = DependencyService.Get<IFirebaseAnalyticsService>();

        public AsyncCommand<string> PerformSearchCommand { get; set; }
        public AsyncCommand LoadMoreArticlesCommand { get; set; }
        public AsyncCommand<Article> NavToDetailCommand { get; }
        public AsyncCommand NavToHomeCommand { get; }

        public string QueryString
        {
            get => queryString;
            set => SetProperty(ref queryString, value);
        }

        public ObservableRangeCollection<Article> SearchResults
        {
            get => searchResults;
            set => SetProperty(ref searchResults, value);
        }

        private ObservableRangeCollection<Article> searchResults;
        /// <summary>
        /// Offset of the next batch. It advances by batchSize after each non-null batch, however
        /// many items arrived.
        /// </summary>
        private int currentArticleIndex = 0;
        private int batchSize = 20;
        private string queryString;
        /// <summary>
        /// Set once the service returns null. TriggerLoadMore then stops loading, and only a new
        /// search clears the flag.
        /// </summary>
        private bool noMoreSearchResults = false;

        public SearchViewModel()
        {
            LoadMoreArticlesCommand = new AsyncCommand(TriggerLoadMore);
            PerformSearchCommand = new AsyncCommand<string>(PerformSearchAsync);
            NavToDetailCommand = new AsyncCommand<Article>(OnNavToDetail);
            NavToHomeCommand = new AsyncCommand(OnNavToHome);
            Title = "Suche";
            SearchResults = new ObservableRangeCollection<Article>();
            SearchResults.Clear();
            analyticsService?.LogScreenView("Suche", "SearchView");
        }

        private async Task PerformSearchAsync(string query)
        {
            // Query, end flag and offset are reset before the list is cleared and the load starts,
            // so LoadMoreAsync reads the new search's state.
            QueryString = query;
            noMoreSearchResults = false;
            currentArticleIndex = 0;
            SearchResults.Clear();

            //track the search in firebase analytics
            IDictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add("search_term", QueryString);
            analyticsService.LogEvent("view_search_results", parameters);
            await LoadMoreAsync();
        }

        private async Task TriggerLoadMore()
        {
            // Once the service has reported no more results, scrolling to the end does nothing.
            if (noMoreSearchResults == false)
            {
                await LoadMoreAsync();
            }
        }

        private async Task LoadMoreAsync() 
        {
            if (IsBusy) return;
            IsBusy = true;
            try
            {
                int offset;
                string query;
                IEnumerable<Article> items;
                // A new search while the batch loads resets query and offset and is dropped as
                // busy, so the batch is fetched again for them.
                do
                {
                    offset = currentArticleIndex;
                    query = QueryString;
                    items = await RestApiArticleService.GetSearchArticles(offset, query);
                } while (offset != currentArticleIndex || query != QueryString);
                // A null batch marks the end, while an empty but non-null batch still moves the
                // offset. Example: after two batches the next request uses offset 40.
                if (items != null)
                {
                    SearchResults.AddRange(items);
                    currentArticleIndex += batchSize;
                }
                else
                {
                    noMoreSearchResults = true;
                }
            }
            catch (Exception)
            {
                // A failed search leaves the results as they were; searching again tries again.
                Console.WriteLine("Failed to load search results.");
            }
            finally
            {
                IsBusy = false;
            }
        }
    }
}
