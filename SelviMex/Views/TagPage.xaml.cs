using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SelviMex.ViewModels;
using SelviMex.Models;

namespace SelviMex.Views
{
    [QueryProperty(nameof(TagId), "TagId")]
    [QueryProperty(nameof(TagTitle), "TagTitle")]
    public partial class TagPage : ContentPage
    {
        TagViewModel viewModel;
        private Tag tag = null;
        private bool initialized;
        public string TagId { get; set; }
        public string TagTitle { get; set; }
        
        public TagPage()
        {
            InitializeComponent();

            viewModel = new TagViewModel();
            BindingContext = viewModel;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // If TagId is null or not a number, TryParse leaves id at 0, so the tag gets Id 0.
            int.TryParse(TagId, out int id);
            // A new tag is built each time the page appears, but only the one built on the first
            // appearance reaches the view model.
            tag = new Tag { Id = id, Title = TagTitle };
             
            // OnAppearing runs every time the page is shown, so this flag limits Initialize to one
            // call.
            if (!initialized)
            {
                await viewModel.Initialize(tag);
                initialized = true;
            }
        }
    }
}
