/*
 * Edits the signed-in person's playing style, a pair of selections from each of three lookup
 * lists: game style, favorite play and preferred role on court. InitializeAsync fetches the person
 * and any empty lists, copies the person's values into the selections, then clears
 * HASUNSAVEDCHANGES, which those assignments had set. Any later selection change raises the flag
 * again. When the view disappears with the flag set, the user is asked to save; "Yes" runs the
 * save menu, and "No" reloads everything through InitializeAsync(null). SaveAsync writes the
 * selections into Person, upserts it, and refetches Person.
 */
using Plugin.Settings;
using Plugin.Settings.Abstractions;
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

namespace ralnelia.ViewModels
{
    public class PersonProfileStylePageModel : BaseViewModel, IHandleViewAppearing, IHandleViewDisappearing
    {
        readonly ILogService _logService;
        readonly ISettingsService _settingsService;
        readonly IUserService _userService;

        #region --Fields--
        /// <summary>
        /// Set by the six selection setters when a value really changes. Cleared by
        /// InitializeAsync, OnViewAppearingAsync, the start of SaveAsync and the disappearing
        /// prompt. Set again if the save throws.
        /// </summary>
        private bool HASUNSAVEDCHANGES;

        /// <summary>
        /// Each list holds LookupValue strings and is fetched only while null or empty.
        /// </summary>
        IList<string> preferredRoleInCourtList;
        string selectedPreferredRoleInCourt;
        string selectedPreferredRoleInCourt2;
        IList<string> favoritePlayList;
        string selectedFavoritePlay;
        string selectedFavoritePlay2;
        IList<string> gameStyleList;
        string selectedGameStyle;
        string selectedGameStyle2;
        /// <summary>
        /// Replaced by a fresh fetch after each successful save. The selection fields are not
        /// reread from it then.
        /// </summary>
        PersonItem _person;

        #endregion

        #region --Constructor--
        public PersonProfileStylePageModel()
        {
            _logService = ViewModelLocator.Resolve<ILogService>();
            _settingsService = ViewModelLocator.Resolve<ISettingsService>();
            _userService = ViewModelLocator.Resolve<IUserService>();

        }
        #endregion

        #region --Bindable Properties--
        public IList<string> PreferredRoleInCourtList
        {
            get => preferredRoleInCourtList;
            set
            {
                preferredRoleInCourtList = value;
                OnPropertyChanged(nameof(PreferredRoleInCourtList));
            }
        }
        public string SelectedPreferredRoleInCourt
        {
            get { return selectedPreferredRoleInCourt; }
            set
            {
                // An unchanged assignment neither marks the page dirty nor raises a notification.
                if (selectedPreferredRoleInCourt != value)
                {
                    HASUNSAVEDCHANGES = true;
                    selectedPreferredRoleInCourt = value;
                    OnPropertyChanged();
                    OnPropertyChanged(nameof(SelectedPreferredRoleInCourt));
                }
            }
        }
        public string SelectedPreferredRoleInCourt2
        {
            get { return selectedPreferredRoleInCourt2; }
            set
            {
                if (selectedPreferredRoleInCourt2 != value)
                {
                    HASUNSAVEDCHANGES = true;
                    selectedPreferredRoleInCourt2 = value;
                    OnPropertyChanged();
                    OnPropertyChanged(nameof(SelectedPreferredRoleInCourt2));
                }
            }
        }
        public IList<string> FavoritePlayList
        {
            get => favoritePlayList;
            set
            {
                favoritePlayList = value;
                OnPropertyChanged(nameof(FavoritePlayList));
            }
        }
        public string SelectedFavoritePlay
        {
            get { return selectedFavoritePlay; }
            set
            {
                if (selectedFavoritePlay != value)
                {
                    HASUNSAVEDCHANGES = true;
                    selectedFavoritePlay = value;
                    OnPropertyChanged();
                    OnPropertyChanged(nameof(SelectedFavoritePlay));
                }
            }
        }
        public string SelectedFavoritePlay2
        {
            get { return selectedFavoritePlay2; }
            set
            {
                if (selectedFavoritePlay2 != value)
                {
                    HASUNSAVEDCHANGES = true;
                    selectedFavoritePlay2 = value;
                    OnPropertyChanged();
                    OnPropertyChanged(nameof(SelectedFavoritePlay2));
                }
            }
        }
        public IList<string> GameStyleList
        {
            get => gameStyleList;
            set
            {
                gameStyleList = value;
                OnPropertyChanged(nameof(GameStyleList));
            }
        }
        public string SelectedGameStyle
        {
            get { return selectedGameStyle; }
            set
            {
                if (selectedGameStyle != value)
                {
                    HASUNSAVEDCHANGES = true;
                    selectedGameStyle = value;
                    OnPropertyChanged();
                    OnPropertyChanged(nameof(SelectedGameStyle));
                }
            }
        }
        public string SelectedGameStyle2
        {
            get { return selectedGameStyle2; }
            set
            {
                if (selectedGameStyle2 != value)
                {
                    HASUNSAVEDCHANGES = true;
                    selectedGameStyle2 = value;
                    OnPropertyChanged();
                    OnPropertyChanged(nameof(SelectedGameStyle2));
                }
            }
        }
        public PersonItem Person
        {
            get { return _person; }
            set
            {
                _person = value;
                OnPropertyChanged(nameof(Person));
            }
        }

