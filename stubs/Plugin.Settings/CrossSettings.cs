// Stand-in for the Xam.Plugins.Settings package: settings kept in a JSON file in the app's data folder.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Plugin.Settings.Abstractions;

namespace Plugin.Settings
{
    public static class CrossSettings
    {
        public static ISettings Current { get; } = new SettingsImplementation();

        /// <summary>
        /// Where settings.json lives; the host may point it at the app's data folder.
        /// </summary>
        public static string Folder { get; set; } = Path.Combine(Path.GetTempPath(), "ralnelia-data");

        /// <summary>
        /// Values go to one settings.json file of strings under Folder rather than to the
        /// platform's preference store, such as Android's shared preferences. Bools are kept as the
        /// text "True" or "False", which bool.TryParse reads back.
        /// </summary>
        class SettingsImplementation : ISettings
        {
            readonly object _lock = new object();

            string FilePath => Path.Combine(Folder, "settings.json");

            public string GetValueOrDefault(string key, string defaultValue)
            {
                lock (_lock)
                {
                    return Load().TryGetValue(key, out var value) ? value : defaultValue;
                }
            }

            public bool GetValueOrDefault(string key, bool defaultValue)
            {
                return bool.TryParse(GetValueOrDefault(key, (string)null), out var value) ? value : defaultValue;
            }

            public bool AddOrUpdateValue(string key, string value)
            {
                lock (_lock)
                {
                    var values = Load();
                    if (values.TryGetValue(key, out var old) && old == value)
                    {
                        return false;
                    }
                    values[key] = value;
                    Save(values);
                    return true;
                }
            }

            public bool AddOrUpdateValue(string key, bool value)
            {
                return AddOrUpdateValue(key, value.ToString());
            }

            public void Remove(string key)
            {
                lock (_lock)
                {
                    var values = Load();
                    if (values.Remove(key))
                    {
                        Save(values);
                    }
                }
            }

            Dictionary<string, string> Load()
            {
                return File.Exists(FilePath)
                    ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(FilePath))
                    : new Dictionary<string, string>();
            }

            void Save(Dictionary<string, string> values)
            {
                Directory.CreateDirectory(Folder);
                File.WriteAllText(FilePath, JsonConvert.SerializeObject(values, Formatting.Indented));
            }
        }
    }
}
