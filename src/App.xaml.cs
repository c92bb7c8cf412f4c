using System;
using System.Net.Http;
using Com.OneSignal;
using MonkeyCache.FileStore;
using ralnelia.Models;
using ralnelia.Services.Logging;
using ralnelia.Services.Navigation;
using ralnelia.Services.User;
using ralnelia.ViewModels;
using ralnelia.ViewModels.Base;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

[assembly: XamlCompilation(XamlCompilationOptions.Compile)]

namespace ralnelia
{
    public partial class App : Application
    {
        /// <summary>
        /// The app's OneSignal id.
        /// </summary>
        private const string OneSignalAppId = "5f0c1a6e-2b7d-4c39-9e41-7a8d3b6c2e10";

        public App()
        {
            InitializeComponent();

            Barrel.ApplicationId = "ralnelia";
            OneSignal.Current.StartInit(OneSignalAppId)
                .HandleNotificationReceived(OnNotificationReceived)
                .EndInit();

            Start();
        }

        /// <summary>
        /// Opens the splash page, which checks the version and then opens the login page or,
        /// with a stored token, the main page.
        /// </summary>
        private async void Start()
        {
            try
            {
                await ViewModelLocator.Resolve<INavigationService>().NavigateToAsync<ExtendedSplashPageModel>();
            }
            catch (HttpRequestException ex)
            {
                // The request service has shown NetworkErrorPopup.
                ViewModelLocator.Resolve<ILogService>().LogError(ex, "App-Start", "");
            }
        }

        /// <summary>
        /// Keeps every received notification for the notifications page; "UserId" in its data
        /// names the user it is about.
        /// </summary>
        private static void OnNotificationReceived(OSNotification notification)
        {
            var payload = notification.payload;
            object userId = null;
            payload.additionalData?.TryGetValue("UserId", out userId);
            ViewModelLocator.Resolve<IUserService>().AddNotificationMessage(new NotificationMessageItem
            {
                Title = payload.title,
                Message = payload.body,
                UserId = userId?.ToString(),
                ReceivedDate = DateTime.Now
            });
        }
    }
}
