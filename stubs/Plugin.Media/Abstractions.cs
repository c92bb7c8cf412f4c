// Stand-in for the Xam.Plugin.Media package: the gallery picker's contract and the picked file.
using System;
using System.IO;
using System.Threading.Tasks;

namespace Plugin.Media.Abstractions
{
    public interface IMedia
    {
        bool IsPickPhotoSupported { get; }

        bool IsPickVideoSupported { get; }

        /// <summary>
        /// Waits for the host to give a file path; null when it cancels.
        /// </summary>
        Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null);

        Task<MediaFile> PickVideoAsync();
    }

    public enum PhotoSize
    {
        Full,
        Custom
    }

    /// <summary>
    /// Kept as given: the picked file is not resized or re-encoded here.
    /// </summary>
    public class PickMediaOptions
    {
        public PhotoSize PhotoSize { get; set; }

        public int CustomPhotoSize { get; set; }

        public int CompressionQuality { get; set; }
    }

    /// <summary>
    /// A picked file on disk; each stream opened from it belongs to the caller.
    /// </summary>
    public class MediaFile : IDisposable
    {
        public MediaFile(string path)
        {
            Path = path;
        }

        public string Path { get; }

        public Stream GetStream()
        {
            return File.OpenRead(Path);
        }

        /// <summary>
        /// The file as it is: there is no camera orientation to apply.
        /// </summary>
        public Stream GetStreamWithImageRotatedForExternalStorage()
        {
            return GetStream();
        }

        /// <summary>
        /// Nothing to release: the file holds no handle of its own.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
