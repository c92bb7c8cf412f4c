// The host that stands in for the phone: the main loop and the platform services Xamarin.Forms asks for.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ralnelia.Helper;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Host
{
    /// <summary>
    /// The phone's main thread: one thread that runs posted work one item at a time and is the
    /// SynchronizationContext of everything it runs.
    /// </summary>
    public sealed class MainLoop : SynchronizationContext
    {
        readonly BlockingCollection<(Action Action, bool Frame)> _queue = new BlockingCollection<(Action, bool)>();
        readonly Thread _thread;
        int _operations;
        int _running;
        long _lastActivity = Environment.TickCount64;

        public MainLoop()
        {
            _thread = new Thread(Run) { IsBackground = true, Name = "phone main thread" };
            _thread.Start();
        }

        /// <summary>
        /// Called on the loop after every work item that is not an animation frame.
        /// </summary>
        public Action AfterWork { get; set; }

        /// <summary>
        /// What went wrong in work items (a phone would have crashed); also written to stderr.
        /// </summary>
        public List<Exception> Errors { get; } = new List<Exception>();

        public bool IsMainThread => Thread.CurrentThread == _thread;

        /// <summary>
        /// Async void methods started on the loop and not finished yet.
        /// </summary>
        public int Operations => Volatile.Read(ref _operations);

        public override void Post(SendOrPostCallback d, object state)
        {
            Enqueue(() => d(state));
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            Invoke(() => d(state));
        }

        public override SynchronizationContext CreateCopy()
        {
            return this;
        }

        public override void OperationStarted()
        {
            Interlocked.Increment(ref _operations);
        }

        public override void OperationCompleted()
        {
            Interlocked.Decrement(ref _operations);
            Touch();
        }

        /// <summary>
        /// Posts work; frames (animation ticks) do not count as activity.
        /// </summary>
        public void Enqueue(Action action, bool frame = false)
        {
            if (!frame)
            {
                Touch();
            }
            try
            {
                _queue.Add((action, frame));
            }
            catch (InvalidOperationException)
            {
                // The phone was switched off.
            }
        }

        /// <summary>
        /// Runs a function on the loop and waits for its result.
        /// </summary>
        public T Invoke<T>(Func<T> function)
        {
            if (IsMainThread)
            {
                return function();
            }
            var result = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            Enqueue(() =>
            {
                try
                {
                    result.SetResult(function());
                }
                catch (Exception e)
                {
                    result.SetException(e);
                }
            });
            return result.Task.GetAwaiter().GetResult();
        }

        public void Invoke(Action action)
        {
            Invoke(() =>
            {
                action();
                return true;
            });
        }

        /// <summary>
        /// True when nothing is queued or running and nothing but frames ran for the given time.
        /// </summary>
        public bool IsQuiet(TimeSpan quiet)
        {
            return !_queue.Any(i => !i.Frame) && Volatile.Read(ref _running) == 0
                && Environment.TickCount64 - Interlocked.Read(ref _lastActivity) >= quiet.TotalMilliseconds;
        }

        public void Stop()
        {
            _queue.CompleteAdding();
        }

        void Touch()
        {
            Interlocked.Exchange(ref _lastActivity, Environment.TickCount64);
        }

        void Run()
        {
            SetSynchronizationContext(this);
            foreach (var item in _queue.GetConsumingEnumerable())
            {
                if (!item.Frame)
                {
                    Volatile.Write(ref _running, 1);
                }
                try
                {
                    item.Action();
                    if (!item.Frame)
                    {
                        AfterWork?.Invoke();
                    }
                }
                catch (Exception e)
                {
                    lock (Errors)
                    {
                        Errors.Add(e);
                    }
                    Console.Error.WriteLine("phone: unhandled exception: " + e);
                }
                finally
                {
                    if (!item.Frame)
                    {
                        Touch();
                        Volatile.Write(ref _running, 0);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Counts the HTTP requests in flight, so that the phone is not taken as idle while one runs.
    /// </summary>
    public sealed class HttpWatch : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
    {
        static int _inFlight;
        static long _lastChange;
        static IDisposable _subscription;

        public static int InFlight => Volatile.Read(ref _inFlight);

        /// <summary>When a request last started or got its answer (Environment.TickCount64).</summary>
        public static long LastChange => Interlocked.Read(ref _lastChange);

        public static void Start()
        {
            _subscription ??= DiagnosticListener.AllListeners.Subscribe(new HttpWatch());
        }

        public void OnNext(DiagnosticListener listener)
        {
            if (listener.Name == "HttpHandlerDiagnosticListener")
            {
                listener.Subscribe(this);
            }
        }

        public void OnNext(KeyValuePair<string, object> value)
        {
            if (value.Key == "System.Net.Http.HttpRequestOut.Start")
            {
                Interlocked.Increment(ref _inFlight);
            }
            else if (value.Key == "System.Net.Http.HttpRequestOut.Stop")
            {
                Interlocked.Decrement(ref _inFlight);
            }
            Interlocked.Exchange(ref _lastChange, Environment.TickCount64);
        }

        public void OnCompleted()
        {
        }

        public void OnError(Exception error)
        {
        }
    }

    /// <summary>
    /// What Xamarin.Forms asks of the platform, answered as an Android phone would.
    /// </summary>
    public sealed class PhonePlatform : IPlatformServices
    {
        static readonly HttpClient _http = new HttpClient();
        static readonly HashSet<Timer> _timers = new HashSet<Timer>();
        readonly MainLoop _loop;

        public PhonePlatform(MainLoop loop)
        {
            _loop = loop;
        }

        public bool IsInvokeRequired => !_loop.IsMainThread;

        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public string RuntimePlatform => Device.Android;

        /// <summary>
        /// Gives Forms this platform, the device info and the DependencyService parts a phone registers.
        /// </summary>
        public static void Install(MainLoop loop)
        {
            // Loaded first, so that DependencyService finds the XAML resource loader (style sheets) in it.
            _ = typeof(Xamarin.Forms.Xaml.Extensions).Assembly;
            Device.PlatformServices = new PhonePlatform(loop);
            Device.Info = new PhoneInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            Device.SetFlags(new List<string>());
            Ticker.SetDefault(new PhoneTicker(loop));
            DependencyService.RegisterSingleton<ISystemResourcesProvider>(new SystemResources());
            DependencyService.RegisterSingleton<IForceKeyboardDismissalService>(new Keyboard());
            HttpWatch.Start();
        }

        public void BeginInvokeOnMainThread(Action action)
        {
            _loop.Enqueue(action);
        }

        public Ticker CreateTicker()
        {
            return new PhoneTicker(_loop);
        }

        public Assembly[] GetAssemblies()
        {
            return AppDomain.CurrentDomain.GetAssemblies();
        }

        public string GetHash(string input)
        {
            return GetMD5Hash(input);
        }

        public string GetMD5Hash(string input)
        {
            return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();
        }

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro:
                    return 10;
                case NamedSize.Small:
                case NamedSize.Caption:
                    return 12;
                case NamedSize.Medium:
                    return 16;
                case NamedSize.Large:
                case NamedSize.Subtitle:
                    return 20;
                case NamedSize.Title:
                    return 24;
                case NamedSize.Header:
                    return 46;
                default:
                    return 14;
            }
        }

        public Color GetNamedColor(string name)
        {
            return Color.Default;
        }

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            var response = await _http.GetAsync(uri, cancellationToken);
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadAsStreamAsync(cancellationToken);
        }

        public IIsolatedStorageFile GetUserStoreForApplication()
        {
            return new IsolatedStorage();
        }

        public void OpenUriAction(Uri uri)
        {
            Xamarin.Essentials.Browser.OpenAsync(uri.ToString());
        }

        /// <summary>
        /// Runs the callback on the loop every interval while it answers true.
        /// </summary>
        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => _loop.Enqueue(() =>
            {
                if (!callback())
                {
                    timer.Dispose();
                    lock (_timers)
                    {
                        _timers.Remove(timer);
                    }
                }
            }), null, Timeout.Infinite, Timeout.Infinite);
            lock (_timers)
            {
                // Kept here so that the timer is not collected while it runs.
                _timers.Add(timer);
            }
            timer.Change(interval, interval);
        }

        public void QuitApplication()
        {
        }

        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            return new SizeRequest(new Size(100, 40));
        }

        /// <summary>
        /// A 1080 x 1920 screen at 3 pixels a unit.
        /// </summary>
        sealed class PhoneInfo : DeviceInfo
        {
            public override Size PixelScreenSize => new Size(1080, 1920);

            public override Size ScaledScreenSize => new Size(360, 640);

            public override double ScalingFactor => 3;
        }

        /// <summary>
        /// The app's isolated storage (Forms keeps its image cache there): the folder "isolated" in the phone's data folder.
        /// </summary>
        sealed class IsolatedStorage : IIsolatedStorageFile
        {
            static string Full(string path) => Path.Combine(Directory.CreateDirectory(Path.Combine(Xamarin.Essentials.FileSystem.Root, "isolated")).FullName, path);

            public Task CreateDirectoryAsync(string path)
            {
                Directory.CreateDirectory(Full(path));
                return Task.CompletedTask;
            }

            public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));

            public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));

            public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));

            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);

            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
        }

        sealed class SystemResources : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources()
            {
                return new ResourceDictionary();
            }
        }
    }

    /// <summary>
    /// The soft keyboard: shown while typing, hidden when the app dismisses it.
    /// </summary>
    public sealed class Keyboard : IForceKeyboardDismissalService
    {
        public static bool Shown { get; set; }

        public static int Dismissals { get; private set; }

        public void DismissKeyboard()
        {
            Shown = false;
            Dismissals++;
        }
    }

    /// <summary>
    /// Animation frames: while an animation runs, a frame every 15 ms on the loop, each one
    /// moving time on by 250 ms so that animations end after a frame or a few.
    /// </summary>
    public sealed class PhoneTicker : Ticker
    {
        readonly MainLoop _loop;
        Timer _timer;

        public PhoneTicker(MainLoop loop)
        {
            _loop = loop;
        }

        protected override void EnableTimer()
        {
            _timer ??= new Timer(_ => _loop.Enqueue(() => SendSignals(250), frame: true), null, 15, 15);
        }

        protected override void DisableTimer()
        {
            _timer?.Dispose();
            _timer = null;
        }
    }
}
