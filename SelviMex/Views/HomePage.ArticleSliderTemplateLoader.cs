/*
 * Builds the visual tree for one item of the home page's article slider: a full-width image, a
 * dark overlay, a gallery badge and a text block, all stacked in a single grid cell so each later
 * child is drawn over the earlier ones. Item fields (ImageUrl, HasGallery, OnlineDate, HasTag,
 * TagTitle, Type, Kicker, Title) reach the views through bindings against the item's
 * BindingContext. Taps are routed through CreateTapRecognizer, whose commands come from the object
 * in cv and whose parameter is the tapped item. Bound lets bindings be attached inside object and
 * collection initializers, which keeps the whole tree as one expression.
 */
using System;
using Xamarin.Forms;

namespace SelviMex.Views
{
    public partial class HomePage : ContentPage
    {
        /// <summary>
        /// Nested in HomePage so it can call the page's private CreateTapRecognizer and the static
        /// Bound helper; root must be assigned before LoadDataTemplate runs.
        /// </summary>
        sealed class ArticleSliderTemplateLoader
        {
            internal object[] parentValues;
            /// <summary>
            /// Page whose CreateTapRecognizer is called for every tappable element; if it is null,
            /// building the template throws a NullReferenceException at the first tap recognizer.
            /// </summary>
            internal HomePage root;

        /// <summary>
        /// Wraps the builder in a DataTemplate and calls CreateContent at once, so each call
        /// returns a newly built Frame rather than a template. No instance is shared between
        /// slides.
        /// </summary>
        internal object LoadDataTemplate() => new DataTemplate(
            () =>
            {
                // Margin, padding, corner radius and shadow are all zeroed so the slide fills its
                // slot edge to edge.
                Frame frame = new Frame
                {
                    Margin = 0,
                    Padding = 0,
                    CornerRadius = 0,
                    HasShadow = false,
                    Content = new Grid
                    {
                        Margin = 0,
                        Padding = 0,
                        ColumnSpacing = 0,
                        RowSpacing = 0,
                        RowDefinitions =
                        {
                            new RowDefinition() { Height = 389 }
                        },
                        GestureRecognizers = {
                            root.CreateTapRecognizer("BindingContext.NavToDetailCommand")
                        },
                        Children =
                        {
                            {
                                Bound(new FFImageLoading.Forms.CachedImage()
                                {
                                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                                    VerticalOptions = LayoutOptions.CenterAndExpand,
                                    CacheDuration = TimeSpan.FromDays(30),
                                    DownsampleToViewSize = true,
                                    Aspect = Aspect.AspectFill,
                                    WidthRequest = 690,
                                    HeightRequest = 389,
                                    BitmapOptimizations = true
                                }, FFImageLoading.Forms.CachedImage.SourceProperty, new Binding("ImageUrl")),
                                0, 0
                            },
                            {
                                new BoxView()
                                {
                                    // Color takes components as fractions from 0 to 1, so 8/255 is
                                    // about 0.031: a near-black overlay. At opacity 0.3 it darkens
                                    // the photo so the white text on top stays readable.
                                    Color = new Color(8.0 / 255.0, 7.0 / 255.0, 7.0 / 255.0, 1),
                                    Opacity = 0.3
                                },
                                0, 0
                            },
                            {
                                new StackLayout()
                                {
                                    // Styles and icons come from the application's resource
                                    // dictionary by key and are cast directly; a missing key makes
                                    // the lookup throw while the slide is being built.
                                    Style = (Style) Application.Current.Resources["ImageIconBadge"],
                                    Triggers =
                                    {
                                        new DataTrigger(typeof(StackLayout))
                                        {
                                            // Hides the camera badge when the item's HasGallery
                                            // matches "0"; for any other value the badge keeps the
                                            // visibility its style gives it.
                                            Binding = new Binding("HasGallery"),
                                            Value = "0",
                                            Setters =
                                            {
                                                new Setter
                                                {
                                                    // Only IsVisible is changed, so the badge's layout
                                                    // slot is released while it is hidden.
                                                    Property = VisualElement.IsVisibleProperty,
                                                    Value = false
                                                }
                                            }
                                        }
                                    },
                                    Children =
                                    {
                                        new Image()
                                        {
                                            // The camera icon is read from resources and cast to
                                            // ImageSource, so that resource must hold an
                                            // ImageSource.
                                            Source = (ImageSource) Application.Current.Resources["IconBadgeCamera"]
                                        },
                                        new Label()
                                        {
                                            Text = "Bildergalerie",
                                            Style = (Style) Application.Current.Resources["ImageIconBadgeLabel"]
                                        }
                                    }
                                },
                                0, 0
                            },
                            {
                                new StackLayout()
                                {
                                    // The 50-unit bottom padding lifts the date, tag and headline
                                    // block above the slide's lower edge, and End alignment pins
                                    // the block to the bottom of the 389-unit row.
                                    Padding = new Thickness(0, 0, 0, 50),
                                    VerticalOptions = LayoutOptions.End,
                                    Children =
                                    {
                                        new StackLayout()
                                        {
                                            // Date, tag link and ad marker sit side by side in one
                                            // horizontal row above the headline.
                                            Orientation = StackOrientation.Horizontal,
                                            Padding = new Thickness(20, 10),
                                            Children =
                                            {
                                                new Label()
                                                {
                                                    // The date is bound through a span with the format
                                                    // dd.MM.yyyy, giving a two-digit day, a two-digit
                                                    // month and a four-digit year separated by dots.
                                                    Style = (Style) Application.Current.Resources["TeaserFontLight"],
                                                    VerticalTextAlignment = TextAlignment.Center,
                                                    TextColor = Color.White,
                                                    FormattedText = new FormattedString
                                                    {
                                                        Spans = {
                                                            Bound(new Span(), Span.TextProperty, new Binding("OnlineDate", stringFormat: "{0:dd.MM.yyyy}")),
                                                        }
                                                    }
                                                },
                                                new Label()
                                                {
                                                    Style = (Style) Application.Current.Resources["TeaserFontLightLink"],
                                                    VerticalTextAlignment = TextAlignment.Center,
                                                    TextColor = Color.White,
                                                    Padding = new Thickness(10, 0),
                                                    Triggers =
                                                    {
                                                        new DataTrigger(typeof(Label))
                                                        {
                                                            // The tag link is hidden when HasTag matches the
                                                            // string "false"; in every other case it shows.
                                                            Binding = new Binding("HasTag"),
                                                            Value = "false",
                                                            Setters =
                                                            {
                                                                new Setter
                                                                {
                                                                    // The tag label carries its own NavToTagCommand
                                                                    // recognizer, separate from the detail-navigation
                                                                    // recognizers on the grid and the headline.
                                                                    Property = VisualElement.IsVisibleProperty,
                                                                    Value = false
                                                                }
                                                            }
                                                        }
                                                    },
                                                    GestureRecognizers = {
                                                        root.CreateTapRecognizer("BindingContext.NavToTagCommand")
                                                    },
                                                    FormattedText = new FormattedString
                                                    {
                                                        Spans = {
                                                            new Span
                                                            {
                                                                // The literal "#" and the bound TagTitle are
                                                                // separate underlined spans, so a tag titled "News"
                                                                // is shown as "#News".
                                                                Text = "#",
                                                                TextDecorations = TextDecorations.Underline
                                                            },
                                                            Bound(new Span
                                                            {
                                                                TextDecorations = TextDecorations.Underline
                                                            }, Span.TextProperty, new Binding("TagTitle")),
                                                        }
                                                    }
                                                },
                                                new Frame()
                                                {
                                                    Style = (Style) Application.Current.Resources["ArticleTeaserAdvertorialFrame"],
                                                    Triggers =
                                                    {
                                                        new DataTrigger(typeof(Frame))
                                                        {
                                                            // The trigger only ever sets IsVisible to true, when
                                                            // Type equals "advArticle"; for any other type the
                                                            // frame keeps whatever visibility the
                                                            // ArticleTeaserAdvertorialFrame style gives it.
                                                            Binding = new Binding("Type"),
                                                            Value = "advArticle",
                                                            Setters =
                                                            {
                                                                new Setter
                                                                {
                                                                    // When the trigger applies, the "Anzeige" label
                                                                    // inside the frame becomes visible together with the
                                                                    // frame.
                                                                    Property = VisualElement.IsVisibleProperty,
                                                                    Value = true
                                                                }
                                                            }
                                                        }
                                                    },
                                                    Content = new Label()
                                                    {
                                                        Style = (Style) Application.Current.Resources["ArticleTeaserAdvertorialLabel"],
                                                        Text = "Anzeige"
                                                    }
                                                }
                                            }
                                        },
                                        new StackLayout()
                                        {
                                            Padding = new Thickness(20, 5, 20, 5),
                                            GestureRecognizers = {
                                                root.CreateTapRecognizer("BindingContext.NavToDetailCommand")
                                            },
                                            Children =
                                            {
                                                new Label()
                                                {
                                                    // The headline joins Kicker, a fixed ": " span and
                                                    // Title, so kicker "Sport" with title "Final" reads
                                                    // "Sport: Final"; an empty Kicker still leaves the
                                                    // separator in front of the title.
                                                    Style = (Style) Application.Current.Resources["TeaserHeadline"],
                                                    TextColor = Color.White,
                                                    FormattedText = new FormattedString
                                                    {
                                                        Spans = {
                                                            Bound(new Span(), Span.TextProperty, new Binding("Kicker")),
                                                            new Span { Text = ": " },
                                                            Bound(new Span(), Span.TextProperty, new Binding("Title")),
                                                        }
                                                    },
                                                }
                                            }
                                        }
                                    }
                                },
                                0, 0
                            }
                        }
                    }
                };
                // The frame is the root of the created content and is what LoadDataTemplate
                // returns.
                return frame;
            }).CreateContent();
        }

