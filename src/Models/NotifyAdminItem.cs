namespace ralnelia.Models
{
    /// <summary>
    /// A report of inappropriate content for the admin.
    /// </summary>
    public class NotifyAdminItem
    {
        public string AspNetUserId { get; set; }

        public long HighlightId { get; set; }

        public string ReportedUserId { get; set; }

        public string UrlLink { get; set; }
    }
}
