namespace SelviMex.Models
{
    /// <summary>
    /// A navigation page such as the imprint; Text is HTML.
    /// </summary>
    public class SimpleContent
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public string Text { get; set; }
    }
}