        #endregion

        #region --Overrides--
        /// <summary>
        /// A failed service call, or a null Person, is logged; IsBusy is cleared either way.
        /// </summary>
        public override async Task InitializeAsync(object navigationData)
        {
            try
            {
                _logService.LogDebug("PersonProfileStylePageModel-InitializeAsync", "", "PERSONPROFILESTYLEPAGEMODEL");
                IsBusy = true;
                Person = await _userService.GetPersonAsync();
                if (GameStyleList is null ||  !GameStyleList.Any())
                {
                    var list = await _userService.GetLookupItemsAsync("playingstylegamestyle");
                    GameStyleList = list.Select(s => s.LookupValue).ToList() ;
                }
                // Null or empty stored values become the empty string, so the picker never gets
                // null. The same pattern repeats for all six selections.
                if (string.IsNullOrEmpty(Person.GameStyle1))
                {
                    SelectedGameStyle = "";
                }
                else
                {
                    SelectedGameStyle = Person.GameStyle1;
                }
                if (string.IsNullOrEmpty(Person.GameStyle2))
                {
                    SelectedGameStyle2 = "";
                }
                else
                {
                    SelectedGameStyle2 = Person.GameStyle2;
                }

                if (FavoritePlayList is null ||  !FavoritePlayList.Any())
                {
                    var list = await _userService.GetLookupItemsAsync("playingstyleplay");
                    FavoritePlayList = list.Select(s => s.LookupValue).ToList() ;
                }
                if (string.IsNullOrEmpty(Person.FavoritePlay1))
                {
                    SelectedFavoritePlay = "";
                }
                else
                {
                    SelectedFavoritePlay = Person.FavoritePlay1;
                }
                if (string.IsNullOrEmpty(Person.FavoritePlay2))
                {
                    SelectedFavoritePlay2 = "";
                }
                else
                {
                    SelectedFavoritePlay2 = Person.FavoritePlay2;
                }

                if (PreferredRoleInCourtList is null ||  !PreferredRoleInCourtList.Any())
                {
                    var list = await _userService.GetLookupItemsAsync("playingstylerole");
                    PreferredRoleInCourtList = list.Select(s => s.LookupValue).ToList() ;
                }
                if (string.IsNullOrEmpty(Person.PreferredRoleInCourt1))
                {
                    SelectedPreferredRoleInCourt = "";
                }
                else
                {
                    SelectedPreferredRoleInCourt = Person.PreferredRoleInCourt1;
                }
                if (string.IsNullOrEmpty(Person.PreferredRoleInCourt2))
                {
                    SelectedPreferredRoleInCourt2 = "";
                }
                else
                {
                    SelectedPreferredRoleInCourt2 = Person.PreferredRoleInCourt2;
                }

                // Must come after all six assignments above; they go through the setters and would
                // otherwise leave the page looking edited right after loading.
                HASUNSAVEDCHANGES = false;
            }
            catch (Exception ex)
            {
                _logService.LogError(ex, "PersonProfileStylePageModel-InitializeAsync", "");
            }
            finally
            {
                IsBusy = false;
            }

        }
        #endregion

