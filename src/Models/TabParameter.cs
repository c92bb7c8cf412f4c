namespace ralnelia.Models
{
    /// <summary>
    /// Navigation data that selects a tab of the home page.
    /// </summary>
    public class TabParameter
    {
        public int TabIndex { get; set; }
    }
}
