/*
 * Loads one simple content page for display when Shell navigates here with an id query parameter.
 * ApplyQueryAttributes URL-decodes the id and starts the load. LoadSimpleContent fetches the page,
 * publishes it through MySimpleContentPage for binding and logs a screen view under the page's
 * title.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SelviMex.Models;
using SelviMex.Services;
using MvvmHelpers.Commands;
using Xamarin.Forms;
using System.Net;

namespace SelviMex.ViewModels
{

    public class SimpleContentViewModel : ViewModelBase, IQueryAttributable
    {

        public AsyncCommand NavToHomeCommand { get; }

        public SimpleContent MySimpleContentPage
        {
            get => mySimpleContentPage;
            set => SetProperty(ref mySimpleContentPage, value);
        }
        
        SimpleContent mySimpleContentPage;

        public SimpleContentViewModel()
        {
            NavToHomeCommand = new AsyncCommand(OnNavToHome);
        }

        /// <summary>
        /// Shell calls this with the route's query values. A missing id key throws here, before the
        /// load's error handling begins.
        /// </summary>
        public async void ApplyQueryAttributes(IDictionary<string, string> query)
        {
            var id = WebUtility.UrlDecode(query["id"]);
            await LoadSimpleContent(id);
        }

        private async Task LoadSimpleContent(string id)
        {
            try
            {
                // An id that is not a number leaves pageId at 0, and page 0 is requested.
                int.TryParse(id, out int pageId);
                MySimpleContentPage = await RestApiArticleService.GetNavigationPage(pageId);
                IFirebaseAnalyticsService analyticsService =
                    DependencyService.Get<IFirebaseAnalyticsService>();
                analyticsService?.LogScreenView(MySimpleContentPage.Title, "SimpleContentView");
            }
            catch (Exception)
            {
                // Any failure, including one in the analytics call, is only logged, and the page
                // bound before stays as it was.
                Console.WriteLine("Failed to load page.");
            }

        }
    }
}
