// Stand-in for the Android platform's part of Xamarin.Forms (what Forms.Init and the activity
// provide on a phone): the main-loop thread with its SynchronizationContext and timers,
// Device.PlatformServices, the system styles, the screen's size and the app's isolated store.
// It renders nothing; StandInPhone prints the pages as text.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Phone
{
    /// <summary>The phone's main (UI) thread: one queue of work items and the timers started on it.</summary>
    public sealed class MainLoop : SynchronizationContext
    {
        sealed class LoopTimer { public DateTime Due; public TimeSpan Interval; public Func<bool> Callback; }

        readonly object gate = new object();
        readonly Queue<Action> queue = new Queue<Action>();
        readonly List<LoopTimer> timers = new List<LoopTimer>();
        readonly Thread thread;
        bool busy;
        DateTime lastActivity = DateTime.UtcNow;

        /// <summary>Runs after each work item (the phone notices page changes there).</summary>
        public Action AfterEach;

        public MainLoop()
        {
            thread = new Thread(Run) { IsBackground = true, Name = "main" };
            thread.Start();
        }

        public bool IsMainThread => Thread.CurrentThread == thread;

        public override SynchronizationContext CreateCopy() => this;

        public override void Post(SendOrPostCallback d, object state) => Enqueue(() => d(state));

        public override void Send(SendOrPostCallback d, object state)
        {
            if (IsMainThread) d(state);
            else Invoke(() => d(state), Timeout.InfiniteTimeSpan);
        }

        public void Enqueue(Action action)
        {
            lock (gate)
            {
                queue.Enqueue(action);
                lastActivity = DateTime.UtcNow;
                Monitor.PulseAll(gate);
            }
        }

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            lock (gate)
            {
                timers.Add(new LoopTimer { Due = DateTime.UtcNow + interval, Interval = interval, Callback = callback });
                Monitor.PulseAll(gate);
            }
        }

        /// <summary>Runs the function on the main thread and returns its result (waits at most the timeout).</summary>
        public T Invoke<T>(Func<T> func, TimeSpan timeout)
        {
            if (IsMainThread) return func();
            T result = default(T);
            Exception error = null;
            var done = new ManualResetEventSlim();
            Enqueue(() =>
            {
                try { result = func(); } catch (Exception e) { error = e; }
                done.Set();
            });
            if (!done.Wait(timeout)) throw new TimeoutException("the phone's main thread is not responding");
            if (error != null) System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(error).Throw();
            return result;
        }

        public void Invoke(Action action, TimeSpan timeout) => Invoke(() => { action(); return 0; }, timeout);

        /// <summary>
        /// Waits until nothing is queued or running and nothing arrived for the quiet period.
        /// Timers due later do not count. Returns false if the loop stays busy past the limit.
        /// </summary>
        public bool WaitIdle(TimeSpan quiet, TimeSpan limit)
        {
            var end = DateTime.UtcNow + limit;
            while (DateTime.UtcNow < end)
            {
                lock (gate)
                {
                    if (queue.Count == 0 && !busy && DateTime.UtcNow - lastActivity >= quiet) return true;
                }
                Thread.Sleep(10);
            }
            return false;
        }

        /// <summary>An exception the app left unhandled: on a phone it ends the app; here it is reported.</summary>
        public static void Report(Exception e) =>
            Console.Out.WriteLine("[phone] unhandled exception on the main thread: " + e);

        void Run()
        {
            SetSynchronizationContext(this);
            while (true)
            {
                Action next = null;
                bool fromTimer = false;
                lock (gate)
                {
                    while (next == null)
                    {
                        if (queue.Count > 0)
                        {
                            next = queue.Dequeue();
                            break;
                        }
                        var now = DateTime.UtcNow;
                        var timer = timers.OrderBy(t => t.Due).FirstOrDefault();
                        if (timer != null && timer.Due <= now)
                        {
                            timers.Remove(timer);
                            fromTimer = true;
                            next = () =>
                            {
                                if (timer.Callback())
                                {
                                    lock (gate) { timer.Due = DateTime.UtcNow + timer.Interval; timers.Add(timer); }
                                }
                            };
                            break;
                        }
                        if (timer == null) Monitor.Wait(gate);
                        else Monitor.Wait(gate, timer.Due - now);
                    }
                    busy = true;
                }
                try
                {
                    next();
                    AfterEach?.Invoke();
                }
                catch (Exception e)
                {
                    Report(e);
                }
                lock (gate)
                {
                    busy = false;
                    // A timer's own run does not hold off idleness; what it queues does.
                    if (!fromTimer) lastActivity = DateTime.UtcNow;
                }
            }
        }
    }

    /// <summary>Device.PlatformServices of an Android phone.</summary>
    sealed class PlatformServices : IPlatformServices
    {
        static readonly HttpClient http = new HttpClient();
        readonly MainLoop loop;
        readonly string storeFolder;

        public PlatformServices(MainLoop loop, string storeFolder)
        {
            this.loop = loop;
            this.storeFolder = storeFolder;
        }

        public bool IsInvokeRequired => !loop.IsMainThread;

        public string RuntimePlatform => Device.Android;

        /// <summary>
        /// Android's platform reports the system's light or dark setting. Here the theme comes only
        /// from the PHONE_THEME environment variable, parsed ignoring case. An unset or unknown
        /// value gives Unspecified.
        /// </summary>
        public OSAppTheme RequestedTheme =>
            Enum.TryParse(Environment.GetEnvironmentVariable("PHONE_THEME"), true, out OSAppTheme theme) ? theme : OSAppTheme.Unspecified;

        public void BeginInvokeOnMainThread(Action action) => loop.Enqueue(action);

        public void StartTimer(TimeSpan interval, Func<bool> callback) => loop.StartTimer(interval, callback);

        public Ticker CreateTicker() => new PhoneTicker(loop);

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
            {
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
            }
        }

        // Android's named font sizes in device-independent units.
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Body: return 16;
                case NamedSize.Caption: return 12;
                case NamedSize.Header: return 96;
                case NamedSize.Title: return 24;
                case NamedSize.Subtitle: return 16;
                default: return 14;
            }
        }

        /// <summary>
        /// Every name gives Color.Default here, while Android's platform maps its named system
        /// colours to real values.
        /// </summary>
        public Color GetNamedColor(string name) => Color.Default;

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            var response = await http.GetAsync(uri, cancellationToken).ConfigureAwait(false);
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadAsStreamAsync().ConfigureAwait(false);
        }

        public IIsolatedStorageFile GetUserStoreForApplication() => new FolderStore(storeFolder);

        /// <summary>
        /// Android's platform opens the address in another app through a view intent; here the
        /// address is only printed.
        /// </summary>
        public void OpenUriAction(Uri uri) => Console.Out.WriteLine("[browser] " + uri);

        public void QuitApplication() => Console.Out.WriteLine("[phone] the app quit");

        /// <summary>
        /// What a native view would measure: text as lines of characters at the font's size,
        /// controls at Android's touch size.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            string text;
            double fontSize, minWidth = 0, minHeight = 0;
            switch (view)
            {
                case Label l: text = l.FormattedText?.ToString() ?? l.Text; fontSize = l.FontSize; break;
                case Button b: text = b.Text; fontSize = b.FontSize; minWidth = 88; minHeight = 48; break;
                case Entry e: text = string.IsNullOrEmpty(e.Text) ? e.Placeholder : e.Text; fontSize = e.FontSize; minWidth = 120; minHeight = 48; break;
                case Editor e: text = e.Text; fontSize = e.FontSize; minWidth = 120; minHeight = 48; break;
                case Picker p: text = p.SelectedItem?.ToString() ?? p.Title; fontSize = p.FontSize; minWidth = 120; minHeight = 48; break;
                case Switch _: return new SizeRequest(new Size(52, 32));
                case CheckBox _: return new SizeRequest(new Size(32, 32));
                case ActivityIndicator _: return new SizeRequest(new Size(48, 48));
                case Image _: return new SizeRequest(new Size(48, 48));
                default:
                    return new SizeRequest(new Size(
                        double.IsInfinity(widthConstraint) ? PhoneDeviceInfo.Width : widthConstraint,
                        double.IsInfinity(heightConstraint) ? 300 : Math.Min(heightConstraint, 300)));
            }
            double charWidth = fontSize * 0.6, lineHeight = fontSize * 1.4;
            double width = (text ?? "").Length * charWidth;
            int lines = Math.Max(1, (text ?? "").Split('\n').Length);
            if (!double.IsInfinity(widthConstraint) && width > widthConstraint && widthConstraint > 0)
            {
                lines += (int)Math.Ceiling(width / widthConstraint) - 1;
                width = widthConstraint;
            }
            return new SizeRequest(new Size(Math.Max(width, minWidth), Math.Max(lines * lineHeight, minHeight)));
        }
    }

    /// <summary>A phone of 411 x 823 device-independent units (2.625 pixels each).</summary>
    sealed class PhoneDeviceInfo : DeviceInfo
    {
        public const double Width = 411, Height = 823;
        public override Size PixelScreenSize => new Size(Width * ScalingFactor, Height * ScalingFactor);
        public override Size ScaledScreenSize => new Size(Width, Height);
        public override double ScalingFactor => 2.625;
    }

    /// <summary>
    /// Animation clock: while animations run, each main-loop turn advances them by a long step,
    /// so they end at once (nothing is drawn).
    /// </summary>
    sealed class PhoneTicker : Ticker
    {
        readonly MainLoop loop;
        bool enabled;

        public PhoneTicker(MainLoop loop) { this.loop = loop; }

        protected override void EnableTimer()
        {
            enabled = true;
            loop.Enqueue(Tick);
        }

        protected override void DisableTimer() => enabled = false;

        void Tick()
        {
            if (!enabled) return;
            SendSignals(10000);
            if (enabled) loop.Enqueue(Tick);
        }
    }

    /// <summary>The isolated store Forms keeps its own files in (a folder in the phone's data folder).</summary>
    sealed class FolderStore : IIsolatedStorageFile
    {
        readonly string root;

        public FolderStore(string root) { this.root = root; }

        string PathOf(string path) => Path.Combine(root, path);

        public Task CreateDirectoryAsync(string path) { Directory.CreateDirectory(PathOf(path)); return Task.CompletedTask; }

        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(PathOf(path)));

        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(PathOf(path)));

        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(PathOf(path))));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) =>
            OpenFileAsync(path, mode, access, FileShare.Read);

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share)
        {
            // Missing parent folders are created before the file is opened, so a write into an
            // absent folder succeeds here. IsolatedStorageFile.OpenFile, which Android's store
            // wraps, does not create folders.
            Directory.CreateDirectory(Path.GetDirectoryName(PathOf(path)));
            return Task.FromResult<Stream>(new FileStream(PathOf(path), mode, access, share));
        }
    }

    /// <summary>The platform's styles behind Device.Styles (Android's text sizes).</summary>
    sealed class SystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            var resources = new ResourceDictionary();
            void Add(string key, double size) =>
                resources[key] = new Style(typeof(Label)) { Setters = { new Setter { Property = Label.FontSizeProperty, Value = size } } };
            Add(Device.Styles.BodyStyleKey, 16);
            Add(Device.Styles.TitleStyleKey, 24);
            Add(Device.Styles.SubtitleStyleKey, 16);
            Add(Device.Styles.CaptionStyleKey, 12);
            Add(Device.Styles.ListItemTextStyleKey, 16);
            Add(Device.Styles.ListItemDetailTextStyleKey, 14);
            return resources;
        }
    }
}
