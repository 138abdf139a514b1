/*
 * Reusable Xamarin.Forms view whose layout comes from its compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SelviMex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ArticlelTeaser : ContentView
    {
        public ArticlelTeaser()
        {
            // Builds the XAML-declared children; without it the view stays empty.
            InitializeComponent();
        }
    }
}
