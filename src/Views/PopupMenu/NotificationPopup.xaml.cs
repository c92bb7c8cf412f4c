/*
 * Shows a notification message in a popup, binding it to a view model that is created and started
 * from the message in the constructor. The animation hooks set start poses, slide the message in
 * and then reveal the close icon and profile button, and on hide fade the contents and shrink the
 * frame before the popup is removed. The close button and a background tap both close every open
 * popup.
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
    public partial class NotificationPopup : PopupPage
    {
        readonly NotificationPopupViewModel viewModel;

        public NotificationPopup (NotificationMessageItem message)
		{
			InitializeComponent ();
            viewModel = new NotificationPopupViewModel();
            viewModel.InitializeAsync(message);
            BindingContext = viewModel;
		}
		
		protected override void OnAppearingAnimationBegin()
        {
            base.OnAppearingAnimationBegin();
            // Clears any fixed height left by the hide animation, so the frame sizes to its
            // content again.
            FrameContainer.HeightRequest = -1;

            if (!IsAnimationEnabled)
            {
                CloseImage.Rotation = 0;
                CloseImage.Scale = 1;
                CloseImage.Opacity = 1;

                ViewProfileButton.Scale = 1;
                ViewProfileButton.Opacity = 1;

                NotificationMessage.TranslationX = 0;
                NotificationMessage.Opacity = 1;    

            }
            else
            {
                CloseImage.Rotation = 30;
                CloseImage.Scale = .3f;
                CloseImage.Opacity = 0;

                ViewProfileButton.Scale = .3f;
                ViewProfileButton.Opacity = 0;

                // The message starts 10 units to the left and invisible, and the end hook slides
                // it to 0 and fades it in.
                NotificationMessage.TranslationX = -10;
                NotificationMessage.Opacity = 0;   

            }
        }

        protected override async Task OnAppearingAnimationEndAsync()
        {
            if (!IsAnimationEnabled) return;

            uint translateLength = 400;

            // The message slide runs for 400 ms and its fade for 250 ms; the close icon and button
            // wait for both, so the entrance lasts about 650 ms.
            await Task.WhenAll(
                NotificationMessage.TranslateTo(0, 0, translateLength, Easing.SpringOut),
                NotificationMessage.FadeTo(1, 250)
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
                NotificationMessage.FadeTo(0, 250)
            );
            // Animates the height request from the measured height down to 170 over 250 ms, then
            // waits 300 ms before signalling the hide hook to finish.
            FrameContainer.Animate("HideAnimation", d => FrameContainer.HeightRequest = d, currentHeight, 170, 16, 250, null, async (d, b) =>
            {
                await Task.Delay(300);
                taskSource.TrySetResult(true);
            });

            await taskSource.Task;
        }

        void OnCloseButtonTapped(object sender, EventArgs e) => CloseAllPopup();

        protected override bool OnBackgroundClicked()
        {
            // Closes every open popup on a background tap, and returning false keeps the plugin
            // from also removing the page itself.
            CloseAllPopup();

            return false;
        }
        
        private async void CloseAllPopup()
        {
            if (PopupNavigation.Instance.PopupStack.Count > 0)
            {
                await PopupNavigation.Instance.PopAllAsync(true);
            }
        }

        
    }
}
