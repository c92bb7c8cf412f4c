/*
 * Loader popup page that the back button cannot dismiss.
 */
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ralnelia.Views.PopupMenu
{
    public partial class MainLoader : PopupPage
    {
        public MainLoader()
        {
            InitializeComponent();

        }


        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the back press handled, so it goes no further.
            return true;
        }




    }
}
