/*
 * Xunit tests for the profile tab. They drive a simulated phone with text commands such as "tab
 * Profile", "pick", "tap" and "answer", and check the screen text that each command returns. Every
 * test starts a new player through Open, which signs in and answers the storage prompt. Some tests
 * clear the static Permissions.Granted set, and one puts StorageRead back afterwards because other
 * tests in the "app" collection expect it. Backend.Popups records the popups an action shows,
 * PopupNavigation holds what remains open, and Share.Requests collects what the app handed to the
 * share sheet.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using Host;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xunit;

namespace ralnelia.Tests
{
    /// <summary>
    /// The profile tab, the player card, balling experiences and the playing style.
    /// </summary>
    [Collection("app")]
    public class ProfileTests
    {
        /// <summary>A 1 x 1 PNG.</summary>
        static readonly byte[] _png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAIAAACQd1PeAAAADElEQVR4nGP4z8AAAAMBAQDJ/pLvAAAAAElFTkSuQmCC");
        /// <summary>A 2 x 2 PNG.</summary>
        static readonly byte[] _png2 = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAIAAAACCAIAAAD91JpzAAAAEElEQVR4nGP4z8AARAwQCgAf7gP9i18U1AAAAABJRU5ErkJggg==");
        /// <summary>
        /// The fixture shared by the "app" collection. It creates players and phones and can make
        /// the server unreachable for the length of one action.
        /// </summary>
        readonly Backend _backend;

        public ProfileTests(Backend backend)
        {
            _backend = backend;
        }

        [Fact]
        public void TheProfileSavesThroughTheProfileSheetAndShowsTheStoredValues()
        {
            using var phone = Open("Pro");
            var screen = phone.Send("tab Profile");
            Assert.Contains("picker \"Select playing level\" = \"College\"", screen);
            Assert.Contains("picker \"Select mentor type\" = \"\" choices: Not applicable | Coach | Trainer | Mentor", screen);
            // Each entry completes a pick command. For example, "position\" Center" becomes pick
            // "Select position" Center.
            foreach (var pick in new[] { "position\" Center", "height\" 6' 2''", "weight\" 180 lbs", "jersey no.\" 23", "birth year\" 2001", "mentor type\" Not applicable" })
            {
                phone.Send("pick \"Select " + pick);
            }

            // Save opens a confirmation sheet, and "answer Save" on the next line confirms it.
            Assert.Contains("dialog sheet \"PROFILE\"", phone.Send("tap Save"));
            // The expected sequence is the loader, an empty stack, the check popup, then an empty
            // stack again.
            Assert.Equal(new[] { "MainLoader", "", "CheckPopup", "" }, Backend.Popups(() => phone.Send("answer Save")));
            // The phone moves to Playing Style and back, so the screen checked below is the
            // profile as it appears again, not the picks just made.
            phone.Send("tap \"Playing Style\"");
            screen = phone.Send("back");
            // Each entry completes a picker line, e.g. picker "Select position" = "Center".
            foreach (var shown in new[] { "position\" = \"Center", "height\" = \"6' 2''", "weight\" = \"180 lbs", "jersey no.\" = \"23", "birth year\" = \"2001", "mentor type\" = \"Not applicable" })
            {
                Assert.Contains("picker \"Select " + shown + "\"", screen);
            }
            Assert.Empty(phone.Errors);
        }

        [Fact]
        public void ThePhotoButtonAsksForStorageUploadsThePickedFileAndShowsTheNewAvatar()
        {
            // The grant left by other tests is removed, so the profile's load prompt really
            // appears and the "deny" passed to Open refuses it.
            Permissions.Granted.Clear();
            using var phone = Open("Ava", "deny");
            phone.Send("tab Profile");

            // Because storage was denied on load, the photo button asks again, and "grant" then
            // opens the gallery.
            Assert.Contains("permission: StorageRead", phone.Send("tap \"Upload Photo\""));
            Assert.Contains("gallery: pick a photo", phone.Send("grant"));
            var screen = phone.Send("file " + Png());
            // The line that starts with "[4] image " is found, and the 10 characters of that
            // prefix are dropped, leaving the avatar URL.
            var url = screen.Split('\n').Select(l => l.Trim()).First(l => l.StartsWith("[4] image ")).Substring(10);
            Assert.StartsWith(_backend.Api + "files/avatars/", url);
            using var http = new HttpClient();
            // The URL serves back exactly the bytes that were picked.
            Assert.Equal(_png, http.GetByteArrayAsync(url).Result);
            Assert.Empty(phone.Errors);
        }

        [Theory]
        [InlineData("deny")]
        [InlineData("cancel")]
        public void NoPermissionOrACancelledPickUploadsNothing(string answer)
        {
            Permissions.Granted.Clear();
            // In the "cancel" case storage is granted on load, so the photo button goes straight
            // to the gallery and the pick is cancelled there.
            using var phone = Open("Non", answer == "deny" ? "deny" : "grant");
            phone.Send("tab Profile");
            phone.Send("tap \"Upload Photo\"");

            // The avatar stays "(none)", and no loader or check popup is recorded.
            var popups = Backend.Popups(() => Assert.Contains("[4] image (none)", phone.Send(answer)));
            Assert.Empty(popups);
            Assert.DoesNotContain("gallery:", phone.Screen());
            // StorageRead is granted again so later phones in the collection get no load prompt.
            Permissions.Granted.Add(nameof(Permissions.StorageRead));
        }

        [Fact]
        public void AnEmptyFirstNameIsRequiredAndNotSaved()
        {
            using var phone = Open("Req");
            phone.Send("tab Profile");

            // Nothing follows the trailing space, so the field is cleared and its validation
            // message appears.
            Assert.Contains("First name is required", phone.Send("type \"First name\" "));
            phone.Send("tap Save");
            // No popups are recorded, which means the save went no further than validation.
            Assert.Empty(Backend.Popups(() => phone.Send("answer Save")));
            phone.Send("tap \"Playing Style\"");
            // "Req" is the first name the player was created with in Open, so the empty value was
            // not stored.
            Assert.Contains("entry \"First name\" = \"Req\"", phone.Send("back"));
        }

        [Theory]
        [InlineData("tab Profile", "Select position", "Center", "tab Updates", "PROFILE", true)]
        [InlineData("tab Profile", "Select position", "Center", "tab Updates", "PROFILE", false)]
        [InlineData("tap \"Playing Style\"", "Select first play", "Post Up", "back", "PLAYING STYLE", true)]
        [InlineData("tap \"Playing Style\"", "Select first play", "Post Up", "back", "PLAYING STYLE", false)]
        public void LeavingWithUnsavedChangesAsksToSave(string open, string picker, string choice, string leave, string sheet, bool yes)
        {
            using var phone = Open("Lea");
            phone.Send("tab Profile");
            // Either stays on the profile or opens the playing style page, depending on the case.
            phone.Send(open);
            phone.Send($"pick \"{picker}\" {choice}");

            // Leaving with a changed picker asks before going.
            Assert.Contains("dialog confirm \"\": Save changes?", phone.Send(leave));
            var screen = phone.Send(yes ? "answer Yes" : "answer No");
            // "Yes" opens the save sheet of the page being left. "No" does not open it.
            Assert.Equal(yes, screen.Contains($"dialog sheet \"{sheet}\""));
            if (yes)
            {
                Assert.Contains("CheckPopup", Backend.Popups(() => phone.Send("answer Save")));
            }
            // Reopening shows the choice only when it was saved. A new player's picker is
            // otherwise empty.
            Assert.Contains($"picker \"{picker}\" = \"{(yes ? choice : "")}\"", phone.Send(open));
            Assert.Empty(phone.Errors);
        }

        [Theory]
        [InlineData("tab Profile", "Select position", "Center", "tab Updates")]
        [InlineData("tap \"Playing Style\"", "Select first play", "Post Up", "back")]
        public void ASaveThatCannotReachTheServerHidesTheLoaderSaysWhyAndStillAsksOnLeaving(string open, string picker, string choice, string leave)
        {
            using var phone = Open("Off");
            phone.Send("tab Profile");
            phone.Send(open);
            phone.Send($"pick \"{picker}\" {choice}");
            phone.Send("tap Save");

            // The save runs while the server cannot be reached, and the alert text carries the
            // connection error.
            _backend.Unreachable(() => Assert.Contains("Connection refused", phone.Send("answer Save")));
            phone.Send("answer OK");
            // The loader popup must be gone once the alert is dismissed.
            Assert.Empty(PopupNavigation.Instance.PopupStack);
            // The failed save leaves the change counted as unsaved.
            Assert.Contains("dialog confirm \"\": Save changes?", phone.Send(leave));
            phone.Send("answer No");
            Assert.Empty(phone.Errors);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ThePlayingStyleIsNotBusyOnceOpenedOrWhenItCannotLoad(bool reachable)
        {
            using var phone = Open("Bus");
            phone.Send("tab Profile");

            if (reachable)
            {
                phone.Send("tap \"Playing Style\"");
            }
            else
            {
                // Even when loading fails, the page below still opens and nothing is left busy.
                _backend.Unreachable(() => phone.Send("tap \"Playing Style\""));
            }
            Assert.StartsWith("page: MainPage > PersonProfileStylePage", phone.Screen());
            Assert.False(Backend.Busy(phone));
            Assert.Empty(phone.Errors);
        }

        [Fact]
        public void TheCardIsUploadedThenDownloadedFullSizeAndSharedAsFileAndLink()
        {
            using var phone = Open("Car");
            phone.Send("tab Profile");
            phone.Send("tap \"ralneLia Card\"");

            // Before any card exists, the options offer only an upload.
            Assert.Contains("choices: Upload Image | Cancel", phone.Send("tap \"Card Options\""));
            phone.Send("answer \"Upload Image\"");
            var screen = phone.Send("file " + Png());
            // The "[2] image " prefix is 10 characters long. What remains is the thumbnail URL.
            var thumbnail = screen.Split('\n').Select(l => l.Trim()).First(l => l.StartsWith("[2] image ")).Substring(10);
            Assert.StartsWith(_backend.Api + "files/cards/thumbnail/", thumbnail);
            // Once a card exists, download and share are offered too.
            Assert.Contains("choices: Upload Image | Download ralneLia Card | Share ralneLia Card | Cancel", phone.Send("tap \"Card Options\""));
            phone.Send("answer \"Share ralneLia Card\"");
            // The shared link is the thumbnail URL with the word "thumbnail" removed.
            Assert.Equal(thumbnail.Replace("thumbnail", ""), ((ShareTextRequest)Share.Requests.Last()).Uri);

            phone.Send("tap \"Card Options\"");
            phone.Send("answer \"Download ralneLia Card\"");
            // Download saves the card as ralneliaCard.png in the cache folder and shares it as a
            // file.
            var file = ((ShareFileRequest)Share.Requests.Last()).File.FullPath;
            Assert.Equal(Path.Combine(FileSystem.CacheDirectory, "ralneliaCard.png"), file);
            Assert.Equal(_png, File.ReadAllBytes(file));
            // A card already in the cache is shared as it is.
            File.WriteAllText(file, "old card");
            Share.Requests.Clear();
            phone.Send("tap \"Download Card\"");
            Assert.Equal(file, ((ShareFileRequest)Share.Requests.Single()).File.FullPath);
            // The text is unchanged, so the existing cache file was shared without a download.
            Assert.Equal("old card", File.ReadAllText(file));
            // A new upload is what the next download shares.
            phone.Send("tap \"Card Options\"");
            phone.Send("answer \"Upload Image\"");
            phone.Send("file " + Png(_png2));
            phone.Send("tap \"Download Card\"");
            // After a new upload, the cached file holds the second image.
            Assert.Equal(_png2, File.ReadAllBytes(file));
            Assert.Empty(phone.Errors);
        }

        [Fact]
        public void AnExperienceNeedsATypeIsSavedWithItsIdThenDeleted()
        {
            using var phone = Open("Exp");
            phone.Send("tab Profile");
            phone.Send("tap \"Balling Experience\"");
            phone.Send("tap \"Add Balling Experience\"");
            // A new experience starts dated today, in yyyy-MM-dd form.
            Assert.Contains($"date = {DateTime.Now:yyyy-MM-dd}", phone.Send("answer Add"));

            phone.Send("tap Save");
            // A save without a type stops at this alert.
            Assert.Contains("dialog alert \"\": Please select type", phone.Send("answer Save"));
            phone.Send("answer OK");
            phone.Send("pick \"Select type\" Camp");
            phone.Send("pick \"Select role\" Coach");
            phone.Send("tap Save");
            // The Delete button appears once the save returns, since the experience now has an id.
            Assert.Contains("CheckPopup", Backend.Popups(() => Assert.Contains("button \"Delete\"", phone.Send("answer Save"))));
            var screen = phone.Send("back");
            Assert.Contains("list (1 rows)", screen);
            Assert.Contains("label \"Role: Coach\"", screen);
            phone.Send("row 1");
            phone.Send("tap Delete");
            // Deleting returns to the experience list, which is then empty.
            screen = phone.Send("answer Delete");
            Assert.Contains("page: MainPage > PersonExperiencePage", screen);
            Assert.Contains("list (0 rows)", screen);
            Assert.Empty(phone.Errors);
        }

        [Fact]
        public void ThePlayingStyleSavesTwoPicksOfEachList()
        {
            using var phone = Open("Sty");
            phone.Send("tab Profile");
            phone.Send("tap \"Playing Style\"");
            // The picks are kept in the form the screen shows, for the check at the end.
            var picks = new[] { "first role\" = \"Scorer", "second role\" = \"Sixth Man", "first play\" = \"Fast Break", "second play\" = \"Post Up", "first style\" = \"Shooter", "second style\" = \"Defender" };
            foreach (var pick in picks)
            {
                // Turns e.g. first role" = "Scorer into pick "Select first role" Scorer.
                phone.Send("pick \"Select " + pick.Replace("\" = \"", "\" "));
            }

            Assert.Contains("dialog sheet \"PLAYING STYLE\"", phone.Send("tap Save"));
            Assert.Equal(new[] { "MainLoader", "", "CheckPopup", "" }, Backend.Popups(() => phone.Send("answer Save")));
            phone.Send("back");
            var screen = phone.Send("tap \"Playing Style\"");
            // Reopening the page shows all six picks.
            Assert.All(picks, pick => Assert.Contains("picker \"Select " + pick + "\"", screen));
            Assert.Empty(phone.Errors);
        }

        /// <summary>Signs a new player in and answers the storage prompt that the profile asks on load (if it asks).</summary>
        Phone Open(string name, string permission = "grant")
        {
            // SignedIn returns a phone already past the login page for that player.
            var phone = _backend.SignedIn(_backend.NewPlayer(name));
            // Either "grant" or "deny" answers the storage prompt.
            phone.Send(permission);
            return phone;
        }

        static string Png(byte[] png = null)
        {
            // A new temporary folder per call keeps each pick.png apart from earlier ones.
            var file = Path.Combine(Directory.CreateTempSubdirectory("ralnelia-png").FullName, "pick.png");
            // Without an argument the 1 x 1 PNG is written.
            File.WriteAllBytes(file, png ?? _png);
            return file;
        }
    }
}
