// Stand-in for the app's back end: every record in memory, saved to store.json in the data folder after each write.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using ralnelia.Helper;
using ralnelia.Models;

namespace Server
{
    /// <summary>
    /// What store.json holds; seed.json is the same shape with only settings, lookups and master challenges.
    /// </summary>
    public class Data
    {
        public long NextId { get; set; } = 1;
        public ServerSettings Settings { get; set; } = new ServerSettings();
        public Dictionary<string, List<string>> Lookups { get; set; } = new Dictionary<string, List<string>>();
        public List<Account> Accounts { get; set; } = new List<Account>();
        /// <summary>Bearer token to user id.</summary>
        public Dictionary<string, string> Tokens { get; set; } = new Dictionary<string, string>();
        /// <summary>Reset token to the account's id with the new password's hash.</summary>
        public Dictionary<string, Account> Resets { get; set; } = new Dictionary<string, Account>();
        public List<PersonItem> Persons { get; set; } = new List<PersonItem>();
        public List<PersonBallingExperienceItem> Experiences { get; set; } = new List<PersonBallingExperienceItem>();
        public List<Follow> Follows { get; set; } = new List<Follow>();
        public List<PersonHighlightItem> Highlights { get; set; } = new List<PersonHighlightItem>();
        public List<Act> Acts { get; set; } = new List<Act>();
        public List<MasterChallenge> MasterChallenges { get; set; } = new List<MasterChallenge>();
        public List<UpdateFeedItem> Feed { get; set; } = new List<UpdateFeedItem>();
        public List<UpdateFeedCommentItem> Comments { get; set; } = new List<UpdateFeedCommentItem>();
        public List<MasterChallengeCommentItem> MasterComments { get; set; } = new List<MasterChallengeCommentItem>();
        public List<NotifyAdminItem> Reports { get; set; } = new List<NotifyAdminItem>();
        public List<SurveyItem> Surveys { get; set; } = new List<SurveyItem>();
    }

    public class ServerSettings
    {
        public string ServerVersionNo { get; set; }
        public bool ForceUpdateApp { get; set; }
    }

    public class Account
    {
        public string Id { get; set; }
        public string Email { get; set; }
        public string Salt { get; set; }
        public string Hash { get; set; }
    }

    public class Follow
    {
        public string UserId { get; set; }
        public string MateUserId { get; set; }
    }

    /// <summary>
    /// A player's act on a challenge: an entry, a vote or a boost, on a highlight's challenge or a master challenge.
    /// </summary>
    public class Act
    {
        public const string Entry = "entry";
        public const string Vote = "vote";
        public const string Boost = "boost";
        public const string MasterEntry = "masterentry";
        public const string MasterVote = "mastervote";

        public string Kind { get; set; }
        public long ChallengeId { get; set; }
        public long HighlightId { get; set; }
        public string UserId { get; set; }
    }

    public class MasterChallenge
    {
        public long Id { get; set; }
        public string Title { get; set; }
        public string Message { get; set; }
        public DateTime EndDate { get; set; }
    }

    /// <summary>
    /// The back end's records and the work of each route. Not thread-safe: Program calls it under one lock.
    /// </summary>
    public partial class Store
    {
        public const string Success = "SUCCESS";
        private readonly string _file;
        private readonly Data _data;

        public Store(string folder, string seedFile)
        {
            Folder = folder;
            Directory.CreateDirectory(folder);
            _file = Path.Combine(folder, "store.json");
            if (File.Exists(_file))
            {
                _data = JsonConvert.DeserializeObject<Data>(File.ReadAllText(_file));
                return;
            }
            _data = JsonConvert.DeserializeObject<Data>(File.ReadAllText(seedFile));
            foreach (var master in _data.MasterChallenges)
            {
                var item = AddEvent(null, UpdateTypeConstant.CHALLENGES, $"Master challenge: {master.Title}. {master.Message}");
                item.FullName = "ralneLia";
                item.MasterChallengeId = master.Id;
            }
            Save();
        }

        /// <summary>
        /// The data folder; uploaded images are kept under its files/ folder.
        /// </summary>
        public string Folder { get; }

        /// <summary>
        /// The URL the current request came to, ending with "/"; stored links are relative to it.
        /// </summary>
        public string BaseUrl { get; set; }

