/*
 * Code-behind for a XAML page that passes its appearing and disappearing events on to its binding
 * context, but only when that view model implements the matching handler interface.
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
    public partial class MenuPage : ContentPage
    {
        public MenuPage()
        {
            InitializeComponent();
        }


        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // A null binding context, or one without the interface, skips the call, so the page
            // still shows without a view model.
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
