/*
 * Builds, in code, one slide of an article slider on the alternate homepage: a fixed-height frame
 * with an image, a darkening overlay, a gallery badge, and a bottom block holding date, tag,
 * advertorial marker and headline. The nested loader keeps a reference to the page, and
 * LoadDataTemplate reads styles and images from the page's resources and binds its tap commands to
 * the BindingContext of the page's cv element. Every other binding resolves against the slide's
 * own item, so each slide shows one article.
 */
namespace SelviMex.Views {
    using System;
    using System.Collections.Generic;
    using FFImageLoading.Forms;
    using Xamarin.Forms;


    public partial class AltHomepage : global::Xamarin.Forms.ContentPage {

        /// <summary>
        /// Produces the visual tree for a single slider item each time LoadDataTemplate runs; root
        /// must be set before that call, since resource lookups and command bindings dereference
        /// it.
        /// </summary>
        sealed class ArticleSliderTemplateLoader {
            internal object[] parentValues;
            /// <summary>
            /// The owning page, used both as the first place to look up resources and as the holder
            /// of cv for command bindings.
            /// </summary>
            internal AltHomepage root;

        /// <summary>
        /// Returns a new Frame per call, so no controls are shared between slides; the caller
        /// assigns the item as BindingContext.
        /// </summary>
        internal object LoadDataTemplate() {
            // Looks a key up in the page's resources first, then in the application's, so a
            // page-level entry shadows an application-level one with the same key.
            object Resource(string key) {
                object value;
                if (root.Resources != null && root.Resources.TryGetValue(key, out value))
                    return value;
                if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                    return value;
                // A missing key throws here and aborts building the whole slide, not just the one
                // styled control.
                throw new KeyNotFoundException($"StaticResource not found for key {key}");
            }

            var frame = new Frame {
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                CornerRadius = 0F,
                HasShadow = false
            };

            var grid = new Grid {
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                ColumnSpacing = 0,
                RowSpacing = 0
            };
            // The grid has one row of height 389 matching the image height; every child goes into
            // row 0, and later children are drawn over earlier ones in the order they are added.
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(389) });

            var detailTap = new TapGestureRecognizer();
            // The command comes from cv's BindingContext rather than the item, while the parameter
            // binding "." passes the item itself to the command.
            detailTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.NavToDetailCommand", source: root.cv));
            detailTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            grid.GestureRecognizers.Add(detailTap);

            // Downsampling to the requested 690 by 389 size and AspectFill crop the source to fill
            // the slide, and loaded images stay cached for thirty days.
            var image = new CachedImage {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                CacheDuration = TimeSpan.FromDays(30),
                DownsampleToViewSize = true,
                Aspect = Aspect.AspectFill,
                WidthRequest = 690.0,
                HeightRequest = 389.0,
                BitmapOptimizations = true
            };
            Grid.SetRow(image, 0);
            image.SetBinding(CachedImage.SourceProperty, new Binding("ImageUrl"));
            grid.Children.Add(image);

            // Added after the image, this translucent box at opacity 0.3 sits over the image to
            // darken it under the white text.
            var shade = new BoxView {
                Color = new Color(0.0313725508749485D, 0.027450980618596077D, 0.027450980618596077D, 1D),
                Opacity = 0.3D
            };
            Grid.SetRow(shade, 0);
            Grid.SetColumn(shade, 0);
            grid.Children.Add(shade);

