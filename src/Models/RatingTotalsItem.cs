namespace ralnelia.Models
{
    /// <summary>
    /// A player's rating totals; nothing reads its members yet.
    /// </summary>
    public class RatingTotalsItem
    {
    }
}
