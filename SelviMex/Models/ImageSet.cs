namespace SelviMex.Models
{
    /// <summary>
    /// The image sizes of a slider item, swipe ad or paragraph, read as Image.Thumb750x422Src
    /// and Image.Thumb1170x2532Src.
    /// </summary>
    public class ImageSet
    {
        public string Thumb750x422Src { get; set; }
        public string Thumb1170x2532Src { get; set; }
    }
}
