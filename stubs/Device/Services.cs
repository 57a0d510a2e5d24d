// Stand-in device: the device services MAUI's reference build leaves unimplemented, given to it
// through their internal SetCurrent/SetDefault hooks before the app starts. Files and preferences
// live in the data folder; what the phone is asked to do outside the app is printed as [device].
using System.Globalization;
using System.Reflection;
using System.Text.Json;
using Microsoft.Maui.ApplicationModel.Communication;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Media;
using Microsoft.Maui.Networking;
using SkiaSharp;

namespace StandIn;

static class DeviceServices
{
    public static void Install(Phone phone, string data, Assembly app)
    {
        // The main thread is the phone's looper: a call from off it is posted to the looper rather
        // than to a platform UI thread.
        Hook(typeof(MainThread), "SetCustomImplementation", (Func<bool>)(() => !phone.Looper.IsDispatchRequired),
            (Action<Action>)(a => phone.Looper.Post(a, 0, false)));
        Hook(typeof(FileSystem), "SetCurrent", new Files(data));
        Hook(typeof(Preferences), "SetDefault", new Prefs(Path.Combine(data, "preferences.json")));
        Hook(typeof(AppInfo), "SetCurrent", new App(app.GetName()));
        Hook(typeof(DeviceInfo), "SetCurrent", new Info());
        Hook(typeof(DeviceDisplay), "SetCurrent", new Display());
        Hook(typeof(Connectivity), "SetCurrent", phone.Net);
        DependencyService.RegisterSingleton<Microsoft.Maui.Controls.Internals.IFontNamedSizeService>(new NamedSizes());
        var outside = new Outside();
        Hook(typeof(Browser), "SetDefault", outside);
        Hook(typeof(Launcher), "SetDefault", outside);
        Hook(typeof(Email), "SetDefault", outside);
        Hook(typeof(Share), "SetDefault", outside);
        Hook(typeof(MediaPicker), "SetDefault", phone.Camera);
        Hook(typeof(Screenshot), "SetDefault", new Shot(phone));
    }

    static void Hook(Type api, string name, params object[] args)
        => api.GetMethod(name, BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, args);

    static Task<bool> Say(string what) { Phone.Say("[device] " + what); return Task.FromResult(true); }

    sealed class Files(string data) : IFileSystem
    {
        public string AppDataDirectory { get; } = Directory.CreateDirectory(Path.Combine(data, "files")).FullName;
        public string CacheDirectory { get; } = Directory.CreateDirectory(Path.Combine(data, "cache")).FullName;
        // The app package's files are those beside the program.
        public Task<Stream> OpenAppPackageFileAsync(string name) => Task.FromResult<Stream>(File.OpenRead(Path.Combine(AppContext.BaseDirectory, name)));
        public Task<bool> AppPackageFileExistsAsync(string name) => Task.FromResult(File.Exists(Path.Combine(AppContext.BaseDirectory, name)));
    }

    /// <summary>Preferences kept in one JSON file, by shared name ("" for the default).</summary>
    sealed class Prefs(string file) : IPreferences
    {
        readonly Dictionary<string, Dictionary<string, string>> all = File.Exists(file)
            ? JsonSerializer.Deserialize<Dictionary<string, Dictionary<string, string>>>(File.ReadAllText(file)) : new();

        Dictionary<string, string> Of(string shared) => all.TryGetValue(shared ?? "", out var d) ? d : all[shared ?? ""] = new();
        public bool ContainsKey(string key, string shared = null) { lock (all) return Of(shared).ContainsKey(key); }
        public void Remove(string key, string shared = null) => Change(shared, d => d.Remove(key));
        public void Clear(string shared = null) => Change(shared, d => d.Clear());
        public void Set<T>(string key, T value, string shared = null) => Change(shared, d =>
        {
            if (value == null) d.Remove(key);
            else d[key] = value is DateTime t ? t.ToBinary().ToString() : Convert.ToString(value, CultureInfo.InvariantCulture);
        });
        public T Get<T>(string key, T defaultValue, string shared = null)
        {
            string s;
            lock (all) if (!Of(shared).TryGetValue(key, out s)) return defaultValue;
            try
            {
                return (T)(typeof(T) == typeof(DateTime) ? DateTime.FromBinary(long.Parse(s))
                    : typeof(T) == typeof(DateTimeOffset) ? DateTimeOffset.Parse(s, CultureInfo.InvariantCulture)
                    : Convert.ChangeType(s, typeof(T), CultureInfo.InvariantCulture));
            }
            catch (FormatException) { return defaultValue; }
        }
        void Change(string shared, Action<Dictionary<string, string>> change)
        {
            lock (all) { change(Of(shared)); File.WriteAllText(file, JsonSerializer.Serialize(all)); }
        }
    }

