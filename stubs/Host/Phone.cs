// Stands in for the phone's activity and the MAUI platform: starts the app, gives its window and pages stand-in
// handlers, shows its alerts, and takes the user's taps and typing as text commands.
using System.Reflection;
using CommunityToolkit.Maui.Views;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Hosting;

namespace Host;

public sealed class Phone : IDisposable
{
    static readonly MethodInfo _sendTapped = typeof(TapGestureRecognizer).GetMethod("SendTapped", BindingFlags.Instance | BindingFlags.NonPublic)!;
    readonly List<AlertArguments> _alerts = new();
    IMauiContext _context = null!;

    Phone(TextWriter output) => Out = output;

    public MauiApp MauiApp { get; private set; } = null!;
    public Window Window { get; private set; } = null!;
    public TextWriter Out { get; }

    /// <summary>Exceptions that escaped the app's code (each would have crashed the app on a phone).</summary>
    public List<Exception> Errors { get; } = new();

    /// <summary>The open alerts, the top one last.</summary>
    public IReadOnlyList<AlertArguments> Alerts => _alerts;

    public Page? CurrentPage => Window.Navigation.ModalStack.LastOrDefault() ?? (Window.Page as Shell)?.CurrentPage ?? Window.Page;

    /// <summary>Starts the app as the phone does (after PhonePlatform.Install) and waits until it has settled.</summary>
    public static Phone Start(Func<MauiApp> createMauiApp, TextWriter? output = null)
    {
        var phone = new Phone(output ?? Console.Out);
        PhonePlatform.Ui.Unhandled += phone.OnUnhandled;
        PhonePlatform.Ui.Invoke(() => phone.Launch(createMauiApp));
        PhonePlatform.Ui.WaitIdle();
        return phone;
    }

    void Launch(Func<MauiApp> createMauiApp)
    {
        MauiApp = createMauiApp();
        var app = MauiApp.Services.GetRequiredService<IApplication>();
        app.Handler = new StandInHandler(new MauiContext(MauiApp.Services));
        _context = new MauiContext(new WindowServices(MauiApp.Services.CreateScope().ServiceProvider, ShowAlert));
        Window = (Window)app.CreateWindow(new ActivationState(_context));
        Window.DescendantAdded += (_, e) => Attach(e.Element);
        Window.Handler = new StandInHandler(_context);
        foreach (var element in Window.GetVisualTreeDescendants().OfType<Element>()) Attach(element);
        if (Window.Page is Shell shell)
        {
            // As the platform's shell renderers do, the page of the ShellContent shown is created once it is shown.
            foreach (var level in new Element[] { shell }.Concat(shell.Items).Concat(shell.Items.SelectMany(i => i.Items)))
                level.PropertyChanged += (_, e) =>
                {
                    if (e.PropertyName == "CurrentItem") PhonePlatform.Ui.Dispatch(() => ShowShellContent(shell));
                };
            ShowShellContent(shell);
        }
        ((IWindow)Window).Created();
        ((IWindow)Window).Activated();
    }

    void Attach(Element element)
    {
        if (element is Page { Handler: null } page) page.Handler = new StandInHandler(_context);
    }

    static void ShowShellContent(Shell shell) => (shell.CurrentItem?.CurrentItem?.CurrentItem as IShellContentController)?.GetOrCreateContent();

    Task<bool> ShowAlert(Page page, AlertArguments alert)
    {
        _alerts.Add(alert);
        return alert.Result.Task;
    }

    void OnUnhandled(Exception e)
    {
        Errors.Add(e);
        Out.WriteLine("[crash] " + e);
    }

    /// <summary>The screen as text.</summary>
    public string Show() => PhonePlatform.Ui.Invoke(() => new Screen(this).ToString());

    /// <summary>Runs one command; returns its message, if any, and the screen once the app has settled.</summary>
    public string Run(string line)
    {
        var (verb, rest) = Split(line);
        string? message = null;
        try { message = PhonePlatform.Ui.Invoke(() => Execute(verb, rest)); }
        catch (Exception e) { OnUnhandled(e); }
        // `wait N` sleeps N seconds off the UI thread, so timers and server replies can run before
        // the screen is taken.
        if (verb == "wait" && double.TryParse(rest, System.Globalization.CultureInfo.InvariantCulture, out var seconds))
            Thread.Sleep(TimeSpan.FromSeconds(seconds));
        PhonePlatform.Ui.WaitIdle();
        return (message == null ? "" : message + "\n") + Show();
    }

    /// <summary>Shows the screen, then runs commands until `quit` or the end of input; with echo, prints each command first.</summary>
    public void Repl(TextReader input, bool echo)
    {
        Out.WriteLine(Show());
        while (true)
        {
            if (!echo) Out.Write("> ");
            if (input.ReadLine()?.Trim() is not { } line) return;
            if (line is "" || line.StartsWith('#')) continue;
            if (echo) Out.WriteLine("> " + line);
            if (line == "quit") return;
            Out.WriteLine(Run(line));
        }
    }

