/*
 * Xunit tests for notifications and their popup, the More menu and the marketplace, the baller
 * survey, the tooltip effect, and two Android renderers. Phone tests use the shared Backend
 * fixture and Open, which signs the player in and grants storage. The survey test reads the
 * backend's JSON store file directly. The tooltip test listens to the static TooltipEffect.Changed
 * event and removes its handler in finally. The renderer tests need no phone: Render finds the
 * renderer type from the assembly's ExportRenderer attributes and creates it the way Forms would.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using Host;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ralnelia.Effects;
using ralnelia.Renderer;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;
using Color = Android.Graphics.Color;

namespace ralnelia.Tests
{
    /// <summary>
    /// Notifications, More, the marketplace and its survey, rewards, tooltips and the Android renderers.
    /// </summary>
    [Collection("app")]
    public class RestTests
    {
        readonly Backend _backend;

        public RestTests(Backend backend)
        {
            _backend = backend;
        }

        [Fact]
        public void APushedNotificationIsListedNewestFirstAndOpensTheSendersProfile()
        {
            var bob = _backend.NewPlayer("Bob");
            // Only Bob's id is needed, so the client is disposed right away.
            _backend.As(bob, out var bobId).Dispose();
            using var phone = Open(_backend.NewPlayer("Ann"));
            // Push fields are separated by "|": title, body, then the sender's id.
            phone.Send("push Follower|Bob follows you|" + bobId);
            phone.Send("push Hello|Welcome");

            // The later "Hello" push is row 1 with "Welcome" on the line below it, and "Follower"
            // is row 2.
            Assert.Matches("row 1:\\s+\\[\\d+\\] label \"Hello\"[^\\n]*\\n[^\\n]*\"Welcome\"[\\s\\S]*row 2:\\s+\\[\\d+\\] label \"Follower\"", phone.Send("toolbar Notifications"));
            var screen = phone.Send("row 2");
            Assert.Contains("popup: NotificationPopup", screen);
            Assert.Contains("label \"Bob follows you\"", screen);
            // The id from the push opens that sender's profile, and the popup closes.
            screen = phone.Send("tap \"View Profile\"");
            Assert.Contains("page: MainPage > MateProfilePage", screen);
            Assert.Contains("label \"Bob Tester\"", screen);
            Assert.DoesNotContain("popup:", screen);
            Assert.Empty(phone.Errors);
        }

        [Theory]
        [InlineData("close")]
        [InlineData("outside")]
        public void TheCloseButtonAndATapBesideThePopupCloseIt(string how)
        {
            using var phone = Open(_backend.NewPlayer("Cal"));
            phone.Send("push Hi|There");
            phone.Send("toolbar Notifications");
            var screen = phone.Send("row 1");

            // "close" taps the numbered close image; "outside" taps beside the popup.
            screen = phone.Send(how == "close" ? "tap " + Number(screen, "image close.png") : how);
            Assert.StartsWith("page: MainPage > NotificationsPage", screen);
            Assert.DoesNotContain("popup:", screen);
            Assert.Empty(PopupNavigation.Instance.PopupStack);
            Assert.Empty(phone.Errors);
        }

        [Fact]
        public void MoreOpensRatingsAndTheMarketplaceWithTheirMenusAndTheSubscriptionPages()
        {
            using var phone = Open(_backend.NewPlayer("Dan"));
            // Ratings is row 1 and Marketplace is row 2, which the row commands below rely on.
            Assert.Matches("label \"Ratings\"[\\s\\S]*label \"Marketplace\"", phone.Send("toolbar More"));
            Assert.StartsWith("page: MainPage > RatingPage", phone.Send("row 1"));
            Assert.Contains("menu: open", phone.Send("toolbar Menu"));
            phone.Send("menu");
            phone.Send("back");
            Assert.StartsWith("page: MainPage > StorePage", phone.Send("row 2"));
            Assert.Contains("menu: open", phone.Send("toolbar Menu"));
            phone.Send("menu");
            Assert.StartsWith("page: MainPage > SubscriptionBallerPage", phone.Send("tap \"Baller subscription\""));
            phone.Send("back");
            Assert.Contains("label \"Player subscriptions are coming soon.\"", phone.Send("tap \"Player subscription\""));
            phone.Send("back");
            // These back steps leave the marketplace and More pages before the tab switch.
            phone.Send("back");
            phone.Send("back");
            Assert.Contains("label \"Points & Rewards\"", phone.Send("tab Rewards"));
            Assert.Empty(phone.Errors);
        }

        [Theory]
        [InlineData("12.50", true)]
        [InlineData(null, false)]
        [InlineData("12a", false)]
        public void TheBallerSurveyStoresANumberAndRefusesAnythingElse(string amount, bool stored)
        {
            var me = _backend.NewPlayer("Eve");
            // The user id filters this player's rows in the store file.
            _backend.As(me, out var userId).Dispose();
            using var phone = Open(me);
            phone.Send("toolbar More");
            phone.Send("row 2");
            phone.Send("tap \"Baller subscription\"");
            // A null amount means the field is never typed in.
            if (amount != null)
            {
                phone.Send("type Amount " + amount);
            }

            var screen = "";
            var popups = Backend.Popups(() => screen = phone.Send("tap Submit"));
            // Each of this player's surveys becomes "type response", e.g. "SUBSCRIPTIONBALLERCOST
            // 12.50".
            var surveys = JObject.Parse(File.ReadAllText(_backend.Store))["Surveys"].Where(s => (string)s["AspNetUserId"] == userId)
                .Select(s => s["SurveyType"] + " " + s["SurveyResponse"]);
            Assert.Equal(stored ? new[] { "SUBSCRIPTIONBALLERCOST " + amount } : new string[0], surveys);
            Assert.Equal(stored ? new[] { "MainLoader", "", "CheckPopup", "" } : new string[0], popups);
            // A missing or non-numeric amount shows the message and stores nothing.
            Assert.Equal(!stored, screen.Contains("label \"Please enter amount\""));
            Assert.Empty(phone.Errors);
        }

        [Theory]
        [InlineData("tab Highlights", "Add a video, a photo or a link to your highlights")]
        [InlineData("tab Profile|tap \"Balling Experience\"", "Add the teams, leagues and camps you played in")]
        [InlineData("tab Highlights|row 1", "What kind of highlight is this?|Up to 100 characters")]
        [InlineData("tab Profile|tap \"Playing Style\"", "The role you like to play on the court|The plays you like to run|How you like to play the game")]
        [InlineData("tab Profile|tap \"ralneLia Card\"", "Upload a new card image, or download or share your card")]
        [InlineData("tab Profile", "Pick a photo for your profile|Your current level of play|Choose one if you coach, train or mentor players|See, download and share your ralneLia card")]
        [InlineData("tab Rewards", "Post highlights and take on challenges to earn points")]
        [InlineData("toolbar More|row 2|tap \"Baller subscription\"", "The amount a month, in numbers only")]
        public void ATapOnAPageShowsItsTooltipsAgain(string path, string texts)
        {
            var me = _backend.NewPlayer("Fay");
            using (var client = _backend.As(me, out _))
            {
                // The highlight gives the Highlights list a row 1 for the "row 1" path.
                Backend.Post(client, "PersonHighlightUpSert", new { HighlightType = "Dunk", HighlightLink = "https://example.com/dunk", HighlightCaption = "Mine", MediaType = "UrlLink" });
            }
            using var phone = Open(me);
            var shown = new List<string>();
            // Every Changed event records the tooltip text shown at that moment.
            void Record() => shown.Add(TooltipEffect.Shown);
            TooltipEffect.Changed += Record;
            try
            {
                // The path is split on "|", each command is sent, and the last screen is kept.
                var screen = path.Split('|').Select(phone.Send).ToList().Last();
                // Opening a page alone shows no tooltip.
                Assert.Empty(shown);

                // Taps the first element listed as tappable or as the "Show tips" label.
                screen = phone.Send("tap " + Regex.Match(screen, "\\[(\\d+)\\] (tappable|label \"Show tips\")").Groups[1].Value);
                // The page's tooltips are shown in this order, one after another.
                Assert.Equal(texts.Split('|'), shown);
                Assert.Contains("tooltip: " + shown.Last(), screen);
                Assert.Empty(phone.Errors);
            }
            finally
            {
                // The event is static, so the handler must be removed even when an assertion
                // fails.
                TooltipEffect.Changed -= Record;
            }
        }

        [Fact]
        public void TheRenderersFormsFindsForTheirControlsSetTheirLook()
        {
            // A TransparentEntry gets a transparent background and a fixed text colour.
            var entry = Render<Entry>(typeof(TransparentEntry), new TransparentEntry());
            Assert.Equal(Color.Transparent, ((ColorDrawable)entry.Control.Background).Color);
            Assert.Equal(Color.Rgb(25, 73, 125), entry.Control.CurrentTextColor);

            // The picker renderer removes the control's background.
            var picker = Render<Picker>(typeof(Picker), new Picker());
            Assert.Null(picker.Control.Background);
            // Both the renderer and its control end with zero margins and zero padding.
            foreach (var view in new Android.Views.View[] { picker, picker.Control })
            {
                var margins = (ViewGroup.MarginLayoutParams)view.LayoutParameters;
                Assert.Equal((0, 0, 0, 0), (margins.LeftMargin, margins.TopMargin, margins.RightMargin, margins.BottomMargin));
                Assert.Equal((0, 0, 0, 0), (view.PaddingLeft, view.PaddingTop, view.PaddingRight, view.PaddingBottom));
            }
        }

        [Fact]
        public void ThePickerRendererSetsItsLookOnTheFirstElementOnly()
        {
            var picker = Render<Picker>(typeof(Picker), new Picker());
            var background = new ColorDrawable(Color.Rgb(1, 2, 3));
            // A custom look is set on the control before the element is replaced.
            picker.Control.Background = background;
            picker.Control.SetPadding(4, 4, 4, 4);

            // A second element keeps that look, so the renderer styles only the first one.
            picker.SetElement(new Picker());
            Assert.Same(background, picker.Control.Background);
            Assert.Equal(4, picker.Control.PaddingTop);
        }

        /// <summary>
        /// The renderer exported for the element type, created and given the element as Forms does.
        /// </summary>
        static ViewRenderer<T, EditText> Render<T>(Type elementType, T element)
            where T : Xamarin.Forms.View
        {
            // Single throws unless exactly one exported renderer handles the element type.
            var export = typeof(Droid.Renderer.TransparentEntryRenderer).Assembly.GetCustomAttributes<ExportRendererAttribute>().Single(e => e.Handler == elementType);
            // The cast requires the renderer's native control to be an EditText.
            var renderer = (ViewRenderer<T, EditText>)Activator.CreateInstance(export.Target, new Context());
            renderer.SetElement(element);
            return renderer;
        }

        /// <summary>A phone signed in as the player, with the storage permission granted.</summary>
        Phone Open(string email)
        {
            // Grant answers the storage prompt the profile asks on load.
            var phone = _backend.SignedIn(email);
            phone.Send("grant");
            return phone;
        }

        static string Number(string screen, string kind)
        {
            // Returns the element number of the first match, or an empty string when nothing
            // matches.
            return Regex.Match(screen, @"\[(\d+)\] " + Regex.Escape(kind)).Groups[1].Value;
        }
    }
}
