/*
 * Shows one mate's profile and acts on it. InitializeAsync takes a RalneliaMateItem, fetches that
 * mate's PersonItem through the user service while a loader popup is shown, and stores it in
 * Person, whose setter notifies bindings. The style, experience and highlight commands pass that
 * same Person on as navigation data to their pages. OpenRalneliaMateCommand shows an action dialog
 * whose Follow and Unfollow choices send a RalneliaMateItem pairing the UserId from settings with
 * Person.AspNetUserId. A failing service call hides the loader and is logged instead of thrown.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Rg.Plugins.Popup.Services;
using ralnelia.Models;
using ralnelia.Services.Logging;
using ralnelia.Services.Settings;
using ralnelia.Services.User;
using ralnelia.ViewModels.Base;
using ralnelia.Views.PopupMenu;
using Xamarin.Forms;

namespace ralnelia.ViewModels
{
    /// <summary>
    /// The view appearing and disappearing hooks do nothing, so all work happens in InitializeAsync
    /// and the commands.
    /// </summary>
    public class MateProfilePageModel : BaseViewModel, IHandleViewAppearing, IHandleViewDisappearing
    {
        /// <summary>
        /// The three services are resolved once, in the constructor, from ViewModelLocator and kept
        /// for the life of the view model.
        /// </summary>
        private readonly ILogService _logService;
        private readonly ISettingsService _settingsService;
        private readonly IUserService _userService;
        /// <summary>
        /// Backing field for Person; it stays null until InitializeAsync stores a fetched person.
        /// </summary>
        private PersonItem _person;

        public MateProfilePageModel()
        {
            _logService = ViewModelLocator.Resolve<ILogService>();
            _settingsService = ViewModelLocator.Resolve<ISettingsService>();
            _userService = ViewModelLocator.Resolve<IUserService>();
        }

        public PersonItem Person
        {
            get => _person;
            // Every assignment raises the change notice, including one of null or of the same
            // person.
            set
            {
                _person = value;
                OnPropertyChanged(nameof(Person));
            }
        }

        /// <summary>
        /// Only an RalneliaMateItem loads a person; any other navigation data leaves Person null,
        /// and the Open commands then pass null on to the sub-pages.
        /// </summary>
        public override async Task InitializeAsync(object navigationData)
        {
            try
            {
                // IsBusy is set before the type check, so it goes true and back to false even when
                // the navigation data is not a RalneliaMateItem.
                IsBusy = true;
                if (navigationData is RalneliaMateItem ralneliaMate)
                {
                    _logService.LogDebug("MateProfilePageModel-InitializeAsync", "", "MATEPROFILEPAGEMODEL");

                    //Custom loader
                    await PopupNavigation.Instance.PushAsync(new MainLoader());
                    // If this call throws, HideLoaderAsync below is skipped and the catch hides
                    // the loader popup.
                    Person = await _userService.GetPersonAsync(ralneliaMate.MateUserId);
                    await HideLoaderAsync();
                }
            }
            catch (Exception ex)
            {
                await HideLoaderAsync();
                _logService.LogError(ex, "MateProfilePageModel-InitializeAsync", "");
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Each read of these command properties builds a new AsyncCommand. All three navigate with
        /// the current Person, which is null if loading failed; MateProfileStylePageModel keeps it
        /// only when it is a PersonItem.
        /// </summary>
        public ICommand OpenStyleCommand => new AsyncCommand(OpenStyleAsync);
        async Task OpenStyleAsync()
        {
            await NavigationService.NavigateToAsync<MateProfileStylePageModel>(Person);
        }

        public ICommand OpenExperienceCommand => new AsyncCommand(OpenExperienceAsync);
        async Task OpenExperienceAsync()
        {
            await NavigationService.NavigateToAsync<MateProfileExperiencePageModel>(Person);
        }

        public ICommand OpenHighlightCommand => new AsyncCommand(OpenHighlightAsync);
        async Task OpenHighlightAsync()
        {
            await NavigationService.NavigateToAsync<MateProfileHighlightPageModel>(Person);
        }

        public ICommand OpenRalneliaMateCommand => new AsyncCommand(OpenRalneliaMateAsync);
        /// <summary>
        /// The dialog title reads FirstName and LastName from Person; a person that failed to load
        /// gives an empty title.
        /// </summary>
        async Task OpenRalneliaMateAsync(object obj)
        {
            // Only Follow and Unfollow have cases below; picking either "coming soon" entry
            // matches no case and does nothing.
            List<string> li = new List<string>{ "Rate (coming soon)", "Compare to Pro Player (coming soon)", "Follow", "Unfollow"};
            string action = await DialogService.SelectActionAsync((Person?.FirstName + " " + Person?.LastName).ToUpper(), "", li);

            // A null result from the dialog skips the loader and the service calls.
            if (action != null)
            {
                try
                {
                    switch (action)
                    {
                        case "Follow":
                            //Custom loader
                            await PopupNavigation.Instance.PushAsync(new MainLoader());
                            // If Person is null, reading Person.AspNetUserId throws after the
                            // loader has been pushed, and the catch then hides the loader and logs
                            // the error.
                            var ralneliaMateObj = new RalneliaMateItem
                            {
                                UserId = _settingsService.UserId,
                                MateUserId = Person.AspNetUserId
                            };
                            // If this call throws, the catch below hides the loader and the check
                            // popup is not shown.
                            await _userService.AddRalneliaMateAsync(ralneliaMateObj);
                            await HideLoaderAsync();
                            await PopupNavigation.Instance.PushAsync(new CheckPopup());
                            break;
                        // Unfollow does the same as Follow with the remove call. Neither branch
                        // reloads Person, so the page keeps showing what InitializeAsync fetched.
                        case "Unfollow":
                            //Custom loader
                            await PopupNavigation.Instance.PushAsync(new MainLoader());
                            var ralneliaMateObj1 = new RalneliaMateItem
                            {
                                MateUserId = Person.AspNetUserId,
                                UserId = _settingsService.UserId
                            };
                            await _userService.RemoveRalneliaMateAsync(ralneliaMateObj1);
                            await HideLoaderAsync();
                            await PopupNavigation.Instance.PushAsync(new CheckPopup());
                            break;
                    }
                }
                catch (Exception ex)
                {
                    await HideLoaderAsync();
                    _logService.LogError(ex, "MateProfilePageModel-OpenRalneliaMateAsync", "");
                }
            }

        }

        /// <summary>
        /// Both view hooks return already-completed tasks and do no work.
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
