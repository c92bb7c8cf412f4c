/*
 * Code-behind for a compiled XAML page whose constructor only loads the layout declared in markup.
 */
using Lottie.Forms;
using ralnelia.ViewModels.Base;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ralnelia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MateProfileHighlightPage : ContentPage
    {
        public MateProfileHighlightPage()
        {
            // Builds the controls declared in XAML; named elements stay null until this call runs.
            InitializeComponent();
        }
    }
}
