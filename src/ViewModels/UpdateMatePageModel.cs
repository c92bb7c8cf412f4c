using System.Collections.Generic;
using System.Threading.Tasks;
using ralnelia.Models;

namespace ralnelia.ViewModels
{
    /// <summary>
    /// The updates feed narrowed to the players the signed-in user follows.
    /// </summary>
    public class UpdateMatePageModel : UpdatePageModel
    {
        protected override Task<IEnumerable<UpdateFeedItem>> ReadFeedAsync(string updateType, int pageSize, int pageIndex, string keyword)
        {
            return _updateFeedService.GetMyMateUpdateFeedItemsAsync(updateType, pageSize, pageIndex, keyword);
        }
    }
}
