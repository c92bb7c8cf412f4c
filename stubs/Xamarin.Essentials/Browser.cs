// Stand-in for the Xamarin.Essentials package: records each page the app asks the browser to open.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum BrowserLaunchMode
    {
        SystemPreferred
    }

    public enum BrowserTitleMode
    {
        Show
    }

    public class BrowserLaunchOptions
    {
        public BrowserLaunchMode LaunchMode { get; set; }

        public BrowserTitleMode TitleMode { get; set; }
    }

    /// <summary>The system browser: each opened address is kept in <see cref="Opened"/>.</summary>
    public static class Browser
    {
        /// <summary>The addresses opened, oldest first.</summary>
        public static List<string> Opened { get; } = new List<string>();

        /// <summary>Raised when an address is opened.</summary>
        public static event Action Changed;

        public static Task OpenAsync(string uri)
        {
            Opened.Add(uri);
            Changed?.Invoke();
            return Task.CompletedTask;
        }

        public static Task OpenAsync(string uri, BrowserLaunchMode launchMode)
        {
            return OpenAsync(uri);
        }

        public static Task OpenAsync(string uri, BrowserLaunchOptions options)
        {
            return OpenAsync(uri);
        }
    }
}
