/*
 * Hosts a video player that plays while the page is shown and pauses when the page is hidden. It
 * also copies the player's state changes into the page model's IsBusy flag.
 */
using Octane.Xamarin.Forms.VideoPlayer.Constants;
using Octane.Xamarin.Forms.VideoPlayer.Events;
using ralnelia.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ralnelia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VideoPlayerPage : ContentPage
    {
        public VideoPlayerPage()
        {
            InitializeComponent();
        }
        
        protected override void OnAppearing()
        {
            base.OnAppearing();
            
            videoPlayer.Play();
        }
        
        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            videoPlayer.Pause();
        }

        private void VideoPlayer_OnPlayerStateChanged(object sender, VideoPlayerStateChangedEventArgs e)
        {
            // State changes are ignored unless the binding context is a VideoPlayerPageModel.
            if (!(BindingContext is VideoPlayerPageModel viewModel))
                return;

            // Only the loading and preparing states set IsBusy to true. Playing, completed, error,
            // idle and buffering all clear it, and any other state leaves it unchanged.
            switch (e.CurrentState)
            {
                case PlayerState.Playing:
                    viewModel.IsBusy = false;
                    break;
                case PlayerState.PlaybackCompleted:
                    viewModel.IsBusy = false;
                    break;
                case PlayerState.Error:
                case PlayerState.Idle:
                case PlayerState.Buffering:
                    viewModel.IsBusy = false;
                    break;
                case PlayerState.PlayerLoading:
                case PlayerState.PreparingPlayer:
                    viewModel.IsBusy = true;
                    break;
            }
        }
    }
}
