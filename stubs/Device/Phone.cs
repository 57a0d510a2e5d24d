// Stand-in device: the phone. It gives MAUI its device services, starts the app as Android's
// MainApplication would (CreateMauiApp, the IApplication from its services, a window for it), then
// reads commands (one a line, see README) and after each runs the main thread until idle and prints
// the screen (Screen.cs). Pages, the window and the app get a stand-in handler (no platform view)
// that completes navigation requests; dialogs come through MAUI's keyed dialog services.
using System.Globalization;
using CommunityToolkit.Maui.Views;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Dispatching;
using Plugin.Fingerprint;
using Plugin.LocalNotification;

namespace StandIn;

public sealed partial class Phone
{
    /// <summary>The screen: 1080 x 2400 pixels, 2.75 pixels a device-independent unit.</summary>
    internal const double Density = 2.75, Width = 1080 / Density, Height = 2400 / Density;

    internal readonly Looper Looper = new();
    internal readonly Net Net = new();
    internal readonly Camera Camera = new();
    internal string LastScreen = "";
    readonly List<Dialog> dialogs = new();
    IMauiContext context;
    Window window;
    bool quit;

    static readonly object output = new();
    internal static void Say(string line) { lock (output) Console.Out.WriteLine(line); }

    /// <summary>Starts the app from its MauiProgram.CreateMauiApp and obeys the commands on stdin.</summary>
    public static int Run(Func<MauiApp> createMauiApp, string[] args)
    {
        int at = Array.IndexOf(args, "--data");
        string data = Directory.CreateDirectory(at >= 0 && at + 1 < args.Length ? args[at + 1] : "data").FullName;
        var phone = new Phone();
        phone.Start(createMauiApp, data);
        for (string line; !phone.quit && (line = Console.In.ReadLine()) != null;)
        {
            if (line.Trim().Length == 0) continue;
            Say("> " + line.Trim());
            phone.Show(phone.Do(line.Trim()));
        }
        return 0;
    }

    void Start(Func<MauiApp> createMauiApp, string data)
    {
        SynchronizationContext.SetSynchronizationContext(Looper);
        DispatcherProvider.SetCurrent(Looper);
        DeviceServices.Install(this, data, createMauiApp.Method.DeclaringType.Assembly);
        WebPage.Install();
        LocalNotificationCenter.Current.Changed += (s, what) => Say("[device] " + what);
        Looper.WaitingForUser = () => dialogs.Count > 0 || Popup.Shown.Count > 0;

        var mauiApp = createMauiApp();
        context = new MauiContext(new Services(mauiApp.Services.CreateScope().ServiceProvider, this));
        var app = context.Services.GetRequiredService<IApplication>();
        app.Handler = new StandInHandler(this);
        window = (Window)app.CreateWindow(new ActivationState(context));
        window.Handler = new StandInHandler(this);
        ((IWindow)window).FrameChanged(new Rect(0, 0, Width, Height));
        ((IWindow)window).Created();
        ((IWindow)window).Activated();
        ((IWindow)window).Resumed();
        Show(0);
    }

    /// <summary>Runs the main thread for the given time and until idle, then prints the screen.</summary>
    void Show(double seconds)
    {
        while (!quit)
        {
            Looper.Run(seconds);
            seconds = 0;
            if (quit) return;
            bool changed = AttachPages();
            if (!(Render(out string screen) | changed))
            {
                Say(LastScreen = screen.TrimEnd());
                return;
            }
        }
    }

    /// <summary>Pages on screen get a handler, as the platform would give them when shown.</summary>
    bool AttachPages()
    {
        bool attached = false;
        foreach (var page in Chain(window.Page).Concat(window.Navigation.ModalStack.SelectMany(Chain)))
            if (page.Handler == null)
            {
                page.Handler = new StandInHandler(this);
                page.Layout(new Rect(0, 0, Width, Height));
                // A scroll the app asks for is done at once, as the platform would report it.
                foreach (var sv in page.GetVisualTreeDescendants().OfType<ScrollView>())
                    sv.ScrollToRequested += (s, e) => Looper.Post(() => ((IScrollView)s).ScrollFinished(), 0, false);
                attached = true;
            }
        return attached;
    }

