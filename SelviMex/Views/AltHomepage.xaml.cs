/*
 * Builds the home page in code: a logo title bar, and a pull-to-refresh list of article teasers
 * with an image carousel and page dots as its header, plus a busy spinner. Everything binds to a
 * HomeViewModel that is created here and set as the page's BindingContext. InitializeComponent
 * registers the named elements, puts the slider templates into the page resources and a template
 * selector, then wires the bindings and nests the views. Each list item is built on demand by a
 * loader object that reaches view-model commands through the cv field, so cv must be set before
 * any item appears.
 */
namespace SelviMex.Views {
    using FFImageLoading.Forms;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    
    
    [XamlFilePathAttribute("Views/AltHomepage.xaml")]
    public partial class AltHomepage : ContentPage {
        /// <summary>
        /// Set in InitializeComponent to the same HomeViewModel instance that becomes the page's
        /// BindingContext.
        /// </summary>
        private SelviMex.ViewModels.HomeViewModel vm;
        /// <summary>
        /// The article list; its BindingContext is the page's view model, which teaser templates
        /// use as the source of their tap commands.
        /// </summary>
        private CollectionView cv;
        /// <summary>
        /// Page dots under the carousel, linked to it through CarouselView.IndicatorView.
        /// </summary>
        private IndicatorView indicatorView;

