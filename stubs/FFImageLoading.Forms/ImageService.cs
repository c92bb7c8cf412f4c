// Stand-in for the FFImageLoading package: downloads images by URL through HttpClient and keeps them in a cache.
using System;
using System.Collections.Concurrent;
using System.Net.Http;
using System.Threading.Tasks;
using FFImageLoading.Work;

namespace FFImageLoading
{
    /// <summary>Loads images by URL, each kept in memory for its cache duration.</summary>
    public class ImageService
    {
        private static readonly HttpClient _httpClient = new HttpClient();

        private readonly ConcurrentDictionary<string, (byte[] Bytes, DateTime Expires)> _cache =
            new ConcurrentDictionary<string, (byte[] Bytes, DateTime Expires)>();

        public static ImageService Instance { get; } = new ImageService();

        /// <summary>Describes a load of <paramref name="url"/>; nothing is fetched until it is read.</summary>
        public TaskParameter LoadUrl(string url, TimeSpan? cacheDuration = null)
        {
            return new TaskParameter(url, cacheDuration ?? TimeSpan.FromDays(30));
        }

        internal async Task<byte[]> GetBytesAsync(TaskParameter parameter)
        {
            if (_cache.TryGetValue(parameter.Path, out var entry) && entry.Expires > DateTime.UtcNow)
            {
                return entry.Bytes;
            }
            var bytes = await _httpClient.GetByteArrayAsync(parameter.Path).ConfigureAwait(false);
            _cache[parameter.Path] = (bytes, DateTime.UtcNow + parameter.CacheDuration);
            return bytes;
        }

        internal void Invalidate(string key, bool removeSimilar)
        {
            foreach (var cached in _cache.Keys)
            {
                if (cached == key || (removeSimilar && key != null && cached.StartsWith(key, StringComparison.Ordinal)))
                {
                    _cache.TryRemove(cached, out _);
                }
            }
        }
    }
}

namespace FFImageLoading.Work
{
    /// <summary>One image load: the address and how long its bytes stay cached.</summary>
    public class TaskParameter
    {
        public TaskParameter(string path, TimeSpan cacheDuration)
        {
            Path = path;
            CacheDuration = cacheDuration;
        }

        public string Path { get; }

        public TimeSpan CacheDuration { get; }
    }
}

namespace FFImageLoading.Cache
{
    /// <summary>Which cache an invalidation clears; this stand-in has one cache for all.</summary>
    public enum CacheType
    {
        Memory,
        Disk,
        All
    }
}
