/*
 * Shows a popup listing the current user's highlights page by page, so that one can be chosen to
 * answer a feed item's challenge. InitializeAsync keeps the UpdateFeedItem from navigation and
 * loads the first page. MoreItemAsync then appends further pages while the loaded pages are full.
 * Choosing an item asks for confirmation first. If the feed item's MasterChallengeId is above
 * zero, the highlight joins that master challenge; otherwise it accepts the feed item's simple
 * challenge.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using ralnelia.Models;
using ralnelia.Services.Logging;
using ralnelia.Services.Settings;
using ralnelia.Services.User;
using ralnelia.ViewModels.Base;
using Xamarin.Forms;

namespace ralnelia.ViewModels
{
    public class ChooseHighlightPopupViewModel : BaseViewModel
    {
        private readonly ILogService _logService;
        private readonly ISettingsService _settingsService;
        private readonly IUserService _userService;

        /// <summary>
        /// Read by SelectedItemAsync to choose between joining a master challenge and accepting a
        /// plain challenge, and to supply the ids sent.
        /// </summary>
        private UpdateFeedItem _updateFeedItem;

        private System.Collections.Generic.IEnumerable<PersonHighlightItem> _personHighlightItems;

        public ChooseHighlightPopupViewModel()
        {
            _logService = ViewModelLocator.Resolve<ILogService>();
            _settingsService = ViewModelLocator.Resolve<ISettingsService>();
            _userService = ViewModelLocator.Resolve<IUserService>();
        }

        public UpdateFeedItem UpdateFeedItem
        {
            get { return _updateFeedItem; }
            set
            {
                _updateFeedItem = value;
                OnPropertyChanged(nameof(UpdateFeedItem));
            }
        }

        public System.Collections.Generic.IEnumerable<PersonHighlightItem> PersonHighlightItems
        {
            get { return _personHighlightItems; }
            set
            {
                _personHighlightItems = value;
                OnPropertyChanged(nameof(PersonHighlightItems));
            }
        }

        /// <summary>
        /// Holds the page size. CURRENTPAGENO holds the page last requested: DownloadDataAsync sets
        /// it back to 1 and MoreItemAsync moves it forward.
        /// </summary>
        private int PAGESIZE = 8;

        private int CURRENTPAGENO = 1;

        public override async System.Threading.Tasks.Task InitializeAsync(object navigationData)
        {
            // Only an UpdateFeedItem starts a load; any other navigation data leaves the list
            // unset.
            if (navigationData is UpdateFeedItem backitem)
            {
                UpdateFeedItem = backitem;
                await DownloadDataAsync();
            }

        }

        private async System.Threading.Tasks.Task DownloadDataAsync()
        {
            IsBusy = true;

            try
            {
                // A fresh load always starts again at page 1 and replaces the whole list.
                CURRENTPAGENO = 1;
                 PersonHighlightItems = await _userService.GetPersonHighlightAsync(PAGESIZE, CURRENTPAGENO);
            }
            catch (Exception e)
            {
                _logService.LogError(e, "ChooseHighlightPopupViewModel-DownloadDataAsync", "");
            }
            IsBusy = false;
        }
        public ICommand MoreItemCommand => new AsyncCommand(MoreItemAsync);

        private async System.Threading.Tasks.Task MoreItemAsync(object obj)
        {
            try
            {
                // The next page is the number of full pages loaded plus one, and at least 2. For
                // example, 16 items give 16 / 8 = 2, so page 3 is requested. 5 items give 0,
                // raised to 1, so page 2. If page 2 then adds 3, the 8 items give page 2 again,
                // which equals CURRENTPAGENO, so no request is made.
                var availablepage = PersonHighlightItems.Count() / PAGESIZE;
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
                // The new page is appended to a copy of the list and the copy is assigned, so the
                // property setter raises change notification.
                var list = await _userService.GetPersonHighlightAsync(PAGESIZE, availablepage);
                var items = PersonHighlightItems.ToList();
                items.AddRange(list);
                PersonHighlightItems = items;

            }
            catch (Exception ex)
            {
                // The page was not loaded, so the next scroll asks for it again.
                CURRENTPAGENO--;
                _logService.LogError(ex, "ChooseHighlightPopupViewModel-MoreItemAsync", "");
            }
        }

        private PersonHighlightItem _selectedItem;
        public PersonHighlightItem SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                _selectedItem = value;
                OnPropertyChanged(nameof(SelectedItem));
            }
        }

        public ICommand SelectedItemCommand => new AsyncCommand(SelectedItemAsync);

        private async System.Threading.Tasks.Task SelectedItemAsync(object obj)
        {
            try
            {
                // Only PersonHighlightItem arguments are handled; anything else is ignored.
                if (obj is PersonHighlightItem highlightItem)
                {
                    var answer = await DialogService.ShowConfirmAsync("Please confirm that you want to use this highlight. You can edit the caption on your Highlights screen before using this highlight.", "", "Yes", "No");
                    if (answer)
                    {
                        if (UpdateFeedItem.MasterChallengeId > 0) //Join Masterchallenge with online PersonHighlight
                        {
                            await ShowLoaderAsync();
                            // The chosen highlight's own Id is sent as ChallengeId, together with
                            // the feed item's master challenge id.
                            highlightItem.MasterChallengeId = UpdateFeedItem.MasterChallengeId;
                            highlightItem.ChallengeId = highlightItem.Id;
                            var response = await _userService.JoinMasterChallengeExistingAsync(highlightItem);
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
                        else //Simple challenge accept with online PersonHighlight
                        {
                            await ShowLoaderAsync();
                            // The challenge owner comes from the feed item and the accepting mate
                            // is the current user. The feed item's PersonHighlightId identifies
                            // the challenge being accepted.
                            highlightItem.AspNetUserId = UpdateFeedItem.AspNetUserId;
                            highlightItem.MateUserId = _settingsService.UserId;
                            highlightItem.ChallengerId = highlightItem.Id; //passing mateuser HighlightId as ChallengerId
                            highlightItem.ChallengeId = UpdateFeedItem.PersonHighlightId;
                            var response = await _userService.PersonAcceptChallengeExistingAsync(highlightItem);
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

                    // The selection is cleared whether or not the user confirmed, so the list
                    // shows no item chosen afterwards.
                    SelectedItem = null;
                }
            }
            catch (Exception ex)
            {
                // The loader is hidden in case the error came after ShowLoaderAsync. The selection
                // is cleared as in the normal path, and the error message is shown.
                await HideLoaderAsync();
                SelectedItem = null;
                _logService.LogError(ex, "ChooseHighlightPopupViewModel-SelectedItemAsync", "");
                await DialogService.ShowAlertAsync(ex.Message, "", "OK");
            }
        }

    }

}