        /// <summary>
        /// Builds the visual tree in a fixed order: the name scope and fields first, so the loaders
        /// can read root.cv, and Content last, so the page gets a finished tree. Every
        /// Application.Current resource key must exist and have the cast type. Linked and plain
        /// slider items share one template. The carousel and its dots sit in the same 389-unit grid
        /// row, and VerticalOptions.End lays the dots over the bottom of the carousel. With a
        /// threshold of 4, LoadMoreArticlesCommand runs once the list is scrolled to within four
        /// items of its end.
        /// </summary>
        private void InitializeComponent() {
            var viewModel = new SelviMex.ViewModels.HomeViewModel();
            var pageResources = new ResourceDictionary();
            var homeSliderTemplateSelector = new SelviMex.DataTemplateSelectors.HomeSliderTemplateSelector();
            var titleLayout = new StackLayout();
            var logoImage = new CachedImage();
            var logoTap = new TapGestureRecognizer();
            var refreshView = new RefreshView();
            var contentLayout = new StackLayout();
            var busyIndicator = new ActivityIndicator();
            var articlesView = new CollectionView();
            var headerFrame = new Frame();
            var headerLayout = new StackLayout();
            var carouselGrid = new Grid();
            var carouselRow = new RowDefinition();
            var carouselView = new CarouselView();
            var carouselIndicatorView = new IndicatorView();
            var itemsLayout = new LinearItemsLayout(ItemsLayoutOrientation.Vertical);

            Xamarin.Forms.Internals.INameScope nameScope = Xamarin.Forms.Internals.NameScope.GetNameScope(this);
            if (nameScope is null) {
                nameScope = new Xamarin.Forms.Internals.NameScope();
            }
            Xamarin.Forms.Internals.NameScope.SetNameScope(this, nameScope);
            nameScope.RegisterName("vm", viewModel);
            nameScope.RegisterName("cv", articlesView);
            if (articlesView.StyleId is null)
                articlesView.StyleId = "cv";
            nameScope.RegisterName("indicatorView", carouselIndicatorView);
            if (carouselIndicatorView.StyleId is null)
                carouselIndicatorView.StyleId = "indicatorView";
            vm = viewModel;
            cv = articlesView;
            indicatorView = carouselIndicatorView;
            this.Resources = pageResources;

            var articleSliderLoader = new AltHomepage.ArticleSliderTemplateLoader() {
                root = this
            };
            var articleSliderTemplate = new DataTemplate(articleSliderLoader.LoadDataTemplate);
            articleSliderLoader.parentValues = new object[] {
                articleSliderTemplate,
                pageResources,
                this
            };
            pageResources.Add("ArticleSliderTemplate", articleSliderTemplate);

            var sliderItemLoader = new AltHomepage.SliderItemTemplateLoader() {
                root = this
            };
            var sliderItemTemplate = new DataTemplate(sliderItemLoader.LoadDataTemplate);
            sliderItemLoader.parentValues = new object[] {
                sliderItemTemplate,
                pageResources,
                this
            };
            pageResources.Add("SliderItemTemplate", sliderItemTemplate);

            homeSliderTemplateSelector.SliderItemTemplate = sliderItemTemplate;
            homeSliderTemplateSelector.LinkedSliderItemTemplate = sliderItemTemplate;
            homeSliderTemplateSelector.ArticleSliderTemplate = articleSliderTemplate;
            pageResources.Add("homeSliderTemplateSelector", homeSliderTemplateSelector);

            this.BackgroundColor = (Color) Application.Current.Resources["WindowBackgroundColor"];
            this.BindingContext = viewModel;

            titleLayout.HorizontalOptions = LayoutOptions.Center;
            titleLayout.VerticalOptions = LayoutOptions.Center;
            titleLayout.Spacing = 10.0;
            titleLayout.BackgroundColor = (Color) Application.Current.Resources["WindowBackgroundColor"];
            logoImage.HorizontalOptions = LayoutOptions.CenterAndExpand;
            logoImage.VerticalOptions = LayoutOptions.CenterAndExpand;
            logoImage.SetValue(CachedImage.SourceProperty, new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("resource://SelviMex.Resources.Images.ahlogo.png"));
            logoImage.WidthRequest = 100.0;
            logoImage.HeightRequest = 23.0;
            logoImage.BitmapOptimizations = true;
            logoTap.SetBinding(TapGestureRecognizer.CommandProperty, "NavToHomeCommand");
            logoImage.GestureRecognizers.Add(logoTap);
            titleLayout.Children.Add(logoImage);
            Shell.SetTitleView(this, titleLayout);

            refreshView.SetBinding(RefreshView.IsRefreshingProperty, "IsRefreshing");
            refreshView.SetBinding(RefreshView.CommandProperty, "RefreshCommand");
            refreshView.RefreshColor = Color.White;

            busyIndicator.SetBinding(VisualElement.IsVisibleProperty, "IsBusy");
            busyIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsBusy");
            busyIndicator.Style = (Style) Application.Current.Resources["ActivityIndicatorStyle"];
            busyIndicator.Margin = new Thickness(0.0, 50.0, 0.0, 0.0);
            contentLayout.Children.Add(busyIndicator);

            articlesView.SetBinding(ItemsView.ItemsSourceProperty, "ArticlesToDisplay");
            articlesView.RemainingItemsThreshold = 4;
            articlesView.SetBinding(ItemsView.RemainingItemsThresholdReachedCommandProperty, "LoadMoreArticlesCommand");
            articlesView.VerticalScrollBarVisibility = ScrollBarVisibility.Always;
            articlesView.Margin = new Thickness(0.0);
            articlesView.BackgroundColor = Color.Transparent;
            articlesView.SelectionMode = SelectionMode.None;

            headerFrame.Margin = new Thickness(0.0);
            headerFrame.Padding = new Thickness(0.0);
            headerFrame.CornerRadius = 0.0f;
            headerFrame.HasShadow = false;

            carouselRow.Height = new GridLength(389);
            carouselGrid.RowDefinitions.Add(carouselRow);

            carouselView.SetBinding(ItemsView.ItemsSourceProperty, "CarouselArticlesToDisplay");
            carouselView.IndicatorView = carouselIndicatorView;
            carouselView.HeightRequest = 389.0;
            carouselView.HorizontalOptions = LayoutOptions.FillAndExpand;
            carouselView.HorizontalScrollBarVisibility = ScrollBarVisibility.Never;
            carouselView.VerticalScrollBarVisibility = ScrollBarVisibility.Never;
            Grid.SetRow(carouselView, 0);
            carouselView.ItemTemplate = homeSliderTemplateSelector;
            carouselGrid.Children.Add(carouselView);

            carouselIndicatorView.IndicatorColor = Color.White;
            carouselIndicatorView.SelectedIndicatorColor = Color.DarkGray;
            carouselIndicatorView.VerticalOptions = LayoutOptions.End;
            carouselIndicatorView.Padding = new Thickness(20.0);
            carouselGrid.Children.Add(carouselIndicatorView);

            headerLayout.Children.Add(carouselGrid);
            headerFrame.Content = headerLayout;
            articlesView.Header = headerFrame;

            itemsLayout.ItemSpacing = 0.0;
            articlesView.ItemsLayout = itemsLayout;

            var articleLoader = new AltHomepage.ArticleTeaserTemplateLoader() {
                root = this
            };
            var articleTemplate = new DataTemplate(articleLoader.LoadDataTemplate);
            articleLoader.parentValues = new object[] {
                articleTemplate,
                articlesView,
                contentLayout,
                refreshView,
                this
            };
            articlesView.ItemTemplate = articleTemplate;

            contentLayout.Children.Add(articlesView);
            refreshView.Content = contentLayout;
            this.Content = refreshView;
        }

        /// <summary>
        /// Builds one article of the list: separator, picture with gallery badge, date, tag and
        /// advert marker, headline and teaser. Taps reach the commands through cv's BindingContext
        /// and pass the article itself.
        /// </summary>
        sealed class ArticleTeaserTemplateLoader {
            /// <summary>
            /// Holds the template, then its enclosing elements out to the page. InitializeComponent
            /// sets it after creating the DataTemplate.
            /// </summary>
            internal object[] parentValues;
            /// <summary>
            /// Must be set before LoadDataTemplate runs, because each command binding reads
            /// root.cv.
            /// </summary>
            internal AltHomepage root;

