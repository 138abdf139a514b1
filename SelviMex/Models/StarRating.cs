using SQLite;

namespace SelviMex.Models
{
    /// <summary>
    /// An article's rating: Rating is the sum of all stars, NbrRate the number of votes, Average
    /// their quotient. Stored on the device once the reader has rated the article.
    /// </summary>
    public class StarRating
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int ArticleId { get; set; }
        public int Rating { get; set; }
        public double Average { get; set; }
        public int NbrRate { get; set; }
    }
}
