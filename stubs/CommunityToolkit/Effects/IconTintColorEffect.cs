// Stand-in for Xamarin.CommunityToolkit's IconTintColorEffect: the tint colour kept on an icon's owner.
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.Effects
{
    /// <summary>
    /// Attached tint colour that a renderer applies to an icon. It attaches to any BindableObject,
    /// since SliderItemPage sets it on a BackButtonBehavior, which is no view.
    /// </summary>
    public static class IconTintColorEffect
    {
        public static readonly BindableProperty TintColorProperty =
            BindableProperty.CreateAttached("TintColor", typeof(Color), typeof(IconTintColorEffect), Color.Default);

        public static Color GetTintColor(BindableObject bindable) => (Color)bindable.GetValue(TintColorProperty);

        public static void SetTintColor(BindableObject bindable, Color value) => bindable.SetValue(TintColorProperty, value);
    }
}
