/*
 * Tests the highlights feature end to end: seeding highlights through the back end's HTTP routes,
 * driving a signed-in phone by text commands, then checking both the returned screen text and what
 * the server stored. Each test makes its own players, so the highlights it finds are only the ones
 * it added. Open and OpenPopup bring a phone to a known starting screen. Call logs in for every
 * request and returns the raw reply. Checked and Progress hook into popup navigation and the
 * popup's view model, so they capture what happens while a command runs rather than only its final
 * screen.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.RegularExpressions;
using Host;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Octane.Xamarin.Forms.VideoPlayer;
using Octane.Xamarin.Forms.VideoPlayer.Constants;
using ralnelia.Services.Settings;
using ralnelia.ViewModels;
using ralnelia.ViewModels.Base;
using ralnelia.Views.PopupMenu;
using Rg.Plugins.Popup.Services;
using Xunit;

namespace ralnelia.Tests
{
    /// <summary>
    /// The highlights tab, adding a link, a photo or a video, the highlight page and the video player.
    /// </summary>
    [Collection("app")]
    public class HighlightsTests
    {
        /// <summary>
        /// The sheet choice that opens the link form; OpenPopup answers the sheet with it.
        /// </summary>
        const string LinkChoice = "Upload Link to a Post or Web Site";
        /// <summary>
        /// Injected by xUnit for the "app" collection; it creates players, signs phones in and
        /// exposes the API address used by Call.
        /// </summary>
        readonly Backend _backend;

        public HighlightsTests(Backend backend)
        {
            _backend = backend;
        }

        /// <summary>The paging arithmetic: 9 highlights in pages of 8, the newest first.</summary>
        [Fact]
        public void TheTabShowsEightAPageTheNextAtTheEndAndRefreshStartsAgain()
        {
            var me = _backend.NewPlayer("Ann");
            // Added first, so with newest-first ordering it should end up in the ninth and last
            // row.
            var oldest = Add(me, "UrlLink");
            for (var i = 0; i < 8; i++)
            {
                Add(me, "UrlLink");
            }
            using var phone = Open(me);

            // The first page holds 8 of the 9 highlights.
            Assert.Contains("list (8 rows)", phone.Send("tab Highlights"));
            Assert.Contains("list (9 rows)", phone.Send("more"));
            // A third page would be empty, so asking for more leaves the count at 9.
            var screen = phone.Send("more");
            Assert.Contains("list (9 rows)", screen);
            // The text after the "row 9:" marker must hold the oldest link, which puts it in the
            // last row.
            Assert.Contains(oldest, screen.Split("row 9:")[1]);
            // Added after the list has loaded, so only the refresh can bring it in.
            var newest = Add(me, "UrlLink");
            screen = phone.Send("refresh");
            Assert.Contains("list (8 rows)", screen);
            // Text before "row 2:" covers only row 1 and the header, so the newest link must be
            // first, and the refresh must have reset paging to 8 rows.
            Assert.Contains(newest, screen.Split("row 2:")[0]);
            Assert.Empty(phone.Errors);
        }

        [Fact]
        public void ALinkIsStoredWithACheckAndThePopupClosesWithItsButton()
        {
            var me = _backend.NewPlayer("Ann");
            var link = "https://example.com/" + Tag();
            using var phone = OpenPopup(me, LinkChoice);
            phone.Send("pick \"Highlight type\" Dunk");
            phone.Send($"type \"Link to a post\" {link}");
            // Typing the caption returns the screen, which gives the switch's number; toggling
            // that switch gives the agreement the form requires.
            phone.Send("toggle " + Number(phone.Send("type Caption My dunk"), "switch"));

            // The check popup has to appear at some point during submit, even if it is gone by the
            // time the command returns.
            Assert.True(Checked(() => phone.Send("tap Submit")));
            var stored = Highlights(me).Single();
            Assert.Equal($"UrlLink Dunk {link} My dunk", $"{stored["MediaType"]} {stored["HighlightType"]} {stored["HighlightLink"]} {stored["HighlightCaption"]}");
            Assert.DoesNotContain("popup:", Close(phone));
            Assert.Empty(phone.Errors);
        }

        /// <summary>
        /// Each row breaks exactly one rule, and caption is the caption's length in characters, so
        /// 0 gives an empty caption and 101 is one past the limit.
        /// </summary>
        [Theory]
        [InlineData(false, "Dunk", "https://example.com/a", 1, "Please confirm that you agree")]
        [InlineData(true, "Dunk", "", 1, "Highlight link is required")]
        [InlineData(true, "Dunk", "example.com", 1, "Highlight link must be a URL")]
        [InlineData(true, "Dunk", "https://example.com/a", 0, "Caption is required")]
        [InlineData(true, "Dunk", "https://example.com/a", 101, "Please shorten your caption to 100 characters")]
        [InlineData(true, "", "https://example.com/a", 1, "Please select challenge type")]
        public void EachLinkRuleShowsItsMessageAndNothingIsStored(bool agree, string type, string link, int caption, string shown)
        {
            var me = _backend.NewPlayer("Ann");
            using var phone = OpenPopup(me, LinkChoice);
            phone.Send($"type \"Link to a post\" {link}");
            var screen = phone.Send("type Caption " + new string('c', caption));
            // When agree is false the switch is left off, and "show" takes the place of the
            // toggle.
            phone.Send(agree ? "toggle " + Number(screen, "switch") : "show");
            // An empty type leaves the highlight type unpicked.
            phone.Send(type != "" ? "pick \"Highlight type\" " + type : "show");

            Assert.Contains(shown, phone.Send("tap Submit"));
            // Dismisses the validation alert before closing the popup.
            phone.Send("answer OK");
            Close(phone);
            // Whichever rule failed, the server must hold no highlight for the player.
            Assert.Empty(Highlights(me));
        }

        [Theory]
        [InlineData("Upload a Photo", "Image", ".jpg")]
        [InlineData("Upload a Video", "Video", ".mp4")]
        public void APickedFileIsUploadedUnderMyIdAndStoredByUrl(string choice, string mediaType, string extension)
        {
            var me = _backend.NewPlayer("Ann");
            // The person's user id is needed to predict the folder the upload lands in.
            var userId = (string)JObject.Parse(Call(me, "GetPerson"))["AspNetUserId"];
            var file = Temp(extension, 20);
            using var phone = OpenPopup(me, choice);
            Assert.Contains($"label \"{Path.GetFileName(file)}\"", phone.Send("file " + file));
            phone.Send("pick \"Highlight type\" Block");
            phone.Send("toggle " + Number(phone.Send("type Caption Mine"), "switch"));
            // Recording starts before submit so that every progress value set during the upload is
            // captured.
            var progress = Progress(phone);

            Assert.True(Checked(() => phone.Send("tap Submit")));
            // Distinct keeps the order values first appear in, so this checks both the steps and
            // their order.
            Assert.Equal(new[] { 0.4f, 0.97f, 1f }, progress.Distinct());
            var stored = Highlights(me).Single();
            Assert.Equal(mediaType, (string)stored["MediaType"]);
            // The folder is the user id with its dashes removed; for example an id "a1-b2" gives
            // "/highlightmedia/a1b2/" followed by the file name.
            Assert.EndsWith($"/highlightmedia/{userId.Replace("-", "")}/{Path.GetFileName(file)}", (string)stored["HighlightLink"]);
            using var client = new HttpClient();
            // Downloads the stored URL and compares it byte for byte with the picked file.
            Assert.Equal(File.ReadAllBytes(file), client.GetByteArrayAsync((string)stored["HighlightLink"]).Result);
            Close(phone);
            Assert.Empty(phone.Errors);
        }

        /// <summary>
        /// The server refuses a player without a profile (whom the app sends to registration, so
        /// the phone is handed such a player's token); Android's limit is 100,000,000 bytes.
        /// </summary>
        [Theory]
        [InlineData(0, "alert \"\": Please complete your profile")]
        [InlineData(100000001, "alert \"Shot clock violation!\"")]
        public void AVideoTheServerRefusesOrTooBigIsAlertedAndNotAdded(long size, string shown)
        {
            // A null choice leaves the sheet open so the token can be swapped before a choice is
            // made.
            using var phone = OpenPopup(_backend.NewPlayer("Ann"), null);
            if (size == 0)
            {
                // A fresh account that is registered but has no profile, which the server refuses.
                var bare = "bare-" + Tag() + "@example.com";
                Call(null, "RegisterUser", new { email = bare, password = "secret1" });
                var token = JObject.Parse(Call(null, "ValidateUser", new { userName = bare, password = "secret1" }))["Token"];
                // The token is set on the phone's loop so the app's settings are changed on its
                // own thread.
                phone.Loop.Invoke(() => ViewModelLocator.Resolve<ISettingsService>().AuthAccessToken = (string)token);
            }
            var screen = phone.Send("answer \"Upload a Video\"");

            // A too-big file is refused when picked, while the missing profile is already alerted
            // on choosing the video.
            Assert.Contains(shown, size > 0 ? phone.Send("file " + Temp(".mp4", size)) : screen);
            screen = phone.Send("answer OK");
            // After OK neither the popup nor the gallery may remain open.
            Assert.DoesNotContain("popup:", screen);
            Assert.DoesNotContain("gallery:", screen);
        }

        [Fact]
        public void TheHighlightPageSavesOpensTheLinkAndDeletes()
        {
            var me = _backend.NewPlayer("Ann");
            var link = Add(me, "UrlLink");
            using var phone = Open(me);
            phone.Send("tab Highlights");
            // Opening row 1 shows the seeded link in the editable entry.
            Assert.Contains($"entry \"Highlight link\" = \"{link}\"", phone.Send("row 1"));
            phone.Send("type Caption Better");

            // Save first asks which of the three actions to take.
            Assert.Contains("choices: Save | Open link | Cancel", phone.Send("tap Save"));
            Assert.True(Checked(() => phone.Send("answer Save")));
            // The edited caption has reached the server.
            Assert.Equal("Better", (string)Highlights(me).Single()["HighlightCaption"]);
            phone.Send("tap Save");
            // Save is tapped again to reach the same choices, this time opening the link in the
            // browser.
            Assert.Contains("browser: " + link, phone.Send("answer \"Open link\""));
            Assert.Contains("Would you like to delete this highlight?", phone.Send("tap Delete"));
            // After deleting, the app goes back to the highlights page.
            Assert.Contains("page: MainPage > HomePage > HighlightsPage", phone.Send("answer Delete"));
            Assert.Empty(Highlights(me));
            Assert.Empty(phone.Errors);
        }

        [Fact]
        public void APhotoHighlightShowsItAndItsChallengersAndBoostersOpenTheirMenus()
        {
            var me = _backend.NewPlayer("Ann");
            var mine = Add(me, "Image");
            // The highlight's server id is the challenge id that the other players accept and
            // boost.
            var id = (long)Highlights(me).Single()["Id"];
            // A unique name, so the follow at the end can be checked in the following list.
            var bob = "Bob" + Tag();
            // Bob answers with a link and Cal with a photo; the links are returned in that order,
            // so links[0] is Bob's and links[1] is Cal's.
            var links = new[] { ("UrlLink", _backend.NewPlayer(bob)), ("Image", _backend.NewPlayer("Cal")) }.Select(p =>
            {
                var link = "https://example.com/" + Tag();
                Call(p.Item2, "PersonAcceptChallenge", new { ChallengeId = id, MediaType = p.Item1, HighlightLink = link, HighlightCaption = "Me too" });
                Call(p.Item2, "PersonBoostChallenge", new { challengeId = id });
                return link;
            }).ToList();
            using var phone = Open(me);
            phone.Send("tab Highlights");
            var screen = phone.Send("row 1");
            // The owner's own photo is shown on the page.
            Assert.Contains("] image " + mine, screen);
            // Once others have accepted, the page shows no Delete button.
            Assert.DoesNotContain("button \"Delete\"", screen);

            Assert.Contains("choices: View Highlight | View Profile |", phone.Send("row 1"));
            Assert.Contains("browser: " + links[0], phone.Send("answer \"View Highlight\""));
            phone.Send("row 2");
            // Row 2 is Cal's photo, so it opens in the photo browser rather than the web browser.
            Assert.Contains("photo browser: " + links[1], phone.Send("answer \"View Highlight\""));
            // The second list on the saved screen (n = 1) is addressed by its number; its row 1
            // gives a different menu.
            Assert.Contains("choices: View Profile | Rate (coming soon) |", phone.Send($"row 1 in list {Number(screen, "list", 1)}"));
            phone.Send("answer Follow");
            // Bob's name in the following list shows that Follow in that menu reached the server.
            Assert.Contains(bob, Call(me, "GetPersonFollowing?pageSize=0&pageIndex=1"));
            Assert.Empty(phone.Errors);
        }

        [Fact]
        public void TheVideoPlayerPlaysIsBusyWhilePreparingAndPausesOnLeaving()
        {
            // A unique name, so the tmBallers search finds only this player.
            var name = "Vid" + Tag();
            var link = Add(_backend.NewPlayer(name), "Video");
            using var phone = Open(_backend.NewPlayer("Ann"));
            phone.Send("tab tmBallers");
            phone.Send($"type \"Search tmBallers\" {name}");
            phone.Send("tap Profile");
            phone.Send("tap Highlights");

            var screen = phone.Send("row 1");
            Assert.Contains("page: MainPage > VideoPlayerPage", screen);
            Assert.Contains($"video: {link} Playing", screen);
            Assert.DoesNotContain("Loading video...", screen);
            // The states are set directly on the player, and the loading label must show in every
            // state except Playing.
            foreach (var state in new[] { PlayerState.PlayerLoading, PlayerState.PreparingPlayer, PlayerState.Playing })
            {
                phone.Loop.Invoke(() => VideoPlayer.Current.SetState(state));
                Assert.Equal(state != PlayerState.Playing, phone.Screen().Contains("label \"Loading video...\""));
            }
            // Leaving the page must pause the video.
            Assert.Contains($"video: {link} Paused", phone.Send("back"));
            Assert.Empty(phone.Errors);
        }

        static string Tag()
        {
            // The first 8 hex digits of a new GUID, for example "3f9a0c1e", keep names and links
            // apart between tests.
            return Guid.NewGuid().ToString("N").Substring(0, 8);
        }

        static string Temp(string extension, long size)
        {
            var file = Path.Combine(Path.GetTempPath(), Tag() + extension);
            using (var stream = File.Create(file))
            {
                // SetLength sizes the file without writing content, so even the 100,000,001-byte
                // case is made quickly.
                stream.SetLength(size);
            }
            return file;
        }

        /// <summary>A phone signed in as the player, with the storage permission granted.</summary>
        Phone Open(string email)
        {
            var phone = _backend.SignedIn(email);
            // Grants the storage permission that picking files needs.
            phone.Send("grant");
            return phone;
        }

        /// <summary>The highlights tab, "Add Highlight" and a choice of its sheet (null: none yet).</summary>
        Phone OpenPopup(string email, string choice)
        {
            var phone = Open(email);
            phone.Send("tab Highlights");
            phone.Send("tap \"Add Highlight\"");
            // "show" only returns the screen, so the sheet stays open with nothing chosen.
            phone.Send(choice == null ? "show" : $"answer \"{choice}\"");
            return phone;
        }

        /// <summary>Taps the popup's close button (popups outlive a phone).</summary>
        static string Close(Phone phone)
        {
            // The close button is found by its number on the current screen, since closing the
            // phone alone does not remove the popup.
            return phone.Send("tap " + Number(phone.Screen(), "image close.png"));
        }

        /// <summary>The number of the n-th element of a kind on the screen.</summary>
        static string Number(string screen, string kind, int n = 0)
        {
            // Element numbers appear in brackets before the kind; for a screen line "[3] switch",
            // kind "switch" and n 0 give "3". Fewer than n + 1 matches throws.
            return Regex.Matches(screen, @"\[(\d+)\] " + kind)[n].Groups[1].Value;
        }

        /// <summary>Whether the check popup showed while the action ran.</summary>
        static bool Checked(Action action)
        {
            var shown = false;
            // Runs on every navigation change, so a check popup that opens and closes within the
            // action is still recorded.
            void Record() => shown |= PopupNavigation.Instance.PopupStack.OfType<CheckPopup>().Any();
            PopupNavigation.Changed += Record;
            action();
            // Unsubscribes so later tests' popups are not recorded here.
            PopupNavigation.Changed -= Record;
            return shown;
        }

        /// <summary>The open ChallengePopup's progress values as they are set.</summary>
        static List<float> Progress(Phone phone)
        {
            var values = new List<float>();
            // The topmost ChallengePopup's view model is read on the phone's loop.
            var model = phone.Loop.Invoke(() => (ChallengePopupViewModel)PopupNavigation.Instance.PopupStack.OfType<ChallengePopup>().Last().BindingContext);
            model.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(model.ProgressValue))
                {
                    // The list is filled later, while submit runs, so the caller must hold on to
                    // it.
                    values.Add(model.ProgressValue);
                }
            };
            return values;
        }

        /// <summary>A back-end route as the player (null: nobody); a GET when there is no body.</summary>
        string Call(string email, string route, object body = null)
        {
            using var client = new HttpClient { BaseAddress = new Uri(_backend.Api + "api/User/") };
            // Each authenticated call first logs the player in with the shared test password, then
            // sends the returned token as a bearer token.
            var token = email == null ? null : JObject.Parse(Call(null, "ValidateUser", new { userName = email, password = "secret1" }))["Token"];
            client.DefaultRequestHeaders.Authorization = email == null ? null : new AuthenticationHeaderValue("Bearer", (string)token);
            var reply = body == null ? client.GetAsync(route).Result
                : client.PostAsync(route, new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json")).Result;
            // Returns the body as text whatever the status code, so callers parse it themselves.
            return reply.Content.ReadAsStringAsync().Result;
        }

        /// <summary>Adds a highlight of the player at the back end; returns its unique link.</summary>
        string Add(string email, string mediaType)
        {
            // The unique link is what tests look for on screen and at the server.
            var link = "https://example.com/" + Tag();
            Call(email, "PersonHighlightUpSert", new { HighlightType = "Dunk", HighlightLink = link, HighlightCaption = "Mine", MediaType = mediaType });
            return link;
        }

        List<JToken> Highlights(string email)
        {
            // Reads up to 100 of the player's highlights, all of them for these tests, as JSON
            // tokens.
            return JArray.Parse(Call(email, "GetPersonHighlight?pageSize=100&pageIndex=1")).ToList();
        }
    }
}
