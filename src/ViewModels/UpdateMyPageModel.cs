using System.Collections.Generic;
using System.Threading.Tasks;
using ralnelia.Models;

namespace ralnelia.ViewModels
{
    /// <summary>
    /// The updates feed narrowed to the signed-in user's own updates.
    /// </summary>
    public class UpdateMyPageModel : UpdatePageModel
    {
        protected override Task<IEnumerable<UpdateFeedItem>> ReadFeedAsync(string updateType, int pageSize, int pageIndex, string keyword)
        {
            return _updateFeedService.GetMyUpdateFeedItemsAsync(updateType, pageSize, pageIndex, keyword);
        }
    }
}
