/*
 * Code-behind for a page whose content and bindings all come from its XAML, loaded in the
 * constructor.
 */
using ralnelia.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ralnelia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PersonBallingExperiencePage : ContentPage
    {
        public PersonBallingExperiencePage()
        {
            InitializeComponent();
        }
    }
}
