// Stand-in for Xam.Plugin.HtmlLabel's HtmlLabel: a Label that shows its Text as HTML.
using Xamarin.Forms;

namespace LabelHtml.Forms.Plugin.Abstractions
{
    /// <summary>
    /// The article body's text blocks; callers set Label's own members (Text with HTML markup,
    /// TextType, fonts, colours), which a renderer draws as formatted text.
    /// </summary>
    public class HtmlLabel : Label
    {
    }
}
