/*
 * Holds the PersonItem handed over by navigation so the style page can bind to it. InitializeAsync
 * is its only entry: it keeps the navigation data only when that data is a PersonItem and assigns
 * it to Person, whose setter raises the change notice. It makes no service calls and has no
 * commands.
 */
using System.Threading.Tasks;
using ralnelia.Models;
using ralnelia.Services.Logging;
using ralnelia.ViewModels.Base;
using Xamarin.Forms;

namespace ralnelia.ViewModels
{
    public class MateProfileStylePageModel : BaseViewModel , IHandleViewAppearing, IHandleViewDisappearing
    {
        private readonly ILogService _logService;
        private PersonItem _person;

        public MateProfileStylePageModel()
        {
            _logService = ViewModelLocator.Resolve<ILogService>();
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

        public override Task InitializeAsync(object navigationData)
        {
            // A null or non-PersonItem argument fails this check, so Person keeps its earlier
            // value, null on a fresh instance, and no debug entry is written.
            if (navigationData is PersonItem)
            {
                _logService.LogDebug("MateProfileStylePageModel-InitializeAsync", "", "MATEPROFILESTYLEPAGEMODEL");
                Person = navigationData as PersonItem;
            }
            return Task.FromResult(true);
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
