/*
 * Creates the page and builds its layout from XAML.
 */
using SelviMex.DataTemplateSelectors;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

namespace SelviMex.Views
{
	public partial class AltHomepage : ContentPage
	{
		public AltHomepage ()
		{
			// Named XAML controls stay null until this call runs.
			InitializeComponent ();
		}
	}
}
