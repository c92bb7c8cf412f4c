/*
 * Hides the navigation back button for this page before its XAML loads.
 */
using Xamarin.Forms;

namespace ralnelia.Views
{
    public partial class RegistrationAfterPage : ContentPage
    {
        public RegistrationAfterPage() : base()
        {
            NavigationPage.SetHasBackButton(this, false);
            InitializeComponent();
        }
    }
}
