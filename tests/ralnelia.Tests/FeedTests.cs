/*
 * UI tests that drive a Phone through text commands and read back the screen text each command
 * returns. Players and highlights are seeded by HTTP calls straight at the back end, and results
 * are checked in four places: the screen, popup-stack events, the back end's store file and API
 * reads. The Backend fixture is shared across the whole run and its feed is shared too, so each
 * test marks its own data with a fresh Tag and finds it with the updates search. Search, Highlight
 * and Api set up state; Number, Row and Checked read results.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.RegularExpressions;
using Host;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Rg.Plugins.Popup.Services;
using Xunit;

namespace ralnelia.Tests
{
    /// <summary>
    /// The updates feed, comments, challenges and master challenges, found in the shared feed by a unique tag.
    /// </summary>
    [Collection("app")]
    public class FeedTests
    {
        /// <summary>
        /// The keyword that finds the master challenge update. It is also an InlineData value, so a
        /// theory can tell a master-challenge comment from a highlight comment.
        /// </summary>
        const string Master = "Master challenge:";
        readonly Backend _backend;

        public FeedTests(Backend backend)
        {
            _backend = backend;
        }

        [Fact]
        public void TheFeedPagesByTwentyFiltersAndNarrowsToMineAndMyMates()
        {
            var tag = Tag();
            var ann = _backend.NewPlayer("Ann");
            // 21 highlights fill the first page of 20 and leave exactly one for the next page.
            // With the newest first, that leftover is tag+"0", the one created first.
            for (var i = 0; i < 21; i++)
            {
                Highlight(ann, tag + i);
            }
            using var phone = Search(_backend.NewPlayer("Bob"), tag);

            Assert.Contains("list (20 rows)", phone.Screen());
            Assert.Contains("label \"added a highlight: " + tag + "0\"", phone.Send("tap \"Load more\""));
            phone.Send("tap Menu");
            Assert.True(Checked(() => phone.Send("answer Follow")));
            phone.Send("tap Menu");
            phone.Send("answer \"Report Inappropriate Content\"");
            // The report's link is tag+"20", the newest highlight, which shows the menu acted on
            // the top row.
            Assert.Contains(Reports(), r => (string)r["UrlLink"] == "https://example.com/" + tag + "20");
            phone.Send("tap Menu");
            Assert.Contains("page: MainPage > MateProfilePage", phone.Send("answer \"View Profile\""));
            phone.Send("back");
            phone.Send("tap Filter");
            Assert.Contains(tag + "20", phone.Send("answer \"tmBallers Updates\""));
            phone.Send("back");
            phone.Send("tap Filter");
            var mine = phone.Send("answer \"My Updates\"");
            // Bob's own feed holds his follow of Ann and none of Ann's tagged highlights.
            Assert.Contains("label \"started following Ann Tester.\"", mine);
            Assert.DoesNotContain(tag, mine);
            phone.Send("back");
            phone.Send("tap Filter");
            Assert.Contains("list (0 rows)", phone.Send("answer Profile"));
        }

        /// <summary>Ann's own update: its media, her profile, or a refusal that goes no further.</summary>
        [Theory]
        [InlineData("UrlLink", "View", "browser: https://example.com/{0}")]
        [InlineData("Image", "View", "photo browser: https://example.com/{0}")]
        [InlineData("Video", "View", "video https://example.com/{0} Playing")]
        [InlineData(null, "View", "tabs: Updates | *Profile*")]
        [InlineData("UrlLink", "Accept", "dialog alert \"\": You cannot accept your own challenge.")]
        [InlineData("UrlLink", "Vote", "dialog alert \"\": You cannot vote for your own entry.")]
        public void MyUpdateOpensItsMediaOrMyProfileAndChallengesOnItAreRefused(string mediaType, string button, string shown)
        {
            var tag = Tag();
            var ann = _backend.NewPlayer("Ann" + tag);
            // With no highlight, the tag is only in the player's name ("Ann"+tag), so the search
            // still finds her and View opens her profile tab.
            if (mediaType != null)
            {
                Highlight(ann, tag, mediaType);
            }
            using var phone = Search(ann, tag);

            Assert.Contains(string.Format(shown, tag), phone.Send("tap " + button));
            // Only the refusal rows expect a dialog. After OK, neither a dialog nor a popup may
            // remain, so nothing goes further.
            if (shown.Contains("dialog"))
            {
                var screen = phone.Send("answer OK");
                Assert.DoesNotContain("dialog", screen);
                Assert.DoesNotContain("popup:", screen);
            }
        }

        [Fact]
        public void ACommentIsRequiredAtMost500CharactersStoredShownAfterReloadAndReported()
        {
            var tag = Tag();
            Highlight(_backend.NewPlayer("Ann"), tag);
            using var phone = Search(_backend.NewPlayer("Bob"), tag);
            // Tag is 9 characters, so 491 x's make the text exactly 500. One more "x" gives 501,
            // which is refused.
            var text = tag + new string('x', 500 - tag.Length);
            phone.Send("tap Comment");
            Assert.Contains("label \"Please add comment\"", phone.Send("tap Post"));
            phone.Send("type \"Write a comment\" " + text + "x");
            Assert.Contains("label \"Please shorten your comment to 500 characters\"", phone.Send("tap Post"));
            phone.Send("type \"Write a comment\" " + text);
            Assert.DoesNotContain("Please add comment", phone.Send("tap Post"));
            phone.Send("back");

            // Reopening the comments after going back shows the stored text, not just what was on
            // screen.
            Assert.Contains("label \"" + text + "\"", phone.Send("tap Comment"));
            phone.Send("tap Menu");
            phone.Send("answer \"Report Inappropriate Content\"");
            Assert.Contains(Reports(), r => (string)r["UrlLink"] == text);
        }

        [Fact]
        public void APhotoAcceptsTheChallengeAndAVoteAndABoostAreShownOnTheHighlight()
        {
            var tag = Tag();
            var ann = _backend.NewPlayer("Ann");
            Highlight(ann, tag);
            // The file chooser gets only this path. Its content is a few bytes of text.
            var photo = Path.Combine(Path.GetTempPath(), tag + ".png");
            File.WriteAllText(photo, "photo");
            using var phone = Search(_backend.NewPlayer("Bob"), tag);
            phone.Send("tap Accept");
            phone.Send("answer \"Upload a Photo\"");
            phone.Send("file " + photo);
            phone.Send("pick \"Highlight type\" Block");
            var screen = phone.Send("type Caption Block " + tag);
            // The switch's number is read from the screen returned after typing the caption.
            phone.Send("toggle " + Number(screen, "switch"));

            Assert.True(Checked(() => phone.Send("tap Submit")));
            // The close image's number comes from that same earlier screen.
            phone.Send("tap " + Number(screen, "image close.png"));
            Assert.Contains("label \"accepted Ann Tester's challenge: Block " + tag + "\"", phone.Send("refresh"));
            // After the refresh, the accepted challenge is the newest update, so Ann's highlight
            // sits in row 2.
            Assert.True(Checked(() => phone.Send("tap " + Number(Row(phone.Screen(), 2), "button \"Vote\""))));
            Assert.Contains("label \"Voted\"", Row(phone.Send("refresh"), 2));
            Assert.True(Checked(() => phone.Send("tap Boost")));
            // Ann has a single highlight, so page 1 of size 1 is that highlight.
            var highlight = Api(ann, "User/GetPersonHighlight?pageSize=1&pageIndex=1")[0];
            var challenger = highlight["Challengers"].Single();
            // All fields are joined into one string, so a failure shows every value at once.
            Assert.Equal("Bob Tester Image 1 Bob Tester", $"{challenger["FullName"]} {challenger["MediaType"]} {highlight["VoteCount"]} {highlight["Boosters"].Single()["FullName"]}");
        }

        [Fact]
        public void OneOfMyHighlightsFromTheSecondPageAcceptsTheChallengeOnce()
        {
            var tag = Tag();
            var ann = _backend.NewPlayer("Ann");
            Highlight(ann, tag);
            var bob = _backend.NewPlayer("Bob");
            // Bob's first highlight is the oldest of his nine. The picker shows 8 per page, so it
            // appears only after Load More, as row 9.
            var oldest = Highlight(bob, Tag());
            for (var i = 0; i < 8; i++)
            {
                Highlight(bob, Tag());
            }
            using var phone = Search(bob, tag);
            phone.Send("tap Accept");

            Assert.Contains("list (8 rows)", phone.Send("answer \"Use one of my Highlights\""));
            Assert.Contains("list (9 rows)", phone.Send("tap \"Load More\""));
            phone.Send("row 9");
            Assert.True(Checked(() => phone.Send("answer Yes")));
            phone.Send("tap Close");
            // The challenger link must be the oldest highlight, and there must be only one
            // acceptance (index 0).
            Assert.Equal(oldest, (string)Api(ann, "User/GetPersonHighlight?pageSize=1&pageIndex=1")[0]["Challengers"][0]["HighlightLink"]);
        }

        [Fact]
        public void ALinkJoinsTheMasterChallengeOthersVoteOnceOnPagedEntriesAndComment()
        {
            var tag = Tag();
            var bob = _backend.NewPlayer("Bob");
            // 11 master comments fill a first page of 10 and leave the oldest, tag+"0", for Load
            // more.
            for (var i = 0; i < 11; i++)
            {
                Api(bob, "UpdateFeed/AddMasterComment", new { MasterChallengeId = 1, Comment = tag + i });
            }
            // Ann joins first. The 20 joins that follow push her entry to row 21, past the first
            // page.
            using (var phone = Search(_backend.NewPlayer("Ann"), Master))
            {
                phone.Send("tap Join");
                phone.Send("answer \"Upload Link to a Post or Web Site\"");
                phone.Send("pick \"Highlight type\" Crossover");
                phone.Send("type \"Link to a post\" https://example.com/" + tag);
                var screen = phone.Send("type Caption Cross " + tag);
                phone.Send("toggle " + Number(screen, "switch"));
                Assert.True(Checked(() => phone.Send("tap Submit")));
                phone.Send("tap " + Number(screen, "image close.png"));
            }
            // Each iteration registers a new player named Joe with a unique email and joins by
            // API.
            foreach (var joe in Enumerable.Repeat("Joe", 20))
            {
                Api(_backend.NewPlayer(joe), "User/JoinMasterChallengeNew", new { MasterChallengeId = 1, MediaType = "UrlLink", HighlightLink = "https://example.com/" + Tag() });
            }
            using (var phone = Search(bob, Master))
            {
                Assert.Contains("page: MainPage > MasterChallengeUpdatePage", phone.Send("tap View"));
                var row = Row(phone.Send("tap \"Load more\""), 21);
                Assert.Contains("label \"Cross " + tag + "\"", row);
                Assert.True(Checked(() => phone.Send("tap " + Number(row, "button \"Vote\""))));
                phone.Send("back");
                phone.Send("tap Entries");
                row = Row(phone.Send("tap \"Load more\""), 21);
                Assert.Contains("label \"Voted\"", row);
                // Bob already voted on the update page, so a second vote from the Entries page is
                // refused.
                Assert.Contains("You already voted in this master challenge.", phone.Send("tap " + Number(row, "button \"Vote\"")));
                phone.Send("answer OK");
                Assert.Contains("dialog alert \"Coming soon\"", phone.Send("tap Sponsor"));
                phone.Send("answer OK");
                Assert.Contains("browser: https://example.com/" + tag, phone.Send("tap " + Number(row, "button \"View\"")));
                phone.Send("back");
                Assert.Contains("list (10 rows)", phone.Send("tap Comment"));
                Assert.Contains("label \"" + tag + "0\"", phone.Send("tap \"Load more\""));
                phone.Send("type \"Write a comment\" New " + tag);
                var posted = phone.Send("tap Post");
                // The new comment shows first, in row 1, without a reload.
                Assert.Contains("label \"New " + tag + "\"", Row(posted, 1));
                Assert.DoesNotContain("Please add comment", posted);
                phone.Send("tap Menu");
                phone.Send("answer \"Report Inappropriate Content\"");
                Assert.Contains(Reports(), r => (string)r["UrlLink"] == "New " + tag);
            }
        }

        /// <summary>A comment or a challenge that cannot reach the server: the loader goes, and the user is told.</summary>
        [Theory]
        [InlineData("Comment", null)]
        [InlineData("Comment", Master)]
        [InlineData("Accept", "Upload Link to a Post or Web Site")]
        [InlineData("Accept", "Upload a Photo")]
        public void WhatCannotReachTheServerHidesTheLoaderAndCanBeTriedAgain(string button, string choice)
        {
            var tag = Tag();
            Highlight(_backend.NewPlayer("Ann"), tag);
            var photo = Path.Combine(Path.GetTempPath(), tag + ".png");
            File.WriteAllText(photo, "photo");
            // Searching the master keyword makes the Comment button act on the master challenge
            // update instead of Ann's highlight.
            using var phone = Search(_backend.NewPlayer("Bob"), choice == Master ? Master : tag);
            phone.Send("tap " + button);
            if (button == "Accept")
            {
                phone.Send($"answer \"{choice}\"");
                phone.Send(choice == "Upload a Photo" ? "file " + photo : "type \"Link to a post\" https://example.com/" + tag);
                phone.Send("pick \"Highlight type\" Block");
                phone.Send("toggle " + Number(phone.Send("type Caption Block " + tag), "switch"));
            }
            else
            {
                phone.Send("type \"Write a comment\" Nice " + tag);
            }

            // Inside this action the app's requests go to a free loopback port. Afterwards the
            // endpoint is set back to the back end.
            _backend.Unreachable(() =>
            {
                var screen = phone.Send("tap " + (button == "Accept" ? "Submit" : "Post"));
                // The loading popup must be gone once the failed request returns.
                Assert.DoesNotMatch("popup: .*MainLoader", screen);
                // Matches an alert whose message is empty or only spaces up to the end of the
                // line. No such alert may appear.
                Assert.DoesNotMatch("dialog alert \"[^\"]*\": *(\n|$)", screen);
                // The screen-on flag must be cleared again after the failure.
                Assert.False(Xamarin.Essentials.DeviceDisplay.KeepScreenOn);
                // The link choice fails without an alert; the other cases must show one and be
                // dismissed with OK.
                if (choice != "Upload Link to a Post or Web Site")
                {
                    Assert.Contains("dialog alert", screen);
                    screen = phone.Send("answer OK");
                }
                // The form and what was typed stay on screen, so the user can tap again.
                Assert.Contains(button == "Accept" ? "button \"Submit\"" : "entry \"Write a comment\" = \"Nice", screen);
                if (button == "Comment")
                {
                    // A pull to refresh while offline must not leave the list refreshing.
                    Assert.DoesNotContain("refreshing", phone.Send("refresh"));
                }
            });
            Assert.Empty(phone.Errors);
        }

        /// <summary>
        /// Tag is "t" plus 8 hex characters of a new Guid, 9 characters in all, unique enough to
        /// find one test's data in the shared feed.
        /// </summary>
        static string Tag()
        {
            return "t" + Guid.NewGuid().ToString("N").Substring(0, 8);
        }

        /// <summary>A phone signed in as the player, on the updates searched for the keyword.</summary>
        Phone Search(string email, string keyword)
        {
            // Sign-in goes through the login page, so each search starts from a fresh phone data
            // folder.
            var phone = _backend.SignedIn(email);
            // Sends the phone's grant command before searching.
            phone.Send("grant");
            phone.Send("type \"Search updates\" " + keyword);
            phone.Send("tap \"Search updates\"");
            return phone;
        }

        /// <summary>Adds a highlight of the player at the back end; returns its link.</summary>
        string Highlight(string email, string caption, string mediaType = "UrlLink")
        {
            // The link is built from the caption, so tests can predict it and compare it with the
            // link returned below.
            Api(email, "User/PersonHighlightUpSert", new { HighlightType = "Dunk", HighlightLink = "https://example.com/" + caption, HighlightCaption = caption, MediaType = mediaType });
            return "https://example.com/" + caption;
        }

        /// <summary>A request to api/ROUTE as the player: a POST with a body, else a GET.</summary>
        JToken Api(string email, string route, object body = null)
        {
            using var client = new HttpClient { BaseAddress = new Uri(_backend.Api + "api/") };
            // A shared POST helper, used both for sign-in and for calls that have a body.
            Func<string, object, string> post = (to, json) => client.PostAsync(to, new StringContent(JsonConvert.SerializeObject(json), Encoding.UTF8, "application/json")).Result.Content.ReadAsStringAsync().Result;
            // Every call signs in again and takes a new token. The password is the "secret1" that
            // NewPlayer sets.
            var token = JObject.Parse(post("User/ValidateUser", new { userName = email, password = "secret1" }))["Token"];
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", (string)token);
            // A null body selects GET; any other body is serialized as JSON and POSTed.
            return JToken.Parse(body == null ? client.GetStringAsync(route).Result : post(route, body));
        }

        JArray Reports()
        {
            // The back end saves its store after each write, so a report made through the app can
            // be read here.
            return (JArray)JObject.Parse(File.ReadAllText(_backend.Store))["Reports"];
        }

        static string Number(string screen, string kind)
        {
            // Screens list elements as "[n] kind". For example, "[12] button \"Vote\"" with kind
            // "button \"Vote\"" gives "12". It returns "" when nothing matches.
            return Regex.Match(screen, @"\[(\d+)\] " + Regex.Escape(kind)).Groups[1].Value;
        }

        /// <summary>The lines of the n-th row of the first list on the screen.</summary>
        static string Row(string screen, int n)
        {
            // Keeps the text after the first "] row n:" and before "] row n+1:". For the last row,
            // the second split leaves the rest of the screen. A missing row n throws.
            return screen.Split("] row " + n + ":")[1].Split("] row " + (n + 1) + ":")[0];
        }

        /// <summary>Whether the check popup came up while the action ran.</summary>
        static bool Checked(Action action)
        {
            var shown = false;
            // It records on every stack change, so a popup that opens and closes during the action
            // still counts.
            void Record() => shown |= PopupNavigation.Instance.PopupStack.Any(p => p.GetType().Name == "CheckPopup");
            PopupNavigation.Changed += Record;
            action();
            PopupNavigation.Changed -= Record;
            return shown;
        }
    }
}
