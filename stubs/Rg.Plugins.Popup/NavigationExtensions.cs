// Stand-in for the Rg.Plugins.Popup package: holds the Extensions namespace that two pages import; nothing in it is called.
namespace Rg.Plugins.Popup.Extensions
{
    /// <summary>
    /// Empty: it only gives the imported namespace a type.
    /// </summary>
    public static class NavigationExtensions
    {
    }
}
