// Stand-in for the Stormlion.PhotoBrowser package: records the photos shown, for the host to show.
using System;
using System.Collections.Generic;

namespace Stormlion.PhotoBrowser
{
    /// <summary>One photo: its address and caption.</summary>
    public class Photo
    {
        public string URL { get; set; }

        public string Title { get; set; }
    }

    /// <summary>A full-screen photo viewer; <see cref="Show"/> hands it to the host.</summary>
    public class PhotoBrowser
    {
        /// <summary>The browser last shown (the host clears it when closed).</summary>
        public static PhotoBrowser Shown { get; set; }

        /// <summary>Raised when <see cref="Shown"/> changes.</summary>
        public static event Action Changed;

        public List<Photo> Photos { get; set; }

        public bool EnableGrid { get; set; }

        public void Show()
        {
            Shown = this;
            Changed?.Invoke();
        }
    }
}
