/*
 * Shows a popup for a highlight item, binding its controls to a view model that is created and
 * started from that item in the constructor. The plugin's animation hooks run in order: the begin
 * hook puts the close icon, profile button and input controls in their start poses, the end hook
 * animates them into place, and the hide hook fades them out and shrinks the frame. The close
 * button dismisses the popup, while a background tap does nothing.
 */
using System;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using ralnelia.Models;
using ralnelia.ViewModels;
using Xamarin.Forms;

namespace ralnelia.Views.PopupMenu
{
    public partial class ChallengePopup : PopupPage
    {
        readonly ChallengePopupViewModel viewModel;

        public ChallengePopup (PersonHighlightItem personHighlightItem)
		{
			InitializeComponent ();
            // The view model's initialization is started but not awaited, so the binding context
            // is set before that work finishes.
            viewModel = new ChallengePopupViewModel();
            viewModel.InitializeAsync(personHighlightItem);
            BindingContext = viewModel;
		}
		
		protected override void OnAppearingAnimationBegin()
        {
            base.OnAppearingAnimationBegin();
            // A height request of -1 clears any fixed height left by an earlier hide animation, so
            // the frame sizes to its content again.
            FrameContainer.HeightRequest = -1;

            if (!IsAnimationEnabled)
            {
                CloseImage.Rotation = 0;
                CloseImage.Scale = 1;
                CloseImage.Opacity = 1;

                ViewProfileButton.Scale = 1;
                ViewProfileButton.Opacity = 1;

                UrlLinkEntry.TranslationX = CaptionEntry.TranslationX = 0;
                UrlLinkEntry.Opacity = CaptionEntry.Opacity  = 1;
            }
            else
            {
                CloseImage.Rotation = 30;
                CloseImage.Scale = .3f;
                CloseImage.Opacity = 0;

                ViewProfileButton.Scale = .3f;
                ViewProfileButton.Opacity = 0;

                // Start pose for the entrance animation: each input sits 10 units to the left and
                // is invisible, and the end hook slides it back to 0.
                UrlLinkEntry.TranslationX = CaptionEntry.TranslationX = HighlightTypePicker.TranslationX = -10;
                UrlLinkEntry.Opacity = CaptionEntry.Opacity = HighlightTypePicker.Opacity = 0;   

            }
        }

        protected override async Task OnAppearingAnimationEndAsync()
        {
            if (!IsAnimationEnabled) return;

            uint translateLength = 400;

            // The picker and link entry start at once, and the caption starts 200 ms later, so its
            // 400 ms slide ends at about 600 ms; only then do the close icon and button animate
            // for 250 ms, about 850 ms in all.
            await Task.WhenAll(
                HighlightTypePicker.TranslateTo(0, 0, translateLength, Easing.SpringOut),
                HighlightTypePicker.FadeTo(1, 250),
                UrlLinkEntry.TranslateTo(0, 0, translateLength, Easing.SpringOut),
                UrlLinkEntry.FadeTo(1, 250),
                new Func<Task>(async () => 
                {
                    await Task.Delay(200);
                    await Task.WhenAll(
                        CaptionEntry.TranslateTo(0, 0, translateLength, Easing.SpringOut),
                        CaptionEntry.FadeTo(1, 250)
                    );
                })()
            );
            await Task.WhenAll(
                CloseImage.FadeTo(1, 250),
                CloseImage.ScaleTo(1, 250, Easing.SpringOut),
                CloseImage.RotateTo(0, 250),
                ViewProfileButton.ScaleTo(1, 250),
                ViewProfileButton.FadeTo(1, 250)
            );
        }

        protected override async Task OnDisappearingAnimationBeginAsync()
        {
            if (!IsAnimationEnabled) return;

            var taskSource = new TaskCompletionSource<bool>();
            var currentHeight = FrameContainer.Height;
            await Task.WhenAll(
                ViewProfileButton.FadeTo(0, 250),
                HighlightTypePicker.FadeTo(0, 250),
                UrlLinkEntry.FadeTo(0, 250),
                CaptionEntry.FadeTo(0, 250)
            );
            // Shrinks the frame's height request from its measured height to 170 over 250 ms in 16
            // ms steps; the finish callback waits a further 300 ms before it completes the task
            // source.
            FrameContainer.Animate("HideAnimation", d => FrameContainer.HeightRequest = d, currentHeight, 170, 16, 250, null, async (d, b) =>
            {
                await Task.Delay(300);
                taskSource.TrySetResult(true);
            });

            // The hide hook returns only after the fade, the shrink and the pause, so the popup is
            // removed after the animation instead of during it.
            await taskSource.Task;
        }

        void OnCloseButtonTapped(object sender, EventArgs e) => CloseAllPopup();

        protected override bool OnBackgroundClicked()
        {

            // Returning false stops the plugin from closing the popup itself when the background
            // is tapped.
            return false;
        }
        
        private async void CloseAllPopup()
        {
            // Pops every popup on the stack, not only this one, and skips the call when the stack
            // is already empty.
            if (PopupNavigation.Instance.PopupStack.Count > 0)
            {
                await PopupNavigation.Instance.PopAllAsync(true);
            }
        }
    }
}
