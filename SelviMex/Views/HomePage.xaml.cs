/*
 * Builds the home page in code rather than from markup: it creates the view model, registers data
 * templates whose views come from nested loader classes, and combines them into two template
 * selectors. The page is a pull-to-refresh list of article teasers. The list's header stacks a
 * 389-unit article carousel, a list of top articles, and a swipe-ad carousel that shows only while
 * ShowSwipeAd is true. Every unsourced binding resolves against the HomeViewModel set as
 * BindingContext, and the list asks for more articles through LoadMoreArticlesCommand once four
 * items remain unseen.
 */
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
        /// Created in InitializeComponent before anything binds to it. Besides being the
        /// BindingContext, it is the explicit source of the swipe-ad carousel's height, so that
        /// height follows CarouselHeightRequest.
        /// </summary>
        private HomeViewModel vm;
        private CollectionView cv;
        /// <summary>
        /// Kept as a field because SwipeAdCtaTemplateLoader reads root.sa while building each item,
        /// to reach the page's view model from inside an item template whose own context is the ad.
        /// </summary>
        private CarouselView sa;
        /// <summary>
        /// Paired with the article carousel. Its padding of 20 and End alignment place the dots
        /// over the bottom of the shared 389 row.
        /// </summary>
        private IndicatorView indicatorView;
        /// <summary>
        /// Paired with the swipe-ad carousel. It sits below that carousel in the same StackLayout
        /// rather than overlaying it.
        /// </summary>
        private IndicatorView indicatorView2;

        /// <summary>
        /// Order matters here: each template is added to Resources before the selectors cast it
        /// back out by key, and the selectors are added before the carousels read them. A key read
        /// before its Add would throw instead of returning null.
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
            logoTapGesture.SetBinding(TapGestureRecognizer.CommandProperty, "NavToHomeCommand");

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

        /// <summary>
        /// Builds one swipe ad with a button: badge and position over a fixed 100-unit row, then
        /// the coloured footer with headline, text and the button that opens the ad's address.
        /// </summary>
        sealed class SwipeAdCtaTemplateLoader
        {
            /// <summary>
            /// Set by InitializeComponent to this loader's DataTemplate, the page's resource
            /// dictionary and the page itself.
            /// </summary>
            internal object[] parentValues;
            /// <summary>
            /// The page used for every style and colour lookup and as the owner of the sa carousel
            /// that supplies the button's command.
            /// </summary>
            internal HomePage root;

            /// <summary>
            /// Runs each time the carousel needs a view for a swipe ad and returns a fresh Frame
            /// tree, so no controls are shared between items. Every root.FindResource call casts
            /// its result, so a missing or wrongly typed resource fails here when the item is
            /// built.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var badgeLabel = new Label
                {
                    Style = (Style) root.FindResource("ArticleTeaserAdvertorialLabel")
                };
                badgeLabel.SetBinding(Label.TextProperty, "Badge");

                var badgeFrame = new Frame
                {
                    Margin = new Thickness(20, 10, 0, 0),
                    HorizontalOptions = LayoutOptions.Start,
                    Style = (Style) root.FindResource("SwipeAdBadgeFrame"),
                    Triggers =
                    {
                        new DataTrigger(typeof(Frame))
                        {
                            // IsVisible is set to true only when HasBadge matches the value
                            // "true". Otherwise the frame keeps whatever visibility its style or
                            // the default gives it.
                            Binding = new Binding("HasBadge"),
                            Value = "true",
                            Setters =
                            {
                                new Setter { Property = IsVisibleProperty, Value = true }
                            }
                        }
                    },
                    Content = badgeLabel
                };

                var badgeStack = new StackLayout
                {
                    Padding = new Thickness(0),
                    HorizontalOptions = LayoutOptions.Start,
                    Children =
                    {
                        badgeFrame
                    }
                };
                // The badge goes in the left cell of row 0 and the position in the right cell.
                // Because the two star columns split the width equally, the badge hugs the start
                // and the position hugs the end.
                Grid.SetRow(badgeStack, 0);
                Grid.SetColumn(badgeStack, 0);

                var positionLabel = new Label
                {
                    Style = (Style) root.FindResource("ArticleTeaserAdvertorialLabel")
                };
                positionLabel.SetBinding(Label.TextProperty, "Position");

                var positionStack = new StackLayout
                {
                    Padding = new Thickness(0),
                    HorizontalOptions = LayoutOptions.End,
                    Children =
                    {
                        new Frame
                        {
                            // The right margin of 20 mirrors the badge frame's left margin of 20,
                            // so both sit the same distance from the edges.
                            Margin = new Thickness(0, 10, 20, 0),
                            VerticalOptions = LayoutOptions.End,
                            Style = (Style) root.FindResource("SwipeAdPositionFrame"),
                            Content = positionLabel
                        }
                    }
                };
                Grid.SetRow(positionStack, 0);
                Grid.SetColumn(positionStack, 1);

                var titleLabel = new Label
                {
                    Style = (Style) root.FindResource("SwipeAdHeadline"),
                    HorizontalTextAlignment = TextAlignment.Center,
                    Margin = new Thickness(0, 20, 0, 0)
                };
                titleLabel.SetBinding(Label.TextProperty, "Title");

                var textLabel = new Label
                {
                    Style = (Style) root.FindResource("SwipeAdText"),
                    HorizontalTextAlignment = TextAlignment.Center,
                    Margin = new Thickness(0, 20, 0, 0)
                };
                textLabel.SetBinding(Label.TextProperty, "Text");

                var button = new Button
                {
                    Style = (Style) root.FindResource("BaseButton"),
                    BackgroundColor = (Color) root.FindResource("SwipeAdSecondaryColor1"),
                    HorizontalOptions = LayoutOptions.Center,
                    Margin = new Thickness(0, 20, 0, 0)
                };
                button.SetBinding(Button.TextProperty, "ButtonTitle");
                // The command lives on the page's view model, reached through sa; the ad itself
                // is the parameter.
                button.SetBinding(Button.CommandProperty,
                    new Binding("BindingContext.OpenSwipeAdWebCommand", source: root.sa));
                // "." binds the current swipe ad itself, so the view model's command receives the
                // whole item as its parameter.
                button.SetBinding(Button.CommandParameterProperty, ".");

                return new Frame
                {
                    BackgroundColor = (Color) root.FindResource("SwipeAdPrimaryColor1"),
                    Margin = new Thickness(0),
                    Padding = new Thickness(0),
                    CornerRadius = 0,
                    HasShadow = false,
                    Content = new StackLayout
                    {
                        Padding = new Thickness(0),
                        Children =
                        {
                            new Grid
                            {
                                // The single row is fixed at 100 units, so the badge and position
                                // stay in a constant band above the footer however long the
                                // headline and text below become.
                                Margin = new Thickness(0),
                                Padding = new Thickness(0),
                                ColumnSpacing = 0,
                                RowSpacing = 0,
                                RowDefinitions =
                                {
                                    new RowDefinition { Height = 100 }
                                },
                                ColumnDefinitions =
                                {
                                    new ColumnDefinition(),
                                    new ColumnDefinition()
                                },
                                Children =
                                {
                                    badgeStack,
                                    positionStack
                                }
                            },
                            new Frame
                            {
                                BackgroundColor = (Color) root.FindResource("SwipeAdPrimaryColor1"),
                                Margin = new Thickness(0),
                                Padding = new Thickness(0),
                                CornerRadius = 0,
                                HasShadow = false,
                                Content = new StackLayout
                                {
                                    Padding = new Thickness(20, 5),
                                    Children =
                                    {
                                        titleLabel,
                                        textLabel,
                                        button
                                    }
                                }
                            }
                        }
                    }
                };
            }
        }
    }
}
