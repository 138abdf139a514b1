namespace SelviMex.Models
{
    /// <summary>
    /// An article section with its server id.
    /// </summary>
    public class ArticleRubric
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public string ConfigTitle { get; set; }
    }
}
