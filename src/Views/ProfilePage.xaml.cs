/*
 * A tap re-triggers tooltips by walking mainLayout and toggling each flagged view's HasTooltip off
 * and on. Appearing and disappearing are forwarded to the binding context, passing the page, when
 * it implements the matching handler interface.
 */
using System;
using ralnelia.ViewModels.Base;
using ralnelia.Effects;
using Xamarin.Forms;

namespace ralnelia.Views
{
    public partial class ProfilePage : ContentPage
    {
        public ProfilePage() : base()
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
            foreach (View item in stackLayout.Children)
            {
                if (item is StackLayout sl)
                {
                    SetTooltip(sl);
                }
                else if (TooltipEffect.GetHasTooltip(item))
                {
                    // The toggle through false makes the value change, so HasTooltip listeners are
                    // notified again.
                    TooltipEffect.SetHasTooltip(item, false);
                    TooltipEffect.SetHasTooltip(item, true);
                }
            }
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // The type test skips the call when the context lacks the interface, so such a page
            // raises no error here.
            if (BindingContext is IHandleViewAppearing v)
                await v.OnViewAppearingAsync(this);
        }

        protected override async void OnDisappearing()
        {
            base.OnDisappearing();
            // The base handler runs first, then the context's disappearing hook is awaited.
            if (BindingContext is IHandleViewDisappearing v)
                await v.OnViewDisappearingAsync(this);
        }
    }
}