    static IEnumerable<Page> Chain(Page page)
    {
        for (; page != null; page = Inner(page)) yield return page;
    }

    static Page Inner(Page page) => page switch
    {
        // A Shell's content page is made when first shown (from its template, through the app's services).
        Shell s => s.CurrentPage ?? (s.CurrentItem?.CurrentItem?.CurrentItem as IShellContentController)?.GetOrCreateContent(),
        NavigationPage n => n.CurrentPage,
        FlyoutPage f => f.Detail,
        TabbedPage t => t.CurrentPage,
        _ => null,
    };

    /// <summary>
    /// A try that begins behind the licence check: the named page of the app (made through its
    /// services) takes the screen; what was on screen goes.
    /// </summary>
    void OpenPage(string name)
    {
        Type type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name)).FirstOrDefault(t => t != null && t.IsSubclassOf(typeof(Page)))
            ?? throw new Oops($"no page {name}");
        dialogs.Clear();
        Popup.Shown.Clear();
        window.Page = (Page)ActivatorUtilities.CreateInstance(context.Services, type);
    }

    internal void Quit(string why)
    {
        quit = true;
        Say("[device] " + why);
    }

    /// <summary>Obeys one command; returns how long to let time pass.</summary>
    double Do(string line)
    {
        var words = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        string arg = words.Length > 1 ? words[1] : "", text = words.Length > 2 ? words[2] : "";
        try
        {
            switch (words[0])
            {
                case "show": break;
                case "tap": (Thing(arg).Tap ?? throw new Oops($"{arg} can't be tapped"))(); break;
                case "type": Type(Thing(arg).Target, text); break;
                case "pick":
                    var picker = Target<Picker>(arg);
                    int index = picker.Items.IndexOf(picker.Items.FirstOrDefault(i => i.Equals(text, StringComparison.OrdinalIgnoreCase)));
                    picker.SelectedIndex = index >= 0 ? index : throw new Oops($"no item \"{text}\"");
                    break;
                case "date":
                    var datePicker = Target<DatePicker>(arg);
                    datePicker.Date = DateTime.TryParseExact(text, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var date) ? date : throw new Oops("date N YYYY-MM-DD");
                    break;
                case "time":
                    var timePicker = Target<TimePicker>(arg);
                    timePicker.Time = TimeSpan.TryParseExact(text, @"h\:mm", CultureInfo.InvariantCulture, out var time) ? time : throw new Oops("time N HH:MM");
                    break;
                case "check": Check(Thing(arg).Target); break;
                case "swipe": Swipe(Thing(arg).Target, text); break;
                case "flyout":
                    var shell = window.Page as Shell ?? throw new Oops("no flyout");
                    shell.FlyoutIsPresented = !shell.FlyoutIsPresented;
                    break;
                case "back": Back(); break;
                case "web": (webPages.FirstOrDefault() ?? throw new Oops("no web view on screen"))(line[3..].Trim()); break;
                case "finger": CrossFingerprint.Sensor = Enum.TryParse(arg, true, out SensorState sensor) ? sensor : throw new Oops("finger ok|fail|off"); break;
                case "net": Net.Set(arg == "on" ? true : arg == "off" ? false : throw new Oops("net on|off")); break;
                case "photo": Camera.Photo = File.Exists(line[5..].Trim()) ? Path.GetFullPath(line[5..].Trim()) : throw new Oops("no such file"); break;
                case "wait": return double.TryParse(arg, CultureInfo.InvariantCulture, out double seconds) && seconds >= 0 ? seconds : throw new Oops("wait SECONDS");
                case "quit": Quit("switched off"); break;
                case "open": OpenPage(arg); break;
                default: throw new Oops("commands: show, tap N, type N TEXT, pick N ITEM, date N YYYY-MM-DD, time N HH:MM, check N, swipe N POS, flyout, back, web TEXT, finger ok|fail|off, net on|off, photo PATH, wait SECONDS, quit");
            }
        }
        catch (Oops e) { Say("? " + e.Message); }
        catch (Exception e) { Say("[device] unhandled exception: " + e); }
        return 0;
    }

    sealed class Oops(string message) : Exception(message);

    (object Target, Action Tap) Thing(string n)
        => int.TryParse(n, out int i) && i >= 1 && i <= things.Count ? things[i - 1] : throw new Oops($"no {n} on screen");

    T Target<T>(string n) where T : class => Thing(n).Target as T ?? throw new Oops($"{n} is no {typeof(T).Name}");

    static void Type(object target, string text)
    {
        switch (target)
        {
            case InputView { IsReadOnly: false } input: input.Text = input.MaxLength >= 0 && text.Length > input.MaxLength ? text[..input.MaxLength] : text; break;
            case SearchHandler search: search.Query = text; break;
            case Dialog { Prompt: true } prompt: prompt.Input = prompt.MaxLength >= 0 && text.Length > prompt.MaxLength ? text[..prompt.MaxLength] : text; break;
            default: throw new Oops("nothing to type into");
        }
    }

    static void Check(object target)
    {
        switch (target)
        {
            case CheckBox c: c.IsChecked = !c.IsChecked; break;
            case Switch s: s.IsToggled = !s.IsToggled; break;
            case RadioButton r: r.IsChecked = true; break;
            default: throw new Oops("nothing to check");
        }
    }

    static void Swipe(object target, string pos)
    {
        switch (target)
        {
            case CarouselView carousel:
                var items = carousel.ItemsSource?.Cast<object>().Where(i => i != null).ToList() ?? [];
                if (!int.TryParse(pos, out int p) || p < 0 || p >= items.Count) throw new Oops($"positions are 0 to {items.Count - 1}");
                carousel.Position = p;
                carousel.CurrentItem = items[p];
                break;
            case RefreshView refresh: refresh.IsRefreshing = true; break;
            default: Drag(target, pos); break;
        }
    }

    /// <summary>
    /// A list item dragged onto the item at position pos (from 0): the item's drag starts, the item
    /// there gets the drag over it, then what lies at that position now (the list may have made room)
    /// gets the drop, and the drag ends.
    /// </summary>
    static void Drag(object item, string pos)
    {
        var (host, views) = ((IEnumerable<KeyValuePair<BindableObject, Dictionary<object, View>>>)realised).FirstOrDefault(r => r.Key is ItemsView && r.Value.ContainsKey(item));
        var drag = views?[item].GestureRecognizers.OfType<DragGestureRecognizer>().FirstOrDefault() ?? throw new Oops("nothing to swipe");
        var list = (ItemsView)host;
        View At()
        {
            var all = Realise(list, list.ItemTemplate, list.ItemsSource);
            return int.TryParse(pos, out int p) && p >= 0 && p < all.Count ? all[p].View : throw new Oops($"positions are 0 to {all.Count - 1}");
        }
        At();
        var start = (DragStartingEventArgs)Call(drag, "SendDragStarting", views[item], null, null);
        if (start.Cancel) return;
        foreach (var g in At().GestureRecognizers.OfType<DropGestureRecognizer>()) g.SendDragOver(new DragEventArgs(start.Data));
        var drop = new DropEventArgs(start.Data.View);
        var drops = At().GestureRecognizers.OfType<DropGestureRecognizer>().Select(g => (Task)Call(g, "SendDrop", drop)).ToArray();
        Task.WhenAll(drops).ContinueWith(_ => Call(drag, "SendDropCompleted", new DropCompletedEventArgs()), TaskScheduler.FromCurrentSynchronizationContext());
    }

    static object Call(object target, string method, params object[] args)
        => target.GetType().GetMethod(method, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(target, args);

    void Back()
    {
        if (dialogs.LastOrDefault() is Dialog dialog) Close(dialog, -1);
        else if (Popup.Shown.LastOrDefault() is Popup popup) popup.TapOutside();
        else if (window.Page is Shell { FlyoutIsPresented: true } shell && window.Navigation.ModalStack.Count == 0) shell.FlyoutIsPresented = false;
        else if (!((IWindow)window).BackButtonClicked()) Say("[device] back: the app goes to the background");
    }

    /// <summary>A dialog of MAUI's DisplayAlert, DisplayActionSheet or DisplayPromptAsync.</summary>
    sealed class Dialog
    {
        public string Title, Message, Input, Placeholder;
        public string[] Buttons;
        public bool Prompt;
        public int MaxLength = -1;
        public readonly TaskCompletionSource<int> Pressed = new();
    }

    Task<int> Open(Dialog dialog)
    {
        lock (dialogs) dialogs.Add(dialog);
        return dialog.Pressed.Task;
    }

    void Close(Dialog dialog, int button)
    {
        lock (dialogs) dialogs.Remove(dialog);
        dialog.Pressed.TrySetResult(button);
    }

    async Task<bool> Alert(Page page, AlertArguments a)
        => await Open(new() { Title = a.Title, Message = a.Message, Buttons = a.Accept == null ? [a.Cancel] : [a.Accept, a.Cancel] }) == 0 && a.Accept != null;

    async Task<string> Sheet(Page page, ActionSheetArguments a)
    {
        var buttons = (a.Buttons ?? []).Append(a.Destruction).Append(a.Cancel).Where(b => b != null).ToArray();
        int i = await Open(new() { Title = a.Title, Buttons = buttons });
        return i >= 0 ? buttons[i] : a.Cancel;
    }

    async Task<string> Prompt(Page page, PromptArguments a)
    {
        var dialog = new Dialog { Title = a.Title, Message = a.Message, Prompt = true, Input = a.InitialValue ?? "", Placeholder = a.Placeholder, MaxLength = a.MaxLength, Buttons = [a.Accept, a.Cancel] };
        return await Open(dialog) == 0 ? dialog.Input : null;
    }

    /// <summary>The app's services, plus the dialogs MAUI's alert manager looks up by key.</summary>
    sealed class Services(IServiceProvider services, Phone phone) : IKeyedServiceProvider
    {
        public object GetService(Type type) => services.GetService(type);
        public object GetKeyedService(Type type, object key) => key switch
        {
            "Microsoft.Maui.Controls.DisplayAlert" => (Func<Page, AlertArguments, Task<bool>>)phone.Alert,
            "Microsoft.Maui.Controls.DisplayActionSheet" => (Func<Page, ActionSheetArguments, Task<string>>)phone.Sheet,
            "Microsoft.Maui.Controls.DisplayPrompt" => (Func<Page, PromptArguments, Task<string>>)phone.Prompt,
            _ => (services as IKeyedServiceProvider)?.GetKeyedService(type, key),
        };
        public object GetRequiredKeyedService(Type type, object key)
            => GetKeyedService(type, key) ?? throw new InvalidOperationException($"No {type} for key {key}");
    }

    /// <summary>
    /// The handler of the application, the window and each page shown: no platform view. It
    /// completes a NavigationPage's navigation request on the main thread, as the platform does
    /// once its transition ends, and takes the app's Terminate (Application.Quit).
    /// </summary>
    sealed class StandInHandler(Phone phone) : IViewHandler
    {
        public IElement VirtualView { get; private set; }
        IView IViewHandler.VirtualView => VirtualView as IView;
        public object PlatformView => null;
        public object ContainerView => null;
        public bool HasContainer { get; set; }
        public IMauiContext MauiContext => phone.context;
        /// <summary>
        /// The given context is ignored and MauiContext is always the phone's own, unlike MAUI's
        /// ElementHandler, which keeps the context it is given.
        /// </summary>
        public void SetMauiContext(IMauiContext mauiContext) { }
        public void SetVirtualView(IElement view) { VirtualView = view; view.Handler = this; }
        /// <summary>
        /// No property reaches a platform view here, whereas a MAUI handler runs its property
        /// mapper for the property.
        /// </summary>
        public void UpdateValue(string property) { }
        public void Invoke(string command, object args = null)
        {
            if (command == "RequestNavigation" && args is NavigationRequest request && VirtualView is IStackNavigation stack)
                phone.Looper.Post(() => stack.NavigationFinished(request.NavigationStack), 0, false);
            else if (command == "Terminate") phone.Quit("the app quit");
        }
        public void DisconnectHandler()
        {
            var view = VirtualView;
            VirtualView = null;
            if (view?.Handler == this) view.Handler = null;
        }
        /// <summary>
        /// Every measure gives Size.Zero, whereas a MAUI handler measures its platform view.
        /// </summary>
        public Size GetDesiredSize(double widthConstraint, double heightConstraint) => Size.Zero;
        /// <summary>
        /// Arranging does nothing, as there is no platform view to place.
        /// </summary>
        public void PlatformArrange(Rect frame) { }
    }
}
