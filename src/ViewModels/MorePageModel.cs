/*
 * Backs the "More" page with a fixed list of two entries, Ratings and Marketplace, each pointing
 * at a page model and an icon name. Tapping an entry goes through OnSelectMenuItem, which
 * navigates to the entry's ViewModelType and hands the entry over as navigation data. The
 * appearing and disappearing hooks do no work.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using ralnelia.Models;
using ralnelia.Services.Logging;
using ralnelia.Services.Navigation;
using ralnelia.ViewModels.Base;
using Xamarin.Forms;

namespace ralnelia.ViewModels
{
    public class MorePageModel : BaseViewModel, IHandleViewAppearing, IHandleViewDisappearing
    {
        private ObservableCollection<MoreMenuItem> _moreMenuItems;

        public MorePageModel()
        {
            MenuItems = new ObservableCollection<MoreMenuItem>();
            InitMenuItems();
        }

        public ObservableCollection<MoreMenuItem> MenuItems
        {
            get { return _moreMenuItems; }
            set
            {
                _moreMenuItems = value;
                OnPropertyChanged(nameof(MenuItems));
            }
        }

        public ICommand MenuItemSelectedCommand
        {
            get
            {
                // A new command is built on each read and passes the tapped MoreMenuItem to
                // OnSelectMenuItem.
                return new Command<MoreMenuItem>(OnSelectMenuItem);
            }
        }

        public Task OnViewAppearingAsync(VisualElement view)
        {
            return Task.FromResult(true);
        }

        public Task OnViewDisappearingAsync(VisualElement view)
        {
            return Task.FromResult(true);
        }

        /// <summary>
        /// Entries appear in the order added. Neither sets an AfterNavigationAction here, so
        /// selecting one only navigates.
        /// </summary>
        private void InitMenuItems()
        {
            MenuItems.Add(new MoreMenuItem()
            {
                Title = "Ratings",
                MenuItemType = MoreMenuItemType.Ratings,
                ViewModelType = typeof(RatingPageModel),
                IsEnabled = true,
                IconName = "rating"
            });

            MenuItems.Add(new MoreMenuItem()
            {
                Title = "Marketplace",
                MenuItemType = MoreMenuItemType.Marketplace,
                ViewModelType = typeof(StorePageModel),
                IsEnabled = true,
                IconName = "store"
            });
        }

        /// <summary>
        /// Skips disabled entries and entries with no target type; an action, if one is set, runs
        /// before navigation starts.
        /// </summary>
        private async void OnSelectMenuItem(MoreMenuItem item)
        {
            if (item.IsEnabled)
            {
                if (item.ViewModelType != null)
                {
                    if (item.AfterNavigationAction != null)
                    {
                        item.AfterNavigationAction();
                    }
                    await NavigationService.NavigateToAsync(item.ViewModelType, item);
                }
            }
        }
    }
}
