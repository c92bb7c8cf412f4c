/*
 * Loads the balling experiences of the person passed as navigation data and exposes them as an
 * observable collection for binding. InitializeAsync acts only when the navigation data is a
 * PersonItem. It then logs a debug entry, fetches the experiences by the person's AspNetUserId and
 * replaces the whole collection. The appearing and disappearing handlers return completed tasks
 * and do nothing else.
 */
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using ralnelia.Extensions;
using ralnelia.Models;
using ralnelia.Services.Logging;
using ralnelia.Services.User;
using ralnelia.ViewModels.Base;
using Xamarin.Forms;

namespace ralnelia.ViewModels
{
    public class MateProfileExperiencePageModel : BaseViewModel, IHandleViewAppearing, IHandleViewDisappearing
    {
        readonly ILogService _logService;
        readonly IUserService _userService;

        public MateProfileExperiencePageModel()
        {
            _logService = ViewModelLocator.Resolve<ILogService>();
            _userService = ViewModelLocator.Resolve<IUserService>();
        }

        ObservableCollection<PersonBallingExperienceItem> _personBallingExperiences;
        public ObservableCollection<PersonBallingExperienceItem> PersonBallingExperiences
        {
            get { return _personBallingExperiences; }
            set
            {
                _personBallingExperiences = value;
                OnPropertyChanged(nameof(PersonBallingExperiences));
            }
        }
        public override async Task InitializeAsync(object navigationData)
        {
            if (navigationData is PersonItem person)
            {
                _logService.LogDebug("MateProfileExperiencePageModel-InitializeAsync", "", "MATEPROFILEEXPERIENCEPAGEMODEL");


                // Assigning a new collection through the setter raises the property change that
                // bindings need. Until this line runs, the property is null.
                PersonBallingExperiences = (await _userService.GetPersonBallingExperiencesAsync(person.AspNetUserId)).ToObservableCollection();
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
