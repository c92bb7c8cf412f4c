/*
 * Keeps the menu view model for the main page and, on initialization, starts three tasks at once:
 * the menu's own initialization with the same navigation data, navigation to the home page model,
 * and hiding the loader. The returned task completes once all three have finished.
 */
using System.Threading.Tasks;
using ralnelia.ViewModels.Base;

namespace ralnelia.ViewModels
{
    public class MainPageModel : BaseViewModel
    {
        MenuPageModel _menuPageModel;
        public MainPageModel(MenuPageModel menuPageModel)
        {
            _menuPageModel = menuPageModel;
        }
        public MenuPageModel MenuPageModel
        {
            get { return _menuPageModel; }
            set { _menuPageModel = value; OnPropertyChanged(nameof(MenuPageModel)); }
        }
        public override Task InitializeAsync(object navigationData)
        {
            return Task.WhenAll(
                _menuPageModel.InitializeAsync(navigationData),
                NavigationService.NavigateToAsync<HomePageModel>(),
                HideLoaderAsync());
        }
    }
}
