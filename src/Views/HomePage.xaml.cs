/*
 * Hosts five tabbed child views, styles the tab bar and keeps the page title in step with the
 * selected tab. Each appearance re-registers a message handler that switches tabs. It then awaits
 * the child view models' initialization one after another, and a settings flag decides whether the
 * first three load again.
 */
using System;
using ralnelia.Services.Settings;
using ralnelia.ViewModels;
using ralnelia.ViewModels.Base;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;

namespace ralnelia.Views
{
	public partial class HomePage
	{
		private readonly ISettingsService _settingsService;
		public HomePage()
		{
			_settingsService = ViewModelLocator.Resolve<ISettingsService>();
			NavigationPage.SetBackButtonTitle(this, "");
			InitializeComponent();
			On<Xamarin.Forms.PlatformConfiguration.Android>().SetToolbarPlacement(ToolbarPlacement.Bottom);
			BarBackgroundColor = Color.FromHex("#19497d");
			BarTextColor = Color.FromHex("#ffffff");
			SelectedTabColor = Color.FromHex("#3f8ad9");
			UnselectedTabColor = Color.FromHex("#f1f1f1");
			CurrentPageChanged += CurrentPageHasChanged;
			// This title shows until the first tab change sets it from the selected view.
			Title = "Updates";
		}

		protected override async void OnAppearing()
		{
			base.OnAppearing();

			// Messages from HomePageModel carry a tab index; an index with no matching case leaves
			// the current tab unchanged. The subscription of an earlier appearance is replaced.
			MessagingCenter.Unsubscribe<HomePageModel, int>(this, "ChangeTab");
			MessagingCenter.Subscribe<HomePageModel, int>(this, "ChangeTab",
			(sender, arg) =>
			{
				switch (arg)
				{
					case 0:
						CurrentPage = UpdateView;
						break;
					case 1:
						CurrentPage = ProfileView;
						break;
					case 2:
						CurrentPage = RewardView;
						break;
					case 3:
						CurrentPage = MateView;
						break;
					case 4:
						CurrentPage = HighlightsView;
						break;
				}
			});

			// The flag lives in the settings service, not on this page. The mate, update and
			// highlights models load only while it is false, and once it is set they are skipped
			// on later appearances. The profile and reward models reload on every appearance.
			if (!_settingsService.UpdateLoaded)
			{
				await ((MatePageModel)MateView.BindingContext).InitializeAsync(null);
				await ((UpdatePageModel)UpdateView.BindingContext).InitializeAsync(null);
				await ((HighlightsPageModel)HighlightsView.BindingContext).InitializeAsync(null);
				_settingsService.UpdateLoaded = true;
			}
			await ((ProfilePageModel)ProfileView.BindingContext).InitializeAsync(null);
			await ((RewardPageModel)RewardView.BindingContext).InitializeAsync(null);
		}

		/// <summary>
		/// The title follows the type of the selected tab's binding context. A context that matches
		/// none of these types keeps the previous title.
		/// </summary>
		protected void CurrentPageHasChanged(object sender, EventArgs e)
		{
			if (CurrentPage.BindingContext is UpdatePageModel)
			{
				Title = "Updates";
			}
			else if (CurrentPage.BindingContext is ProfilePageModel)
			{
				Title = "Profile";
			}
			else if (CurrentPage.BindingContext is MatePageModel)
			{
				Title = "tmBallers";
			}
			else if (CurrentPage.BindingContext is HighlightsPageModel)
			{
				Title = "Highlights";
			}
			else if (CurrentPage.BindingContext is RewardPageModel)
			{
				Title = "Points & Rewards";
			}
		}
	}
}
