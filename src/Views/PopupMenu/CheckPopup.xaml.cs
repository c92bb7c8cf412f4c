/*
 * Popup that closes itself one second after each appearance, removing itself from the popup stack
 * if it is still there.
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
    public partial class CheckPopup : PopupPage
    {
        public CheckPopup()
        {
            InitializeComponent();
        }


        protected override void OnAppearing()
        {
            base.OnAppearing();        
            // Called without awaiting, so appearing finishes while the one-second timer runs.
            HidePopup();            
        }




        async void HidePopup()
        {
            await Task.Delay(1000);
            // Skips removal if the page already left the stack during the delay.
            if (PopupNavigation.Instance.PopupStack.Contains(this))
            {
                await PopupNavigation.Instance.RemovePageAsync(this); ;
            }

        }



    }
}
