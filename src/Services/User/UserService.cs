/*
 * Calls the back end's api/User endpoints for accounts, profiles, mates, highlights and
 * challenges. GET calls add a query string, and POST calls send a JSON body and expect a JSON
 * string back. Sign-in stores the returned token and identity in ISettingsService, and the Token
 * property reads that token afresh, so later requests use it. GetServerSettingsAsync copies the
 * server's version number and force-update flag into the settings. Notification messages never
 * reach the server; they are kept as one list in the MonkeyCache Barrel on the device.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MonkeyCache.FileStore;
using ralnelia.Models;
using ralnelia.Services.Request;
using ralnelia.Services.Settings;

namespace ralnelia.Services.User
{
    /// <summary>
    /// Each method is one request to api/User/{method name without Async}; notification
    /// messages are kept on the device instead.
    /// </summary>
    public class UserService : IUserService
    {
        /// <summary>
        /// Barrel key for the whole notification list; changing it leaves the list saved under the
        /// old key unread.
        /// </summary>
        private const string NotificationMessagesKey = "notificationmessages";
        private readonly IRequestService _requestService;
        private readonly ISettingsService _settingsService;

        public UserService(IRequestService requestService, ISettingsService settingsService)
        {
            _requestService = requestService;
            _settingsService = settingsService;
        }

        /// <summary>
        /// Read on every request. Before sign-in it is empty, and RequestService then sends no
        /// Authorization header.
        /// </summary>
        private string Token => _settingsService.AuthAccessToken;

        private static string Route(string method)
        {
            // No separator is added, so BaseEndpoint must end with "/".
            return GlobalSetting.Instance.BaseEndpoint + "api/User/" + method;
        }

        private static string Escape(string value)
        {
            // Null becomes empty, and reserved characters are escaped; for example, "a+b" becomes
            // "a%2Bb".
            return Uri.EscapeDataString(value ?? "");
        }

        /// <summary>
        /// Callers pass a query that starts with "?", or nothing for a bare route.
        /// </summary>
        private Task<T> GetAsync<T>(string method, string query = "")
        {
            return _requestService.GetAsync<T>(Route(method) + query, Token);
        }

        private Task<string> PostAsync<TRequest>(string method, TRequest data)
        {
            // Every POST made through this helper expects a JSON string reply, which is passed
            // back to the caller.
            return _requestService.PostAsync<TRequest, string>(Route(method), data, Token);
        }

        #region Account

        /// <summary>
        /// Reads the server's version and force-update flag into the settings.
        /// </summary>
        public async Task GetServerSettingsAsync()
        {
            // If the request throws, the exception reaches the caller and neither setting is
            // changed.
            var reply = await GetAsync<ServerSettingsReply>("GetServerSettings");
            // Both settings are written only after the whole reply has arrived and been parsed.
            _settingsService.ServerVersionNo = reply.ServerVersionNo;
            _settingsService.ForceUpdateApp = reply.ForceUpdateApp;
        }

        public Task AddSurveyAsync(SurveyItem surveyItem)
        {
            // The string reply is still read, but the method's Task has no result, so the caller
            // does not see it.
            return PostAsync("AddSurvey", surveyItem);
        }

        public Task<string> ValidateFbUserAsync(string acccessToken, string firstName, string lastName, string email)
        {
            // The anonymous object's property names become the JSON field names, so the parameter
            // names as they stand are what the server receives.
            return SignInAsync("ValidateFbUser", new { acccessToken, firstName, lastName, email });
        }

        public Task<string> ValidateUserAsync(string userName, string password)
        {
            // Posted with the current Token, which is empty before the first sign-in.
            return SignInAsync("ValidateUser", new { userName, password });
        }

        /// <summary>
        /// On "SUCCESS" keeps the token and the user in the settings; any other message is returned.
        /// </summary>
        private async Task<string> SignInAsync(string method, object credentials)
        {
            // Typed as object so that each caller's anonymous credentials serialize with their own
            // properties.
            var reply = await _requestService.PostAsync<object, SignInReply>(Route(method), credentials, Token);
            // The comparison is exact and case-sensitive; a reply of "Success" stores nothing and
            // is returned like any other message.
            if (reply.Message == "SUCCESS")
            {
                // Once this is stored, every later call of this service sends the new token
                // through the Token property.
                _settingsService.AuthAccessToken = reply.Token;
                _settingsService.UserId = reply.UserId;
                _settingsService.UserName = reply.UserName;
                _settingsService.FullName = reply.FullName;
            }
            // Returned in both cases, so callers decide what to do from the message text.
            return reply.Message;
        }

        public Task<string> RegisterUserAsync(string email, string password)
        {
            return PostAsync("RegisterUser", new { email, password });
        }

        public Task<string> ConfirmUserEmailAsync()
        {
            // The empty object serializes to {}; only the Authorization header identifies the
            // user.
            return PostAsync("ConfirmUserEmail", new { });
        }

        public Task<string> ForgotPasswordAsync(string email, string password)
        {
            return PostAsync("ForgotPassword", new { email, password });
        }

        #endregion

        #region Profile

        public Task<PersonItem> GetPersonAsync()
        {
            return GetAsync<PersonItem>("GetPerson");
        }

        public Task<PersonItem> GetPersonAsync(string userId)
        {
            // Same route as the overload with no arguments, but with a userId in the query.
            return GetAsync<PersonItem>("GetPerson", $"?userId={Escape(userId)}");
        }

        public Task<string> PersonUpSertAsync(PersonItem item)
        {
            return PostAsync("PersonUpSert", item);
        }

        public Task<string> PersonAvatarUploadAsync(string image, string extension)
        {
            return PostAsync("PersonAvatarUpload", new { image, extension });
        }

        public Task<string> PersonCardImageUploadAsync(string image, string extension)
        {
            return PostAsync("PersonCardImageUpload", new { image, extension });
        }

        public Task<IEnumerable<LookupItem>> GetLookupItemsAsync(string lookupType)
        {
            return GetAsync<IEnumerable<LookupItem>>("GetLookupItems", $"?lookupType={Escape(lookupType)}");
        }

        public Task<string> PersonBallingExperienceUpSertAsync(PersonBallingExperienceItem item)
        {
            return PostAsync("PersonBallingExperienceUpSert", item);
        }

        public Task<string> PersonBallingExperienceDeleteAsync(int personBallingExperieceId)
        {
            // The parameter name is sent as the JSON field name, spelled as it stands.
            return PostAsync("PersonBallingExperienceDelete", new { personBallingExperieceId });
        }

        public Task<IEnumerable<PersonBallingExperienceItem>> GetPersonBallingExperiencesAsync()
        {
            return GetAsync<IEnumerable<PersonBallingExperienceItem>>("GetPersonBallingExperiences");
        }

        public Task<IEnumerable<PersonBallingExperienceItem>> GetPersonBallingExperiencesAsync(string mateUserId)
        {
            // Same route as the overload with no arguments, with the mate's id added to the query.
            return GetAsync<IEnumerable<PersonBallingExperienceItem>>("GetPersonBallingExperiences", $"?mateUserId={Escape(mateUserId)}");
        }

        public Task<PersonBallingExperienceItem> GetPersonBallingExperienceAsync(long personBallingExperienceId)
        {
            return GetAsync<PersonBallingExperienceItem>("GetPersonBallingExperience", $"?personBallingExperienceId={personBallingExperienceId}");
        }

        public Task<IEnumerable<PlayerComparisonsItem>> GetPlayerComparisonsAsync()
        {
            return GetAsync<IEnumerable<PlayerComparisonsItem>>("GetPlayerComparisons");
        }

        public Task<IEnumerable<RatingTotalsItem>> GetRatingTotalsAsync()
        {
            return GetAsync<IEnumerable<RatingTotalsItem>>("GetRatingTotals");
        }

        public Task<string> SendEmailToAdminAsync(NotifyAdminItem item)
        {
            return PostAsync("SendEmailToAdmin", item);
        }

        #endregion

        #region Mates

        public Task<IEnumerable<RalneliaMateItem>> SearchRalneliaMateAsync(string keyword)
        {
            return GetAsync<IEnumerable<RalneliaMateItem>>("SearchRalneliaMate", $"?keyword={Escape(keyword)}");
        }

        public Task<IEnumerable<RalneliaMateItem>> GetRalneliaMatesAsync()
        {
            return GetAsync<IEnumerable<RalneliaMateItem>>("GetRalneliaMates");
        }

        public Task<IEnumerable<RalneliaMateItem>> GetRalneliaMatesRequestAsync()
        {
            return GetAsync<IEnumerable<RalneliaMateItem>>("GetRalneliaMatesRequest");
        }

        public Task<string> AddRalneliaMateAsync(RalneliaMateItem ralneliaMate)
        {
            return PostAsync("AddRalneliaMate", ralneliaMate);
        }

        public Task<string> RemoveRalneliaMateAsync(RalneliaMateItem ralneliaMate)
        {
            return PostAsync("RemoveRalneliaMate", ralneliaMate);
        }

        public Task<string> ConfirmRalneliaMateAsync(RalneliaMateItem ralneliaMate)
        {
            return PostAsync("ConfirmRalneliaMate", ralneliaMate);
        }

        public Task<IEnumerable<RalneliaMateItem>> GetRalneliaMatesOutGoingAsync()
        {
            return GetAsync<IEnumerable<RalneliaMateItem>>("GetRalneliaMatesOutGoing");
        }

        public Task<IEnumerable<RalneliaMateItem>> GetRalneliaMatesSuggestionAsync()
        {
            return GetAsync<IEnumerable<RalneliaMateItem>>("GetRalneliaMatesSuggestion");
        }

        public Task<IEnumerable<RalneliaMateItem>> SearchRalneliaMatesAsync(int pageSize, int pageIndex, string keyword, string filterBy)
        {
            return GetAsync<IEnumerable<RalneliaMateItem>>("SearchRalneliaMates", PageQuery(pageSize, pageIndex, keyword, filterBy));
        }

        public Task<IEnumerable<RalneliaMateItem>> GetPersonFollowers(int pageSize, int pageIndex, string keyword, string filterBy)
        {
            return GetAsync<IEnumerable<RalneliaMateItem>>("GetPersonFollowers", PageQuery(pageSize, pageIndex, keyword, filterBy));
        }

        public Task<IEnumerable<RalneliaMateItem>> GetPersonFollowing(int pageSize, int pageIndex, string keyword, string filterBy)
        {
            return GetAsync<IEnumerable<RalneliaMateItem>>("GetPersonFollowing", PageQuery(pageSize, pageIndex, keyword, filterBy));
        }

        private static string PageQuery(int pageSize, int pageIndex, string keyword, string filterBy)
        {
            // For example, pageSize 20, pageIndex 1, keyword "jo" and a null filterBy give
            // "?pageSize=20&pageIndex=1&keyword=jo&filterBy=".
            return $"?pageSize={pageSize}&pageIndex={pageIndex}&keyword={Escape(keyword)}&filterBy={Escape(filterBy)}";
        }

        #endregion

        #region Highlights and challenges

        public Task<PersonHighlightItem> GetHighlightAsync()
        {
            return GetAsync<PersonHighlightItem>("GetHighlight");
        }

        public Task<IEnumerable<PersonHighlightItem>> GetPersonHighlightAsync()
        {
            return GetAsync<IEnumerable<PersonHighlightItem>>("GetPersonHighlight");
        }

        public Task<IEnumerable<PersonHighlightItem>> GetPersonHighlightAsync(string mateUserId, int pageSize, int pageIndex)
        {
            // Same route as the other GetPersonHighlightAsync overloads; which parameters are sent
            // depends on the overload.
            return GetAsync<IEnumerable<PersonHighlightItem>>("GetPersonHighlight", $"?mateUserId={Escape(mateUserId)}&pageSize={pageSize}&pageIndex={pageIndex}");
        }

        public Task<IEnumerable<PersonHighlightItem>> GetPersonHighlightAsync(int pageSize, int pageIndex)
        {
            return GetAsync<IEnumerable<PersonHighlightItem>>("GetPersonHighlight", $"?pageSize={pageSize}&pageIndex={pageIndex}");
        }

        public Task<string> PersonHighlightUpSertAsync(PersonHighlightItem item)
        {
            return PostAsync("PersonHighlightUpSert", item);
        }

        public Task<string> PersonHighlightDeleteAsync(long highlightId)
        {
            return PostAsync("PersonHighlightDelete", new { highlightId });
        }

        public Task<string> PersonHighlightUpSertMediaAsync(PersonHighlightItem item)
        {
            return PostAsync("PersonHighlightUpSertMedia", item);
        }

        public Task<string> PersonHighlightUpSertMediaVideoAsync(PersonHighlightItem item)
        {
            return PostAsync("PersonHighlightUpSertMediaVideo", item);
        }

        public Task<string> PersonValidateHighlightAsync(PersonHighlightItem item)
        {
            return PostAsync("PersonValidateHighlight", item);
        }

        public Task<string> PersonAcceptChallengeAsync(PersonHighlightItem item)
        {
            return PostAsync("PersonAcceptChallenge", item);
        }

        public Task<string> PersonAcceptChallengeExistingAsync(PersonHighlightItem item)
        {
            return PostAsync("PersonAcceptChallengeExisting", item);
        }

        public Task<string> PersonValidateChallengeAsync(PersonHighlightItem item)
        {
            return PostAsync("PersonValidateChallenge", item);
        }

        public Task<string> PersonBoostChallengeAsync(long challengeId, string boostedBy)
        {
            // The anonymous object's property names become the JSON field names.
            return PostAsync("PersonBoostChallenge", new { challengeId, boostedBy });
        }

        public Task<string> PersonVoteChallengeAsync(long challengeId, string boostedBy, long hightlightId, long challengerId)
        {
            // Field names, including hightlightId, go to the server exactly as spelled here.
            return PostAsync("PersonVoteChallenge", new { challengeId, boostedBy, hightlightId, challengerId });
        }

        public Task<string> JoinMasterChallengeNewAsync(PersonHighlightItem item)
        {
            return PostAsync("JoinMasterChallengeNew", item);
        }

        public Task<string> JoinMasterChallengeExistingAsync(PersonHighlightItem item)
        {
            return PostAsync("JoinMasterChallengeExisting", item);
        }

        public Task<string> MasterVoteChallengeAsync(long challengeId, string userId, long masterChallengeId)
        {
            return PostAsync("MasterVoteChallenge", new { challengeId, userId, masterChallengeId });
        }

        #endregion

        #region Notification messages

        /// <summary>
        /// The received push messages kept on the device, newest first.
        /// </summary>
        public IEnumerable<NotificationMessageItem> GetNotificationMessages()
        {
            // When the key is absent, the method returns a new empty list rather than null.
            return Barrel.Current.Exists(NotificationMessagesKey)
                ? Barrel.Current.Get<List<NotificationMessageItem>>(NotificationMessagesKey)
                : new List<NotificationMessageItem>();
        }

        public bool AddNotificationMessage(NotificationMessageItem notificationMessageItem)
        {
            // Reads the whole saved list, so the new item is added to what is on the device.
            var messages = GetNotificationMessages().ToList();
            // Inserting at index 0 keeps the newest message first.
            messages.Insert(0, notificationMessageItem);
            // The whole list is written back, so the 30-day expiry restarts with every message
            // added and covers the full list, not only the new item.
            Barrel.Current.Add(key: NotificationMessagesKey, data: messages, expireIn: TimeSpan.FromDays(30));
            // Returns true in every case; a failure in Barrel surfaces as an exception.
            return true;
        }

        #endregion

        /// <summary>
        /// Shape of the GetServerSettings reply; Json.NET fills it by matching property names to
        /// JSON fields.
        /// </summary>
        private class ServerSettingsReply
        {
            public string ServerVersionNo { get; set; }
            public bool ForceUpdateApp { get; set; }
        }

        /// <summary>
        /// Shape of the sign-in reply. Only Message is read when sign-in fails; the other fields
        /// are stored only on "SUCCESS".
        /// </summary>
        private class SignInReply
        {
            public string Message { get; set; }
            public string Token { get; set; }
            public string UserId { get; set; }
            public string UserName { get; set; }
            public string FullName { get; set; }
        }
    }
}