        public ServerSettings Settings => _data.Settings;

        public void Save()
        {
            File.WriteAllText(_file, JsonConvert.SerializeObject(_data, Formatting.Indented));
        }

        #region Helpers

        private long NextId()
        {
            return _data.NextId++;
        }

        private PersonItem Person(string userId)
        {
            return _data.Persons.FirstOrDefault(p => p.UserId == userId);
        }

        private PersonHighlightItem Highlight(long id)
        {
            return _data.Highlights.FirstOrDefault(h => h.Id == id);
        }

        private bool Following(string userId, string mateUserId)
        {
            return _data.Follows.Any(f => f.UserId == userId && f.MateUserId == mateUserId);
        }

        private string Abs(string path)
        {
            return string.IsNullOrEmpty(path) || path.Contains("://") ? path : BaseUrl + path;
        }

        private static T Clone<T>(T item)
        {
            return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(item));
        }

        /// <summary>
        /// pageIndex counts from 1; a pageSize of 0 gives everything.
        /// </summary>
        private static List<T> Page<T>(IEnumerable<T> items, int pageSize, int pageIndex)
        {
            return (pageSize <= 0 ? items : items.Skip((Math.Max(pageIndex, 1) - 1) * pageSize).Take(pageSize)).ToList();
        }

        /// <summary>
        /// True when the keyword is empty or one of the texts contains it, ignoring case.
        /// </summary>
        private static bool Matches(string keyword, params string[] texts)
        {
            return string.IsNullOrWhiteSpace(keyword) || texts.Any(t => (t ?? "").Contains(keyword.Trim(), StringComparison.OrdinalIgnoreCase));
        }

        #endregion

        #region Accounts

        public string UserOf(string authorization)
        {
            const string prefix = "Bearer ";
            if (authorization == null || !authorization.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }
            return _data.Tokens.TryGetValue(authorization.Substring(prefix.Length).Trim(), out var userId) ? userId : null;
        }

        private Account AccountOf(string email)
        {
            email = (email ?? "").Trim();
            return _data.Accounts.FirstOrDefault(a => string.Equals(a.Email, email, StringComparison.OrdinalIgnoreCase));
        }

        private static Account Hashed(string id, string password)
        {
            var salt = RandomNumberGenerator.GetBytes(16);
            return new Account { Id = id, Salt = Convert.ToBase64String(salt), Hash = Convert.ToBase64String(Hash(password, salt)) };
        }

        private static byte[] Hash(string password, byte[] salt)
        {
            return Rfc2898DeriveBytes.Pbkdf2(Encoding.UTF8.GetBytes(password), salt, 100000, HashAlgorithmName.SHA256, 32);
        }

        private static string NewToken()
        {
            return Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
        }

        /// <summary>
        /// The reply UserService reads: Message ("SUCCESS" or why not), Token, UserId, UserName, FullName.
        /// </summary>
        public object SignIn(string email, string password)
        {
            var account = AccountOf(email);
            if (account == null || string.IsNullOrEmpty(password)
                || !CryptographicOperations.FixedTimeEquals(Hash(password, Convert.FromBase64String(account.Salt)), Convert.FromBase64String(account.Hash)))
            {
                return new { Message = "The email or password is not correct." };
            }
            var token = NewToken();
            _data.Tokens[token] = account.Id;
            return new { Message = Success, Token = token, UserId = account.Id, UserName = account.Email, FullName = Person(account.Id)?.FullName ?? "" };
        }

        public string Register(string email, string password)
        {
            email = (email ?? "").Trim();
            if (email.Length == 0 || (password ?? "").Length < 6)
            {
                return "Please enter an email and a password of at least 6 characters.";
            }
            if (AccountOf(email) != null)
            {
                return "This email is already registered. Please sign in.";
            }
            var account = Hashed(Guid.NewGuid().ToString(), password);
            account.Email = email;
            _data.Accounts.Add(account);
            _data.Persons.Add(new PersonItem { UserId = account.Id, AspNetUserId = account.Id, Email = email, UserType = "Player" });
            return Success;
        }

