// Stand-in for the phone platform's part of Xamarin.Forms: main thread, timers, animation ticker, sizes, storage.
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
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Phone
{
    /// <summary>The UI thread: one dedicated thread running queued work in order; also the SynchronizationContext there.</summary>
    public class MainLoop : SynchronizationContext
    {
        readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        readonly List<TimerEntry> timers = new List<TimerEntry>();
        readonly Thread thread;
        int pending;
        /// <summary>Receives the exceptions that reach the loop (an app crash on a real phone).</summary>
        public Action<Exception> Crashed = e => Console.Error.WriteLine(e);

        class TimerEntry { public DateTime Due; public bool Repeating; }

        public MainLoop()
        {
            thread = new Thread(() =>
            {
                SetSynchronizationContext(this);
                foreach (var action in queue.GetConsumingEnumerable())
                {
                    try { action(); }
                    catch (Exception e) { Crashed(e); }
                    finally { Interlocked.Decrement(ref pending); }
                }
            }) { IsBackground = true, Name = "main" };
            thread.Start();
        }

        public bool IsMainThread => Thread.CurrentThread == thread;

        public void Post(Action action)
        {
            Interlocked.Increment(ref pending);
            queue.Add(action);
        }

        public override void Post(SendOrPostCallback d, object state) => Post(() => d(state));
        public override void Send(SendOrPostCallback d, object state) => Invoke(() => { d(state); return 0; });
        public override SynchronizationContext CreateCopy() => this;

        /// <summary>Runs a function on the main thread and waits for its result.</summary>
        public T Invoke<T>(Func<T> func)
        {
            if (IsMainThread) return func();
            var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            Post(() => { try { done.SetResult(func()); } catch (Exception e) { done.SetException(e); } });
            return done.Task.GetAwaiter().GetResult();
        }

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            var entry = new TimerEntry { Due = DateTime.UtcNow + interval };
            lock (timers) timers.Add(entry);
            Timer timer = null;
            timer = new Timer(_ => Post(() =>
            {
                bool again = false;
                try { again = callback(); }
                finally
                {
                    lock (timers)
                        if (again) { entry.Due = DateTime.UtcNow + interval; entry.Repeating = true; }
                        else timers.Remove(entry);
                    if (again) timer.Change(interval, Timeout.InfiniteTimeSpan); else timer.Dispose();
                }
            }), null, interval, Timeout.InfiniteTimeSpan);
        }

        /// <summary>True while work is queued or running, or a timer that has not yet repeated falls due within the window.</summary>
        public bool IsBusy(TimeSpan window)
        {
            if (Volatile.Read(ref pending) > 0) return true;
            lock (timers) return timers.Any(t => !t.Repeating && t.Due <= DateTime.UtcNow + window);
        }
    }

    /// <summary>Counts the HTTP requests in flight in this process (HttpClient's diagnostics events).</summary>
    public class HttpWatch : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
    {
        int inFlight;
        public int InFlight => Volatile.Read(ref inFlight);
        public HttpWatch() => DiagnosticListener.AllListeners.Subscribe(this);
        public void OnNext(DiagnosticListener listener)
        {
            if (listener.Name == "HttpHandlerDiagnosticListener")
                listener.Subscribe(this, name => name.StartsWith("System.Net.Http.HttpRequestOut", StringComparison.Ordinal));
        }
        public void OnNext(KeyValuePair<string, object> e)
        {
            if (e.Key.EndsWith(".Start", StringComparison.Ordinal)) Interlocked.Increment(ref inFlight);
            else if (e.Key.EndsWith(".Stop", StringComparison.Ordinal)) Interlocked.Decrement(ref inFlight);
        }
        public void OnCompleted() { }
        public void OnError(Exception error) { }
    }

    /// <summary>Drives Xamarin.Forms animations: signals every 16 ms on the main thread while enabled.</summary>
    public class PhoneTicker : Ticker
    {
        readonly MainLoop loop;
        Timer timer;
        public bool Running { get; private set; }
        public PhoneTicker(MainLoop loop) => this.loop = loop;
        /// <summary>
        /// Fires every 16 ms from a thread-pool timer and queues each signal on the main loop,
        /// instead of following the display's frames as the Android ticker does.
        /// </summary>
        protected override void EnableTimer() { Running = true; timer = new Timer(_ => loop.Post(() => SendSignals()), null, 0, 16); }
        protected override void DisableTimer() { Running = false; timer?.Dispose(); }
    }

    public class PhoneDeviceInfo : DeviceInfo
    {
        /// <summary>
        /// The orientation stays portrait and the sizes below are fixed, whereas on Android they
        /// follow the real display and its rotation.
        /// </summary>
        public PhoneDeviceInfo() => CurrentOrientation = DeviceOrientation.Portrait;
        public override Size PixelScreenSize => new Size(1080, 1920);
        public override Size ScaledScreenSize => new Size(360, 640);
        public override double ScalingFactor => 3;
    }

    public class PlatformServices : IPlatformServices
    {
        static readonly HttpClient http = new HttpClient();
        readonly MainLoop loop;
        readonly string dataDir;
        public readonly PhoneTicker Ticker;

        public PlatformServices(MainLoop loop, string dataDir)
        {
            this.loop = loop;
            this.dataDir = dataDir;
            Ticker = new PhoneTicker(loop);
        }

        public bool IsInvokeRequired => !loop.IsMainThread;
        /// <summary>
        /// Always light in this stub; on Android this follows the system's dark-mode setting.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;
        public string RuntimePlatform => Device.Android;
        public void BeginInvokeOnMainThread(Action action) => loop.Post(action);
        public Ticker CreateTicker() => Ticker;
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
        public string GetHash(string input) => GetMD5Hash(input);
        public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();
        public Color GetNamedColor(string name) => Color.Default;
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => http.GetStreamAsync(uri, cancellationToken);
        public IIsolatedStorageFile GetUserStoreForApplication() => new FolderStore(Path.Combine(dataDir, "store"));
        /// <summary>
        /// Only prints the address, where Android hands it to another app to open.
        /// </summary>
        public void OpenUriAction(Uri uri) => Console.WriteLine("Phone: opens " + uri);
        public void StartTimer(TimeSpan interval, Func<bool> callback) => loop.StartTimer(interval, callback);
        /// <summary>
        /// Only prints a line; on Android the app actually closes.
        /// </summary>
        public void QuitApplication() => Console.WriteLine("Phone: the app quits");
        /// <summary>
        /// Every view measures 40 by 20 whatever the constraints, while Android measures the view's
        /// native control.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(40, 20));

        /// <summary>Android's text sizes in scaled pixels.</summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
        {
            NamedSize.Micro => 10, NamedSize.Medium => 17, NamedSize.Large => 22, NamedSize.Body => 16,
            NamedSize.Header => 96, NamedSize.Title => 24, NamedSize.Subtitle => 16, NamedSize.Caption => 12, _ => 14,
        };
    }

    /// <summary>The app's isolated storage: a folder in the phone's data folder.</summary>
    public class FolderStore : IIsolatedStorageFile
    {
        readonly string root;
        public FolderStore(string root) => Directory.CreateDirectory(this.root = root);
        string P(string path) => Path.Combine(root, path);
        public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(P(path)));
        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(P(path)));
        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(P(path)));
        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(P(path))));
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => Task.FromResult<Stream>(new FileStream(P(path), mode, access, share));
    }

    public class SystemResources : ISystemResourcesProvider
    {
        /// <summary>
        /// Empty in this stub, while the Android provider supplies built-in styles such as those
        /// named in Device.Styles.
        /// </summary>
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    /// <summary>Application.Properties, kept as text values in properties.json in the data folder.</summary>
    public class PropertiesFile : IDeserializer
    {
        readonly string file;
        public PropertiesFile(string dataDir) => file = Path.Combine(dataDir, "properties.json");
        /// <summary>
        /// Values are saved as text, so an int stored in Properties comes back as a string, unlike
        /// Xamarin.Forms, which keeps each value's type.
        /// </summary>
        public Task<IDictionary<string, object>> DeserializePropertiesAsync() => Task.FromResult<IDictionary<string, object>>(
            File.Exists(file) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file)).ToDictionary(p => p.Key, p => (object)p.Value) : new Dictionary<string, object>());
        public Task SerializePropertiesAsync(IDictionary<string, object> properties)
        {
            File.WriteAllText(file, JsonSerializer.Serialize(properties.ToDictionary(p => p.Key, p => p.Value?.ToString())));
            return Task.CompletedTask;
        }
    }
}
