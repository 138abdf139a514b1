/*
 * Builds, in code, the visual tree for one article teaser card on HomePage and looks up styles and
 * icons in the page's or the application's resource dictionaries. LoadDataTemplate stacks a
 * separator, an image with an overlaid gallery badge, a row with date, tag and advertorial marker,
 * a headline and a teaser text inside a flat white frame. Item fields bind to whatever
 * BindingContext the card receives, while the navigation commands and the image height bind to the
 * page's cv and vm members. Every style and icon goes through FindResource, which returns null for
 * an unknown key.
 */
namespace SelviMex.Views
{
    public partial class HomePage : global::Xamarin.Forms.ContentPage
    {
        /// <summary>
        /// Produces the card for a data template, with each call to LoadDataTemplate building a
        /// fresh, independent element tree.
        /// </summary>
        sealed class ArticleTeaserTemplateLoader
        {
            internal object[] parentValues;
            /// <summary>
            /// Must be set before LoadDataTemplate runs, because the method dereferences root for
            /// cv, vm and FindResource and would throw a NullReferenceException on a null root.
            /// </summary>
            internal HomePage root;

        /// <summary>
        /// Builds the card top to bottom, adding each child to its parent in display order, and
        /// returns the outer Frame, which the caller uses as the template's content.
        /// </summary>
        internal object LoadDataTemplate()
        {
            // Zero margin, padding and corner radius with no shadow make the frame a plain white
            // container, so the spacing comes only from the paddings and margins set on the inner
            // layouts.
            global::Xamarin.Forms.Frame cardFrame = new global::Xamarin.Forms.Frame();
            cardFrame.Margin = new global::Xamarin.Forms.Thickness(0.0);
            cardFrame.Padding = new global::Xamarin.Forms.Thickness(0.0);
            cardFrame.CornerRadius = 0f;
            cardFrame.HasShadow = false;
            cardFrame.BackgroundColor = global::Xamarin.Forms.Color.White;

            global::Xamarin.Forms.StackLayout cardLayout = new global::Xamarin.Forms.StackLayout();

            global::Xamarin.Forms.BoxView separator = new global::Xamarin.Forms.BoxView();
            separator.HeightRequest = 1.0;
            separator.BackgroundColor = new global::Xamarin.Forms.Color(0.8392156958580017, 0.8392156958580017, 0.8392156958580017, 1.0);
            // The two-value Thickness gives 20 on the left and right and 25 on the top and bottom,
            // which sets the line off from the neighbouring cards.
            separator.Margin = new global::Xamarin.Forms.Thickness(20.0, 25.0);
            cardLayout.Children.Add(separator);

            global::Xamarin.Forms.Grid imageGrid = new global::Xamarin.Forms.Grid();
            imageGrid.Margin = new global::Xamarin.Forms.Thickness(0.0);
            imageGrid.Padding = new global::Xamarin.Forms.Thickness(0.0);
            imageGrid.ColumnSpacing = 0.0;
            imageGrid.RowSpacing = 0.0;
            global::Xamarin.Forms.TapGestureRecognizer imageTap = new global::Xamarin.Forms.TapGestureRecognizer();
            // The binding path starts at BindingContext because the source is root.cv and not the
            // item, so the command comes from that element's context while the item itself stays
            // the card's context.
            imageTap.SetBinding(global::Xamarin.Forms.TapGestureRecognizer.CommandProperty, new global::Xamarin.Forms.Binding("BindingContext.NavToDetailCommand", source: root.cv));
            // The path "." passes the whole bound item as the command parameter, so the command
            // receives the tapped article rather than a single field.
            imageTap.SetBinding(global::Xamarin.Forms.TapGestureRecognizer.CommandParameterProperty, new global::Xamarin.Forms.Binding("."));
            imageGrid.GestureRecognizers.Add(imageTap);
            global::Xamarin.Forms.RowDefinition imageRow = new global::Xamarin.Forms.RowDefinition();
            // The row height and the image's HeightRequest below read the same ImgHeightRequest
            // from root.vm, so the row and the image keep one height and change together when that
            // value changes.
            imageRow.SetBinding(global::Xamarin.Forms.RowDefinition.HeightProperty, new global::Xamarin.Forms.Binding("ImgHeightRequest", source: root.vm));
            imageGrid.RowDefinitions.Add(imageRow);

