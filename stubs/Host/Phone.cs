// The host that stands in for the phone: starts the app, runs commands and tells pages when they appear.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Acr.UserDialogs;
using MonkeyCache.FileStore;
using Plugin.Media;
using Plugin.Settings;
using ralnelia;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Host
{
    /// <summary>
    /// Where the stand-in phone finds the back end, blob storage and its data folder; null keeps the app's own.
    /// </summary>
    public sealed class PhoneSettings
    {
        public string Api { get; set; }

        public string Blob { get; set; }

        public string Data { get; set; }

        /// <summary>How long the app must have nothing to do before the screen is read.</summary>
        public TimeSpan Quiet { get; set; } = TimeSpan.FromMilliseconds(50);

        /// <summary>The longest a command may take before the screen is read anyway.</summary>
        public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(20);
    }

    /// <summary>
    /// The stand-in phone: one per process, as Xamarin.Forms keeps its platform in static state.
    /// </summary>
    public sealed class Phone : IDisposable
    {
        readonly PhoneSettings _settings;
        readonly MainLoop _loop = new MainLoop();
        List<Page> _visible = new List<Page>();
        bool _syncing;

        Phone(PhoneSettings settings)
        {
            _settings = settings;
        }

        /// <summary>Set when the back button went past the first page, so the phone left the app.</summary>
        public static bool Left { get; set; }

        public MainLoop Loop => _loop;

        /// <summary>Exceptions the app let through (a real phone would have crashed).</summary>
        public IReadOnlyList<Exception> Errors => _loop.Errors;

        /// <summary>
        /// Sets the endpoints and folders, creates ralnelia.App on the main loop, starts it and
        /// waits until it has settled.
        /// </summary>
        public static Phone Start(PhoneSettings settings)
        {
            if (settings.Api != null)
            {
                GlobalSetting.Instance.BaseEndpoint = settings.Api.EndsWith("/") ? settings.Api : settings.Api + "/";
            }
            if (settings.Blob != null)
            {
                GlobalSetting.Instance.BlobConnectionString = settings.Blob;
            }
            if (settings.Data != null)
            {
                FileSystem.Root = settings.Data;
                CrossSettings.Folder = settings.Data;
                Barrel.Root = settings.Data;
            }
            var phone = new Phone(settings);
            phone._loop.AfterWork = phone.SyncVisible;
            phone._loop.Invoke(() =>
            {
                PhonePlatform.Install(phone._loop);
                var app = new App();
                Application.Current = app;
                app.SendStart();
            });
            phone.Settle();
            return phone;
        }

        /// <summary>
        /// Runs one command and answers the screen once the app has settled; a command that
        /// cannot be carried out answers its reason on a line starting with "! " before the screen,
        /// and each popup that opened and closed meanwhile a line "popup shown: NAME".
        /// </summary>
        public string Send(string command)
        {
            Left = false;
            string error = null;
            var before = _loop.Invoke(() => PopupNavigation.Instance.PopupStack.ToList());
            var shown = new List<PopupPage>(before);
            void Record() => shown.AddRange(PopupNavigation.Instance.PopupStack.Except(shown));
            PopupNavigation.Changed += Record;
            try
            {
                _loop.Invoke(() => Commands.Run(command));
            }
            catch (Exception e) when (e is CommandException || e is FormatException)
            {
                error = "! " + e.Message + Environment.NewLine;
            }
            catch (Exception e)
            {
                lock (_loop.Errors)
                {
                    _loop.Errors.Add(e);
                }
                error = "! the app threw " + e.GetType().Name + ": " + e.Message + Environment.NewLine;
            }
            Settle();
            var closed = _loop.Invoke(() =>
            {
                PopupNavigation.Changed -= Record;
                return string.Concat(shown.Skip(before.Count).Except(PopupNavigation.Instance.PopupStack).Select(p => "popup shown: " + p.GetType().Name + Environment.NewLine));
            });
            return error + closed + Screen();
        }

        /// <summary>The screen as text (see Screen).</summary>
        public string Screen()
        {
            return _loop.Invoke(() => Host.Screen.Draw().Text);
        }

        /// <summary>Sends the app to sleep and stops the main loop.</summary>
        public void Dispose()
        {
            _loop.Invoke(() => Application.Current?.SendSleep());
            _loop.Stop();
        }

        /// <summary>
        /// Waits until nothing is queued, no request is in flight, no async void method runs
        /// (unless the app waits for the person: a dialog, a gallery, a permission) and all was
        /// quiet for a while; at most the timeout.
        /// </summary>
        void Settle()
        {
            var deadline = Environment.TickCount64 + (long)_settings.Timeout.TotalMilliseconds;
            while (Environment.TickCount64 < deadline)
            {
                Thread.Sleep(10);
                var httpQuiet = HttpWatch.InFlight == 0 && Environment.TickCount64 - HttpWatch.LastChange >= _settings.Quiet.TotalMilliseconds;
                if (_loop.IsQuiet(_settings.Quiet) && httpQuiet && (_loop.Operations <= 0 || WaitsForPerson()))
                {
                    return;
                }
            }
        }

        static bool WaitsForPerson()
        {
            return UserDialogs.Pending != null || CrossMedia.PendingPick != null || Permissions.PendingRequest != null;
        }

        /// <summary>
        /// As a phone does: pages that left the screen get Disappearing (innermost first), pages
        /// that came on it get Appearing (outermost first). Runs on the loop after each work item.
        /// </summary>
        void SyncVisible()
        {
            if (_syncing)
            {
                return;
            }
            _syncing = true;
            try
            {
                var now = Host.Screen.VisiblePages(Application.Current?.MainPage);
                var before = _visible;
                _visible = now;
                if (!now.SequenceEqual(before))
                {
                    // A phone hides the keyboard when the page changes.
                    Keyboard.Shown = false;
                }
                foreach (var page in Enumerable.Reverse(before).Where(p => !now.Contains(p)))
                {
                    page.SendDisappearing();
                }
                foreach (var page in now.Where(p => !before.Contains(p)))
                {
                    page.SendAppearing();
                }
            }
            finally
            {
                _syncing = false;
            }
        }
    }
}
