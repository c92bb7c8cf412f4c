/*
 * Edits one highlight item passed in as navigation data. InitializeAsync copies the item's link
 * and caption into two validatable fields, loads the highlight-type lookup list, and sets
 * visibility flags from the item's MediaType. SaveCommand opens an action menu. Its "Save" choice
 * runs SaveAsync, which validates both fields, writes the values back into the same item instance
 * and upserts it through the user service. The class also holds feed menu commands for
 * ChallengerItem and BoosterItem objects; these navigate to profiles, follow or unfollow a user,
 * or open a highlight. IsBusy is raised during initialization, delete and save, and cleared in
 * each method's finally block.
 */
using Plugin.Media;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using ralnelia.Models;
using ralnelia.Services.Logging;
using ralnelia.Services.Settings;
using ralnelia.Services.User;
using ralnelia.ViewModels.Base;
using Xamarin.Forms;
using ValidatableObject = ralnelia.Validations.ValidatableObject<string>;

namespace ralnelia.ViewModels
{
    public class PersonHighlightPageModel : BaseViewModel, IHandleViewAppearing, IHandleViewDisappearing
    {
        /// <summary>
        /// Resolved from ViewModelLocator in the constructor and used by every method below.
        /// </summary>
        readonly ILogService _logService;
        readonly ISettingsService _settingsService;
        readonly IUserService _userService;

        #region --Fields--
        /// <summary>
        /// SaveAsync mutates this same instance in place before sending it, rather than building a
        /// copy.
        /// </summary>
        PersonHighlightItem _personHighlightItem;
        /// <summary>
        /// Set by InitializeAsync only when MediaType is neither "Image" nor "Video".
        /// MenuOptionsAsync also reads it to decide whether to offer "Open link".
        /// </summary>
        bool showDeleteButton;
        bool showVideoPlayer;
        bool showImage;
        bool showMedia;
        string mediaUrl;
        VideoLibrary.VideoSource videoUrl;
        /// <summary>
        /// Wraps the editable link and caption. Their rules live on these instances, so the
        /// constructor must create them before AddValidations runs.
        /// </summary>
        ValidatableObject _highlightLink;
        ValidatableObject _caption;

        /// <summary>
        /// Assigned only when the item's MediaType is "Video".
        /// </summary>
        string _videoSourceUrl;
        #endregion

