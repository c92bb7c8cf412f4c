/*
 * Supplies thumbnail lists for updates, games, highlights and stores, each returned as a task like
 * a real service call.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ralnelia.Services
{
    public interface IMockData
    {
        Task<IEnumerable<Thumbnail>> GetUpdatesAsync();
        Task<IEnumerable<Thumbnail>> GetGamesAsync();
        Task<IEnumerable<Thumbnail>> GetHighlightsAsync();
        Task<IEnumerable<Thumbnail>> GetStoresAsync();
    }
}
