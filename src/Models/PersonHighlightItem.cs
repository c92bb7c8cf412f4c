using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace ralnelia.Models
{
    /// <summary>
    /// A highlight (link, photo or video) and the challenge it may belong to.
    /// </summary>
    public class PersonHighlightItem
    {
        public long Id { get; set; }

        public string AspNetUserId { get; set; }

        public string MateUserId { get; set; }

        public string FullName { get; set; }

        public string HighlightType { get; set; }

        public string HighlightCaption { get; set; }

        public string HighlightLink { get; set; }

        public string MediaType { get; set; }

        public string MediaFileName { get; set; }

        /// <summary>
        /// The picked file's path, or a link, before the upload.
        /// </summary>
        public string MediaObject { get; set; }

        /// <summary>
        /// Opens the file that MediaObject names; the caller disposes the stream. Not sent to
        /// the server.
        /// </summary>
        [JsonIgnore]
        public Stream SourceStream => File.OpenRead(MediaObject);

        public string CommandType { get; set; }

        public long ChallengeId { get; set; }

        public long ChallengerId { get; set; }

        public long MasterChallengeId { get; set; }

        public DateTime CreatedDate { get; set; }

        public int VoteCount { get; set; }

        public int BoostCount { get; set; }

        public List<ChallengerItem> Challengers { get; set; }

        public List<BoosterItem> Boosters { get; set; }
    }
}
