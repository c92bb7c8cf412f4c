// Stand-in for the Rg.Plugins.Popup package: the popup stack that sends each page its lifecycle and animation hooks.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Services
{
    public class PopupNavigation : IPopupNavigation
    {
        readonly List<PopupPage> _stack = new List<PopupPage>();
        readonly HashSet<PopupPage> _leaving = new HashSet<PopupPage>();

        PopupNavigation()
        {
        }

        public static IPopupNavigation Instance { get; } = new PopupNavigation();

        /// <summary>
        /// Raised whenever a popup is added to or removed from the stack.
        /// </summary>
        public static event Action Changed;

        public IReadOnlyList<PopupPage> PopupStack => _stack.ToList();

        public async Task PushAsync(PopupPage page, bool animate = true)
        {
            // The application as parent lets the page find the app's resources.
            page.Parent = Application.Current;
            _stack.Add(page);
            Changed?.Invoke();
            page.SendAppearing();
            if (animate)
            {
                await page.AppearingAnimationAsync();
            }
        }

        public Task PopAsync(bool animate = true)
        {
            return _stack.Count == 0 ? Task.CompletedTask : RemovePageAsync(_stack[_stack.Count - 1], animate);
        }

        public async Task PopAllAsync(bool animate = true)
        {
            foreach (var page in Enumerable.Reverse(_stack.ToList()))
            {
                await RemovePageAsync(page, animate);
            }
        }

        /// <summary>
        /// The page stays on the stack while it animates away; a second removal of it is ignored.
        /// </summary>
        public async Task RemovePageAsync(PopupPage page, bool animate = true)
        {
            if (!_stack.Contains(page) || !_leaving.Add(page))
            {
                return;
            }
            if (animate)
            {
                await page.DisappearingAnimationAsync();
            }
            _stack.Remove(page);
            _leaving.Remove(page);
            Changed?.Invoke();
            page.SendDisappearing();
            page.Parent = null;
        }

        public async Task<bool> SendBackButtonPressed()
        {
            if (_stack.Count == 0)
            {
                return false;
            }
            var page = _stack[_stack.Count - 1];
            if (!page.SendBackButtonPressed())
            {
                await RemovePageAsync(page);
            }
            return true;
        }
    }
}
