namespace ralnelia.Services
{
    /// <summary>
    /// An item of the sections that IMockData returns.
    /// </summary>
    public class Thumbnail
    {
    }
}
