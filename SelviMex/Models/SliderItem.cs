using System.Collections.Generic;

namespace SelviMex.Models
{
    /// <summary>
    /// A slide of the home carousel; one with a LinkUrl opens the browser, the others their own page.
    /// </summary>
    public class SliderItem
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public string Kicker { get; set; }
        public bool HasKicker { get; set; }
        public string Teaser { get; set; }
        public string Caption { get; set; }
        public string LinkUrl { get; set; }
        public ImageSet Image { get; set; }
        public List<ArticleParagraph> Paragraphs { get; set; } = new List<ArticleParagraph>();
    }
}
