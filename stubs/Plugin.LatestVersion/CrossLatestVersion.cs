// Stand-in for the Xam.Plugin.LatestVersion package: a stand-in store whose latest version is a setting.
using System;
using System.Reflection;
using System.Threading.Tasks;

namespace Plugin.LatestVersion
{
    public interface ILatestVersion
    {
        /// <summary>
        /// True unless the store holds a newer version than the installed one.
        /// </summary>
        Task<bool> IsUsingLatestVersion();

        Task OpenAppInStore();
    }

    public static class CrossLatestVersion
    {
        public static ILatestVersion Current { get; } = new LatestVersionImplementation();

        /// <summary>
        /// The store's latest version ("1.2.0"); null means the installed one.
        /// </summary>
        public static string StoreVersion { get; set; }

        /// <summary>
        /// Set when the app asked to open its store page.
        /// </summary>
        public static bool StoreOpened { get; private set; }

        public static event Action Changed;

        class LatestVersionImplementation : ILatestVersion
        {
            public Task<bool> IsUsingLatestVersion()
            {
                var installed = Installed();
                var latest = StoreVersion == null ? installed : Normalize(Version.Parse(StoreVersion));
                return Task.FromResult(installed >= latest);
            }

            public Task OpenAppInStore()
            {
                StoreOpened = true;
                Changed?.Invoke();
                return Task.CompletedTask;
            }

            /// <summary>
            /// The version of the app's assembly (ralnelia), else of the entry assembly.
            /// </summary>
            static Version Installed()
            {
                Assembly app;
                try
                {
                    app = Assembly.Load("ralnelia");
                }
                catch (Exception)
                {
                    app = Assembly.GetEntryAssembly();
                }
                return Normalize(app.GetName().Version);
            }

            /// <summary>
            /// Missing parts count as 0, so "1.0" equals "1.0.0.0".
            /// </summary>
            static Version Normalize(Version version)
            {
                return new Version(version.Major, version.Minor, Math.Max(version.Build, 0), Math.Max(version.Revision, 0));
            }
        }
    }
}
