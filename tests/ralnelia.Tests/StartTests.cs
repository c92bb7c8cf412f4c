/*
 * Xunit tests for the account flows, from the splash and update offer through sign in, sign up,
 * forgot password and registration to the side menu and sign-out. They use the shared Backend
 * fixture, and the constructor grants StorageRead so that no phone meets the profile's storage
 * prompt. Settings are resolved through ViewModelLocator to check tokens, user ids and flags after
 * each flow. Run sends commands in order and returns the last screen; SignIn and SignUp build on
 * it, and Below reads the validation line under an entry. Some tests set static values such as
 * CrossLatestVersion.StoreVersion and restore them in finally.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using Com.OneSignal;
using Host;
using MonkeyCache.FileStore;
using Plugin.LatestVersion;
using Rg.Plugins.Popup.Services;
using ralnelia.Services.Settings;
using ralnelia.ViewModels.Base;
using ralnelia.Views.PopupMenu;
using Xamarin.Essentials;
using Xunit;

namespace ralnelia.Tests
{
    /// <summary>
    /// The account jobs: start, sign in, sign up, forgot password, complete registration, side menu.
    /// </summary>
    [Collection("app")]
    public class StartTests
    {
        readonly Backend _backend;

        public StartTests(Backend backend)
        {
            _backend = backend;
            // The profile asks for it on load; granted, no prompt is left for the next phone.
            Permissions.Granted.Add(nameof(Permissions.StorageRead));
        }

        /// <summary>
        /// Resolved on every access rather than cached in a field.
        /// </summary>
        static ISettingsService Settings => ViewModelLocator.Resolve<ISettingsService>();

        static string NewEmail() => "new-" + Guid.NewGuid().ToString("N").Substring(0, 8) + "@example.com";

        /// <summary>Runs the lines one by one and answers the last screen.</summary>
        static string Run(Phone phone, params string[] commands)
        {
            // Stays null when no commands are given.
            string screen = null;
            foreach (var command in commands)
            {
                screen = phone.Send(command);
            }
            return screen;
        }

        static string SignIn(Phone phone, string email, string password)
        {
            return Run(phone, $"type \"Email address\" {email}", $"type Password {password}", "tap \"Sign In\"");
        }

        static string SignUp(Phone phone, string email)
        {
            // The same password goes in both fields, so registration passes the mismatch check.
            return Run(phone, "tap \"Sign Up\"", $"type \"Email address\" {email}", "type Password secret1", "type \"Confirm password\" secret1", "tap Register");
        }

        /// <summary>The line under the entry with that placeholder.</summary>
        static string Below(string screen, string placeholder)
        {
            var lines = screen.Split('\n').Select(l => l.Trim()).ToList();
            return lines[lines.FindIndex(l => l.Contains($"entry \"{placeholder}\"")) + 1];
        }

        [Fact]
        public void SplashShowsTheLoaderReadsTheServerSettingsAndOpensLogin()
        {
            Phone phone = null;
            // The phone is assigned inside the lambda so the popups seen during start-up are
            // recorded.
            var popups = Backend.Popups(() => phone = _backend.NewPhone());
            using (phone)
            {
                Assert.Contains(popups, stack => stack.Contains(nameof(MainLoader)));
                // This version comes from the server settings read during start.
                Assert.Equal("1.0.0", Settings.ServerVersionNo);
                Assert.StartsWith("page: LoginPage", phone.Screen());
                Assert.Empty(PopupNavigation.Instance.PopupStack);
                Assert.Empty(phone.Errors);
            }
        }

        [Theory]
        [InlineData("Yes", "page: ExtendedSplashPage", 1)]
        [InlineData("No", "page: LoginPage", 0)]
        public void ANewerVersionInTheStoreIsOffered(string answer, string page, int storeOpened)
        {
            var opened = 0;
            void Open() => opened++;
            // A newer store version makes the start offer an update, and opened counts the Changed
            // events.
            CrossLatestVersion.StoreVersion = "9.0.0";
            CrossLatestVersion.Changed += Open;
            try
            {
                using var phone = _backend.NewPhone();
                Assert.Contains("dialog confirm \"New Version\"", phone.Screen());

                Assert.StartsWith(page, phone.Send("answer " + answer));
                Assert.Equal(storeOpened, opened);
            }
            finally
            {
                CrossLatestVersion.Changed -= Open;
                // Cleared so later phones see no newer version.
                CrossLatestVersion.StoreVersion = null;
            }
        }

        [Theory]
        [InlineData(true, "page: MainPage > HomePage > UpdatePage")]
        [InlineData(false, "page: MainPage > RegistrationAfterPage")]
        public void AfterARestartAStoredTokenOpensMainPageAndProfilePageSendsAnIncompletePersonToRegistration(bool complete, string page)
        {
            // Both phones share this data folder, so the second start sees what the first one
            // stored.
            var folder = Guid.NewGuid().ToString("N");
            using (var phone = _backend.NewPhone(folder))
            {
                if (complete)
                {
                    SignIn(phone, _backend.NewPlayer("Cal"), "secret1");
                }
                else
                {
                    // A fresh sign-up has no names or level yet, so it counts as incomplete.
                    SignUp(phone, NewEmail());
                }
            }

            using var again = _backend.NewPhone(folder);
            Assert.StartsWith(page, again.Screen());
        }

        [Fact]
        public void APlayerSignedInThroughTheLoginPageSeesTheUpdates()
        {
            var email = _backend.NewPlayer("Ann");
            using var phone = _backend.SignedIn(email);

            var screen = phone.Screen();
            Assert.Contains("page: MainPage > HomePage > UpdatePage", screen);
            Assert.Contains("title: Updates", screen);
            Assert.Equal(email, Settings.UserName);
            Assert.NotEmpty(Settings.AuthAccessToken);
            Assert.NotEmpty(Settings.UserId);
            // Signing in sets the user id as the push service's external id.
            Assert.Equal(Settings.UserId, OneSignal.Current.ExternalUserId);
        }

        [Theory]
        [InlineData("Email address", "ann", "Must be a valid email address")]
        [InlineData("Email address", "", "Email is required")]
        [InlineData("Password", "", "Password is required")]
        public void SignInShowsEachMessageUnderItsFieldAndSendsNothing(string field, string typed, string message)
        {
            using var phone = _backend.NewPhone();

            // The field is typed "x" first and then the tested value, so it changes even when the
            // tested value is empty.
            var screen = Run(phone, $"type \"{field}\" x{typed}", $"type \"{field}\" {typed}");
            // The message is on the line right below the field's entry.
            Assert.EndsWith($"label \"{message}\"", Below(screen, field));
            Assert.DoesNotContain("dialog", phone.Send("tap \"Sign In\""));
            // No token is stored when validation fails.
            Assert.Empty(Settings.AuthAccessToken);
        }

        /// <summary>Each form refused: the server's message, or the mismatch; {email} is a registered player's.</summary>
        [Theory]
        [InlineData("type \"Email address\" {email}; type Password wrong12; tap \"Sign In\"", "\"Sign in\": The email or password is not correct.")]
        [InlineData("tap \"Sign Up\"; type \"Email address\" {email}; type Password secret1; type \"Confirm password\" secret1; tap Register",
            "\"Sign up\": This email is already registered. Please sign in.")]
        [InlineData("tap \"Sign Up\"; type \"Email address\" {email}; type Password secret1; type \"Confirm password\" secret2; tap Register",
            "\"Sign up\": Passwords do not match")]
        [InlineData("tap \"Forgot password?\"; type \"Email address\" nobody-{email}; type \"New password\" secret1; type \"Confirm password\" secret1; tap Submit",
            "\"Forgot password\": No account uses this email.")]
        public void ARefusedFormShowsWhyAndStaysOnItsPage(string commands, string alert)
        {
            var email = _backend.NewPlayer("Dee");
            using var phone = _backend.NewPhone();

            // {email} is filled in, then the text is split on "; " into separate commands.
            var screen = Run(phone, commands.Replace("{email}", email).Split("; "));
            Assert.Contains("dialog alert " + alert, screen);
            // The page line from before OK is still present after the alert closes.
            Assert.Contains(screen.Split('\n').First(l => l.StartsWith("page: ")), phone.Send("answer OK"));
            Assert.Empty(Settings.AuthAccessToken);
            Assert.False(Backend.Busy(phone));
        }

        [Fact]
        public void SigningUpSignsInAndOpensRegistrationAfterPage()
        {
            using var phone = _backend.NewPhone();

            Assert.Contains("\npage: RegistrationAfterPage", SignUp(phone, NewEmail()));
            Assert.NotEmpty(Settings.AuthAccessToken);
            Assert.Equal(Settings.UserId, OneSignal.Current.ExternalUserId);
        }

        [Fact]
        public void ForgotPasswordWritesALinkThatSetsTheNewPassword()
        {
            var email = _backend.NewPlayer("Eve");
            using var phone = _backend.NewPhone();

            var screen = Run(phone, "tap \"Forgot password?\"", $"type \"Email address\" {email}", "type \"New password\" secret9",
                "type \"Confirm password\" secret9", "tap Submit");
            Assert.Contains("dialog alert \"Forgot password\": Please check your email", screen);
            Assert.StartsWith("page: LoginPage", phone.Send("answer OK"));
            string link = null;
            // Polls the backend's output for up to 5000 ms for the latest line that names the
            // email.
            Assert.True(SpinWait.SpinUntil(() => (link = _backend.Output.LastOrDefault(l => l?.Contains(email) == true)) != null, 5000));
            using (var client = new HttpClient())
            {
                // The link starts at "http"; opening it resets the password.
                Assert.Contains("has been reset", client.GetStringAsync(link.Substring(link.IndexOf("http"))).Result);
            }

            // The old password no longer signs in.
            Assert.Contains("not correct", SignIn(phone, email, "secret1"));
            phone.Send("answer OK");
            Assert.Contains("\npage: MainPage", SignIn(phone, email, "secret9"));
        }

        [Fact]
        public void RegistrationAfterPageNeedsNamesAndAPlayingLevelThenSavesAndOpensMainPage()
        {
            using var phone = _backend.NewPhone();
            var screen = SignUp(phone, NewEmail());
            // New accounts start with empty level and mentor pickers.
            Assert.Contains("picker \"Playing level\" = \"\" choices: Recreational | High School | College", screen);
            Assert.Contains("picker \"Mentor type\" = \"\" choices: Not applicable | Coach", screen);

            screen = phone.Send("tap Save");
            Assert.EndsWith("label \"First name is required\"", Below(screen, "First name"));
            Assert.EndsWith("label \"Last name is required\"", Below(screen, "Last name"));
            screen = Run(phone, "type \"First name\" Fay", "type \"Last name\" Baller", "tap Save");
            // The names pass, but a missing playing level stops the save with an alert.
            Assert.Contains("dialog alert \"Registration\": Please select playing level", screen);

            Run(phone, "answer OK", "pick \"Playing level\" College");
            screen = phone.Send("tap Save");
            // The check popup appears and then the main page opens.
            Assert.Contains("popup shown: CheckPopup\npage: MainPage > HomePage", screen);
        }

        [Fact]
        public void TheSideMenuNamesThePlayerGivesFeedbackAndSignsOut()
        {
            using var phone = _backend.SignedIn(_backend.NewPlayer("Gus"));
            // A cache entry, a card file and a loaded flag are seeded, so sign-out can be shown to
            // clear each one.
            Barrel.Current.Add("left", "over", TimeSpan.FromHours(1));
            var card = System.IO.Path.Combine(FileSystem.CacheDirectory, "ralneliaCard.png");
            System.IO.File.WriteAllText(card, "Gus's card");
            Settings.UpdateLoaded = true;

            var screen = phone.Send("menu");
            Assert.Contains("label \"Gus Tester\"", screen);
            Assert.Contains("label \"v 1.0.0\"", screen);
            // Row 1 opens the feedback page in the browser.
            Assert.Contains("browser: http://appsite.example/page/feedback", phone.Send("row 1"));

            phone.Send("menu");
            // Row 2 signs out and returns to the login page.
            Assert.StartsWith("page: LoginPage", phone.Send("row 2"));
            Assert.False(Barrel.Current.Exists("left"));
            Assert.False(System.IO.File.Exists(card));
            Assert.Empty(Settings.AuthAccessToken);
            Assert.False(Settings.UpdateLoaded);
            Assert.Null(OneSignal.Current.ExternalUserId);
        }

        [Theory]
        [InlineData("type \"Email address\" {email}; type Password secret1; tap \"Sign In\"", "LoginPage")]
        [InlineData("tap \"Forgot password?\"; type \"Email address\" {email}; type \"New password\" secret1; type \"Confirm password\" secret1; tap Submit", "ForgotPasswordPage")]
        public void ARequestThatCannotReachTheServerShowsNetworkErrorPopupForASecond(string commands, string page)
        {
            using var phone = _backend.NewPhone();
            // Every request below runs while the server cannot be reached.
            _backend.Unreachable(() =>
            {
                var screen = Run(phone, commands.Replace("{email}", NewEmail()).Split("; "));

                // The network error popup was shown and is gone again, since the stack is empty.
                Assert.Contains("popup shown: NetworkErrorPopup\n", screen);
                Assert.Contains("\npage: " + page, screen);
                Assert.Empty(PopupNavigation.Instance.PopupStack);
                Assert.Empty(phone.Errors);
            });
        }

        [Fact]
        public void AStartThatCannotReachTheServerOpensTheLoginPage()
        {
            _backend.Unreachable(() =>
            {
                // A phone started directly with a new data folder, so no stored token applies.
                using var phone = Phone.Start(new PhoneSettings { Api = GlobalSetting.Instance.BaseEndpoint, Data = System.IO.Directory.CreateTempSubdirectory("ralnelia-phone").FullName });

                Assert.StartsWith("page: LoginPage", phone.Screen());
                Assert.Empty(PopupNavigation.Instance.PopupStack);
            });
        }
    }
}
