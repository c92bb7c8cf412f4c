/*
 * Network error popup that dismisses itself one second after each appearance, leaving the popup
 * stack if still present.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ralnelia.Views.PopupMenu
{
    public partial class NetworkErrorPopup : PopupPage
    {
        public NetworkErrorPopup()
        {
            InitializeComponent();
        }


        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Runs without awaiting; the appearance completes while the delay counts down.
            HidePopup();
        }




        async void HidePopup()
        {
            await Task.Delay(1000);
            // Guards against removing a page already popped during the one-second wait.
            if (PopupNavigation.Instance.PopupStack.Contains(this))
            {
                await PopupNavigation.Instance.RemovePageAsync(this); ;
            }

        }



    }
}
