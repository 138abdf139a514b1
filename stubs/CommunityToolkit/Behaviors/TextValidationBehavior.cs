// Stand-in for Xamarin.CommunityToolkit's TextValidationBehavior: the comment form's non-empty check.
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.Behaviors
{
    /// <summary>
    /// Valid when the text, without leading and trailing white space, has at least MinimumLength
    /// characters; MinimumLength="1" makes a field required.
    /// </summary>
    public class TextValidationBehavior : ValidationBehavior
    {
        public static readonly BindableProperty MinimumLengthProperty =
            BindableProperty.Create(nameof(MinimumLength), typeof(int), typeof(TextValidationBehavior), 0);

        public int MinimumLength
        {
            get => (int)GetValue(MinimumLengthProperty);
            set => SetValue(MinimumLengthProperty, value);
        }

        protected override bool Validate(string text)
        {
            return (text?.Trim().Length ?? 0) >= MinimumLength;
        }
    }
}