        /// <summary>
        /// Builds a recognizer whose Command is read from commandPath relative to the object in cv,
        /// so paths such as "BindingContext.NavToDetailCommand" reach that object's binding context
        /// rather than the slide item. The CommandParameter binding has no source, so it resolves
        /// against the recognizer's own BindingContext, which it takes from the view it is attached
        /// to. The command therefore receives the tapped item. Each call returns a new recognizer,
        /// because a recognizer instance belongs to one view.
        /// </summary>
        private TapGestureRecognizer CreateTapRecognizer(string commandPath)
        {
            var tap = new TapGestureRecognizer();
            // Setting the source explicitly is what lets the command binding escape the item's
            // BindingContext; without it the path would be looked up on the item itself.
            tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding(commandPath, source: cv));
            // The path "." binds to the whole current BindingContext, which here is the item, not
            // one of its properties.
            tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            return tap;
        }

        /// <summary>
        /// Attaches the binding and returns the same target, so a view can be bound inline inside
        /// an initializer, where a separate SetBinding statement cannot be written. The
        /// where-clause limits it to BindableObject, the type that defines SetBinding.
        /// </summary>
        private static T Bound<T>(T target, BindableProperty property, BindingBase binding) where T : BindableObject
        {
            target.SetBinding(property, binding);
            return target;
        }
    }
}
