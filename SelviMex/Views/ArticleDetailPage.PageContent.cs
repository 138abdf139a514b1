/*
 * Builds the article detail view at runtime from the page's Article: the star rating, then one
 * StackLayout holding the body HTML, gallery, downloads and the typed paragraphs, then related
 * articles for the tag and the comment list. BuildPageContent does the assembly and calls
 * getDownloadLabel, GetCommentBox and IsNullOrEmpty for the pieces it repeats. The rating control,
 * the Article and the wrapper layouts are shared page state. The isBuild flag is set only once the
 * whole build has run. The two navigation helpers build Shell route strings with query parameters
 * for another article or a tag page.
 */
using SelviMex.Models;
using FFImageLoading.Forms;
using LabelHtml.Forms.Plugin.Abstractions;
using MvvmHelpers.Commands;
using Syncfusion.SfRating.XForms;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace SelviMex.Views
{
    public partial class ArticleDetailPage : ContentPage
    {
        /// <summary>
        /// Contains no await, so the whole build runs before the returned task completes. Each call
        /// subscribes SfRating_ValueChanged again, adds rating to RatingGrid again and removes
        /// another comment from Article.Comments, so it must run only once per page instance.
        /// </summary>
        async Task BuildPageContent()
        {
            rating.ItemCount = 5;

            // StarRating.Average is read only for rated articles; an unrated article keeps the
            // control's current value.
            if (Article.IsRated)
            {
                rating.Value = Article.StarRating.Average;
            }

            // A rated article shows its average locked. An unrated one accepts input, which the
            // next line routes to SfRating_ValueChanged.
            rating.ReadOnly = Article.IsRated;
            rating.ValueChanged += SfRating_ValueChanged;
            rating.ItemSize = 25;

            // Filled stars are red and empty stars white with a red outline.
            var ratingSetting = new SfRatingSettings();
            ratingSetting.RatedFill = Color.Red;
            ratingSetting.RatedStroke = Color.Red;
            ratingSetting.UnRatedFill = Color.White;
            ratingSetting.UnRatedStroke = Color.Red;

            rating.RatingSettings = ratingSetting;

            // The control goes into column 0, row 0 of the grid.
            RatingGrid.Children.Add(rating, 0, 0);


            // Collects all body content in display order; it reaches the page in one step, after
            // the paragraph loop.
            StackLayout widget = new StackLayout();

            //TextHtml
            if (!IsNullOrEmpty(Article.Text))
            {
                // For a collection, unless its ToString returns blank text, IsNullOrEmpty only
                // rejects null, so an empty collection passes the check and this loop simply adds
                // nothing.
                foreach (var txt in Article.Text)
                {
                    var html = new HtmlLabel
                    {
                        Text = txt.Html,
                        Margin = new Thickness(20, 0),
                        FontFamily = "RobotoLight",
                        FontSize = 14,
                        LineHeight = 1.3,
                        Padding = new Thickness(0),
                        TextType = TextType.Html,

                    };

                    // Only Android gets a 15-unit bottom margin under each HTML block; other
                    // platforms keep the zero bottom margin set above.
                    if (Device.RuntimePlatform == Device.Android)
                    {
                        html.Margin = new Thickness(20, 0, 20, 15);
                    }

                    widget.Children.Add(html);
                }

            }

            //get the Gallery Widget
            if (!IsNullOrEmpty(Article.Gallery) && Article.Gallery != null)
            {
                // Returns a single view that is added as one child.
                var galleryWidget = getGalleryWidget(Article.Gallery);

                widget.Children.Add(galleryWidget);
            }

            //Title Downloads
            if (!IsNullOrEmpty(Article.TitleDownload))
            {
                // The style comes from the application resource dictionary by key, so the key must
                // exist there.
                widget.Children.Add(new Label
                {
                    Text = Article.TitleDownload,
                    Style = (Style)Xamarin.Forms.Application.Current.Resources["InterimHeadline"],
                    Margin = new Thickness(20, 0, 20, 20)
                });
            }

            //Downloads
            foreach (var download in Article.Downloads)
            {
                // Article.Downloads isn't checked before this loop, so it must be non-null. The
                // 20-unit side margins match the text blocks.
                var downloadLabel = getDownloadLabel(download);
                downloadLabel.Margin = new Thickness(20, 0, 20, 10);
                widget.Children.Add(downloadLabel);
            }

            //ArticleParagraph in a For loop
            foreach (var paragraph in Article.Paragraphs)
            {
                // Paragraphs are dispatched on their Type string. Any type not matched below falls
                // through to the final else branch, which renders only the title and text.
                if (paragraph.Type == "block_html")
                {
                    if (!IsNullOrEmpty(paragraph.TextHtml))
                    {
                        if (!IsNullOrEmpty(paragraph.Title))
                        {
                            widget.Children.Add(new Label { Text = paragraph.Title, Style = (Style)Xamarin.Forms.Application.Current.Resources["BodyFontHeadline"], Margin = new Thickness(20, 10) });
                        }

                        // Raw HTML is shown in a WebView rather than a label, so embedded markup
                        // such as iframes can render.
                        var webView = new WebView();

                        var htmlSource = new HtmlWebViewSource();

                        // The prefix adds a viewport and CSS before the paragraph markup. Images
                        // are capped at the view's width, and .embed-responsive-16by9 keeps a 16:9
                        // box through padding-top 56.25%, which is 9 divided by 16.
                        var htmlContent = "<header>   <meta name='viewport' content='width=device-width, initial-scale=1.0, maximum-scale=1.0, minimum-scale=1.0, user-scalable=no'><style>*, ::after, ::before { box-sizing: border-box;}img{max-width:100%}.embed-responsive::before {display: block;content: \"\";}.embed-responsive {position: relative;display: block;width:100%;padding: 0;overflow: hidden;background-color: red;}.embed-responsive-16by9::before { padding-top: 56.25%;}</style></header>" + paragraph.TextHtml;

                        htmlSource.Html = htmlContent;

                        webView.Source = htmlSource;

                        // Height stays at 200 whatever the content's length; only the width
                        // follows the layout, through Fill.
                        webView.HeightRequest = 200;
                        webView.WidthRequest = 320;
                        webView.Margin = new Thickness(20, 10, 20, 10);
                        webView.HorizontalOptions = LayoutOptions.Fill;
                        webView.VerticalOptions = LayoutOptions.Start;

                        widget.Children.Add(webView);
                    }
                }
                else if (paragraph.Type == "block_image")
                {
                    if (!IsNullOrEmpty(paragraph.ImageUrl))
                    {
                        // FFImageLoading image cached for 30 days with no retry on failure, scaled
                        // with AspectFill so it crops rather than letterboxes.
                        var cachedImage = new CachedImage();
                        cachedImage.HorizontalOptions = LayoutOptions.FillAndExpand;
                        cachedImage.VerticalOptions = LayoutOptions.FillAndExpand;
                        cachedImage.CacheDuration = TimeSpan.FromDays(30);
                        cachedImage.Aspect = Aspect.AspectFill;
                        cachedImage.RetryCount = 0;
                        cachedImage.RetryDelay = 250;
                        // First takes the page's own HeightRequest. The binding below then sets
                        // the same property from ImgHeightRequest on the inherited binding context
                        // once that resolves.
                        cachedImage.HeightRequest = HeightRequest;
                        cachedImage.BitmapOptimizations = true;
                        cachedImage.Source = paragraph.ImageUrl;
                        cachedImage.SetBinding(HeightRequestProperty, new Binding("ImgHeightRequest"));

                        widget.Children.Add(cachedImage);

                        //add the caption
                        Label label = new Label();
                        // The caption label is added whenever an image is shown, even when Caption
                        // is empty, and its HTML is parsed through TextType.Html.
                        label.Margin = new Thickness(20, 5, 20, 15);
                        label.Text = paragraph.Caption;
                        label.HorizontalOptions = LayoutOptions.FillAndExpand;
                        label.VerticalOptions = LayoutOptions.FillAndExpand;
                        label.HorizontalTextAlignment = TextAlignment.Start;
                        label.VerticalTextAlignment = TextAlignment.End;
                        label.FontSize = 14;
                        label.TextType = TextType.Html;

                        widget.Children.Add(label);
                    }
                }
                else if (paragraph.Type == "block_gallery")
                {
                    // Same gallery builder as the article-level gallery, placed at this
                    // paragraph's position.
                    if (!IsNullOrEmpty(paragraph.Gallery) && paragraph.Gallery != null)
                    {
                        //returns a grid
                        var galleryWidget = getGalleryWidget(paragraph.Gallery);

                        widget.Children.Add(galleryWidget);
                    }
                }
                else if (paragraph.Type == "block_colored_box")
                {
                    if (!IsNullOrEmpty(paragraph.Text))
                    {
                        // Background colour is read from the application resources and cast to
                        // Color; the 20-unit padding surrounds every child.
                        var boxWidget = new StackLayout { BackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["ColoredBackgroundColor"], Padding = new Thickness(20) };

                        // A 5-unit white bar opens the box, and a matching bar at the end closes
                        // it.
                        boxWidget.Children.Add(new BoxView { HeightRequest = 5, BackgroundColor = Color.White, Margin = new Thickness(0, 0, 0, 5) });

                        if (!IsNullOrEmpty(paragraph.Title))
                        {
                            boxWidget.Children.Add(new Label { Text = paragraph.Title, FontSize = 16, FontFamily = "RobotoBold", Margin = new Thickness(0, 0, 0, 5), TextColor = Color.White });
                        }

                        if (!IsNullOrEmpty(paragraph.Text))
                        {
                            foreach (var text in paragraph.Text)
                            {
                                // Text is indented by the box padding plus this margin, 20 + 20 =
                                // 40 units from the box edge, while the title above sits at 20.
                                boxWidget.Children.Add(new HtmlLabel
                                {
                                    Text = text.Html,
                                    Margin = new Thickness(20, 0, 20, 5),
                                    FontFamily = "RobotoLight",
                                    FontSize = 14,
                                    LineHeight = 1.3,
                                    TextColor = Color.White,
                                    Padding = new Thickness(0),
                                });
                            }
                        }

                        boxWidget.Children.Add(new BoxView { HeightRequest = 5, BackgroundColor = Color.White, Margin = new Thickness(0, 5, 0, 0) });

                        widget.Children.Add(boxWidget);
                    }
                }
                else if (paragraph.Type == "block_downloads")
                {
                    // Unlike the other branches, this box is added even without a title or
                    // downloads. paragraph.Downloads must be non-null for the loop.
                    var boxWidget = new StackLayout { Margin = new Thickness(20) };

                    if (!IsNullOrEmpty(paragraph.Title))
                    {
                        //get the Interim headline from the styles
                        boxWidget.Children.Add(new Label { Text = paragraph.Title, Style = (Style)Xamarin.Forms.Application.Current.Resources["InterimHeadline"] , Margin = new Thickness(0, 0, 20, 0)}) ;
                    }

                    foreach (var download in paragraph.Downloads)
                    {
                        // No per-label margin is set; spacing comes from the box's margin and the
                        // DownloadLabel style.
                        boxWidget.Children.Add(getDownloadLabel(download));
                    }

                    widget.Children.Add(boxWidget);
                }
                else if (paragraph.Type == "block_portrait") // get the image and the text under the image
                {
                    //load the image with normal image size
                    if (!IsNullOrEmpty(paragraph.ImageUrl))
                    {
                        // Uses the same image settings and ImgHeightRequest binding as
                        // block_image, but adds no caption.
                        var cachedImage = new CachedImage();
                        cachedImage.HorizontalOptions = LayoutOptions.FillAndExpand;
                        cachedImage.VerticalOptions = LayoutOptions.FillAndExpand;
                        cachedImage.CacheDuration = TimeSpan.FromDays(30);
                        cachedImage.Aspect = Aspect.AspectFill;
                        cachedImage.RetryCount = 0;
                        cachedImage.RetryDelay = 250;
                        cachedImage.HeightRequest = HeightRequest;
                        cachedImage.BitmapOptimizations = true;
                        cachedImage.Source = paragraph.ImageUrl;
                        cachedImage.SetBinding(HeightRequestProperty, new Binding("ImgHeightRequest"));

                        widget.Children.Add(cachedImage);
                    }

                    //add the title without margin bottom
                    if (!IsNullOrEmpty(paragraph.Title))
                    {
                        // The title goes below the image, before the text blocks.
                        widget.Children.Add(new Label { Text = paragraph.Title, Style = (Style)Xamarin.Forms.Application.Current.Resources["InterimHeadline"], Margin = new Thickness(20, 0, 20, 15) });
                    }

                    //add the text to the content
                    if (!IsNullOrEmpty(paragraph.Text))
                    {
                        foreach (var text in paragraph.Text)
                        {
                            // Same HTML block layout as the article body, including the
                            // Android-only bottom margin.
                            var html = new HtmlLabel
                            {
                                Text = text.Html,
                                Margin = new Thickness(20, 0),
                                FontFamily = "RobotoLight",
                                FontSize = 14,
                                LineHeight = 1.3,
                                Padding = new Thickness(0),
                                TextType = TextType.Html,

                            };

                            if (Device.RuntimePlatform == Device.Android)
                            {
                                html.Margin = new Thickness(20, 0, 20, 15);
                            }
                            widget.Children.Add(html);
                        }

                    }
                }
                else
                {
                    // Fallback for unrecognised or plain paragraph types: an optional headline
                    // followed by the text blocks.
                    if (!IsNullOrEmpty(paragraph.Title))
                    {
                        widget.Children.Add(new Label { Text = paragraph.Title, Style = (Style)Xamarin.Forms.Application.Current.Resources["InterimHeadline"], Margin = new Thickness(20, 0, 20, 15) });
                    }

                    if (!IsNullOrEmpty(paragraph.Text))
                    {

                        foreach (var text in paragraph.Text)
                        {
                            var html = new HtmlLabel
                            {
                                Text = text.Html,
                                Margin = new Thickness(20, 0),
                                FontFamily = "RobotoLight",
                                FontSize = 14,
                                LineHeight = 1.3,
                                Padding = new Thickness(0),
                                TextType = TextType.Html,

                            };

                            if (Device.RuntimePlatform == Device.Android)
                            {
                                html.Margin = new Thickness(20, 0, 20, 15);
                            }
                            widget.Children.Add(html);
                        }

                    }
                }
            }

            // All body content enters the page here as a single child, after every paragraph has
            // been processed.
            ExtraContentWrapper.Children.Add(widget);

            //tag wrapper with Boxes
            if (Article.HasTag)
            {
                // One box per related article, in the order of ArticlesByTag.
                foreach (var articleToTag in Article.ArticlesByTag)
                {
                    // GetArticleBox builds the related-article box; its result is added as it
                    // stands.
                    var box = GetArticleBox(articleToTag);
                    ArticlesByTagWrapper.Children.Add(box);
                }

                //"Weitere Meldungen" Button
                var NavToTagButton = new Button
                {
                    Style = (Style)Xamarin.Forms.Application.Current.Resources["BaseButton"],
                    Text = "Weitere Meldungen",
                    HorizontalOptions = LayoutOptions.Center,
                    CommandParameter = Article,
                    Command = NavToTagCommand
                };
                // The button passes the current Article to NavToTagCommand.
                ArticlesByTagWrapper.Children.Add(NavToTagButton);
            }

            //comment Wrapper if there are comments
            if (Article.CommentCount > 0)
            {
                //get the first comment
                var firstComment = Article.Comments.First();

                // First() throws if Comments is empty, so CommentCount must agree with the list.
                // With 3 comments, the first goes to ArticleCommentsWrapper and the other 2 go to
                // ArticleMoreCommentsWrapper, followed by the button.
                var mainCommentBox = GetCommentBox(firstComment);

                //remove the first element to display the rest of the comments

                Article.Comments.RemoveAt(0);

                // The first comment is shown directly; removing it from Article.Comments
                // beforehand keeps it out of the loop below.
                ArticleCommentsWrapper.Children.Add(mainCommentBox);

                //can you see more comments ?
                if (Article.Comments.Count() > 0)
                {
                    // The remaining comments go into the separate wrapper that the button reveals.
                    foreach (var comment in Article.Comments)
                    {
                        mainCommentBox = GetCommentBox(comment);

                        ArticleMoreCommentsWrapper.Children.Add(mainCommentBox);
                    }

                    //button "Weitere Kommentare"  
                    var more_comments_article_Button = new Button
                    {
                        Style = (Style)Xamarin.Forms.Application.Current.Resources["BaseButton"],
                        Text = "Weitere Kommentare",
                        HorizontalOptions = LayoutOptions.Center
                    };
                    // Clicking hides this button and shows ArticleMoreCommentsWrapper.
                    more_comments_article_Button.Clicked += More_Comments_Button_Clicked;

                    ArticleCommentsWrapper.Children.Add(more_comments_article_Button);
                }

            }
            // Set last, so a failure part-way leaves the flag false.
            isBuild = true;
        }

        /// <summary>
        /// Builds text such as "Report(1.2 MB, application/pdf)" with no space before the bracket.
        /// FileSize "1.2&amp;nbsp;MB" becomes "1.2 MB". FileSize must be non-null for Replace. A
        /// tap sends the Download to OpenWebCommand.
        /// </summary>
        public Label getDownloadLabel(Download download)
        {
            var tap = new TapGestureRecognizer()
            {
                CommandParameter = download,
                Command = OpenWebCommand
            };

            // The whole label is a single tap target because the recogniser is attached to the
            // label, not to a span.
            var downloadLabel = new Label
            {
                Style = (Style)Xamarin.Forms.Application.Current.Resources["DownloadLink"],
                FormattedText = new FormattedString
                {
                    Spans =
                    {
                        new Span{ Text = download.Title},
                        new Span{ Text = "("},
                        new Span{ Text = download.FileSize.Replace("&nbsp;"," ")},
                        new Span{ Text = ", "},
                        new Span{ Text = download.FileMime},
                        new Span{ Text = ")"}
                    }
                }
            };

            downloadLabel.GestureRecognizers.Add(tap);
            return downloadLabel;
        }

        /// <summary>
        /// Returns a new StackLayout each call, with author, timestamp, text and separator stacked
        /// in that order, each styled by an application resource key.
        /// </summary>
        public StackLayout GetCommentBox(Comment comment)
        {
            StackLayout commentBox = new StackLayout();
            commentBox.Style = (Style)Xamarin.Forms.Application.Current.Resources["CommentBox"];

            commentBox.Children.Add(new Label
            {
                Text = comment.Author,
                Style = (Style)Xamarin.Forms.Application.Current.Resources["CommentBoxAuthor"]
            });

            // The timestamp shows day.month.year, a hyphen, then 24-hour hours:minutes, followed
            // by " Uhr" in a second span.
            commentBox.Children.Add(new Label
            {
                FormattedText = new FormattedString
                {
                    Spans = { new Span { Text = comment.OnlineDate.ToString("dd.MM.yyyy - HH:mm") }, new Span { Text = " Uhr" } }
                },
                Style = (Style)Xamarin.Forms.Application.Current.Resources["CommentBoxDate"]
            });

            commentBox.Children.Add(new Label
            {
                Text = comment.Text,
                Style = (Style)Xamarin.Forms.Application.Current.Resources["CommentBoxText"]
            });

            commentBox.Children.Add(new BoxView
            {
                Style = (Style)Xamarin.Forms.Application.Current.Resources["CommentBoxSeparator"]
            });

            return commentBox;
        }

        private bool IsNullOrEmpty(object obj)
        {
            // Strings count as empty when null, empty or whitespace only; any other object is
            // judged by its ToString, which for most non-string types is never blank.
            if (obj == null || string.IsNullOrWhiteSpace(obj.ToString()))
            {
                return true;
            }
            return false;
        }


        /// <summary>
        /// Hides the button that raised the event, so the extra comments can be revealed only once.
        /// </summary>
        private async void More_Comments_Button_Clicked(object sender, EventArgs e)
        {
            ((Button)sender).IsVisible = false;
            ArticleMoreCommentsWrapper.IsVisible = true;
        }

        /// <summary>
        /// A null article is ignored. Otherwise it navigates to the ArticleDetailPage route with
        /// the article Id as the id query value.
        /// </summary>
        async Task OnNavToDetail(Article article)
        {
            if (article == null)
                return;
            await Shell.Current.GoToAsync($"{nameof(Views.ArticleDetailPage)}?id={article.Id}");
        }

        /// <summary>
        /// A null article is ignored. Otherwise it navigates to TagPage with TagId and TagTitle as
        /// query values.
        /// </summary>
        async Task OnNavToTag(Article article)
        {
            if (article == null)
                return;

            // TagTitle is encoded, so characters like '&' stay in it; Shell decodes it.
            await Shell.Current.GoToAsync($"{nameof(TagPage)}?TagId={article.TagId}&TagTitle={System.Net.WebUtility.UrlEncode(article.TagTitle)}");
        }


    }
}