        /// <summary>
        /// Keeps the new password until the link written to the console is opened.
        /// </summary>
        public string ForgotPassword(string email, string password)
        {
            var account = AccountOf(email);
            if (account == null)
            {
                return "No account uses this email.";
            }
            if ((password ?? "").Length < 6)
            {
                return "Password must be at least 6 characters";
            }
            var token = NewToken();
            _data.Resets[token] = Hashed(account.Id, password);
            Console.WriteLine($"Password reset for {account.Email}: {BaseUrl}api/User/ResetPassword?token={token}");
            return Success;
        }

        public string ResetPassword(string token)
        {
            if (token == null || !_data.Resets.Remove(token, out var reset))
            {
                return "This link is not valid or has already been used.";
            }
            var account = _data.Accounts.First(a => a.Id == reset.Id);
            account.Salt = reset.Salt;
            account.Hash = reset.Hash;
            return "Your password has been reset. You can now sign in with your new password.";
        }

        #endregion

        #region Profile

        public PersonItem GetPerson(string userId)
        {
            var person = Person(userId);
            if (person == null)
            {
                return null;
            }
            var copy = Clone(person);
            copy.AvatarUrl = Abs(copy.AvatarUrl);
            copy.CardImageUrl = Abs(copy.CardImageUrl);
            return copy;
        }

        /// <summary>
        /// Replaces the profile but keeps the email and images, which have their own routes. Answers "success".
        /// </summary>
        public string PersonUpSert(string me, PersonItem item)
        {
            if (string.IsNullOrWhiteSpace(item.FirstName))
            {
                return "First name is required";
            }
            var old = Person(me);
            item.UserId = me;
            item.AspNetUserId = me;
            item.Email = old.Email;
            item.AvatarUrl = old.AvatarUrl;
            item.CardImageUrl = old.CardImageUrl;
            _data.Persons[_data.Persons.IndexOf(old)] = item;
            AddEvent(me, UpdateTypeConstant.PROFILE, string.IsNullOrEmpty(old.FirstName) ? $"joined ralneLia as a {item.UserType}." : "updated the profile.");
            return "success";
        }

        /// <summary>
        /// Keeps a base64 image as files/{kind}/{user id}.{extension} and returns that path, or null.
        /// </summary>
        private string SaveImage(string me, string image, string extension, string kind)
        {
            byte[] bytes;
            try
            {
                bytes = Convert.FromBase64String(image ?? "");
            }
            catch (FormatException)
            {
                return null;
            }
            if (bytes.Length == 0)
            {
                return null;
            }
            extension = new string((extension ?? "").Where(char.IsLetterOrDigit).ToArray());
            var folder = Path.Combine(Folder, "files", kind);
            Directory.CreateDirectory(folder);
            var name = $"{me}.{(extension.Length > 0 ? extension : "png")}";
            File.WriteAllBytes(Path.Combine(folder, name), bytes);
            return $"files/{kind}/{name}";
        }

        public string PersonAvatarUpload(string me, string image, string extension)
        {
            var path = SaveImage(me, image, extension, "avatars");
            if (path == null)
            {
                return "The image could not be read.";
            }
            Person(me).AvatarUrl = path;
            AddEvent(me, UpdateTypeConstant.PROFILE, "has a new profile picture.", new PersonHighlightItem { MediaType = MediaTypeConstant.IMAGE, HighlightLink = path });
            return Success;
        }

        /// <summary>
        /// The card's URL names its thumbnail; without the "thumbnail" segment it is the full size (the same file here).
        /// </summary>
        public string PersonCardImageUpload(string me, string image, string extension)
        {
            var path = SaveImage(me, image, extension, "cards");
            if (path == null)
            {
                return "The image could not be read.";
            }
            Person(me).CardImageUrl = path.Replace("files/cards/", "files/cards/thumbnail/");
            AddEvent(me, UpdateTypeConstant.PROFILE, "has a new player card.", new PersonHighlightItem { MediaType = MediaTypeConstant.IMAGE, HighlightLink = path });
            return Success;
        }

        public List<LookupItem> GetLookupItems(string lookupKey)
        {
            return _data.Lookups.TryGetValue(lookupKey ?? "", out var values)
                ? values.Select(v => new LookupItem { LookupKey = lookupKey, LookupValue = v }).ToList()
                : new List<LookupItem>();
        }