            /// <summary>
            /// The DataTemplate calls this for each item view the list needs, and it returns a new
            /// Frame whose BindingContext becomes one article. Bindings without a source resolve
            /// against that article.
            /// </summary>
            internal object LoadDataTemplate() {
                var frame = new Frame();
                var cardLayout = new StackLayout();
                var separator = new BoxView();
                var imageGrid = new Grid();
                var imageTap = new TapGestureRecognizer();
                var imageRow = new RowDefinition();
                var image = new CachedImage();
                var galleryBadge = new StackLayout();
                var galleryTrigger = new DataTrigger(typeof(StackLayout));
                var galleryIcon = new Image();
                var galleryLabel = new Label();
                var metaLayout = new StackLayout();
                var dateLabel = new Label();
                var dateText = new FormattedString();
                var dateSpan = new Span();
                var tagLabel = new Label();
                var tagTrigger = new DataTrigger(typeof(Label));
                var tagTap = new TapGestureRecognizer();
                var tagText = new FormattedString();
                var hashSpan = new Span();
                var tagSpan = new Span();
                var advertorialFrame = new Frame();
                var advertorialLabel = new Label();
                var advertorialTrigger = new DataTrigger(typeof(Frame));
                var headlineLayout = new StackLayout();
                var headlineTap = new TapGestureRecognizer();
                var headlineLabel = new Label();
                var headlineText = new FormattedString();
                var kickerSpan = new Span();
                var colonSpan = new Span();
                var titleSpan = new Span();
                var teaserLayout = new StackLayout();
                var teaserTap = new TapGestureRecognizer();
                var teaserLabel = new Label();
                var teaserText = new FormattedString();
                var teaserSpan = new Span();
                var spaceSpan = new Span();
                var moreSpan = new Span();

                frame.Margin = new Thickness(0.0);
                frame.Padding = new Thickness(0.0);
                frame.BackgroundColor = Color.White;
                frame.CornerRadius = 0.0f;
                frame.HasShadow = false;

                // A one-unit grey line with 20 units of inset on each side and 25 above and below
                // separates each teaser from the one before.
                separator.HeightRequest = 1.0;
                separator.BackgroundColor = Color.FromHex("#d6d6d6");
                separator.Margin = new Thickness(20.0, 25.0);
                cardLayout.Children.Add(separator);

                imageGrid.Margin = new Thickness(0.0);
                imageGrid.Padding = new Thickness(0.0);
                imageGrid.ColumnSpacing = 0.0;
                imageGrid.RowSpacing = 0.0;
                // The item's own BindingContext is the article, so the command is looked up on
                // cv's BindingContext. The article is then passed as the parameter through the "."
                // binding.
                imageTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.NavToDetailCommand", source: root.cv));
                imageTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                imageGrid.GestureRecognizers.Add(imageTap);
                // The fixed 192-unit row decides the picture's height whatever the image requests.
                // AspectFill then fills that row and crops any overflow.
                imageRow.Height = new GridLength(192);
                imageGrid.RowDefinitions.Add(imageRow);

                Grid.SetRow(image, 0);
                image.HorizontalOptions = LayoutOptions.CenterAndExpand;
                image.VerticalOptions = LayoutOptions.CenterAndExpand;
                // Downloaded pictures are cached for 30 days and decoded at the size of the view
                // rather than at full resolution.
                image.CacheDuration = System.TimeSpan.FromDays(30);
                image.DownsampleToViewSize = true;
                image.SetBinding(CachedImage.SourceProperty, new Binding("ImageUrl"));
                image.Aspect = Aspect.AspectFill;
                image.WidthRequest = 690.0;
                image.HeightRequest = 389.0;
                image.BitmapOptimizations = true;
                imageGrid.Children.Add(image);

                Grid.SetRow(galleryBadge, 0);
                galleryBadge.Style = (Style) Application.Current.Resources["ImageIconBadge"];
                galleryTrigger.Binding = new Binding("HasGallery");
                // The badge is hidden when HasGallery matches "0"; any other value leaves it at
                // the visibility its style gives it.
                galleryTrigger.Value = "0";
                galleryTrigger.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = false });
                galleryBadge.Triggers.Add(galleryTrigger);
                galleryIcon.Source = (ImageSource) Application.Current.Resources["IconBadgeCamera"];
                galleryBadge.Children.Add(galleryIcon);
                galleryLabel.Style = (Style) Application.Current.Resources["ImageIconBadgeLabel"];
                galleryLabel.Text = "Bildergalerie";
                galleryBadge.Children.Add(galleryLabel);
                imageGrid.Children.Add(galleryBadge);
                cardLayout.Children.Add(imageGrid);

