// Stands in for what Android and the MAUI platform provide to the app: the main (UI) thread and the Essentials it calls.
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Text.Json;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Storage;

namespace Host;

public static class PhonePlatform
{
    static Network _network = new();

    public static UiThread Ui { get; } = new();

    /// <summary>Installs the dispatcher and Essentials: Preferences in {dataFolder}/preferences.json, AppDataDirectory
    /// {dataFolder}/appdata, online. Calling it again points them at another folder (for several tests in one process).</summary>
    public static void Install(string dataFolder)
    {
        dataFolder = Path.GetFullPath(dataFolder);
        Directory.CreateDirectory(Path.Combine(dataFolder, "appdata"));
        Directory.CreateDirectory(Path.Combine(dataFolder, "cache"));
        HttpWatch.Start();
        DispatcherProvider.SetCurrent(Ui);
        Set(typeof(MainThread), "SetCustomImplementation", (Func<bool>)(() => !Ui.IsDispatchRequired), (Action<Action>)(a => Ui.Dispatch(a)));
        Set(typeof(Preferences), "SetDefault", new JsonPreferences(Path.Combine(dataFolder, "preferences.json")));
        Set(typeof(FileSystem), "SetCurrent", new Folders(dataFolder));
        Set(typeof(Connectivity), "SetCurrent", _network = new Network());
        Set(typeof(AppInfo), "SetCurrent", new PhoneAppInfo());
        Set(typeof(DeviceDisplay), "SetCurrent", new PhoneDisplay());
        DependencyService.RegisterSingleton<Microsoft.Maui.Controls.Internals.IFontNamedSizeService>(new FontSizes());
    }

    /// <summary>The network; a change raises Connectivity.ConnectivityChanged on the UI thread.</summary>
    public static bool Online
    {
        get => _network.Online;
        set
        {
            if (_network.Online == value) return;
            _network.Online = value;
            Ui.Dispatch(_network.Raise);
        }
    }

    // The platform fills these through the framework's internal setters.
    static void Set(Type type, string method, params object[] args) =>
        type.GetMethod(method, BindingFlags.Static | BindingFlags.NonPublic)!.Invoke(null, args);

    sealed class JsonPreferences(string file) : IPreferences
    {
        readonly Dictionary<string, Dictionary<string, string>> _all = File.Exists(file)
            ? JsonSerializer.Deserialize<Dictionary<string, Dictionary<string, string>>>(File.ReadAllText(file))! : new();

        T Use<T>(string? shared, bool save, Func<Dictionary<string, string>, T> use)
        {
            lock (_all)
            {
                if (!_all.TryGetValue(shared ?? "", out var values)) _all[shared ?? ""] = values = new();
                var result = use(values);
                if (save) File.WriteAllText(file, JsonSerializer.Serialize(_all));
                return result;
            }
        }

        public bool ContainsKey(string key, string? sharedName = null) => Use(sharedName, false, v => v.ContainsKey(key));
        public void Remove(string key, string? sharedName = null) => Use(sharedName, true, v => v.Remove(key));
        public void Clear(string? sharedName = null) => Use(sharedName, true, v => { v.Clear(); return 0; });

        /// <summary>
        /// Unlike MAUI's Preferences, which supports only a fixed set of value types and throws for
        /// others, this stub stores any value that Convert.ToString can turn into text.
        /// </summary>
        public void Set<T>(string key, T value, string? sharedName = null) => Use(sharedName, true, v =>
            value is null ? v.Remove(key) : (v[key] = value is DateTime d ? d.ToBinary().ToString(CultureInfo.InvariantCulture) : Convert.ToString(value, CultureInfo.InvariantCulture)!) != null);

        public T Get<T>(string key, T defaultValue, string? sharedName = null) => Use(sharedName, false, v =>
        {
            if (!v.TryGetValue(key, out var s)) return defaultValue;
            var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            return (T)(type == typeof(DateTime) ? DateTime.FromBinary(long.Parse(s, CultureInfo.InvariantCulture))
                : type == typeof(DateTimeOffset) ? DateTimeOffset.Parse(s, CultureInfo.InvariantCulture)
                : Convert.ChangeType(s, type, CultureInfo.InvariantCulture));
        });
    }

