/*
 * Backs the store page with three navigation commands: one opens the side menu, and the other two
 * push the baller and player subscription pages. The appearing and disappearing hooks do nothing.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using ralnelia.ViewModels.Base;
using Xamarin.Forms;

namespace ralnelia.ViewModels
{
    public class StorePageModel : BaseViewModel, IHandleViewAppearing, IHandleViewDisappearing
    {
        public ICommand OpenMenuCommand => new Command(() => OpenMenuAsync());
        /// <summary>
        /// Declared async void to fit the synchronous action that Command takes, so the command
        /// returns before the menu has finished opening.
        /// </summary>
        private async void OpenMenuAsync()
        {
            await NavigationService.OpenNavigationMenuAsync();
        }

        public ICommand OpenSubscriptionBallerCommand => new AsyncCommand(OpenSubscriptionBallerAsync);
        public ICommand OpenSubscriptionPlayerCommand => new AsyncCommand(OpenSubscriptionPlayerAsync);

        private async Task OpenSubscriptionBallerAsync()
        {
            await NavigationService.NavigateToAsync<SubscriptionBallerPageModel>();
        }

        private async Task OpenSubscriptionPlayerAsync()
        {
            await NavigationService.NavigateToAsync<SubscriptionPlayerPageModel>();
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
