namespace ralnelia.Models
{
    /// <summary>
    /// A new comment on an update or on a master challenge.
    /// </summary>
    public class CommentItem
    {
        public long PersonUpdateId { get; set; }

        public long MasterChallengeId { get; set; }

        public string UserId { get; set; }

        public string Comment { get; set; }
    }
}