        #region --Commands--
        public ICommand SaveCommand => new AsyncCommand(SaveOptionAsync);
        async Task SaveAsync()
        {
            try
            {
                IsBusy = true;
                // The flag is cleared before the call and set again if the save fails, so leaving
                // then still asks to save. The values remain on screen.
                HASUNSAVEDCHANGES = false;
                Person.UserId = _settingsService.UserId;
                // The backing fields are read directly; the properties hold the same values.
                Person.PreferredRoleInCourt1 = this.selectedPreferredRoleInCourt;
                Person.FavoritePlay1 = this.selectedFavoritePlay;
                Person.GameStyle1 = this.selectedGameStyle;
                Person.PreferredRoleInCourt2 = this.selectedPreferredRoleInCourt2;
                Person.FavoritePlay2 = this.selectedFavoritePlay2;
                Person.GameStyle2 = this.selectedGameStyle2;

                await PopupNavigation.Instance.PushAsync(new Views.PopupMenu.MainLoader(), true);
                // Person is refetched after the upsert, so the bound object reflects what the
                // service now returns.
                await _userService.PersonUpSertAsync(Person);
                Person = await _userService.GetPersonAsync();
                await HideLoaderAsync();
                await PopupNavigation.Instance.PushAsync(new Views.PopupMenu.CheckPopup(), true);
            }
            catch (Exception ex)
            {
                await HideLoaderAsync();
                HASUNSAVEDCHANGES = true;
                _logService.LogError(ex, "ProfilePageModel-SaveAsync", "");
                // The exception message goes to the user in an alert titled "Playing style", after
                // the loader is hidden.
                await DialogService.ShowAlertAsync(ex.Message, "Playing style", "OK");
            }
            finally
            {
                IsBusy = false;
            }

        }
        /// <summary>
        /// Shows a one-choice menu. Only "Save" calls SaveAsync, and dismissing the menu saves
        /// nothing.
        /// </summary>
        async Task SaveOptionAsync()
        {
            var actionOptions = new List<string>() { "Save" };

            var action = await DialogService.SelectActionAsync("PLAYING STYLE", "", actionOptions);
            if (action != null)
            {
                switch (action)
                {
                    case "Save":
                        await SaveAsync();
                        break;
                }
            }
        }

        public Task OnViewAppearingAsync(VisualElement view)
        {
            // Each appearance starts with no pending changes.
            HASUNSAVEDCHANGES=false;
            return Task.FromResult(true);
        }

        /// <summary>
        /// The flag is cleared before the prompt, so one set of edits is asked about only once. If
        /// the user answers "Yes" but then dismisses the save menu, nothing is saved and the flag
        /// stays cleared. "No" reloads the person and resets the selections; InitializeAsync
        /// ignores the null argument.
        /// </summary>
        public async Task OnViewDisappearingAsync(VisualElement view)
        {
            if (HASUNSAVEDCHANGES)
            {
                HASUNSAVEDCHANGES = false;
                var answer = await DialogService.ShowConfirmAsync("Save changes?", "", "Yes", "No");
                if (answer) { 
                    await SaveOptionAsync();
                }
                else {
                    await InitializeAsync(null);
                }
            }
        }

        #endregion
    }
}
