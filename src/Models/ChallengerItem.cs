namespace ralnelia.Models
{
    /// <summary>
    /// A player who accepted a highlight's challenge, with their entry.
    /// </summary>
    public class ChallengerItem
    {
        public string AspNetUserId { get; set; }

        public string FullName { get; set; }

        public string MediaType { get; set; }

        public string HighlightLink { get; set; }

        public string HighlightCaption { get; set; }

        public bool HasUrlLink { get; set; }
    }
}