            global::FFImageLoading.Forms.CachedImage teaserImage = new global::FFImageLoading.Forms.CachedImage();
            global::Xamarin.Forms.Grid.SetRow(teaserImage, 0);
            teaserImage.HorizontalOptions = global::Xamarin.Forms.LayoutOptions.FillAndExpand;
            teaserImage.VerticalOptions = global::Xamarin.Forms.LayoutOptions.FillAndExpand;
            teaserImage.CacheDuration = global::System.TimeSpan.Zero;
            // DownsampleToViewSize decodes the image at the size of the view rather than at full
            // resolution, which keeps memory use down for long lists.
            teaserImage.DownsampleToViewSize = true;
            teaserImage.SetBinding(global::FFImageLoading.Forms.CachedImage.SourceProperty, new global::Xamarin.Forms.Binding("ImageUrl"));
            teaserImage.Aspect = global::Xamarin.Forms.Aspect.AspectFill;
            teaserImage.SetBinding(global::Xamarin.Forms.VisualElement.HeightRequestProperty, new global::Xamarin.Forms.Binding("ImgHeightRequest", source: root.vm));
            imageGrid.Children.Add(teaserImage);

            global::Xamarin.Forms.StackLayout galleryBadge = new global::Xamarin.Forms.StackLayout();
            // The badge is placed in row 0, the same cell as the image, so it overlays the image;
            // it is added after the image, so the grid draws it on top.
            global::Xamarin.Forms.Grid.SetRow(galleryBadge, 0);
            galleryBadge.Style = (global::Xamarin.Forms.Style)root.FindResource("ImageIconBadge");
            global::Xamarin.Forms.DataTrigger galleryTrigger = new global::Xamarin.Forms.DataTrigger(typeof(global::Xamarin.Forms.StackLayout));
            galleryTrigger.Binding = new global::Xamarin.Forms.Binding("HasGallery");
            // The trigger fires only when HasGallery matches "0" and then hides the badge; for any
            // other value the visibility comes from the ImageIconBadge style or the default.
            galleryTrigger.Value = "0";
            galleryTrigger.Setters.Add(new global::Xamarin.Forms.Setter { Property = global::Xamarin.Forms.VisualElement.IsVisibleProperty, Value = false });
            galleryBadge.Triggers.Add(galleryTrigger);
            global::Xamarin.Forms.Image galleryIcon = new global::Xamarin.Forms.Image();
            galleryIcon.Source = (global::Xamarin.Forms.ImageSource)root.FindResource("IconBadgeCamera");
            galleryBadge.Children.Add(galleryIcon);
            global::Xamarin.Forms.Label galleryLabel = new global::Xamarin.Forms.Label();
            galleryLabel.Text = "Bildergalerie";
            galleryLabel.Style = (global::Xamarin.Forms.Style)root.FindResource("ImageIconBadgeLabel");
            galleryBadge.Children.Add(galleryLabel);
            // The image grid goes into the card after the separator and before the meta row, and
            // that order of additions is the on-screen order.
            imageGrid.Children.Add(galleryBadge);
            cardLayout.Children.Add(imageGrid);

            global::Xamarin.Forms.StackLayout metaLayout = new global::Xamarin.Forms.StackLayout();
            metaLayout.Orientation = global::Xamarin.Forms.StackOrientation.Horizontal;
            metaLayout.Padding = new global::Xamarin.Forms.Thickness(20.0, 10.0);

            global::Xamarin.Forms.Label dateLabel = new global::Xamarin.Forms.Label();
            dateLabel.Style = (global::Xamarin.Forms.Style)root.FindResource("ArticleTeaserOnlineDate");
            global::Xamarin.Forms.FormattedString dateText = new global::Xamarin.Forms.FormattedString();
            global::Xamarin.Forms.Span dateSpan = new global::Xamarin.Forms.Span();
            // For a DateTime value the format gives two-digit day and month and a four-digit year
            // separated by dots; a string value has no format support and shows unchanged.
            dateSpan.SetBinding(global::Xamarin.Forms.Span.TextProperty, new global::Xamarin.Forms.Binding("OnlineDate", stringFormat: "{0:dd.MM.yyyy}"));
            dateText.Spans.Add(dateSpan);
            dateLabel.FormattedText = dateText;
            metaLayout.Children.Add(dateLabel);

