/*
 * Builds, entirely in code, the view for one slider item: a tappable frame holding a grid in which
 * a cached image, a dark translucent overlay and a bottom-aligned headline are stacked in one
 * cell. LoadDataTemplate creates a fresh DataTemplate and instantiates it once, returning the
 * built view. The tap command comes from root.cv's binding context and receives the item itself as
 * its parameter, so root must be assigned before loading.
 */
using SelviMex.DataTemplateSelectors;
using SelviMex.Models;
using SelviMex.ViewModels;
using FFImageLoading.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SelviMex.Views
{
    public partial class AltHomepage : ContentPage
    {
        sealed class SliderItemTemplateLoader
        {
            internal object[] parentValues;
            internal AltHomepage root;

            /// <summary>
            /// Each call creates a new template and runs its factory immediately, so root.cv and
            /// root.Resources are read at this moment.
            /// </summary>
            internal object LoadDataTemplate() => CreateTeaserTemplate().CreateContent();

        private DataTemplate CreateTeaserTemplate()
        {
            return new DataTemplate(() =>
            {
                var tapGesture = new TapGestureRecognizer();
                // The source is root.cv, so the command comes from that view's BindingContext
                // rather than from the item's own BindingContext.
                tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.OpenWebCommand", source: root.cv));
                // The "." path passes the whole bound item as the command parameter.
                tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));

                var image = new CachedImage
                {
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    CacheDuration = TimeSpan.FromDays(30),
                    DownsampleToViewSize = true,
                    Aspect = Aspect.AspectFill,
                    WidthRequest = 690,
                    HeightRequest = 389,
                    BitmapOptimizations = true
                };
                image.SetBinding(CachedImage.SourceProperty, new Binding("Image.Thumb750x422Src"));
                Grid.SetRow(image, 0);

                var overlay = new BoxView
                {
                    Color = Color.FromHex("#080707"),
                    Opacity = 0.3
                };
                Grid.SetRow(overlay, 0);
                Grid.SetColumn(overlay, 0);

                object headlineStyle;
                // Page resources win; if neither dictionary has the key, headlineStyle stays null
                // and the label keeps its default style.
                if (!root.Resources.TryGetValue("TeaserHeadline", out headlineStyle))
                    Application.Current.Resources.TryGetValue("TeaserHeadline", out headlineStyle);

                var headline = new Label
                {
                    Style = (Style)headlineStyle,
                    TextColor = Color.White
                };
                headline.SetBinding(Label.TextProperty, new Binding("Title"));

                // The outer 50 bottom padding lifts the headline above the bottom edge of the
                // 389-high row; the inner stack adds 20 on each side.
                var headlineContainer = new StackLayout
                {
                    Padding = new Thickness(0, 0, 0, 50),
                    VerticalOptions = LayoutOptions.End,
                    Children =
                    {
                        new StackLayout
                        {
                            Padding = new Thickness(20, 0, 20, 0),
                            Children = { headline }
                        }
                    }
                };
                Grid.SetRow(headlineContainer, 0);

                var grid = new Grid
                {
                    Margin = new Thickness(0),
                    Padding = new Thickness(0),
                    ColumnSpacing = 0,
                    RowSpacing = 0,
                    RowDefinitions = { new RowDefinition { Height = new GridLength(389) } }
                };
                // Insertion order sets drawing order: the image is at the bottom, the overlay dims
                // it, and the headline is on top.
                grid.Children.Add(image);
                grid.Children.Add(overlay);
                grid.Children.Add(headlineContainer);

                var content = new StackLayout
                {
                    Padding = new Thickness(0),
                    Children = { grid }
                };
                // The recognizer sits on the outer stack, so a tap anywhere on the item fires the
                // command.
                content.GestureRecognizers.Add(tapGesture);

                return new Frame
                {
                    Margin = new Thickness(0),
                    Padding = new Thickness(0),
                    CornerRadius = 0,
                    HasShadow = false,
                    Content = content
                };
            });
        }
        }
    }
}
