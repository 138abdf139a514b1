using SelviMex.ViewModels;
using Xamarin.Forms;

namespace SelviMex.Views
{
    public partial class HomePage : ContentPage
    {
        public HomePage()
        {
            InitializeComponent();
            // BindingContext is created by the XAML, so this cast works only after
            // InitializeComponent; reading it earlier would give null.
            var viewModel = (ViewModels.HomePageViewModel)this.BindingContext;
            // Lets the view model scroll the page animated without holding a reference to the
            // ScrollView.
            viewModel.ScrollContent = (sender, e) => Scroll.ScrollToAsync(e.ScrollX, e.ScrollY, true);
            viewModel.GetScroll = () => Scroll.ScrollY;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            var vm = ((HomePageViewModel)BindingContext);
            // Paired with the pause in OnDisappearing, so tab animations run only while the page
            // is shown.
            vm.ResumeTabAnimationCommand.Execute(null);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            var vm = ((HomePageViewModel)BindingContext);
            vm.PauseTabAnimationCommand.Execute(null);
        }
    }
}
