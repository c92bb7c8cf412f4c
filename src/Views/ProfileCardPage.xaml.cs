/*
 * A tap on the page walks mainLayout recursively and turns the HasTooltip flag off and on again
 * for every view that has it set.
 */
using System;
using ralnelia.Effects;
using Xamarin.Forms;

namespace ralnelia.Views
{
    public partial class ProfileCardPage : ContentPage
    {
        public ProfileCardPage() : base()
        {
            NavigationPage.SetBackButtonTitle(this, "");
            InitializeComponent();
        }
        private void Handle_Tapped(object sender, EventArgs e)
        {
           SetTooltip(mainLayout);
        }

        private void SetTooltip(StackLayout stackLayout)
        {
            // The walk only descends into nested StackLayouts, so views inside other layout types
            // are never visited, and a StackLayout's own flag is never checked.
            foreach (View item in stackLayout.Children)
            {
                if (item is StackLayout sl)
                {
                    SetTooltip(sl);
                }
                else if (TooltipEffect.GetHasTooltip(item))
                {
                    // Setting false first makes the bound value really change, so handlers of
                    // HasTooltip are notified even though it was already true.
                    TooltipEffect.SetHasTooltip(item, false);
                    TooltipEffect.SetHasTooltip(item, true);
                }
            }
        }
    }
}
