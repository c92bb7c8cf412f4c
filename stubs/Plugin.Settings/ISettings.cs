// Stand-in for the Xam.Plugins.Settings package: the app's key-value settings.
namespace Plugin.Settings.Abstractions
{
    public interface ISettings
    {
        string GetValueOrDefault(string key, string defaultValue);

        bool GetValueOrDefault(string key, bool defaultValue);

        /// <summary>
        /// True when the stored value changed.
        /// </summary>
        bool AddOrUpdateValue(string key, string value);

        bool AddOrUpdateValue(string key, bool value);

        void Remove(string key);
    }
}
