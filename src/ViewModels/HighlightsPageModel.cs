/*
 * Lists the user's highlights page by page and lets them add a new one. DownloadDataAsync fills
 * PersonHighlights with page 1 and sets MAXITEMS. The infinite scroll collection then calls
 * OnLoadMore for later pages of PAGESIZE items while OnCanLoadMore finds the count below MAXITEMS.
 * To add a highlight, the user picks from a three-option menu. A video is first checked by the
 * server, then picked through PickMediaAsync. A photo is picked directly. Picked media, or an
 * empty link item, is handed to ChallengePopup. RefreshCommand reloads page 1 and replaces the
 * list.
 */
using Plugin.Media;
using Plugin.Media.Abstractions;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using ralnelia.Models;
using ralnelia.Services.Dialog;
using ralnelia.Services.Logging;
using ralnelia.Services.User;
using ralnelia.ViewModels.Base;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Extended;
using ralnelia.Helper;
using ralnelia.Services.Settings;

namespace ralnelia.ViewModels
{
    public class HighlightsPageModel : BaseViewModel, IHandleViewAppearing, IHandleViewDisappearing
    {
        ILogService _logService;
        IUserService _userService;
        ISettingsService _settingsService;

        const int PAGESIZE = 8;
        private bool isWorking;
        /// <summary>
        /// Starts at 1000 and is replaced on every download. A short first page caps the list at
        /// its own size. For example, 5 items give MAXITEMS 5, and 5 &lt; 5 is false, so no further
        /// page is requested. A full page of 8 sets the cap to 200.
        /// </summary>
        int MAXITEMS = 1000;
        public HighlightsPageModel()
        {
            _logService = ViewModelLocator.Resolve<ILogService>();
            _userService = ViewModelLocator.Resolve<IUserService>();
            _settingsService = ViewModelLocator.Resolve<ISettingsService>();
            PersonHighlights = new InfiniteScrollCollection<PersonHighlightItem>
            {
                OnLoadMore = async () =>
                {
                    // IsWorking is raised only around a scroll fetch. The initial and refresh
                    // loads use IsBusy.
                    IsWorking = true;
                    
                    // Page numbers start at 1 and page 1 comes from DownloadDataAsync, so the next
                    // page follows the pages already held, a short one counting whole: 8 items
                    // gives index 1, then 2; 9 or 16 items give 3.
                    var pageindex = (PersonHighlights.Count + PAGESIZE - 1) / PAGESIZE;
                    // An empty list gives 0, which is raised to 1 so the request is
                    // still for page 2.
                    if (pageindex <= 0)
                    {
                        pageindex = 1;
                    }
                    pageindex++;

                    var highlights = await _userService.GetPersonHighlightAsync(PAGESIZE, pageindex);
                    IsWorking = false;
                    return highlights;
                },

                OnCanLoadMore = () =>
                {
                    // With MAXITEMS 200, loading stops once 200 or more items are held. A page can
                    // push the count past 200, for example from 192 to 200 or beyond.
                    return PersonHighlights.Count < MAXITEMS;
                }
            };
        }

        public bool IsWorking
        {
            get
            {
                return isWorking;
            }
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
            
            // When UpdateLoaded is true, nothing is fetched, and PersonHighlights stays as it is
            // until a refresh.
            if (!_settingsService.UpdateLoaded)
            {
                await DownloadDataAsync();
            }
        }

        private async Task DownloadDataAsync()
        {


            // Uses the platform's registered keyboard service before the list reloads.
            DependencyService.Get<IForceKeyboardDismissalService>().DismissKeyboard();
            IsBusy = true;
            var highlights = await _userService.GetPersonHighlightAsync(PAGESIZE, 1);
            if (highlights.Count() < PAGESIZE)
            {
                MAXITEMS = highlights.Count();
            }
            else
            {
                MAXITEMS = 200;
            }
            
            // Clearing before AddRange makes a refresh replace the items rather than append a
            // second copy of page 1.
            PersonHighlights.Clear();
            PersonHighlights.AddRange(highlights);
            
            IsBusy = false;
            
        }
        public ICommand OpenHighlightsCommand
        {
            get
            {
                // Each read of the property builds a new command object.
                return new AsyncCommand<object>(OpenHighlightsAsync);
            }
        }

        public ICommand AddHighlightsCommand
        {
            get
            {
                return new AsyncCommand(AddHighligthsAsync);
            }
        }
        private async Task OpenHighlightsAsync(object obj)
        {
            // An argument that is not a PersonHighlightItem is ignored.
            var highlightItem = (obj as PersonHighlightItem);
            if (highlightItem != null)
            {

                await NavigationService.NavigateToAsync<PersonHighlightPageModel>(highlightItem);
            }
        }
        private async Task AddHighligthsAsync()
        {

            var opts = new System.Collections.Generic.List<string>();

            opts.Add("Upload a Video");

            opts.Add("Upload a Photo");

            opts.Add("Upload Link to a Post or Web Site");



            // The returned text is matched exactly against the option labels above. A null result,
            // from a dismissed sheet, does nothing.
            var action = await DialogService.SelectActionAsync("ADD HIGHLIGHT", "", opts);

            if (action != null)
            {
                switch (action)
                {
                    case "Upload a Photo":
                        await PickPhotoAsync();
                        break;

                    case "Upload a Video":
                        await PickVideoAsync();
                        break;
                    case "Upload Link to a Post or Web Site":
                        // A link needs no media pick: the popup opens with an item whose MediaType
                        // is "UrlLink".
                        await PopupNavigation.Instance.PushAsync(new ralnelia.Views.PopupMenu.ChallengePopup(new PersonHighlightItem { MediaType = "UrlLink", CommandType = "AddChallenge" }), true);
                        break;

                }

            }

        }

