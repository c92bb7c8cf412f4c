/*
 * Code-behind for a XAML page with no logic of its own; the constructor loads the markup.
 */
using ralnelia.ViewModels.Base;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ralnelia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MorePage : ContentPage
    {
        public MorePage()
        {
            InitializeComponent();
        }
    }
}
