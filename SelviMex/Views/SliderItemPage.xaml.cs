/*
 * Shows one slider item as a detail page: Shell navigation puts the "id" query value into
 * SliderItemId, and every time the page appears it loads that item from RestApiArticleService,
 * logs a screen view and binds the item to the XAML. On the first appearance only,
 * BuildPageContent turns the item's paragraphs into native views, one kind of view for each
 * paragraph Type, and adds them to ExtraContentWrapper. The isBuild flag, shared between
 * OnAppearing and BuildPageContent, keeps later appearances from adding the content again.
 * Download links and the home button go through two async commands that the page exposes to its
 * own bindings.
 */
using System;
using System.Threading.Tasks;
using SelviMex.Models;
using SelviMex.Services;
using SelviMex.ViewModels;
using MvvmHelpers;
using MvvmHelpers.Commands;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using LabelHtml.Forms.Plugin.Abstractions;

namespace SelviMex.Views
{
    [QueryProperty(nameof(SliderItemId), "id")]
    public partial class SliderItemPage : ContentPage
    {
        /// <summary>
        /// Backing field for SliderItem; OnAppearing also declares a local of the same name, so
        /// that method uses this.SliderItem to reach the property.
        /// </summary>
        private SliderItem sliderItem;
        /// <summary>
        /// Set to true at the end of BuildPageContent; it is never reset, so the dynamic content is
        /// built once for each page instance.
        /// </summary>
        private bool isBuild;
        public string SliderItemId { get; set; }

        public SliderItemPage()
        {
            // The page is its own binding source, so the XAML binds directly to SliderItem and the
            // two commands.
            BindingContext = this;

            // The commands are get-only properties that raise no change notification, so they must
            // be assigned before InitializeComponent applies the bindings; otherwise the bindings
            // would read null.
            OpenWebCommand = new AsyncCommand<string>(OpenWebUrl);
            NavToHomeCommand = new AsyncCommand(OnNavToHome);
            InitializeComponent();
        }

        public SliderItem SliderItem
        {
            get => sliderItem;
            set
            {
                // Skips the change notification when the same value is assigned again.
                if (value == sliderItem)
                    return;

                sliderItem = value;
                OnPropertyChanged();
            }
        }

        public AsyncCommand<string> OpenWebCommand { get; }

        public AsyncCommand NavToHomeCommand { get; }

        /// <summary>
        /// DependencyService returns null when no platform implements the interface, which is why
        /// the call site uses the null-conditional operator.
        /// </summary>
        private IFirebaseAnalyticsService analyticsService = DependencyService.Get<IFirebaseAnalyticsService>();

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // IsBusy is the page's inherited busy flag and stays true until the item has loaded.
            IsBusy = true;

            // If the id is missing or not a number, TryParse leaves id at 0, and that 0 is still
            // sent to the service.
            int.TryParse(SliderItemId, out var id);

            // The item is fetched again on every appearance, even when the paragraphs are already
            // built.
            var sliderItem = await RestApiArticleService.GetSliderItem(id);

            analyticsService?.LogScreenView(sliderItem.Title, "SliderItemDetail");

            ArticleWrapper.IsVisible = true;

            this.SliderItem = sliderItem;
            IsBusy = false;

            // Only the first appearance builds the paragraph views, because they are appended to
            // ExtraContentWrapper rather than replacing what is there.
            if (!isBuild)
            {
                await BuildPageContent();
            }
        }

