/*
 * Backs the favourites screen: it loads the saved favourites from FavoriteService into an
 * observable list, lets the user delete one and opens the article of a tapped favourite. Calling
 * initialize or the refresh command rebuilds the list from the database, newest first. Removal
 * deletes the database row before dropping the item from the list.
 */
using System;
using System.Collections.Generic;
using SelviMex.Models;
using SelviMex.Services;
using MvvmHelpers;
using MvvmHelpers.Commands;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace SelviMex.ViewModels
{
    public class StoredFavoritesViewModel : ViewModelBase
    {
        public ObservableRangeCollection<Favorite> StoredFavorites { get; set; }
        public AsyncCommand RefreshCommand { get; }
        public AsyncCommand<Favorite> RemoveCommand { get; }
        public AsyncCommand<Favorite> NavToDetailCommand { get; }
        public AsyncCommand NavToHomeCommand { get; }

        public StoredFavoritesViewModel()
        {
            Title = "Favoriten";
            StoredFavorites = new ObservableRangeCollection<Favorite>();
            RefreshCommand = new AsyncCommand(Refresh);
            RemoveCommand = new AsyncCommand<Favorite>(Remove);
            NavToDetailCommand = new AsyncCommand<Favorite>(OnNavToDetail);
            NavToHomeCommand = new AsyncCommand(OnNavToHome);
            DependencyService.Get<IFirebaseAnalyticsService>()?.LogScreenView("Favoriten", "StoredFavoritesView");
        }

        public async Task initialize()
        {
            await Refresh();
        }

        private async Task Remove(Favorite favorite)
        {
            // The database row goes first, keyed by the favourite's own Id, and the list item is
            // then removed by reference.
            await FavoriteService.RemoveFavorite(favorite.Id);
            StoredFavorites.Remove(favorite);
        }

        protected async Task Refresh()
        {
            IsBusy = true;
            // Clearing before the await leaves the list empty while the query runs, and IsBusy
            // covers that gap.
            StoredFavorites.Clear();
            IEnumerable<Favorite> favorites = await FavoriteService.GetFavorites();
            StoredFavorites.AddRange(favorites);
            IsBusy = false;
        }

        protected async Task OnNavToDetail(Favorite favorite)
        {
            if (favorite == null)
                return;

            // Uses ArticleId, the article's id, rather than the favourite row's Id. This overload
            // takes a Favorite, while the base version takes an Article.
            await Shell.Current.GoToAsync($"ArticleDetailPage?id={favorite.ArticleId}");

        }
    }
}
