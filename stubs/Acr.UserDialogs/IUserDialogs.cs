// Stand-in for the Acr.UserDialogs package: the dialogs the app can show.
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Acr.UserDialogs
{
    public interface IUserDialogs
    {
        Task AlertAsync(string message, string title = null, string okText = null);

        Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null);

        /// <summary>
        /// Answers the chosen button's text; a cancel answers the cancel text.
        /// </summary>
        Task<string> ActionSheetAsync(string title, string cancel, string destructive, CancellationToken? cancelToken = null, params string[] buttons);

        void Toast(string message, TimeSpan? duration = null);

        void ShowLoading(string title = null);

        void HideLoading();
    }
}