    sealed class Folders(string data) : IFileSystem
    {
        public string CacheDirectory => Path.Combine(data, "cache");
        public string AppDataDirectory => Path.Combine(data, "appdata");
        /// <summary>
        /// This reads files from the program's own base folder rather than from an installed app
        /// package, so it finds only files copied next to the program.
        /// </summary>
        public Task<Stream> OpenAppPackageFileAsync(string filename) => Task.FromResult<Stream>(File.OpenRead(Path.Combine(AppContext.BaseDirectory, filename)));
        public Task<bool> AppPackageFileExistsAsync(string filename) => Task.FromResult(File.Exists(Path.Combine(AppContext.BaseDirectory, filename)));
    }

    sealed class Network : IConnectivity
    {
        public bool Online = true;
        public NetworkAccess NetworkAccess => Online ? NetworkAccess.Internet : NetworkAccess.None;
        /// <summary>
        /// Unlike a real phone, this reports only a WiFi profile while online and nothing else.
        /// </summary>
        public IEnumerable<ConnectionProfile> ConnectionProfiles => Online ? [ConnectionProfile.WiFi] : [];
        public event EventHandler<ConnectivityChangedEventArgs>? ConnectivityChanged;
        public void Raise() => ConnectivityChanged?.Invoke(this, new(NetworkAccess, ConnectionProfiles));
    }

    sealed class PhoneAppInfo : IAppInfo
    {
        // The installed app is the assembly of the running Application.
        static AssemblyName App => (Application.Current?.GetType().Assembly ?? Assembly.GetEntryAssembly()!).GetName();
        public string PackageName => App.Name!;
        public string Name => App.Name!;
        public Version Version => App.Version!;
        public string VersionString => Version.ToString(3);
        public string BuildString => Version.Revision.ToString(CultureInfo.InvariantCulture);
        /// <summary>
        /// The theme is always Light here; on a phone it follows the system setting.
        /// </summary>
        public AppTheme RequestedTheme => AppTheme.Light;
        public AppPackagingModel PackagingModel => AppPackagingModel.Packaged;
        public LayoutDirection RequestedLayoutDirection => LayoutDirection.LeftToRight;
        /// <summary>
        /// This does nothing, whereas on Android it opens the app's system settings page.
        /// </summary>
        public void ShowSettingsUI() { }
    }

    sealed class PhoneDisplay : IDeviceDisplay
    {
        /// <summary>
        /// The value is only stored and has no effect; on a phone it keeps the screen awake.
        /// </summary>
        public bool KeepScreenOn { get; set; }
        /// <summary>
        /// These display metrics are fixed values rather than read from a device.
        /// </summary>
        public DisplayInfo MainDisplayInfo { get; } = new(1080, 2400, 2.75, DisplayOrientation.Portrait, DisplayRotation.Rotation0, 60);
        /// <summary>
        /// Handlers are dropped and the event is never raised, unlike MAUI, which raises it when
        /// the display changes.
        /// </summary>
        public event EventHandler<DisplayInfoChangedEventArgs>? MainDisplayInfoChanged { add { } remove { } }
    }

    // Android's sizes of FontSize="Small", "Medium", ... in XAML.
    sealed class FontSizes : Microsoft.Maui.Controls.Internals.IFontNamedSizeService
    {
        /// <summary>
        /// The element type and the useOldSizes flag are ignored, so each named size gives the same
        /// value for every control.
        /// </summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
        {
            NamedSize.Micro => 10, NamedSize.Small => 14, NamedSize.Medium => 17, NamedSize.Large => 22,
            NamedSize.Body => 16, NamedSize.Caption => 12, NamedSize.Header => 96, NamedSize.Title => 24, NamedSize.Subtitle => 16,
            _ => 14
        };
    }
}

/// <summary>The phone's main thread: one thread with a SynchronizationContext that runs queued work in order.</summary>
public sealed class UiThread : SynchronizationContext, IDispatcher, IDispatcherProvider
{
    readonly BlockingCollection<Action> _work = new();
    readonly Thread _thread;
    long _lastWork;
    volatile bool _running;

