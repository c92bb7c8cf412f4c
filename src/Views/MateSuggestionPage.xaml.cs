/*
 * Each time the page appears, its binding context is cast to MateSuggestionPageModel and that
 * model's initialisation is awaited with no argument.
 */
using System;
using Rg.Plugins.Popup.Extensions;
using ralnelia.ViewModels;
using Xamarin.Forms;

namespace ralnelia.Views
{
    public partial class MateSuggestionPage : ContentPage
    {
        public MateSuggestionPage() : base()
        {
            NavigationPage.SetBackButtonTitle(this, "");
            InitializeComponent();
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();
            // A binding context of any other type makes this cast throw.
            await ((MateSuggestionPageModel)BindingContext).InitializeAsync(null);
        }
    }
}
