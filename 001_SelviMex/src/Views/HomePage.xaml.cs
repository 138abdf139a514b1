using SelviMex.DataTemplateSelectors;
using SelviMex.Helpers.Converters;
using SelviMex.ViewModels;
using FFImageLoading.Forms;
using FFImageLoading.Svg.Forms;
using Xamarin.CommunityToolkit.Behaviors;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace SelviMex.Views
{
    [Xamarin.Forms.Xaml.XamlFilePath("Views/HomePage.xaml")]
    public partial class HomePage : ContentPage
    {
        /// <summary>
        /// Builds the page in code; templates and selectors must be registered in Resources before
        /// the views below read them by key, or the casts throw.
        /// </summary>
        private void InitializeComponent()
        {
            vm = new HomeViewModel();

            Resources = new ResourceDictionary
            {
                {
                    "CurrentItemChangedEventArgsConverter",
                    new CurrentItemChangedEventArgsConverter()
                }
            };

            var articleTeaserTemplate = new DataTemplate();
            ((IDataTemplate) articleTeaserTemplate).LoadTemplate = new ArticleTeaserTemplateLoader
            {
                parentValues = new object[] { articleTeaserTemplate, Resources, this },
                root = this
            }.LoadDataTemplate;
            Resources.Add("ArticleTeaserTemplate", articleTeaserTemplate);

            var articleSliderTemplate = new DataTemplate();
            ((IDataTemplate) articleSliderTemplate).LoadTemplate = new ArticleSliderTemplateLoader
            {
                parentValues = new object[] { articleSliderTemplate, Resources, this },
                root = this
            }.LoadDataTemplate;
            Resources.Add("ArticleSliderTemplate", articleSliderTemplate);

            var sliderItemTemplate = new DataTemplate();
            ((IDataTemplate) sliderItemTemplate).LoadTemplate = new SliderItemTemplateLoader
            {
                parentValues = new object[] { sliderItemTemplate, Resources, this },
                root = this
            }.LoadDataTemplate;
            Resources.Add("SliderItemTemplate", sliderItemTemplate);

            var swipeAdSwipeTemplate = new DataTemplate();
            ((IDataTemplate) swipeAdSwipeTemplate).LoadTemplate = new SwipeAdSwipeTemplateLoader
            {
                parentValues = new object[] { swipeAdSwipeTemplate, Resources, this },
                root = this
            }.LoadDataTemplate;
            Resources.Add("SwipeAdSwipeTemplate", swipeAdSwipeTemplate);

            var linkedSliderItemTemplate = new DataTemplate();
            ((IDataTemplate) linkedSliderItemTemplate).LoadTemplate = new LinkedSliderItemTemplateLoader
            {
                parentValues = new object[] { linkedSliderItemTemplate, Resources, this },
                root = this
            }.LoadDataTemplate;
            Resources.Add("LinkedSliderItemTemplate", linkedSliderItemTemplate);

            var swipeAdCtaTemplate = new DataTemplate();
            ((IDataTemplate) swipeAdCtaTemplate).LoadTemplate = new SwipeAdCtaTemplateLoader
            {
                parentValues = new object[] { swipeAdCtaTemplate, Resources, this },
                root = this
            }.LoadDataTemplate;
            Resources.Add("SwipeAdCtaTemplate", swipeAdCtaTemplate);

            Resources.Add(
                "homeSliderTemplateSelector",
                new HomeSliderTemplateSelector
                {
                    LinkedSliderItemTemplate =
                        (DataTemplate) Resources["LinkedSliderItemTemplate"],
                    SliderItemTemplate =
                        (DataTemplate) Resources["SliderItemTemplate"],
                    ArticleSliderTemplate =
                        (DataTemplate) Resources["ArticleSliderTemplate"]
                });
            Resources.Add(
                "swipeAdTemplateSelector",
                new SwipeAdTemplateSelector
                {
                    SwipeAdSwipeTemplate =
                        (DataTemplate) Resources["SwipeAdSwipeTemplate"],
                    SwipeAdCtaTemplate =
                        (DataTemplate) Resources["SwipeAdCtaTemplate"]
                });

            BackgroundColor = (Color) FindResource("WindowBackgroundColor");
            Shell.SetNavBarHasShadow(this, false);
            BindingContext = vm;

            var logoTapGesture = new TapGestureRecognizer();
            logoTapGesture.SetBinding(TapGestureRecognizer.CommandProperty, "BindingContext.NavToHomeCommand");

            Shell.SetTitleView(this, new StackLayout
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Spacing = 10,
                BackgroundColor = (Color) FindResource("WindowBackgroundColor"),
                Children =
                {
                    new SvgCachedImage
                    {
                        WidthRequest = 100,
                        HeightRequest = 23,
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                        Source = (ImageSource) new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString(
                            "resource://SelviMex.Resources.Images.ahlogo.svg"),
                        GestureRecognizers =
                        {
                            logoTapGesture
                        }
                    }
                }
            });

            indicatorView = new IndicatorView
            {
                IndicatorColor = Color.White,
                SelectedIndicatorColor = Color.DarkGray,
                VerticalOptions = LayoutOptions.End,
                Padding = new Thickness(20)
            };

            var slideChangedBehavior = new EventToCommandBehavior
            {
                EventName = "CurrentItemChanged",
                EventArgsConverter =
                    (IValueConverter) Resources["CurrentItemChangedEventArgsConverter"]
            };
            slideChangedBehavior.SetBinding(EventToCommandBehavior.CommandProperty, "CurrentSlideChangedCommand");

            var articleCarousel = new CarouselView
            {
                IndicatorView = indicatorView,
                HeightRequest = 389,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Never,
                VerticalScrollBarVisibility = ScrollBarVisibility.Never,
                ItemTemplate = (DataTemplate) Resources["homeSliderTemplateSelector"],
                Behaviors =
                {
                    slideChangedBehavior
                }
            };
            articleCarousel.SetBinding(ItemsView.ItemsSourceProperty, "CarouselArticlesToDisplay");
            Grid.SetRow(articleCarousel, 0);

            var sliderGrid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition
                    {
                        Height = (GridLength) new GridLengthTypeConverter()
                            .ConvertFromInvariantString("389")
                    }
                },
                Children =
                {
                    articleCarousel,
                    indicatorView
                }
            };

            var topArticlesLayout = new StackLayout();
            topArticlesLayout.SetBinding(BindableLayout.ItemsSourceProperty, "ArticlesTopToDisplay");
            BindableLayout.SetItemTemplate(topArticlesLayout, (DataTemplate) Resources["ArticleTeaserTemplate"]);

            var separator = new BoxView
            {
                HeightRequest = 1,
                BackgroundColor = new Color(0.8392156958580017,
                    0.8392156958580017,
                    0.8392156958580017, 1),
                Margin = new Thickness(20, 25)
            };
            separator.SetBinding(IsVisibleProperty, "ShowSwipeAd");

            indicatorView2 = new IndicatorView
            {
                IndicatorColor = Color.White,
                SelectedIndicatorColor =
                    (Color) FindResource("SwipeAdSecondaryColor1"),
                VerticalOptions = LayoutOptions.End,
                Padding = new Thickness(20, 0, 20, 30)
            };

            var swipeAdSlideChangedBehavior = new EventToCommandBehavior
            {
                EventName = "CurrentItemChanged",
                EventArgsConverter =
                    (IValueConverter) Resources["CurrentItemChangedEventArgsConverter"]
            };
            swipeAdSlideChangedBehavior.SetBinding(EventToCommandBehavior.CommandProperty,
                "CurrentSwipeAdSlideChangedCommand");

            sa = new CarouselView
            {
                IndicatorView = indicatorView2,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Never,
                VerticalScrollBarVisibility = ScrollBarVisibility.Never,
                ItemTemplate = (DataTemplate) Resources["swipeAdTemplateSelector"],
                Behaviors =
                {
                    swipeAdSlideChangedBehavior
                }
            };
            sa.SetBinding(ItemsView.ItemsSourceProperty, "SwipeAdItemsToDisplay");
            sa.SetBinding(HeightRequestProperty, new Binding("CarouselHeightRequest", source: vm));

            var swipeAdLayout = new StackLayout
            {
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                BackgroundColor = (Color) FindResource("SwipeAdPrimaryColor1"),
                Children =
                {
                    sa,
                    indicatorView2
                }
            };
            swipeAdLayout.SetValue(ShadowEffect.ColorProperty, Color.DimGray);
            swipeAdLayout.SetValue(ShadowEffect.OffsetYProperty, 12d);
            swipeAdLayout.SetBinding(IsVisibleProperty, "ShowSwipeAd");

            var header = new Frame
            {
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                CornerRadius = 0,
                HasShadow = false,
                Content = new StackLayout
                {
                    Children =
                    {
                        sliderGrid,
                        topArticlesLayout,
                        separator,
                        swipeAdLayout
                    }
                }
            };

            cv = new CollectionView
            {
                RemainingItemsThreshold = 4,
                VerticalScrollBarVisibility = ScrollBarVisibility.Always,
                Margin = new Thickness(0),
                BackgroundColor = Color.Transparent,
                SelectionMode = SelectionMode.None,
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                HeightRequest = 3000,
                ItemTemplate = (DataTemplate) Resources["ArticleTeaserTemplate"],
                Header = header,
                ItemsLayout = new LinearItemsLayout(ItemsLayoutOrientation.Vertical)
                {
                    ItemSpacing = 0
                }
            };
            cv.SetBinding(ItemsView.ItemsSourceProperty, "ArticlesToDisplay");
            cv.SetBinding(ItemsView.RemainingItemsThresholdReachedCommandProperty, "LoadMoreArticlesCommand");

            var busyIndicator = new ActivityIndicator
            {
                Style = (Style) FindResource("ActivityIndicatorStyle"),
                Margin = new Thickness(0)
            };
            busyIndicator.SetBinding(IsVisibleProperty, "IsBusy");
            busyIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsBusy");

            var refreshView = new RefreshView
            {
                RefreshColor = Color.White,
                Padding = new Thickness(0),
                Content = new StackLayout
                {
                    Children =
                    {
                        cv,
                        busyIndicator
                    }
                }
            };
            refreshView.SetBinding(RefreshView.IsRefreshingProperty, "IsRefreshing");
            refreshView.SetBinding(RefreshView.CommandProperty, "RefreshCommand");

            Content = refreshView;
        }

        private object FindResource(string key)
        {
            // Page resources win; otherwise falls back to application resources, whose indexer
            // throws when the key is missing there too.
            if (Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current.Resources[key];
        }
    }
}
