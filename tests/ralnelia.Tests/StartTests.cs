using System.Collections.Generic;
using Rg.Plugins.Popup.Services;
using ralnelia.Services.Settings;
using ralnelia.ViewModels.Base;
using ralnelia.Views.PopupMenu;
using Xunit;

namespace ralnelia.Tests
{
    [Collection("app")]
    public class StartTests
    {
        readonly Backend _backend;

        public StartTests(Backend backend)
        {
            _backend = backend;
        }

        [Fact]
        public void SplashShowsTheLoaderReadsTheServerSettingsAndOpensLogin()
        {
            var popups = new List<string>();
            void Record() => popups.Add(string.Join(",", PopupNavigation.Instance.PopupStack));
            PopupNavigation.Changed += Record;
            try
            {
                using var phone = _backend.NewPhone();

                Assert.Contains(popups, stack => stack.Contains(nameof(MainLoader)));
                Assert.Equal("1.0.0", ViewModelLocator.Resolve<ISettingsService>().ServerVersionNo);
                Assert.StartsWith("page: LoginPage", phone.Screen());
                Assert.Empty(PopupNavigation.Instance.PopupStack);
                Assert.Empty(phone.Errors);
            }
            finally
            {
                PopupNavigation.Changed -= Record;
            }
        }
    
        [Fact]
        public void APlayerSignedInThroughTheLoginPageSeesTheUpdates()
        {
            using var phone = _backend.SignedIn(_backend.NewPlayer("Ann"));

            var screen = phone.Screen();
            Assert.Contains("MainPage", screen);
            Assert.Contains("title: Updates", screen);
        }
    }
}
