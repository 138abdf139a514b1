// Stand-in for FFImageLoading.Svg.Forms' SvgCachedImage: a CachedImage whose source is an SVG picture.
using FFImageLoading.Forms;

namespace FFImageLoading.Svg.Forms
{
    /// <summary>
    /// The app's logo view; its Source is given as "resource://SelviMex.Resources.Images.ahlogo.svg"
    /// and converts as CachedImage's does. Drawing the SVG is the renderer's part.
    /// </summary>
    public class SvgCachedImage : CachedImage
    {
    }
}
