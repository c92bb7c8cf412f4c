// Stand-in for the Rg.Plugins.Popup package: a content page shown above the current page, with animation hooks.
using System.Threading.Tasks;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
    /// <summary>
    /// A page that PopupNavigation shows on its own stack, over the app's pages.
    /// </summary>
    public class PopupPage : ContentPage
    {
        /// <summary>
        /// Read by the pages' hooks, which animate only when it is set.
        /// </summary>
        public bool IsAnimationEnabled { get; set; } = true;

        /// <summary>
        /// What OnBackgroundClicked answers unless a page overrides it.
        /// </summary>
        public bool CloseWhenBackgroundIsClicked { get; set; } = true;

        /// <summary>
        /// Called by the host when the area around the popup is tapped; true from
        /// OnBackgroundClicked closes this page.
        /// </summary>
        public async Task SendBackgroundClick()
        {
            if (OnBackgroundClicked())
            {
                await PopupNavigation.Instance.RemovePageAsync(this);
            }
        }

        protected virtual bool OnBackgroundClicked()
        {
            return CloseWhenBackgroundIsClicked;
        }

        /// <summary>
        /// Not handled: PopupNavigation closes the popup on a back press.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return false;
        }

        protected virtual void OnAppearingAnimationBegin()
        {
        }

        protected virtual void OnAppearingAnimationEnd()
        {
        }

        protected virtual Task OnAppearingAnimationBeginAsync()
        {
            return Task.CompletedTask;
        }

        protected virtual Task OnAppearingAnimationEndAsync()
        {
            return Task.CompletedTask;
        }

        protected virtual void OnDisappearingAnimationBegin()
        {
        }

        protected virtual Task OnDisappearingAnimationBeginAsync()
        {
            return Task.CompletedTask;
        }

        protected virtual Task OnDisappearingAnimationEndAsync()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Runs the appearing hooks in order: Begin, BeginAsync, EndAsync, End.
        /// </summary>
        internal async Task AppearingAnimationAsync()
        {
            OnAppearingAnimationBegin();
            await OnAppearingAnimationBeginAsync();
            await OnAppearingAnimationEndAsync();
            OnAppearingAnimationEnd();
        }

        /// <summary>
        /// Runs the disappearing hooks in order: Begin, BeginAsync, EndAsync.
        /// </summary>
        internal async Task DisappearingAnimationAsync()
        {
            OnDisappearingAnimationBegin();
            await OnDisappearingAnimationBeginAsync();
            await OnDisappearingAnimationEndAsync();
        }
    }
}
