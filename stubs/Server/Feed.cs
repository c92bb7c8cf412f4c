// Stand-in for the app's back end: highlights, challenges, master challenges, comments and the updates feed they make.
using System;
using System.Collections.Generic;
using System.Linq;
using ralnelia.Helper;
using ralnelia.Models;

namespace Server
{
    public partial class Store
    {
        #region Highlights

        /// <summary>
        /// A highlight as the app shows it: owner's name, counts, challengers and boosters.
        /// </summary>
        private PersonHighlightItem Show(PersonHighlightItem highlight)
        {
            var copy = Clone(highlight);
            copy.FullName = Person(highlight.AspNetUserId)?.FullName;
            copy.HighlightLink = Abs(copy.HighlightLink);
            copy.VoteCount = _data.Acts.Count(a => (a.Kind == Act.Vote || a.Kind == Act.MasterVote) && a.HighlightId == highlight.Id);
            copy.BoostCount = _data.Acts.Count(a => a.Kind == Act.Boost && a.ChallengeId == highlight.Id);
            copy.Challengers = _data.Acts.Where(a => a.Kind == Act.Entry && a.ChallengeId == highlight.Id)
                .Select(a => Highlight(a.HighlightId)).Where(h => h != null)
                .Select(h => new ChallengerItem
                {
                    AspNetUserId = h.AspNetUserId,
                    FullName = Person(h.AspNetUserId)?.FullName,
                    MediaType = h.MediaType,
                    HighlightLink = Abs(h.HighlightLink),
                    HighlightCaption = h.HighlightCaption,
                    HasUrlLink = !string.IsNullOrEmpty(h.HighlightLink)
                }).ToList();
            copy.Boosters = _data.Acts.Where(a => a.Kind == Act.Boost && a.ChallengeId == highlight.Id)
                .Select(a => new BoosterItem { AspNetUserId = a.UserId, FullName = Person(a.UserId)?.FullName }).ToList();
            return copy;
        }

        public List<PersonHighlightItem> GetPersonHighlight(string userId, int pageSize, int pageIndex)
        {
            return Page(_data.Highlights.Where(h => h.AspNetUserId == userId).OrderByDescending(h => h.Id), pageSize, pageIndex).Select(Show).ToList();
        }

        private static string CheckNew(PersonHighlightItem item)
        {
            if (string.IsNullOrWhiteSpace(item.HighlightLink))
            {
                return "Highlight link is required";
            }
            return (item.HighlightCaption ?? "").Length > 100 ? "Please shorten your caption to 100 characters" : Success;
        }

        private PersonHighlightItem NewHighlight(string me, PersonHighlightItem item)
        {
            var highlight = new PersonHighlightItem
            {
                Id = NextId(),
                AspNetUserId = me,
                HighlightType = item.HighlightType,
                HighlightCaption = item.HighlightCaption,
                HighlightLink = item.HighlightLink,
                MediaType = item.MediaType,
                MediaFileName = item.MediaFileName,
                CommandType = item.CommandType,
                MasterChallengeId = item.MasterChallengeId,
                CreatedDate = DateTime.UtcNow
            };
            _data.Highlights.Add(highlight);
            return highlight;
        }

        /// <summary>
        /// A new highlight (Id 0) is also a challenge that others may accept; an existing one of mine gets type, caption and link.
        /// </summary>
        public string PersonHighlightUpSert(string me, PersonHighlightItem item)
        {
            var check = CheckNew(item);
            if (check != Success)
            {
                return check;
            }
            if (item.Id == 0)
            {
                var highlight = NewHighlight(me, item);
                AddEvent(me, UpdateTypeConstant.HIGHLIGHTS, $"added a highlight: {highlight.HighlightCaption}", highlight);
                return Success;
            }
            var old = _data.Highlights.FirstOrDefault(h => h.Id == item.Id && h.AspNetUserId == me);
            if (old == null)
            {
                return "This highlight was not found.";
            }
            old.HighlightType = item.HighlightType;
            old.HighlightCaption = item.HighlightCaption;
            old.HighlightLink = item.HighlightLink;
            return Success;
        }

        /// <summary>
        /// Removes my highlight with its challenge acts and its updates.
        /// </summary>
        public string PersonHighlightDelete(string me, long highlightId)
        {
            if (_data.Highlights.RemoveAll(h => h.Id == highlightId && h.AspNetUserId == me) == 0)
            {
                return "This highlight was not found.";
            }
            _data.Acts.RemoveAll(a => a.HighlightId == highlightId || (a.ChallengeId == highlightId && a.Kind != Act.MasterEntry && a.Kind != Act.MasterVote));
            _data.Feed.RemoveAll(f => f.PersonHighlightId == highlightId);
            return Success;
        }

