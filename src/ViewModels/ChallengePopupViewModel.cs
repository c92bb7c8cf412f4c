/*
 * Drives a popup that fills in a PersonHighlightItem passed in by navigation and submits it as a
 * new challenge, an accepted challenge or a master-challenge entry. InitializeAsync sets the item,
 * loads the highlight-type lookup list once and preselects the item's type. The view then edits
 * the bound fields and the terms flag. SaveAsync checks the terms flag and validates the caption,
 * plus the link for link media. It copies the fields onto the item and then either sends it
 * straight to the user service or first uploads its stream to blob storage and sends the resulting
 * URL. The service's reply decides between a check popup and an alert showing that reply.
 */
using System;
using System.Linq;
using System.Windows.Input;
using Azure.Storage.Blobs.Models;
using ralnelia.Models;
using ralnelia.Services.AzureStorage;
using ralnelia.Services.Logging;
using ralnelia.Services.Settings;
using ralnelia.Services.User;
using ralnelia.Validations;
using ralnelia.ViewModels.Base;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ralnelia.ViewModels
{
    public class ChallengePopupViewModel : BaseViewModel
    {
        private readonly ILogService _logService;
        private readonly ISettingsService _settingsService;
        private readonly IUserService _userService;

        private readonly IBlobService _blobService;

        /// <summary>
        /// Set from navigation data in InitializeAsync. Its MediaType and CommandType choose which
        /// checks run and which service call SaveAsync makes.
        /// </summary>
        private PersonHighlightItem _personHighlightItem;
        private System.Collections.Generic.IList<string> _highlightTypeList;
        /// <summary>
        /// Backing field that SaveAsync reads directly. An empty value there makes SaveAsync ask
        /// the user to pick a type.
        /// </summary>
        private string selectedHighlightType;

        private ValidatableObject<string> _highlightLink;
        private ValidatableObject<string> _caption;

        /// <summary>
        /// SaveAsync hides the add button while a save runs and shows it again afterwards, on both
        /// the normal and the error path.
        /// </summary>
        private bool showAddButton;

        /// <summary>
        /// Progress fraction shown during an upload. The upload path of SaveAsync sets it in steps
        /// of 0.4, 0.97 and 1.
        /// </summary>
        private float progressValue;
        private bool showProgress;

        public ChallengePopupViewModel()
        {
            _logService = ViewModelLocator.Resolve<ILogService>();
            _settingsService = ViewModelLocator.Resolve<ISettingsService>();
            _userService = ViewModelLocator.Resolve<IUserService>();

            _blobService = ViewModelLocator.Resolve<IBlobService>();

            // Both fields must exist before AddValidations attaches rules to them.
            _highlightLink = new ValidatableObject<string>();
            _caption = new ValidatableObject<string>();
            AddValidations();
        }

        public PersonHighlightItem PersonHighlightItem
        {
            get { return _personHighlightItem; }
            set
            {
                _personHighlightItem = value;
                OnPropertyChanged(nameof(PersonHighlightItem));
            }
        }
        public override async System.Threading.Tasks.Task InitializeAsync(object navigationData)
        {
            // Each initialization resets the popup to its idle state, with the add button visible
            // and progress hidden.
            ShowAddButton = true;
            ShowProgress = false;
            if (navigationData is PersonHighlightItem backitem)
            {
                PersonHighlightItem = backitem;
            }

            // The lookup call is made only when no list is present yet, so a later initialization
            // with a filled list skips it.
            if (HighlightTypeList == null || !HighlightTypeList.Any())
            {
                var highlightTypeList = await _userService.GetLookupItemsAsync("highlight");
                // Only each lookup's LookupValue string is kept. These strings are what
                // SelectedHighlightType holds and what SaveAsync stores as HighlightType.
                HighlightTypeList = highlightTypeList.Select(s => s.LookupValue).ToList();
            }

            // An item with no type selects the empty string, which SaveAsync treats as no choice
            // made. Otherwise the item's own type is preselected.
            if (string.IsNullOrEmpty(PersonHighlightItem.HighlightType))
            {
                SelectedHighlightType = "";
            }
            else
            {
                SelectedHighlightType = PersonHighlightItem.HighlightType;
            }
        }

        public System.Collections.Generic.IList<string> HighlightTypeList
        {
            get { return _highlightTypeList; }
            set
            {
                _highlightTypeList = value;
                OnPropertyChanged(nameof(HighlightTypeList));
            }
        }

        public string SelectedHighlightType
        {
            get { return selectedHighlightType; }
            set
            {
                // Notification is raised only when the value actually changes.
                if (selectedHighlightType != value)
                {
                    selectedHighlightType = value;
                    OnPropertyChanged(nameof(SelectedHighlightType));
                    OnPropertyChanged(nameof(SelectedHighlightType));
                }
            }
        }

        public ValidatableObject<string> HighlightLink
        {
            get => _highlightLink;
            set
            {
                _highlightLink = value;
                OnPropertyChanged(nameof(HighlightLink));
                OnPropertyChanged(nameof(HighlightLink));
            }
        }

        public ValidatableObject<string> Caption
        {
            get => _caption;
            set
            {
                _caption = value;
                OnPropertyChanged(nameof(Caption));
                OnPropertyChanged(nameof(Caption));
            }
        }

        public bool ShowAddButton
        {
            get { return showAddButton; }
            set
            {
                showAddButton = value;
                OnPropertyChanged(nameof(ShowAddButton));
                OnPropertyChanged(nameof(ShowAddButton));
            }
        }

        public float ProgressValue
        {
            get { return progressValue; }
            set
            {
                progressValue = value;
                OnPropertyChanged(nameof(ProgressValue));
                OnPropertyChanged(nameof(ProgressValue));
            }
        }

        public bool ShowProgress
        {
            get { return showProgress; }
            set
            {
                showProgress = value;
                OnPropertyChanged(nameof(ShowProgress));
                OnPropertyChanged(nameof(ShowProgress));
            }
        }

        /// <summary>
        /// Plain auto-property with no change notification. SaveAsync refuses to go on until the
        /// view has set it to true.
        /// </summary>
        public bool AgreeTermsAndPolicy { get; set; }

        /// <summary>
        /// The caption gets a 100-character maximum and a required rule. The link gets a required
        /// rule and a URL rule. Each rule carries the message reported when it fails, and the rules
        /// run only when Validate is called on the field.
        /// </summary>
        private void AddValidations()
        {
            _caption.Validations.Add(new MaximumLengthRule<string>(100) { ValidationMessage = "Please shorten your caption to 100 characters" });
            _caption.Validations.Add(new IsNotNullOrEmptyRule<string> { ValidationMessage = "Caption is required" });

            _highlightLink.Validations.Add(new IsNotNullOrEmptyRule<string> { ValidationMessage = "Highlight link is required" });
            _highlightLink.Validations.Add(new UrlRule<string> { ValidationMessage = "Highlight link must be a URL. Please include http:// or https://" });
        }

        private bool Validate()
        {
            // Both checks run before the results are combined, so the caption still reports its
            // errors when the link fails. A single && would skip the second check.
            var isValidLink = ValidateHighlightLink();
            var isValidCaption = ValidateCaption();
            return isValidLink && isValidCaption;
        }

        private bool ValidateHighlightLink()
        {
            // Only link media needs a typed link. For uploaded media the link comes from the blob
            // upload in SaveAsync, so the field is not checked.
            if (PersonHighlightItem.MediaType == "UrlLink")
            {
                return _highlightLink.Validate();
            }
            else
            {
                return true;
            }

        }
        private bool ValidateCaption() => _caption.Validate();

        /// <summary>
        /// These let the view run one field's validation on its own, outside a save.
        /// </summary>
        public ICommand ValidateHighlightLinkCommand => new Command(() => ValidateHighlightLink());
        public ICommand ValidateCaptionCommand => new Command(() => ValidateCaption());

        public ICommand SaveCommand => new Command(async () => await SaveAsync());

        private async System.Threading.Tasks.Task SaveAsync()
        {

            // Checked before IsBusy or the loader is touched, so leaving here needs no cleanup.
            if (!AgreeTermsAndPolicy)
            {
                await DialogService.ShowAlertAsync("Please confirm that you agree with ralneLia's User Agreement and Privacy Policy", "Confirm","OK");
                return;
            }

            var sb = new System.Text.StringBuilder();
            try
            {
                IsBusy = true;
                // Failed validation ends the save with no alert. Only the fields' own errors
                // record why.
                if (Validate())
                {

                    // This return sits inside the try, so the finally block still clears IsBusy.
                    // The loader has not been shown yet at this point.
                    if (string.IsNullOrEmpty(selectedHighlightType))
                    {
                        await DialogService.ShowAlertAsync("Please select challenge type", "", "Ok");
                        return;
                    }

                    // The item is filled from the current user and the edited fields before any
                    // branch, so every service call below receives these values.
                    PersonHighlightItem.AspNetUserId = _settingsService.UserId;
                    PersonHighlightItem.HighlightType = selectedHighlightType;
                    PersonHighlightItem.HighlightLink = HighlightLink.Value;
                    PersonHighlightItem.HighlightCaption = Caption.Value;
                    await ShowLoaderAsync();

                        // Stays empty if CommandType matches none of the three cases, and that empty
                        // string is then shown as the alert text; a failed upload shows its error.
                        string response = "";
                    ShowAddButton = false;
                    // The screen is held on for the whole save, which may include an upload. It is
                    // released both after the result and in the outer catch.
                    DeviceDisplay.KeepScreenOn = true;

                    // Link media is sent without an upload. For accept and join, the link and the
                    // type are also copied into MediaObject and MediaFileName; adding a challenge
                    // sends those fields as they are.
                    if (PersonHighlightItem.MediaType == "UrlLink")
                    {
                        if (PersonHighlightItem.CommandType == "AddChallenge")
                        {
                             response = await _userService.PersonHighlightUpSertAsync(PersonHighlightItem);
                        }
                        else if (PersonHighlightItem.CommandType == "AcceptChallenge")
                        {
                             PersonHighlightItem.MediaObject = PersonHighlightItem.HighlightLink;
                            PersonHighlightItem.MediaFileName = PersonHighlightItem.HighlightType;
                             response = await _userService.PersonAcceptChallengeAsync(PersonHighlightItem);

                        }
                        else if (PersonHighlightItem.CommandType == "JoinMasterChallenge")
                        {
                             PersonHighlightItem.MediaObject = PersonHighlightItem.HighlightLink;
                            PersonHighlightItem.MediaFileName = PersonHighlightItem.HighlightType;
                             response = await _userService.JoinMasterChallengeNewAsync(PersonHighlightItem);
                        }

                    }
                    else
                    {
                        ShowProgress = true;

                        try
                        {
                            // The blob name is the user id with dashes removed, a slash, then the
                            // original file name. For example, user id "ab-12" and file "clip.mp4"
                            // give "ab12/clip.mp4" in the "highlightmedia" container.
                            var originalFileName = PersonHighlightItem.MediaFileName;
                            var finalUrl = "";

                            ProgressValue = 0.4f;
                            var blobFileName = _settingsService.UserId.Replace("-", "") + "/" + originalFileName;
                            await _blobService.UploadItemAsync("highlightmedia", PersonHighlightItem.SourceStream, blobFileName);
                            finalUrl = await _blobService.GetItemUrlAsync("highlightmedia", blobFileName);
                            // If the blob URL comes back blank, no service call is made and
                            // response stays empty. Otherwise MediaObject is cleared,
                            // HighlightLink becomes the blob URL, and the original file name is
                            // kept.
                            if (!string.IsNullOrWhiteSpace(finalUrl))
                            {
                                PersonHighlightItem.MediaObject = "";
                                PersonHighlightItem.HighlightLink = finalUrl;
                                PersonHighlightItem.MediaFileName = originalFileName;

                                ProgressValue = 0.97f;

                                if (PersonHighlightItem.CommandType == "AddChallenge")
                                {
                                    response = await _userService.PersonHighlightUpSertAsync(PersonHighlightItem);
                                }
                                else if (PersonHighlightItem.CommandType == "AcceptChallenge")
                                {
                                    response = await _userService.PersonAcceptChallengeAsync(PersonHighlightItem);

                                }
                                else if (PersonHighlightItem.CommandType == "JoinMasterChallenge")
                                {
                                    response = await _userService.JoinMasterChallengeNewAsync(PersonHighlightItem);
                                }
                                ProgressValue = 1;
                            }
                        }
                        catch (Exception e)
                        {
                            // Upload and service errors are caught and logged here, and their
                            // message becomes the alert text below, so the outer catch is not
                            // reached for them.
                            _logService.LogError(e, nameof(ChallengePopupViewModel) + "-" + nameof(SaveAsync), sb.ToString());
                            response = e.Message;
                        }
                    }



                    // Runs for every outcome of both branches, restoring the UI and hiding the
                    // loader before the result is shown.
                    ShowProgress = false;
                    ShowAddButton = true;
                    DeviceDisplay.KeepScreenOn = false;
                    await HideLoaderAsync();
                    // Only the exact string "SUCCESS" counts as success. Any other reply,
                    // including an empty one, is shown to the user as it is.
                    if (response == "SUCCESS" )
                    {
                        await ShowCheckPopupAsync();

                    }
                    else
                    {
                        await DialogService.ShowAlertAsync(response, "", "OK");
                    }


                }
            }
            catch(Exception ex)
            {
                // An error after KeepScreenOn was set restores it and the add button, so the
                // popup can be used to try again.
                ShowProgress = false;
                ShowAddButton = true;
                DeviceDisplay.KeepScreenOn = false;
                await HideLoaderAsync();
                // Unlike the inner catch, no alert is shown here; the error is only logged.
                _logService.LogError(ex, nameof(ChallengePopupViewModel)+ "-" + nameof(SaveAsync), sb.ToString());

            }
            finally
            {
                // Cleared on every exit, including the early return for a missing highlight type.
                IsBusy = false;
            }
        }
    }
}
