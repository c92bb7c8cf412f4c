/*
 * Tests the tmBallers tab against a live back end: searching the players list, following and
 * unfollowing, the followers and following lists, another player's profile, the home tab titles,
 * paging, filtering and behaviour while the server is unreachable. Each test seeds its players
 * through Backend, often posting profile details or highlights as them, then drives a signed-in
 * phone by text commands and checks the returned screen. Following reads the server's follow list
 * to confirm an action from the phone. Follow links two players directly through the server.
 * OpenProfile is the search-then-open path that most profile tests share.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using Host;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Rg.Plugins.Popup.Services;
using Xunit;

namespace ralnelia.Tests
{
    /// <summary>
    /// tmBallers: the players list, following, followers, a player's profile and the home tabs.
    /// The players list is shared by the run, so each test finds its players by a unique name.
    /// </summary>
    [Collection("app")]
    public class MateTests
    {
        /// <summary>
        /// Injected by xUnit for the "app" collection; it creates players, opens clients as them
        /// and signs phones in.
        /// </summary>
        readonly Backend _backend;

        public MateTests(Backend backend)
        {
            _backend = backend;
        }

        [Fact]
        public void TheTabFindsAPlayerFollowsHimAndSharesTheAppLink()
        {
            var name = "Tab" + Tag();
            var me = _backend.NewPlayer("Me" + Tag());
            _backend.NewPlayer(name);
            using var phone = Open(me);
            phone.Send("tab tmBallers");

            // Times the search, which must take at least a second before its one-row result comes
            // back.
            var watch = Stopwatch.StartNew();
            Assert.Contains("list (1 rows)", phone.Send($"type \"Search tmBallers\" {name}"));
            Assert.True(watch.ElapsedMilliseconds >= 1000);
            phone.Send("row 1");
            // Records the popups shown while Follow runs.
            var popups = Backend.Popups(() => phone.Send("answer Follow"));

            // The sequence must be exactly the loader and the check popup, each followed by an
            // empty entry, in this order.
            Assert.Equal(new[] { "MainLoader", "", "CheckPopup", "" }, popups);
            // The server's following list now holds the searched player, whose last name is
            // "Tester".
            Assert.Contains(name + " Tester", Following(me));
            Assert.Contains("share: Download the ralneLia app", phone.Send("tap Share"));
            Assert.Empty(phone.Errors);
        }

        [Fact]
        public void FollowingListsThePlayersIFollowAndUnfollowTakesThemOff()
        {
            var name = "Fol" + Tag();
            var me = _backend.NewPlayer("Me" + Tag());
            // The follow is made at the server, so the following list has one row when opened.
            Follow(me, _backend.NewPlayer(name));
            using var phone = Open(me);
            phone.Send("tab tmBallers");

            Assert.Contains(name + " Tester", phone.Send("tap Following"));
            phone.Send("row 1");
            // Unfollowing the only followed player leaves the list empty.
            Assert.Contains("list (0 rows)", phone.Send("answer Unfollow"));
            Assert.Empty(phone.Errors);
        }

        [Fact]
        public void FollowersListsWhoFollowsMeAndFollowsThemBack()
        {
            var name = "Fan" + Tag();
            var me = _backend.NewPlayer("Me" + Tag());
            Follow(_backend.NewPlayer(name), me);
            using var phone = Open(me);
            phone.Send("tab tmBallers");

            // Before following back, the follower is not marked as followed.
            Assert.DoesNotContain("Followed by you", phone.Send("tap Followers"));
            phone.Send("row 1");
            Assert.Contains("Followed by you", phone.Send("answer Follow"));
            phone.Send("row 1");
            // Unfollowing keeps the follower in the list but removes the mark.
            var screen = phone.Send("answer Unfollow");
            Assert.Contains(name + " Tester", screen);
            Assert.DoesNotContain("Followed by you", screen);
            Assert.Empty(phone.Errors);
        }

        [Fact]
        public void AProfileLoadsThePlayerAndShowsStyleExperienceAndHighlights()
        {
            var name = "Pro" + Tag();
            var me = _backend.NewPlayer("Me" + Tag());
            var mate = _backend.NewPlayer(name);
            // As gives a client authenticated as the mate; the details posted here are what the
            // profile pages must show.
            using (var client = _backend.As(mate, out _))
            {
                Backend.Post(client, "PersonUpSert", new { FirstName = name, LastName = "Tester", UserType = "Player", Position = "Center", GameStyle1 = "Slasher", PreferredRoleInCourt1 = "Sixth Man" });
                Backend.Post(client, "PersonBallingExperienceUpSert", new { BallingExperienceType = "Tournament", Role = "Team Captain", StartDateLocal = "2021-03-01" });
            }
            var link = AddHighlight(mate, "Image");
            using var phone = Open(me);

            // Opening the profile must show the loader and then clear it.
            var popups = Backend.Popups(() => OpenProfile(phone, name));
            Assert.Equal(new[] { "MainLoader", "" }, popups);
            Assert.Contains("Position: Center", phone.Screen());
            phone.Send("tap \"Follow / Unfollow\"");
            phone.Send("answer Follow");
            Assert.Contains(name + " Tester", Following(me));
            var screen = phone.Send("tap \"Playing Style\"");
            Assert.Contains("Slasher", screen);
            Assert.Contains("Sixth Man", screen);
            // Goes back to the profile before each of its other sections.
            phone.Send("back");
            Assert.Contains("Tournament", phone.Send("tap \"Balling Experience\""));
            phone.Send("back");
            phone.Send("tap Highlights");
            // The image highlight opens in the photo browser.
            Assert.Contains("photo browser: " + link, phone.Send("row 1"));
            Assert.Empty(phone.Errors);
        }

        [Fact]
        public void TheTitleFollowsTheTabAndMyOwnRowOpensMyProfileTab()
        {
            var name = "Self" + Tag();
            using var phone = Open(_backend.NewPlayer(name));
            // Pairs each tab with its title; Rewards is the one tab whose title differs from its
            // name.
            foreach (var (tab, title) in new[] { ("Profile", "Profile"), ("tmBallers", "tmBallers"), ("Highlights", "Highlights"), ("Rewards", "Points & Rewards"), ("Updates", "Updates") })
            {
                // Requiring the newline after the title matches the whole title line, not just a
                // line that begins with it.
                Assert.Contains($"title: {title}{Environment.NewLine}", phone.Send("tab " + tab));
            }
            phone.Send("tab tmBallers");
            phone.Send($"type \"Search tmBallers\" {name}");

            // The player searched for here is the signed-in player, so the row's Profile opens the
            // own profile tab.
            var screen = phone.Send("tap Profile");
            Assert.Contains("*Profile*", screen);
            Assert.Contains("title: Profile", screen);
            Assert.Empty(phone.Errors);
        }

        [Theory]
        [InlineData("tmBallers", "Search tmBallers")]
        [InlineData("Following", "Search the players you follow")]
        [InlineData("Followers", "Search your followers")]
        public void AListLoadsTwentyAPageAndTheNextPageAtItsEnd(string list, string search)
        {
            var tag = "Pg" + Tag();
            var me = _backend.NewPlayer("Me" + Tag());
            // Creates 21 players named tag00 to tag20; the two-digit number keeps them in order,
            // so tag20 is the one left for the second page.
            for (var i = 0; i < 21; i++)
            {
                var player = _backend.NewPlayer($"{tag}{i:00}");
                // For the follow lists the players must also be followed by, or follow, the
                // signed-in player.
                if (list == "Following")
                {
                    Follow(me, player);
                }
                else if (list == "Followers")
                {
                    Follow(player, me);
                }
            }
            using var phone = Open(me);
            phone.Send("tab tmBallers");
            if (list != "tmBallers")
            {
                phone.Send("tap " + list);
            }

            // The first page holds 20 of the 21 matches.
            Assert.Contains("list (20 rows)", phone.Send($"type \"{search}\" {tag}"));
            var screen = phone.Send("more");
            Assert.Contains("list (21 rows)", screen);
            // The 21st player comes with the second page.
            Assert.Contains($"{tag}20 Tester", screen);
            // Nothing is left, so asking for more keeps 21 rows.
            Assert.Contains("list (21 rows)", phone.Send("more"));
        }

        [Theory]
        [InlineData("Position", "Center", 1)]
        [InlineData("Mentor Type", "Cancel", 2)]
        [InlineData("Cancel", null, 2)]
        public void TheFilterNarrowsTheListAndCancelMeansAll(string by, string value, int rows)
        {
            var name = "Fi" + Tag();
            // Only this player gets Position "Center", so filtering by position matches one of the
            // two.
            using (var client = _backend.As(_backend.NewPlayer(name), out _))
            {
                Backend.Post(client, "PersonUpSert", new { FirstName = name, LastName = "Tester", UserType = "Player", Position = "Center" });
            }
            // A second player with the same name but no position, so the search finds two rows.
            _backend.NewPlayer(name);
            using var phone = Open(_backend.NewPlayer("Me" + Tag()));
            phone.Send("tab tmBallers");
            phone.Send($"type \"Search tmBallers\" {name}");
            phone.Send("tap Filter");

            // Filtering by position shows one row; choosing Mentor Type then Cancel, or Cancel
            // itself, shows both rows.
            var screen = phone.Send($"answer \"{by}\"");
            if (value != null)
            {
                screen = phone.Send($"answer \"{value}\"");
            }
            Assert.Contains($"list ({rows} rows)", screen);
            // The "Filtered" label appears only when the filter narrowed the list.
            Assert.Equal(rows == 1, screen.Contains("label \"Filtered\""));

            // Coming back to the list resets the filter, and the rows with it.
            phone.Send("tab Profile");
            screen = phone.Send("tab tmBallers");
            // Two rows again, the unfiltered search result for both players.
            Assert.Contains("list (2 rows)", screen);
            Assert.DoesNotContain("label \"Filtered\"", screen);
        }

        [Theory]
        [InlineData("tmBallers", "Search tmBallers", "Follow")]
        [InlineData("Following", "Search the players you follow", "Unfollow")]
        [InlineData("Followers", "Search your followers", "Follow")]
        public void AListThatCannotReachTheServerKeepsItsRowsAndHidesItsLoader(string list, string search, string action)
        {
            var me = _backend.NewPlayer("Me" + Tag());
            var mate = _backend.NewPlayer("Off" + Tag());
            // Each follows the other, so the mate appears in all three lists and each action
            // applies to them.
            Follow(me, mate);
            Follow(mate, me);
            using var phone = Open(me);
            phone.Send("tab tmBallers");
            if (list != "tmBallers")
            {
                phone.Send("tap " + list);
            }

            // The search, the row menu and the action all run while the server cannot be reached.
            _backend.Unreachable(() =>
            {
                var screen = phone.Send($"type \"{search}\" Off");
                // The network error popup is shown, and the list must not be left refreshing.
                Assert.Contains("popup shown: NetworkErrorPopup", screen);
                Assert.DoesNotContain("refreshing", screen);
                phone.Send("row 1");
                // A failed action must not leave the loader showing.
                Assert.DoesNotContain("popup: MainLoader", phone.Send("answer " + action));
            });
            Assert.Empty(phone.Errors);
        }

        [Fact]
        public void AProfileThatCannotReachTheServerHidesItsLoader()
        {
            var name = "Lo" + Tag();
            _backend.NewPlayer(name);
            using var phone = Open(_backend.NewPlayer("Me" + Tag()));
            // The profile is opened while the server is still reachable; only the follow and
            // reopening fail.
            OpenProfile(phone, name);

            _backend.Unreachable(() =>
            {
                phone.Send("tap \"Follow / Unfollow\"");
                Assert.DoesNotContain("popup: MainLoader", phone.Send("answer Follow"));
                phone.Send("back");
                // Going back and opening the profile again must not leave the loader either.
                Assert.DoesNotContain("popup: MainLoader", phone.Send("tap Profile"));
            });
            Assert.Empty(phone.Errors);
        }

        [Theory]
        [InlineData("Image", "photo browser: ")]
        [InlineData("Video", "video: ")]
        [InlineData("UrlLink", "browser: ")]
        public void AHighlightOpensByItsMediaType(string mediaType, string shown)
        {
            var name = "Hi" + Tag();
            var mate = _backend.NewPlayer(name);
            var link = AddHighlight(mate, mediaType);
            using var phone = Open(_backend.NewPlayer("Me" + Tag()));
            OpenProfile(phone, name);
            phone.Send("tap Highlights");

            var lines = phone.Send("row 1").Split(Environment.NewLine);
            // StartsWith with the exact prefix tells the media types apart: "browser: " does not
            // match a line beginning "photo browser: ".
            Assert.Contains(lines, line => line.StartsWith(shown + link));
        }

        [Fact]
        public void HighlightsLoadEightAPageAndRefreshStartsAgain()
        {
            var name = "Hp" + Tag();
            var mate = _backend.NewPlayer(name);
            for (var i = 0; i < 9; i++)
            {
                AddHighlight(mate, "UrlLink");
            }
            using var phone = Open(_backend.NewPlayer("Me" + Tag()));
            OpenProfile(phone, name);

            // Highlights come 8 to a page, so 9 need a second page.
            Assert.Contains("list (8 rows)", phone.Send("tap Highlights"));
            Assert.Contains("list (9 rows)", phone.Send("more"));
            Assert.Contains("list (9 rows)", phone.Send("more"));
            // Refresh starts again from the first page.
            Assert.Contains("list (8 rows)", phone.Send("refresh"));
        }

        static string Tag()
        {
            // The first 8 hex digits of a new GUID make names unique across the shared players
            // list.
            return Guid.NewGuid().ToString("N").Substring(0, 8);
        }

        /// <summary>A phone signed in as the player, with the storage permission granted.</summary>
        Phone Open(string email)
        {
            // The storage permission is granted so that no permission prompt stands in the way
            // later.
            var phone = _backend.SignedIn(email);
            phone.Send("grant");
            return phone;
        }

        static void OpenProfile(Phone phone, string name)
        {
            // Searches by the unique name so the only row's Profile button opens that player.
            phone.Send("tab tmBallers");
            phone.Send($"type \"Search tmBallers\" {name}");
            phone.Send("tap Profile");
        }

        string Following(string email)
        {
            using var client = _backend.As(email, out _);
            // pageSize 0 is sent as the page size for the whole following list, returned as raw
            // text.
            return client.GetStringAsync("GetPersonFollowing?pageSize=0&pageIndex=1").Result;
        }

        void Follow(string email, string mateEmail)
        {
            // A client is opened as the mate only to learn the mate's user id, then disposed at
            // once.
            _backend.As(mateEmail, out var mateId).Dispose();
            using var client = _backend.As(email, out _);
            // The signed-in player follows the mate by that id.
            Backend.Post(client, "AddRalneliaMate", new { MateUserId = mateId });
        }

        /// <summary>Adds a highlight of the player at the back end; returns its unique link.</summary>
        string AddHighlight(string email, string mediaType)
        {
            var link = $"https://example.com/{Tag()}";
            using var client = _backend.As(email, out _);
            // Posts a highlight with type and link but no caption; the returned link identifies it
            // on screen.
            Backend.Post(client, "PersonHighlightUpSert", new { HighlightType = "Dunk", HighlightLink = link, MediaType = mediaType });
            return link;
        }
    }
}
