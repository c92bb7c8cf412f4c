// Stand-in for the Xamarin.Essentials package: the app's version (that of the ralnelia assembly) and its settings screen.
using System;
using System.IO;
using System.Reflection;

namespace Xamarin.Essentials
{
    /// <summary>The installed app.</summary>
    public static class AppInfo
    {
        /// <summary>How many times the app opened its settings screen.</summary>
        public static int SettingsShown { get; private set; }

        /// <summary>Raised when the settings screen is opened.</summary>
        public static event Action Changed;

        /// <summary>The version of the ralnelia assembly (else the entry assembly) as "1.0.0".</summary>
        public static string VersionString
        {
            get
            {
                Assembly app;
                try
                {
                    app = Assembly.Load("ralnelia");
                }
                catch (FileNotFoundException)
                {
                    app = Assembly.GetEntryAssembly();
                }
                return app.GetName().Version.ToString(3);
            }
        }

        public static void ShowSettingsUI()
        {
            SettingsShown++;
            Changed?.Invoke();
        }
    }

    /// <summary>Versions the app has run as; here only the current one.</summary>
    public static class VersionTracking
    {
        public static string CurrentVersion => AppInfo.VersionString;
    }
}
