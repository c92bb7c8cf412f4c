/*
 * Code-behind for a XAML page that re-applies the tooltip flag across nested StackLayouts when
 * tapped, and forwards its appearing and disappearing events to a view model that implements the
 * handler interfaces.
 */
using System;
using ralnelia.Effects;
using ralnelia.ViewModels;
using ralnelia.ViewModels.Base;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ralnelia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PersonProfileStylePage : ContentPage
    {
        public PersonProfileStylePage()
        {
            InitializeComponent();
        }
        void Handle_Tapped(object sender, EventArgs e)
        {
            SetTooltip(mainLayout);
        }

        void SetTooltip(StackLayout stackLayout)
        {
            // Recursion follows only StackLayout children, so a tooltip view placed in any other
            // kind of layout is never reached.
            foreach (var child in stackLayout.Children)
            {
                if (child is StackLayout)
                {
                    SetTooltip((StackLayout)child);
                }
                else if (TooltipEffect.GetHasTooltip(child))
                {
                    // Setting false then true gives two real value changes; assigning true to a
                    // flag that is already true would change nothing.
                    TooltipEffect.SetHasTooltip(child, false);
                    TooltipEffect.SetHasTooltip(child, true);
                }
            }
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // Without an IHandleViewAppearing binding context, nothing beyond the base behavior
            // runs.
            if (BindingContext is IHandleViewAppearing viewModel)
            {
                await viewModel.OnViewAppearingAsync(this);
            }
        }

        protected override async void OnDisappearing()
        {
            base.OnDisappearing();

            if (BindingContext is IHandleViewDisappearing viewModel)
            {
                await viewModel.OnViewDisappearingAsync(this);
            }
        }

    }
}
