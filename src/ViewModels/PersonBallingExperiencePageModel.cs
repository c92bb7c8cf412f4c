/*
 * Edits one balling experience record of the signed-in user. InitializeAsync takes the record from
 * navigation data, loads the role and experience-type lookups from the user service, and turns the
 * record's stored values into picker indexes whose setters fill SelectedRole and
 * SelectedExperienceType. Saving goes through an action sheet: SaveAsync copies the selections and
 * user id into the record, upserts it, reloads it by the returned id and runs InitializeAsync
 * again. DeleteAsync asks for confirmation, deletes by id and then calls
 * RemoveLastFromBackStackAsync. Each operation sets IsBusy and clears it in a finally block.
 */
using Acr.UserDialogs;
using Plugin.Media;
using Plugin.Media.Abstractions;
using rgs = Rg.Plugins.Popup.Services;
using rgp = Rg.Plugins.Popup.Pages;
using v = ralnelia.Views.PopupMenu;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using ralnelia.Extensions;
using ralnelia.Models;
using ralnelia.Services.Logging;
using ralnelia.Services.Navigation;
using ralnelia.Services.Settings;
using ralnelia.Services.User;
using ralnelia.ViewModels.Base;
using ralnelia.Views;

namespace ralnelia.ViewModels
{
    public class PersonBallingExperiencePageModel : BaseViewModel, IHandleViewAppearing, IHandleViewDisappearing
    {
        private readonly ILogService _logService;
        private readonly ISettingsService _settingsService;
        private readonly IUserService _userService;

        private PersonBallingExperienceItem _personBallingExperienceItem;
        private bool _showDeleteButton;

        /// <summary>
        /// Each lookup group keeps three linked values: the list from the user service, the
        /// selected item and the picker index. Setting the index selects the item at that position.
        /// </summary>
        private IList<LookupItem> _experienceTypeList;
        private LookupItem _selectedExperienceType;
        private int experienceTypeSelectedIndex;

        private IList<LookupItem> _categoryList;
        private LookupItem _selectedCategory;
        private int categorySelectedIndex;

        private IList<LookupItem> _roleList;
        private LookupItem _selectedRole;
        private int roleSelectedIndex;

        public PersonBallingExperiencePageModel()
        {
            _logService = ViewModelLocator.Resolve<ILogService>();
            _settingsService = ViewModelLocator.Resolve<ISettingsService>();
            _userService = ViewModelLocator.Resolve<IUserService>();
        }

        public PersonBallingExperienceItem PersonBallingExperience
        {
            get => _personBallingExperienceItem;
            set
            {
                _personBallingExperienceItem = value;
                OnPropertyChanged(nameof(PersonBallingExperience));
            }
        }

        public bool ShowDeleteButton
        {
            get => _showDeleteButton;
            set
            {
                _showDeleteButton = value;
                OnPropertyChanged(nameof(ShowDeleteButton));
            }
        }

