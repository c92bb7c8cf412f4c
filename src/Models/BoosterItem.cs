namespace ralnelia.Models
{
    /// <summary>
    /// A player who boosted a challenge.
    /// </summary>
    public class BoosterItem
    {
        public string AspNetUserId { get; set; }

        public string FullName { get; set; }
    }
}
