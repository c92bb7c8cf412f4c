// Stand-in for the Octane.Xamarin.Forms.VideoPlayer package: a view with a source that plays and pauses, for the host to show.
using System;
using Octane.Xamarin.Forms.VideoPlayer.Constants;
using Octane.Xamarin.Forms.VideoPlayer.Events;
using Xamarin.Forms;

namespace Octane.Xamarin.Forms.VideoPlayer
{
    /// <summary>
    /// A video view. Nothing is decoded: Play and Pause walk the states a player goes through,
    /// and the host may set a later state (completed, error) with <see cref="SetState"/>.
    /// </summary>
    public class VideoPlayer : View
    {
        /// <summary>The video address (a URL string in the XAML).</summary>
        public static readonly BindableProperty SourceProperty =
            BindableProperty.Create(nameof(Source), typeof(object), typeof(VideoPlayer));

        public static readonly BindableProperty AutoPlayProperty =
            BindableProperty.Create(nameof(AutoPlay), typeof(bool), typeof(VideoPlayer), false);

        /// <summary>The player last played.</summary>
        public static VideoPlayer Current { get; set; }

        /// <summary>Raised when <see cref="Current"/> or its state changes.</summary>
        public static event Action Changed;

        public event EventHandler<VideoPlayerStateChangedEventArgs> PlayerStateChanged;

        public object Source
        {
            get => GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        public bool AutoPlay
        {
            get => (bool)GetValue(AutoPlayProperty);
            set => SetValue(AutoPlayProperty, value);
        }

        public PlayerState State { get; private set; }

        public void Play()
        {
            Current = this;
            SetState(PlayerState.PlayerLoading);
            SetState(PlayerState.PreparingPlayer);
            SetState(PlayerState.Playing);
        }

        public void Pause()
        {
            SetState(PlayerState.Paused);
        }

        /// <summary>Enters <paramref name="state"/> and reports it.</summary>
        public void SetState(PlayerState state)
        {
            State = state;
            PlayerStateChanged?.Invoke(this, new VideoPlayerStateChangedEventArgs(state));
            Changed?.Invoke();
        }
    }
}
