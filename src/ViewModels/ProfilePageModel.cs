/*
 * Backs the profile editing page. InitializeAsync loads the person and the lookup lists from the
 * user service and copies each field into a Selected* property. SaveAsync copies those values back
 * onto the person and upserts it. Any real change to a Selected* value marks the page dirty.
 * Loading clears that mark, and leaving the page while it is set asks whether to save; answering
 * no reloads the stored profile. The height, weight, jersey and birth-year choices come from
 * generated lists rather than lookups. An avatar upload mirrors the card upload, and a small
 * RatingPageModel at the end only opens the navigation menu.
 */
using FFImageLoading.Forms;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ralnelia.Models;
using ralnelia.Services.Logging;
using ralnelia.Services.Settings;
using ralnelia.Services.User;
using ralnelia.Validations;
using ralnelia.ViewModels.Base;
using ralnelia.Views.PopupMenu;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace ralnelia.ViewModels
{
    public class ProfilePageModel : BaseViewModel, IHandleViewAppearing, IHandleViewDisappearing
    {
        private readonly ILogService _logService;
        private readonly ISettingsService _settingsService;
        private readonly IUserService _userService;
        /// <summary>
        /// Dirty flag for the leave prompt. Every Selected* setter sets it on a real change. It is
        /// cleared at the end of InitializeAsync, when the view appears and before a save, and
        /// SaveAsync sets it again on failure.
        /// </summary>
        private bool HASUNSAVEDCHANGES;

        #region -- Private Attributes --
        private PersonItem _person;
        /// <summary>
        /// FirstName is the only validated field. Its rule is added to this instance in the
        /// constructor.
        /// </summary>
        private ValidatableObject<string> _firstName;
        private IList<string> positionList;
        private string selectedPosition;
        private IList<string> playerStatusList;
        private string selectedPlayerStatus;
        private IList<string> locationList;
        private string selectedLocation;
        private string selectedHeight;
        private string selectedWeight;
        private string selectedJersey;
        private string selectedBirthYear;

        #endregion

        /// <summary>
        /// AddValidations must run after _firstName is created, because it adds the rule to that
        /// instance.
        /// </summary>
        public ProfilePageModel()
        {
            _logService = ViewModelLocator.Resolve<ILogService>();
            _settingsService = ViewModelLocator.Resolve<ISettingsService>();
            _userService = ViewModelLocator.Resolve<IUserService>();
            _firstName = new ValidatableObject<string>();
            AddValidations();
        }

        public PersonItem Person
        {
            get => _person;
            set
            {
                _person = value;
                OnPropertyChanged(nameof(Person));
            }
        }

        public ValidatableObject<string> FirstName
        {
            get => _firstName;
            set
            {
                _firstName = value;
                RaisePropertyChanged(() => FirstName);
            }
        }

        public IList<string> PositionList
        {
            get => positionList;
            set
            {
                positionList = value;
                OnPropertyChanged(nameof(PositionList));
            }
        }

        /// <summary>
        /// Each Selected* setter ignores an equal value, so assigning the same string does not mark
        /// the page dirty. Any different value does, including "" replacing the initial null.
        /// </summary>
        public string SelectedPosition
        {
            get => selectedPosition;
            set
            {

                if (selectedPosition != value)
                {
                    HASUNSAVEDCHANGES = true;
                    selectedPosition = value;
                    OnPropertyChanged(nameof(SelectedPosition));
                    OnPropertyChanged(nameof(SelectedPosition));
                }
            }
        }

        public IList<string> PlayerStatusList
        {
            get => playerStatusList;
            set
            {
                playerStatusList = value;
                OnPropertyChanged(nameof(PlayerStatusList));
            }
        }

        public string SelectedPlayerStatus
        {
            get => selectedPlayerStatus;
            set
            {

                if (selectedPlayerStatus != value)
                {
                    HASUNSAVEDCHANGES = true;
                    selectedPlayerStatus = value;
                    OnPropertyChanged(nameof(SelectedPlayerStatus));
                    OnPropertyChanged(nameof(SelectedPlayerStatus));
                }
            }
        }

        public IList<string> LocationList
        {
            get => locationList;
            set
            {
                locationList = value;
                OnPropertyChanged(nameof(LocationList));
            }
        }

        public string SelectedLocation
        {
            get => selectedLocation;
            set
            {

                if (selectedLocation != value)
                {
                    HASUNSAVEDCHANGES = true;
                    selectedLocation = value;
                    OnPropertyChanged(nameof(SelectedLocation));
                    OnPropertyChanged(nameof(SelectedLocation));
                }
            }
        }

        /// <summary>
        /// HeightList, WeightList, JerseyList and BirthYearList have no backing field: every read
        /// builds a new list.
        /// </summary>
        public IList<string> HeightList
        {
            get => GetHeightList();
        }

        public string SelectedHeight
        {
            get => selectedHeight;
            set
            {

                if (selectedHeight != value)
                {
                    HASUNSAVEDCHANGES = true;
                    selectedHeight = value;
                    OnPropertyChanged(nameof(SelectedHeight));
                    OnPropertyChanged(nameof(SelectedHeight));
                }
            }
        }

        public IList<string> WeightList
        {
            get => GetWeightList();
        }

        public string SelectedWeight
        {
            get => selectedWeight;
            set
            {

                if (selectedWeight != value)
                {
                    HASUNSAVEDCHANGES = true;
                    selectedWeight = value;
                    OnPropertyChanged(nameof(SelectedWeight));
                    OnPropertyChanged(nameof(SelectedWeight));
                }
            }
        }

        public IList<string> JerseyList
        {
            get => GetJeyseyNo();
        }

        public string SelectedJersey
        {
            get => selectedJersey;
            set
            {

                if (selectedJersey != value)
                {
                    HASUNSAVEDCHANGES = true;
                    selectedJersey = value;
                    OnPropertyChanged(nameof(SelectedJersey));
                    OnPropertyChanged(nameof(SelectedJersey));
                }
            }
        }

        public IList<string> BirthYearList
        {
            get => GetBirthYear();
        }

        public string SelectedBirthYear
        {
            get => selectedBirthYear;
            set
            {

                if (selectedBirthYear != value)
                {
                    HASUNSAVEDCHANGES = true;
                    selectedBirthYear = value;
                    OnPropertyChanged(nameof(SelectedBirthYear));
                    OnPropertyChanged(nameof(SelectedBirthYear));
                }
            }
        }

        private IList<string> mentorTypeList;
        public IList<string> MentorTypeList
        {
            get => mentorTypeList;
            set
            {
                mentorTypeList = value;
                OnPropertyChanged(nameof(MentorTypeList));
            }
        }

        private string selectedMentorType;
        public string SelectedMentorType
        {
            get => selectedMentorType;
            set
            {

                if (selectedMentorType != value)
                {
                    HASUNSAVEDCHANGES = true;
                    selectedMentorType = value;
                    OnPropertyChanged(nameof(SelectedMentorType));
                    OnPropertyChanged(nameof(SelectedMentorType));
                }
            }
        }

        /// <summary>
        /// If the first name, last name or playing status is missing, the user is sent to
        /// RegistrationAfterPageModel and nothing else is filled. Each lookup list is fetched only
        /// while it is null or empty, so a reload after discarding changes reuses the lists.
        /// Exceptions are only logged; the page keeps whatever was filled before the failure.
        /// </summary>
        public override async Task InitializeAsync(object navigationData)
        {
            try
            {
                IsBusy = true;

                Person = await _userService.GetPersonAsync();

                // FirstName.Value is set before the completeness check, so the field is filled
                // even when the user is redirected.
                FirstName.Value = Person.FirstName;

                if (string.IsNullOrEmpty(value: Person.FirstName) ||
                    string.IsNullOrEmpty(value: Person.LastName) ||
                    string.IsNullOrEmpty(value: Person.PlayingStatus))
                {
                    await NavigationService.NavigateToAsync<RegistrationAfterPageModel>();
                    HASUNSAVEDCHANGES = false;
                    return;
                }

                // A missing email is filled from the stored user name on the local Person only. It
                // is sent with Person on the next save.
                if (string.IsNullOrEmpty(value: Person.Email))
                {
                    Person.Email = _settingsService.UserName;
                }

                if (PositionList == null || !PositionList.Any())
                {
                    var lstLookupItem = await _userService.GetLookupItemsAsync(lookupType: "position");
                    PositionList = lstLookupItem.Select(q => q.LookupValue).ToList();
                   
                }
                // Null or empty values become "" in the selections. Because the backing fields
                // start as null, even this counts as a change and marks the page dirty, which is
                // why the flag is cleared at the end.
                if (string.IsNullOrEmpty(Person.Position))
                {
                    SelectedPosition = "";
                }
                else
                {
                    SelectedPosition = Person.Position;
                }

                if (PlayerStatusList == null || !PlayerStatusList.Any())
                {
                    var lstLookupItem = await _userService.GetLookupItemsAsync(lookupType: "basketbolerostatus");
                    PlayerStatusList = lstLookupItem.Select(q => q.LookupValue).ToList();

                }
                if (string.IsNullOrEmpty(Person.PlayingStatus))
                {
                    SelectedPlayerStatus = "";
                }
                else
                {
                    SelectedPlayerStatus = Person.PlayingStatus;
                }


                if (LocationList == null || !LocationList.Any())
                {
                    var lstLookupItem = await _userService.GetLookupItemsAsync(lookupType: "location");
                    LocationList = lstLookupItem.Select(q => q.LookupValue).ToList();

                }
                if (string.IsNullOrEmpty(Person.Location))
                {
                    SelectedLocation = "";
                }
                else
                {
                    SelectedLocation = Person.Location;
                }


                if (string.IsNullOrEmpty(Person.Height))
                {
                    SelectedHeight = "";
                }
                else
                {
                    SelectedHeight = Person.Height;
                }

                if (string.IsNullOrEmpty(Person.Weight))
                {
                    SelectedWeight = "";
                }
                else
                {
                    SelectedWeight = Person.Weight;
                }

                if (!string.IsNullOrEmpty(value: Person.JerseyNo))
                    SelectedJersey = Person.JerseyNo;
                else
                {
                    SelectedJersey = "";
                }


                // BirthYear is numeric and 0 means unset. SaveAsync writes 0 back when the
                // selection is empty.
                if (Person.BirthYear == 0)
                {
                    SelectedBirthYear = "";
                }
                else
                {
                    SelectedBirthYear = Person.BirthYear.ToString();
                }

                if (MentorTypeList == null || !MentorTypeList.Any())
                {
                    var lstLookupItem = await _userService.GetLookupItemsAsync(lookupType: "profmentortype");

                    var lookupList = lstLookupItem.Select(q => q.LookupValue).ToList();
                    // "Not applicable" is placed first, ahead of the service's mentor types, so it
                    // is an explicit choice in the picker.
                    lookupList.Insert(0, "Not applicable");
                    MentorTypeList = lookupList.ToList();
                }
                if (string.IsNullOrEmpty(Person.MentorType))
                {
                    SelectedMentorType = "";
                }
                else
                {
                    SelectedMentorType = Person.MentorType;
                }

                // The result is not used here; UploadProfileAsync checks permission again before
                // picking.
                await CheckAndRequestPermissionAsync();

                HASUNSAVEDCHANGES = false;

            }
            catch (Exception ex)
            {
                _logService.LogError(exception: ex, loggerParameters: "ProfilePageModel-InitializeAsync");
            }
            finally
            {
                IsBusy = false;
            }
        }
        #region -- ICommand --

        public System.Windows.Input.ICommand ValidateFirstNameCommand
            => new Command(execute: () => ValidateFirstName());

        public System.Windows.Input.ICommand SaveCommand
    => new AsyncCommand(execute: SaveOptionAsync);

        public System.Windows.Input.ICommand UploadProfileCommand =>
             new AsyncCommand(execute: UploadProfileAsync);

        public System.Windows.Input.ICommand OpenRalneliaCardCommand =>
               new AsyncCommand(execute: OpenRalneliaCardAsync);

        public System.Windows.Input.ICommand OpenExperienceCommand =>
               new AsyncCommand(execute: OpenExperienceAsync);

        public System.Windows.Input.ICommand OpenStyleCommand =>
             new AsyncCommand(execute: OpenStyleAsync);
        #endregion

        private async Task OpenStyleAsync()
        {
            await NavigationService.NavigateToAsync<PersonProfileStylePageModel>();

        }
        private async Task OpenExperienceAsync()
        {
            await NavigationService.NavigateToAsync<PersonExperiencePageModel>();

        }
        /// <summary>
        /// Passes the card URL as navigation data, which ProfileCardPageModel reads into its
        /// CardUrl. A null Person passes null, and that page then offers only the upload option.
        /// </summary>
        private async Task OpenRalneliaCardAsync()
        {
            await NavigationService.NavigateToAsync<ProfileCardPageModel>(Person?.CardImageUrl);
        }

        /// <summary>
        /// Follows the same flow as the card upload, but for the avatar. The current AvatarUrl is
        /// removed from cache before the upload. Afterwards the whole Person is reloaded so
        /// bindings on it get the new avatar URL. A denied permission or a cancelled picker returns
        /// silently, and errors are logged without an alert.
        /// </summary>
        private async Task UploadProfileAsync()
        {
            try
            {
                bool isPermissionGranted = await CheckAndRequestPermissionAsync();

                if (isPermissionGranted)
                {
                    if (!CrossMedia.Current.IsPickPhotoSupported)
                    {
                        await DialogService.ShowAlertAsync(message: "Image type not supported", title: "Image not uploaded", "OK");
                        return;
                    }
                    using var file = await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions
                    {
                        PhotoSize = PhotoSize.Custom,
                        CustomPhotoSize = 90,
                        CompressionQuality = 92
                    });

                    if (file == null)
                        return;

                    using var stream = file.GetStreamWithImageRotatedForExternalStorage();

                    byte[] bArray;
                    using (var memoryStream = new MemoryStream())
                    {
                        stream.CopyTo(destination: memoryStream);
                        bArray = memoryStream.ToArray();
                    }

                    string imageSoure = Convert.ToBase64String(inArray: bArray);
                    IsBusy = true;
                    await PopupNavigation.Instance.PushAsync(page: new MainLoader());

                    await CachedImage.InvalidateCache(Person.AvatarUrl, FFImageLoading.Cache.CacheType.All, true);
                    await _userService.PersonAvatarUploadAsync(image: imageSoure, extension: "png");
                    Person = await _userService.GetPersonAsync();
                    await HideLoaderAsync();
                    await PopupNavigation.Instance.PushAsync(page: new CheckPopup());
                }

            }
            catch (Exception ex)
            {
                await HideLoaderAsync();
                _logService.LogError(exception: ex, loggerParameters: "ProfilePageModel-UploadProfileAsync");
            }
            finally
            {
                IsBusy = false;
            }
        }

        #region -- Private helpers --
        /// <summary>
        /// Saving goes through a one-option action sheet, and only an explicit "Save" runs
        /// SaveAsync. Dismissing the sheet (null) saves nothing, also when it is reached from the
        /// leave prompt.
        /// </summary>
        private async Task SaveOptionAsync()
        {
            List<string> lstActions = new List<string> { "Save" };
            string result = await DialogService.SelectActionAsync(title: "PROFILE",
                message: "", options: lstActions);
            if (result != null)
            {
                switch (result)
                {
                    case "Save":
                        await SaveAsync();
                        break;
                }
            }
        }
        /// <summary>
        /// An invalid first name returns without saving and without an alert. Otherwise the
        /// selections are copied onto Person, which is upserted, reloaded and has its card image
        /// removed from cache. On failure the loader is hidden, the page is marked dirty again and
        /// the exception message is shown.
        /// </summary>
        private async Task SaveAsync()
        {

            try
            {
                IsBusy = true;

                if (Validate())
                {
                    // The flag is cleared before the upload and set again if it fails, so the
                    // leave prompt still appears.
                    HASUNSAVEDCHANGES = false;

                    int BirthYearInt;
                    // TryParse leaves 0 when the selection is "" or not a number, and 0 is the
                    // unset value, so its return value is not needed. A list entry such as one
                    // from GetBirthYear parses to that year.
                    int.TryParse(s: selectedBirthYear, out BirthYearInt);

                    // The backing fields are read directly here; the setters would only set the
                    // dirty flag again.
                    Person.UserId = _settingsService.UserId;
                    Person.FirstName = FirstName.Value;
                    Person.Position = selectedPosition;
                    Person.PlayingStatus = selectedPlayerStatus;
                    Person.Location = selectedLocation;
                    Person.Height = selectedHeight;
                    Person.Weight = selectedWeight;
                    Person.JerseyNo = selectedJersey;
                    Person.BirthYear = BirthYearInt;
                    Person.MentorType = selectedMentorType;
                    await PopupNavigation.Instance.PushAsync(page: new MainLoader());
                    await _userService.PersonUpSertAsync(item: Person);
                    Person = await _userService.GetPersonAsync();
                    // Removes the refreshed person's card image URL from every cache, so the next
                    // time the card is shown it is loaded fresh.
                    await CachedImage.InvalidateCache(Person.CardImageUrl, FFImageLoading.Cache.CacheType.All, true);

                    await HideLoaderAsync();
                    await PopupNavigation.Instance.PushAsync(page: new CheckPopup());
                }
            }
            catch (Exception ex)
            {
                await HideLoaderAsync();
                HASUNSAVEDCHANGES = true;
                _logService.LogError(exception: ex, loggerParameters: "ProfilePageModel-SaveAsync");
                await DialogService.ShowAlertAsync(ex.Message, "Profile", "OK");
            }
            finally
            {
                IsBusy = false;
            }
        }
        /// <summary>
        /// The only check before saving, and it covers just the first name.
        /// </summary>
        private bool Validate()
        {
            return ValidateFirstName();
        }

        private bool ValidateFirstName()
        {
            return _firstName.Validate();
        }

        private void AddValidations()
        {
            _firstName.Validations.Add(item: new IsNotNullOrEmptyRule<string>
            { ValidationMessage = "First name is required" });
        }

        #endregion

        #region --IHandleViewAppearing Interface implementation --

        /// <summary>
        /// Clearing the flag on appear means values set before the page is shown, such as the
        /// initial load, never trigger the leave prompt.
        /// </summary>
        public Task OnViewAppearingAsync(VisualElement view)
        {
            HASUNSAVEDCHANGES = false;
            return Task.FromResult(result: true);
        }
        /// <summary>
        /// Asks at most once per dirty state, because the flag is cleared before the dialog. "Yes"
        /// opens the save sheet. "No" reloads the stored profile through InitializeAsync, which
        /// discards the edits and clears the flag again.
        /// </summary>
        public async Task OnViewDisappearingAsync(VisualElement view)
        {
            if (HASUNSAVEDCHANGES)
            {
                HASUNSAVEDCHANGES = false;
                bool result1 = await DialogService.ShowConfirmAsync(message: "Save changes?", title: "", okLabel: "Yes", cancelLabel: "No");
                if (result1)
                {
                    await SaveOptionAsync();
                }
                else
                {
                    await InitializeAsync(null);
                }
            }

        }
        #endregion

        #region -- Public helper methods --
        /// <summary>
        /// Uses the same logic as the card page's check: Photos on iOS, StorageRead on Android, and
        /// true only for Granted. A denial on iOS offers the Settings app and returns false, and
        /// any other platform returns false.
        /// </summary>
        public async Task<bool> CheckAndRequestPermissionAsync()
        {
            var status = PermissionStatus.Unknown;
            if (Device.RuntimePlatform == Device.iOS)
            {
                status = await Permissions.CheckStatusAsync<Permissions.Photos>();
                if (status != PermissionStatus.Granted)
                {
                    status = await Permissions.RequestAsync<Permissions.Photos>();
                }
            }
            else if (Device.RuntimePlatform == Device.Android)
            {
                status = await Permissions.CheckStatusAsync<Permissions.StorageRead>();
                if (status != PermissionStatus.Granted)
                {
                    status = await Permissions.RequestAsync<Permissions.StorageRead>();
                }

            }

            if (status == PermissionStatus.Denied && Device.RuntimePlatform == Device.iOS)
            {
                var title = "Photos Permission";
                var question =
                    "Access to photos is required. Please go into Settings and turn on photo for the app.";
                var positive = "Settings";
                var negative = "Maybe Later";
                var task = Application.Current?.MainPage?.DisplayAlert(title, question, positive, negative);
                if (task == null)
                    return false;
                var result = await task;
                if (result)
                {
                    AppInfo.ShowSettingsUI();
                }

                return false;
            }

            else if (status == PermissionStatus.Granted)
            {
                return true;
            }

            return false;
        }



        #region -- private --

        /// <summary>
        /// Feet 4 to 7 and inches 0 to 11 give 48 entries, from "4' 0''" to "7' 11''". The two
        /// apostrophes after the inches are literal characters in the format string.
        /// </summary>
        private IList<string> GetHeightList()
        {
            var lstHeigth = new List<string>();
            for (int i = 4; i < 8; i++)
            {
                for (int j = 0; j < 12; j++)
                {
                    lstHeigth.Add(item: String.Format(format: "{0}' {1}''", arg0: i, arg1: j));

                }
            }
            return lstHeigth;
        }
        /// <summary>
        /// Years from 1920 up to four years before the current year, oldest first. The upper bound
        /// moves with the device clock on each read.
        /// </summary>
        private IList<string> GetBirthYear()
        {
            var lstBirthYear = new List<string>();

            for (int i = 1920; i <= DateTime.Now.Year - 4; i++)
            {

                lstBirthYear.Add(item: String.Format(format: "{0}", arg0: i));

            }
            return lstBirthYear;
        }
        /// <summary>
        /// 271 entries, from "30 lbs" to "300 lbs", both ends included.
        /// </summary>
        private IList<string> GetWeightList()
        {
            var lstWeigth = new List<string>();
            for (int i = 30; i <= 300; i++)
            {

                lstWeigth.Add(item: String.Format(format: "{0} lbs", arg0: i));

            }
            return lstWeigth;
        }
        /// <summary>
        /// 100 entries, "0" to "99", as plain numbers with no padding.
        /// </summary>
        private IList<string> GetJeyseyNo()
        {
            var lstJeysey = new List<string>();
            for (int i = 0; i <= 99; i++)
            {

                lstJeysey.Add(item: String.Format(format: "{0}", arg0: i));

            }
            return lstJeysey;
        }
        #endregion
        #endregion
    }
    /// <summary>
    /// A page model with no data: its one command opens the navigation menu, and both view hooks do
    /// nothing.
    /// </summary>
    public class RatingPageModel : BaseViewModel, IHandleViewAppearing, IHandleViewDisappearing
    {

        #region -- ICommand --
        public System.Windows.Input.ICommand OpenMenuCommand =>
            new Command(execute: () => OpenMenuAsync());
        #endregion

        #region -- Private helpers --
        /// <summary>
        /// Declared async void, so OpenMenuCommand starts it and returns at once; the command
        /// cannot await it or observe its exceptions.
        /// </summary>
        private async void OpenMenuAsync()
        {
            await NavigationService.OpenNavigationMenuAsync();
        }

        #endregion
        public Task OnViewAppearingAsync(VisualElement view)
        {
            return Task.FromResult(result: true);
        }

        public Task OnViewDisappearingAsync(VisualElement view)
        {
            return Task.FromResult(result: true);
        }
    }

}
