/*
 * Pages through the list that the user service's GetPersonFollowers returns, narrowed by Keyword
 * and one filter value in FILTERBY, and lets the user follow, unfollow or open any listed person.
 * The InfiniteScrollCollection's OnLoadMore asks for further pages, while OnCanLoadMore stops it
 * at MAXITEMS. DownloadDataAsync fetches page 1, resets MAXITEMS and replaces the list.
 * Initialization, refresh, throttled search, filtering, Follow and Unfollow all end in
 * DownloadDataAsync, so the list is rebuilt from the top after each of them. Search calls share
 * one swappable CancellationTokenSource, so a new call cancels the pending wait of the previous
 * one.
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
    public class MateSuggestionPageModel : BaseViewModel, IHandleViewAppearing, IHandleViewDisappearing
    {
        private readonly ILogService _logService;
        private readonly ISettingsService _settingsService;
        private readonly IUserService _userService;
        /// <summary>
        /// Twenty items per request; a first page shorter than this tells DownloadDataAsync that no
        /// more pages exist.
        /// </summary>
        private const int PAGESIZE = 20;

        public MateSuggestionPageModel()
        {
            _logService = ViewModelLocator.Resolve<ILogService>();
            _settingsService = ViewModelLocator.Resolve<ISettingsService>();
            _userService = ViewModelLocator.Resolve<IUserService>();

            // Both callbacks read the current fields when the scroll triggers them, not values
            // captured here. A filter or keyword change therefore applies to the next page as well
            // as to the reload.
            RalneliaMates = new InfiniteScrollCollection<RalneliaMateItem>
            {
                OnLoadMore = async () =>
                {
                    //load the next page
                    var page = (RalneliaMates.Count + PAGESIZE - 1) / PAGESIZE;
                    // The pages already loaded, a short one counting whole, plus one. For example,
                    // 60 loaded items request page 4.
                    if (page <= 0) { page = 1; }
                    page++;
                    IsWorking = true;
                    var timelines = await _userService.GetPersonFollowers(PAGESIZE, page, Keyword, FILTERBY);
                    IsWorking = false;
                    return timelines;
                },
                OnCanLoadMore = () =>
                {
                    // Compares against MAXITEMS as set by the last download. For example, a full
                    // first page sets it to 200, so ten pages of 20 are the most that load; before
                    // any download it is 1000.
                    return RalneliaMates.Count < MAXITEMS;
                },
            };
        }

        private bool isWorking;
        /// <summary>
        /// IsWorking is true only while OnLoadMore awaits the service; the full reload uses IsBusy
        /// instead.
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
        /// <summary>
        /// MAXITEMS is overwritten by every successful DownloadDataAsync.
        /// </summary>
        private int MAXITEMS = 1000;
        private string _keyword;
        public string Keyword
        {
            get => _keyword;
            set
            {
                _keyword = value;
                OnPropertyChanged(nameof(Keyword));
            }
        }
        /// <summary>
        /// FILTERBY is ALL or a lookup value chosen in FilterAsync; it goes to the service
        /// unchanged on every request.
        /// </summary>
        private string FILTERBY = "ALL";

        private bool _isFiltered;
        /// <summary>
        /// DownloadDataAsync sets IsFiltered after each successful fetch: true whenever FILTERBY is
        /// not ALL.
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
        /// Always fetches page 1 with the current Keyword and FILTERBY, so paging restarts from the
        /// top after each caller.
        /// </summary>
        private async Task DownloadDataAsync()
        {
            IsBusy = true;
            try
            {
                var ralneliaMates = await _userService.GetPersonFollowers(PAGESIZE, 1, Keyword, FILTERBY);
                // A first page shorter than PAGESIZE caps the list at what came back. For example,
                // 7 items give MAXITEMS 7, so OnCanLoadMore is false at once. A full page of 20
                // allows up to 200.
                if(ralneliaMates.Count() < PAGESIZE)
                {
                    MAXITEMS = ralneliaMates.Count();
                }
                else
                {
                    MAXITEMS = 200;
                }
                // The collection is cleared only after the fetch succeeds, so rows stay on screen
                // while the request is pending.
                RalneliaMates.Clear();
                RalneliaMates.AddRange(ralneliaMates);

                if (FILTERBY != "ALL")
                {
                    IsFiltered = true;
                }
                else
                {
                    IsFiltered = false;
                }
                // The keyboard is dismissed only after a successful download, through the service
                // obtained from DependencyService.
                DependencyService.Get<IForceKeyboardDismissalService>().DismissKeyboard();
            }
            catch (Exception ex)
            {
                // A failed download keeps the rows on screen; the page is no longer busy.
                _logService.LogError(ex, "MateSuggestionPageModel-DownloadDataAsync", "");
            }
            finally
            {
                IsBusy = false;
            }
        }

        public override async Task InitializeAsync(object navigationData)
        {
            _logService.LogDebug("MateSuggestionPageModel-InitializeAsync", "", "MATESUGGESTIONPAGEMODEL");
            // FILTERBY goes back to ALL on each initialization, while Keyword keeps its value.
            FILTERBY = "ALL";
            await DownloadDataAsync();
        }

        public ICommand OpenRalneliaMateCommand => new AsyncCommand(OpenRalneliaMateAsync);
        async Task OpenRalneliaMateAsync(object obj)
        {
            // Only a RalneliaMateItem parameter opens the dialog; anything else does nothing.
            if (obj is RalneliaMateItem ralneliaMate)
            {
                // The two "coming soon" entries match no case in the switch below, so choosing
                // them does nothing.
                List<string> li = new List<string> { "View Profile", "Rate (coming soon)", "Compare to Pro Player (coming soon)", "Follow", "Unfollow" };
                string action = await DialogService.SelectActionAsync(ralneliaMate.FullName.ToUpper(), "", li);

                if (action != null)
                {
                    try
                    {
                        switch (action)
                        {
                            // The profile page receives a new item holding only MateUserId, which
                            // is all MateProfilePageModel uses.
                            case "View Profile":
                                await NavigationService.NavigateToAsync<MateProfilePageModel>(new RalneliaMateItem
                                {
                                    MateUserId = ralneliaMate.MateUserId
                                });
                                break;
                            case "Follow":
                                //Custom loader
                                await PopupNavigation.Instance.PushAsync(new MainLoader());
                                var ralneliaMateObj = new RalneliaMateItem
                                {
                                    UserId = _settingsService.UserId,
                                    MateUserId = ralneliaMate.MateUserId
                                };
                                // If this call throws, the catch below hides the loader popup and the
                                // reload below is skipped.
                                await _userService.AddRalneliaMateAsync(ralneliaMateObj);
                                await HideLoaderAsync();
                                await PopupNavigation.Instance.PushAsync(new CheckPopup());

                                await DownloadDataAsync();
                                break;
                            // Unfollow builds the same pairing of settings UserId and MateUserId
                            // as Follow, calls the remove service, and reloads page 1 so the list
                            // reflects the change. A throw from the remove call reaches the catch,
                            // which hides the loader and skips the reload.
                            case "Unfollow":
                                //Custom loader
                                await PopupNavigation.Instance.PushAsync(new MainLoader());
                                var ralneliaMateObj1 = new RalneliaMateItem
                                {
                                    MateUserId = ralneliaMate.MateUserId,
                                    UserId = _settingsService.UserId
                                };
                                await _userService.RemoveRalneliaMateAsync(ralneliaMateObj1);
                                await HideLoaderAsync();
                                await PopupNavigation.Instance.PushAsync(new CheckPopup());
                                await DownloadDataAsync();
                                break;
                        }
                    }
                    catch (Exception ex)
                    {
                        await HideLoaderAsync();
                        _logService.LogError(ex, "MateSuggestionPageModel-OpenRalneliaMateAsync", "");
                    }
                }
            }
        }

        /// <summary>
        /// Each read of these command properties builds a new AsyncCommand; RefreshAsync is defined
        /// further down.
        /// </summary>
        public ICommand RefreshCommand => new AsyncCommand(RefreshAsync);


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
        async Task RefreshAsync()
        {
            await DownloadDataAsync();
        }
        private CancellationTokenSource throttleCts = new CancellationTokenSource();
        public ICommand SearchCommand => new Command(async () => await DelayedQueryForKeyboardTypingSearches().ConfigureAwait(false));
        /// <summary>
        /// The empty catch swallows the cancellation of a superseded wait. Any failure inside the
        /// search has already been logged by DownloadDataAsync.
        /// </summary>
        async Task DelayedQueryForKeyboardTypingSearches()
        {
            try
            {

                // The old source is taken out and cancelled in one swap, and the delay below uses
                // the new token. For example, calls at 0 and 600 ms leave one search running near
                // 1600 ms.
                Interlocked.Exchange(ref throttleCts, new CancellationTokenSource()).Cancel();
                // The continuation runs on the captured UI context because DownloadDataAsync
                // changes bound collections, and Unwrap awaits it. A cancelled delay skips it
                // because of OnlyOnRanToCompletion.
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
                // A null choice skips the switch, but the reload below still runs with the current
                // FILTERBY.
                var action = await DialogService.SelectActionAsync("FILTER calraVoS", "", li);

                if (action != null)
                {
                    switch (action)
                    {
                        case "All":
                            FILTERBY = "ALL";
                            break;
                        case "Position":
                            // Each lookup branch fetches values by key and offers them in a second
                            // dialog. When the lookup is empty, the branch breaks with FILTERBY
                            // unchanged.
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
                // A value of Cancel is turned back into ALL, so the reload below then runs without
                // a filter.
                if (FILTERBY == "Cancel")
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
