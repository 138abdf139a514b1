/*
 * A Xamarin.Forms content view whose XAML layout is compiled at build time and loaded on
 * construction.
 */
using SelviMex.Services;
using SelviMex.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SelviMex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ResultViewArticle : ContentView
    {
        public ResultViewArticle()
        {
            // Named XAML elements stay null until this call builds them.
            InitializeComponent();
        }
    }
}
