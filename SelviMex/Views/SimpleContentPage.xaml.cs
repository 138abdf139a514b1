/*
 * Code-behind for a compiled XAML page that builds its layout, then binds it to a new view model.
 */
using SelviMex.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SelviMex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SimpleContentPage : ContentPage
    {
        public SimpleContentPage()
        {
            InitializeComponent();
            // Each page instance creates its own view model, so two pages never share binding
            // state.
            BindingContext = new SimpleContentViewModel();
        }
    }
}
