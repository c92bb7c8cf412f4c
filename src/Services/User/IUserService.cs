/*
 * Contract for user accounts and social features: sign-in and registration, profile and images,
 * balling experience, mates and followers, highlights, challenges and notifications. Most writes
 * return a string and most reads return item collections. Several reads have overloads that add a
 * user id or paging arguments.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using ralnelia.Models;

namespace ralnelia.Services.User
{
    public interface IUserService
    {
        /// <summary>
        /// Returns a plain Task with no value, so callers cannot read settings from its result.
        /// </summary>
        Task GetServerSettingsAsync();

        Task AddSurveyAsync(SurveyItem surveyItem);

        /// <summary>
        /// Facebook sign-in passes the provider access token along with name and email, and returns
        /// a string like password sign-in does.
        /// </summary>
        Task<string> ValidateFbUserAsync(string acccessToken, string firstName, string lastName, string email);

        Task<string> ValidateUserAsync(string userName, string password);

        Task<string> RegisterUserAsync(string email, string password);

        Task<string> ConfirmUserEmailAsync();

        Task<PersonItem> GetPersonAsync();

        Task<PersonItem> GetPersonAsync(string userId);

        Task<string> PersonUpSertAsync(PersonItem item);

        /// <summary>
        /// Avatar and card uploads take the image as a string plus a file extension, not as a
        /// stream.
        /// </summary>
        Task<string> PersonAvatarUploadAsync(string image, string extension);

        Task<IEnumerable<LookupItem>> GetLookupItemsAsync(string lookupType);
        Task<string> PersonBallingExperienceUpSertAsync(PersonBallingExperienceItem item);
        /// <summary>
        /// Delete takes an int id, whereas the single-item read below takes a long.
        /// </summary>
        Task<string> PersonBallingExperienceDeleteAsync(int personBallingExperieceId);

        Task<IEnumerable<PersonBallingExperienceItem>> GetPersonBallingExperiencesAsync();
        Task<IEnumerable<PersonBallingExperienceItem>> GetPersonBallingExperiencesAsync(string mateUserId);

        Task<PersonBallingExperienceItem> GetPersonBallingExperienceAsync(long personBallingExperienceId);

        Task<string> PersonCardImageUploadAsync(string image, string extension);

        /// <summary>
        /// SearchRalneliaMateAsync differs by one letter from the paged SearchRalneliaMatesAsync
        /// below; check which one is called.
        /// </summary>
        Task<IEnumerable<RalneliaMateItem>> SearchRalneliaMateAsync(string keyword);
        /// <summary>
        /// Mate lists come in separate calls for current mates, requests, outgoing requests and
        /// suggestions, none of them paged.
        /// </summary>
        Task<IEnumerable<RalneliaMateItem>> GetRalneliaMatesAsync();

        Task<IEnumerable<RalneliaMateItem>> GetRalneliaMatesRequestAsync();

        /// <summary>
        /// Add, remove and confirm each pass a whole RalneliaMateItem rather than an id.
        /// </summary>
        Task<string> AddRalneliaMateAsync(RalneliaMateItem ralneliaMate);
        Task<string> RemoveRalneliaMateAsync(RalneliaMateItem ralneliaMate);

        Task<string> ConfirmRalneliaMateAsync(RalneliaMateItem ralneliaMate);

        Task<IEnumerable<RalneliaMateItem>> GetRalneliaMatesOutGoingAsync();

        Task<IEnumerable<RalneliaMateItem>> GetRalneliaMatesSuggestionAsync();

        Task<PersonHighlightItem> GetHighlightAsync();

        Task<IEnumerable<PersonHighlightItem>> GetPersonHighlightAsync();

        /// <summary>
        /// GetPersonHighlightAsync has three overloads: no arguments, a mate user id with paging,
        /// or paging alone.
        /// </summary>
        Task<IEnumerable<PersonHighlightItem>> GetPersonHighlightAsync(string mateUserId, int pageSize, int pageIndex);

        Task<string> PersonHighlightUpSertAsync(PersonHighlightItem item);
        Task<string> PersonHighlightDeleteAsync(long highlightId);

        Task<IEnumerable<PlayerComparisonsItem>> GetPlayerComparisonsAsync();
        Task<IEnumerable<RatingTotalsItem>> GetRatingTotalsAsync();

        /// <summary>
        /// Paged search and the follower and following lists all take the same pageSize, pageIndex,
        /// keyword and filterBy. GetPersonFollowers and GetPersonFollowing lack the Async suffix
        /// but still return tasks.
        /// </summary>
        Task<IEnumerable<RalneliaMateItem>> SearchRalneliaMatesAsync(int pageSize, int pageIndex, string keyword, string filterBy);

        Task<IEnumerable<RalneliaMateItem>> GetPersonFollowers(int pageSize, int pageIndex, string keyword, string filterBy);

        Task<IEnumerable<RalneliaMateItem>> GetPersonFollowing(int pageSize, int pageIndex, string keyword, string filterBy);

        Task<string> ForgotPasswordAsync(string email, string password);

        /// <summary>
        /// The two notification members are the only synchronous ones here. Adding a message
        /// reports its result as a bool.
        /// </summary>
        IEnumerable<NotificationMessageItem> GetNotificationMessages();

        bool AddNotificationMessage(NotificationMessageItem notificationMessageItem);

        Task<string> PersonHighlightUpSertMediaAsync(PersonHighlightItem item);

        Task<string> PersonAcceptChallengeAsync(PersonHighlightItem item);

        /// <summary>
        /// Boost and vote calls name the challenge by a long id and the acting user by a string.
        /// </summary>
        Task<string> PersonBoostChallengeAsync(long challengeId, string boostedBy);

        Task<string> PersonValidateChallengeAsync(PersonHighlightItem item);
        Task<IEnumerable<PersonHighlightItem>> GetPersonHighlightAsync(int pageSize, int pageIndex);

        Task<string> SendEmailToAdminAsync(NotifyAdminItem item);
        /// <summary>
        /// Also carries a highlight id and a challenger id. MasterVoteChallengeAsync instead
        /// identifies the master challenge.
        /// </summary>
        Task<string> PersonVoteChallengeAsync(long challengeId, string boostedBy,long hightlightId,long challengerId);
        Task<string> PersonHighlightUpSertMediaVideoAsync(PersonHighlightItem item);
        Task<string> PersonValidateHighlightAsync(PersonHighlightItem item);
        /// <summary>
        /// Joining a master challenge and accepting a challenge each come in a new form and an
        /// existing form, and all of them take a PersonHighlightItem.
        /// </summary>
        Task<string> JoinMasterChallengeNewAsync(PersonHighlightItem item);
        Task<string> JoinMasterChallengeExistingAsync(PersonHighlightItem item);
        Task<string> PersonAcceptChallengeExistingAsync(PersonHighlightItem item);
        Task<string> MasterVoteChallengeAsync(long challengeId, string userId, long masterChallengeId);
    }
}