    /// <summary>The app's name and version come from its assembly.</summary>
    sealed class App(AssemblyName app) : IAppInfo
    {
        public string Name => app.Name;
        public string PackageName => "com.companyname." + app.Name.ToLowerInvariant();
        public Version Version => app.Version ?? new Version(1, 0);
        public string VersionString => Version.ToString(2);
        /// <summary>
        /// The assembly's version stands in for the package's; with no version it is 1.0, whose
        /// Build of -1 gives a build string of 1.
        /// </summary>
        public string BuildString => Math.Max(1, Version.Build).ToString();
        /// <summary>
        /// Always Light, where a device reports its system setting.
        /// </summary>
        public AppTheme RequestedTheme => AppTheme.Light;
        public AppPackagingModel PackagingModel => AppPackagingModel.Packaged;
        public LayoutDirection RequestedLayoutDirection => LayoutDirection.LeftToRight;
        /// <summary>
        /// Nothing opens; the request is only printed.
        /// </summary>
        public void ShowSettingsUI() => Say("the app's settings are shown");
    }

    /// <summary>The device reports its own platform, not Android.</summary>
    sealed class Info : IDeviceInfo
    {
        public string Model => "Stand-in phone";
        public string Manufacturer => "Stand-in";
        public string Name => "stand-in";
        public string VersionString => "1.0";
        public Version Version => new(1, 0);
        /// <summary>
        /// A platform made here, so comparisons with DevicePlatform.Android or iOS are false on
        /// this device.
        /// </summary>
        public DevicePlatform Platform { get; } = DevicePlatform.Create("StandIn");
        public DeviceIdiom Idiom => DeviceIdiom.Phone;
        public DeviceType DeviceType => DeviceType.Virtual;
    }

    sealed class Display : IDeviceDisplay
    {
        public bool KeepScreenOn { get; set; }
        public DisplayInfo MainDisplayInfo { get; } = new(1080, 2400, Phone.Density, DisplayOrientation.Portrait, DisplayRotation.Rotation0);
        /// <summary>
        /// Added handlers are dropped and the display never changes, so MainDisplayInfoChanged is
        /// never raised and setting KeepScreenOn only stores the value.
        /// </summary>
        public event EventHandler<DisplayInfoChangedEventArgs> MainDisplayInfoChanged { add { } remove { } }
    }

    sealed class Outside : IBrowser, ILauncher, IEmail, IShare
    {
        public Task<bool> OpenAsync(Uri uri, BrowserLaunchOptions options) => Say($"browser opens {uri.OriginalString}");
        /// <summary>
        /// Always true, where a device's launcher answers false when nothing can open the URI; the
        /// open calls only print the request.
        /// </summary>
        public Task<bool> CanOpenAsync(Uri uri) => Task.FromResult(true);
        public Task<bool> OpenAsync(Uri uri) => Say($"opens {uri.OriginalString}");
        public Task<bool> OpenAsync(OpenFileRequest request) => Say($"opens file {request.File?.FullPath}");
        public Task<bool> TryOpenAsync(Uri uri) => OpenAsync(uri);
        /// <summary>
        /// Always true, though no mail is sent; ComposeAsync only prints the message.
        /// </summary>
        public bool IsComposeSupported => true;
        public Task ComposeAsync(EmailMessage m) => Say($"mail to {string.Join(", ", m?.To ?? [])} subject \"{m?.Subject}\" body \"{m?.Body}\""
            + string.Concat((m?.Attachments ?? []).Select(a => " attachment " + a.FullPath)));
        public Task RequestAsync(ShareTextRequest r) => Say($"share \"{r.Title}\": {r.Text} {r.Uri}".TrimEnd());
        public Task RequestAsync(ShareFileRequest r) => Say($"share \"{r.Title}\": file {r.File?.FullPath}");
        public Task RequestAsync(ShareMultipleFilesRequest r) => Say($"share \"{r.Title}\": files {string.Join(", ", r.Files.Select(f => f.FullPath))}");
    }

