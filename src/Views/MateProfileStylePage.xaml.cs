/*
 * Code-behind for a XAML page compiled at build time; all it does is load that markup when the
 * page is constructed.
 */
using ralnelia.Effects;
using ralnelia.ViewModels.Base;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ralnelia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MateProfileStylePage : ContentPage
    {
        public MateProfileStylePage()
        {
            InitializeComponent();
        }
    }
}
