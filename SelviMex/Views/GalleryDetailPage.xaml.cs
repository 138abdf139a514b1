/*
 * Shows one gallery, chosen by the "id" query parameter, as a slideshow the user steps through
 * with wrap-around Back and Forward handlers. OnAppearing fetches the gallery, copies its elements
 * into GalleryElements and sets maxPosition. Slide_Forward and Slide_Back then move Position
 * between 0 and maxPosition. The page is its own binding context and raises OnPropertyChanged for
 * Gallery and Position, so bindings follow them. The share handler sends the gallery's web link.
 */
using System;
using System.Collections.ObjectModel;
using SelviMex.Models;
using SelviMex.Services;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace SelviMex.Views
{
    [QueryProperty(nameof(GalleryId), "id")]
    public partial class GalleryDetailPage : ContentPage
    {
        /// <summary>
        /// Index of the element currently shown.
        /// </summary>
        private int position;
        /// <summary>
        /// Last valid index; it stays 0 until a gallery has loaded.
        /// </summary>
        private int maxPosition;

        public ObservableCollection<GalleryElement> GalleryElements { get; set; } = new ObservableCollection<GalleryElement>();
        public string GalleryId { get; set; }

        public GalleryDetailPage()
        {
            InitializeComponent();
            // Bindings on this page resolve against the page's own properties.
            BindingContext = this;
        }

        Gallery gallery;
        public Gallery Gallery
        {
            get => gallery;
            set
            {
                if (gallery == value)
                    return;
                gallery = value;
                OnPropertyChanged(nameof(Gallery));
            }
        }

        public int Position
        {
            get => position;
            set
            {
                if (position == value)
                    return;
                position = value;
                OnPropertyChanged(nameof(Position));
            }
        }

        public void Close_Modal(System.Object sender, System.EventArgs e)
        {
            Shell.Current.GoToAsync("..");
        }

        public void Slide_Forward(System.Object sender, System.EventArgs e)
        {
            // Wraps past the end: with 3 elements maxPosition is 2, so going forward from 2
            // returns to 0.
            if (Position + 1 > maxPosition)
            {
                Position = 0;
            }
            else
            {
                Position += 1;
            }
        }

        public void Slide_Back(System.Object sender, System.EventArgs e)
        {
            // Wraps before the start: going back from 0 jumps to maxPosition.
            if (Position - 1 < 0)
            {
                Position = maxPosition;
            }
            else
            {
                Position -= 1;
            }
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            int.TryParse(GalleryId, out int id);

            // Runs on every appearance, so returning to the page reloads the gallery; an
            // unparsable id leaves id at 0 and that is what gets requested. A failed request or an
            // unknown id leaves the page empty.
            try
            {
                Gallery = await RestApiArticleService.GetGallery(id);
            }
            catch (Exception)
            {
                Console.WriteLine("Failed to load gallery.");
            }
            // If a reload fails after an earlier success, Gallery still holds the earlier gallery,
            // so this check passes and its elements are rebuilt.
            if (Gallery == null)
                return;

            // The ?. skips logging when no analytics service is registered.
            DependencyService.Get<IFirebaseAnalyticsService>()?.LogScreenView(Gallery.Title, "GalleryDetail");

            // Cleared first so each reload replaces the elements rather than appending duplicates.
            GalleryElements.Clear();
            foreach (var galleryElement in Gallery.GalleryElements)
            {
                GalleryElements.Add(galleryElement);
            }

            // For example, 5 elements give indexes 0 to 4, so maxPosition is 4.
            maxPosition = GalleryElements.Count - 1;
        }

        public async void Share_Button_Clicked(System.Object sender, System.EventArgs e)
        {
            // Nothing to share until the gallery has loaded.
            if (Gallery == null)
                return;

            var request = new ShareTextRequest
            {
                Uri = Gallery.Weburl,
                Title = "Share Web Link"
            };

            await Share.RequestAsync(request);
        }
    }
}
