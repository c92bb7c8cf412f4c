/*
 * Holds the notification shown in a popup and lets the user jump from it to the sender's profile.
 * InitializeAsync stores the notification it is passed. OpenProfileCommand then navigates to the
 * profile page and closes the popups, so it depends on InitializeAsync having first received a
 * NotificationMessageItem.
 */
using Acr.UserDialogs;
using Plugin.Media.Abstractions;
using rgs = Rg.Plugins.Popup.Services;
using rgp = Rg.Plugins.Popup.Pages;
using v = ralnelia.Views.PopupMenu;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using ralnelia.Extensions;
using ralnelia.Models;
using ralnelia.Services.Logging;
using ralnelia.Services.Navigation;
using ralnelia.Services.Settings;
using ralnelia.Services.User;
using ralnelia.Views;
using FFImageLoading;
using ralnelia.ViewModels.Base;

namespace ralnelia.ViewModels
{
    public class NotificationPopupViewModel : BaseViewModel
    {
        NotificationMessageItem messageItem;

        public NotificationMessageItem NotificationMessage
        {
            get => messageItem;
            set
            {
                messageItem = value;
                OnPropertyChanged(nameof(NotificationMessage));
            }
        }

        public override Task InitializeAsync(object navigationData)
        {
            // Any other navigation data leaves the current notification untouched; the base
            // initialisation still runs in both cases.
            if (navigationData is NotificationMessageItem item)
            {
                NotificationMessage = item;
            }
            return base.InitializeAsync(navigationData);
        }

        public ICommand OpenProfileCommand
        {
            get
            {
                // Built anew on each read and bound to OpenProfileAsync.
                return new AsyncCommand(OpenProfileAsync);
            }
        }

        /// <summary>
        /// Requires NotificationMessage to be set; the profile page receives only the sender's user
        /// id. After navigation the loader is hidden and the notification popups close.
        /// </summary>
        private async Task OpenProfileAsync()
        {
            await NavigationService.NavigateToAsync<MateProfilePageModel>(new RalneliaMateItem() { MateUserId = NotificationMessage.UserId });
            await HideLoaderAsync();
            await rgs.PopupNavigation.Instance.PopAllAsync(true);
        }
    }
}
