using System;

namespace SelviMex.Models
{
    /// <summary>
    /// A reader comment; posted with ArticleId, Author, Email and Text.
    /// </summary>
    public class Comment
    {
        public int ArticleId { get; set; }
        public string Author { get; set; }
        public string Email { get; set; }
        public string Text { get; set; }
        public DateTime OnlineDate { get; set; }
    }
}