    /// <summary>A screenshot is the screen's text drawn on a phone-sized picture.</summary>
    sealed class Shot(Phone phone) : IScreenshot, IScreenshotResult
    {
        public bool IsCaptureSupported => true;
        public Task<IScreenshotResult> CaptureAsync() => Task.FromResult<IScreenshotResult>(this);
        public int Width => 1080;
        public int Height => 2400;
        public async Task<Stream> OpenReadAsync(ScreenshotFormat format = ScreenshotFormat.Png, int quality = 100)
        {
            var s = new MemoryStream();
            await CopyToAsync(s, format, quality);
            s.Position = 0;
            return s;
        }
        public Task CopyToAsync(Stream destination, ScreenshotFormat format = ScreenshotFormat.Png, int quality = 100)
        {
            using var bitmap = new SKBitmap(Width, Height);
            using (var canvas = new SKCanvas(bitmap))
            using (var font = new SKFont(SKTypeface.Default, 36))
            using (var ink = new SKPaint { Color = SKColors.Black })
            {
                canvas.Clear(SKColors.White);
                var lines = phone.LastScreen.Split('\n');
                // Screen lines are drawn 44 pixels apart from y 50, so line i sits at 50 + 44i;
                // the 55th line (y 2426) falls below the 2400-pixel picture. None of the app's
                // pixels are captured, unlike a device screenshot.
                for (int i = 0; i < lines.Length; i++) canvas.DrawText(lines[i], 20, 50 + 44 * i, font, ink);
            }
            using var data = bitmap.Encode(format == ScreenshotFormat.Jpeg ? SKEncodedImageFormat.Jpeg : SKEncodedImageFormat.Png, quality);
            data.SaveTo(destination);
            return Task.CompletedTask;
        }
    }
}

/// <summary>The phone's font sizes for the named sizes (Device.GetNamedSize).</summary>
sealed class NamedSizes : Microsoft.Maui.Controls.Internals.IFontNamedSizeService
{
    public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
    {
        NamedSize.Micro => 10, NamedSize.Small or NamedSize.Caption => 12, NamedSize.Large => 22,
        NamedSize.Title => 24, NamedSize.Header => 14, NamedSize.Medium or NamedSize.Subtitle or NamedSize.Body => 16, _ => 14,
    };
}

/// <summary>The network: on or off (the `net` command).</summary>
sealed class Net : IConnectivity
{
    bool on = true;
    public NetworkAccess NetworkAccess => on ? NetworkAccess.Internet : NetworkAccess.None;
    public IEnumerable<ConnectionProfile> ConnectionProfiles => on ? [ConnectionProfile.WiFi] : [];
    public event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;
    readonly System.Net.IWebProxy network = HttpClient.DefaultProxy;
    public void Set(bool value)
    {
        if (on == value) return;
        on = value;
        // Off, every request the app makes goes to a proxy nobody answers, as with no network.
        HttpClient.DefaultProxy = on ? network : new System.Net.WebProxy("http://127.0.0.1:1");
        ConnectivityChanged?.Invoke(this, new ConnectivityChangedEventArgs(NetworkAccess, ConnectionProfiles));
    }
}

/// <summary>The camera and the gallery both give the file of the last `photo PATH` command.</summary>
sealed class Camera : IMediaPicker
{
    public string Photo;
    public bool IsCaptureSupported => true;
    public Task<FileResult> PickPhotoAsync(MediaPickerOptions options = null) => Give("gallery");
    public Task<FileResult> CapturePhotoAsync(MediaPickerOptions options = null) => Give("camera");
    public Task<FileResult> PickVideoAsync(MediaPickerOptions options = null) => Give("gallery");
    public Task<FileResult> CaptureVideoAsync(MediaPickerOptions options = null) => Give("camera");
    public async Task<List<FileResult>> PickPhotosAsync(MediaPickerOptions options = null) => await Give("gallery") is { } f ? [f] : [];
    public async Task<List<FileResult>> PickVideosAsync(MediaPickerOptions options = null) => await Give("gallery") is { } f ? [f] : [];
    Task<FileResult> Give(string from)
    {
        Phone.Say($"[device] {from}: " + (Photo ?? "cancelled (no photo given)"));
        return Task.FromResult(Photo == null ? null : new FileResult(Photo));
    }
}
