/*
 * Gives MAUI's static Essentials classes (FileSystem, AppInfo, DeviceInfo, Connectivity,
 * MainThread) test implementations by calling their non-public setters through reflection, so app
 * code can run without a platform. All of it happens in the static constructor, which runs once,
 * on the first read of DataFolder; tests therefore touch DataFolder before they build any page or
 * control. Files live under one fresh temporary folder, the network always reports Internet, and
 * main-thread work runs inline.
 */
using System.Reflection;
using Microsoft.Maui.Storage;

/// <summary>
/// What the stand-in device gives MAUI's reference build, for the in-process tests: a data folder of
/// the test run's own, the app's and device's info, a network and a main thread. Set once for all test classes.
/// </summary>
static class MauiServices
{
    class TestFileSystem : IFileSystem
    {
        /// <summary>
        /// One temporary folder per instance; the static constructor makes a single instance, so
        /// the whole test process shares it. The cache subfolder is only named here and is not
        /// created.
        /// </summary>
        readonly string root = Directory.CreateTempSubdirectory("lorraro").FullName;
        public string CacheDirectory => Path.Combine(root, "cache");
        public string AppDataDirectory => root;
        /// <summary>
        /// Package files are read from the data folder itself, so a file copied there reads as a
        /// packaged asset; a missing one makes File.OpenRead throw.
        /// </summary>
        public Task<Stream> OpenAppPackageFileAsync(string filename) => Task.FromResult<Stream>(File.OpenRead(Path.Combine(root, filename)));
        public Task<bool> AppPackageFileExistsAsync(string filename) => Task.FromResult(File.Exists(Path.Combine(root, filename)));
    }

    class TestAppInfo : IAppInfo
    {
        public string PackageName => "com.lorraro.mynotebook";
        public string Name => "MyNoteBook";
        public string VersionString => "1.0";
        public Version Version => new(1, 0);
        public string BuildString => "5";
        public AppTheme RequestedTheme => AppTheme.Light;
        public AppPackagingModel PackagingModel => AppPackagingModel.Packaged;
        public LayoutDirection RequestedLayoutDirection => LayoutDirection.LeftToRight;
        public void ShowSettingsUI() { }
    }

    class TestDeviceInfo : IDeviceInfo
    {
        public string Model => "Test phone";
        public string Manufacturer => "Test";
        public string Name => "test";
        public string VersionString => "1.0";
        public Version Version => new(1, 0);
        public DevicePlatform Platform { get; } = DevicePlatform.Create("Test");
        public DeviceIdiom Idiom => DeviceIdiom.Phone;
        public DeviceType DeviceType => DeviceType.Virtual;
    }

    class TestConnectivity : IConnectivity
    {
        public NetworkAccess NetworkAccess => NetworkAccess.Internet;
        public IEnumerable<ConnectionProfile> ConnectionProfiles => new[] { ConnectionProfile.Ethernet };
        public event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged { add { } remove { } }
    }

    /// <summary>The app's data folder (FileSystem.AppDataDirectory).</summary>
    public static readonly string DataFolder;

    static MauiServices()
    {
        var fs = new TestFileSystem();
        DataFolder = fs.AppDataDirectory;
        const BindingFlags internalStatic = BindingFlags.NonPublic | BindingFlags.Static;
        typeof(FileSystem).GetMethod("SetCurrent", internalStatic).Invoke(null, new object[] { fs });
        typeof(AppInfo).GetMethod("SetCurrent", internalStatic).Invoke(null, new object[] { new TestAppInfo() });
        typeof(DeviceInfo).GetMethod("SetCurrent", internalStatic).Invoke(null, new object[] { new TestDeviceInfo() });
        typeof(Connectivity).GetMethod("SetCurrent", internalStatic).Invoke(null, new object[] { new TestConnectivity() });
        // The first delegate tells every caller it is on the main thread, and the second runs the
        // posted action at once on the calling thread.
        typeof(MainThread).GetMethod("SetCustomImplementation", internalStatic)
            .Invoke(null, new object[] { (Func<bool>)(() => true), (Action<Action>)(a => a()) });
    }
}