        public string PersonValidateHighlight(string me)
        {
            return string.IsNullOrEmpty(Person(me)?.FirstName) ? "Please complete your profile before adding highlights." : Success;
        }

        #endregion

        #region Challenges

        /// <summary>
        /// The challenge a highlight belongs to: the one it was entered in, else its own.
        /// </summary>
        private PersonHighlightItem Challenge(long highlightId)
        {
            var entry = _data.Acts.FirstOrDefault(a => a.Kind == Act.Entry && a.HighlightId == highlightId);
            return Highlight(entry?.ChallengeId ?? highlightId);
        }

        public string PersonValidateChallenge(string me, PersonHighlightItem item)
        {
            return item.CommandType == CommandTypeConstant.JOINMASTERCHALLENGE ? CanJoin(me, item.MasterChallengeId) : CanAccept(me, item.ChallengeId);
        }

        private string CanAccept(string me, long challengeId)
        {
            var challenge = Challenge(challengeId);
            if (challenge == null)
            {
                return "This update has no challenge to accept.";
            }
            if (challenge.AspNetUserId == me)
            {
                return "You cannot accept your own challenge.";
            }
            return _data.Acts.Any(a => a.Kind == Act.Entry && a.ChallengeId == challenge.Id && a.UserId == me) ? "You already accepted this challenge." : Success;
        }

        /// <summary>
        /// A new video, photo or link accepting the challenge ChallengeId.
        /// </summary>
        public string PersonAcceptChallenge(string me, PersonHighlightItem item)
        {
            var check = CanAccept(me, item.ChallengeId);
            if (check == Success)
            {
                check = CheckNew(item);
            }
            if (check != Success)
            {
                return check;
            }
            item.MasterChallengeId = 0;
            return Enter(me, Challenge(item.ChallengeId), NewHighlight(me, item));
        }

        /// <summary>
        /// One of my highlights (ChallengerId) accepting the challenge ChallengeId.
        /// </summary>
        public string PersonAcceptChallengeExisting(string me, PersonHighlightItem item)
        {
            var check = CanAccept(me, item.ChallengeId);
            if (check != Success)
            {
                return check;
            }
            var highlight = _data.Highlights.FirstOrDefault(h => h.Id == item.ChallengerId && h.AspNetUserId == me);
            return highlight == null ? "This highlight was not found." : Enter(me, Challenge(item.ChallengeId), highlight);
        }

        private string Enter(string me, PersonHighlightItem challenge, PersonHighlightItem highlight)
        {
            _data.Acts.Add(new Act { Kind = Act.Entry, ChallengeId = challenge.Id, HighlightId = highlight.Id, UserId = me });
            var item = AddEvent(me, UpdateTypeConstant.CHALLENGES, $"accepted {Person(challenge.AspNetUserId)?.FullName}'s challenge: {highlight.HighlightCaption}", highlight);
            item.ChallengeId = challenge.Id;
            item.ChallengerId = highlight.Id;
            return Success;
        }

        /// <summary>
        /// A vote for one entry of a challenge (its own highlight or a challenger's); one vote a player per challenge.
        /// </summary>
        public string PersonVoteChallenge(string me, long challengeId, long highlightId, long challengerId)
        {
            var challenge = Challenge(challengeId);
            if (challenge == null)
            {
                return "This update is not a challenge.";
            }
            var entry = Highlight(highlightId > 0 ? highlightId : challengerId);
            if (entry == null || (entry.Id != challenge.Id && !_data.Acts.Any(a => a.Kind == Act.Entry && a.ChallengeId == challenge.Id && a.HighlightId == entry.Id)))
            {
                return "This entry is not part of the challenge.";
            }
            if (entry.AspNetUserId == me)
            {
                return "You cannot vote for your own entry.";
            }
            if (_data.Acts.Any(a => a.Kind == Act.Vote && a.ChallengeId == challenge.Id && a.UserId == me))
            {
                return "You already voted in this challenge.";
            }
            _data.Acts.Add(new Act { Kind = Act.Vote, ChallengeId = challenge.Id, HighlightId = entry.Id, UserId = me });
            return Success;
        }

        public string PersonBoostChallenge(string me, long challengeId)
        {
            var challenge = Challenge(challengeId);
            if (challenge == null)
            {
                return "This update is not a challenge.";
            }
            if (_data.Acts.Any(a => a.Kind == Act.Boost && a.ChallengeId == challenge.Id && a.UserId == me))
            {
                return "You already boosted this challenge.";
            }
            _data.Acts.Add(new Act { Kind = Act.Boost, ChallengeId = challenge.Id, UserId = me });
            AddEvent(me, UpdateTypeConstant.CHALLENGES, $"boosted {Person(challenge.AspNetUserId)?.FullName}'s challenge: {challenge.HighlightCaption}", challenge);
            return Success;
        }