            global::Xamarin.Forms.Label tagLabel = new global::Xamarin.Forms.Label();
            tagLabel.Style = (global::Xamarin.Forms.Style)root.FindResource("ArticleTeaserTagLink");
            tagLabel.Padding = new global::Xamarin.Forms.Thickness(10.0, 0.0);
            global::Xamarin.Forms.DataTrigger tagTrigger = new global::Xamarin.Forms.DataTrigger(typeof(global::Xamarin.Forms.Label));
            tagTrigger.Binding = new global::Xamarin.Forms.Binding("HasTag");
            // The tag label is hidden only when HasTag matches "false", so an item with no HasTag
            // value keeps the label visible.
            tagTrigger.Value = "false";
            tagTrigger.Setters.Add(new global::Xamarin.Forms.Setter { Property = global::Xamarin.Forms.VisualElement.IsVisibleProperty, Value = false });
            tagLabel.Triggers.Add(tagTrigger);
            global::Xamarin.Forms.TapGestureRecognizer tagTap = new global::Xamarin.Forms.TapGestureRecognizer();
            // Tapping the tag runs NavToTagCommand with the item, unlike the image, headline and
            // teaser taps, which all run NavToDetailCommand.
            tagTap.SetBinding(global::Xamarin.Forms.TapGestureRecognizer.CommandProperty, new global::Xamarin.Forms.Binding("BindingContext.NavToTagCommand", source: root.cv));
            tagTap.SetBinding(global::Xamarin.Forms.TapGestureRecognizer.CommandParameterProperty, new global::Xamarin.Forms.Binding("."));
            tagLabel.GestureRecognizers.Add(tagTap);
            global::Xamarin.Forms.FormattedString tagText = new global::Xamarin.Forms.FormattedString();
            global::Xamarin.Forms.Span hashSpan = new global::Xamarin.Forms.Span();
            // The literal "#" span and the bound tag span are both underlined, so the prefix and
            // the tag read as one link.
            hashSpan.Text = "#";
            hashSpan.TextDecorations = global::Xamarin.Forms.TextDecorations.Underline;
            tagText.Spans.Add(hashSpan);
            global::Xamarin.Forms.Span tagSpan = new global::Xamarin.Forms.Span();
            tagSpan.SetBinding(global::Xamarin.Forms.Span.TextProperty, new global::Xamarin.Forms.Binding("TruncatedTagLabel"));
            tagSpan.TextDecorations = global::Xamarin.Forms.TextDecorations.Underline;
            tagText.Spans.Add(tagSpan);
            tagLabel.FormattedText = tagText;
            metaLayout.Children.Add(tagLabel);

            global::Xamarin.Forms.Frame advertorialFrame = new global::Xamarin.Forms.Frame();
            advertorialFrame.Style = (global::Xamarin.Forms.Style)root.FindResource("ArticleTeaserAdvertorialFrame");
            global::Xamarin.Forms.DataTrigger advertorialTrigger = new global::Xamarin.Forms.DataTrigger(typeof(global::Xamarin.Forms.Frame));
            advertorialTrigger.Binding = new global::Xamarin.Forms.Binding("Type");
            // The trigger only ever sets IsVisible to true when Type equals "advArticle"; for
            // other types the frame's visibility is whatever the ArticleTeaserAdvertorialFrame
            // style gives it.
            advertorialTrigger.Value = "advArticle";
            advertorialTrigger.Setters.Add(new global::Xamarin.Forms.Setter { Property = global::Xamarin.Forms.VisualElement.IsVisibleProperty, Value = true });
            advertorialFrame.Triggers.Add(advertorialTrigger);
            global::Xamarin.Forms.Label advertorialLabel = new global::Xamarin.Forms.Label();
            advertorialLabel.Style = (global::Xamarin.Forms.Style)root.FindResource("ArticleTeaserAdvertorialLabel");
            advertorialLabel.Text = "Anzeige";
            advertorialFrame.Content = advertorialLabel;
            metaLayout.Children.Add(advertorialFrame);
            cardLayout.Children.Add(metaLayout);

