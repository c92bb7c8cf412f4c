/*
 * Code-behind for a page whose whole layout is defined in its XAML; the constructor only loads
 * that markup.
 */
using ralnelia.Effects;
using ralnelia.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ralnelia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MateProfilePage : ContentPage
    {
        public MateProfilePage()
        {
            InitializeComponent();
        }
    }
}
