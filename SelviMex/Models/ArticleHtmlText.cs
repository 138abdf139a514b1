namespace SelviMex.Models
{
    /// <summary>
    /// One HTML text block of an article or paragraph.
    /// </summary>
    public class ArticleHtmlText
    {
        public string Html { get; set; }
    }
}
