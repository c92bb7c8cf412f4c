/*
 * Backs a page of comments on the master challenge named by the UpdateFeedItem passed in by
 * navigation. Comments load ten to a page. DownloadDataAsync replaces the list with page 1 and is
 * reused for the first load, the refresh command and after posting. MoreItemAsync appends the next
 * page while the loaded pages are full. SaveCommentAsync validates the comment text, posts it to
 * the update-feed service and reloads on success. A per-comment menu can report a comment to the
 * administrators through the user service.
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
using ralnelia.Validations;
using ralnelia.ViewModels.Base;
using Xamarin.Forms;

namespace ralnelia.ViewModels
{
    public partial class MasterChallengeCommentPageModel : BaseViewModel, IHandleViewAppearing, IHandleViewDisappearing
    {

        private readonly ILogService _logService;
        private readonly ISettingsService _settingsService;
        private readonly IUpdateFeedService _updateFeedService;
        private readonly IUserService _userService;

        /// <summary>
        /// Used both for each request and for the page arithmetic in MoreItemAsync, so the two
        /// always agree.
        /// </summary>
        private const int PAGESIZE = 10;

        /// <summary>
        /// Validation rules are attached once in the constructor; the view edits the object's
        /// Value.
        /// </summary>
        private ValidatableObject<string> _comment;
        public MasterChallengeCommentPageModel()
        {
            _logService = ViewModelLocator.Resolve<ILogService>();
            _settingsService = ViewModelLocator.Resolve<ISettingsService>();
            _updateFeedService = ViewModelLocator.Resolve<IUpdateFeedService>();
            _userService = ViewModelLocator.Resolve<IUserService>();
            _comment = new ValidatableObject<string>();
            AddValidations();
        }

        private System.Collections.Generic.IEnumerable<MasterChallengeCommentItem> _commentItems;
        public System.Collections.Generic.IEnumerable<MasterChallengeCommentItem> CommentItems
        {
            get { return _commentItems; }
            set
            {
                _commentItems = value;
                OnPropertyChanged(nameof(CommentItems));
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
            if (navigationData is UpdateFeedItem nitem)
            {
                _logService.LogDebug("MasterChallengeCommentPageModel-InitializeAsync", "", "MASTERCHALLENGECOMMENTPAGEMODEL");
                UpdateFeedItem = nitem;
                await DownloadDataAsync();
            }
        }

        private async System.Threading.Tasks.Task DownloadDataAsync()
        {
            try
            {
                IsBusy = true;
                // Resetting to page 1 keeps MoreItemAsync's count-based paging in step with the
                // freshly replaced list.
                CURRENTPAGENO = 1;
                CommentItems = await _updateFeedService.GetMasterCommentsAsync(UpdateFeedItem.MasterChallengeId, PAGESIZE, CURRENTPAGENO);
            }
            catch (Exception ex)
            {
                _logService.LogError(ex, "MasterChallengeCommentPageModel-DownloadDataAsync", "");
            }
            finally
            {
                // Cleared in finally, so a failed load does not leave the page busy.
                IsBusy = false;
            }

        }

        public ICommand RefreshCommand => new AsyncCommand(RefreshAsync);

        private async Task RefreshAsync()
        {
            await DownloadDataAsync();
        }

        /// <summary>
        /// Set to 1 by DownloadDataAsync and advanced by MoreItemAsync. A value equal to the
        /// computed next page stops further loading.
        /// </summary>
        private int CURRENTPAGENO = 1;

        public ICommand MoreItemCommand => new AsyncCommand(MoreItemAsync);

        private async System.Threading.Tasks.Task MoreItemAsync(object obj)
        {
            try
            {
                // The next page is the number of full pages loaded plus one, and never below 2.
                // For example, 30 comments give 30 / 10 = 3, so page 4. 7 comments give page 2. If
                // page 2 then adds 2, the 9 comments give page 2 again, which equals
                // CURRENTPAGENO, so no request follows.
                var availablepage = CommentItems.Count() / PAGESIZE;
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
                var list = await _updateFeedService.GetMasterCommentsAsync(UpdateFeedItem.MasterChallengeId, PAGESIZE, CURRENTPAGENO);
                // Appending to a copy and assigning it raises change notification for the bound
                // list.
                var items = CommentItems.ToList();
                items.AddRange(list);
                CommentItems = items;
            }
            catch (Exception ex)
            {
                // The page was not loaded, so the next scroll asks for it again.
                CURRENTPAGENO--;
                _logService.LogError(ex, "MasterChallengeCommentPageModel-MoreItemAsync", "");
            }
        }

        public ValidatableObject<string> CommentText
        {
            get { return _comment; }
            set
            {
                _comment = value;
                RaisePropertyChanged(() => CommentText);
            }
        }

        public ICommand ValidateCommentCommand => new Command(() => ValidateComment());

        /// <summary>
        /// Validate covers only the comment field. ValidateCommentCommand lets the view check it
        /// without saving.
        /// </summary>
        private bool Validate() => ValidateComment();
        private bool ValidateComment() => _comment.Validate();

        private void AddValidations()
        {
            // The comment gets a required rule and a 500-character maximum, each carrying the
            // message reported when it fails.
            _comment.Validations.Add(new IsNotNullOrEmptyRule<string> { ValidationMessage = "Please add comment" });
            _comment.Validations.Add(new MaximumLengthRule<string>(500) { ValidationMessage = "Please shorten your comment to 500 characters" });
        }

        public ICommand SaveCommentCommand => new Command(async () => await SaveCommentAsync());

        private async System.Threading.Tasks.Task SaveCommentAsync()
        {
            try
            {
                if (Validate())
                {
                    await ShowLoaderAsync();
                    // The comment carries the master challenge id, the current user and
                    // PersonUpdateId 0. The reply is compared with "SUCCESS", and any other text
                    // is shown as the alert.
                    var success = await _updateFeedService.AddMasterCommentAsync(new CommentItem { PersonUpdateId = 0, Comment = CommentText.Value, UserId = _settingsService.UserId, MasterChallengeId = UpdateFeedItem.MasterChallengeId });
                    await HideLoaderAsync();
                    if (success != "SUCCESS")
                    {
                        await DialogService.ShowAlertAsync(success, "Comment", "OK");
                    }
                    else
                    {
                        // Clearing the text before the reload leaves the box empty for the next
                        // comment.
                        CommentText.Value = "";
                        // Clearing the box validated it as typed; the posted comment leaves no error.
                        CommentText.Errors = new List<string>();
                        // The reload replaces the list from page 1, dropping any later pages that
                        // had been appended.
                        await DownloadDataAsync();
                    }
                }
            }
            catch (Exception ex)
            {
                await HideLoaderAsync();
                _logService.LogError(ex, "MasterChallengeCommentPageModel-SaveCommentAsync", "");
                await DialogService.ShowAlertAsync(ex.Message, "Comment", "OK");
            }
        }

        public ICommand OpenSubMenuCommand => new AsyncCommand(OpenSubMenuAsync);
        private async System.Threading.Tasks.Task OpenSubMenuAsync(object obj)
        {

            try
            {
                if (obj is MasterChallengeCommentItem feedItem)
                {
                    // The menu offers a single action. The chosen text is matched by the switch,
                    // and a reply that matches no case does nothing.
                    List<string> list = new List<string>();
                    list.Add("Report Inappropriate Content");
                    var answer = await DialogService.SelectActionAsync("Comment", "", list);
                    switch (answer)
                    {
                        case "View Profile":
                            if (feedItem.CommentedByUserId == _settingsService.UserId)
                            {
                                await NavigationService.NavigateToAsync<HomePageModel>(new TabParameter { TabIndex = 1 });
                            }
                            else
                            {
                                await NavigationService.NavigateToAsync<MateProfilePageModel>(new RalneliaMateItem { MateUserId = feedItem.CommentedByUserId });
                            }

                            break;
                        case "Report Inappropriate Content":
                            // The report sends the reporter, the comment's author, the master
                            // challenge id as HighlightId and the comment text as UrlLink. The
                            // service's reply is not inspected.
                            await _userService.SendEmailToAdminAsync(new NotifyAdminItem { AspNetUserId = _settingsService.UserId, HighlightId = feedItem.MasterChallengeID, ReportedUserId = feedItem.CommentedByUserId, UrlLink = feedItem.Comment });
                            break;
                        default:
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                await HideLoaderAsync();
                // Errors from the dialog, navigation or report call are logged, and their message
                // is shown to the user.
                _logService.LogError(ex, "MasterChallengeCommentPageModel-OpenSubMenuAsync", "");
                await DialogService.ShowAlertAsync(ex.Message, "Comment", "OK");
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
