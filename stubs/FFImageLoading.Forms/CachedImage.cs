// Stand-in for the FFImageLoading package: the Forms image view and the stream read of a load.
using System.IO;
using System.Threading.Tasks;
using FFImageLoading.Cache;
using FFImageLoading.Work;
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
    /// <summary>An image view whose downloads share the <see cref="ImageService"/> cache.</summary>
    public class CachedImage : Image
    {
        /// <summary>
        /// Drops <paramref name="key"/> from the cache (with <paramref name="removeSimilar"/>, every
        /// key starting with it), so the next load downloads again.
        /// </summary>
        public static Task InvalidateCache(string key, CacheType cacheType, bool removeSimilar = false)
        {
            ImageService.Instance.Invalidate(key, removeSimilar);
            return Task.CompletedTask;
        }
    }

    /// <summary>Reads a load as a stream.</summary>
    public static class TaskParameterExtensions
    {
        /// <summary>The image's bytes, from the cache or downloaded, as the server sent them.</summary>
        public static async Task<Stream> AsPNGStreamAsync(this TaskParameter parameter)
        {
            return new MemoryStream(await ImageService.Instance.GetBytesAsync(parameter).ConfigureAwait(false));
        }
    }
}
