namespace SelviMex.Views {
    using FFImageLoading.Forms;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    
    
    [XamlFilePathAttribute("Views/AltHomepage.xaml")]
    public partial class AltHomepage : ContentPage {
        /// <summary>
        /// Builds the home page in code; templates registered before the selector uses them.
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

            var articleSliderLoader = new AltHomepage.b() {
                root = this
            };
            var articleSliderTemplate = new DataTemplate(articleSliderLoader.LoadDataTemplate);
            articleSliderLoader.parentValues = new object[] {
                articleSliderTemplate,
                pageResources,
                this
            };
            pageResources.Add("ArticleSliderTemplate", articleSliderTemplate);

            var sliderItemLoader = new AltHomepage.c() {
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
            logoTap.SetBinding(TapGestureRecognizer.CommandProperty, "BindingContext.NavToHomeCommand");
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

            var articleLoader = new AltHomepage.d() {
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
    }
}
