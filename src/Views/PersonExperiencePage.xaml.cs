/*
 * Code-behind for a XAML page that initializes its view model each time it appears and, on a tap,
 * re-applies the tooltip flag on views nested in StackLayouts.
 */
using ralnelia.Effects;
using ralnelia.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ralnelia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PersonExperiencePage : ContentPage
    {
        public PersonExperiencePage()
        {
            InitializeComponent();
        }

        void Handle_Tapped(object sender, System.EventArgs e)
        {
            SetTooltip(mainLayout);
        }
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // The binding context must be a PersonExperiencePageModel; a null or other context
            // makes this cast throw.
            await ((PersonExperiencePageModel)this.BindingContext).InitializeAsync(null);          

        }
        void SetTooltip(StackLayout stackLayout)
        {
            foreach (var child in stackLayout.Children)
            {
                if (child is StackLayout)
                {
                    SetTooltip((StackLayout)child);
                }
                else if (TooltipEffect.GetHasTooltip(child))
                {
                    // Clearing before setting makes both assignments real value changes, since
                    // assigning true to a flag already true raises no change.
                    TooltipEffect.SetHasTooltip(child, false);
                    TooltipEffect.SetHasTooltip(child, true);
                }
            }
        }
    }
}
