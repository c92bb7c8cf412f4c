// Stand-in for the Xamarin.Essentials package: records each text or file the app asks to share.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public class ShareTextRequest
    {
        public string Text { get; set; }

        public string Title { get; set; }

        public string Uri { get; set; }
    }

    public class ShareFileRequest
    {
        public string Title { get; set; }

        public ShareFile File { get; set; }
    }

    public class ShareFile
    {
        public ShareFile(string fullPath)
        {
            FullPath = fullPath;
        }

        public string FullPath { get; }
    }

    /// <summary>The share sheet: each request is kept in <see cref="Requests"/>.</summary>
    public static class Share
    {
        /// <summary>The <see cref="ShareTextRequest"/>s and <see cref="ShareFileRequest"/>s made, oldest first.</summary>
        public static List<object> Requests { get; } = new List<object>();

        /// <summary>Raised when a request is made.</summary>
        public static event Action Changed;

        public static Task RequestAsync(ShareTextRequest request)
        {
            return Record(request);
        }

        public static Task RequestAsync(ShareFileRequest request)
        {
            return Record(request);
        }

        private static Task Record(object request)
        {
            Requests.Add(request);
            Changed?.Invoke();
            return Task.CompletedTask;
        }
    }
}
