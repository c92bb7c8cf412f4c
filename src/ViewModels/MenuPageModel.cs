/*
 * Builds the side menu's fixed entries and the header values shown above them, and turns a tapped
 * entry into navigation. The constructor resolves the settings service and then fills MenuItems.
 * OnSelectMenuItem runs an entry's action and then navigates to the entry's view model type,
 * passing the entry itself as navigation data. The sign-out entry's action clears the file cache,
 * deletes the saved card file, resets two settings and unlinks the push notification user before
 * the app moves to the login page.
 */
using Acr.UserDialogs;
using MonkeyCache.FileStore;
using Com.OneSignal;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using ralnelia.Extensions;
using ralnelia.Models;
using ralnelia.Services.Logging;
using ralnelia.Services.Navigation;
using ralnelia.Services.Settings;
using ralnelia.Services.User;
using ralnelia.ViewModels.Base;
using Xamarin.Forms;
using rg = Rg.Plugins.Popup.Services;
using v = ralnelia.Views.PopupMenu;
using ralnelia.Views;
using ralnelia.Views.PopupMenu;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Xamarin.Essentials;
using System.Net.Http;
using FFImageLoading;

namespace ralnelia.ViewModels
{
    public class MenuPageModel : BaseViewModel, IHandleViewAppearing, IHandleViewDisappearing
    {
        private ObservableCollection<HomeMenuItem> _menuItems;
        private readonly ISettingsService _settingsService;

        public MenuPageModel()
        {
            // Must be resolved before InitMenuItems runs, because the sign-out action and the
            // UserName getter both read this service.
            _settingsService = ViewModelLocator.Resolve<ISettingsService>();

            MenuItems = new ObservableCollection<HomeMenuItem>();

            InitMenuItems();
        }

        public ObservableCollection<HomeMenuItem> MenuItems
        {
            get { return _menuItems; }
            set
            {
                _menuItems = value;
                OnPropertyChanged(nameof(MenuItems));
            }
        }

        /// <summary>
        /// Prefers the stored full name and falls back to the login name: when FullName is null or
        /// empty, UserName is shown instead.
        /// </summary>
        public string UserName
        {
            get
            {
                if (!string.IsNullOrEmpty(_settingsService.FullName))
                {
                    return _settingsService.FullName;
                }
                return _settingsService.UserName;
            }
        }
        /// <summary>
        /// Returns the same image name for every user; no per-user picture is read.
        /// </summary>
        public string UserAvatar
        {
            get
            {
                return "ralnelia_logo";
            }
        }

        public string VersionNo
        {
            get
            {
                // Prefixes the installed app version, so a current version of "2.1" reads "v 2.1".
                return "v " + VersionTracking.CurrentVersion;
            }
        }

        public ICommand MenuItemSelectedCommand
        {
            get
            {
                // A new command is created on each read; it hands the tapped HomeMenuItem to
                // OnSelectMenuItem.
                return new Command<HomeMenuItem>(OnSelectMenuItem);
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
        /// Entries appear in the order added: feedback first, sign out last. Feedback targets
        /// HomePageModel and opens the browser; sign out targets LoginPageModel after clearing
        /// credentials.
        /// </summary>
        private void InitMenuItems()
        {
            MenuItems.Add(new HomeMenuItem()
            {
                Title = "Give Feedback",
                MenuItemType = MenuItemType.GiveFeedback,
                ViewModelType = typeof(HomePageModel),
                IsEnabled = true,
                AfterNavigationAction = GoToFeedback
            });

            MenuItems.Add(new HomeMenuItem()
            {
                Title = "Sign out",
                MenuItemType = MenuItemType.Logout,
                ViewModelType = typeof(LoginPageModel),
                IsEnabled = true,
                AfterNavigationAction = RemoveUserCredentials
            });
        }

        /// <summary>
        /// Disabled entries and entries without a target type do nothing. The entry's
        /// AfterNavigationAction is started before the navigation call, not after it.
        /// </summary>
        private async void OnSelectMenuItem(HomeMenuItem item)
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

        private async Task GoToFeedback()
        {
            // Opens the feedback page in the device browser through Xamarin.Essentials.
            await Browser.OpenAsync("http://appsite.example/page/feedback");
        }

        private Task RemoveUserCredentials()
        {
            
            // Drops every MonkeyCache entry so the signed-out user's cached data is not shown to
            // the next user.
            Barrel.Current.EmptyAll();
            // The player card downloaded for sharing is the previous user's too.
            System.IO.File.Delete(ProfileCardPageModel.CardFile);

            // Clearing the token and the loaded flag makes the next session start without the old
            // user's token and with updates marked as not loaded.
            _settingsService.AuthAccessToken = "";
            _settingsService.UpdateLoaded = false;

            // Detaches this device from the signed-out user's external id in OneSignal, so the
            // push subscription is no longer tied to that user.
            OneSignal.Current.RemoveExternalUserId();

            return Task.FromResult(true);
        }
    }
}
