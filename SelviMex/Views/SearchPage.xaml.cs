using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SelviMex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SearchPage : ContentPage
    {
        /// <summary>
        /// The Suche tab; its SearchViewModel is created in the XAML.
        /// </summary>
        public SearchPage()
        {
            InitializeComponent();
        }
    }
}
