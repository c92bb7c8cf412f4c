/*
 * Shows the highlights page and initializes its page model each time the page appears. On a tap,
 * it walks the StackLayouts under mainLayout and resets the tooltip flag on every view that has
 * the flag set.
 */
using ralnelia.Effects;
using ralnelia.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ralnelia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HighlightsPage : ContentPage
    {
        public HighlightsPage()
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
            
            // The cast throws if BindingContext is not a HighlightsPageModel, and InitializeAsync
            // receives null as its argument.
            await ((HighlightsPageModel)BindingContext).InitializeAsync(null);
        }

        #region Tooltip

        void SetTooltip(StackLayout stackLayout)
        {
            foreach (var child in stackLayout.Children)
            {
                // A nested StackLayout is searched for tooltips but is never checked itself.
                if (child is StackLayout)
                {
                    SetTooltip(child as StackLayout);
                    continue;
                }
                
                if (! child.GetHasTooltip())
                    continue;
                
                // Setting the flag to false and then to true changes it twice, instead of setting
                // it to the value it already holds.
                child.SetHasTooltip(false);
                child.SetHasTooltip(true);
            }   
        }
        #endregion
    }
}
