using System;
using SQLite;

namespace SelviMex.Models
{
    /// <summary>
    /// An article stored as favourite on the device.
    /// </summary>
    public class Favorite
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int ArticleId { get; set; }
        public string Title { get; set; }
        public string NavigationTitle { get; set; }
        public DateTime OnlineDate { get; set; }
        public string ImageUrl { get; set; }
        public DateTime CreatedAt { get; set; }
    }
}