        #region --Constructor--
        /// <summary>
        /// The validatable objects are created before AddValidations, because that method adds
        /// rules to them directly.
        /// </summary>
        public PersonHighlightPageModel()
        {
            _logService = ViewModelLocator.Resolve<ILogService>();
            _settingsService = ViewModelLocator.Resolve<ISettingsService>();
            _userService = ViewModelLocator.Resolve<IUserService>();

            _highlightLink = new ValidatableObject();
            _caption = new ValidatableObject();

            AddValidations();
        }
        #endregion
        #region --Bindable Properties--
        public PersonHighlightItem PersonHighlightItem
        {
            get { return _personHighlightItem; }
            set
            {
                _personHighlightItem = value;
                OnPropertyChanged(nameof(PersonHighlightItem));
            }
        }
        public bool ShowDeleteButton
        {
            get { return showDeleteButton; }
            set
            {
                showDeleteButton = value;
                OnPropertyChanged(nameof(ShowDeleteButton));
            }
        }
        public bool ShowVideoPlayer
        {
            get { return showVideoPlayer; }
            set
            {
                showVideoPlayer = value;
                OnPropertyChanged(nameof(ShowVideoPlayer));
            }
        }
        public bool ShowImage
        {
            get { return showImage; }
            set
            {
                showImage = value;
                OnPropertyChanged(nameof(ShowImage));
            }
        }
        public bool ShowMedia
        {
            get { return showMedia; }
            set
            {
                showMedia = value;
                OnPropertyChanged(nameof(ShowMedia));
            }
        }
        public string MediaUrl
        {
            get { return mediaUrl; }
            set
            {
                mediaUrl = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(MediaUrl));
            }
        }
        public VideoLibrary.VideoSource VideoUrl
        {
            get { return videoUrl; }
            set
            {
                videoUrl = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(VideoUrl));
            }
        }

        /// <summary>
        /// The rules from AddValidations belong to the object in the backing field. Assigning a new
        /// object here drops them unless the new object has its own.
        /// </summary>
        public ValidatableObject HighlightLink
        {
            get => _highlightLink;
            set
            {
                _highlightLink = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(HighlightLink));
            }
        }
        public ValidatableObject Caption
        {
            get => _caption;
            set
            {
                _caption = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(Caption));
            }
        }
        public string VideoSourceUrl
        {
            get { return _videoSourceUrl; }
            set
            {
                _videoSourceUrl = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(VideoSourceUrl));
            }
        }

        #endregion
        #region --Overrides--
        /// <summary>
        /// Fills the page from a PersonHighlightItem. If navigationData is some other type, the
        /// steps after the type check use whatever item this view model already holds. Errors are
        /// logged, not shown.
        /// </summary>
        public override async Task InitializeAsync(object navigationData)
        {
            try
            {
                _logService.LogDebug("PersonHighlightPageModel-InitializeAsync", "", "PERSONHIGHLIGHTPAGEMODEL");
                IsBusy = true;
                if (navigationData is PersonHighlightItem item)
                {
                    PersonHighlightItem = item;
                    // Edits go into these Value properties, not the item, so the item stays
                    // unchanged until SaveAsync copies the values back.
                    HighlightLink.Value = PersonHighlightItem.HighlightLink;
                    Caption.Value = PersonHighlightItem.HighlightCaption;

                    MediaUrl = PersonHighlightItem.HighlightLink;
                    // The same link string also feeds the image source and the video source.
                    VideoUrl = VideoLibrary.VideoSource.FromUri(PersonHighlightItem.HighlightLink);
                }
                
                // The lookup is fetched only while the list is null or empty, so later
                // initializations of the same instance reuse it.
                if (HighlightTypeList is null ||  !HighlightTypeList.Any())
                {
                    var list = await _userService.GetLookupItemsAsync("highlight");
                    HighlightTypeList = list.Select(s => s.LookupValue).ToList() ;
                }
                // A null or empty HighlightType becomes the empty string, so the picker gets no
                // null selection.
                if (string.IsNullOrEmpty(PersonHighlightItem.HighlightType))
                {
                    SelectedHighlightType = "";
                }
                else
                {
                    SelectedHighlightType = PersonHighlightItem.HighlightType;
                }
                // All four flags are reset first, so initializing again with a different media
                // type cannot leave flags from the previous item.
                ShowDeleteButton = false;
                ShowImage = false;
                ShowVideoPlayer = false;
                ShowMedia = false;
                // "Image" shows the image, "Video" shows the player and sets VideoSourceUrl, and
                // any other value, null included, shows the delete button instead. Comparisons are
                // case-sensitive, so "image" falls into the last branch.
                if (PersonHighlightItem.MediaType == "Image")
                {
                    ShowMedia = true;
                    ShowImage = true;
                }
                else if (PersonHighlightItem.MediaType == "Video")
                {
                    ShowMedia = true;
                    ShowVideoPlayer = true;
                    VideoSourceUrl = PersonHighlightItem.HighlightLink;
                }
                else
                {
                    ShowDeleteButton = true;
                }
            }
            catch (Exception ex)
            {
                _logService.LogError(ex, nameof(InitializeAsync), "");
            }
            finally
            {
                IsBusy = false;
            }
        }

        #endregion
        private IList<string> _highlightTypeList;
        /// <summary>
        /// Holds the LookupValue strings of the "highlight" lookup items, in service order.
        /// </summary>
        public IList<string> HighlightTypeList
        {
            get => _highlightTypeList;
            set
            {
                _highlightTypeList = value;
                OnPropertyChanged(nameof(HighlightTypeList));
            }
        }

        string selectedHighlightType;
        /// <summary>
        /// Notifications are raised only when the value actually changes. SaveAsync copies the
        /// backing field into HighlightType.
        /// </summary>
        public string SelectedHighlightType
        {
            get { return selectedHighlightType; }
            set
            {
                if (selectedHighlightType != value)
                {
                    selectedHighlightType = value;
                    OnPropertyChanged();
                    OnPropertyChanged(nameof(SelectedHighlightType));
                }
            }
        }

        #region --Commands--
        /// <summary>
        /// Each get builds a new Command. Save does not save directly; it first shows the action
        /// menu from MenuOptionsAsync.
        /// </summary>
        public ICommand SaveCommand => new Command(async () => await MenuOptionsAsync());
        public ICommand DeleteCommand => new Command(async () => await DeleteAsync());
        public ICommand PlayCommand => new Command(async () => await PlayAsync());

        /// <summary>
        /// Opens the edited link value, which may differ from the item's stored link, in the
        /// platform's preferred browser. A blank or whitespace value does nothing.
        /// </summary>
        async Task PlayAsync()
        {
            if (!string.IsNullOrWhiteSpace(HighlightLink.Value))
            {
                await Xamarin.Essentials.Browser.OpenAsync(HighlightLink.Value, Xamarin.Essentials.BrowserLaunchMode.SystemPreferred);
            }
        }
        /// <summary>
        /// Only items with a positive Id, which the server has assigned, can be deleted. The user
        /// must pick "Delete" in the dialog. After deletion, the last back-stack entry is removed.
        /// Any exception is logged and IsBusy is reset.
        /// </summary>
        async Task DeleteAsync()
        {
            try
            {
                IsBusy = true;
                if (PersonHighlightItem.Id > 0)
                {
                    var action = await DialogService.SelectActionAsync("Would you like to delete this highlight?", "", new List<string>() { "Delete" });
                    if (action == "Delete")
                    {
                        await _userService.PersonHighlightDeleteAsync(PersonHighlightItem.Id);
                        await NavigationService.RemoveLastFromBackStackAsync();
                    }
                }

            }
            catch (Exception ex)
            {
                _logService.LogError(ex, "PersonBallingExperiencePageModel-DeleteAsync", "");
            }
            finally
            {
                IsBusy = false;
            }
        }
        /// <summary>
        /// Validate always runs, even when the item's link is not copied back. So an image or video
        /// item still needs a non-empty URL in HighlightLink.Value to save.
        /// </summary>
        async Task SaveAsync()
        {
            try
            {
                IsBusy = true;
                if (Validate())
                {
                    PersonHighlightItem.AspNetUserId = _settingsService.UserId;
                    PersonHighlightItem.HighlightType = selectedHighlightType;
                    // Only "UrlLink" items take the edited link. For image and video items the
                    // stored link stays unchanged, while the caption and type are always
                    // overwritten.
                    if (PersonHighlightItem.MediaType == "UrlLink")
                    {
                        PersonHighlightItem.HighlightLink = HighlightLink.Value;
                    }
                    PersonHighlightItem.HighlightCaption = Caption.Value;

                    // The loader popup goes up before the upsert and is hidden before either the
                    // success popup or the alert appears.
                    await PopupNavigation.Instance.PushAsync(new Views.PopupMenu.MainLoader(), true);
                    var response = await _userService.PersonHighlightUpSertAsync(PersonHighlightItem);
                    await HideLoaderAsync();
                    // The service reports success with the exact string "SUCCESS". Any other
                    // string is shown to the user as the alert text.
                    if (response == "SUCCESS")
                    {
                        await PopupNavigation.Instance.PushAsync(new Views.PopupMenu.CheckPopup(), true);
                    }
                    else
                    {
                        await DialogService.ShowAlertAsync(response, "", "OK");
                    }
                }
            }
            catch (Exception ex)
            {
                // The loader is hidden here too, because the exception may come after the loader
                // was pushed.
                await HideLoaderAsync();
                _logService.LogError(ex, "HighlightPageModel-SaveAsync", "");
            }
            finally
            {
                IsBusy = false;
            }

        }
        /// <summary>
        /// Both view lifecycle hooks are no-ops that complete at once.
        /// </summary>
        public Task OnViewAppearingAsync(VisualElement view)
        {
            return Task.FromResult(true);
        }

        public Task OnViewDisappearingAsync(VisualElement view)
        {
            return Task.FromResult(true);
        }
        /// <summary>
        /// The caption may be empty but no longer than 100 characters. The link must be non-empty
        /// and pass UrlRule. Rules are added once, in the constructor.
        /// </summary>
        void AddValidations()
        {
            _caption.Validations.Add(new Validations.MaximumLengthRule<string>(100) { ValidationMessage = "Please shorten your caption to 100 characters" });
            _highlightLink.Validations.Add(new Validations.IsNotNullOrEmptyRule<string>() { ValidationMessage = "Highlight link is required" });
            _highlightLink.Validations.Add(new Validations.UrlRule<string>() { ValidationMessage = "Highlight link must be a URL. Please include http:// or https://" });

        }
        /// <summary>
        /// Both validators run into locals before combining, so both fields get their messages.
        /// Writing `ValidateHighlightLink() &amp;&amp; ValidateCaption()` would skip the caption
        /// check whenever the link fails.
        /// </summary>
        bool Validate()
        {
            bool isValidFirstName = ValidateHighlightLink();
            bool isValidCaption = ValidateCaption();
            return isValidFirstName && isValidCaption;
        }
        bool ValidateHighlightLink()
        {
            return _highlightLink.Validate();
        }
        bool ValidateCaption()
        {
            return _caption.Validate();
        }
        /// <summary>
        /// Let the view validate a single field, separate from the full check in SaveAsync.
        /// </summary>
        public ICommand ValidateHighlightLinkCommand => new Command(() => ValidateHighlightLink());
        public ICommand ValidateCaptionCommand => new Command(() => ValidateCaption());

        /// <summary>
        /// The menu offers only "Save", or "Save" and "Open link" when ShowDeleteButton is true. A
        /// null result, such as a dismissed dialog, does nothing.
        /// </summary>
        async Task MenuOptionsAsync()
        {
            var actionOptions = new List<string>() { "Save" };

            if (ShowDeleteButton)
            {
                actionOptions = new List<string>() { "Save", "Open link" };
            }
            var action = await DialogService.SelectActionAsync("HIGHLIGHT", "", actionOptions);
            if (action != null)
            {
                switch (action)
                {
                    case "Save":
                        await SaveAsync();
                        break;
                    case "Delete":
                        await DeleteAsync();
                        break;
                    case "Open link":
                        await PlayAsync();
                        break;
                }
            }
        }
        /// <summary>
        /// Ignores any parameter that is not a ChallengerItem.
        /// </summary>
        public ICommand OpenRalneliaMateProfileCommand => new AsyncCommand(obj => OpenRalneliaMateProfileAsync(obj));

        /// <summary>
        /// The signed-in user's own item goes to HomePageModel with TabIndex 1. Any other user
        /// opens MateProfilePageModel keyed by that user's AspNetUserId.
        /// </summary>
        async Task OpenRalneliaMateProfileAsync(object obj)
        {
            if (obj is ChallengerItem model)
            {
                if (model.AspNetUserId == _settingsService.UserId)
                {
                    await NavigationService.NavigateToAsync<HomePageModel>(new TabParameter() { TabIndex = 1 });
                }
                else
                {
                    await NavigationService.NavigateToAsync<MateProfilePageModel>(new RalneliaMateItem() { MateUserId = model.AspNetUserId });
                }
            }

        }

        public ICommand OpenSubMenuCommand => new AsyncCommand(OpenSubMenuAsync);
        /// <summary>
        /// The options depend on ownership and HasUrlLink. An own item with a link gets "View
        /// Highlight" and "View Profile". An own item without a link gets only "View Profile".
        /// Another user's item gets the five-option list, with "View Highlight" first when it has a
        /// link.
        /// </summary>
        async Task OpenSubMenuAsync(object obj)
        {
            try
            {
                if (obj is ChallengerItem feedItem)
                {
                    var actionOptions = new List<string>() { "View Profile", "Rate (coming soon)", "Compare to Pro Player (coming soon)", "Follow", "Unfollow" };
                    if (feedItem.AspNetUserId == _settingsService.UserId)
                    {
                        if (feedItem.HasUrlLink)
                        {
                            actionOptions = new List<string>() { "View Highlight", "View Profile" };

                        }
                        else
                        {
                            actionOptions = new List<string>() { "View Profile" };
                        }
                    }
                    else if (feedItem.HasUrlLink)
                    {
                        actionOptions = new List<string>() { "View Highlight", "View Profile", "Rate (coming soon)", "Compare to Pro Player (coming soon)", "Follow", "Unfollow" };
                    }

                    // The dialog title is the item's FullName in upper case. The "coming soon"
                    // choices match no case below and do nothing.
                    var action = await DialogService.SelectActionAsync(feedItem.FullName.ToUpper(), "", actionOptions);
                    if (action != null)
                    {
                        switch (action)
                        {
                            case "View Profile":
                                if (feedItem.AspNetUserId == _settingsService.UserId)
                                {
                                    await NavigationService.NavigateToAsync<HomePageModel>(new TabParameter() { TabIndex = 1 });
                                }
                                else
                                {
                                    await NavigationService.NavigateToAsync<MateProfilePageModel>(new RalneliaMateItem() { MateUserId = feedItem.AspNetUserId });
                                }
                                break;
                            // Follow and Unfollow wrap the service call in the loader and then
                            // show the check popup. The service result is not inspected, so only
                            // an exception skips the popup.
                            case "Follow":
                                await PopupNavigation.Instance.PushAsync(new Views.PopupMenu.MainLoader(), true);
                                await _userService.AddRalneliaMateAsync(new RalneliaMateItem() { UserId = _settingsService.UserId, MateUserId = feedItem.AspNetUserId });
                                await HideLoaderAsync();
                                await PopupNavigation.Instance.PushAsync(new Views.PopupMenu.CheckPopup(), true);
                                break;
                            case "Unfollow":
                                await PopupNavigation.Instance.PushAsync(new Views.PopupMenu.MainLoader(), true);
                                await _userService.RemoveRalneliaMateAsync(new RalneliaMateItem() { MateUserId = feedItem.AspNetUserId, UserId = _settingsService.UserId });
                                await HideLoaderAsync();
                                await PopupNavigation.Instance.PushAsync(new Views.PopupMenu.CheckPopup(), true);
                                break;
                            // "UrlLink" opens the browser, and "Image" opens a one-photo
                            // PhotoBrowser captioned with HighlightCaption. Any other media type,
                            // "Video" included, does nothing here.
                            case "View Highlight":
                                if (feedItem.MediaType == "UrlLink")
                                {
                                    await Xamarin.Essentials.Browser.OpenAsync(feedItem.HighlightLink, Xamarin.Essentials.BrowserLaunchMode.SystemPreferred);
                                }
                                if (feedItem.MediaType == "Image")
                                {
                                    var photoBrowser = new Stormlion.PhotoBrowser.PhotoBrowser
                                    {
                                        Photos = new List<Stormlion.PhotoBrowser.Photo> {
                                        new Stormlion.PhotoBrowser.Photo
                                        {
                                            URL = feedItem.HighlightLink,
                                            Title = feedItem.HighlightCaption
                                        }
                                        },
                                        EnableGrid = true
                                    };

                                    photoBrowser.Show();
                                }
                                break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The loader is hidden in case the exception came from a Follow or Unfollow call
                // after the loader was pushed.
                await HideLoaderAsync();
                _logService.LogError(ex, "UpdatePageModel-OpenSubMenuAsync", "");
            }
        }

        public ICommand OpenBoostRalneliaMateProfileCommand => new AsyncCommand(obj => OpenBoostRalneliaMateProfileAsync(obj));

        /// <summary>
        /// Same routing as OpenRalneliaMateProfileAsync, but for BoosterItem parameters.
        /// </summary>
        async Task OpenBoostRalneliaMateProfileAsync(object obj)
        {
            if (obj is BoosterItem model)
            {
                if (model.AspNetUserId == _settingsService.UserId)
                {
                    await NavigationService.NavigateToAsync<HomePageModel>(new TabParameter() { TabIndex = 1 });
                }
                else
                {
                    await NavigationService.NavigateToAsync<MateProfilePageModel>(new RalneliaMateItem() { MateUserId = model.AspNetUserId });
                }
            }

        }

        public ICommand OpenBoostSubMenuCommand => new AsyncCommand(OpenBoostSubMenuAsync);
        /// <summary>
        /// Like OpenSubMenuAsync, but it never offers "View Highlight". The signed-in user's own
        /// item gets only "View Profile".
        /// </summary>
        async Task OpenBoostSubMenuAsync(object obj)
        {
            try
            {
                if (obj is BoosterItem boosterItem)
                {
                    var actionOptions = new List<string>() { "View Profile", "Rate (coming soon)", "Compare to Pro Player (coming soon)", "Follow", "Unfollow" };
                    if (boosterItem.AspNetUserId == _settingsService.UserId)
                    {
                        actionOptions = new List<string>() { "View Profile" };
                    }

                    var action = await DialogService.SelectActionAsync(boosterItem.FullName.ToUpper(), "", actionOptions);
                    if (action != null)
                    {
                        switch (action)
                        {
                            case "View Profile":
                                if (boosterItem.AspNetUserId == _settingsService.UserId)
                                {
                                    await NavigationService.NavigateToAsync<HomePageModel>(new TabParameter() { TabIndex = 1 });
                                }
                                else
                                {
                                    await NavigationService.NavigateToAsync<MateProfilePageModel>(new RalneliaMateItem() { MateUserId = boosterItem.AspNetUserId });
                                }
                                break;
                            case "Follow":
                                await PopupNavigation.Instance.PushAsync(new Views.PopupMenu.MainLoader(), true);
                                await _userService.AddRalneliaMateAsync(new RalneliaMateItem() { UserId = _settingsService.UserId, MateUserId = boosterItem.AspNetUserId });
                                await HideLoaderAsync();
                                await PopupNavigation.Instance.PushAsync(new Views.PopupMenu.CheckPopup(), true);
                                break;
                            case "Unfollow":
                                await PopupNavigation.Instance.PushAsync(new Views.PopupMenu.MainLoader(), true);
                                await _userService.RemoveRalneliaMateAsync(new RalneliaMateItem() { MateUserId = boosterItem.AspNetUserId, UserId = _settingsService.UserId });
                                await HideLoaderAsync();
                                await PopupNavigation.Instance.PushAsync(new Views.PopupMenu.CheckPopup(), true);
                                break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                await HideLoaderAsync();
                _logService.LogError(ex, "UpdatePageModel-OpenSubMenuAsync", "");
            }
        }
        #endregion
    }
}
