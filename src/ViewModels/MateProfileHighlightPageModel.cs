/*
 * Lists a person's highlights in an infinitely scrolling collection, eight per page, and opens
 * each highlight according to its media type. InitializeAsync stores the person's id in _personId
 * and loads page 1 through DownloadDataAsync, which also sets MAXITEMS. Refresh and OnLoadMore
 * reuse the stored id: the collection fetches pages 2 onward until MAXITEMS is reached. Images
 * open in a photo browser, videos in the video player page, and anything else in the system
 * browser.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Stormlion.PhotoBrowser;
using ralnelia.Helper;
using ralnelia.Models;
using ralnelia.Services.Logging;
using ralnelia.Services.User;
using ralnelia.ViewModels.Base;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Extended;

namespace ralnelia.ViewModels
{
    public class MateProfileHighlightPageModel : BaseViewModel, IHandleViewAppearing, IHandleViewDisappearing
    {
        readonly ILogService _logService;
        readonly IUserService _userService;
        /// <summary>
        /// Row cap, reset by every DownloadDataAsync. A first page of 5 sets it to 5, so no further
        /// page loads; a full page of 8 sets it to 200, which allows up to 25 pages.
        /// </summary>
        int MAXITEMS = 200;
        const int PAGESIZE = 8;
        /// <summary>
        /// Null until InitializeAsync receives a PersonItem. Refresh and paging both read it.
        /// </summary>
        string _personId;

        public MateProfileHighlightPageModel()
        {
            _logService = ViewModelLocator.Resolve<ILogService>();
            _userService = ViewModelLocator.Resolve<IUserService>();

            PersonHighlights = new InfiniteScrollCollection<PersonHighlightItem>
            {
                OnLoadMore = async () =>
                {
                    IsWorking = true;

                    // The same paging rule as the mate list. With 8 items loaded the increment
                    // gives page 2, with 9 page 3. Page 1 always comes from DownloadDataAsync.
                    var page = (PersonHighlights.Count + PAGESIZE - 1) / PAGESIZE;
                    if (page <= 0)
                    {
                        page = 1;
                    }
                    page++;

                    // The finally block clears IsWorking even when the fetch throws.
                    try
                    {
                        return await _userService.GetPersonHighlightAsync(_personId, PAGESIZE, page);
                    }
                    finally
                    {
                        IsWorking = false;
                    }
                },
                OnCanLoadMore = () =>
                {
                    // Paging stops once the row count reaches MAXITEMS.
                    return PersonHighlights.Count < MAXITEMS;
                }
            };
        }
        bool isWorking;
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
        public InfiniteScrollCollection<PersonHighlightItem> PersonHighlights { get; }
        public override async Task InitializeAsync(object navigationData)
        {
            if (navigationData is PersonItem person)
            {
                _logService.LogDebug("MateProfileHighlightPageModel-InitializeAsync", "", "MATEPROFILEHIGHLIGHTPAGEMODEL");
                _personId = person.AspNetUserId;
                await DownloadDataAsync(person.AspNetUserId);
            }
        }

        /// <summary>
        /// Dismisses the keyboard, fetches page 1 for the given user and resets the cap before
        /// replacing the rows.
        /// </summary>
        async Task DownloadDataAsync(string userId)
        {
            DependencyService.Get<IForceKeyboardDismissalService>().DismissKeyboard();
            IsBusy = true;
            var items = await _userService.GetPersonHighlightAsync(userId, PAGESIZE, 1);

            if (items.Count() < PAGESIZE)
            {
                MAXITEMS = items.Count();
            }
            else
            {
                MAXITEMS = 200;
            }
            // Clearing first replaces the rows, so a refresh does not duplicate highlights already
            // shown.
            PersonHighlights.Clear();
            PersonHighlights.AddRange(items);


            IsBusy = false;
        }

        #region Commands
        public ICommand RefreshCommand => new AsyncCommand(RefreshAsync);
        /// <summary>
        /// Refresh reloads page 1 for the id stored at initialization.
        /// </summary>
        async Task RefreshAsync()
        {
            await DownloadDataAsync(_personId);
        }
        public ICommand OpenHighlightsCommand => new AsyncCommand(OpenHighlightsAsync);
        async Task OpenHighlightsAsync(object obj)
        {
            if (obj is PersonHighlightItem highlight)
            {
                // MediaType comparisons are exact and case-sensitive. Only "Image" and "Video" get
                // their own viewers; any other value opens the link in a browser.
                if (highlight.MediaType == "Image")
                {
                    var photoSets = new List<Photo>
                    {
                        new Photo
                        {
                            URL = highlight.HighlightLink,
                            Title = highlight.HighlightCaption,
                        }
                    };
                    // The browser shows this single photo, with its caption as the title.
                    var browser = new PhotoBrowser
                    {
                        Photos = photoSets,
                        EnableGrid = true
                    };
                    browser.Show();

                }
                else if (highlight.MediaType == "Video")
                {

                    // The highlight link is passed as the navigation data for the video player
                    // page.
                    await NavigationService.NavigateToAsync<VideoPlayerPageModel>(highlight.HighlightLink);
                }
                else
                {
                    // Opens the link in the platform's preferred in-app browser with the page
                    // title shown.
                    await Browser.OpenAsync(highlight.HighlightLink, new BrowserLaunchOptions
                    {
                        LaunchMode = BrowserLaunchMode.SystemPreferred,
                        TitleMode = BrowserTitleMode.Show
                    });
                }
            }
        }
        #endregion
        /// <summary>
        /// The appearing and disappearing handlers return completed tasks and do no work.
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
