/*
 * Searches for mates by keyword and filter, shows them in an infinitely scrolling list, and offers
 * per-mate actions: view profile, follow and unfollow. DownloadDataAsync fetches page 1, replaces
 * the list and resets MAXITEMS. The collection's OnLoadMore then fetches page 2 onward as the user
 * scrolls, and OnCanLoadMore stops it at MAXITEMS. Keyword and FILTERBY are shared by both paths,
 * so a change takes effect on the next reload and on every page fetched after it. Initialization,
 * refresh, the debounced search, FilterAsync and a view reappearing with a filter set all reload
 * through DownloadDataAsync.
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
    public class MatePageModel : BaseViewModel, IHandleViewAppearing, IHandleViewDisappearing
    {
        readonly ILogService _logService;
        readonly ISettingsService _settingsService;
        readonly IUserService _userService;
        /// <summary>
        /// Upper bound on how many rows the infinite scroll may reach. Each DownloadDataAsync
        /// replaces the starting 1000 with either the size of a short first page or 200.
        /// </summary>
        int MAXITEMS = 1000;
        const int PAGESIZE = 20;
        /// <summary>
        /// Filter value sent with every search. "ALL" means unfiltered; otherwise it holds a lookup
        /// value picked in FilterAsync.
        /// </summary>
        string FILTERBY = "ALL";
        bool isWorking;
        public MatePageModel()
        {
            _logService = ViewModelLocator.Resolve<ILogService>();
            _settingsService = ViewModelLocator.Resolve<ISettingsService>();
            _userService = ViewModelLocator.Resolve<IUserService>();

            // InfiniteScrollCollection appends whatever OnLoadMore returns, and asks OnCanLoadMore
            // before each further load.
            RalneliaMates = new InfiniteScrollCollection<RalneliaMateItem>
            {
                OnLoadMore = async () =>
                {
                    // The next page number comes from how many pages are already loaded, a short
                    // one counting whole. With 20 loaded the increment gives page 2, with 21 page
                    // 3, so a short last page is not fetched again. Below 20 items the floor of 1
                    // also gives page 2, because page 1 was already fetched by DownloadDataAsync.
                    var page = (RalneliaMates.Count + PAGESIZE - 1) / PAGESIZE;
                    if (page <= 0)
                    {
                        page = 1;
                    }
                    page++;
                    // IsWorking flags a page fetch that runs beside the list, separate from
                    // IsBusy, which DownloadDataAsync uses for a full reload.
                    IsWorking = true;
                    // Keyword and FILTERBY are read when the page is fetched, so later pages
                    // follow the criteria of the latest reload.
                    var items = await _userService.SearchRalneliaMatesAsync(PAGESIZE, page, Keyword, FILTERBY);

                    IsWorking = false;
                    return items;
                },
                OnCanLoadMore = () =>
                {
                    // Once the row count reaches MAXITEMS, scrolling stops requesting pages. With
                    // a first page of 7 rows, MAXITEMS is 7 and 7 < 7 is false, so no further page
                    // is requested.
                    return RalneliaMates.Count < MAXITEMS;
                }
            };
        }
        public bool IsWorking
        {
            get { return isWorking; }
            set
            {
                isWorking = value;
                OnPropertyChanged(nameof(IsWorking));
                OnPropertyChanged(nameof(IsWorking));
            }
        }
        public InfiniteScrollCollection<RalneliaMateItem> RalneliaMates { get; }
        string _keyword;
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
        public bool IsFiltered
        {
            get { return _isFiltered; }
            set
            {
                _isFiltered = value;
                OnPropertyChanged(nameof(IsFiltered));
                OnPropertyChanged(nameof(IsFiltered));
            }
        }
        /// <summary>
        /// Each initialization clears any filter before the first load. The current Keyword is
        /// still sent as it stands.
        /// </summary>
        public override async Task InitializeAsync(object navigationData)
        {
            FILTERBY = "ALL";
            await DownloadDataAsync();
        }
        async Task DownloadDataAsync()
        {
            // The finally block resets IsBusy, so a search that throws does not leave the page
            // marked busy.
            IsBusy = true;
            try
            {
                var items = await _userService.SearchRalneliaMatesAsync(PAGESIZE, 1, Keyword, FILTERBY);

                // A short first page means there is nothing more to fetch, so the cap equals what
                // arrived. A full page of 20 sets the cap to 200, which allows up to ten pages of
                // 20.
                if (items.Count() < PAGESIZE)
                {
                    MAXITEMS = items.Count();
                }
                else
                {
                    MAXITEMS = 200;
                }
                // Clearing before adding replaces the rows instead of appending to them. This also
                // restarts the paging arithmetic in OnLoadMore from the new count.
                RalneliaMates.Clear();
                RalneliaMates.AddRange(items);

                // Any filter other than "ALL" marks the list as filtered, including a value chosen
                // from a lookup dialog.
                if (FILTERBY != "ALL")
                {
                    IsFiltered = true;
                }
                else
                {
                    IsFiltered = false;
                }

                // The keyboard is dismissed only after a successful load; a failed search skips
                // this line.
                DependencyService.Get<IForceKeyboardDismissalService>().DismissKeyboard();
            }
            catch (Exception ex)
            {
                // A failed download keeps the rows on screen; the page is no longer busy.
                _logService.LogError(ex, "MatePageModel-DownloadDataAsync", "");
            }
            finally
            {
                IsBusy = false;
            }
        }
        #region Commands
        /// <summary>
        /// Each read of these properties builds a new command instance.
        /// </summary>
        public ICommand OpenFollowingCommand => new AsyncCommand(OpenFollowingAsync);
        public ICommand OpenFollowersCommand => new AsyncCommand(OpenFollowersAsync);
        public ICommand OpenRalneliaMateCommand => new AsyncCommand(OpenRalneliaMateAsync);
        public ICommand RefreshCommand => new AsyncCommand(RefreshAsync);
        public ICommand OpenRalneliaMateProfileCommand => new AsyncCommand(OpenRalneliaMateProfileAsync);
        /// <summary>
        /// The search runs through a one-second debounce, so bursts of typing trigger a single
        /// reload.
        /// </summary>
        public ICommand SearchCommand => new Command(async () => await DelayedQueryForKeyboardTypingSearches().ConfigureAwait(false));
        /// <summary>
        /// Token source for the pending debounce delay. Each search call swaps in a fresh source
        /// and cancels the one it replaces.
        /// </summary>
        CancellationTokenSource throttleCts = new CancellationTokenSource();
        async Task DelayedQueryForKeyboardTypingSearches()
        {
            try
            {
                // Exchange installs the new source and returns the previous one, which is then
                // cancelled. Keystrokes at 0 ms and 400 ms cancel the first delay, so a single
                // search runs at about 1400 ms.
                Interlocked.Exchange(ref throttleCts, new CancellationTokenSource()).Cancel();
                // A cancelled delay skips the search, because the continuation runs only when the
                // delay ran to completion. The continuation runs on the captured UI context, so
                // the collection is updated from that thread, and Unwrap awaits the search itself.
                // The empty catch swallows the cancellation; a failed search is logged by
                // DownloadDataAsync.
                await Task.Delay(TimeSpan.FromMilliseconds(1000), throttleCts.Token)
                          .ContinueWith(
                                async task => { await SearchAsync(); },
                                    CancellationToken.None,
                                    TaskContinuationOptions.OnlyOnRanToCompletion,
                                    TaskScheduler.FromCurrentSynchronizationContext())
                          .Unwrap();
            }
            catch { }
        }

        /// <summary>
        /// Searching and refreshing both reload page 1 with the current Keyword and FILTERBY.
        /// </summary>
        async Task SearchAsync()
        {
            await DownloadDataAsync();
        }
        async Task RefreshAsync()
        {
            await DownloadDataAsync();
        }
        /// <summary>
        /// Tapping a mate opens a profile. The user's own entry goes to the home page with tab
        /// index 1; any other mate goes to MateProfilePageModel with an item carrying only
        /// MateUserId. An argument that is not a RalneliaMateItem does nothing.
        /// </summary>
        async Task OpenRalneliaMateProfileAsync(object obj)
        {
            if (obj is RalneliaMateItem item)
            {
                if (item.MateUserId == _settingsService.UserId)
                {
                    await NavigationService.NavigateToAsync<HomePageModel>(new TabParameter { TabIndex = 1 });
                }
                else
                {
                    await NavigationService.NavigateToAsync<MateProfilePageModel>(new RalneliaMateItem { MateUserId = item.MateUserId });
                }
            }
        }
        /// <summary>
        /// Shows an action list titled with the mate's name in upper case and runs the chosen
        /// action.
        /// </summary>
        async Task OpenRalneliaMateAsync(object obj)
        {
            if (obj is RalneliaMateItem ralneliaMate)
            {
                var options = new List<string>()
                {
                    "View Profile",
                    "Rate (coming soon)",
                    "Compare to Pro Player (coming soon)",
                    "Follow",
                    "Unfollow"
                };
                var action = await DialogService.SelectActionAsync(ralneliaMate.FullName.ToUpper(), "", options);
                // A null selection skips every action.
                if (action != null)
                {
                    try
                    {
                        switch (action)
                        {
                            case "View Profile":
                                // The same redirect as OpenRalneliaMateProfileAsync: the user's
                                // own entry opens the home tab instead of a mate profile.
                                if (ralneliaMate.MateUserId == _settingsService.UserId)
                                {
                                    await NavigationService.NavigateToAsync<HomePageModel>(new TabParameter { TabIndex = 1 });
                                }
                                else
                                {
                                    await NavigationService.NavigateToAsync<MateProfilePageModel>(new RalneliaMateItem { MateUserId = ralneliaMate.MateUserId });
                                }
                                break;

                            case "Follow":
                                // The loader popup is shown before the service call and hidden after
                                // it, or by the catch below when the call throws.
                                await PopupNavigation.Instance.PushAsync(new MainLoader(), true);
                                // Follow and Unfollow both send the signed-in user as UserId and
                                // the selected mate as MateUserId.
                                await _userService.AddRalneliaMateAsync(new RalneliaMateItem()
                                {
                                    UserId = _settingsService.UserId,
                                    MateUserId = ralneliaMate.MateUserId
                                });
                                await HideLoaderAsync();
                                // The check popup appears only after the service call has returned
                                // without throwing.
                                await PopupNavigation.Instance.PushAsync(new CheckPopup(), true);
                                break;

                            case "Unfollow":
                                await PopupNavigation.Instance.PushAsync(new MainLoader(), true);
                                await _userService.RemoveRalneliaMateAsync(new RalneliaMateItem()
                                {
                                    MateUserId = ralneliaMate.MateUserId,
                                    UserId = _settingsService.UserId
                                });
                                await HideLoaderAsync();
                                await PopupNavigation.Instance.PushAsync(new CheckPopup(), true);
                                break;
                        }
                    }
                    catch (Exception ex)
                    {
                        // On failure the loader is hidden and the error is logged. No check popup
                        // is shown.
                        await HideLoaderAsync();
                        _logService.LogError(ex, "MatePageModel-OpenRalneliaMateAsync", "");
                    }
                }
            }
        }
        async Task OpenFollowersAsync()
        {
            await NavigationService.NavigateToAsync<MateSuggestionPageModel>();
        }
        async Task OpenFollowingAsync()
        {
            await NavigationService.NavigateToAsync<MateRequestPageModel>();
        }
        public ICommand FilterCommand => new AsyncCommand(FilterAsync);
        /// <summary>
        /// Two-step filter. The first dialog picks a category; the second lists that category's
        /// lookup values from the service, and the chosen value itself becomes FILTERBY, with no
        /// category attached. The list is then reloaded.
        /// </summary>
        async Task FilterAsync(object obj)
        {
            try
            {

                var options = new List<string>()
                {
                    "All",
                    "Position",
                    "Playing Level",
                    "Mentor Type"
                };
                var action = await DialogService.SelectActionAsync("FILTER tmBALLERS", "", options);
                // A selection that matches no case, including null, falls to default and clears
                // the filter.
                switch (action)
                {
                    case "All":
                        FILTERBY = "ALL";
                        break;

                    case "Position":
                        var positions = await _userService.GetLookupItemsAsync("position");
                        // When the lookup list is empty, FILTERBY keeps its previous value, and
                        // the reload below still runs.
                        if (positions.Any())
                        {
                            options = positions.Select(q => q.LookupValue).ToList();
                            var action2 = await DialogService.SelectActionAsync("FILTER POSITION", "", options);
                            FILTERBY = action2;
                        }
                        break;

                    case "Playing Level":
                        var statuses = await _userService.GetLookupItemsAsync("basketbolerostatus");
                        if (statuses.Any())
                        {
                            options = statuses.Select(q => q.LookupValue).ToList();
                            var action2 = await DialogService.SelectActionAsync("FILTER PLAYING LEVEL", "", options);
                            FILTERBY = action2;
                        }
                        break;

                    case "Mentor Type":
                        var mentorTypes = await _userService.GetLookupItemsAsync("profmentortype");
                        if (mentorTypes.Any())
                        {
                            options = mentorTypes.Select(q => q.LookupValue).ToList();
                            var action2 = await DialogService.SelectActionAsync("FILTER MENTOR TYPE", "", options);
                            FILTERBY = action2;
                        }
                        break;

                    default:
                        FILTERBY = "ALL";
                        break;
                }

                // Cancelling the second dialog maps back to the unfiltered list.
                if (FILTERBY == "Cancel")
                {
                    FILTERBY = "ALL";
                }
                // The list is reloaded after every filter choice, including "All".
                await DownloadDataAsync();
            }
            catch (Exception ex)
            {
                _logService.LogError(ex, "UpdatePageModel-FilterAsync", "");
            }
        }
        public async Task OnViewAppearingAsync(VisualElement view)
        {
            // Every time the view appears, the filter is reset to "ALL", and a filtered list is
            // reloaded, so that the rows, IsFiltered and the pages fetched later all agree.
            if (FILTERBY != "ALL")
            {
                FILTERBY = "ALL";
                await DownloadDataAsync();
            }
        }
        /// <summary>
        /// Nothing happens when the view disappears; an already completed task is returned.
        /// </summary>
        public Task OnViewDisappearingAsync(VisualElement view)
        {
            return Task.FromResult(true);
        }
        public ICommand ShareRalneliaLinkCommand => new AsyncCommand(ShareRalneliaLinkAsync);
        async Task ShareRalneliaLinkAsync()
        {
            // Opens the platform share sheet with a fixed text, title and link.
            await Xamarin.Essentials.Share.RequestAsync(new Xamarin.Essentials.ShareTextRequest
            {
                Text = "Download the ralneLia app for basketboleros (www.hoops-app.example)",
                Title = "ralneLia Tayo",
                Uri = "http://hoops-app.example/"
            });
        }
        #endregion
    }
}
