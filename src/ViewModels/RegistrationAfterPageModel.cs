/*
 * Loads the signed-in person's profile into an editable form, fills the playing-level and
 * mentor-type pick lists from lookup data, and saves the edited profile back as a player.
 * InitializeAsync has to run first: it sets Person, which SaveAsync later edits and sends, and it
 * copies the stored names into the two validated name fields. SaveAsync checks both names and
 * requires a playing level. It then shows a loader popup around the upsert call. On a "success"
 * reply it shows a check popup and goes to the main page; any other reply is shown as an alert.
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
using ralnelia.Validations;
using ralnelia.ViewModels.Base;
using ralnelia.Views.PopupMenu;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ralnelia.ViewModels
{
    /// <summary>
    /// The view appearing and disappearing hooks do nothing here, so all loading happens in
    /// InitializeAsync.
    /// </summary>
    public class RegistrationAfterPageModel : BaseViewModel, IHandleViewAppearing, IHandleViewDisappearing
    {
        private readonly ILogService _logService;
        private readonly ISettingsService _settingsService;
        private readonly IUserService _userService;        

        /// <summary>
        /// Holds the record returned by GetPersonAsync; SaveAsync writes the form values into this
        /// same object before sending it, then replaces it with a fresh fetch.
        /// </summary>
        private PersonItem _person;
        private IList<string> playingStyleList;
        private string selectedPLayingStyle;
        private IList<string> mentorTypeList;
        private string selectedMentorType;

        /// <summary>
        /// Each name is a ValidatableObject so it carries its own rule list and error state for the
        /// view; the rules are attached once in AddValidations.
        /// </summary>
        private ValidatableObject<string> _firstName;
        private ValidatableObject<string> _lastName;        

        public RegistrationAfterPageModel(  )
        {
            _logService = ViewModelLocator.Resolve<ILogService>();
            _settingsService = ViewModelLocator.Resolve<ISettingsService>();
            _userService = ViewModelLocator.Resolve<IUserService>();            

            _firstName = new ValidatableObject<string>();
            _lastName = new ValidatableObject<string>();            

            // Has to run after both fields are created, because it adds rules to their Validations
            // lists.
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

        public IList<string> PlayingStyleList
        {
            get => playingStyleList;
            set
            {
                playingStyleList = value;
                OnPropertyChanged(nameof(PlayingStyleList));
            }
        }
        /// <summary>
        /// Bound to the playing-level picker; SaveAsync reads the backing field and stops with an
        /// alert while it is null or empty.
        /// </summary>
        public string SelectedPLayingStyle
        {
            get => selectedPLayingStyle;
            set
            {
                if (selectedPLayingStyle != value)
                {
                    selectedPLayingStyle = value;
                    OnPropertyChanged(nameof(SelectedPLayingStyle));
                    OnPropertyChanged(nameof(SelectedPLayingStyle));
                }
            }
        }

        public IList<string> MentorTypeList
        {
            get => mentorTypeList;
            set
            {
                mentorTypeList = value;
                OnPropertyChanged(nameof(MentorTypeList));
            }
        }
        /// <summary>
        /// Starts from the person's saved mentor type in InitializeAsync and is copied back to
        /// Person on save.
        /// </summary>
        public string SelectedMentorType
        {
            get => selectedMentorType;
            set
            {
                if (selectedMentorType != value)
                {
                    selectedMentorType = value;
                    OnPropertyChanged(nameof(SelectedMentorType));
                    OnPropertyChanged(nameof(SelectedMentorType));
                }
            }
        }


        /// <summary>
        /// Person is assigned before the name fields are filled, because those lines read from it.
        /// If any awaited call throws, the error is only logged, the remaining steps are skipped,
        /// and values set before the failure stay as they are.
        /// </summary>
        public override async Task InitializeAsync(object navigationData)
        {
            try
            {
                IsBusy = true;

                Person = await _userService.GetPersonAsync();

                FirstName.Value = Person.FirstName;
                LastName.Value = Person.LastName;

                // Lookups are fetched only when the list is null or empty, so a reused instance
                // keeps the lists it already loaded instead of calling the service again.
                if (PlayingStyleList == null || !PlayingStyleList.Any())
                {
                    var GetPlayingStyle = await _userService.GetLookupItemsAsync("basketbolerostatus");

                    PlayingStyleList = GetPlayingStyle.Select(q => q.LookupValue).ToList();
                }

                // The playing level is cleared on every initialize, even when the person already
                // has a saved one; the mentor type shows the saved one.
                SelectedPLayingStyle = "";

                if (MentorTypeList == null || !MentorTypeList.Any())
                {
                    var GetmMentorType = await _userService.GetLookupItemsAsync("profmentortype");

                    var items = GetmMentorType.Select(q => q.LookupValue).ToList();
                    // "Not applicable" is put at index 0 so it heads the picker; for example,
                    // lookup values ["A", "B"] become ["Not applicable", "A", "B"].
                    items.Insert(0, "Not applicable");

                    MentorTypeList = items.ToList();
                }

                // A null mentor type becomes an empty string, so the picker gets a string rather
                // than null.
                SelectedMentorType = Person.MentorType ?? "";
            }
            catch (Exception ex)
            {
                _logService.LogError(ex, nameof(RegistrationAfterPageModel) + "-" + nameof(InitializeAsync), "");
            }
            finally
            {
                IsBusy = false;
            }
        }

        public ICommand SaveCommand => new AsyncCommand(SaveAsync);
        /// <summary>
        /// Validation failures return quietly, leaving only the field error state. A missing
        /// playing level shows an alert before any server call is made.
        /// </summary>
        private async Task SaveAsync()
        {
            try
            {
                IsBusy = true;
                if (Validate())
                {
                    // The form values are copied into Person before the playing-level check, so
                    // even an early return leaves Person holding the edited values.
                    Person.UserId = _settingsService.UserId;
                    Person.FirstName = FirstName.Value;
                    Person.LastName = LastName.Value;
                    Person.PlayingStatus = selectedPLayingStyle;
                    Person.MentorType = selectedMentorType;

                    // Every save marks the person as "Player", whatever type the fetched record
                    // had.
                    Person.UserType = "Player";

                    if (string.IsNullOrEmpty(Person.PlayingStatus))
                    {
                        await DialogService.ShowAlertAsync("Please select playing level", "Registration", "OK");

                        return;
                    }

                    // The loader is pushed only once every check has passed, and HideLoaderAsync
                    // removes it before any popup, alert or navigation that follows.
                    await PopupNavigation.Instance.PushAsync(new MainLoader(), true);

                    var response = await _userService.PersonUpSertAsync(Person);

                    // The record is fetched again whatever the response, so Person matches the
                    // stored copy even when the upsert reports a problem.
                    Person = await _userService.GetPersonAsync();

                    await HideLoaderAsync();
                    // Only the exact string "success" counts as success; any other reply text is
                    // shown to the user as the alert message.
                    if (response == "success")
                    {
                        _settingsService.UpdateLoaded = false;
                        await PopupNavigation.Instance.PushAsync(new CheckPopup(), true);

                        await NavigationService.NavigateToAsync<MainPageModel>();
                    }
                    else
                        await DialogService.ShowAlertAsync(response, "Registration", "OK");
                }
            }
            catch (Exception ex)
            {
                // The exception may happen after the loader was pushed, so it is hidden here too;
                // the error is logged but not shown to the user.
                await HideLoaderAsync();
                _logService.LogError(ex, nameof(RegistrationAfterPageModel) + "-" + nameof(SaveAsync), "");
            }
            finally
            {
                IsBusy = false;
            }
        }

        #region Property Changed Definitions
        public ValidatableObject<string> FirstName
        {
            get { return _firstName; }
            set
            {
                _firstName = value;
                RaisePropertyChanged(() => FirstName);
            }
        }

        public ValidatableObject<string> LastName
        {
            get { return _lastName; }
            set
            {
                _lastName = value;
                RaisePropertyChanged(() => LastName);
            }
        }

        #endregion

        #region Validate Commmands

        /// <summary>
        /// Bound from the view so each field can be checked on its own as the user edits it, using
        /// the same rules Validate applies.
        /// </summary>
        public ICommand ValidateFirstNameCommand => new Command(() => ValidateFirstName());

        public ICommand ValidateLastNameCommand => new Command(() => ValidateLastName());

        #endregion

        #region Methods

        /// <summary>
        /// Both validators run before the results are combined, so a single save attempt updates
        /// the error state of both fields instead of stopping at the first failure.
        /// </summary>
        private bool Validate()
        {
            bool isValidFirstName = ValidateFirstName();
            bool isValidLastName = ValidateLastName();

            return isValidFirstName && isValidLastName;
        }

        private bool ValidateFirstName()
        {
            return _firstName.Validate();
        }

        private bool ValidateLastName()
        {
            return _lastName.Validate();
        }


        private void AddValidations()
        {
            _firstName.Validations.Add(new IsNotNullOrEmptyRule<string> { ValidationMessage = "First name is required" });
            _lastName.Validations.Add(new IsNotNullOrEmptyRule<string> { ValidationMessage = "Last name is required" });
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