        #endregion

        #region Master challenges

        private string CanJoin(string me, long masterChallengeId)
        {
            var master = _data.MasterChallenges.FirstOrDefault(m => m.Id == masterChallengeId);
            if (master == null)
            {
                return "This update is not a master challenge.";
            }
            if (master.EndDate < DateTime.UtcNow)
            {
                return "This master challenge is closed.";
            }
            return _data.Acts.Any(a => a.Kind == Act.MasterEntry && a.ChallengeId == master.Id && a.UserId == me) ? "You already joined this master challenge." : Success;
        }

        public string JoinMasterChallengeNew(string me, PersonHighlightItem item)
        {
            var check = CanJoin(me, item.MasterChallengeId);
            if (check == Success)
            {
                check = CheckNew(item);
            }
            return check == Success ? JoinMaster(me, item.MasterChallengeId, NewHighlight(me, item)) : check;
        }

        /// <summary>
        /// One of my highlights (ChallengeId, else Id) joining the master challenge.
        /// </summary>
        public string JoinMasterChallengeExisting(string me, PersonHighlightItem item)
        {
            var check = CanJoin(me, item.MasterChallengeId);
            if (check != Success)
            {
                return check;
            }
            var id = item.ChallengeId > 0 ? item.ChallengeId : item.Id;
            var highlight = _data.Highlights.FirstOrDefault(h => h.Id == id && h.AspNetUserId == me);
            return highlight == null ? "This highlight was not found." : JoinMaster(me, item.MasterChallengeId, highlight);
        }

        private string JoinMaster(string me, long masterChallengeId, PersonHighlightItem highlight)
        {
            var master = _data.MasterChallenges.First(m => m.Id == masterChallengeId);
            _data.Acts.Add(new Act { Kind = Act.MasterEntry, ChallengeId = master.Id, HighlightId = highlight.Id, UserId = me });
            var item = AddEvent(me, UpdateTypeConstant.CHALLENGES, $"joined the master challenge {master.Title}: {highlight.HighlightCaption}", highlight);
            item.ChallengeId = 0;
            item.MasterChallengeId = master.Id;
            return Success;
        }

        /// <summary>
        /// The entries of a master challenge as updates, newest first.
        /// </summary>
        public List<UpdateFeedItem> GetMasterChallengerItems(long masterChallengeId, int pageSize, int pageIndex, string keyword)
        {
            var entries = _data.Acts.Where(a => a.Kind == Act.MasterEntry && a.ChallengeId == masterChallengeId)
                .Select(a => Highlight(a.HighlightId)).Where(h => h != null)
                .Select(h => new UpdateFeedItem
                {
                    Id = h.Id,
                    AspNetUserId = h.AspNetUserId,
                    FullName = Person(h.AspNetUserId)?.FullName,
                    AvatarUrl = Abs(Person(h.AspNetUserId)?.AvatarUrl),
                    UpdateType = UpdateTypeConstant.CHALLENGES,
                    Message = h.HighlightCaption,
                    CreatedDate = h.CreatedDate,
                    MediaType = h.MediaType,
                    UrlLink = Abs(h.HighlightLink),
                    HasUrlLink = !string.IsNullOrEmpty(h.HighlightLink),
                    OtherComment = h.HighlightCaption,
                    PersonHighlightId = h.Id,
                    MasterChallengeId = masterChallengeId,
                    VoteCount = _data.Acts.Count(a => a.Kind == Act.MasterVote && a.ChallengeId == masterChallengeId && a.HighlightId == h.Id)
                })
                .Where(i => Matches(keyword, i.FullName, i.Message));
            return Page(entries.OrderByDescending(i => i.Id), pageSize, pageIndex);
        }

        /// <summary>
        /// A vote for the entry highlightId; one vote a player per master challenge.
        /// </summary>
        public string MasterVoteChallenge(string me, long highlightId, long masterChallengeId)
        {
            var master = _data.MasterChallenges.FirstOrDefault(m => m.Id == masterChallengeId);
            if (master == null)
            {
                return "This master challenge was not found.";
            }
            if (master.EndDate < DateTime.UtcNow)
            {
                return "This master challenge is closed.";
            }
            var entry = _data.Acts.FirstOrDefault(a => a.Kind == Act.MasterEntry && a.ChallengeId == master.Id && a.HighlightId == highlightId);
            if (entry == null)
            {
                return "This entry is not part of the master challenge.";
            }
            if (entry.UserId == me)
            {
                return "You cannot vote for your own entry.";
            }
            if (_data.Acts.Any(a => a.Kind == Act.MasterVote && a.ChallengeId == master.Id && a.UserId == me))
            {
                return "You already voted in this master challenge.";
            }
            _data.Acts.Add(new Act { Kind = Act.MasterVote, ChallengeId = master.Id, HighlightId = highlightId, UserId = me });
            return Success;
        }

