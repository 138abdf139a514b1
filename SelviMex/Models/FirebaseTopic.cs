using SQLite;

namespace SelviMex.Models
{
    /// <summary>
    /// A push topic the device is subscribed to.
    /// </summary>
    public class FirebaseTopic
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public string Title { get; set; }
    }
}
