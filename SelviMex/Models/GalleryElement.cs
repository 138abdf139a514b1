namespace SelviMex.Models
{
    /// <summary>
    /// One picture of a gallery.
    /// </summary>
    public class GalleryElement
    {
        public string ImageUrl { get; set; }
        public string Caption { get; set; }
    }
}
