/*
 * Builds the settings page in code, binding each control by property name to a ConfigViewModel. A
 * tappable header shows or hides the topic switches; each switch two-way binds its item's
 * IsToggled and also sends the item to a toggle command. Buttons go home, open legal pages by id,
 * or send a contact email.
 */
using SelviMex.Models;
using SelviMex.ViewModels;
using Xamarin.CommunityToolkit.Behaviors;
using Xamarin.Forms;

namespace SelviMex.Views
{
	public partial class ConfigPage : ContentPage
	{
		private StackLayout NotificationTopics;

		public ConfigPage()
		{
			InitializeComponent();
			// Bindings made in InitializeComponent take their values from this context once it is
			// set.
			BindingContext = new ConfigViewModel();
		}

		private void InitializeComponent()
		{
			this.SetBinding(TitleProperty, nameof(ConfigViewModel.Title));

			var homeButton = new Button { Text = "Home" };
			homeButton.SetBinding(Button.CommandProperty, nameof(ConfigViewModel.NavToHomeCommand));

			var notificationsHeader = new Label { Text = "Benachrichtigungen", FontAttributes = FontAttributes.Bold };
			var headerTap = new TapGestureRecognizer();
			headerTap.SetBinding(TapGestureRecognizer.CommandProperty, nameof(ConfigViewModel.ToogleNotificationsWidgetCommand));
			notificationsHeader.GestureRecognizers.Add(headerTap);

			NotificationTopics = new StackLayout
			{
				Children =
				{
					CreateTopicRow("Top News", nameof(ConfigViewModel.TopNews)),
					CreateTopicRow("Autohandel", nameof(ConfigViewModel.Autohandel)),
					CreateTopicRow("Werkstatt", nameof(ConfigViewModel.Werkstatt)),
					CreateTopicRow("Autohersteller", nameof(ConfigViewModel.Autohersteller)),
					CreateTopicRow("GW-Trends", nameof(ConfigViewModel.GwTrends)),
					CreateTopicRow("Politik", nameof(ConfigViewModel.Politik)),
					CreateTopicRow("Fahrberichte", nameof(ConfigViewModel.Fahrberichte)),
					CreateTopicRow("Schaden-Business", nameof(ConfigViewModel.SchadenBusiness)),
					CreateTopicRow("Steuerluchs", nameof(ConfigViewModel.SteuerLuchs))
				}
			};
			NotificationTopics.SetBinding(IsVisibleProperty, nameof(ConfigViewModel.IsNotificicationTopicsVisible));

			var contactButton = new Button { Text = "Kontakt" };
			contactButton.SetBinding(Button.CommandProperty, nameof(ConfigViewModel.SendContactEmailCommand));

			Content = new ScrollView
			{
				Content = new StackLayout
				{
					Children =
					{
						homeButton, notificationsHeader, NotificationTopics,
						CreateSimpleContentButton("Impressum", nameof(ConfigViewModel.PageIdImpress)),
						CreateSimpleContentButton("AGB", nameof(ConfigViewModel.PageIdGtc)),
						CreateSimpleContentButton("Datenschutz", nameof(ConfigViewModel.PageIdPrivacy)),
						contactButton
					}
				}
			};
		}

		/// <summary>
		/// A button that opens the legal page whose id the view model's pageIdProperty holds.
		/// </summary>
		private static Button CreateSimpleContentButton(string text, string pageIdProperty)
		{
			var button = new Button { Text = text };
			button.SetBinding(Button.CommandProperty, nameof(ConfigViewModel.NavToSimpleContentCommand));
			button.SetBinding(Button.CommandParameterProperty, pageIdProperty);
			return button;
		}

		private static View CreateTopicRow(string text, string itemProperty)
		{
			var topicSwitch = new Switch();
			// For TopNews the binding path is "TopNews.IsToggled".
			topicSwitch.SetBinding(Switch.IsToggledProperty, $"{itemProperty}.{nameof(NotificationConfigItem.IsToggled)}", BindingMode.TwoWay);

			var toggledBehavior = new EventToCommandBehavior { EventName = nameof(Switch.Toggled) };
			toggledBehavior.SetBinding(EventToCommandBehavior.CommandProperty, nameof(ConfigViewModel.ToggledConfigSwitchCommand));
			// Passing the item itself tells the command which topic changed.
			toggledBehavior.SetBinding(EventToCommandBehavior.CommandParameterProperty, itemProperty);
			topicSwitch.Behaviors.Add(toggledBehavior);

			return new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				Children =
				{
					new Label { Text = text, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.FillAndExpand },
					topicSwitch
				}
			};
		}
	}
}