        private async Task PickVideoAsync()
        {
            // Only the video path asks the server first, with challenge id 0 and the current
            // user's id. A refusal has already been shown as an alert by ValidateHighlightAsync.
            bool isbadwordFree = await ValidateHighlightAsync(0, _settingsService.UserId, "Video");
            if (isbadwordFree)
            {
                var result = new PersonHighlightItem()
                {
                    MediaType = "Video",
                    CommandType = "AddChallenge"
                };

                if (await PickMediaAsync(result, DialogService))
                {
                    //Submit it for now.  Give them a chance to change by opening up the popup.
                    await PopupNavigation.Instance.PushAsync(new ralnelia.Views.PopupMenu.ChallengePopup(result), true);
                }
            }

        }

        private async Task PickPhotoAsync()
        {
            var result = new PersonHighlightItem()
            {
                MediaType = "Image",
                CommandType = "AddChallenge"
            };

            if (await PickMediaAsync(result, DialogService))
            {
                //Submit it for now.  Give them a chance to change by opening up the popup.
                await PopupNavigation.Instance.PushAsync(new ralnelia.Views.PopupMenu.ChallengePopup(result), true);
            }

        }

        /// <summary>
        /// Picks a video when the item's MediaType is "Video", else a photo, and fills the item's
        /// MediaObject and MediaFileName; false when nothing was picked or the pick was refused.
        /// UpdatePageModel uses it too.
        /// </summary>
        internal static async Task<bool> PickMediaAsync(PersonHighlightItem item, IDialogService dialogService)
        {
            MediaFile file;
            // The item's MediaType picks the branch here and again in the size check below. Any
            // value other than "Video" takes the photo path.
            if (item.MediaType == "Video")
            {
                if (!CrossMedia.Current.IsPickVideoSupported)
                {
                    await dialogService.ShowAlertAsync("Videos not supported", "Permission not granted to videos", "OK");
                    return false;
                }
                file = await CrossMedia.Current.PickVideoAsync();
            }
            else
            {
                if (!CrossMedia.Current.IsPickPhotoSupported)
                {

                    await dialogService.ShowAlertAsync("Image type not supported", "Image not uploaded", "OK");
                    return false;
                }

                // Photos go through the plugin's custom size option with a value of 90 and are
                // recompressed at quality 92.
                file = await CrossMedia.Current.PickPhotoAsync(new Plugin.Media.Abstractions.PickMediaOptions()
                {
                    PhotoSize = PhotoSize.Custom,
                    CustomPhotoSize = 90,
                    CompressionQuality = 92
                });
            }

            // A cancelled pick returns null, so the item is left unfilled.
            if (file == null)
            {
                return false;
            }

            var filename = file.Path;

            if (item.MediaType == "Video")
            {
                var content = new FileInfo(filename);

                // Limits are in bytes, as returned by FileInfo.Length. The limit is 50,000,000
                // bytes, or 100,000,000 on Android. For example, a 60,000,000-byte video is
                // refused on iOS and accepted on Android.
                var videoMaxSize = 50000000;
                if (Xamarin.Essentials.DeviceInfo.Platform == DevicePlatform.Android)
                {

                    videoMaxSize = 100000000;
                }

                if (content.Length > videoMaxSize)
                {
                    await dialogService.ShowAlertAsync("ralneLia recommends videos that are 24 seconds or shorter.", "Shot clock violation!", "OK");

                    return false;
                }
            }

            // MediaObject keeps the full local path as a string, and MediaFileName keeps only the
            // name part. Both are set before the MediaFile is disposed.
            item.MediaObject = filename;
            item.MediaFileName = Path.GetFileName(filename);

            file.Dispose();
            return true;
        }



        public Task OnViewAppearingAsync(VisualElement view)
        {
            return Task.FromResult(true);
        }

        public Task OnViewDisappearingAsync(VisualElement view)
        {

            return Task.FromResult(true);
        }

        public ICommand RefreshCommand
        {
            get
            {
                return new AsyncCommand(RefreshAsync);
            }
        }

        private async Task RefreshAsync()
        {
            await DownloadDataAsync();
        }
        /// <summary>
        /// Sends a trial item to the server. Only the exact reply "SUCCESS" passes. Any other reply
        /// is shown to the user as the alert text, and the method returns false.
        /// </summary>
        private async Task<bool> ValidateHighlightAsync(long challengeId, string mateUserId, string mediaType)
        {
            //First validate it
            var result = await _userService.PersonValidateHighlightAsync(new PersonHighlightItem
            {
                MediaType = mediaType,
                CommandType = "",
                ChallengeId = challengeId,
                AspNetUserId = mateUserId,
                MateUserId = "",
            });
            if (result == "SUCCESS")
            {
                return true;
            }
            await DialogService.ShowAlertAsync(result, "", "OK");
            return false;
        }

    }
}
