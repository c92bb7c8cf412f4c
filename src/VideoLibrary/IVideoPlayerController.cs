using System;
namespace ralnelia.VideoLibrary
{
    // This is the interface to make Platform specific for the play, pause, etc
    // logic. Look in the native projects for the implementation

    public enum VideoStatus
    {
        /// <summary>
        /// NotReady is the first member, so a default VideoStatus reads as NotReady.
        /// </summary>
        NotReady,
        Playing,
        Paused
    }
    public interface IVideoPlayerController
    {
        VideoStatus Status { get; set; }
        
        TimeSpan Duration { get; set; }
    }
}
