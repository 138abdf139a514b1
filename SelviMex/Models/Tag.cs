namespace SelviMex.Models
{
    /// <summary>
    /// An article tag.
    /// </summary>
    public class Tag
    {
        public int Id { get; set; }
        public string Title { get; set; }
    }
}
