/*
 * Shows a page bound to a view model that loads the articles for one rubric id the first time the
 * page appears.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using SelviMex.ViewModels;
using SelviMex.Models;
using SelviMex.Services;

namespace SelviMex.Views
{
    public partial class ArticlesOverviewPage : ContentPage
    {
        ArticlesOverviewViewModel viewModel;
        int articleRubricId;
        /// <summary>
        /// Set only after the first load finishes.
        /// </summary>
        Boolean initialized = false;
        public ArticlesOverviewPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The id is kept until OnAppearing hands it to the view model's Initialize.
        /// </summary>
        public ArticlesOverviewPage(int id)
        {
            InitializeComponent();
            viewModel = new ArticlesOverviewViewModel();
            articleRubricId = id;
            BindingContext = viewModel;
        }

        protected override async void OnAppearing()
        {
            // Reappearing, such as after navigating back, skips reloading.
            if (!initialized)
            {
                await viewModel.Initialize(articleRubricId);
                initialized = true;
            }
        }
    }
}
