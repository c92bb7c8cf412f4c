/*
 * Paged reads of update feed items and their comments. Feed queries take updateType, pageSize,
 * pageIndex and keyword. There are variants for all items, the current user's items, mates' items
 * and master challenge entries.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using ralnelia.Models;

namespace ralnelia.Services.UpdateFeed
{
    public interface IUpdateFeedService
    {
        Task<IEnumerable<UpdateFeedItem>> GetUpdateFeedItemsAsync(string updateType, int pageSize, int pageIndex, string keyword);
        Task<IEnumerable<UpdateFeedItem>> GetMyUpdateFeedItemsAsync(string updateType, int pageSize, int pageIndex, string keyword);
        Task<IEnumerable<UpdateFeedItem>> GetMyMateUpdateFeedItemsAsync(string updateType, int pageSize, int pageIndex, string keyword);
        /// <summary>
        /// Regular and master comments both take a CommentItem and return a string. When read back,
        /// regular comments come as UpdateFeedCommentItem and master comments as
        /// MasterChallengeCommentItem.
        /// </summary>
        Task<string> AddCommentAsync(CommentItem comment);
        /// <summary>
        /// Comment reads are paged and keyed by a long id, but take no keyword or update type.
        /// </summary>
        Task<IEnumerable<UpdateFeedCommentItem>> GetCommentsAsync(long updateId, int pageSize, int pageIndex);
        Task<string> AddMasterCommentAsync(CommentItem comment);
        Task<IEnumerable<MasterChallengeCommentItem>> GetMasterCommentsAsync(long masterChallengeId, int pageSize, int pageIndex);
        Task<IEnumerable<UpdateFeedItem>> GetMasterChallengerItemsAsync(long masterChallengeId, string updateType, int pageSize, int pageIndex, string keyword);
    }
}
