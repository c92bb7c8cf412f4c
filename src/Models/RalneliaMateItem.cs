/*
 * Summary of another player for a list, with a flag that says whether they are followed.
 */
namespace ralnelia.Models
{
    /// <summary>
    /// Another player, as listed among tmBallers.
    /// </summary>
    public class RalneliaMateItem
    {
        public string UserId { get; set; }

        public string MateUserId { get; set; }

        public string FullName { get; set; }

        public string Position { get; set; }

        public string PlayingStatus { get; set; }

        public string AvatarUrl { get; set; }

        /// <summary>
        /// A plain settable flag, so a list can update it on the device after a follow.
        /// </summary>
        public bool IsFollowing { get; set; }
    }
}
