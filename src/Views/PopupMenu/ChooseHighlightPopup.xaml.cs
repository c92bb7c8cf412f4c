/*
 * Popup page that turns an update feed item into a bound view model and, when closed, dismisses
 * every popup on the navigation stack. The view model is created and initialized before being set
 * as binding context.
 */
using System;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ralnelia.Models;
using ralnelia.ViewModels;
using Rg.Plugins.Popup.Services;

namespace ralnelia.Views.PopupMenu
{
    public partial class ChooseHighlightPopup : PopupPage
    {
        readonly ChooseHighlightPopupViewModel viewModel;
        public ChooseHighlightPopup(UpdateFeedItem updateFeedItem)
        {
            InitializeComponent();
            viewModel = new ChooseHighlightPopupViewModel();
            viewModel.InitializeAsync(updateFeedItem);
            BindingContext = viewModel;
        }

        /// <summary>
        /// Close handler pops every open popup, not just this page.
        /// </summary>
        async void OnClose(object sender, EventArgs e)
        {
            // Skips PopAllAsync when the popup stack is empty.
            if (PopupNavigation.Instance.PopupStack.Count > 0)
            {
                // Close all the pages
                // https://github.com/rotorgames/Rg.Plugins.Popup
                // https://stackoverflow.com/questions/50280712/closing-multiple-pages-on-popupnavigation
                await PopupNavigation.Instance.PopAllAsync();
            }
        }
    }
}