    string? Execute(string verb, string rest)
    {
        var screen = new Screen(this);
        var (name, value) = Split(rest);
        if (rest.Length > 1 && rest[0] == '"' && rest[^1] == '"') rest = rest[1..^1];
        // While an alert is open, commands that touch the page are refused, as a modal alert on a
        // phone blocks the page beneath it.
        if (_alerts.Count > 0 && verb is "tap" or "type" or "pick" or "pull" or "swipe" or "check" or "back" or "scan")
            return "an alert is open: answer it first";
        switch (verb)
        {
            case "show" or "wait":
                return null;
            case "online" or "offline":
                PhonePlatform.Online = verb == "online";
                return null;
            case "answer":
                if (_alerts.LastOrDefault() is not { } alert) return "no alert is open";
                var accept = string.Equals(rest, alert.Accept, StringComparison.OrdinalIgnoreCase);
                if (!accept && !string.Equals(rest, alert.Cancel, StringComparison.OrdinalIgnoreCase)) return $"the alert has no button \"{rest}\"";
                _alerts.Remove(alert);
                alert.SetResult(accept);
                return null;
            case "back":
                // Android's back key: it closes an open popup (the toolkit's default), else the window handles it.
                if (Popup.Current is { } popup) popup.Close();
                else if (!((IWindow)Window).BackButtonClicked()) return "back was not handled: the phone would leave the app";
                return null;
            case "scan":
                var (camera, note) = screen.Find("", e => e is BarcodeScanning.CameraView);
                return camera == null ? "no camera on this screen" : ((BarcodeScanning.CameraView)camera).Detect(rest) ? note : "the camera is off";
            case "tap" when rest == "<-":
                return UpArrow() is { } up ? Act(CurrentPage!, rest, up) : "no back arrow on this screen";
            case "tap":
                var (found, tapNote) = screen.Find(rest, e => TapTarget(e) != null, near: false);
                return found == null ? tapNote : Act(TapTarget(found)!, rest, ActionOf(TapTarget(found)!)!) ?? tapNote;
            case "check":
                var (box, checkNote) = screen.Find(rest, e => e is CheckBox or Switch);
                return box == null ? checkNote : Act(box, rest, ActionOf(box)!) ?? checkNote;
            case "type":
                var (field, typeNote) = screen.Find(name, e => e is InputView or TimePicker);
                if (field is TimePicker clock)
                    return TimeSpan.TryParseExact(value, [@"h\:mm", @"hh\:mm"], null, out var time) ? Act(clock, name, () => clock.Time = time) ?? typeNote : $"\"{value}\" is no time (hh:mm)";
                return field is not InputView input ? typeNote
                    : Act(input, name, () => input.Text = input.MaxLength >= 0 && value.Length > input.MaxLength ? value[..input.MaxLength] : value) ?? typeNote;
            case "pull":
                // A pull-to-refresh gesture: the RefreshView runs its command.
                var (pulled, pullNote) = screen.Find(rest, e => e is RefreshView);
                return pulled is not RefreshView refresh ? pullNote : Act(refresh, rest, () => refresh.IsRefreshing = true) ?? pullNote;
            case "swipe":
                // A finger's swipe moves a CarouselView to its next slide (past the last only when it loops).
                var (slides, swipeNote) = screen.Find(rest, e => e is CarouselView);
                if (slides is not CarouselView carousel) return swipeNote;
                var count = Screen.Count(carousel);
                // With 3 slides at position 2, a looping carousel goes to (2+1)%3 = 0, and any
                // other carousel stays at Math.Min(3, 2) = 2. Math.Max keeps the modulo off zero
                // for an empty carousel.
                return Act(carousel, rest, () => carousel.Position = carousel.Loop ? (carousel.Position + 1) % Math.Max(count, 1) : Math.Min(carousel.Position + 1, count - 1)) ?? swipeNote;
            case "pick":
                var (list, pickNote) = screen.Find(name, e => e is Picker);
                if (list is not Picker picker) return pickNote;
                var index = picker.Items.IndexOf(value);
                if (index < 0) index = picker.Items.ToList().FindIndex(i => i.Contains(value, StringComparison.OrdinalIgnoreCase));
                return index < 0 ? $"\"{name}\" has no item \"{value}\"" : Act(picker, name, () => picker.SelectedIndex = index) ?? pickNote;
        }
        return $"unknown command \"{verb}\" (show, tap, type, pick, pull, swipe, check, back, scan, answer, offline, online, wait, quit)";
    }

