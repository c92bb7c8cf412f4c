using Xamarin.Forms;

namespace ralnelia.VideoLibrary
{
    /// <summary>
    /// Where a video comes from; in XAML a plain string is taken as a URI.
    /// </summary>
    [TypeConverter(typeof(VideoSourceConverter))]
    public abstract class VideoSource : Element
    {
        public static VideoSource FromUri(string uri)
        {
            return new UriVideoSource { Uri = uri };
        }
    }

    /// <summary>
    /// A video at a web address.
    /// </summary>
    public class UriVideoSource : VideoSource
    {
        public string Uri { get; set; }
    }

    public class VideoSourceConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            return string.IsNullOrWhiteSpace(value) ? null : VideoSource.FromUri(value);
        }
    }
}