        public List<PersonBallingExperienceItem> GetPersonBallingExperiences(string userId)
        {
            return _data.Experiences.Where(e => e.UserId == userId).OrderByDescending(e => e.StartDateLocal).ToList();
        }

        public PersonBallingExperienceItem GetPersonBallingExperience(long id)
        {
            return _data.Experiences.FirstOrDefault(e => e.Id == id);
        }

        /// <summary>
        /// Answers the experience's id, which the page reads back.
        /// </summary>
        public string PersonBallingExperienceUpSert(string me, PersonBallingExperienceItem item)
        {
            if (string.IsNullOrEmpty(item.BallingExperienceType))
            {
                return "Please select type";
            }
            item.UserId = me;
            if (item.Id == 0)
            {
                item.Id = (int)NextId();
                _data.Experiences.Add(item);
                AddEvent(me, UpdateTypeConstant.BALLINGEXPERIENCE, $"added a balling experience: {item.BallingExperienceType}, {item.Role}.");
                return item.Id.ToString();
            }
            var index = _data.Experiences.FindIndex(e => e.Id == item.Id && e.UserId == me);
            if (index < 0)
            {
                return "This balling experience was not found.";
            }
            _data.Experiences[index] = item;
            return item.Id.ToString();
        }

        public string PersonBallingExperienceDelete(string me, int id)
        {
            return _data.Experiences.RemoveAll(e => e.Id == id && e.UserId == me) > 0 ? Success : "This balling experience was not found.";
        }

        public string SendEmailToAdmin(string me, NotifyAdminItem item)
        {
            item.AspNetUserId = me;
            _data.Reports.Add(item);
            Console.WriteLine($"Report to admins from {Person(me)?.Email}: user {item.ReportedUserId} ({Person(item.ReportedUserId)?.FullName}), item {item.HighlightId}: {item.UrlLink}");
            return Success;
        }

        public string AddSurvey(string me, SurveyItem item)
        {
            item.AspNetUserId = me;
            _data.Surveys.Add(item);
            return Success;
        }

        #endregion

        #region Mates

        /// <summary>
        /// Players with a name: everyone, my "followers" or my "following", narrowed by keyword and by
        /// filterBy ("ALL", or a position, playing level or mentor type), in name order.
        /// </summary>
        public List<RalneliaMateItem> Mates(string me, string list, int pageSize, int pageIndex, string keyword, string filterBy)
        {
            var people = _data.Persons.Where(p => p.FullName.Length > 0
                && (list != "followers" || Following(p.UserId, me))
                && (list != "following" || Following(me, p.UserId))
                && (string.IsNullOrEmpty(filterBy) || filterBy == "ALL" || filterBy == p.Position || filterBy == p.PlayingStatus || filterBy == p.MentorType)
                && Matches(keyword, p.FullName, p.Position, p.PlayingStatus, p.Location, p.MentorType));
            return Page(people.OrderBy(p => p.FullName), pageSize, pageIndex).Select(p => new RalneliaMateItem
            {
                UserId = me,
                MateUserId = p.UserId,
                FullName = p.FullName,
                Position = p.Position,
                PlayingStatus = p.PlayingStatus,
                AvatarUrl = Abs(p.AvatarUrl),
                IsFollowing = Following(me, p.UserId)
            }).ToList();
        }

        public string AddRalneliaMate(string me, string mateUserId)
        {
            var mate = Person(mateUserId);
            if (mate == null)
            {
                return "This player was not found.";
            }
            if (mateUserId == me)
            {
                return "You cannot follow yourself.";
            }
            if (!Following(me, mateUserId))
            {
                _data.Follows.Add(new Follow { UserId = me, MateUserId = mateUserId });
                AddEvent(me, UpdateTypeConstant.FOLLOWUNFOLLOW, $"started following {mate.FullName}.");
            }
            return Success;
        }

        public string RemoveRalneliaMate(string me, string mateUserId)
        {
            if (_data.Follows.RemoveAll(f => f.UserId == me && f.MateUserId == mateUserId) > 0)
            {
                AddEvent(me, UpdateTypeConstant.FOLLOWUNFOLLOW, $"stopped following {Person(mateUserId)?.FullName}.");
            }
            return Success;
        }

        #endregion
    }
}
