/*
 * Event handlers and view builders for the article detail page. Some handlers log an analytics
 * event and then open, share or navigate. Others, for favorites, star rating and comments, call
 * local and REST services and update the shown Article. The view builders assemble gallery and
 * article teaser layouts in code and wire their tap gestures to the page's navigation commands.
 * Image heights come from ImgHeightRequest, which OnSizeChanged recomputes from the main page
 * width; grid rows copy that value once at build time, while the images follow it through a
 * binding.
 */
using SelviMex.Models;
using SelviMex.Services;
using SelviMex.ViewModels;

using MvvmHelpers.Commands;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Syncfusion.SfRating.XForms;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace SelviMex.Views
{
    public partial class ArticleDetailPage : ContentPage
    {
        /// <summary>
        /// Logs a file_download event describing the link, then hands the URL to the system
        /// browser. The event is logged before the browser opens, so it is recorded even if opening
        /// fails.
        /// </summary>
        private async Task OpenWebUrl(Download download)
        {
            // A null download (for example an empty command parameter) is ignored.
            if (download == null)
                return;

            // new Uri throws UriFormatException if FileUrl is not an absolute URI, and the
            // download is then neither logged nor opened.
            Uri uri = new Uri(download.FileUrl);
            string filename = uri.Segments.Last();
            string linkDomain = uri.Host;

            IDictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add("file_extension", download.FileMime);
            parameters.Add("link_id", Convert.ToString(download.Id));
            parameters.Add("file_name", filename);
            parameters.Add("link_domain", linkDomain);
            parameters.Add("link_text", download.Title);

            // The five keys are fixed and distinct, so the Dictionary.Add calls above cannot throw
            // on duplicates.
            analyticsService.LogEvent("file_download", parameters);

            await Browser.OpenAsync(download.FileUrl);
        }

        private async Task JumpToComments()
        {
            // Animates the scroll so the top of the Comments element lines up with the top of the
            // scroll view.
            await ArticleScrollView.ScrollToAsync(Comments, ScrollToPosition.Start, true);
        }

        private async Task OnNavToGallery(Gallery gallery)
        {
            if (gallery == null)
                return;

            // Navigates by a relative route, passing the gallery id as a query parameter for the
            // gallery page to read.
            await Shell.Current.GoToAsync($"GalleryDetailPage?id={gallery.Id}");
        }

        /// <summary>
        /// Toggles the favorite state of the current article. IsFavorite changes only after the
        /// service call completes, so if the service throws, the flag keeps its old value.
        /// </summary>
        private async Task FavoriteButtonClicked()
        {
            if (!this.Article.IsFavorite)
            {
                // The teaser title, category, date and image are stored with the favorite, so the
                // favorite entry can be shown without reloading the article.
                await FavoriteService.AddFavorite(Article.Id, Article.TeaserTitle, Article.NavigationTitle, Article.OnlineDate, Article.TeaserImageUrl);

                IDictionary<string, string> parameters = new Dictionary<string, string>();
                parameters.Add("article_name", this.Article.TeaserTitle);
                parameters.Add("article_category", this.Article.NavigationTitle);

                analyticsService.LogEvent("add_to_favorite", parameters);

                this.Article.IsFavorite = true;
            }
            else
            {
                // Removal is keyed by article id only, and unlike adding, it logs no analytics
                // event.
                await FavoriteService.RemoveFavoriteByArticleId(Article.Id);
                this.Article.IsFavorite = false;
            }
        }

        private async Task ShareUriButtonClicked()
        {
            await Share.RequestAsync(new ShareTextRequest
            {
                Uri = this.Article.Weburl,
                Title = "Share Web Link"
            });
        }

        /// <summary>
        /// Builds a new badge (icon plus caption) on every call, so each caller gets its own
        /// instance to place in its own layout.
        /// </summary>
        private StackLayout GetGalleryBadge()
        {   
            StackLayout avGalleryLabel = new StackLayout();
            avGalleryLabel.Style = (Style)Application.Current.Resources["ImageIconBadge"];

            // The font family name differs by platform: iOS refers to the font by its registered
            // name, other platforms by its file name.
            Image avGalleryIcon = new Image
            {
                Source = new FontImageSource
                {
                    Glyph = "\uF030",
                    FontFamily = Device.RuntimePlatform == Device.iOS ? "FAS" : "fa-solid-900.ttf",
                    Size = 14,
                    Color = Color.White,
                }
            };
            avGalleryLabel.Children.Add(avGalleryIcon);

            avGalleryLabel.Children.Add(new Label
            {
                Text = "Bildergalerie",
                Style = (Style)Application.Current.Resources["ImageIconBadgeLabel"]
            });

            return avGalleryLabel;
        }

        /// <summary>
        /// Builds a gallery teaser with four rows: headline, image with the badge overlaid, a
        /// 10-unit spacer, and a 45-unit row for the button.
        /// </summary>
        private Grid getGalleryWidget(Gallery gallery)
        {
            // One recognizer instance is attached to the image, the badge and the headline, so
            // tapping any of them runs NavToGalleryCommand with this gallery.
            TapGestureRecognizer gallery_tapGestureRecognizer = new TapGestureRecognizer()
            {
                CommandParameter = gallery,
                Command = NavToGalleryCommand
            };

            Grid galleryTeaserGrid = new Grid();

            // A RowDefinition with no height defaults to star sizing, so the headline row takes
            // the space left over by the fixed rows.
            galleryTeaserGrid.RowDefinitions.Add(new RowDefinition());
            // The row height copies ImgHeightRequest at build time and does not follow later
            // changes; only the image's HeightRequest is bound.
            galleryTeaserGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(ImgHeightRequest) });
            galleryTeaserGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(10) });
            galleryTeaserGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(45) });

            // RetryCount 0 means a failed download is not retried, and loaded images stay cached
            // for 30 days.
            FFImageLoading.Forms.CachedImage galleryTeaserImage = new FFImageLoading.Forms.CachedImage()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                CacheDuration = TimeSpan.FromDays(30),
                Aspect = Aspect.Fill,
                RetryCount = 0,
                RetryDelay = 250,
                BitmapOptimizations = false,
                Source = Settings.ImageDetailBaseUrl + gallery.ImageUrl,
            };

            // The binding has no explicit source, so it resolves the ImgHeightRequest path against
            // the image's binding context.
            galleryTeaserImage.SetBinding(HeightRequestProperty, new Binding(nameof(ImgHeightRequest)));
            galleryTeaserImage.GestureRecognizers.Add(gallery_tapGestureRecognizer);

            galleryTeaserGrid.Children.Add(galleryTeaserImage, 0, 1);

            StackLayout GalleryLabel = GetGalleryBadge();

            GalleryLabel.GestureRecognizers.Add(gallery_tapGestureRecognizer);
            // The badge goes into the same cell as the image after it, so it is drawn on top of
            // the image.
            galleryTeaserGrid.Children.Add(GalleryLabel, 0, 1);

            Label teaserHeadline = new Label
            {
                Text = gallery.Title,
                Style = (Style)Application.Current.Resources["BodyFontHeadline"]
            };

            teaserHeadline.GestureRecognizers.Add(gallery_tapGestureRecognizer);
            galleryTeaserGrid.Children.Add(teaserHeadline, 0, 0);

            // The button runs the same command with the same parameter as the tap gestures, giving
            // a second way to open the gallery.
            Button gallery_button = new Button()
            {
                Text = "Zur Bildergallerie",
                Style = (Style)Application.Current.Resources["BaseButton"],
                HorizontalOptions = LayoutOptions.Center,
                CommandParameter = gallery,
                Command = NavToGalleryCommand
            };

            galleryTeaserGrid.Children.Add(gallery_button, 0, 3);

            return galleryTeaserGrid;
        }

        /// <summary>
        /// Builds a teaser card for a related article: image with an optional gallery badge, date
        /// and optional tag line, headline, teaser text, and a separator, all inside a styled
        /// Frame.
        /// </summary>
        private StackLayout GetArticleBox(Article article)
        {
            TapGestureRecognizer article_tapGestureRecognizer = new TapGestureRecognizer()
            {
                CommandParameter = article,
                Command = NavToDetailCommand
            };

            // Both recognizers pass the whole article; NavToTagCommand receives the article rather
            // than a tag object.
            TapGestureRecognizer tag_tapGestureRecognizer = new TapGestureRecognizer()
            {
                CommandParameter = article,
                Command = NavToTagCommand
            };

            Grid teaserGrid = new Grid
            {
                Style = (Style)Application.Current.Resources["ArticleTeaserImageGrid"],
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(ImgHeightRequest) },
                }
            };

            // Taps on the image area, the headline and the teaser text all open the article; only
            // the tag label uses the tag command.
            teaserGrid.GestureRecognizers.Add(article_tapGestureRecognizer);

            FFImageLoading.Forms.CachedImage teaserImage = new FFImageLoading.Forms.CachedImage()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                DownsampleToViewSize = true,
                Aspect = Aspect.Fill,
                Source = article.ImageUrl
            };

            teaserImage.SetBinding(HeightRequestProperty, new Binding(nameof(ImgHeightRequest)));

            teaserGrid.Children.Add(teaserImage, 0, 0);

            // HasGallery is compared as a string, so only exactly "1" adds the badge; any other
            // value, including null, skips it.
            if (article.HasGallery == "1")
            {
                StackLayout avGalleryLabel = GetGalleryBadge();

                teaserGrid.Children.Add(avGalleryLabel, 0, 0);
            }

            FormattedString fsArticleTeaserTop = new FormattedString();
            // In this custom format the dots are literal, so a date of 5 March 2021 prints as
            // 05.03.2021 regardless of culture.
            fsArticleTeaserTop.Spans.Add(new Span { Text = article.OnlineDate.ToString("dd.MM.yyyy") });

            StackLayout ArticleTopLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(20, 10),
                Children =
                {
                    new Label
                    {
                        Style = (Style)Application.Current.Resources["TeaserFontLight"],
                        FormattedText = fsArticleTeaserTop
                    }
                }
            };
            // The tag label is added only when the article has a tag, placed to the right of the
            // date in the horizontal layout.
            if (article.HasTag)
            {
                FormattedString fsArticleTagTeaser = new FormattedString();
                fsArticleTagTeaser.Spans.Add(new Span { Text = "#" + article.TagTitle });

                Label lTagTitle = new Label
                {
                    Style = (Style)Application.Current.Resources["TeaserFontLightLink"],
                    FormattedText = fsArticleTagTeaser
                };

                lTagTitle.GestureRecognizers.Add(tag_tapGestureRecognizer);

                ArticleTopLayout.Children.Add(lTagTitle);
            }

            StackLayout ArticleStackLayoutTeaserHeadline = new StackLayout
            {
                Padding = new Thickness(20, 5, 20, 5),
                Children =
                {
                    new Label
                    {
                        Style = (Style)Application.Current.Resources["TeaserHeadline"],
                        Text = article.TeaserTitle
                    }
                }
            };

            ArticleStackLayoutTeaserHeadline.GestureRecognizers.Add(article_tapGestureRecognizer);

            // The teaser, two spaces and an underlined "more" link form a single label, so the
            // link text is tappable only through the recognizer on the surrounding layout.
            FormattedString fsArticleTeaserText = new FormattedString();

            fsArticleTeaserText.Spans.Add(new Span
            {
                Text = article.Teaser,
                Style = (Style)Application.Current.Resources["BodyFontLight"]
            });

            fsArticleTeaserText.Spans.Add(new Span
            {
                Text = "  "
            });

            fsArticleTeaserText.Spans.Add(new Span
            {
                Text = "Mehr Anzeigen...",
                Style = (Style)Application.Current.Resources["BodyFontLightLink"],
                TextDecorations = TextDecorations.Underline
            });

            StackLayout ArticleStackLayoutTeaserText = new StackLayout
            {
                Padding = new Thickness(20, 5, 20, 5),
                Children =
                {
                    new Label
                    {
                        FormattedText = fsArticleTeaserText
                    }
                }
            };

            ArticleStackLayoutTeaserText.GestureRecognizers.Add(article_tapGestureRecognizer);

            StackLayout ArticleStackLayout = new StackLayout
            {
                Children =
                {
                    teaserGrid,
                    ArticleTopLayout,
                    ArticleStackLayoutTeaserHeadline,
                    ArticleStackLayoutTeaserText,
                    new BoxView
                    {
                        Style = (Style)Application.Current.Resources["BaseSeparator"]
                    }
                }
            };

            Frame ArticleTeaserFrame = new Frame
            {
                Style = (Style)Application.Current.Resources["ArticleTeaserFrame"],
                Content = ArticleStackLayout
            };

            StackLayout stackLayout = new StackLayout()
            {
                Children =
                {
                    ArticleTeaserFrame
                }
            };
            return stackLayout;
        }

        /// <summary>
        /// Accepts one rating per article and updates the stored aggregate. IsRated is set before
        /// rating.Value is changed, so if that change fires this handler again it returns at the
        /// first check.
        /// </summary>
        private async void SfRating_ValueChanged(object sender, ValueEventArgs e)
        {
            if (!this.Article.IsRated)
            {
                // Math.Round uses banker's rounding by default: 2.5 becomes 2 and 3.5 becomes 4. A
                // result of 0 is ignored and the control stays editable.
                int userRatingValue = Convert.ToInt32(Math.Round(e.Value, 0));
                if (userRatingValue > 0)
                {
                    this.Article.IsRated = true;
                    // Worked example: a stored Rating of 40 over 10 votes plus a new 4 gives total
                    // 44 and 11 votes, so the average is 44 / 11 = 4.0.
                    int total = this.Article.StarRating.Rating + userRatingValue;
                    int nbrRate = this.Article.StarRating.NbrRate + 1;
                    double average = Math.Round(Convert.ToDouble(total) / nbrRate, 1);
                    this.Article.StarRating = new StarRating() {
                        Rating = total,
                        Average = average,
                        NbrRate = nbrRate
                    };

                    // The control then shows the new community average rather than the user's own
                    // stars, and is locked.
                    this.rating.Value = this.Article.StarRating.Average;
                    this.rating.ReadOnly = true;
                    this.Article.HasRating = true;
                    
                    // The local store receives the recomputed aggregate, while the REST call sends
                    // only this user's single value.
                    await StarRatingService.AddRating(this.Article.Id, total, average, nbrRate);
                    await RestApiArticleService.PostStarRating(this.Article.Id, userRatingValue);
                }
            }
        }

        private async void Send_Comment_Button_Clicked(object sender, EventArgs e)
        {
            // All three validators are forced so that each field shows its validation state, even
            // when an earlier one already fails.
            commentEmailValidation.ForceValidate();
            commentNameValidation.ForceValidate();
            commentTextValidation.ForceValidate();

            // Only the email check reads a validator's IsValid here; name and text use the
            // commentNameValid and commentTextValid fields.
            if (commentEmailValidation.IsValid && commentNameValid && commentTextValid)
            {
                Comment comment = new Comment()
                {
                    Author = this.CommentName.Text,
                    Email = this.CommentEmail.Text,
                    Text = this.CommentText.Text,
                    ArticleId = this.Article.Id
                };

                string msg = await RestApiArticleService.PostComment(comment) ? "You did it (finally)!" : "An error occured!";

                // The form is replaced by the result message whether the post succeeded or not, so
                // the comment cannot be resent from this page instance.
                this.CommentForm.Children.Clear();
                this.CommentForm.Children.Add(new Label { Text = msg });
            }
        }

        /// <summary>
        /// Switches to the home route by absolute path, then pops whatever stack
        /// Shell.Current.Navigation then exposes back to its root.
        /// </summary>
        protected async Task OnNavToHome()
        {
            await Shell.Current.GoToAsync("//NewsTab/HomePage");
            await Shell.Current.Navigation.PopToRootAsync();
        }

        private void OnSizeChanged(Object sender, EventArgs e)
        {
            // Derives the image height from the page width: a width of 375 gives 375 /
            // 1.77725118483 ≈ 211.0, truncated to 211.
            this.ImgHeightRequest = (int)Math.Truncate(Application.Current.MainPage.Width / 1.77725118483);

            // Before layout a Xamarin.Forms page width is -1, which truncates to 0 here, so the
            // fixed fallback of 220 is used until a real width arrives.
            if (this.ImgHeightRequest == 0)
            {
                this.ImgHeightRequest = 220;
            }
        }
    }
}
