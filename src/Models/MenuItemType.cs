/*
 * Identifies each entry of the main menu; values count from zero in declaration order.
 */
namespace ralnelia.Models
{
    public enum MenuItemType
    {
        Home,
        ChangePassword,
        MyProfile,
        Logout,
        GiveFeedback,
        Notification
    }
}
