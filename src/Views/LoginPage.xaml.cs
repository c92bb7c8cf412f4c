/*
 * Builds the login page from its markup, hides the navigation bar and gives pages pushed from it
 * an empty back-button title.
 */
using System.Runtime.CompilerServices;
using ralnelia.Renderer;
using ralnelia.ViewModels;
using Xamarin.Forms;

namespace ralnelia.Views
{
    public partial class LoginPage
    {
        public LoginPage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            NavigationPage.SetBackButtonTitle(this, "");
        }
    }
}
