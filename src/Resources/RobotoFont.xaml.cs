/*
 * Code-behind of a XAML resource dictionary; the constructor loads the resources defined in its
 * XAML.
 */
using Xamarin.Forms;

namespace ralnelia.Resources
{
    public partial class RobotoFont : ResourceDictionary
    {
        public RobotoFont()
        {
            InitializeComponent();
        }
    }
}
