/*
 * Builds one swipe-ad card in code for the home page: a full-width image with a badge and a
 * position label laid over it, then a title and text block below. Most bindings have no source, so
 * they resolve against whatever item the card's BindingContext is later set to. The image size and
 * the image row height bind to the page's view model through `root.vm`, so every card follows the
 * same size values. `root` must be set before `LoadDataTemplate` runs, since the bindings read
 * `root.vm` when the card is built.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SelviMex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomePage : ContentPage
    {
        /// <summary>
        /// Produces one ad card view per call, taking its sizing from `root.vm`.
        /// </summary>
        sealed class SwipeAdSwipeTemplateLoader
        {
            internal object[] parentValues;
            internal HomePage root;

        /// <summary>
        /// Returns the built card itself, not a template, because `CreateContent` runs the factory
        /// at once; each call makes a new, separate view tree.
        /// </summary>
        internal object LoadDataTemplate()
        {
            return new DataTemplate(() =>
            {
                // The row height and the image `HeightRequest` bind to the same view model value,
                // so the row stays exactly as tall as the image.
                var imageRow = new RowDefinition();
                imageRow.SetBinding(RowDefinition.HeightProperty, new Binding("SwipeAdImageHeightRequest", source: root.vm));

                // The image is kept in the cache for 600 days and downsampled to the size of its
                // view, which saves memory for large ad images.
                var image = new FFImageLoading.Forms.CachedImage()
                {
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    CacheDuration = TimeSpan.FromDays(600),
                    DownsampleToViewSize = true,
                    Aspect = Aspect.AspectFill,
                    BitmapOptimizations = true,
                };
                Grid.SetRow(image, 0);
                Grid.SetColumn(image, 0);
                // Spanning both columns makes the image cover the full card width, underneath the
                // badge and the position label that share row 0.
                Grid.SetColumnSpan(image, 2);
                // Binds to the item's `Image` object; if `Image` is null the source stays empty
                // and nothing is loaded.
                image.SetBinding(FFImageLoading.Forms.CachedImage.SourceProperty, new Binding("Image.Thumb1170x2532Src"));
                image.SetBinding(VisualElement.HeightRequestProperty, new Binding("SwipeAdImageHeightRequest", source: root.vm));
                image.SetBinding(VisualElement.WidthRequestProperty, new Binding("ImgWidthRequest", source: root.vm));

                // Each `Application.Current.Resources[...]` lookup throws if the key is missing,
                // and the cast fails if the resource has another type.
                var badgeLabel = new Label
                {
                    Style = (Style)Application.Current.Resources["ArticleTeaserAdvertorialLabel"],
                };
                badgeLabel.SetBinding(Label.TextProperty, new Binding("Badge"));

                var badgeStack = new StackLayout
                {
                    Padding = 0,
                    HorizontalOptions = LayoutOptions.Start,
                    Children = {
                        new Frame{
                            Style = (Style)Application.Current.Resources["SwipeAdBadgeFrame"],
                            Margin = new Thickness(20, 10, 0, 0),
                            HorizontalOptions = LayoutOptions.Start,
                            Triggers = {
                                new DataTrigger(typeof(Frame)){
                                    Binding = new Binding("HasBadge"),
                                    Value = "true",
                                    Setters = {
                                        new Setter { Property = VisualElement.IsVisibleProperty, Value = true },
                                    }
                                }
                            },
                            Content = badgeLabel,
                        }
                    }
                };
                // All overlays sit in row 0 with the image, and since they come after the image in
                // `Children`, they are drawn on top of it.
                Grid.SetRow(badgeStack, 0);
                Grid.SetColumn(badgeStack, 0);

                var positionLabel = new Label
                {
                    Style = (Style)Application.Current.Resources["ArticleTeaserAdvertorialLabel"],
                };
                positionLabel.SetBinding(Label.TextProperty, new Binding("Position"));

                var positionStack = new StackLayout
                {
                    Padding = 0,
                    HorizontalOptions = LayoutOptions.End,
                    Children = {
                        new Frame{
                            Style = (Style)Application.Current.Resources["SwipeAdPositionFrame"],
                            Margin = new Thickness(0, 10, 20, 0),
                            VerticalOptions = LayoutOptions.End,
                            Content = positionLabel,
                        }
                    }
                };
                Grid.SetRow(positionStack, 0);
                // Column 1 is the right half, because the two column definitions keep the default
                // star width and split the width evenly.
                Grid.SetColumn(positionStack, 1);

                var titleLabel = new Label
                {
                    Style = (Style)Application.Current.Resources["SwipeAdHeadline"],
                };
                titleLabel.SetBinding(Label.TextProperty, new Binding("Title"));

                var textLabel = new Label();
                textLabel.SetBinding(Label.TextProperty, new Binding("Text"));
                textLabel.Style = (Style)Application.Current.Resources["SwipeAdText"];

                // The outer frame has no corner radius and no shadow, so cards sit flush against
                // each other when placed side by side.
                return new Frame { Margin = 0d, 
                Padding = 0d,
                CornerRadius = 0,
                 HasShadow = false,
                 BackgroundColor = (Color)Application.Current.Resources["SwipeAdPrimaryColor1"],
                     Content = new StackLayout {
                        Padding = 0d,
                        Children = {
                            new Grid
                            {
                                 // Setting every margin, padding and spacing to zero makes the
                                 // grid follow the image size exactly.
                                 Margin = 0d,
                                Padding = 0d,
                                ColumnSpacing = 0d,
                                RowSpacing = 0d,
                                RowDefinitions =
                                {
                                    imageRow,
                                },
                                ColumnDefinitions =
                                {
                                    new ColumnDefinition{ },
                                    new ColumnDefinition{ }
                                },
                                Children =
                                {
                                    image,
                                    badgeStack,
                                    positionStack,
                                }
                            },
                            new Frame{
                                Margin=new Thickness(0),
                                Padding=new Thickness(0),
                                CornerRadius = 0,
                                HasShadow = false,
                                 BackgroundColor = (Color)Application.Current.Resources["SwipeAdPrimaryColor1"],
                                  Content = new StackLayout {
                                    Padding=new Thickness(20,5),
                                    Children={
                                        titleLabel,
                                        textLabel,
                                    }
                                  }
                            }
                        }
                    }
                };
            }).CreateContent();
        }
        }
    }
}
