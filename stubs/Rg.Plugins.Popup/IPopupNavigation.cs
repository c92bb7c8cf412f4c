// Stand-in for the Rg.Plugins.Popup package: the popup stack's contract.
using System.Collections.Generic;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;

namespace Rg.Plugins.Popup.Contracts
{
    public interface IPopupNavigation
    {
        /// <summary>
        /// The open popups, the top one last.
        /// </summary>
        IReadOnlyList<PopupPage> PopupStack { get; }

        Task PushAsync(PopupPage page, bool animate = true);

        Task PopAsync(bool animate = true);

        Task PopAllAsync(bool animate = true);

        Task RemovePageAsync(PopupPage page, bool animate = true);

        /// <summary>
        /// The host's back button: false when no popup is open, so the press goes to the page.
        /// </summary>
        Task<bool> SendBackButtonPressed();
    }
}
