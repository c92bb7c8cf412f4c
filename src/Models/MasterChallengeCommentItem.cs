namespace ralnelia.Models
{
    /// <summary>
    /// A comment on a master challenge.
    /// </summary>
    public class MasterChallengeCommentItem
    {
        public long MasterChallengeID { get; set; }

        public string CommentedByUserId { get; set; }

        public string Comment { get; set; }
    }
}
