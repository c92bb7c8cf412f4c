/*
 * Code-behind for a XAML page that, each time it appears, hands itself to a view model
 * implementing IHandleViewAppearing.
 */
using System;
using ralnelia.Effects;
using ralnelia.ViewModels.Base;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ralnelia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UpdateMatePage : ContentPage
    {
        public UpdateMatePage()
        {
            InitializeComponent();
        }


        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // A null or non-implementing binding context simply skips the call.
            if (BindingContext is IHandleViewAppearing viewModel)
            {
                await viewModel.OnViewAppearingAsync(this);
            }
        }
    }
}
