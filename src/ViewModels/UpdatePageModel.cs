/*
 * Loads and pages through an updates feed and handles the actions on each update.
 * DownloadDataAsync reads page 1 through the virtual ReadFeedAsync and replaces the list, while
 * MoreItemAsync appends later pages; both pass the results through MarkVoted, which flags the
 * items this device has voted on from a local cache. The state these steps share is the current
 * update type, the keyword and the highest page asked for, and every full load resets the page
 * number to 1. Actions on an item show a loader around each server call, take it down before any
 * alert or popup, and take it down again when an exception is logged.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using MonkeyCache.FileStore;
using Rg.Plugins.Popup.Services;
using ralnelia.Helper;
using ralnelia.Models;
using ralnelia.Services.Logging;
using ralnelia.Services.Settings;
using ralnelia.Services.UpdateFeed;
using ralnelia.Services.User;
using ralnelia.ViewModels.Base;
using ralnelia.Views.PopupMenu;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ralnelia.ViewModels
{
    /// <summary>
    /// The updates feed, PAGESIZE a page, with search, a filter by update type, the item menu,
    /// comments, accepting and joining challenges, votes, boosts and the media of an update.
    /// UpdateMyPageModel and UpdateMatePageModel read their own feeds through ReadFeedAsync.
    /// </summary>
    public class UpdatePageModel : BaseViewModel, IHandleViewAppearing, IHandleViewDisappearing
    {
        /// <summary>
        /// Protected so the derived feeds can call their own service methods from ReadFeedAsync.
        /// </summary>
        protected readonly IUpdateFeedService _updateFeedService;
        readonly ILogService _logService;
        readonly ISettingsService _settingsService;
        readonly IUserService _userService;

        /// <summary>
        /// Items asked for per page; MoreItemAsync also divides the loaded count by it to find the
        /// next page.
        /// </summary>
        const int PAGESIZE = 20;
        /// <summary>
        /// Update type sent with every read; FilterAsync sets it and InitializeAsync resets it to
        /// ALL.
        /// </summary>
        string UPDATETYPE = UpdateTypeConstant.ALL;
        /// <summary>
        /// Highest page asked for so far; DownloadDataAsync sets it to 1 and MoreItemAsync raises
        /// it before each read.
        /// </summary>
        int CURRENTPAGENO = 1;

        public UpdatePageModel()
        {
            _updateFeedService = ViewModelLocator.Resolve<IUpdateFeedService>();
            _logService = ViewModelLocator.Resolve<ILogService>();
            _settingsService = ViewModelLocator.Resolve<ISettingsService>();
            _userService = ViewModelLocator.Resolve<IUserService>();
            // An empty list is in place before the first load, so the view is bound to a
            // collection from the start.
            UpdateFeedItems = new ObservableCollection<UpdateFeedItem>();
        }

        #region Properties
        ObservableCollection<UpdateFeedItem> _updateFeedItems;
        /// <summary>
        /// DownloadDataAsync assigns a new collection instead of clearing this one, so this setter
        /// raises the change that makes the view rebind.
        /// </summary>
        public ObservableCollection<UpdateFeedItem> UpdateFeedItems
        {
            get { return _updateFeedItems; }
            set
            {
                _updateFeedItems = value;
                OnPropertyChanged(nameof(UpdateFeedItems));
            }
        }

        string _keyword;
        /// <summary>
        /// Read on each load, so search, refresh and the filter all use whatever is typed;
        /// InitializeAsync does not clear it.
        /// </summary>
        public string Keyword
        {
            get { return _keyword; }
            set
            {
                _keyword = value;
                OnPropertyChanged(nameof(Keyword));
            }
        }

        bool _isFiltered;
        /// <summary>
        /// True after a load with any update type other than ALL.
        /// </summary>
        public bool IsFiltered
        {
            get { return _isFiltered; }
            set
            {
                _isFiltered = value;
                OnPropertyChanged(nameof(IsFiltered));
            }
        }
        #endregion

        public override async Task InitializeAsync(object navigationData)
        {
            // Each arrival starts unfiltered; navigationData is not used, and Keyword keeps its
            // value.
            UPDATETYPE = UpdateTypeConstant.ALL;
            await DownloadDataAsync();
        }

        /// <summary>
        /// Reads one page of the feed; the derived pages override it to read their own feed.
        /// </summary>
        protected virtual Task<IEnumerable<UpdateFeedItem>> ReadFeedAsync(string updateType, int pageSize, int pageIndex, string keyword)
        {
            // The base page reads the general feed; UpdateMyPageModel and UpdateMatePageModel
            // replace only this call, so paging, search and the filter work the same way on all
            // three pages.
            return _updateFeedService.GetUpdateFeedItemsAsync(updateType, pageSize, pageIndex, keyword);
        }

        /// <summary>
        /// Loads page 1 with the current Keyword and UPDATETYPE and replaces the list.
        /// </summary>
        async Task DownloadDataAsync()
        {
            try
            {
                IsBusy = true;
                // Every full load starts at page 1, so paging restarts after a refresh, search or
                // filter.
                CURRENTPAGENO = 1;
                var items = await ReadFeedAsync(UPDATETYPE, PAGESIZE, CURRENTPAGENO, Keyword);
                // The list is swapped only after the read succeeds; a failed read is logged and
                // the old items stay on screen.
                UpdateFeedItems = new ObservableCollection<UpdateFeedItem>(MarkVoted(items));
                IsFiltered = UPDATETYPE != UpdateTypeConstant.ALL;
            }
            catch (Exception ex)
            {
                _logService.LogError(ex, "UpdatePageModel-DownloadDataAsync", "");
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Voted state comes only from the local cache key written after a vote, as on the master
        /// challenge entries, so it is per device and expires with that entry.
        /// </summary>
        static List<UpdateFeedItem> MarkVoted(IEnumerable<UpdateFeedItem> items)
        {
            // The sequence is listed once, so the flags set below stay on the same objects that
            // are returned.
            var list = items.ToList();
            // An item is flagged when the cache holds its key, for example challengevoted-7-12 for
            // ChallengeId 7 and PersonHighlightId 12.
            list.ForEach(m => { m.IsVotedLink1 = Barrel.Current.Exists(VotedKey(m)); });
            return list;
        }

        static string VotedKey(UpdateFeedItem item)
        {
            return $"challengevoted-{item.ChallengeId}-{item.PersonHighlightId}";
        }

        #region Commands
        /// <summary>
        /// Each read of these properties builds a new command; the item actions take an object and
        /// act only when it is an UpdateFeedItem.
        /// </summary>
        public ICommand MoreItemCommand => new AsyncCommand(MoreItemAsync);
        public ICommand RefreshCommand => new AsyncCommand(RefreshAsync);
        public ICommand SearchCommand => new AsyncCommand(SearchAsync);
        public ICommand FilterCommand => new AsyncCommand(FilterAsync);
        public ICommand ViewUrlLink1Command => new AsyncCommand(ViewUrlLink1Async);
        public ICommand OpenSubMenuCommand => new AsyncCommand(OpenSubMenuAsync);
        public ICommand CommentCommand => new AsyncCommand(CommentAsync);
        public ICommand AcceptChallengeCommand => new AsyncCommand(AcceptChallengeAsync);
        public ICommand JoinCommand => new AsyncCommand(JoinAsync);
        public ICommand VoteCommand => new AsyncCommand(VoteAsync);
        public ICommand BoostCommand => new AsyncCommand(BoostAsync);
        public ICommand EntriesCommand => new AsyncCommand(EntriesAsync);

        async Task MoreItemAsync(object obj)
        {
            try
            {
                // With 20 per page, 45 loaded updates give page 3; fewer than 20 give page 2.
                var availablepage = UpdateFeedItems.Count / PAGESIZE;
                if (availablepage <= 0)
                {
                    availablepage = 1;
                }
                availablepage = availablepage + 1;
                // Each page is asked for once: with 20 loaded and page 1 current the target is 2,
                // so page 2 is read; if page 2 brings 5 more, the count of 25 still gives 2, which
                // equals CURRENTPAGENO, and loading stops.
                if (CURRENTPAGENO >= availablepage)
                {
                    return;
                }

                // Raised before the read, so a second call made while this one awaits finds the
                // page already taken and returns.
                CURRENTPAGENO = availablepage;
                var list = await ReadFeedAsync(UPDATETYPE, PAGESIZE, availablepage, Keyword);
                // New items are appended to the existing collection, which raises an add
                // notification for each one.
                foreach (var item in MarkVoted(list))
                {
                    UpdateFeedItems.Add(item);
                }
            }
            catch (Exception ex)
            {
                _logService.LogError(ex, "UpdatePageModel-MoreItemAsync", "");
            }
        }

        /// <summary>
        /// Refresh and search both redo a full load from page 1 with the current Keyword and
        /// UPDATETYPE.
        /// </summary>
        async Task RefreshAsync()
        {
            await DownloadDataAsync();
        }

        async Task SearchAsync()
        {
            await DownloadDataAsync();
        }

        /// <summary>
        /// Offers the update types, which narrow this feed, and "My Updates" and "tmBallers
        /// Updates", which open their own pages.
        /// </summary>
        async Task FilterAsync(object obj)
        {
            try
            {
                var options = new List<string>()
                {
                    UpdateTypeConstant.ALL,
                    UpdateTypeConstant.HIGHLIGHTS,
                    UpdateTypeConstant.FOLLOWUNFOLLOW,
                    UpdateTypeConstant.PROFILE,
                    UpdateTypeConstant.RATINGS,
                    UpdateTypeConstant.PLAYERCOMPARISON,
                    UpdateTypeConstant.DRILLS,
                    UpdateTypeConstant.BALLINGEXPERIENCE,
                    UpdateTypeConstant.CHALLENGES,
                    UpdateTypeConstant.BADGES,
                    UpdateTypeConstant.REWARDS,
                    "My Updates",
                    "tmBallers Updates"
                };
                var action = await DialogService.SelectActionAsync("FILTER UPDATES", "", options);
                // The two page choices leave this feed as it is; every other outcome falls through
                // to a full reload.
                switch (action)
                {
                    case "My Updates":
                        await NavigationService.NavigateToAsync<UpdateMyPageModel>();
                        return;
                    case "tmBallers Updates":
                        await NavigationService.NavigateToAsync<UpdateMatePageModel>();
                        return;
                    case null:
                    case "Cancel":
                        // A cancelled sheet is treated as no filter.
                        UPDATETYPE = UpdateTypeConstant.ALL;
                        break;
                    default:
                        // The chosen text itself is sent as the update type, so the option strings
                        // are also the values the feed service receives.
                        UPDATETYPE = action;
                        break;
                }
                // Reached only after a type choice or a cancel, so UPDATETYPE is set for this
                // load.
                await DownloadDataAsync();
            }
            catch (Exception ex)
            {
                _logService.LogError(ex, "UpdatePageModel-FilterAsync", "");
            }
        }

        /// <summary>
        /// Opens the update's link, photo or video; an update without media opens its owner's
        /// profile instead, a master challenge without media its entries.
        /// </summary>
        async Task ViewUrlLink1Async(object obj)
        {
            if (obj is UpdateFeedItem feedItem)
            {
                // The choice turns on MasterChallengeId being above zero, the same test
                // EntriesAsync repeats before it navigates.
                if (!feedItem.HasUrlLink)
                {
                    await (feedItem.MasterChallengeId > 0 ? EntriesAsync(feedItem) : OpenProfileAsync(feedItem.AspNetUserId));
                    return;
                }

                // A media type that matches none of the three cases does nothing.
                switch (feedItem.MediaType)
                {
                    case MediaTypeConstant.URLLINK:
                        await Browser.OpenAsync(feedItem.UrlLink, BrowserLaunchMode.SystemPreferred);
                        break;
                    case MediaTypeConstant.IMAGE:
                        // A one-photo browser with the update's comment as the caption.
                        var photoBrowser = new Stormlion.PhotoBrowser.PhotoBrowser
                        {
                            Photos = new List<Stormlion.PhotoBrowser.Photo>
                            {
                                new Stormlion.PhotoBrowser.Photo { URL = feedItem.UrlLink, Title = feedItem.OtherComment }
                            },
                            EnableGrid = true
                        };
                        photoBrowser.Show();
                        break;
                    case MediaTypeConstant.VIDEO:
                        // The video page gets only the URL as its navigation parameter.
                        await NavigationService.NavigateToAsync<VideoPlayerPageModel>(feedItem.UrlLink);
                        break;
                }
            }
        }

        /// <summary>
        /// The current user goes to their own home tab at index 1, anyone else to a mate profile.
        /// </summary>
        async Task OpenProfileAsync(string userId)
        {
            // Compared as plain strings with the stored id of the signed-in user.
            if (userId == _settingsService.UserId)
            {
                await NavigationService.NavigateToAsync<HomePageModel>(new TabParameter { TabIndex = 1 });
            }
            else
            {
                // The mate profile is opened from a mate item that carries only the other user's
                // id.
                await NavigationService.NavigateToAsync<MateProfilePageModel>(new RalneliaMateItem { MateUserId = userId });
            }
        }

        /// <summary>
        /// Menu of an update. Your own update offers only your profile.
        /// </summary>
        async Task OpenSubMenuAsync(object obj)
        {
            try
            {
                if (obj is UpdateFeedItem feedItem)
                {
                    // Follow and Unfollow are both offered whether or not the user already follows
                    // the poster.
                    var actionOptions = new List<string>() { "View Profile", "Follow", "Unfollow", "Report Inappropriate Content" };
                    if (feedItem.AspNetUserId == _settingsService.UserId)
                    {
                        actionOptions = new List<string>() { "View Profile" };
                    }

                    // The heading is the poster's name in capitals, or null when the name is null.
                    var action = await DialogService.SelectActionAsync(feedItem.FullName?.ToUpper(), "", actionOptions);
                    switch (action)
                    {
                        case "View Profile":
                            await OpenProfileAsync(feedItem.AspNetUserId);
                            break;
                        case "Follow":
                            await ShowLoaderAsync();
                            // The signed-in user follows the poster; the check popup appears only
                            // when the call returns without throwing.
                            await _userService.AddRalneliaMateAsync(new RalneliaMateItem() { UserId = _settingsService.UserId, MateUserId = feedItem.AspNetUserId });
                            await HideLoaderAsync();
                            await ShowCheckPopupAsync();
                            break;
                        case "Unfollow":
                            await ShowLoaderAsync();
                            await _userService.RemoveRalneliaMateAsync(new RalneliaMateItem() { MateUserId = feedItem.AspNetUserId, UserId = _settingsService.UserId });
                            await HideLoaderAsync();
                            await ShowCheckPopupAsync();
                            break;
                        case "Report Inappropriate Content":
                            // The update's link goes in UrlLink and the update Id in HighlightId.
                            await _userService.SendEmailToAdminAsync(new NotifyAdminItem { AspNetUserId = _settingsService.UserId, HighlightId = feedItem.Id, ReportedUserId = feedItem.AspNetUserId, UrlLink = feedItem.UrlLink });
                            // Sent without a loader or any confirmation shown.
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Covers a failure in follow or unfollow after the loader was shown.
                await HideLoaderAsync();
                _logService.LogError(ex, "UpdatePageModel-OpenSubMenuAsync", "");
            }
        }

        /// <summary>
        /// A master challenge (MasterChallengeId > 0) has its own comments.
        /// </summary>
        async Task CommentAsync(object obj)
        {
            if (obj is UpdateFeedItem feedItem)
            {
                if (feedItem.MasterChallengeId > 0)
                {
                    // The whole feed item is the navigation parameter for either comments page.
                    await NavigationService.NavigateToAsync<MasterChallengeCommentPageModel>(feedItem);
                }
                else
                {
                    await NavigationService.NavigateToAsync<UpdateCommentPageModel>(feedItem);
                }
            }
        }

        async Task AcceptChallengeAsync(object obj)
        {
            if (obj is UpdateFeedItem feedItem)
            {
                // The update's PersonHighlightId is sent as the ChallengeId being accepted.
                await TakeChallengeAsync(feedItem, "ACCEPT CHALLENGE", new PersonHighlightItem
                {
                    CommandType = CommandTypeConstant.ACCEPTCHALLENGE,
                    ChallengeId = feedItem.PersonHighlightId,
                    AspNetUserId = _settingsService.UserId
                });
            }
        }

        async Task JoinAsync(object obj)
        {
            if (obj is UpdateFeedItem feedItem)
            {
                // A join names the master challenge instead of a single challenge.
                await TakeChallengeAsync(feedItem, "JOIN MASTER CHALLENGE", new PersonHighlightItem
                {
                    CommandType = CommandTypeConstant.JOINMASTERCHALLENGE,
                    MasterChallengeId = feedItem.MasterChallengeId,
                    AspNetUserId = _settingsService.UserId
                });
            }
        }

        /// <summary>
        /// The server is asked first, and any reply other than "SUCCESS" is shown and stops. Then a
        /// new video, photo or link goes through ChallengePopup, or one of the user's highlights
        /// through ChooseHighlightPopup.
        /// </summary>
        async Task TakeChallengeAsync(UpdateFeedItem feedItem, string heading, PersonHighlightItem challenge)
        {
            try
            {
                // The loader covers only the server check; it is down before the reply is shown or
                // the menu opens.
                await ShowLoaderAsync();
                var response = await _userService.PersonValidateChallengeAsync(challenge);
                await HideLoaderAsync();
                if (response != "SUCCESS")
                {
                    // Any reply but SUCCESS is shown as it came, and no media menu opens.
                    await DialogService.ShowAlertAsync(response, "", "OK");
                    return;
                }

                var options = new List<string>() { "Upload a Video", "Upload a Photo", "Upload Link to a Post or Web Site", "Use one of my Highlights" };
                var action = await DialogService.SelectActionAsync(heading, "", options);
                // The media type goes on the same challenge object that was checked, so
                // ChallengePopup receives the command type, the ids and the media type together.
                switch (action)
                {
                    case "Upload a Video":
                        challenge.MediaType = MediaTypeConstant.VIDEO;
                        break;
                    case "Upload a Photo":
                        challenge.MediaType = MediaTypeConstant.IMAGE;
                        break;
                    case "Upload Link to a Post or Web Site":
                        challenge.MediaType = MediaTypeConstant.URLLINK;
                        break;
                    case "Use one of my Highlights":
                        // The highlight popup receives the feed item, not the prepared challenge
                        // object.
                        await PopupNavigation.Instance.PushAsync(new ChooseHighlightPopup(feedItem), true);
                        return;
                    // A cancelled or unknown choice ends here with nothing sent.
                    default:
                        return;
                }

                // A photo or video is picked first, as when adding a highlight.
                if (challenge.MediaType == MediaTypeConstant.URLLINK || await HighlightsPageModel.PickMediaAsync(challenge, DialogService))
                {
                    // Reached at once for a link, and for a photo or video only when
                    // PickMediaAsync returns true; false ends the flow.
                    await PopupNavigation.Instance.PushAsync(new ChallengePopup(challenge), true);
                }
            }
            catch (Exception ex)
            {
                // Removing whatever loaders are on the stack means this call does no harm when the
                // failure came after the loader was already down.
                await HideLoaderAsync();
                _logService.LogError(ex, "UpdatePageModel-TakeChallengeAsync", "");
            }
        }

        async Task VoteAsync(object obj)
        {
            try
            {
                if (obj is UpdateFeedItem feedItem)
                {
                    await ShowLoaderAsync();
                    // Four ids go to the server: the challenge, the signed-in user, the highlight
                    // and the challenger.
                    var response = await _userService.PersonVoteChallengeAsync(feedItem.ChallengeId, _settingsService.UserId, feedItem.PersonHighlightId, feedItem.ChallengerId);
                    await HideLoaderAsync();
                    // The item on screen keeps its IsVotedLink1 value until the next load, when
                    // MarkVoted finds the key written below.
                    if (response == "SUCCESS")
                    {
                        await ShowCheckPopupAsync();
                        // Written only after the server confirms, and kept for 30 days under the
                        // key that MarkVoted reads.
                        Barrel.Current.Add(key: VotedKey(feedItem), data: "True", expireIn: TimeSpan.FromDays(30));
                    }
                    else
                    {
                        // The server's reply is the alert text.
                        await DialogService.ShowAlertAsync(response, "", "OK");
                    }
                }
            }
            catch (Exception ex)
            {
                await HideLoaderAsync();
                _logService.LogError(ex, "UpdatePageModel-VoteAsync", "");
            }
        }

        async Task BoostAsync(object obj)
        {
            try
            {
                if (obj is UpdateFeedItem feedItem)
                {
                    await ShowLoaderAsync();
                    // A boost sends only the challenge id and the signed-in user's id.
                    var response = await _userService.PersonBoostChallengeAsync(feedItem.ChallengeId, _settingsService.UserId);
                    await HideLoaderAsync();
                    if (response == "SUCCESS")
                    {
                        await ShowCheckPopupAsync();
                    }
                    else
                    {
                        await DialogService.ShowAlertAsync(response, "", "OK");
                    }
                }
            }
            catch (Exception ex)
            {
                await HideLoaderAsync();
                _logService.LogError(ex, "UpdatePageModel-BoostAsync", "");
            }
        }

        async Task EntriesAsync(object obj)
        {
            // Items that are not master challenges are ignored, which also covers the direct call
            // from ViewUrlLink1Async.
            if (obj is UpdateFeedItem feedItem && feedItem.MasterChallengeId > 0)
            {
                await NavigationService.NavigateToAsync<MasterChallengeUpdatePageModel>(feedItem);
            }
        }
        #endregion

        public Task OnViewAppearingAsync(VisualElement view)
        {
            // Nothing to do when the page appears or disappears; both methods complete at once.
            return Task.FromResult(true);
        }

        public Task OnViewDisappearingAsync(VisualElement view)
        {
            return Task.FromResult(true);
        }
    }
}
