// Stand-in for the MonkeyCache.FileStore package: a cache of JSON files, one a key, each with its expiry.
using System;
using System.IO;
using MonkeyCache;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MonkeyCache.FileStore
{
    public class Barrel : IBarrel
    {
        readonly object _lock = new object();

        Barrel()
        {
        }

        public static IBarrel Current { get; } = new Barrel();

        /// <summary>
        /// Names the cache's folder; set by the app at start.
        /// </summary>
        public static string ApplicationId { get; set; } = "MonkeyCache";

        /// <summary>
        /// The folder that holds the ApplicationId folder; the temp folder when null.
        /// </summary>
        public static string Root { get; set; }

        static string Folder => Path.Combine(Root ?? Path.GetTempPath(), ApplicationId);

        public void Add<T>(string key, T data, TimeSpan expireIn)
        {
            var entry = new Entry { ExpiresUtc = DateTime.UtcNow + expireIn, Data = JToken.FromObject(data) };
            lock (_lock)
            {
                Directory.CreateDirectory(Folder);
                File.WriteAllText(FileOf(key), JsonConvert.SerializeObject(entry));
            }
        }

        public T Get<T>(string key)
        {
            var entry = Read(key);
            return entry == null ? default : entry.Data.ToObject<T>();
        }

        public bool Exists(string key)
        {
            return Read(key) != null;
        }

        public void EmptyAll()
        {
            lock (_lock)
            {
                if (Directory.Exists(Folder))
                {
                    foreach (var file in Directory.GetFiles(Folder, "*.json"))
                    {
                        File.Delete(file);
                    }
                }
            }
        }

        /// <summary>
        /// The unexpired entry of a key, or null.
        /// </summary>
        Entry Read(string key)
        {
            lock (_lock)
            {
                var file = FileOf(key);
                if (!File.Exists(file))
                {
                    return null;
                }
                var entry = JsonConvert.DeserializeObject<Entry>(File.ReadAllText(file));
                return entry.ExpiresUtc > DateTime.UtcNow ? entry : null;
            }
        }

        static string FileOf(string key)
        {
            return Path.Combine(Folder, Uri.EscapeDataString(key) + ".json");
        }

        class Entry
        {
            public DateTime ExpiresUtc { get; set; }

            public JToken Data { get; set; }
        }
    }
}
