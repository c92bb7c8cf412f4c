/*
 * Profile data of one player, with a display name computed from the first and last names.
 */
namespace ralnelia.Models
{
    /// <summary>
    /// A player's profile.
    /// </summary>
    public class PersonItem
    {
        public string UserId { get; set; }

        public string AspNetUserId { get; set; }

        public string UserType { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        /// <summary>
        /// First and last name, for display.
        /// </summary>
        public string FullName => $"{FirstName} {LastName}".Trim();

        public string Email { get; set; }

        public string Position { get; set; }

        public string PlayingStatus { get; set; }

        public string Location { get; set; }

        /// <summary>
        /// Height and Weight are plain strings, so no unit or range is enforced here.
        /// </summary>
        public string Height { get; set; }

        public string Weight { get; set; }

        public string JerseyNo { get; set; }

        /// <summary>
        /// An int that holds only the year; an absent value reads as 0.
        /// </summary>
        public int BirthYear { get; set; }

        public string MentorType { get; set; }

        /// <summary>
        /// AvatarUrl and CardImageUrl are addresses of images kept elsewhere, not image data.
        /// </summary>
        public string AvatarUrl { get; set; }

        public string CardImageUrl { get; set; }

        public string GameStyle1 { get; set; }

        public string GameStyle2 { get; set; }

        public string FavoritePlay1 { get; set; }

        public string FavoritePlay2 { get; set; }

        public string PreferredRoleInCourt1 { get; set; }

        public string PreferredRoleInCourt2 { get; set; }
    }
}
