/*
 * User-facing dialogs: awaited alerts, confirms and action sheets, plus toasts and a loading
 * indicator that return void and cannot be awaited.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ralnelia.Services.Dialog
{
    public interface IDialogService
    {
        Task ShowAlertAsync(string message, string title, string buttonLabel);

        /// <summary>
        /// duration defaults to 5000 when the caller omits it.
        /// </summary>
        void ShowToast(string message, int duration = 5000);

        Task<bool> ShowConfirmAsync(string message, string title, string okLabel, string cancelLabel);

        Task<string> SelectActionAsync(string message, string title, IEnumerable<string> options);

        /// <summary>
        /// This overload adds an explicit cancel label. The three-argument form takes none.
        /// </summary>
        Task<string> SelectActionAsync(string message, string title, string cancelLabel, IEnumerable<string> options);

        /// <summary>
        /// message defaults to an empty string, so the indicator can be shown without text.
        /// </summary>
        void ShowLoading(string message = "");

        void HideLoading();
    }
}
