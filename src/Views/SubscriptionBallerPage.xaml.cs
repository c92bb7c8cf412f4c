/*
 * Code-behind for a XAML page that initializes its view model on each appearance and, on a tap,
 * re-applies the tooltip flag across nested StackLayouts.
 */
using System;
using ralnelia.Effects;
using ralnelia.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ralnelia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SubscriptionBallerPage : ContentPage
    {
        public SubscriptionBallerPage()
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
            // The binding context must already be a SubscriptionBallerPageModel; any other value,
            // or null, makes this cast throw.
            await ((SubscriptionBallerPageModel)BindingContext).InitializeAsync(null);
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
                    // Both assignments are real changes because the flag goes false before true;
                    // setting true alone on a true flag would change nothing.
                    TooltipEffect.SetHasTooltip(child, false);
                    TooltipEffect.SetHasTooltip(child, true);
                }
            }
        }
    }
}
