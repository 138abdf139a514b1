// Stand-in for Xamarin.CommunityToolkit's ShadowEffect: the shadow colour and vertical offset kept on a view.
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.Effects
{
    /// <summary>
    /// Attached properties that a renderer reads to draw a shadow under the view; the home page
    /// sets them on the swipe-ad block.
    /// </summary>
    public static class ShadowEffect
    {
        public static readonly BindableProperty ColorProperty =
            BindableProperty.CreateAttached("Color", typeof(Color), typeof(ShadowEffect), Color.Default);

        public static readonly BindableProperty OffsetYProperty =
            BindableProperty.CreateAttached("OffsetY", typeof(double), typeof(ShadowEffect), 0d);
    }
}
