namespace ralnelia.Models
{
    /// <summary>
    /// One choice of a lookup list, e.g. a position.
    /// </summary>
    public class LookupItem
    {
        public string LookupKey { get; set; }

        public string LookupValue { get; set; }
    }
}