        /// <summary>
        /// Needs a record, either in navigationData or from an earlier call; without one, the reads
        /// of its fields throw and the catch only logs. SaveAsync also calls this again with the
        /// freshly stored record.
        /// </summary>
        public override async Task InitializeAsync(object navigationData)
        {
            try
            {
                _logService.LogDebug("PersonBallingExperiencePageModel-InitializeAsync", "", "PERSONBALLINGEXPERIENCEPAGEMODEL");

                IsBusy = true;

                if (navigationData is PersonBallingExperienceItem item)
                {
                    PersonBallingExperience = item;
                }

                // Lookups are fetched only when the list is missing or empty. A second call, such
                // as the one after a save, keeps the lists and skips matching the record's role to
                // an index.
                if (RoleList == null || !RoleList.Any())
                {
                    var roleResult = await _userService.GetLookupItemsAsync("ballingexperiencerole");
                    RoleList = roleResult.ToList();

                    // Matches on LookupValue: if the record's Role equals the LookupValue of the
                    // third list entry, RoleSelectedIndex becomes 2 and SelectedRole becomes that
                    // entry. With no match, the index and selection stay as they were.
                    var selectedRole = RoleList.FirstOrDefault(q => q.LookupValue == PersonBallingExperience.Role);
                    if(selectedRole != null)
                    {
                        RoleSelectedIndex = RoleList.IndexOf(selectedRole);
                    }
                }

                if(ExperienceTypeList == null || !ExperienceTypeList.Any())
                {
                    var experienceTypeResult = await _userService.GetLookupItemsAsync("ballingexperiencetype");
                    ExperienceTypeList = experienceTypeResult.ToList();

                    // Same matching as for the role, using the record's BallingExperienceType
                    // against the type list.
                    var selectedExperienceType = ExperienceTypeList.FirstOrDefault(q => q.LookupValue == PersonBallingExperience.BallingExperienceType);
                    if(selectedExperienceType != null)
                    {
                        ExperienceTypeSelectedIndex = ExperienceTypeList.IndexOf(selectedExperienceType);
                    }
                }

                if(string.IsNullOrEmpty(PersonBallingExperience.BallingExperienceType))
                {
                    ExperienceTypeSelectedIndex = -1;
                }

                if (string.IsNullOrEmpty(PersonBallingExperience.Role))
                {
                    RoleSelectedIndex = -1;
                }

                // Only a stored record, one whose Id is above zero, offers deletion. This flag
                // also decides whether MenuOptionAsync lists "Delete".
                ShowDeleteButton = false;
                if (PersonBallingExperience.Id > 0)
                {
                    ShowDeleteButton = true;
                }
            }
            catch (Exception ex)
            {
                // Failures are logged, not shown to the user; IsBusy is cleared in every case by
                // the finally block.
                _logService.LogError(ex, "PersonBallingExperiencePageModel-InitializeAsync", "");
            }
            finally
            {
                IsBusy = false;
            }
        }

        public ICommand SaveCommand
        {
            get
            {
                // Opens the action sheet in MenuOptionAsync instead of saving directly.
                return new Command(async () => await MenuOptionAsync());
            }
        }

        public ICommand DeleteCommand
        {
            get
            {
                return new Command(async () => await DeleteAsync());
            }
        }