            global::Xamarin.Forms.StackLayout headlineLayout = new global::Xamarin.Forms.StackLayout();
            headlineLayout.Padding = new global::Xamarin.Forms.Thickness(20.0, 5.0, 20.0, 5.0);
            // The recognizer sits on the layout, not the label, so taps on the padding around the
            // headline also open the detail view.
            global::Xamarin.Forms.TapGestureRecognizer headlineTap = new global::Xamarin.Forms.TapGestureRecognizer();
            headlineTap.SetBinding(global::Xamarin.Forms.TapGestureRecognizer.CommandProperty, new global::Xamarin.Forms.Binding("BindingContext.NavToDetailCommand", source: root.cv));
            headlineTap.SetBinding(global::Xamarin.Forms.TapGestureRecognizer.CommandParameterProperty, new global::Xamarin.Forms.Binding("."));
            headlineLayout.GestureRecognizers.Add(headlineTap);
            global::Xamarin.Forms.Label headlineLabel = new global::Xamarin.Forms.Label();
            headlineLabel.Style = (global::Xamarin.Forms.Style)root.FindResource("TeaserHeadline");
            headlineLabel.SetBinding(global::Xamarin.Forms.Label.TextProperty, new global::Xamarin.Forms.Binding("TeaserTitle"));
            headlineLayout.Children.Add(headlineLabel);
            cardLayout.Children.Add(headlineLayout);

            global::Xamarin.Forms.StackLayout teaserLayout = new global::Xamarin.Forms.StackLayout();
            teaserLayout.Padding = new global::Xamarin.Forms.Thickness(20.0, 5.0, 20.0, 5.0);
            // As with the headline, the whole teaser area including the padding is the tap target,
            // so the link-styled span below has no handler of its own.
            global::Xamarin.Forms.TapGestureRecognizer teaserTap = new global::Xamarin.Forms.TapGestureRecognizer();
            teaserTap.SetBinding(global::Xamarin.Forms.TapGestureRecognizer.CommandProperty, new global::Xamarin.Forms.Binding("BindingContext.NavToDetailCommand", source: root.cv));
            teaserTap.SetBinding(global::Xamarin.Forms.TapGestureRecognizer.CommandParameterProperty, new global::Xamarin.Forms.Binding("."));
            teaserLayout.GestureRecognizers.Add(teaserTap);
            global::Xamarin.Forms.Label teaserLabel = new global::Xamarin.Forms.Label();
            teaserLabel.Style = (global::Xamarin.Forms.Style)root.FindResource("BodyFontLight");
            global::Xamarin.Forms.FormattedString teaserText = new global::Xamarin.Forms.FormattedString();
            global::Xamarin.Forms.Span teaserSpan = new global::Xamarin.Forms.Span();
            teaserSpan.SetBinding(global::Xamarin.Forms.Span.TextProperty, new global::Xamarin.Forms.Binding("TruncatedTeaser"));
            teaserText.Spans.Add(teaserSpan);
            // The separate space span keeps the bound teaser text and the link-styled text apart,
            // since the two spans carry different styles.
            global::Xamarin.Forms.Span spaceSpan = new global::Xamarin.Forms.Span();
            spaceSpan.Text = " ";
            teaserText.Spans.Add(spaceSpan);
            global::Xamarin.Forms.Span moreSpan = new global::Xamarin.Forms.Span();
            moreSpan.Text = "Mehr Anzeigen...";
            moreSpan.Style = (global::Xamarin.Forms.Style)root.FindResource("BodyFontLightLink");
            moreSpan.TextDecorations = global::Xamarin.Forms.TextDecorations.Underline;
            teaserText.Spans.Add(moreSpan);
            teaserLabel.FormattedText = teaserText;
            teaserLayout.Children.Add(teaserLabel);
            cardLayout.Children.Add(teaserLayout);

            // The card layout becomes the frame's only content, and the frame is what
            // LoadDataTemplate returns.
            cardFrame.Content = cardLayout;
            return cardFrame;
        }
        }

        /// <summary>
        /// Looks up a resource by key, first in the page's dictionary and then in the
        /// application's, so page entries shadow app-wide ones with the same key. Returns null when
        /// neither has the key. The casts at the call sites then yield null, and the style or
        /// source stays unset without an exception.
        /// A missing colour still throws, since InitializeComponent unboxes the result to Color.
        /// </summary>
        private object FindResource(string key)
        {
            object value;
            if (Resources != null && Resources.TryGetValue(key, out value))
                return value;
            // When Application.Current is null the application lookup is skipped and the method
            // falls through to null instead of throwing.
            if (global::Xamarin.Forms.Application.Current != null && global::Xamarin.Forms.Application.Current.Resources.TryGetValue(key, out value))
                return value;
            return null;
        }
    }
}
