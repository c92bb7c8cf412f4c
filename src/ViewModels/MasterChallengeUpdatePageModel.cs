/*
 * Backs a page listing the entries of the master challenge named by the UpdateFeedItem passed in
 * by navigation, twenty to a page. Entries are filtered by Keyword and by an update type fixed to
 * "ALL". Each loaded entry's voted flag comes from a local MonkeyCache barrel, not from the
 * server. VoteAsync writes a key per challenge and highlight after a successful vote, and both
 * loading methods read that key. Tapping an entry opens its link in the browser, a photo viewer or
 * the video player according to media type, or opens the author's profile when there is no link.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using ralnelia.Models;
using ralnelia.Services.Logging;
using ralnelia.Services.Settings;
using ralnelia.Services.UpdateFeed;
using ralnelia.Services.User;
using ralnelia.ViewModels.Base;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ralnelia.ViewModels
{
    public class MasterChallengeUpdatePageModel : BaseViewModel, IHandleViewAppearing, IHandleViewDisappearing
    {

        private readonly ILogService _logService;
        private readonly IUpdateFeedService _updateFeedService;
        private readonly IUserService _userService;
        private readonly ISettingsService _settingsService;

        private const int PAGESIZE = 20;

        public MasterChallengeUpdatePageModel()
        {
            _logService = ViewModelLocator.Resolve<ILogService>();
            _updateFeedService = ViewModelLocator.Resolve<IUpdateFeedService>();
            _userService = ViewModelLocator.Resolve<IUserService>();
            _settingsService = ViewModelLocator.Resolve<ISettingsService>();
            // Starts with an empty list, so the bound list exists before the first load.
            UpdateFeedItems = new List<UpdateFeedItem>();
        }

        private System.Collections.Generic.IEnumerable<UpdateFeedItem> _updateFeedItems;
        public System.Collections.Generic.IEnumerable<UpdateFeedItem> UpdateFeedItems
        {
            get { return _updateFeedItems; }
            set
            {
                _updateFeedItems = value;
                OnPropertyChanged(nameof(UpdateFeedItems));
            }
        }

        private UpdateFeedItem _feedItem;

        public UpdateFeedItem UpdateFeedItem
        {
            get { return _feedItem; }
            set
            {
                _feedItem = value;
                OnPropertyChanged(nameof(UpdateFeedItem));
            }
        }
        public override async System.Threading.Tasks.Task InitializeAsync(object navigationData)
        {
            // The type is reset on each initialization, so every fresh load asks for all entries.
            UPDATETYPE = "ALL";

            if (navigationData is UpdateFeedItem nitem)
            {
                UpdateFeedItem = nitem;
                await DownloadDataAsync();
            }
        }

        /// <summary>
        /// Passed unchanged to every request. Setting it does not start a reload; it takes effect
        /// on the next DownloadDataAsync or page load.
        /// </summary>
        private string _keyword;
        public string Keyword
        {
            get { return _keyword; }
            set
            {
                _keyword = value;
                OnPropertyChanged(nameof(Keyword));
            }
        }

        private string UPDATETYPE = "ALL";

        private int CURRENTPAGENO = 1;
        private async System.Threading.Tasks.Task DownloadDataAsync()
        {
            try
            {
                IsBusy = true;
                // Page 1 replaces the list, and MoreItemAsync counts from this list.
                CURRENTPAGENO = 1;
                var items = await _updateFeedService.GetMasterChallengerItemsAsync(UpdateFeedItem.MasterChallengeId, UPDATETYPE, PAGESIZE, CURRENTPAGENO, Keyword);
                // Each item's IsVotedLink1 is set from whether the barrel holds its key. For
                // example, master challenge 7 and highlight 42 give the key "mastervoted-7-42".
                items.ToList().ForEach(m => { m.IsVotedLink1 = MonkeyCache.FileStore.Barrel.Current.Exists($"mastervoted-{m.MasterChallengeId}-{m.PersonHighlightId}"); });
                UpdateFeedItems = items;
            }
            catch (Exception ex)
            {
                _logService.LogError(ex, "MasterChallengeUpdatePageModel-DownloadDataAsync", "");
            }
            finally
            {
                IsBusy = false;
            }

        }
        public ICommand MoreItemCommand => new AsyncCommand(MoreItemAsync);

        private async System.Threading.Tasks.Task MoreItemAsync(object obj)
        {
            try
            {
                // The next page is the number of full pages loaded plus one, and at least 2. For
                // example, 40 entries give 40 / 20 = 2, so page 3. 12 entries give page 2. If that
                // page adds nothing, 12 entries still give page 2, which equals CURRENTPAGENO and
                // stops further requests.
                var availablepage = UpdateFeedItems.Count() / PAGESIZE;
                if (availablepage <= 0)
                {
                    availablepage = 1;
                }
                availablepage = availablepage + 1;
                if (CURRENTPAGENO >= availablepage)
                {
                    return;
                }

                CURRENTPAGENO = availablepage;
                var list = await _updateFeedService.GetMasterChallengerItemsAsync(UpdateFeedItem.MasterChallengeId, UPDATETYPE, PAGESIZE, availablepage, Keyword);
                // New entries get the same cache check before being appended to a copy of the
                // list, which is then assigned to raise notification.
                list.ToList().ForEach(m => { m.IsVotedLink1 = MonkeyCache.FileStore.Barrel.Current.Exists($"mastervoted-{m.MasterChallengeId}-{m.PersonHighlightId}"); });
                var items = UpdateFeedItems.ToList();
                items.AddRange(list);
                UpdateFeedItems = items;

            }
            catch (Exception ex)
            {
                // The page was not loaded, so the next scroll asks for it again.
                CURRENTPAGENO--;
                _logService.LogError(ex, "MasterChallengeUpdatePageModel-MoreItemAsync", "");
            }
        }

        public ICommand SponsorCommand => new AsyncCommand(SponsorAsync);
        private async System.Threading.Tasks.Task SponsorAsync(object obj)
        {
            // Shows a fixed notice only; nothing is sent.
            await DialogService.ShowAlertAsync("Sponsor and earn Points for Rewards if this Highlight wins this Challenge!", "Coming soon", "OK");

        }
        public ICommand VoteCommand => new AsyncCommand(VoteAsync);
        private async System.Threading.Tasks.Task VoteAsync(object obj)
        {
            try
            {
                if (obj is UpdateFeedItem feedItem)
                {
                    await ShowLoaderAsync();
                    // The vote names the highlight, its owner and the master challenge. Only a
                    // "SUCCESS" reply records the vote locally.
                    var response = await _userService.MasterVoteChallengeAsync(feedItem.PersonHighlightId, feedItem.AspNetUserId, feedItem.MasterChallengeId);
                    await HideLoaderAsync();
                    if (response == "SUCCESS")
                    {
                        await ShowCheckPopupAsync();
                        // The key expires after 30 days, after which a reload shows the entry as
                        // not voted.
                        MonkeyCache.FileStore.Barrel.Current.Add(key: $"mastervoted-{feedItem.MasterChallengeId}-{feedItem.PersonHighlightId}", data: "True", expireIn: TimeSpan.FromDays(30));
                        // The list is set again so that the entry shows as voted at once.
                        feedItem.IsVotedLink1 = true;
                        UpdateFeedItems = UpdateFeedItems.ToList();
                    }
                    else
                    {
                        await DialogService.ShowAlertAsync(response, "", "OK");
                    }
                }
            }
            catch (Exception ex)
            {
                // The loader is hidden and the error is shown; no vote is recorded in the cache.
                await HideLoaderAsync();
                _logService.LogError(ex, "MasterChallengeUpdatePageModel-VoteAsync", "");
                await DialogService.ShowAlertAsync(ex.Message, "", "OK");
            }
        }

        public ICommand ViewUrlLink1Command => new AsyncCommand(ViewUrlLink1Async);
        private async System.Threading.Tasks.Task ViewUrlLink1Async(object obj)
        {
            if (obj is UpdateFeedItem feedItem)
            {
                // When there is a link, MediaType picks the viewer, and an unknown media type does
                // nothing. When there is no link, the tap opens the author's profile instead.
                if (feedItem.HasUrlLink)
                {
                    switch (feedItem.MediaType)
                    {
                        case "UrlLink":
                            await Browser.OpenAsync(feedItem.UrlLink, BrowserLaunchMode.SystemPreferred);
                            break;
                        case "Image":

                            List<Stormlion.PhotoBrowser.Photo> photoItems = new List<Stormlion.PhotoBrowser.Photo>();

                            // A one-photo gallery, with the entry's OtherComment as the photo's
                            // title.
                            photoItems.Add(new Stormlion.PhotoBrowser.Photo { URL = feedItem.UrlLink, Title = feedItem.OtherComment });

                            Stormlion.PhotoBrowser.PhotoBrowser pb = new Stormlion.PhotoBrowser.PhotoBrowser
                            {
                                Photos = photoItems,
                                EnableGrid = true
                            };
                            pb.Show();


                            break;

                        case "Video":

                            // The link is passed as navigation data to the video player page
                            // model.
                            await NavigationService.NavigateToAsync<VideoPlayerPageModel>(feedItem.UrlLink);


                            break;

                        default:
                            break;
                    }
                }
                else
                {
                    // The current user's own entry opens the home page at tab index 1; anyone
                    // else's opens their mate profile.
                    if (feedItem.AspNetUserId == _settingsService.UserId)
                    {
                        await NavigationService.NavigateToAsync<HomePageModel>(new TabParameter { TabIndex = 1 });
                    }
                    else
                    {
                        await NavigationService.NavigateToAsync<MateProfilePageModel>(new RalneliaMateItem { MateUserId = feedItem.AspNetUserId });
                    }
                }
            }



        }

        /// <summary>
        /// Both view lifecycle hooks do nothing and return an already completed task.
        /// </summary>
        public Task OnViewAppearingAsync(VisualElement view)
        {
            return Task.FromResult(true);
        }

        public Task OnViewDisappearingAsync(VisualElement view)
        {
            return Task.FromResult(true);
        }

    }
}
