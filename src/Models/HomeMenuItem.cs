using System;
using System.Threading.Tasks;

namespace ralnelia.Models
{
    /// <summary>
    /// An entry of the side menu.
    /// </summary>
    public class HomeMenuItem
    {
        public MenuItemType MenuItemType { get; set; }

        public string Title { get; set; }

        public Type ViewModelType { get; set; }

        public bool IsEnabled { get; set; }

        /// <summary>
        /// Run after the navigation, e.g. sign out.
        /// </summary>
        public Func<Task> AfterNavigationAction { get; set; }
    }
}