    internal UiThread()
    {
        _thread = new Thread(Loop) { IsBackground = true, Name = "UI" };
        _thread.Start();
    }

    /// <summary>An exception that escaped the app's code (on a phone the app would crash).</summary>
    public event Action<Exception>? Unhandled;

    public bool IsDispatchRequired => Thread.CurrentThread != _thread;

    void Loop()
    {
        SetSynchronizationContext(this);
        foreach (var work in _work.GetConsumingEnumerable())
        {
            _running = true;
            try { work(); }
            catch (Exception e) { Unhandled?.Invoke(e); }
            _lastWork = Environment.TickCount64;
            _running = false;
        }
    }

    public IDispatcher? GetForCurrentThread() => IsDispatchRequired ? null : this;

    public bool Dispatch(Action action)
    {
        _work.Add(action);
        return true;
    }

    public bool DispatchDelayed(TimeSpan delay, Action action)
    {
        Task.Delay(delay).ContinueWith(_ => Dispatch(action));
        return true;
    }

    public IDispatcherTimer CreateTimer() => new Timer(this);

    public override void Post(SendOrPostCallback d, object? state) => Dispatch(() => d(state));
    public override void Send(SendOrPostCallback d, object? state) => Invoke(() => d(state));
    public override SynchronizationContext CreateCopy() => this;

    public void Invoke(Action action) => Invoke<object?>(() => { action(); return null; });

    /// <summary>Runs the function on the UI thread and waits for it; its exception is thrown here.</summary>
    public T Invoke<T>(Func<T> func)
    {
        if (!IsDispatchRequired) return func();
        var done = new TaskCompletionSource<T>();
        Dispatch(() =>
        {
            try { done.SetResult(func()); }
            catch (Exception e) { done.SetException(e); }
        });
        return done.Task.GetAwaiter().GetResult();
    }

    /// <summary>Waits until no UI work has run for idleMs and no HTTP request is in flight (at most maxMs).</summary>
    public void WaitIdle(int idleMs = 300, int maxMs = 20000)
    {
        var end = Environment.TickCount64 + maxMs;
        while (Environment.TickCount64 < end && (_running || _work.Count > 0 || HttpWatch.InFlight > 0 || Environment.TickCount64 - _lastWork < idleMs))
            Thread.Sleep(20);
    }

    sealed class Timer(UiThread ui) : IDispatcherTimer
    {
        System.Threading.Timer? _timer;

        public TimeSpan Interval { get; set; }
        public bool IsRepeating { get; set; } = true;
        public bool IsRunning => _timer != null;
        public event EventHandler? Tick;

        public void Start()
        {
            Stop();
            var interval = Interval > TimeSpan.Zero ? Interval : TimeSpan.FromMilliseconds(1);
            _timer = new System.Threading.Timer(_ => ui.Dispatch(OnTick), null, interval, IsRepeating ? interval : Timeout.InfiniteTimeSpan);
        }

        public void Stop()
        {
            _timer?.Dispose();
            _timer = null;
        }

        void OnTick()
        {
            if (_timer == null) return;
            if (!IsRepeating) Stop();
            Tick?.Invoke(this, EventArgs.Empty);
        }
    }
}

/// <summary>Counts HTTP requests in flight (.NET's HTTP diagnostics), so that a command waits for their answers.</summary>
sealed class HttpWatch : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object?>>
{
    static int _inFlight;
    static IDisposable? _subscription;

    public static int InFlight => Volatile.Read(ref _inFlight);

    public static void Start() => _subscription ??= DiagnosticListener.AllListeners.Subscribe(new HttpWatch());

    public void OnNext(DiagnosticListener listener)
    {
        if (listener.Name == "HttpHandlerDiagnosticListener")
            listener.Subscribe(this, name => name is "System.Net.Http.Request" or "System.Net.Http.Response");
    }

    public void OnNext(KeyValuePair<string, object?> e) => Interlocked.Add(ref _inFlight, e.Key == "System.Net.Http.Request" ? 1 : -1);
    public void OnCompleted() { }
    public void OnError(Exception error) { }
}
