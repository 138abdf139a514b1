/*
 * Code-behind for a page that shows one article, chosen by the "id" query parameter. The
 * constructor sets up the commands, binds the page to itself and sizes the header image from the
 * main page width before the XAML loads. Each time the page appears, it fetches the article, logs
 * a screen view and merges in the locally stored favorite and rating state. After that it builds
 * the rest of the page content while isBuild is false.
 */
using System;
using System.Net.Http;
using System.Timers;
using SelviMex.Helpers;
using SelviMex.Models;
using SelviMex.Services;
using SelviMex.ViewModels;
using MvvmHelpers.Commands;
using Syncfusion.SfRating.XForms;
using Xamarin.CommunityToolkit.Behaviors;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SelviMex.Views
{
    [QueryProperty(nameof(ArticleId), "id")]
    public partial class ArticleDetailPage : ContentPage
    {
        /// <summary>
        /// Null-conditional calls below keep the page working when no platform service is
        /// registered.
        /// </summary>
        IFirebaseAnalyticsService analyticsService = DependencyService.Get<IFirebaseAnalyticsService>();

        /// <summary>
        /// Filled from the "id" query parameter and read as text; OnAppearing turns it into an
        /// integer.
        /// </summary>
        public string ArticleId { get; set; }

        Article article;

        public Article Article
        {
            get => article;
            set
            {
                // Raises a change only when a different instance is assigned, so setting the same
                // Article again triggers no rebinding.
                if (value == article)
                    return;
                article = value;
                OnPropertyChanged(nameof(Article));
            }
        }

        /// <summary>
        /// When this is false, OnAppearing calls BuildPageContent after loading the article.
        /// </summary>
        bool isBuild = false;

        public AsyncCommand<Gallery> NavToGalleryCommand
        {
            get;
        }

        public AsyncCommand<Article> NavToDetailCommand
        {
            get;
        }

        public AsyncCommand<Article> NavToTagCommand
        {
            get;
        }

        public AsyncCommand FavoriteCommand
        {
            get;
        }

        public AsyncCommand ShareCommand
        {
            get;
        }

        public AsyncCommand<Download> OpenWebCommand
        {
            get;
        }

        public AsyncCommand JumpToCommentsCommand
        {
            get;
        }

        public AsyncCommand NavToHomeCommand
        {
            get;
        }


        int imgHeightRequest;

        public int ImgHeightRequest
        {
            get => imgHeightRequest;
            set
            {
                if (value == imgHeightRequest)
                    return;
                imgHeightRequest = value;
                OnPropertyChanged(nameof(ImgHeightRequest));
            }
        }

        public SfRating rating;

        bool commentEmailValid = true;
        /// <summary>
        /// Unlike Article, this setter and the two below always raise a change, even when the value
        /// is the same.
        /// </summary>
        public bool CommentEmailValid
        {
            get => commentEmailValid;
            set
            {
                commentEmailValid = value;
                OnPropertyChanged(nameof(CommentEmailValid));
            }
        }

        bool commentTextValid = true;
        public bool CommentTextValid
        {
            get => commentTextValid;
            set
            {
                commentTextValid = value;
                OnPropertyChanged(nameof(CommentTextValid));
            }
        }

        bool commentNameValid = true;
        public bool CommentNameValid
        {
            get => commentNameValid;
            set
            {
                commentNameValid = value;
                OnPropertyChanged(nameof(CommentNameValid));
            }
        }

        public ArticleDetailPage()
        {
            NavToGalleryCommand = new AsyncCommand<Gallery>(OnNavToGallery);
            NavToDetailCommand = new AsyncCommand<Article>(OnNavToDetail);
            NavToTagCommand = new AsyncCommand<Article>(OnNavToTag);
            FavoriteCommand = new AsyncCommand(FavoriteButtonClicked);
            ShareCommand = new AsyncCommand(ShareUriButtonClicked);
            OpenWebCommand = new AsyncCommand<Download>(OpenWebUrl);
            JumpToCommentsCommand = new AsyncCommand(JumpToComments);
            NavToHomeCommand = new AsyncCommand(OnNavToHome);

            rating = new SfRating();

            // Set before InitializeComponent so the XAML bindings to these commands and properties
            // resolve against the page.
            BindingContext = this;

            // Example: a width of 400 gives 400 / 1.77725118483 = 225.07, which truncates to 225.
            ImgHeightRequest = (int)Math.Truncate(Application.Current.MainPage.Width / 1.77725118483);

            // Before layout, Xamarin.Forms reports a Width of -1; -1 / 1.777... truncates to 0, so
            // the fixed 220 is used instead.
            if (ImgHeightRequest == 0)
            {
                ImgHeightRequest = 220;
            }

            SizeChanged += OnSizeChanged;

            InitializeComponent();
        }

        protected override async void OnAppearing()
        {
            // If parsing fails, id stays 0 and is still passed to GetArticle.
            int.TryParse(ArticleId, out var id);

            var article = await RestApiArticleService.GetArticle(id);

            analyticsService?.LogScreenView(article.TeaserTitle, "ArticleDetail");

            base.OnAppearing();

            IsBusy = true;

            ArticleWrapper.IsVisible = true;

            Article = article;

            // Article must be assigned before these lookups because they read Article.Id.
            if (await FavoriteService.getFavoriteCountByArticleId(Article.Id) > 0)
                Article.IsFavorite = true;

            if (await StarRatingService.getRatingCountByArticleId(Article.Id) > 0)
            {
                Article.IsRated = true;

                var localRating = await StarRatingService.getRatingByArticleId(Article.Id);

                // A local rating replaces the server rating only when it holds strictly more votes
                // (NbrRate); on a tie, the server value is kept.
                if (localRating.NbrRate > Article.StarRating.NbrRate)
                {
                    Article.StarRating = localRating;
                    Article.HasRating = true;
                }
            }
            else
            {
                Article.IsRated = false;
            }

            IsBusy = false;

            // Awaited after IsBusy is cleared, so the busy state covers only the data loading.
            if (!isBuild)
                await BuildPageContent();
        }
    }
}
