/*
 * String keys naming update categories. Other code compares against these exact spellings.
 */
namespace ralnelia.Helper
{
    public static class UpdateTypeConstant
    {
        /// <summary>
        /// ALL is written entirely in capitals, while every other value is PascalCase, so
        /// case-sensitive comparisons must use these constants exactly.
        /// </summary>
        public const string ALL = "ALL";
        public const string HIGHLIGHTS = "Highlights";
        public const string FOLLOWUNFOLLOW = "FollowUnfollow";
        public const string PROFILE = "Profile";
        public const string RATINGS = "Ratings";
        public const string PLAYERCOMPARISON = "PlayerComparison";
        public const string DRILLS = "Drills";
        public const string BALLINGEXPERIENCE = "BallingExperience";
        public const string CHALLENGES = "Challenges";
        public const string BADGES = "Badges";
        public const string REWARDS = "Rewards";
    }
}
