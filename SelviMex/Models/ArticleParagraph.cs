using System.Collections.Generic;

namespace SelviMex.Models
{
    /// <summary>
    /// A body block of an article or slider item; Type (block_text, block_html, block_image,
    /// block_gallery, block_colored_box, block_downloads, block_portrait, ...) decides which
    /// fields are read.
    /// </summary>
    public class ArticleParagraph
    {
        public string Type { get; set; }
        public string Title { get; set; }
        public List<ArticleHtmlText> Text { get; set; }
        public string TextHtml { get; set; }
        public string ImageUrl { get; set; }
        public ImageSet Image { get; set; }
        public string Caption { get; set; }
        public Gallery Gallery { get; set; }
        public List<Download> Downloads { get; set; } = new List<Download>();
    }
}
