using SQLite;
using Xunit;

/// <summary>
/// The start (J01), the first-run set-up (J02), the refused licence and its offline grace (J33),
/// the old notebook's migration (J34) and the location kept from the IP address (J38), on the phone.
/// The statuses a fresh install can't reach here start from a copy of its data folder with the
/// settings row changed.
/// </summary>
[Collection("server")]
public class StartUpTests(ServiceServer server)
{
    const string Settings = "System/SYSDATA.db3", Dead = "http://127.0.0.1:1";
    static string installed;
    static string[] firstStart;

    /// <summary>A fresh install's first start: the set-up fails, is retried offline and cancelled.</summary>
    string Installed()
    {
        lock (typeof(StartUpTests))
            if (installed == null)
            {
                string folder = Directory.CreateTempSubdirectory("phone").FullName;
                firstStart = Harness.Screens(Harness.Phone("tap 1\nnet off\ntap 2\nwait 1\ntap 3", folder, server.Url));
                installed = folder;
            }
        return installed;
    }

    static T Sql<T>(string folder, string db, string sql, params object[] args)
    {
        using var c = new SQLiteConnection(Path.Combine(folder, "files", db));
        return c.ExecuteScalar<T>(sql, args);
    }

    /// <summary>A copy of the installed data folder with the settings row changed.</summary>
    string Prepared(string set, params object[] args)
    {
        string from = Installed(), to = Directory.CreateTempSubdirectory("phone").FullName;
        foreach (string f in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
        {
            string t = Path.Combine(to, Path.GetRelativePath(from, f));
            Directory.CreateDirectory(Path.GetDirectoryName(t));
            File.Copy(f, t);
        }
        Sql<int>(to, Settings, "UPDATE APPSETTINGS SET IsFirstRun=0, InitialVersion=1, " + set, args);
        return to;
    }

    [Fact]
    public void FirstStartRunsTheSetUpWhichStopsAtTheRefusedLicence()
    {
        string folder = Installed();
        Assert.Contains("SetUp failed!", firstStart[0]);
        Assert.Contains("Setup Status", firstStart[0]);
        Assert.Contains("SepUp Failed!", firstStart[1]);
        Assert.Contains("[3] tap: Close", firstStart[1]);
        // Retry offline runs the set-up again, which stops at once; Cancel leaves the failed page.
        Assert.Contains("No Internet!", firstStart[3]);
        Assert.Contains("[3] tap: Cancel", firstStart[3]);
        Assert.DoesNotContain("popup", firstStart[5]);
        Assert.Contains("SetUp failed!", firstStart[5]);
        Assert.True(File.Exists(Path.Combine(folder, "files", "System", "img.pss")));
        Assert.Equal(1, Sql<int>(folder, Settings, "SELECT IsFirstRun FROM APPSETTINGS"));
    }

    [Fact]
    public void LocationFoundAtSetUpIsReadFromTheSettingsAtTheNextStart()
    {
        // The next start reaches no location service: the country comes from the settings.
        string folder = Prepared("SyncDataChanged=1, UserSettingsChanged=1");
        Assert.Contains("picker: +49 ", Harness.Phone("open MyNoteBook.Registration", folder, Dead));
    }

    [Fact]
    public async Task EachStatusOpensItsFirstPage()
    {
        long day = TimeSpan.TicksPerDay, now = DateTime.UtcNow.Ticks;
        // The update's set-up fails at the licence too; its Close ends the app.
        var runs = new[] { (Prepared("InitialVersion=0"), "tap 1\nwait 1\ntap 3"), (Prepared("ExpiryDate=?", now - day), "show"), (Prepared("ExpiryDate=?", now + 30 * day), "show\nopen LorraRo.InitialSetUp\nwait 3") }
            .Select(r => Task.Run(() => Harness.Screens(Harness.Phone(r.Item2, r.Item1, server.Url)))).ToArray();
        var screens = await Task.WhenAll(runs);
        Assert.Contains("producticon.png", screens[0][0]);
        Assert.Contains("SetUp failed!", screens[0][0]);
        Assert.Contains("SepUp Failed!", screens[0][2]);
        Assert.Contains("[device] the app quit", screens[0][^1]);
        Assert.Contains("This Application version is expired.", screens[1][0]);
        Assert.Contains("Password/Pin Login", screens[2][0]);
        // A set-up page made with no instructions still reaches its start message.
        Assert.Contains("\nStarting ...\n", screens[2][^2]);
    }

    [Fact]
    public void SetUpNotCompletedMigratesTheOldNotebook()
    {
        string folder = Prepared("SyncDataChanged=0");
        // The old app kept its texts encrypted with the installation's key, as the location set-up saved.
        string country = Sql<string>(folder, Settings, "SELECT CityName FROM APPSETTINGS"), region = Sql<string>(folder, Settings, "SELECT RegionName FROM APPSETTINGS"),
            city = Sql<string>(folder, Settings, "SELECT CountryName FROM APPSETTINGS");
        long old = new DateTime(2022, 3, 1).Ticks, target = new DateTime(2029, 1, 29, 10, 0, 0).Ticks;
        string db = "notebook.db3";
        Sql<int>(folder, db, "CREATE TABLE PAGES (Id varchar PRIMARY KEY, Title varchar, Body varchar, CreatedOn bigint, ModifiedOn bigint, IsDeleted integer)");
        Sql<int>(folder, db, "CREATE TABLE REMINDERS (Id varchar PRIMARY KEY, Title varchar, Contents varchar, CreatedOn bigint, ModifiedOn bigint, TargetTime bigint, FinishTime bigint, remtype integer, IsDeleted integer)");
        Sql<int>(folder, db, "CREATE TABLE SETTINGS (PASS varchar)");
        Sql<int>(folder, db, "INSERT INTO PAGES VALUES ('p1', ?, '', ?, ?, 0), ('p2', ?, '', ?, ?, 1)", country, old, old, city, old, old);
        Sql<int>(folder, db, "INSERT INTO REMINDERS VALUES ('r1', ?, '', ?, ?, ?, ?, 1, 0)", region, old, old, target, target);
        Sql<int>(folder, db, "INSERT INTO SETTINGS VALUES (?)", city);

        // No server: the set-up stops at its first download; the migration needs none.
        string[] screens = Harness.Screens(Harness.Phone("open MyNoteBook.AppShell", folder, Dead));

        Assert.Contains("SetUp failed!", screens[0]);
        Assert.Contains("item: 1 | GERMANY", screens[1]);
        Assert.Contains("item: 29 Jan | 2029 | HESSE", screens[1]);
        Assert.DoesNotContain("FRANKFURT", screens[1]);
        Assert.False(File.Exists(Path.Combine(folder, "files", db)));
        Assert.Equal(3, Sql<int>(folder, "Data/APPDATA.db3", "SELECT COUNT(*) FROM NoteBookPage"));
        Assert.Equal(1, Sql<int>(folder, "Data/APPDATA.db3", "SELECT taskalert FROM LocalSettings"));
        Assert.Equal(city, Sql<string>(folder, Settings, "SELECT AppPassword FROM PageSettings"));
        Assert.Equal(1, Sql<int>(folder, Settings, "SELECT UserSettingsChanged FROM APPSETTINGS"));
    }

    [Fact]
    public async Task MigrationGoesOnPastARowItCannotCopyAndKeepsTheOldNotebook()
    {
        _ = MauiServices.DataFolder;
        string old = LorraRo.AppGlobal.GetAppInternalDataPath(LorraRo.AppPathType.DefaultRoot, "notebook.db3");
        File.Delete(LorraRo.AppGlobal.GetAppInternalDataPath(LorraRo.AppPathType.Data, "APPDATA.db3"));
        using (var c = new SQLiteConnection(old))
        {
            long t = new DateTime(2022, 3, 1).Ticks;
            c.Execute("CREATE TABLE PAGES (Id varchar PRIMARY KEY, Title varchar, Body varchar, CreatedOn bigint, ModifiedOn bigint, IsDeleted integer)");
            c.Execute("CREATE TABLE REMINDERS (Id varchar PRIMARY KEY, Title varchar, Contents varchar, CreatedOn bigint, ModifiedOn bigint, TargetTime bigint, FinishTime bigint, remtype integer, IsDeleted integer)");
            c.Execute("INSERT INTO PAGES VALUES ('a', 'Page', '', ?, ?, 0)", t, t);
            c.Execute("INSERT INTO REMINDERS VALUES ('a', 'Same id', '', ?, ?, ?, ?, 1, 0), ('b', 'Call', '', ?, ?, ?, ?, 1, 0)", t, t, t, t, t, t, t, t);
        }
        Assert.Equal(0, await new MyNoteBook.DATABASE().MigrateTables());
        Assert.Equal("Call", (await new MyNoteBook.DATABASE().GetNoteBookPage("b"))?.PageTitle);   // the reminder after the failed one
        File.Delete(old);
    }

    [Fact]
    public async Task OfflineGraceDisablesTheAppAfterThirtyDaysAndTwentyOneFailures()
    {
        // Offline: no server answers. Last contact 40 days ago, with 22 or with 6 failed calls.
        long ago = DateTime.UtcNow.AddDays(-40).Ticks;
        var runs = new[] { 22, 6 }.Select(failures =>
        {
            string folder = Prepared("SyncDataChanged=1, UserSettingsChanged=1, SearchFilterType=?", failures);
            Sql<int>(folder, "LorraRo.db3", "UPDATE UserInfo SET ServerCommunicated_UniversalTime=?", ago);
            return (folder, run: Task.Run(() => Harness.Screens(Harness.Phone("net off\nopen MyNoteBook.AppShell\nwait 12", folder, Dead))[^2]));
        }).ToArray();
        Assert.Contains("App Disabled", await runs[0].run);
        Assert.Equal(0, Sql<int>(runs[0].folder, Settings, "SELECT IsAutoEnabled FROM APPSETTINGS"));
        Assert.Contains("Internet Connectivity", await runs[1].run);
        Assert.Equal(1, Sql<int>(runs[1].folder, Settings, "SELECT IsAutoEnabled FROM APPSETTINGS"));
        // The next start, online: the licence call is refused, so the app stays disabled.
        Assert.Contains("This Application is disabled.", Harness.Phone("show", runs[0].folder, server.Url));
    }
}