            var galleryBadge = new StackLayout();
            Grid.SetRow(galleryBadge, 0);
            galleryBadge.Style = (Style)Resource("ImageIconBadge");
            // The badge hides when the item's HasGallery value matches "0"; otherwise it keeps the
            // visibility given by the ImageIconBadge style.
            var galleryTrigger = new DataTrigger(typeof(StackLayout)) {
                Binding = new Binding("HasGallery"),
                Value = "0"
            };
            galleryTrigger.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = false });
            galleryBadge.Triggers.Add(galleryTrigger);
            galleryBadge.Children.Add(new Image { Source = (ImageSource)Resource("IconBadgeCamera") });
            var galleryLabel = new Label { Text = "Bildergalerie" };
            galleryLabel.Style = (Style)Resource("ImageIconBadgeLabel");
            galleryBadge.Children.Add(galleryLabel);
            grid.Children.Add(galleryBadge);

            var bottom = new StackLayout {
                Padding = new Thickness(0, 0, 0, 50),
                VerticalOptions = LayoutOptions.End
            };
            Grid.SetRow(bottom, 0);

            var metaRow = new StackLayout {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(20.0D, 10.0D)
            };

            var dateLabel = new Label();
            dateLabel.Style = (Style)Resource("TeaserFontLight");
            dateLabel.VerticalTextAlignment = TextAlignment.Center;
            dateLabel.TextColor = Color.White;
            var dateText = new FormattedString();
            var dateSpan = new Span();
            // Formats OnlineDate as a two-digit day, a two-digit month and a four-digit year,
            // separated by dots.
            dateSpan.SetBinding(Span.TextProperty, new Binding("OnlineDate", stringFormat: "{0:dd.MM.yyyy}"));
            dateText.Spans.Add(dateSpan);
            dateLabel.FormattedText = dateText;
            metaRow.Children.Add(dateLabel);

            var tagLabel = new Label();
            tagLabel.Style = (Style)Resource("TeaserFontLightLink");
            tagLabel.VerticalTextAlignment = TextAlignment.Center;
            tagLabel.TextColor = Color.White;
            tagLabel.Padding = new Thickness(10.0D, 0D);
            // Hides the tag label when HasTag matches "false".
            var tagTrigger = new DataTrigger(typeof(Label)) {
                Binding = new Binding("HasTag"),
                Value = "false"
            };
            tagTrigger.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = false });
            tagLabel.Triggers.Add(tagTrigger);
            var tagTap = new TapGestureRecognizer();
            // Tapping the tag runs NavToTagCommand with the item, separate from the detail
            // navigation bound on the grid.
            tagTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.NavToTagCommand", source: root.cv));
            tagTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            tagLabel.GestureRecognizers.Add(tagTap);
            var tagText = new FormattedString();
            // The literal "#" span and the bound TagTitle span are both underlined, so the tag
            // reads as one link.
            tagText.Spans.Add(new Span { Text = "#", TextDecorations = TextDecorations.Underline });
            var tagSpan = new Span { TextDecorations = TextDecorations.Underline };
            tagSpan.SetBinding(Span.TextProperty, new Binding("TagTitle"));
            tagText.Spans.Add(tagSpan);
            tagLabel.FormattedText = tagText;
            metaRow.Children.Add(tagLabel);

            var advertorialFrame = new Frame();
            advertorialFrame.Style = (Style)Resource("ArticleTeaserAdvertorialFrame");
            // This trigger only ever turns the frame visible, when Type equals "advArticle"; for
            // other types its visibility comes from the ArticleTeaserAdvertorialFrame style.
            var advertorialTrigger = new DataTrigger(typeof(Frame)) {
                Binding = new Binding("Type"),
                Value = "advArticle"
            };
            advertorialTrigger.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = true });
            advertorialFrame.Triggers.Add(advertorialTrigger);
            var advertorialLabel = new Label();
            advertorialLabel.Style = (Style)Resource("ArticleTeaserAdvertorialLabel");
            advertorialLabel.Text = "Anzeige";
            advertorialFrame.Content = advertorialLabel;
            metaRow.Children.Add(advertorialFrame);
            bottom.Children.Add(metaRow);

            var headlineStack = new StackLayout {
                Padding = new Thickness(20.0D, 5.0D, 20.0D, 5.0D)
            };
            var headlineTap = new TapGestureRecognizer();
            // The headline gets its own detail tap recognizer with the same command and item
            // parameter as the grid.
            headlineTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.NavToDetailCommand", source: root.cv));
            headlineTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            headlineStack.GestureRecognizers.Add(headlineTap);
            var headline = new Label();
            headline.Style = (Style)Resource("TeaserHeadline");
            headline.TextColor = Color.White;
            var headlineText = new FormattedString();
            var kickerSpan = new Span();
            kickerSpan.SetBinding(Span.TextProperty, new Binding("Kicker"));
            headlineText.Spans.Add(kickerSpan);
            // The ": " separator is a fixed span, so it is shown between Kicker and Title whatever
            // the two bound values are.
            headlineText.Spans.Add(new Span { Text = ": " });
            var titleSpan = new Span();
            titleSpan.SetBinding(Span.TextProperty, new Binding("Title"));
            headlineText.Spans.Add(titleSpan);
            headline.FormattedText = headlineText;
            headlineStack.Children.Add(headline);
            bottom.Children.Add(headlineStack);

            // The bottom block is added last so it renders above the image, shade and badge.
            grid.Children.Add(bottom);
            frame.Content = grid;
            return frame;
        }
        }
    }
}
