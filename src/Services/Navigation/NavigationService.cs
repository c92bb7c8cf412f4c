/*
 * Moves the app between pages, chosen by view model type. NavigateToAsync derives the page class
 * from the view model's name and creates it. It then replaces Application.Current.MainPage for
 * login, main and splash, or pushes the page on the current navigation stack. Last, it initializes
 * whatever view model the page set as its BindingContext. The home view model reuses the
 * master-detail's existing home page. The stack helpers and PreviousPageViewModel all work on
 * CurrentNavigationPage.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using ralnelia.Services.Settings;
using ralnelia.ViewModels;
using ralnelia.ViewModels.Base;
using ralnelia.Views;
using Xamarin.Forms;

namespace ralnelia.Services.Navigation
{
    /// <summary>
    /// Opens the page of a view model (ralnelia.ViewModels.XPageModel shows ralnelia.Views.XPage)
    /// and initializes the view model that the page wired up.
    /// </summary>
    public class NavigationService : INavigationService
    {
        private readonly ISettingsService _settingsService;

        public NavigationService(ISettingsService settingsService)
        {
            _settingsService = settingsService;
        }

        /// <summary>
        /// The view model of the page below the one on top, or null when there is none.
        /// </summary>
        public BaseViewModel PreviousPageViewModel
        {
            get
            {
                var stack = CurrentNavigationPage?.Navigation.NavigationStack;
                // Example: with the stack [Home, Profile, Edit], index Count - 2 = 1 gives
                // Profile's context; a context that is not a BaseViewModel also gives null.
                return stack != null && stack.Count > 1 ? stack[stack.Count - 2].BindingContext as BaseViewModel : null;
            }
        }

        /// <summary>
        /// The navigation page that pages are pushed on: MainPage's Detail, else the main page itself.
        /// </summary>
        private static NavigationPage CurrentNavigationPage
        {
            get
            {
                var mainPage = Application.Current.MainPage;
                // A MainPage whose Detail is not a NavigationPage gives null, as does a main page
                // of any other kind.
                return mainPage is MainPage masterDetail ? masterDetail.Detail as NavigationPage : mainPage as NavigationPage;
            }
        }

        public Task InitializeAsync()
        {
            // Only whether a token is stored is checked, not whether it is still valid.
            return string.IsNullOrEmpty(_settingsService.AuthAccessToken)
                ? NavigateToAsync<LoginPageModel>()
                : NavigateToAsync<MainPageModel>();
        }

        public Task NavigateToAsync<TViewModel>() where TViewModel : BaseViewModel
        {
            return NavigateToAsync(typeof(TViewModel), null);
        }

        public Task NavigateToAsync<TViewModel>(object parameter) where TViewModel : BaseViewModel
        {
            return NavigateToAsync(typeof(TViewModel), parameter);
        }

        public async Task NavigateToAsync(Type viewModelType, object parameter)
        {
            if (viewModelType == typeof(HomePageModel) && Application.Current.MainPage is MainPage mainPage)
            {
                // The side menu is closed first so the home page is visible after a menu tap.
                mainPage.IsPresented = false;
                if (mainPage.Detail is NavigationPage detail && detail.RootPage is HomePage homePage)
                {
                    // The existing home page is reused: everything above it is popped and its view
                    // model is initialized again with the new parameter, e.g. a TabParameter.
                    await detail.PopToRootAsync();
                    await InitializeViewModelAsync(homePage, parameter);
                    return;
                }
                // When the detail's root is not a HomePage, a new home page replaces the whole
                // detail stack.
                var home = CreatePage(viewModelType);
                mainPage.Detail = new NavigationPage(home);
                await InitializeViewModelAsync(home, parameter);
                return;
            }

            var page = CreatePage(viewModelType);
            // Login gets a new NavigationPage and drops any previous stack; main and splash become
            // the root without one.
            if (viewModelType == typeof(LoginPageModel))
            {
                Application.Current.MainPage = new NavigationPage(page);
            }
            else if (viewModelType == typeof(MainPageModel) || viewModelType == typeof(ExtendedSplashPageModel))
            {
                Application.Current.MainPage = page;
            }
            else if (CurrentNavigationPage is NavigationPage navigationPage)
            {
                if (Application.Current.MainPage is MainPage masterDetail)
                {
                    masterDetail.IsPresented = false;
                }
                // Pushed pages stack on the detail, so going back returns to the previous page.
                await navigationPage.PushAsync(page);
            }
            else
            {
                // With no navigation page to push onto, the page becomes the root of a new
                // NavigationPage.
                Application.Current.MainPage = new NavigationPage(page);
            }
            // Initialization runs after the page is already shown or pushed, so loading in the
            // view model happens with the page visible.
            await InitializeViewModelAsync(page, parameter);
        }

        /// <summary>
        /// Removes the page the user is on.
        /// </summary>
        public async Task RemoveLastFromBackStackAsync()
        {
            var navigationPage = CurrentNavigationPage;
            if (navigationPage != null)
            {
                await navigationPage.PopAsync();
            }
        }

        /// <summary>
        /// Removes every page below the current one.
        /// </summary>
        public Task RemoveBackStackAsync()
        {
            var navigation = CurrentNavigationPage?.Navigation;
            if (navigation != null)
            {
                // The list is copied first because RemovePage changes NavigationStack during the
                // loop; Take(Count - 1) keeps the top page, e.g. [A, B, C] removes A and B.
                foreach (var page in navigation.NavigationStack.Take(navigation.NavigationStack.Count - 1).ToList())
                {
                    navigation.RemovePage(page);
                }
            }
            return Task.CompletedTask;
        }

        public Task OpenNavigationMenuAsync()
        {
            if (Application.Current.MainPage is MainPage mainPage)
            {
                mainPage.IsPresented = true;
            }
            return Task.CompletedTask;
        }

        private static Page CreatePage(Type viewModelType)
        {
            var pageTypeName = viewModelType.FullName.Replace(".ViewModels.", ".Views.");
            // Example: ralnelia.ViewModels.ProfilePageModel becomes ralnelia.Views.ProfilePage;
            // the last five characters are cut off without a check, so the name must end in Model.
            pageTypeName = pageTypeName.Substring(0, pageTypeName.Length - "Model".Length);
            var pageType = viewModelType.Assembly.GetType(pageTypeName)
                ?? throw new InvalidOperationException($"No page {pageTypeName} for {viewModelType.Name}");
            // The page type needs a parameterless constructor, and the page must set its own
            // BindingContext for initialization to reach it.
            return (Page)Activator.CreateInstance(pageType);
        }

        private static Task InitializeViewModelAsync(Page page, object parameter)
        {
            // A page whose context is not a BaseViewModel is shown with nothing initialized.
            return page.BindingContext is BaseViewModel viewModel ? viewModel.InitializeAsync(parameter) : Task.CompletedTask;
        }
    }
}
