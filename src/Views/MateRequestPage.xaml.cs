/*
 * Each time the page appears, its binding context is cast to MateRequestPageModel and that model's
 * initialisation is awaited with no argument.
 */
using System;
using Rg.Plugins.Popup.Extensions;
using ralnelia.ViewModels;
using Xamarin.Forms;

namespace ralnelia.Views
{
    public partial class MateRequestPage : ContentPage
    {
        public MateRequestPage() : base()
        {
            NavigationPage.SetBackButtonTitle(this, "");
            InitializeComponent();
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();
            // A binding context of any other type makes this cast throw.
            await ((MateRequestPageModel)BindingContext).InitializeAsync(null);
        }
    }
}
