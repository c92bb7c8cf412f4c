namespace ralnelia.Models
{
    /// <summary>
    /// A comment on an update.
    /// </summary>
    public class UpdateFeedCommentItem
    {
        public long PersonUpdateId { get; set; }

        public string CommentedByUserId { get; set; }

        public string Comment { get; set; }
    }
}
