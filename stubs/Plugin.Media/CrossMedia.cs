// Stand-in for the Xam.Plugin.Media package: a gallery pick waits for the host to give a file path or cancel.
using System;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media
{
    public static class CrossMedia
    {
        static MediaPick _pendingPick;

        public static IMedia Current { get; } = new MediaImplementation();

        /// <summary>
        /// The gallery on screen, or null.
        /// </summary>
        public static MediaPick PendingPick => _pendingPick;

        /// <summary>
        /// Raised when a pick opens or closes.
        /// </summary>
        public static event Action Changed;

        static Task<MediaFile> Open(string kind)
        {
            // A new pick closes one still open, as a phone shows one gallery at a time.
            _pendingPick?.Cancel();
            var pick = new MediaPick(kind);
            _pendingPick = pick;
            Changed?.Invoke();
            return pick.Task;
        }

        internal static void Close(MediaPick pick)
        {
            if (_pendingPick == pick)
            {
                _pendingPick = null;
            }
            Changed?.Invoke();
        }

        class MediaImplementation : IMedia
        {
            public bool IsPickPhotoSupported => true;

            public bool IsPickVideoSupported => true;

            public Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null)
            {
                return Open("photo");
            }

            public Task<MediaFile> PickVideoAsync()
            {
                return Open("video");
            }
        }
    }

    /// <summary>
    /// An open gallery; the host calls Answer with a file path or Cancel.
    /// </summary>
    public class MediaPick
    {
        readonly TaskCompletionSource<MediaFile> _file = new TaskCompletionSource<MediaFile>(TaskCreationOptions.RunContinuationsAsynchronously);

        internal MediaPick(string kind)
        {
            Kind = kind;
        }

        /// <summary>
        /// "photo" or "video".
        /// </summary>
        public string Kind { get; }

        internal Task<MediaFile> Task => _file.Task;

        public void Answer(string path)
        {
            CrossMedia.Close(this);
            _file.TrySetResult(new MediaFile(path));
        }

        public void Cancel()
        {
            CrossMedia.Close(this);
            _file.TrySetResult(null);
        }
    }
}
