/*
 * Picks the display template for each article paragraph from its block type string, so one list
 * can mix text, image, coloured box, HTML, video and gallery blocks. The six templates are set as
 * properties before the list asks for templates.
 */
using SelviMex.Models;
using Xamarin.Forms;

namespace SelviMex.Services
{
    public class ArticleParagraphDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate ParaTextTemplate { get; set; }
        public DataTemplate ParaImageTemplate { get; set; }
        public DataTemplate ParaColoredBoxTemplate { get; set; }
        public DataTemplate ParaHTMLTemplate{ get; set; }
        public DataTemplate ParaVideoTemplate{ get; set; }
        public DataTemplate ParaGalleryTemplate{ get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // The cast throws if the list holds anything other than ArticleParagraph items, and a
            // null item fails on reading Type.
            var paragraph = (ArticleParagraph)item;
            string type = paragraph.Type;
            switch (type)
            {
                case "block_image":
                    return this.ParaImageTemplate;
                case "block_colored_box":
                    return this.ParaColoredBoxTemplate;
                case "block_html":
                    return this.ParaHTMLTemplate;
                case "block_video":
                    return this.ParaVideoTemplate;
                case "block_gallery":
                    return this.ParaGalleryTemplate;
                case "block_heading":
                    return this.ParaTextTemplate;
                case "block_text":
                    return this.ParaTextTemplate;
                // Headings, plain text, unknown types and a null Type all fall back to the text
                // template.
                default:
                    return this.ParaTextTemplate;
            }
        }
    }

} 
