// Stand-in for Xamarin.CommunityToolkit's EmailValidationBehavior: the comment form's e-mail check.
using System.Text.RegularExpressions;

namespace Xamarin.CommunityToolkit.Behaviors
{
    /// <summary>
    /// Valid when the text is one address of the form name@domain.tld, with no spaces and a single
    /// '@'; an empty field is invalid.
    /// </summary>
    public class EmailValidationBehavior : ValidationBehavior
    {
        private static readonly Regex EmailPattern = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$");

        protected override bool Validate(string text)
        {
            return text != null && EmailPattern.IsMatch(text);
        }
    }
}
