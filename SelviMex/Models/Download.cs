namespace SelviMex.Models
{
    /// <summary>
    /// A file offered for download; FileSize may hold "&amp;nbsp;".
    /// </summary>
    public class Download
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public string FileUrl { get; set; }
        public string FileSize { get; set; }
        public string FileMime { get; set; }
    }
}
