/*
 * Registration page whose constructor hides the hosting NavigationPage's navigation bar.
 */
using Xamarin.Forms;

namespace ralnelia.Views
{
	public partial class RegistrationPage : ContentPage
	{
		public RegistrationPage()
		{
			InitializeComponent();
			NavigationPage.SetHasNavigationBar(this, false);
		}
	}
}
