namespace SelviMex.Models
{
    /// <summary>
    /// A card of the swipe-ad carousel; one with a ButtonUrl shows a button that opens it.
    /// </summary>
    public class SwipeAdItem
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public string Text { get; set; }
        public string Badge { get; set; }
        public bool HasBadge { get; set; }
        public int Position { get; set; }
        public string ButtonTitle { get; set; }
        public string ButtonUrl { get; set; }
        public int CampaignId { get; set; }
        public string CampaignTitle { get; set; }
        public ImageSet Image { get; set; }
    }
}
