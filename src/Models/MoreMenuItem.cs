/*
 * Data for one entry of the More page's menu: its title, its icon name and the view model it
 * opens.
 */
using System;
using System.Threading.Tasks;

namespace ralnelia.Models
{
    /// <summary>
    /// An entry of the More page.
    /// </summary>
    public class MoreMenuItem
    {
        public MoreMenuItemType MenuItemType { get; set; }

        public string Title { get; set; }

        public string IconName { get; set; }

        /// <summary>
        /// Opened as a view model type, the same way the side menu's HomeMenuItem names its target.
        /// </summary>
        public Type ViewModelType { get; set; }

        public bool IsEnabled { get; set; }

        public Func<Task> AfterNavigationAction { get; set; }
    }
}
