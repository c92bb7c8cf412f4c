using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ralnelia.Views.Templates
{
    /// <summary>
    /// Row of a highlights list: who posted it, its type, caption and link.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HighlightsTemplate : ContentView
    {
        public HighlightsTemplate()
        {
            InitializeComponent();
        }
    }
}
