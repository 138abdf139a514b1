/*
 * Builds one slider item's view in code. A DataTemplate factory stacks a cached image, a dark
 * translucent overlay and a bottom-aligned kicker flag and headline into one grid cell, each bound
 * to the item's properties, and wraps them in a tappable frame. root must be set before
 * LoadDataTemplate runs, because styles and the tap command's source are taken from it.
 */
using System;
using FFImageLoading.Forms;
using Xamarin.Forms;

namespace SelviMex.Views
{
	public partial class HomePage : ContentPage
	{
		# region LoadDataTemplate

		sealed class SliderItemTemplateLoader
		{
			internal object[] parentValues;
			internal HomePage root;

		internal object LoadDataTemplate()
		{
			// CreateContent runs the factory at once, so the caller gets a new Frame view rather
			// than the template itself.
			return new DataTemplate(() =>
			{
				// The grid has one 389-unit row, and every child goes in row 0, so children
				// overlap and later ones draw over earlier ones.
				Grid teaserGrid = new Grid()
				{
					Margin = 0, Padding = new Thickness(0),
					ColumnSpacing = 0, RowSpacing = 0,
					RowDefinitions =
					{
						new RowDefinition() {Height = new GridLength(389)}
					}
				};

				CachedImage teaserImage = new CachedImage()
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
				Grid.SetRow(teaserImage, 0);
				// The source path reaches into the item's nested Image object.
				teaserImage.SetBinding(CachedImage.SourceProperty, new Binding("Image.Thumb750x422Src"));
				teaserGrid.Children.Add(teaserImage);

				// Added after the image, this 30%-opaque near-black box sits over it beneath the
				// text.
				BoxView shade = new BoxView
				{
					Color = new Color(0.031372550874948502, 0.027450980618596077, 0.027450980618596077, 1),
					Opacity = 0.3
				};
				Grid.SetRow(shade, 0);
				Grid.SetColumn(shade, 0);
				teaserGrid.Children.Add(shade);

				StackLayout titleContainer = new StackLayout
				{
					VerticalOptions = LayoutOptions.End,
					Padding = new Thickness(0, 0, 0, 50)
				};
				Grid.SetRow(titleContainer, 0);

				Label advertorialLabel = new Label() {Style = root.FindStyle("ArticleTeaserAdvertorialLabel")};
				advertorialLabel.SetBinding(Label.TextProperty, new Binding("Kicker"));

				Frame advertorialFlag = new Frame
				{
					Style = root.FindStyle("ArticleTeaserAdvertorialFrame"),
					HorizontalOptions = LayoutOptions.Start,
					Margin = new Thickness(20, 10),
					Triggers =
					{
						new DataTrigger(typeof(Frame))
						{
							// The trigger only ever sets IsVisible to true, so hiding the flag
							// depends on the frame's default or style value.
							Binding = new Binding("HasKicker"),
							Value = "true",
							Setters = {new Setter() {Property = IsVisibleProperty, Value = true }}
						}
					},
					Content = advertorialLabel
				};
				titleContainer.Children.Add(advertorialFlag);

				StackLayout firstSubGridContainer = new StackLayout
				{
					Padding = new Thickness(20, 5, 20, 5),
				};

				Label teaserHeadline = new Label()
				{ 
					Style = root.FindStyle("TeaserHeadline"),
					TextColor = Color.White
				};
				teaserHeadline.SetBinding(Label.TextProperty, new Binding("Title"));
				firstSubGridContainer.Children.Add(teaserHeadline);

				titleContainer.Children.Add(firstSubGridContainer);
				teaserGrid.Children.Add(titleContainer);

				TapGestureRecognizer tapGesture = new TapGestureRecognizer();
				// The command is read from the cv element's binding context, not the item's, while
				// "." passes the item itself as the parameter.
				tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.NavToSliderItemCommand", source: root.cv));
				tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));

				StackLayout containerControl = new StackLayout
				{
					Padding = new Thickness(0),
					GestureRecognizers = {tapGesture}
				};

				containerControl.Children.Add(teaserGrid);

				Frame templateFrame = new Frame
				{
					Margin = new Thickness(0),
					Padding = new Thickness(0),
					CornerRadius = 0,
					HasShadow = false,
					Content = containerControl
				};
				return templateFrame;
			}).CreateContent();
		}
		}

		/// <summary>
		/// Page resources are checked before the application's, so a page entry with the same key
		/// wins. A value under the key that is not a Style makes the cast throw. A missing key
		/// returns null.
		/// </summary>
		private Style FindStyle(string key)
		{
			if (Resources != null && Resources.TryGetValue(key, out object pageValue))
				return (Style)pageValue;
			if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out object appValue))
				return (Style)appValue;
			return null;
		}

		#endregion
	}
}
