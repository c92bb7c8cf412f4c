/*
 * Runs at startup: shows a loader, fetches server settings through the user service, then asks the
 * store plugin whether this build is the latest. An outdated build gets a Yes/No prompt: Yes opens
 * the store listing and No continues. A current build, or a failed check, goes straight on to the
 * navigation service's InitializeAsync. The appearing and disappearing handlers do nothing and
 * complete at once.
 */
using System.Threading.Tasks;
using ralnelia.Services.User;
using ralnelia.ViewModels.Base;
using Xamarin.Forms;
using Plugin.Settings;
using System;
using ralnelia.Services.Settings;
using Plugin.LatestVersion;
using ralnelia.Services.Logging;

namespace ralnelia.ViewModels
{
    public class ExtendedSplashPageModel : BaseViewModel,IHandleViewAppearing, IHandleViewDisappearing
    {
        IUserService _userService;
        ISettingsService _settingsService;
        ILogService _logService;

        public ExtendedSplashPageModel()
        {
            _userService = ViewModelLocator.Resolve<IUserService>();
            _settingsService = ViewModelLocator.Resolve<ISettingsService>();
            _logService = ViewModelLocator.Resolve<ILogService>();
        }

        public override async Task InitializeAsync(object navigationData)
        {
            await ShowLoaderAsync();
            
            // HighlightsPageModel.InitializeAsync downloads its first page only while this flag is
            // false.
            _settingsService.UpdateLoaded = false;
            // Starts true so that an exception from either call counts as up to date and the app
            // carries on. If GetServerSettingsAsync throws, the version check is never made.
            var latestVersion = true;
            try
            {
                await _userService.GetServerSettingsAsync();
                latestVersion = await CrossLatestVersion.Current.IsUsingLatestVersion();
            }
            catch (Exception ex)
            {
                // Offline, or the check failed: the app starts without it.
                _logService.LogError(ex, "ExtendedSplashPageModel-InitializeAsync", "");
            }
            
            if (!latestVersion)
            {
                // The loader is hidden before the prompt so the dialog is not covered.
                await HideLoaderAsync();
                bool yesOrNo = await DialogService.ShowConfirmAsync("There is a new version of this app available. Would you like to update now?", "New Version", "Yes", "No");
                if (yesOrNo) {
                    // After the store opens, InitAsync is not called, so navigation is not
                    // initialised on this path.
                    await CrossLatestVersion.Current.OpenAppInStore();
                }
                else
                {
                    await InitAsync();
                }
            }
            else
            {
                await InitAsync();
            }
            
        }

        private async Task InitAsync()
        {
            await NavigationService.InitializeAsync();
        }

       

        public Task OnViewAppearingAsync(VisualElement view)
        {
            return Task.FromResult(true);
        }

        public Task OnViewDisappearingAsync(VisualElement view)
        {

            return Task.FromResult(true);
        }
    }
}
