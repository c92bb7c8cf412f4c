/*
 * Lists the signed-in user's balling experiences and opens the editor page for one of them or for
 * a new one. InitializeAsync fetches the list from the user service and replaces the bound
 * collection. Tapping an entry passes that entry to PersonBallingExperiencePageModel. The add
 * command shows an action sheet whose "Add" option passes a fresh record instead.
 */
using Acr.UserDialogs;
using MonkeyCache.FileStore;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using ralnelia.Extensions;
using ralnelia.Models;
using ralnelia.Services.Logging;
using ralnelia.Services.Navigation;
using ralnelia.Services.User;
using ralnelia.ViewModels.Base;
using Xamarin.Forms;
using rg = Rg.Plugins.Popup.Services;
using v = ralnelia.Views.PopupMenu;
using ralnelia.Views;
using FFImageLoading;

namespace ralnelia.ViewModels
{
    public class PersonExperiencePageModel : BaseViewModel, IHandleViewAppearing, IHandleViewDisappearing
    {
        private readonly ILogService _logService;
        private readonly IUserService _userService;

        private ObservableCollection<PersonBallingExperienceItem> _personBallingExperiences;

        public PersonExperiencePageModel()
        {
            _logService = ViewModelLocator.Resolve<ILogService>();
            _userService = ViewModelLocator.Resolve<IUserService>();
        }

        public ObservableCollection<PersonBallingExperienceItem> PersonBallingExperiences
        {
            get { return _personBallingExperiences; }
            set
            {
                _personBallingExperiences = value;
                OnPropertyChanged(nameof(PersonBallingExperiences));
            }
        }

        /// <summary>
        /// navigationData is not used. There is no try/catch, so a failing fetch leaves the
        /// exception to the caller and the previous collection stays in place.
        /// </summary>
        public override async Task InitializeAsync(object navigationData)
        {
            _logService.LogDebug("PersonExperiencePageModel-InitializeAsync", "", "PERSONEXPERIENCEPAGEMODEL");

            var personBallingExperiences = await _userService.GetPersonBallingExperiencesAsync();
            PersonBallingExperiences = personBallingExperiences.ToObservableCollection();
        }

        public ICommand OpenExperienceCommand
        {
            get
            {
                // Created on each read; the tapped entry arrives as the parameter of
                // OpenExperienceAsync.
                return new AsyncCommand(OpenExperienceAsync);
            }
        }

        public ICommand BallingExperienceCommand
        {
            get
            {
                // Bound to the action sheet, not straight to BallingExperienceAsync.
                return new AsyncCommand(MenuOptionAsync);
            }
        }

        private async Task OpenExperienceAsync(object obj)
        {
            // Arguments that are not a PersonBallingExperienceItem, including null, are ignored.
            var item = obj as PersonBallingExperienceItem;
            if (item != null)
            {
                await NavigationService.NavigateToAsync<PersonBallingExperiencePageModel>(item);
            }
        }

        private async Task BallingExperienceAsync()
        {
            // The new record has only its two dates set here, both to the current local time. Its
            // type and role are not set, so the editor starts with them empty.
            await NavigationService.NavigateToAsync<PersonBallingExperiencePageModel>(new PersonBallingExperienceItem()
            {
                StartDateLocal = DateTime.Now,
                EndDateLocal = DateTime.Now
            });
        }

        private async Task MenuOptionAsync()
        {
            var result = await DialogService.SelectActionAsync("BALLING EXPERIENCE", "", new List<string>()
            {
                "Add"
            });
            // A null result is skipped, and any text other than "Add" matches no case, so nothing
            // opens.
            if (result != null)
            {
                switch (result)
                {
                    case "Add":
                        await BallingExperienceAsync();
                        break;
                }
            }
        }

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
