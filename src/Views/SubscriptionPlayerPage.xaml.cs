/*
 * Code-behind for a XAML page with no logic beyond loading its markup in the constructor.
 */
using ralnelia.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ralnelia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SubscriptionPlayerPage : ContentPage
    {
        public SubscriptionPlayerPage()
        {
            InitializeComponent();
        }
    }
}
