/*
 * Stores sign-in details, user identity, version numbers and flags in the device settings store of
 * Plugin.Settings. Each property reads or writes straight through on every access, under a key
 * equal to its own name. A key that was never written reads as an empty string or false. Nothing
 * is cached, so a value written through one instance is seen by any other.
 */
using Plugin.Settings;
using Plugin.Settings.Abstractions;

namespace ralnelia.Services.Settings
{
    /// <summary>
    /// Keeps each setting under its own key (the property name) in the device settings.
    /// </summary>
    public class SettingsService : ISettingsService
    {
        /// <summary>
        /// Fetched on every access instead of being kept in a field.
        /// </summary>
        private static ISettings AppSettings => CrossSettings.Current;

        public string AuthAccessToken
        {
            // The key comes from nameof, so renaming the property changes the key, and a value
            // saved under the old name is no longer read.
            get { return AppSettings.GetValueOrDefault(nameof(AuthAccessToken), string.Empty); }
            set { AppSettings.AddOrUpdateValue(nameof(AuthAccessToken), value); }
        }

        public string AuthRefreshToken
        {
            get { return AppSettings.GetValueOrDefault(nameof(AuthRefreshToken), string.Empty); }
            // As with every setter here, a write replaces the stored value at once; there is no
            // separate save step.
            set { AppSettings.AddOrUpdateValue(nameof(AuthRefreshToken), value); }
        }

        public string UserName
        {
            get { return AppSettings.GetValueOrDefault(nameof(UserName), string.Empty); }
            set { AppSettings.AddOrUpdateValue(nameof(UserName), value); }
        }

        public string UserId
        {
            get { return AppSettings.GetValueOrDefault(nameof(UserId), string.Empty); }
            set { AppSettings.AddOrUpdateValue(nameof(UserId), value); }
        }

        public string FullName
        {
            get { return AppSettings.GetValueOrDefault(nameof(FullName), string.Empty); }
            set { AppSettings.AddOrUpdateValue(nameof(FullName), value); }
        }

        public bool UpdateLoaded
        {
            // Defaults to false until written.
            get { return AppSettings.GetValueOrDefault(nameof(UpdateLoaded), false); }
            set { AppSettings.AddOrUpdateValue(nameof(UpdateLoaded), value); }
        }

        public bool ForceUpdateApp
        {
            // UserService.GetServerSettingsAsync writes this from the server's reply, together
            // with ServerVersionNo.
            get { return AppSettings.GetValueOrDefault(nameof(ForceUpdateApp), false); }
            set { AppSettings.AddOrUpdateValue(nameof(ForceUpdateApp), value); }
        }

        public string ServerVersionNo
        {
            // Empty until GetServerSettingsAsync has stored a reply.
            get { return AppSettings.GetValueOrDefault(nameof(ServerVersionNo), string.Empty); }
            set { AppSettings.AddOrUpdateValue(nameof(ServerVersionNo), value); }
        }

        public string AppVersionNo
        {
            get { return AppSettings.GetValueOrDefault(nameof(AppVersionNo), string.Empty); }
            set { AppSettings.AddOrUpdateValue(nameof(AppVersionNo), value); }
        }

        public bool EmailConfirmed
        {
            get { return AppSettings.GetValueOrDefault(nameof(EmailConfirmed), false); }
            set { AppSettings.AddOrUpdateValue(nameof(EmailConfirmed), value); }
        }
    }
}
