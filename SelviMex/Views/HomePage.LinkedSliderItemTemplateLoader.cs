/*
 * Builds, in code, the view shown for each item of a home page slider. The view is a flat card
 * whose grid overlaps a cached thumbnail, a translucent dark overlay and bottom-aligned kicker and
 * title labels. LoadDataTemplate creates a new view tree on every call. Its bindings read the
 * item's Image.Thumb750x422Src, HasKicker, Kicker and Title. Tapping the card hands the item to
 * the page's OpenWebCommand. Styles come from FindStyle, which checks the page's resources before
 * the application's.
 */
using System;
using FFImageLoading.Forms;
using Xamarin.Forms;

namespace SelviMex.Views
{
    public partial class HomePage : ContentPage
    {
        /// <summary>
        /// Because each call returns a new, unshared Frame, one loader instance can produce views
        /// for many items.
        /// </summary>
        private sealed class LinkedSliderItemTemplateLoader
        {
            internal object[] parentValues;
            internal HomePage root;

            internal object LoadDataTemplate()
            {
                var card = new Frame
                {
                    Margin = new Thickness(0),
                    Padding = new Thickness(0),
                    CornerRadius = 0f,
                    HasShadow = false
                };

                var container = new StackLayout { Padding = new Thickness(0) };
                var tap = new TapGestureRecognizer();
                // The command is resolved through root.cv's BindingContext, not the card's own
                // context, because the card's BindingContext is the teaser item; root must be set
                // before this runs.
                tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.OpenWebCommand", source: root.cv));
                // The "." path passes the whole bound item, not one of its properties, as the
                // command parameter.
                tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                container.GestureRecognizers.Add(tap);

                var grid = new Grid
                {
                    Margin = new Thickness(0),
                    Padding = new Thickness(0),
                    ColumnSpacing = 0d,
                    RowSpacing = 0d
                };
                // The grid has a single fixed 389-unit row. The image, overlay and text stack all
                // go into row 0, so they overlap, and later children are drawn over earlier ones.
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(389) });

                var image = new CachedImage
                {
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    CacheDuration = TimeSpan.FromDays(30),
                    DownsampleToViewSize = true,
                    Aspect = Aspect.AspectFill,
                    WidthRequest = 690d,
                    HeightRequest = 389d,
                    BitmapOptimizations = true
                };
                Grid.SetRow(image, 0);
                // This path is resolved against the item in the card's BindingContext, which
                // reaches the image through inheritance.
                image.SetBinding(CachedImage.SourceProperty, "Image.Thumb750x422Src");
                grid.Children.Add(image);

                // The overlay is added after the image, so it sits over the image and darkens it
                // at 0.3 opacity; this helps the white headline stay readable.
                var overlay = new BoxView
                {
                    Color = Color.FromHex("#080707"),
                    Opacity = 0.3
                };
                Grid.SetRow(overlay, 0);
                Grid.SetColumn(overlay, 0);
                grid.Children.Add(overlay);

                // End alignment pins the text to the bottom of the row. The 50-unit bottom padding
                // lifts it above the card's lower edge.
                var textStack = new StackLayout
                {
                    Padding = new Thickness(0d, 0d, 0d, 50d),
                    VerticalOptions = LayoutOptions.End
                };
                Grid.SetRow(textStack, 0);

                var kickerFrame = new Frame
                {
                    Style = FindStyle("ArticleTeaserAdvertorialFrame"),
                    Margin = new Thickness(20d, 10d),
                    HorizontalOptions = LayoutOptions.Start
                };
                // The trigger only ever sets IsVisible to true. When HasKicker doesn't match
                // "true", the frame keeps whatever visibility its style or default gives it.
                var kickerTrigger = new DataTrigger(typeof(Frame))
                {
                    Binding = new Binding("HasKicker"),
                    Value = "true"
                };
                kickerTrigger.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = true });
                kickerFrame.Triggers.Add(kickerTrigger);

                var kickerLabel = new Label { Style = FindStyle("ArticleTeaserAdvertorialLabel") };
                kickerLabel.SetBinding(Label.TextProperty, "Kicker");
                kickerFrame.Content = kickerLabel;
                textStack.Children.Add(kickerFrame);

                var headlineStack = new StackLayout { Padding = new Thickness(20d, 5d, 20d, 5d) };
                var headline = new Label
                {
                    Style = FindStyle("TeaserHeadline"),
                    TextColor = Color.White
                };
                headline.SetBinding(Label.TextProperty, "Title");
                headlineStack.Children.Add(headline);
                textStack.Children.Add(headlineStack);

                grid.Children.Add(textStack);
                container.Children.Add(grid);
                card.Content = container;
                return card;
            }

            /// <summary>
            /// A key found in the page's resources wins over the same key in the application's. A
            /// key missing from both makes the application indexer throw, and a non-Style value
            /// makes the cast throw.
            /// </summary>
            private Style FindStyle(string key)
            {
                if (root != null && root.Resources != null && root.Resources.TryGetValue(key, out var value))
                    return (Style)value;
                return (Style)Application.Current.Resources[key];
            }
        }
    }
}