    /// <summary>The navigation bar's back arrow, as Android's shell toolbar does it: the page's BackButtonBehavior command, else a pop.</summary>
    internal Action? UpArrow()
    {
        if (Window.Page is not Shell || CurrentPage is not { } page || !Shell.GetNavBarIsVisible(page)) return null;
        var behavior = Shell.GetBackButtonBehavior(page);
        if (behavior is { IsVisible: false }) return null;
        if (behavior?.Command is { } command) return () => { if (behavior.IsEnabled) command.Execute(behavior.CommandParameter); };
        if (page.Navigation.NavigationStack.Count < 2) return null;
        return async () =>
        {
            try { await page.Navigation.PopAsync(); }
            catch (Exception e) { Out.WriteLine("[warning] Failed to Navigate Back: " + e.Message); }
        };
    }

    static string? Act(Element e, string name, Action action)
    {
        if (e is VisualElement { IsEnabled: false } || e is InputView { IsReadOnly: true }) return $"\"{name}\" is disabled";
        action();
        return null;
    }

    static Element? TapTarget(Element? e)
    {
        for (; e != null && e is not Page; e = e.Parent)
            if (ActionOf(e) != null) return e;
        return null;
    }

    static Action? ActionOf(Element e) => e switch
    {
        IButton b => () => { b.Pressed(); b.Released(); b.Clicked(); },
        CheckBox c => () => c.IsChecked = !c.IsChecked,
        Switch s => () => s.IsToggled = !s.IsToggled,
        Microsoft.Maui.ISwipeItem s => s.OnInvoked,
        MenuItem m => ((IMenuItemController)m).Activate,
        View v when v.GestureRecognizers.OfType<TapGestureRecognizer>().ToList() is { Count: > 0 } taps => () => taps.ForEach(t => _sendTapped.Invoke(t, [v, null])),
        _ when e.Parent is SelectableItemsView { SelectionMode: not SelectionMode.None } list => () =>
        {
            if (list.SelectionMode == SelectionMode.Single) list.SelectedItem = e.BindingContext;
            else if (!list.SelectedItems.Remove(e.BindingContext)) list.SelectedItems.Add(e.BindingContext);
        },
        _ => null,
    };

    /// <summary>Splits off the first word, or "quoted words", of a command line.</summary>
    static (string First, string Others) Split(string s)
    {
        s = s.Trim();
        var end = s.StartsWith('"') ? s.IndexOf('"', 1) : s.IndexOf(' ');
        // For example, `"Sign up" now` gives ("Sign up", "now"), and `tap English` gives ("tap",
        // "English").
        return end < 0 ? (s.Trim('"'), "") : (s[..end].Trim('"'), s[(end + 1)..].Trim());
    }

    public void Dispose()
    {
        PhonePlatform.Ui.Invoke(() =>
        {
            foreach (var popup in Popup.OpenPopups) popup.Close();
            foreach (var alert in _alerts) alert.SetResult(false);
            _alerts.Clear();
            ((IWindow)Window).Deactivated();
            ((IWindow)Window).Stopped();
            ((IWindow)Window).Destroying();
        });
        PhonePlatform.Ui.WaitIdle(100, 2000);
        PhonePlatform.Ui.Unhandled -= OnUnhandled;
        MauiApp.DisposeAsync().AsTask().GetAwaiter().GetResult();
    }

    /// <summary>The window's services plus the alert the platform shows, which MAUI's AlertManager looks up by this key.</summary>
    sealed class WindowServices(IServiceProvider services, Func<Page, AlertArguments, Task<bool>> alert) : IKeyedServiceProvider
    {
        public object? GetService(Type serviceType) => services.GetService(serviceType);

        public object? GetKeyedService(Type serviceType, object? serviceKey) =>
            serviceType == alert.GetType() && Equals(serviceKey, "Microsoft.Maui.Controls.DisplayAlert") ? alert
                : ((IKeyedServiceProvider)services).GetKeyedService(serviceType, serviceKey);

        public object GetRequiredKeyedService(Type serviceType, object? serviceKey) =>
            GetKeyedService(serviceType, serviceKey) ?? throw new InvalidOperationException($"No service {serviceType} for {serviceKey}");
    }

    /// <summary>A handler without a platform view: it only connects its element to the window's MauiContext.</summary>
    sealed class StandInHandler(IMauiContext context) : IViewHandler
    {
        public IElement? VirtualView { get; private set; }
        IView? IViewHandler.VirtualView => VirtualView as IView;
        public IMauiContext? MauiContext { get; private set; } = context;
        public object? PlatformView => null;
        public object? ContainerView => null;
        public bool HasContainer { get; set; }
        public void SetMauiContext(IMauiContext mauiContext) => MauiContext = mauiContext;
        public void SetVirtualView(IElement view) => VirtualView = view;
        public void UpdateValue(string property) { }
        public void Invoke(string command, object? args = null) { }
        public void DisconnectHandler() => VirtualView = null;
        /// <summary>
        /// Every element measures zero, since no platform view lays it out.
        /// </summary>
        public Size GetDesiredSize(double widthConstraint, double heightConstraint) => Size.Zero;
        public void PlatformArrange(Rect frame) { }
    }
}
