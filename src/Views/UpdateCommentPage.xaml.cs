/*
 * Constructs a page from its compiled XAML layout; the code-behind has no logic beyond that.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ralnelia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UpdateCommentPage : ContentPage
    {
        public UpdateCommentPage()
        {
            InitializeComponent();
        }
    }
}
