using System.Collections.Generic;

namespace SelviMex.Models
{
    /// <summary>
    /// A picture gallery; the teaser shows ImageUrl after Settings.ImageDetailBaseUrl.
    /// </summary>
    public class Gallery
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public string ImageUrl { get; set; }
        public string Weburl { get; set; }
        public List<GalleryElement> GalleryElements { get; set; } = new List<GalleryElement>();
    }
}
