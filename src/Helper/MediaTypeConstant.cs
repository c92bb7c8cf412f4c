/*
 * String tags for the kinds of media an item can carry.
 */
namespace ralnelia.Helper
{
    public static class MediaTypeConstant
    {
        public const string VIDEO = "Video";
        public const string IMAGE = "Image";
        public const string URLLINK = "UrlLink";
    }
}
