/*
 * Code-behind for a XAML page; construction only loads the markup, and no other behavior is added
 * here.
 */
using ralnelia.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ralnelia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotificationsPage : ContentPage
    {
        public NotificationsPage()
        {
            InitializeComponent();
        }
    }
}
