/*
 * Code-behind for a XAML page that forwards each appearance to a view model implementing
 * IHandleViewAppearing.
 */
using System;
using ralnelia.Effects;
using ralnelia.ViewModels.Base;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ralnelia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UpdatePage : ContentPage
    {
        public UpdatePage()
        {
            InitializeComponent();
        }


        protected override async void OnAppearing()
        {
            base.OnAppearing();

            if (BindingContext is IHandleViewAppearing viewModel)
            {
                // Skipped when the binding context is null or lacks the interface.
                await viewModel.OnViewAppearingAsync(this);
            }
        }
    }
}
