/*
 * Navigation targets are named by view model type rather than by page, with an optional parameter
 * object. Navigation can also be given a runtime Type.
 */
using System;
using System.Threading.Tasks;
using ralnelia.ViewModels.Base;
using Xamarin.Forms;

namespace ralnelia.Services.Navigation
{
    public interface INavigationService
    {
        BaseViewModel PreviousPageViewModel { get; }
        Task InitializeAsync();
        Task NavigateToAsync<TViewModel>() where TViewModel : BaseViewModel;
        Task NavigateToAsync<TViewModel>(object parameter) where TViewModel : BaseViewModel;
        /// <summary>
        /// One method removes the last back-stack entry and the other removes the whole back stack;
        /// both are awaited.
        /// </summary>
        Task RemoveLastFromBackStackAsync(); 
        Task RemoveBackStackAsync();
        Task NavigateToAsync(Type viewModelType, object parameter);
        Task OpenNavigationMenuAsync();
    }
}
