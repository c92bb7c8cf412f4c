/*
 * Shows the stored notification messages as a list and opens one in a popup when it is tapped.
 * InitializeAsync reads the messages from the user service and replaces the whole collection,
 * which raises a change notice for the binding. OpenNotificationAsync pushes a NotificationPopup
 * built around the tapped item.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using ralnelia.Extensions;
using ralnelia.Models;
using ralnelia.Services.User;
using ralnelia.Views.PopupMenu;
using ralnelia.ViewModels.Base;
using Xamarin.Forms;
using rg = Rg.Plugins.Popup.Services;

namespace ralnelia.ViewModels
{
    public class NotificationsPageModel : BaseViewModel, IHandleViewAppearing, IHandleViewDisappearing
    {
        private readonly IUserService _userService;
        private ObservableCollection<NotificationMessageItem> messageItems;

        public NotificationsPageModel()
        {
            _userService =
                ViewModelLocator.Resolve<IUserService>();
        }

        public ObservableCollection<NotificationMessageItem> NotificationMessages
        {
            get => messageItems;
            set
            {
                messageItems = value;
                OnPropertyChanged(nameof(NotificationMessages));
            }
        }

        /// <summary>
        /// Ignores navigationData and does not call the base implementation. The fetch is
        /// synchronous, so the returned task is already complete.
        /// </summary>
        public override Task InitializeAsync(object navigationData)
        {
            var messages = _userService.GetNotificationMessages();
            NotificationMessages = messages.ToObservableCollection();
            return Task.FromResult(true);
        }

        public ICommand OpenNotificationCommand
        {
            get
            {
                // Created anew on each read; the tapped item reaches OpenNotificationAsync as its
                // parameter.
                return new AsyncCommand(OpenNotificationAsync);
            }
        }

        /// <summary>
        /// Arguments that are not a NotificationMessageItem, including null, are ignored and no
        /// popup opens.
        /// </summary>
        private async Task OpenNotificationAsync(object obj)
        {
            var item = obj as NotificationMessageItem;

            if (item != null)
            {
                await rg.PopupNavigation.Instance.PushAsync(new NotificationPopup(item));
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