                metaLayout.Orientation = StackOrientation.Vertical;
                metaLayout.Padding = new Thickness(20.0, 10.0);

                dateLabel.Style = (Style) Application.Current.Resources["ArticleTeaserOnlineDate"];
                // Shows the date as a two-digit day, a two-digit month and a four-digit year,
                // separated by dots.
                dateSpan.SetBinding(Span.TextProperty, new Binding("OnlineDate", stringFormat: "{0:dd.MM.yyyy}"));
                dateText.Spans.Add(dateSpan);
                dateLabel.FormattedText = dateText;
                metaLayout.Children.Add(dateLabel);

                tagLabel.Style = (Style) Application.Current.Resources["ArticleTeaserTagLink"];
                tagLabel.Padding = new Thickness(10.0, 0.0);
                tagTrigger.Binding = new Binding("HasTag");
                // Hides the whole tag link, including the "#" span, when HasTag is false.
                tagTrigger.Value = "false";
                tagTrigger.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = false });
                tagLabel.Triggers.Add(tagTrigger);
                // A tag tap sends the article to NavToTagCommand rather than the detail command
                // used by the image, headline and teaser.
                tagTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.NavToTagCommand", source: root.cv));
                tagTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                tagLabel.GestureRecognizers.Add(tagTap);
                hashSpan.Text = "#";
                hashSpan.TextDecorations = TextDecorations.Underline;
                tagText.Spans.Add(hashSpan);
                tagSpan.SetBinding(Span.TextProperty, new Binding("TruncatedTagLabel"));
                tagSpan.TextDecorations = TextDecorations.Underline;
                tagText.Spans.Add(tagSpan);
                tagLabel.FormattedText = tagText;
                metaLayout.Children.Add(tagLabel);

                advertorialFrame.Style = (Style) Application.Current.Resources["ArticleTeaserAdvertorialFrame"];
                advertorialLabel.Style = (Style) Application.Current.Resources["ArticleTeaserAdvertorialLabel"];
                advertorialLabel.Text = "Anzeige";
                advertorialFrame.Content = advertorialLabel;
                advertorialTrigger.Binding = new Binding("Type");
                advertorialTrigger.Value = "advArticle";
                // The trigger only makes the marker visible for "advArticle". Whether it is hidden
                // for other types depends on the ArticleTeaserAdvertorialFrame style.
                advertorialTrigger.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = true });
                advertorialFrame.Triggers.Add(advertorialTrigger);
                metaLayout.Children.Add(advertorialFrame);
                cardLayout.Children.Add(metaLayout);

                headlineLayout.Padding = new Thickness(20.0, 5.0, 20.0, 5.0);
                headlineTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.NavToDetailCommand", source: root.cv));
                headlineTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                headlineLayout.GestureRecognizers.Add(headlineTap);
                headlineLabel.Style = (Style) Application.Current.Resources["TeaserHeadline"];
                // The headline is the kicker and title joined by a fixed ": " span.
                kickerSpan.SetBinding(Span.TextProperty, new Binding("Kicker"));
                headlineText.Spans.Add(kickerSpan);
                colonSpan.Text = ": ";
                headlineText.Spans.Add(colonSpan);
                titleSpan.SetBinding(Span.TextProperty, new Binding("Title"));
                headlineText.Spans.Add(titleSpan);
                headlineLabel.FormattedText = headlineText;
                headlineLayout.Children.Add(headlineLabel);
                cardLayout.Children.Add(headlineLayout);

                teaserLayout.Padding = new Thickness(20.0, 5.0, 20.0, 5.0);
                teaserTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.NavToDetailCommand", source: root.cv));
                teaserTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                teaserLayout.GestureRecognizers.Add(teaserTap);
                teaserLabel.Style = (Style) Application.Current.Resources["BodyFontLight"];
                teaserSpan.SetBinding(Span.TextProperty, new Binding("Teaser"));
                teaserText.Spans.Add(teaserSpan);
                spaceSpan.Text = " ";
                teaserText.Spans.Add(spaceSpan);
                // Fixed link-styled text at the end of the teaser. The tap on teaserLayout opens
                // the article, not this span alone.
                moreSpan.Text = "Mehr Anzeigen...";
                moreSpan.Style = (Style) Application.Current.Resources["BodyFontLightLink"];
                moreSpan.TextDecorations = TextDecorations.Underline;
                teaserText.Spans.Add(moreSpan);
                teaserLabel.FormattedText = teaserText;
                teaserLayout.Children.Add(teaserLabel);
                cardLayout.Children.Add(teaserLayout);

                // The card's children run top to bottom in the order they were added: separator,
                // picture, details, headline, teaser.
                frame.Content = cardLayout;
                return frame;
            }
        }
    }
}
