/*
 * Code-behind for a XAML page whose tap handler walks the StackLayout tree under mainLayout and
 * re-applies the tooltip flag on each view that has it set.
 */
using System;
using ralnelia.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ralnelia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RewardPage : ContentPage
    {
        public RewardPage()
        {
            InitializeComponent();
        }
      
        void Handle_Tapped(object sender, EventArgs e)
        {
            SetTooltip(mainLayout);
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
                    // Clearing the flag first turns the next assignment into a real change instead
                    // of a repeat of the same value.
                    TooltipEffect.SetHasTooltip(child, false);
                    TooltipEffect.SetHasTooltip(child, true);
                }
            }
        }
    }
}
