/*
 * Reads update-feed items and comments from the back end and posts new comments, all through
 * IRequestService with the stored access token. Each URL is the base endpoint plus
 * "api/UpdateFeed/" plus a method name. GET calls add a query string, and the four feed listings
 * share one query built by FeedQuery. The token is read from settings on every call, so a sign-in
 * that stores a new token takes effect on the next request.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ralnelia.Models;
using ralnelia.Services.Request;
using ralnelia.Services.Settings;

namespace ralnelia.Services.UpdateFeed
{
    /// <summary>
    /// Each method is one request to api/UpdateFeed/{method name without Async}.
    /// </summary>
    public class UpdateFeedService : IUpdateFeedService
    {
        private readonly IRequestService _requestService;
        private readonly ISettingsService _settingsService;

        /// <summary>
        /// Both services are injected; this class keeps no state of its own beyond them.
        /// </summary>
        public UpdateFeedService(IRequestService requestService, ISettingsService settingsService)
        {
            _requestService = requestService;
            _settingsService = settingsService;
        }

        private static string Route(string method)
        {
            // No separator is added, so BaseEndpoint must end with "/" for the route to join into
            // a valid path.
            return GlobalSetting.Instance.BaseEndpoint + "api/UpdateFeed/" + method;
        }

        private static string FeedQuery(string updateType, int pageSize, int pageIndex, string keyword)
        {
            // Null text becomes empty and text is percent-escaped. For example, updateType "All",
            // pageSize 10, pageIndex 0 and keyword "a b&c" give
            // "?updateType=All&pageSize=10&pageIndex=0&keyword=a%20b%26c".
            return $"?updateType={Uri.EscapeDataString(updateType ?? "")}&pageSize={pageSize}&pageIndex={pageIndex}&keyword={Uri.EscapeDataString(keyword ?? "")}";
        }

        private Task<T> GetAsync<T>(string method, string query)
        {
            // The query must start with "?", because it is appended to the route unchanged.
            return _requestService.GetAsync<T>(Route(method) + query, _settingsService.AuthAccessToken);
        }

        public Task<IEnumerable<UpdateFeedItem>> GetUpdateFeedItemsAsync(string updateType, int pageSize, int pageIndex, string keyword)
        {
            return GetAsync<IEnumerable<UpdateFeedItem>>("GetUpdateFeedItems", FeedQuery(updateType, pageSize, pageIndex, keyword));
        }

        public Task<IEnumerable<UpdateFeedItem>> GetMyUpdateFeedItemsAsync(string updateType, int pageSize, int pageIndex, string keyword)
        {
            return GetAsync<IEnumerable<UpdateFeedItem>>("GetMyUpdateFeedItems", FeedQuery(updateType, pageSize, pageIndex, keyword));
        }

        public Task<IEnumerable<UpdateFeedItem>> GetMyMateUpdateFeedItemsAsync(string updateType, int pageSize, int pageIndex, string keyword)
        {
            return GetAsync<IEnumerable<UpdateFeedItem>>("GetMyMateUpdateFeedItems", FeedQuery(updateType, pageSize, pageIndex, keyword));
        }

        public Task<IEnumerable<UpdateFeedItem>> GetMasterChallengerItemsAsync(long masterChallengeId, string updateType, int pageSize, int pageIndex, string keyword)
        {
            // The extra parameter starts with "&", because FeedQuery has already opened the query
            // with "?".
            return GetAsync<IEnumerable<UpdateFeedItem>>("GetMasterChallengerItems", FeedQuery(updateType, pageSize, pageIndex, keyword) + $"&masterChallengeId={masterChallengeId}");
        }

        public Task<string> AddCommentAsync(CommentItem comment)
        {
            // The reply is parsed as a JSON string and returned as is.
            return _requestService.PostAsync<CommentItem, string>(Route("AddComment"), comment, _settingsService.AuthAccessToken);
        }

        public Task<IEnumerable<UpdateFeedCommentItem>> GetCommentsAsync(long updateId, int pageSize, int pageIndex)
        {
            // Numbers are interpolated without escaping; only text values go through
            // EscapeDataString.
            return GetAsync<IEnumerable<UpdateFeedCommentItem>>("GetComments", $"?updateId={updateId}&pageSize={pageSize}&pageIndex={pageIndex}");
        }

        public Task<string> AddMasterCommentAsync(CommentItem comment)
        {
            return _requestService.PostAsync<CommentItem, string>(Route("AddMasterComment"), comment, _settingsService.AuthAccessToken);
        }

        public Task<IEnumerable<MasterChallengeCommentItem>> GetMasterCommentsAsync(long masterChallengeId, int pageSize, int pageIndex)
        {
            return GetAsync<IEnumerable<MasterChallengeCommentItem>>("GetMasterComments", $"?masterChallengeId={masterChallengeId}&pageSize={pageSize}&pageIndex={pageIndex}");
        }
    }
}