        /// <summary>
        /// Walks SliderItem.Paragraphs in order and picks a layout for each one by its Type string:
        /// HTML in a WebView, a captioned image, a coloured box, a list of downloads, or plain HTML
        /// text for any other type. Blocks whose main content is empty are skipped, except download
        /// blocks. Everything goes into one StackLayout that is added at the end.
        /// </summary>
        private async Task BuildPageContent()
        {
            var stack = new StackLayout();

            foreach (var item in this.SliderItem.Paragraphs)
            {
                if (item.Type == "block_html")
                {
                    if (!IsNullOrEmpty(item.TextHtml))
                    {
                        if (!IsNullOrEmpty(item.Title))
                        {
                            stack.Children.Add(new Label
                            {
                                Text = item.Title,
                                Style = (Style)Application.Current.Resources["BodyFontHeadline"],
                                Margin = new Thickness(20, 10)
                            });
                        }

                        // HTML blocks use a WebView rather than a label, so embedded markup such
                        // as responsive embeds can render.
                        var HtmlCanvasWebView = new WebView();
                        var htmlContent = new HtmlWebViewSource();

                        // Prepended to the block's HTML: it fixes the viewport scale, limits
                        // images to the view width, and gives 16by9 embeds their shape, because
                        // padding-top 56.25% equals 9/16 of the width.
                        var style = "<header>" +
                        "   <meta name='viewport' content='width=device-width, initial-scale=1.0, maximum-scale=1.0, minimum-scale=1.0, user-scalable=no'>" +
                        "<style>" +
                        "*, ::after, ::before { box-sizing: border-box;}" +
                        "img{max-width:100%}" +
                        ".embed-responsive::before {" +
                        "display: block;" +
                        "content: \"\";" +
                        "}" +
                        ".embed-responsive {" +
                        "position: relative;" +
                        "display: block;" +
                        "width:100%;" +
                        "padding: 0;" +
                        "overflow: hidden;" +
                        "background-color: red;" +
                        "}" +
                        ".embed-responsive-16by9::before {" +
                        " padding-top: 56.25%;" +
                        "}" +
                        "</style>" +
                        "</header>";

                        htmlContent.Html = style + item.TextHtml;
                        HtmlCanvasWebView.Source = htmlContent;
                        // The WebView does not size itself to its content, so every HTML block
                        // gets the same 200-unit height.
                        HtmlCanvasWebView.HeightRequest = 200;
                        HtmlCanvasWebView.WidthRequest = 320;
                        HtmlCanvasWebView.Margin = new Thickness(20, 10);
                        HtmlCanvasWebView.HorizontalOptions = LayoutOptions.Fill;
                        HtmlCanvasWebView.VerticalOptions = LayoutOptions.Start;

                        stack.Children.Add(HtmlCanvasWebView);
                    }
                }
                else if(item.Type == "block_image")
                {
                    if (!IsNullOrEmpty(item.Image.Thumb750x422Src))
                    {
                        var grid = new Grid();
                        // A single 210-unit row; the image, the overlay and the caption all go
                        // into cell 0,0 and are stacked in the order they are added.
                        grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(210) });

                        grid.Children.Add(new FFImageLoading.Forms.CachedImage
                        {
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            CacheDuration = TimeSpan.FromDays(30),                            
                            Aspect = Aspect.AspectFill,
                            RetryCount = 0,
                            RetryDelay = 250,
                            WidthRequest = 690,
                            HeightRequest = 389,
                            BitmapOptimizations = true,
                            Source = item.Image.Thumb750x422Src
                        }, 0, 0);

                        // A dark layer at 30% opacity drawn over the image so the white caption
                        // stays readable.
                        grid.Children.Add(new BoxView
                        {
                            Color = Color.FromHex("#080707"),
                            Opacity = 0.3,                            
                        }, 0, 0);

                        // The caption is added last so it sits on top, anchored bottom-left by its
                        // End vertical alignment.
                        grid.Children.Add(new Label
                        {
                            Margin = new Thickness(20),
                            Text = item.Caption,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            VerticalOptions = LayoutOptions.FillAndExpand,
                            HorizontalTextAlignment = TextAlignment.Start,
                            VerticalTextAlignment = TextAlignment.End,
                            TextColor = Color.White,
                            FontSize = 14,
                            TextType = TextType.Html
                        }, 0, 0);

                        stack.Children.Add(grid);
                    }
                }
                else if (item.Type == "block_colored_box")
                {
                    if (!IsNullOrEmpty(item.Text))
                    {
                        // The box is drawn as a coloured panel with a 5-unit white bar above and
                        // below its content.
                        var stackField = new StackLayout() { BackgroundColor = (Color)Application.Current.Resources["ColoredBackgroundColor"], Padding = new Thickness(20)};
                        stackField.Children.Add(new BoxView() { HeightRequest = 5, BackgroundColor = Color.White, Margin = new Thickness(0, 0, 0, 5) });

                        if (!IsNullOrEmpty(item.Title))
                        {
                            stackField.Children.Add(new Label { Text = item.Title, FontSize = 16, FontFamily="RobotoBold", Margin = new Thickness(0, 0, 0, 5), TextColor = Color.White });
                        }
                        
                        if (!IsNullOrEmpty(item.Text))
                        {
                            // Each ArticleHtmlText entry becomes its own HtmlLabel, so one block
                            // can show several HTML fragments.
                            foreach (ArticleHtmlText htmlText in item.Text)
                            {
                                stackField.Children.Add(new LabelHtml.Forms.Plugin.Abstractions.HtmlLabel()
                                {
                                    Text = htmlText.Html,
                                    Margin = new Thickness(20, 0, 20, 5),
                                    FontFamily = "RobotoLight",
                                    FontSize = 14,
                                    LineHeight = 1.3,
                                    TextColor = Color.White,
                                    Padding = new Thickness(0)
                                });
                            }
                        }

                        stackField.Children.Add(new BoxView() { HeightRequest = 5, BackgroundColor = Color.White, Margin = new Thickness(0, 5, 0, 0) });

                        stack.Children.Add(stackField);
                    }
                }
                else if (item.Type == "block_downloads")
                {
                    // Unlike the other blocks, a download block is always added, even when it has
                    // no title.
                    var stackField = new StackLayout()
                    {
                        Margin = new Thickness(20)
                    };

                    if (!IsNullOrEmpty(item.Title))
                    {
                        stackField.Children.Add(new Label
                        {
                            Text = item.Title,
                            Style = (Style)Application.Current.Resources["InterimHeadline"],
                            Margin = new Thickness(0, 0, 20, 0)
                        });
                    }

                    // Each download becomes one tappable label from getDownloadLabel.
                    foreach (var download in item.Downloads)
                    {
                        stackField.Children.Add(getDownloadLabel(download));
                    }

                    stack.Children.Add(stackField);
                }
                else
                {
                    // Any Type not matched above is shown as an optional headline followed by its
                    // HTML text fragments.
                    if (!IsNullOrEmpty(item.Title))
                    {
                        stack.Children.Add(new Label
                        {
                            Text = item.Title,
                            Style = (Style)Application.Current.Resources["InterimHeadline"],
                            Margin = new Thickness(20, 10, 20, 5)
                        });
                    }

                    if (!IsNullOrEmpty(item.Text))
                    {
                        foreach (ArticleHtmlText htmlText in item.Text)
                        {
                            // On Android each fragment gets a 15-unit bottom margin; other
                            // platforms get only horizontal margins.
                            stack.Children.Add(new LabelHtml.Forms.Plugin.Abstractions.HtmlLabel() { Text = htmlText.Html, FontFamily = "RobotoLight", FontSize = 14, LineHeight = 1.3, Padding  = new Thickness(0), TextType = TextType.Html, Margin = (Device.RuntimePlatform==Device.Android)? new Thickness(20, 0, 20, 15): new Thickness(20, 0)  });                            
                        }
                    }
                }                                              
            }

            // Runs only after the whole loop, so all the built views are added to the page in a
            // single step.
            ExtraContentWrapper.Children.Add(stack);
            isBuild = true;
        }

        /// <summary>
        /// Builds a link label whose tap runs OpenWebCommand with the file URL as its parameter.
        /// The text is joined from spans with no space before the bracket: title "Report", size
        /// "1,2&amp;nbsp;MB" and type "PDF" give "Report(1,2 MB, PDF)".
        /// </summary>
        public Label getDownloadLabel(Download download)
        {
            var tgrOpen = new TapGestureRecognizer();
            tgrOpen.CommandParameter = download.FileUrl;
            tgrOpen.Command = OpenWebCommand;

            var label = new Label()
            {
                Style = (Style)Application.Current.Resources["DownloadLink"]
            };

            FormattedString formattedString = new FormattedString();
            formattedString.Spans.Add(new Span { Text = download.Title });
            formattedString.Spans.Add(new Span { Text = "(" });
            // Span text is shown as plain text, so the HTML non-breaking space entity is replaced
            // here. Otherwise it would appear literally, for example "1,2&nbsp;MB".
            formattedString.Spans.Add(new Span { Text = download.FileSize.Replace("&nbsp;", " ") });
            formattedString.Spans.Add(new Span { Text = ", " });
            formattedString.Spans.Add(new Span { Text = download.FileMime });
            formattedString.Spans.Add(new Span { Text = ")" });

            label.FormattedText = formattedString;
            label.GestureRecognizers.Add(tgrOpen);            

            return label;
        }

        /// <summary>
        /// Used on both strings and other objects: it takes ToString and treats whitespace as
        /// empty. An object that does not override ToString returns its type name, so for such
        /// objects only null counts as empty.
        /// </summary>
        private bool IsNullOrEmpty(object obj)
        {
            return obj == null || string.IsNullOrWhiteSpace(obj.ToString());
        }

        /// <summary>
        /// Called by the download labels; a null URL does nothing, and any other URL is passed to
        /// the Xamarin.Essentials browser.
        /// </summary>
        private async Task OpenWebUrl(string url)
        {
            if (url == null)
                return;
            
            await Browser.OpenAsync(url);
        }

        /// <summary>
        /// Goes to the absolute home route first, then pops the navigation stack to its root so no
        /// pushed pages are left above the home page.
        /// </summary>
        protected async Task OnNavToHome()
        {
            await Shell.Current.GoToAsync("//NewsTab/HomePage");
            await Shell.Current.Navigation.PopToRootAsync();
        }
    }
}
