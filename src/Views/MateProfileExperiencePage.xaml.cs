/*
 * Code-behind for a Xamarin.Forms page whose layout comes from its compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using ralnelia.ViewModels;
using ralnelia.ViewModels.Base;

namespace ralnelia.Views {
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MateProfileExperiencePage : ContentPage {
		public MateProfileExperiencePage () {
			// Loads the XAML-defined controls; skipping this call leaves the page empty.
			InitializeComponent ();
		}
	}
}
