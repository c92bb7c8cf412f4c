/*
 * Identifies the four entries of the secondary menu, numbered from zero in declaration order.
 */
namespace ralnelia.Models
{
    public enum MoreMenuItemType
    {
        Drills,
        Ratings,
        Games,
        Marketplace
    }
}
