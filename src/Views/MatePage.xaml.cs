/*
 * Forwards the page's appearance to its binding context. When the context implements
 * IHandleViewAppearing, OnViewAppearingAsync is awaited with this page as its argument, and any
 * other context is ignored.
 */
using ralnelia.Models;
using ralnelia.ViewModels;
using ralnelia.ViewModels.Base;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ralnelia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MatePage : ContentPage
    {
        public MatePage()
        {
            InitializeComponent();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            if (BindingContext is IHandleViewAppearing viewAppearingAware)
            {
                await viewAppearingAware.OnViewAppearingAsync(this);
            }
        }
    }
}