        #endregion

        #region Comments

        public string AddComment(string me, CommentItem comment)
        {
            if (string.IsNullOrWhiteSpace(comment.Comment))
            {
                return "Please enter a comment.";
            }
            if (!_data.Feed.Any(f => f.Id == comment.PersonUpdateId))
            {
                return "This update was not found.";
            }
            _data.Comments.Add(new UpdateFeedCommentItem { PersonUpdateId = comment.PersonUpdateId, CommentedByUserId = me, Comment = comment.Comment.Trim() });
            return Success;
        }

        public List<UpdateFeedCommentItem> GetComments(long updateId, int pageSize, int pageIndex)
        {
            return Page(_data.Comments.Where(c => c.PersonUpdateId == updateId).Reverse(), pageSize, pageIndex);
        }

        public string AddMasterComment(string me, CommentItem comment)
        {
            if (string.IsNullOrWhiteSpace(comment.Comment))
            {
                return "Please enter a comment.";
            }
            if (!_data.MasterChallenges.Any(m => m.Id == comment.MasterChallengeId))
            {
                return "This master challenge was not found.";
            }
            _data.MasterComments.Add(new MasterChallengeCommentItem { MasterChallengeID = comment.MasterChallengeId, CommentedByUserId = me, Comment = comment.Comment.Trim() });
            return Success;
        }

        public List<MasterChallengeCommentItem> GetMasterComments(long masterChallengeId, int pageSize, int pageIndex)
        {
            return Page(_data.MasterComments.Where(c => c.MasterChallengeID == masterChallengeId).Reverse(), pageSize, pageIndex);
        }

        #endregion

        #region Updates feed

        /// <summary>
        /// Adds an update by userId; with a highlight, it carries the highlight's media and is that highlight's challenge.
        /// </summary>
        private UpdateFeedItem AddEvent(string userId, string updateType, string message, PersonHighlightItem highlight = null)
        {
            var item = new UpdateFeedItem { Id = NextId(), AspNetUserId = userId, UpdateType = updateType, Message = message, CreatedDate = DateTime.UtcNow };
            if (highlight != null)
            {
                item.MediaType = highlight.MediaType;
                item.UrlLink = highlight.HighlightLink;
                item.HasUrlLink = !string.IsNullOrEmpty(highlight.HighlightLink);
                item.OtherComment = highlight.HighlightCaption;
                item.PersonHighlightId = highlight.Id;
                item.ChallengeId = highlight.Id;
            }
            _data.Feed.Add(item);
            return item;
        }

        /// <summary>
        /// The update with its author's current name and avatar, and its counts as of now.
        /// </summary>
        private UpdateFeedItem Show(UpdateFeedItem update)
        {
            var copy = Clone(update);
            var person = Person(update.AspNetUserId);
            copy.FullName = person?.FullName ?? update.FullName;
            copy.AvatarUrl = Abs(person?.AvatarUrl);
            copy.UrlLink = Abs(copy.UrlLink);
            copy.VoteCount = update.PersonHighlightId > 0 ? _data.Acts.Count(a => (a.Kind == Act.Vote || a.Kind == Act.MasterVote) && a.HighlightId == update.PersonHighlightId) : 0;
            copy.BoostCount = update.ChallengeId > 0 ? _data.Acts.Count(a => a.Kind == Act.Boost && a.ChallengeId == update.ChallengeId) : 0;
            copy.CommentCount = update.MasterChallengeId > 0
                ? _data.MasterComments.Count(c => c.MasterChallengeID == update.MasterChallengeId)
                : _data.Comments.Count(c => c.PersonUpdateId == update.Id);
            return copy;
        }

        /// <summary>
        /// Newest first; scope "my" keeps my updates, "mates" those of the players I follow; updateType "ALL" keeps every type.
        /// </summary>
        public List<UpdateFeedItem> GetUpdateFeedItems(string me, string scope, string updateType, int pageSize, int pageIndex, string keyword)
        {
            var items = _data.Feed
                .Where(f => (scope != "my" || f.AspNetUserId == me)
                    && (scope != "mates" || Following(me, f.AspNetUserId))
                    && (string.IsNullOrEmpty(updateType) || updateType == UpdateTypeConstant.ALL || f.UpdateType == updateType))
                .Select(Show)
                .Where(f => Matches(keyword, f.FullName, f.Message, f.OtherComment, f.UpdateType));
            return Page(items.OrderByDescending(f => f.Id), pageSize, pageIndex);
        }

        #endregion
    }
}
