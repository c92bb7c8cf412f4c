/*
 * Builds the master-detail root page and gives pages pushed from it an empty back-button title.
 */
using ralnelia.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ralnelia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainPage : MasterDetailPage
    {
        public MainPage()
        {
            InitializeComponent();
            NavigationPage.SetBackButtonTitle(this, "");
        }
    }
}
