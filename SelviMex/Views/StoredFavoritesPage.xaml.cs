/*
 * A Xamarin.Forms page that builds its own StoredFavoritesViewModel, binds to it, and asks it to
 * initialize whenever the page appears.
 */
using System;
using SelviMex.Models;
using SelviMex.ViewModels;
using MvvmHelpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SelviMex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StoredFavoritesPage : ContentPage
    {
        ViewModels.StoredFavoritesViewModel viewModel;

        public StoredFavoritesPage()
        {
            InitializeComponent();
            viewModel = new StoredFavoritesViewModel();

            BindingContext = this.viewModel;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // This runs on every appearance, not only the first, so the view model reloads when
            // the user returns to this page.
            await viewModel.initialize();
        }
    }
}
