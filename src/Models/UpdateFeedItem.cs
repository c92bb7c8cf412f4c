/*
 * A feed entry: who posted, the message, an optional media link, ids of a related highlight or
 * challenge, and counters.
 */
using System;

namespace ralnelia.Models
{
    /// <summary>
    /// One entry of the updates feed.
    /// </summary>
    public class UpdateFeedItem
    {
        public long Id { get; set; }

        public string AspNetUserId { get; set; }

        public string FullName { get; set; }

        public string AvatarUrl { get; set; }

        public string UpdateType { get; set; }

        public string Message { get; set; }

        public DateTime CreatedDate { get; set; }

        public string MediaType { get; set; }

        public string UrlLink { get; set; }

        public bool HasUrlLink { get; set; }

        public string OtherComment { get; set; }

        public long PersonHighlightId { get; set; }

        public long ChallengeId { get; set; }

        public long ChallengerId { get; set; }

        public long MasterChallengeId { get; set; }

        /// <summary>
        /// Kept on the device only, not by the server.
        /// </summary>
        public bool IsVotedLink1 { get; set; }

        /// <summary>
        /// These counts come from the server; a local vote sets IsVotedLink1, but nothing here
        /// changes VoteCount.
        /// </summary>
        public int VoteCount { get; set; }

        public int BoostCount { get; set; }

        public int CommentCount { get; set; }
    }
}
