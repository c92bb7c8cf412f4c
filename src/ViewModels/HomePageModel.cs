/*
 * Backs the home page. When navigation data is a TabParameter, its index is broadcast through
 * MessagingCenter under "ChangeTab" so a subscriber can switch tabs. Two commands open the
 * notifications and more pages.
 */
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Settings;
using Rg.Plugins.Popup.Pages;
using System.Threading.Tasks;
using System.Windows.Input;
using ralnelia.Helper;
using ralnelia.Models;
using ralnelia.Services.Logging;
using ralnelia.Services.Settings;
using ralnelia.Services.User;
using ralnelia.ViewModels.Base;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Extended;


namespace ralnelia.ViewModels
{
    public class HomePageModel : BaseViewModel,IHandleViewAppearing, IHandleViewDisappearing
    {

        public override Task InitializeAsync(object navigationData)
        {
            // IsBusy is set here and not cleared in this class.
            IsBusy = true;
            if (navigationData is TabParameter)
            {
                var tabIndex = ((TabParameter)navigationData).TabIndex;
                // Subscribers must register for the HomePageModel sender, an int argument and the
                // "ChangeTab" message. UpdateCommentPageModel sends TabIndex 1 this way for the
                // user's own profile.
                MessagingCenter.Send<HomePageModel, int>(this, "ChangeTab", tabIndex);
            }
            return base.InitializeAsync(navigationData);
        }

        /// <summary>
        /// These expression-bodied properties build a new command on every read.
        /// </summary>
        public ICommand OpenNotificationsCommand => new AsyncCommand(OpenNotificationsAsync);
        public ICommand OpenMoreCommand => new AsyncCommand(OpenMoreAsync);

        private async Task OpenNotificationsAsync()
        {
            await NavigationService.NavigateToAsync<NotificationsPageModel>();
        }

        private async Task OpenMoreAsync()
        {
            await NavigationService.NavigateToAsync<MorePageModel>();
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
