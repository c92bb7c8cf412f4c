/*
 * Forwards each dialog call to the shared instance of Acr.UserDialogs. Arguments are converted
 * where the library's signature differs: milliseconds become a TimeSpan, and a message or title
 * becomes the action sheet's single heading.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;

namespace ralnelia.Services.Dialog
{
    /// <summary>
    /// Shows alerts, confirmations, action sheets, toasts and the loading indicator.
    /// </summary>
    public class DialogService : IDialogService
    {
        public Task ShowAlertAsync(string message, string title, string buttonLabel)
        {
            return UserDialogs.Instance.AlertAsync(message, title, buttonLabel);
        }

        public void ShowToast(string message, int duration = 5000)
        {
            // duration is in milliseconds, so the default 5000 shows the toast for five seconds.
            UserDialogs.Instance.Toast(message, TimeSpan.FromMilliseconds(duration));
        }

        public Task<bool> ShowConfirmAsync(string message, string title, string okLabel, string cancelLabel)
        {
            return UserDialogs.Instance.ConfirmAsync(message, title, okLabel, cancelLabel);
        }

        /// <summary>
        /// The sheet's heading is the message (the title when the message is empty); a cancelled
        /// sheet answers "Cancel".
        /// </summary>
        public Task<string> SelectActionAsync(string message, string title, IEnumerable<string> options)
        {
            return SelectActionAsync(message, title, "Cancel", options);
        }

        public Task<string> SelectActionAsync(string message, string title, string cancelLabel, IEnumerable<string> options)
        {
            var heading = string.IsNullOrEmpty(message) ? title : message;
            // The two nulls mean no destructive button and no cancellation token; a null options
            // sequence makes ToArray throw here.
            return UserDialogs.Instance.ActionSheetAsync(heading, cancelLabel, null, null, options.ToArray());
        }

        public void ShowLoading(string message = "")
        {
            // An empty message shows the spinner without text; it stays until HideLoading is
            // called.
            UserDialogs.Instance.ShowLoading(message);
        }

        public void HideLoading()
        {
            UserDialogs.Instance.HideLoading();
        }
    }
}
