// Stand-in for the Octane.Xamarin.Forms.VideoPlayer package: the player's states and the event that reports them.
using System;
using Octane.Xamarin.Forms.VideoPlayer.Constants;

namespace Octane.Xamarin.Forms.VideoPlayer.Constants
{
    /// <summary>What the player is doing.</summary>
    public enum PlayerState
    {
        Idle,
        Buffering,
        PlayerLoading,
        PreparingPlayer,
        Playing,
        Paused,
        PlaybackCompleted,
        Error
    }
}

namespace Octane.Xamarin.Forms.VideoPlayer.Events
{
    /// <summary>The state the player has just entered.</summary>
    public class VideoPlayerStateChangedEventArgs : EventArgs
    {
        public VideoPlayerStateChangedEventArgs(PlayerState currentState)
        {
            CurrentState = currentState;
        }

        public PlayerState CurrentState { get; }
    }
}