        private async Task DeleteAsync()
        {
            try
            {
                IsBusy = true;

                // A record without an Id above zero has nothing stored to delete, so nothing
                // happens.
                if(PersonBallingExperience.Id > 0)
                {

                    // The confirmation sheet offers only "Delete"; any other result, such as
                    // dismissing the sheet, leaves the record in place.
                    var result = await DialogService.SelectActionAsync("Would you like to delete this balling experience?", "", new List<string>()
                    {
                        "Delete"
                    });

                    if(result == "Delete")
                    {
                        // The loader popup covers the service call and is hidden before the check
                        // popup is pushed. After that, the navigation service's
                        // RemoveLastFromBackStackAsync is called.
                        await rgs.PopupNavigation.Instance.PushAsync(new v.MainLoader());

                        await _userService.PersonBallingExperienceDeleteAsync(PersonBallingExperience.Id);

                        await HideLoaderAsync();
                        await rgs.PopupNavigation.Instance.PushAsync(new v.CheckPopup());

                        await NavigationService.RemoveLastFromBackStackAsync();
                    }
                }
            }
            catch (Exception ex)
            {
                // Hides the loader in case the failure happened while it was shown, then logs; the
                // user gets no message.
                await HideLoaderAsync();
                _logService.LogError(ex, "PersonBallingExperiencePageModel-DeleteAsync", "");
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async Task SaveAsync()
        {
            try
            {
                IsBusy = true;

                // Copies the current user id and both selections into the record; a missing
                // selection becomes an empty string.
                PersonBallingExperience.UserId = _settingsService.UserId;
                PersonBallingExperience.BallingExperienceType = SelectedExperienceType?.LookupValue ?? "";
                PersonBallingExperience.Role = SelectedRole?.LookupValue ?? "";

                // A type is required, a role is not. Returning here still runs the finally block,
                // so IsBusy is reset.
                if (string.IsNullOrEmpty(PersonBallingExperience.BallingExperienceType))
                {
                    await DialogService.ShowAlertAsync("Please select type", "", "OK");
                    return;
                }

                await rgs.PopupNavigation.Instance.PushAsync(new v.MainLoader());

                var resultId = await _userService.PersonBallingExperienceUpSertAsync(PersonBallingExperience);

                await HideLoaderAsync();

                // The upsert reply is a string id. Only when it parses as a long does the page
                // show the check popup, fetch the stored record and reinitialize with it, which
                // turns on ShowDeleteButton for a new record. A reply that does not parse ends the
                // save with no message.
                if(long.TryParse(resultId, out long Id))
                {
                    await rgs.PopupNavigation.Instance.PushAsync(new v.CheckPopup());

                    await InitializeAsync(await _userService.GetPersonBallingExperienceAsync(Id));
                }
            }
            catch (Exception ex)
            {
                await HideLoaderAsync();
                _logService.LogError(ex, "PersonBallingExperiencePageModel-SaveAsync", "");
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async Task MenuOptionAsync()
        {
            // With ShowDeleteButton false the sheet offers only "Save"; with it true it offers
            // "Save" then "Delete". Any other result, including dismissal, matches no case.
            List<string> options = new List<string>
            {
                "Save"
            };

            if(ShowDeleteButton)
            {
                options = new List<string>
                {
                    "Save",
                    "Delete"
                };
            }

            var result = await DialogService.SelectActionAsync("BALLING EXPERIENCE", "", options);
            switch (result)
            {
                case "Save":
                    await SaveAsync();
                    break;
                case "Delete":
                    await DeleteAsync();
                    break;
            }
        }

        #region Balling Experience TYPE Setup

        public IList<LookupItem> ExperienceTypeList
        {
            get { return _experienceTypeList; }
            set
            {
                _experienceTypeList = value;
                OnPropertyChanged(nameof(ExperienceTypeList));
            }
        }

        public LookupItem SelectedExperienceType
        {
            get
            { return _selectedExperienceType; }
            set
            {
                _selectedExperienceType = value;
                OnPropertyChanged(nameof(SelectedExperienceType));
            }
        }

        public int ExperienceTypeSelectedIndex
        {
            get => experienceTypeSelectedIndex;
            set
            {
                // A value of 0 is always accepted, even when unchanged, and reassigns the
                // selection. A positive value is accepted only when it differs from the current
                // one, and a negative value is always ignored. Example: with the current index 3,
                // setting 3 does nothing, while setting 1 stores 1 and selects
                // ExperienceTypeList[1]. The list must already hold that position.
                if ((experienceTypeSelectedIndex != value && value >= 0) || value == 0)
                {
                    experienceTypeSelectedIndex = value;
                    OnPropertyChanged(nameof(ExperienceTypeSelectedIndex));
                    SelectedExperienceType = ExperienceTypeList[experienceTypeSelectedIndex];
                }
            }
        }
        #endregion

        #region Balling Experience CATEGORY SETUP

        public IList<LookupItem> CategoryList
        {
            get { return _categoryList; }
            set
            {
                _categoryList = value;
                OnPropertyChanged(nameof(CategoryList));
            }
        }

        public LookupItem SelectedCategory
        {
            get
            { return _selectedCategory; }
            set
            {
                _selectedCategory = value;
                OnPropertyChanged(nameof(SelectedCategory));
            }
        }

        public int CategorySelectedIndex
        {
            get => categorySelectedIndex;
            set
            {
                // Same acceptance rule as ExperienceTypeSelectedIndex, reading the selection from
                // CategoryList.
                if ((categorySelectedIndex != value && value >= 0) || value == 0)
                {
                    categorySelectedIndex = value;
                    OnPropertyChanged(nameof(CategorySelectedIndex));
                    SelectedCategory = CategoryList[categorySelectedIndex];
                }
            }
        }

        #endregion

        #region Balling Experience ROLE SETUP
        public IList<LookupItem> RoleList
        {
            get { return _roleList; }
            set
            {
                _roleList = value;
                OnPropertyChanged(nameof(RoleList));
            }
        }

        public LookupItem SelectedRole
        {
            get { return _selectedRole; }
            set
            {
                _selectedRole = value;
                OnPropertyChanged(nameof(SelectedRole));
            }
        }

        public int RoleSelectedIndex
        {
            get => roleSelectedIndex;
            set
            {
                // Same acceptance rule as ExperienceTypeSelectedIndex, reading the selection from
                // RoleList, which must already be loaded.
                if ((roleSelectedIndex != value && value >= 0) || value == 0)
                {
                    roleSelectedIndex = value;
                    OnPropertyChanged(nameof(RoleSelectedIndex));
                    SelectedRole = RoleList[roleSelectedIndex];
                }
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
