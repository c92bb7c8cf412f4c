using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Services;
using ralnelia.Services.Dialog;
using ralnelia.Services.Navigation;
using ralnelia.Views.PopupMenu;

namespace ralnelia.ViewModels.Base
{
    /// <summary>
    /// Base of every view model: the dialog and navigation services, the busy flag, the
    /// navigation entry point and the loader and check popups.
    /// </summary>
    public abstract class BaseViewModel : ExtendedBindableObject
    {
        private bool _isBusy;

        #region Services

        /// <summary>
        /// Resolved from ViewModelLocator on use, so every view model shares the singletons.
        /// </summary>
        protected IDialogService DialogService => ViewModelLocator.Resolve<IDialogService>();

        protected INavigationService NavigationService => ViewModelLocator.Resolve<INavigationService>();

        #endregion

        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                _isBusy = value;
                OnPropertyChanged(nameof(IsBusy));
            }
        }

        /// <summary>
        /// Called after navigation to the view model's page with the navigation parameter.
        /// </summary>
        public virtual Task InitializeAsync(object navigationData)
        {
            return Task.FromResult(false);
        }

        #region Popups

        protected Task ShowLoaderAsync()
        {
            return PopupNavigation.Instance.PushAsync(new MainLoader());
        }

        /// <summary>
        /// Removes every loader on the popup stack, whoever pushed it.
        /// </summary>
        protected async Task HideLoaderAsync()
        {
            foreach (var loader in PopupNavigation.Instance.PopupStack.OfType<MainLoader>().ToList())
            {
                await PopupNavigation.Instance.RemovePageAsync(loader);
            }
        }

        /// <summary>
        /// The check mark that closes itself after a second.
        /// </summary>
        protected Task ShowCheckPopupAsync()
        {
            return PopupNavigation.Instance.PushAsync(new CheckPopup());
        }

        #endregion
    }
}
