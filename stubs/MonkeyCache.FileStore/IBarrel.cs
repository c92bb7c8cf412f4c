// Stand-in for the MonkeyCache.FileStore package: the cache's contract.
using System;

namespace MonkeyCache
{
    public interface IBarrel
    {
        void Add<T>(string key, T data, TimeSpan expireIn);

        /// <summary>
        /// The stored data, or default when it is missing or expired.
        /// </summary>
        T Get<T>(string key);

        /// <summary>
        /// False when the key is missing or expired.
        /// </summary>
        bool Exists(string key);

        void EmptyAll();
    }
}
