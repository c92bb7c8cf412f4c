/*
 * Code-behind for a XAML page whose tap handler re-applies the tooltip flag throughout the
 * StackLayout tree under mainLayout; appearing only runs the base behavior.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ralnelia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class PersonHighlightPage : ContentPage
    {


        public PersonHighlightPage()
        {
            InitializeComponent();
        }

        private void Handle_Tapped(object sender, EventArgs e)
        {
            SetTooltip(mainLayout);
        }


        protected override async void OnAppearing()
        {
            base.OnAppearing();            
        }

        void SetTooltip(StackLayout stackLayout)
        {
            // Only StackLayout children are searched deeper; a StackLayout's own tooltip flag is
            // never checked, and views inside other layout types are skipped.
            foreach (var child in stackLayout.Children)
            {
                if (child is StackLayout)
                {
                    SetTooltip((StackLayout)child);
                }
                else if (ralnelia.Effects.TooltipEffect.GetHasTooltip(child))
                {
                    // Resetting to false first makes the following true a real property change
                    // rather than a no-op on an unchanged value.
                    ralnelia.Effects.TooltipEffect.SetHasTooltip(child, false);
                    ralnelia.Effects.TooltipEffect.SetHasTooltip(child, true);
                }
            }
        }
    }
}
