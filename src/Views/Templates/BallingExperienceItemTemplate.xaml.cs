using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ralnelia.Views.Templates
{
    /// <summary>
    /// Row of a balling experience list: type, role and the period.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BallingExperienceItemTemplate : ContentView
    {
        public BallingExperienceItemTemplate()
        {
            InitializeComponent();
        }
    }
}
