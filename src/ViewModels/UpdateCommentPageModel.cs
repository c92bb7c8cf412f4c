/*
 * Shows the comments on one update feed item and lets the user post or report one. InitializeAsync
 * takes the item from navigation data and loads up to 200 comments as a single page.
 * SaveCommentAsync checks the text against the rules added in AddValidations, shows a loader popup
 * and posts the comment. On success it clears the box and reloads the list. The sub-menu on a
 * comment can email a report to an administrator. Every service call depends on PersonUpdate
 * having been set during InitializeAsync.
 */
using Plugin.Media;
using Plugin.Media.Abstractions;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using ralnelia.Helper;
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
    public class UpdateCommentPageModel : BaseViewModel, IHandleViewAppearing, IHandleViewDisappearing
    {


        ILogService _logService;
        ISettingsService _settingsService;
        IUpdateFeedService _updateFeedService;
        IUserService _userService;

        private ValidatableObject<string> _comment;
        private bool isWorking;
        /// <summary>
        /// All comments come in one request of this size, page 1. There is no further paging.
        /// </summary>
        const int PAGESIZE = 200;
        IList<UpdateFeedCommentItem> _commentItems;
        UpdateFeedItem _personUpdate;

        /// <summary>
        /// Set after each download to the number of comments received, capped at PAGESIZE. For
        /// example, 37 comments give 37, and 200 or more give 200.
        /// </summary>
        int MAXITEMS = 200;
        public UpdateCommentPageModel()
        {
            _logService = ViewModelLocator.Resolve<ILogService>();
            _settingsService = ViewModelLocator.Resolve<ISettingsService>();
            _updateFeedService = ViewModelLocator.Resolve<IUpdateFeedService>();
            _userService = ViewModelLocator.Resolve<IUserService>();
            _comment = new ValidatableObject<string>();
            AddValidations();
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

        public IList<UpdateFeedCommentItem> CommentItems
        {
            get
            {
                return _commentItems;
            }
            set
            {
                _commentItems = value;
                OnPropertyChanged("CommentItems");
            }
        }

        public UpdateFeedItem PersonUpdate
        {
            get
            {
                return _personUpdate;
            }
            set
            {
                _personUpdate = value;
                OnPropertyChanged(nameof(PersonUpdate));
            }
        }

        public override async Task InitializeAsync(object navigationData)
        {
            // Other navigation data leaves PersonUpdate null. A later refresh then throws on
            // PersonUpdate.Id inside the try, and the error is only logged.
            var highlightItem = (navigationData as UpdateFeedItem);
            if (highlightItem != null)
            {
                _logService.LogDebug("UpdateCommentPageModel-InitializeAsync", "", "UPDATECOMMENTPAGEMODEL");

                PersonUpdate = highlightItem;
                await DownloadDataAsync();
            }
        }
        private async Task DownloadDataAsync()
        {
            IsBusy = true;
            try
            {
                var items = await _updateFeedService.GetCommentsAsync(PersonUpdate.Id, PAGESIZE, 1);
                if (items.Count() < PAGESIZE)
                {
                    MAXITEMS = items.Count();
                }
                else
                {
                    MAXITEMS = PAGESIZE;
                }


                // The setter raises CommentItems, so the view receives a whole new list rather
                // than per-item changes.
                this.CommentItems = items.ToList();
            }
            catch (System.Exception ex)
            {
                // On failure, CommentItems keeps its previous contents.
                _logService.LogError(ex, "UpdateCommentPageModel-DownloadDataAsync", "");
            }
            finally
            {
                // Runs on both paths, so the busy state is cleared even after an error.
                IsBusy = false;
            }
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

        #region SaveComment
        public ValidatableObject<string> CommentText
        {
            get
            {
                return _comment;
            }
            set
            {
                _comment = value;
                // Notifies through the base class's lambda form, while the other properties pass
                // names to OnPropertyChanged.
                RaisePropertyChanged(() => CommentText);
            }
        }

        public ICommand ValidateCommentCommand
        {
            get
            {
                // The result is discarded. Running the rules is what fills CommentText's errors
                // for the view to show.
                return new Command(() =>
                {
                    ValidateComment();
                });
            }
        }

        bool Validate()
        {
            return ValidateComment();
        }

        private bool ValidateComment()
        {
            return _comment.Validate();
        }
        void AddValidations()
        {
            // Rules are added in this order: empty or null text fails the first. Text of 501
            // characters passes the first and fails the 500 limit.
            _comment.Validations.Add(new IsNotNullOrEmptyRule<string> { ValidationMessage = "Please add comment" });
            _comment.Validations.Add(new MaximumLengthRule<string>(500) { ValidationMessage = "Please shorten your comment to 500 characters" });

        }
        public ICommand SaveCommentCommand
        {
            get
            {
                // The async lambda makes this fire-and-forget, which is why SaveCommentAsync
                // catches its own exceptions.
                return new Command(async () =>
                {
                    await SaveCommentAsync();
                });
            }
        }
        /// <summary>
        /// A failure hides the loader popup, is logged and is shown to the user; the comment stays
        /// in the box.
        /// </summary>
        private async Task SaveCommentAsync()
        {
            try
            {
                // An invalid comment returns before the loader is pushed, so there is no popup to
                // hide.
                if (!Validate())
                {
                    return;
                }
                // The MainLoader popup is pushed here. HideLoaderAsync is called as soon as the
                // service answers, and again in the catch.
                await PopupNavigation.Instance.PushAsync(new ralnelia.Views.PopupMenu.MainLoader(), true);
                var result = await _updateFeedService.AddCommentAsync(new CommentItem { PersonUpdateId = PersonUpdate.Id, Comment = CommentText.Value, UserId = _settingsService.UserId });
                await HideLoaderAsync();
                // Only the exact reply "SUCCESS" counts as posted. Any other reply is shown
                // verbatim, and the text stays in the box.
                if (result != "SUCCESS")
                {
                    await DialogService.ShowAlertAsync(result, "Comment", "OK");
                    return;
                }
                CommentText.Value = "";//clear the text
                // Clearing the box validated it as typed; the posted comment leaves no error.
                CommentText.Errors = new List<string>();
                // Reloading fetches the full list again, so the new comment appears in the order
                // the server returns.
                await DownloadDataAsync();

            }
            catch (System.Exception ex)
            {
                await HideLoaderAsync();
                _logService.LogError(ex, "savecommentasync", "");
                await DialogService.ShowAlertAsync(ex.Message, "Comment", "OK");


            }
        }

        #endregion

        #region OpenSubMenu

        public ICommand OpenSubMenuCommand
        {
            get
            {
                return new AsyncCommand<object>(OpenSubMenuAsync);
            }
        }
        private async Task OpenSubMenuAsync(object obj)
        {
            try
            {
                // A tap on anything other than a comment item does nothing.
                var feedItem = (obj as UpdateFeedCommentItem);
                if (feedItem != null)
                {
                    var opts = new System.Collections.Generic.List<string>();

                    opts.Add("Report Inappropriate Content");



                    var action = await DialogService.SelectActionAsync("Comment", "", opts);

                    if (action != null)
                    {
                        switch (action)
                        {

                            case "View Profile":
                                // For the commenter's own id, this opens HomePageModel with tab
                                // index 1, which is forwarded as a ChangeTab message. Any other id
                                // opens that mate's profile.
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
                                // The report sends the comment's update id as HighlightId and the
                                // comment text as UrlLink. The reporter and the commenter are
                                // identified by user id.
                                await _userService.SendEmailToAdminAsync(
                                    new NotifyAdminItem
                                    {
                                        AspNetUserId = _settingsService.UserId,
                                        HighlightId = feedItem.PersonUpdateId,
                                        ReportedUserId = feedItem.CommentedByUserId,
                                        UrlLink = feedItem.Comment
                                    }
                                    );
                                break;
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and the loader is hidden, but the user sees no alert.
                await HideLoaderAsync();
                _logService.LogError(ex, "UpdatePageModel-OpenSubMenuAsync", "");

            }
        }
        #endregion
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
