/*
 * Holds the video address for the player page. InitializeAsync copies string navigation data into
 * VideoSourceUrl, both properties raise change notifications for bound views, and the appearing
 * and disappearing hooks complete at once.
 */
using System.Threading.Tasks;
using Rg.Plugins.Popup.Services;
using ralnelia.VideoLibrary;
using ralnelia.ViewModels.Base;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ralnelia.ViewModels
{
	public class VideoPlayerPageModel : BaseViewModel, IHandleViewAppearing, IHandleViewDisappearing
	{
		private VideoSource videoUrl;
		public VideoSource VideoUrl
		{
			get
			{
				return videoUrl;
			}
			set
			{
				videoUrl = value; OnPropertyChanged("VideoUrl");
				OnPropertyChanged("VideoUrl");
			}
		}

		private string _videoSourceUrl;
		public string VideoSourceUrl
		{
			get
			{
				return _videoSourceUrl;
			}
			set { _videoSourceUrl = value; OnPropertyChanged("VideoSourceUrl"); OnPropertyChanged("VideoSourceUrl"); }
		}


		public override Task InitializeAsync(object navigationData)
		{

			// Navigation data that is not a string, including null, leaves VideoSourceUrl
			// unchanged.
			if (navigationData is string s)
			{
				VideoSourceUrl = s;

			}
			return Task.FromResult(true);
		}

		public Task OnViewAppearingAsync(VisualElement view)
		{
			return Task.FromResult(true);
		}

		public Task OnViewDisappearingAsync(VisualElement view)
		{
			return Task.FromResult(true);
		}
	}
}
