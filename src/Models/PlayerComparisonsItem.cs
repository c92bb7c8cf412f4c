namespace ralnelia.Models
{
    /// <summary>
    /// A comparison with another player; nothing reads its members yet.
    /// </summary>
    public class PlayerComparisonsItem
    {
    }
}
