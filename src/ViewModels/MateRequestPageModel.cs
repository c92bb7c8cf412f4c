/*
 * Pages through the list that the user service's GetPersonFollowing returns, narrowed by Keyword
 * and by one filter value in FILTERBY, and shows it in an InfiniteScrollCollection.
 * DownloadDataAsync fetches page 1, replaces the collection and sets MAXITEMS. OnCanLoadMore
 * compares MAXITEMS with the item count, and OnLoadMore requests later pages with the same Keyword
 * and FILTERBY. Initialization, refresh, search, filtering and unfollowing all end in
 * DownloadDataAsync, so they share its busy flag and restart paging at page 1. Search calls are
 * throttled by swapping a CancellationTokenSource, so only the last call within one second runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Rg.Plugins.Popup.Services;
using ralnelia.Helper;
using ralnelia.Models;
using ralnelia.Services.Logging;
using ralnelia.Services.Settings;
using ralnelia.Services.User;
using ralnelia.ViewModels.Base;
using ralnelia.Views.PopupMenu;
using Xamarin.Forms;
using Xamarin.Forms.Extended;

namespace ralnelia.ViewModels
{
    public class MateRequestPageModel : BaseViewModel, IHandleViewAppearing, IHandleViewDisappearing
    {
        private readonly ILogService _logService;
        private readonly ISettingsService _settingsService;
        private readonly IUserService _userService;
        /// <summary>
        /// Page size for every request, and also the threshold DownloadDataAsync uses to decide
        /// whether more pages can exist.
        /// </summary>
        private const int PAGESIZE = 20;

        public MateRequestPageModel()
        {
            _logService = ViewModelLocator.Resolve<ILogService>();
            _settingsService = ViewModelLocator.Resolve<ISettingsService>();
            _userService = ViewModelLocator.Resolve<IUserService>();

            // The load-more callbacks read RalneliaMates, Keyword, FILTERBY and MAXITEMS when the
            // scroll calls them. Later pages therefore use whatever Keyword and FILTERBY hold at
            // that moment.
            RalneliaMates = new InfiniteScrollCollection<RalneliaMateItem>
            {
                OnLoadMore = async () =>
                {
                    //load the next page
                    var page = (RalneliaMates.Count + PAGESIZE - 1) / PAGESIZE;
                    // The pages already loaded, a short one counting whole, plus one: page 1
                    // came from DownloadDataAsync, so 20 loaded items give page 2, and 21 (a
                    // short page 2) or 40 give page 3.
                    if (page <= 0) { page = 1; }
                    page++;
                    IsWorking = true;
                    var timelines = await _userService.GetPersonFollowing(PAGESIZE, page, Keyword, FILTERBY);
                    IsWorking = false;
                    return timelines;
                },
                OnCanLoadMore = () =>
                {
                    // Loading stops once the count reaches MAXITEMS. For example, a first page of
                    // 13 sets MAXITEMS to 13; 13 < 13 is false, so no further page is requested.
                    return RalneliaMates.Count < MAXITEMS;
                },
            };
        }

        private bool isWorking;
        /// <summary>
        /// IsWorking marks a load-more request in flight. It is separate from IsBusy, which only
        /// DownloadDataAsync sets.
        /// </summary>
        public bool IsWorking
        {
            get => isWorking;
            set
            {
                isWorking = value;
                OnPropertyChanged(nameof(IsWorking));
                OnPropertyChanged(nameof(IsWorking));
            }
        }

        private string _keyword;
        /// <summary>
        /// Keyword is passed unchanged to every request. Setting it only raises the change notice;
        /// SearchCommand is what starts a search.
        /// </summary>
        public string Keyword
        {
            get => _keyword;
            set
            {
                _keyword = value;
                OnPropertyChanged(nameof(Keyword));
            }
        }

        private bool _isFiltered;
        /// <summary>
        /// DownloadDataAsync sets IsFiltered after each successful fetch: true whenever FILTERBY is
        /// anything but ALL.
        /// </summary>
        public bool IsFiltered
        {
            get => _isFiltered;
            set
            {
                _isFiltered = value;
                OnPropertyChanged(nameof(IsFiltered));
                OnPropertyChanged(nameof(IsFiltered));
            }
        }

        public InfiniteScrollCollection<RalneliaMateItem> RalneliaMates { get; }
        /// <summary>
        /// This always requests page 1 and replaces the list, so every caller restarts paging from
        /// the top.
        /// </summary>
        private async Task DownloadDataAsync()
        {
            IsBusy = true;
            try
            {
                var ralneliaMates = await _userService.GetPersonFollowing(PAGESIZE, 1, Keyword, FILTERBY);
                // A short first page means nothing more exists, so MAXITEMS becomes that count. A
                // full page allows paging up to 200 items: 20 returned items set MAXITEMS to 200,
                // and load-more then continues until 200 are shown.
                if (ralneliaMates.Count() < PAGESIZE)
                {
                    MAXITEMS = ralneliaMates.Count();
                }
                else
                {
                    MAXITEMS = 200;
                }
                // The list is cleared only after the await returns, so the old rows stay visible
                // while the request runs.
                RalneliaMates.Clear();
                RalneliaMates.AddRange(ralneliaMates);

                if(FILTERBY != "ALL")
                {
                    IsFiltered = true;
                }
                else
                {
                    IsFiltered = false;
                }
                // The keyboard is dismissed only after a successful download, through the platform
                // service obtained from DependencyService.
                DependencyService.Get<IForceKeyboardDismissalService>().DismissKeyboard();
            }
            catch (Exception ex)
            {
                // A failed download keeps the rows on screen; the page is no longer busy.
                _logService.LogError(ex, "MateRequestPageModel-DownloadDataAsync", "");
            }
            finally
            {
                IsBusy = false;
            }
        }

        public override async Task InitializeAsync(object navigationData)
        {
            _logService.LogDebug("MateRequestPageModel-InitializeAsync", "", "MATEREQUESTPAGEMODEL");
            // Each initialization resets FILTERBY to ALL but leaves Keyword as it was.
            FILTERBY = "ALL";
            await DownloadDataAsync();
        }

        /// <summary>
        /// The command expects the tapped RalneliaMateItem as its parameter; any other object is
        /// ignored without showing a dialog.
        /// </summary>
        public ICommand OpenRalneliaMateCommand => new AsyncCommand(OpenRalneliaMateAsync);
        async Task OpenRalneliaMateAsync(object obj)
        {
            if (obj is RalneliaMateItem ralneliaMate)
            {
                List<string> li = new List<string> { "View Profile", "Rate (coming soon)", "Compare to Pro Player (coming soon)", "Unfollow" };
                string action = await DialogService.SelectActionAsync(ralneliaMate.FullName.ToUpper(), "", li);

                if(action != null)
                {
                    try
                    {
                        switch (action)
                        {
                            // View Profile sends a new item carrying only MateUserId, which is the
                            // only field MateProfilePageModel reads from it.
                            case "View Profile":
                                await NavigationService.NavigateToAsync<MateProfilePageModel>(new RalneliaMateItem
                                {
                                    MateUserId = ralneliaMate.MateUserId
                                });
                                break;
                            // After unfollowing, page 1 is reloaded so the removed person leaves
                            // the list. If the remove call throws, the catch hides the loader and
                            // the reload is skipped.
                            case "Unfollow":
                                //Custom loader
                                await PopupNavigation.Instance.PushAsync(new MainLoader());
                                var ralneliaMateObj = new RalneliaMateItem
                                {
                                    MateUserId = ralneliaMate.MateUserId,
                                    UserId = _settingsService.UserId
                                };
                                await _userService.RemoveRalneliaMateAsync(ralneliaMateObj);
                                await HideLoaderAsync();
                                await PopupNavigation.Instance.PushAsync(new CheckPopup());

                                await DownloadDataAsync();
                                break;
                        }
                    }
                    catch (Exception ex)
                    {
                        await HideLoaderAsync();
                        _logService.LogError(ex, "MateRequestPageModel-OpenRalneliaMateAsync", "");
                    }
                }

            }
        }

        public ICommand RefreshCommand => new AsyncCommand(RefreshAsync);
        async Task RefreshAsync()
        {
            await DownloadDataAsync();
        }


        /// <summary>
        /// Opens the profile directly, without the action dialog.
        /// </summary>
        public ICommand OpenRalneliaMateProfileCommand => new AsyncCommand(OpenRalneliaMateProfileAsync);
        async Task OpenRalneliaMateProfileAsync(object obj)
        {
            if (obj is RalneliaMateItem ralneliaMate)
            {
                await NavigationService.NavigateToAsync<MateProfilePageModel>(new RalneliaMateItem
                {
                    MateUserId = ralneliaMate.MateUserId
                });
            }
        }

        /// <summary>
        /// MAXITEMS starts at 1000 and is replaced on each successful download. FILTERBY holds ALL
        /// or a lookup value chosen in FilterAsync.
        /// </summary>
        private int MAXITEMS = 1000;
        private string FILTERBY = "ALL";

        private CancellationTokenSource throttleCts = new CancellationTokenSource();
        public ICommand SearchCommand => new Command(async () => await DelayedQueryForKeyboardTypingSearches().ConfigureAwait(false));
        async Task DelayedQueryForKeyboardTypingSearches()
        {
            try
            {

                // Swapping in a fresh source and cancelling the old one restarts the one-second
                // wait on each call. For example, calls at 0, 400 and 900 ms cancel the first two
                // waits, and a single search runs near 1900 ms.
                Interlocked.Exchange(ref throttleCts, new CancellationTokenSource()).Cancel();
                // OnlyOnRanToCompletion skips the search when the delay is cancelled, and Unwrap
                // awaits the search itself. The empty catch swallows the cancellation; a failed
                // search is logged by DownloadDataAsync.
                await Task.Delay(TimeSpan.FromMilliseconds(1000), throttleCts.Token) // throttle time
                    .ContinueWith(
                        async task => await SearchAsync(),
                        CancellationToken.None,
                        TaskContinuationOptions.OnlyOnRanToCompletion,
                        TaskScheduler.FromCurrentSynchronizationContext()
                    ).Unwrap();

            }
            catch
            {
            }
        }
        async Task SearchAsync()
        {
            await DownloadDataAsync();
        }

        public ICommand FilterCommand => new AsyncCommand(FilterAsync);
        async Task FilterAsync(object obj)
        {
            try
            {
                var li = new List<string> { "All", "Position", "Playing Level", "Mentor Type" };
                // A null choice skips the switch, but the list is still reloaded below with the
                // current filter.
                var action = await DialogService.SelectActionAsync("FILTER calraVoS", "", li);

                if (action != null)
                {
                    switch (action)
                    {
                        case "All":
                            FILTERBY ="ALL";
                            break;
                        case "Position":
                            // Each lookup branch fetches its values by key and offers them in a
                            // second dialog. An empty lookup breaks out with FILTERBY unchanged,
                            // and the reload below still runs.
                            var resultPos = await _userService.GetLookupItemsAsync("position");
                            if (!resultPos.Any())
                                break;
                            li = resultPos.Select(q => q.LookupValue).ToList();
                            var resultPos1 = await DialogService.SelectActionAsync("FILTER POSITION", "", li);
                            FILTERBY = resultPos1;
                            break;

                        case "Playing Level":
                            var resultPLevel = await _userService.GetLookupItemsAsync("basketbolerostatus");
                            if (!resultPLevel.Any())
                                break;
                            li = resultPLevel.Select(q => q.LookupValue).ToList();
                            var resultPlevel1 = await DialogService.SelectActionAsync("FILTER PLAYING LEVEL", "", li);
                            FILTERBY = resultPlevel1;
                            break;

                        case "Mentor Type":
                            var resultMtype = await _userService.GetLookupItemsAsync("profmentortype");
                            if (!resultMtype.Any())
                                break;
                            li = resultMtype.Select(q => q.LookupValue).ToList();
                            var resultMtype1 = await DialogService.SelectActionAsync("FILTER MENTOR TYPE", "", li);
                            FILTERBY = resultMtype1;
                            break;
                        default:
                            FILTERBY = "ALL";
                            break;
                    }
                }
                // A value of Cancel is turned back into ALL before the reload.
                if(FILTERBY == "Cancel")
                {
                    FILTERBY = "ALL";
                }
                await DownloadDataAsync();
            }
            catch (Exception ex)
            {
                _logService.LogError(ex, "UpdatePageModel-FilterAsync", "");
            }
        }

        
        /// <summary>
        /// Both view hooks return already-completed tasks and do no work.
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
