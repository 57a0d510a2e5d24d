using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using CommunityToolkit.Maui.Views;
using LorraRo;
using LorraRo.Models;
using MyNoteBook.Models;
using SQLite;
using Xunit;

/// <summary>
/// The read-only page, refer/feedback/Communique/About info, the in-house advertisement (on the stand-in
/// phone) and the server notice (in-process: the licence gates it).
/// </summary>
[Collection("server")]
public class ReadAboutNoticeTests
{
    readonly ServiceServer server;

    public ReadAboutNoticeTests(ServiceServer server)
    {
        this.server = server;
        server.Serve();
    }

    /// <summary>
    /// A new phone whose notebook holds the page "Shopping list" ("Milk and bread") and opens pages
    /// read-only first, with the close button off, and LorraRo's own ads on, as the licence reply would
    /// have left them. Its key is the server's, as the set-up at its start downloads it.
    /// </summary>
    static string Phone()
    {
        string dir = Directory.CreateTempSubdirectory("phone").FullName;
        Directory.CreateDirectory(Path.Combine(dir, "files", "Data"));
        using (var db = new SQLiteConnection(Path.Combine(dir, "files", "Data", "APPDATA.db3"), storeDateTimeAsTicks: true))
        {
            db.CreateTable<LocalSettings>();
            db.CreateTable<NoteBookPage>();
            db.Insert(new LocalSettings { Id = 1, closebutton = false });
            var now = DateTime.UtcNow;
            db.Insert(new NoteBookPage { Id = "p1", PageTitle = TextEncryption.Encrypt("Shopping list", AppGlobal.GetPassword), PageNO = 1,
                PageContents = TextEncryption.Encrypt("Milk and bread", AppGlobal.GetPassword), CreatedTime = now, ModifiedTime = now, TARGETDT = now, FINALDT = now });
        }
        Directory.CreateDirectory(Path.Combine(dir, "files", "System"));
        using (var db = new SQLiteConnection(Path.Combine(dir, "files", "System", "SYSDATA.db3")))
        {
            db.CreateTable<AppSettings>();
            db.Insert(new AppSettings { code = "1", IsFirstRun = true, IsAutoEnabled = true, PlayEnabled = true });
        }
        return dir;
    }

    // One phone run (each start and page settles for long on the stand-in device): the notebook's
    // menu (refer, feedback, Communique), the read-only page and its ad, then About's detailed info.
    [Fact]
    public void ReferFeedbackCommuniqueReadOnlyPageAdAndAboutInfo()
    {
        string phone = Phone(), export = Path.GetFullPath("Shopping list.html"), log = Path.Combine(server.DataFolder, "adlog.json");
        File.Delete(export);   // not Android: no Documents folder, the export goes to the working folder
        int Clicks(string id) => File.Exists(log) ? JsonNode.Parse(File.ReadAllText(log)).AsObject().Count(d => (string)d.Value["Ad"] == id && (string)d.Value["Clicked"] != "") : 0;
        int ad1 = Clicks("AD1"), ad2 = Clicks("AD2");
        var s = Harness.Screens(Harness.Phone("open MyNoteBook.AppShell\ntap 4\nwait 1\ntap 4\nwait 1\ntap 4\nwait 1\ntap 7\nwait 1\ntap 4\nwait 1\ntap 3\nback\n"
            + "tap 3\nwait 1\ntap 2\nwait 1\ntap 3\nwait 1\ntap 2\nwait 1\ntap 3\nwait 1\ntap 3\nwait 1\ntap 2\nwait 1\ntap 2\n"
            + "net off\nwait 1\ntap 2\nwait 1\ntap 2\nwait 1\ntap 1\nback\ntap 4\nwait 1\ntap 3\nwait 1\nopen LorraRo.AboutLorraRoPage\nopen LorraRo.AboutInfoPage\nwait 1", phone, server.Url));
        // Refer, feedback, Communique.
        Assert.Contains("\n[device] share \"My NoteBook\": https://www.lorraro.com/Products/MyNoteBook\n", s[4]);
        Assert.Contains("Download App Now... \n https://www.lorraro.com/Products/MyNoteBook/App\n", s[4]);
        Assert.Contains("\n[device] mail to feedback@lorraro.com subject \"MyNoteBook Ver:1.0- FeedBack (UnKnown)\"", s[8]);
        Assert.Contains("Communique\nweb: \"\" at " + server.Url + "/server/communique?code=", s[12]);
        // The read-only page, its ad and the ad's click.
        var ad = Regex.Match(s[15], @"\n\[1\] tap: image: edit.png\nPage ReadOnly Mode\nShopping list\nweb: ""<div style='margin:0px;padding :0px;'>Milk and bread</div>""\n"
            + @"\[2\] tap: image: (\S+) \| (.+) \| image: ad_provider.pss\n");
        Assert.True(ad.Success, s[15]);
        bool first = ad.Groups[2].Value == "Your notes, synced and safe.";
        Assert.Equal(server.Url + "/server/GetServerFileStreamAsync?filename=" + (first ? "ad_mynotebook.png" : "ad_lorraro.png"), ad.Groups[1].Value);
        Assert.Contains("\n[device] browser opens " + (first ? "https://www.lorraro.com/mynotebook" : "https://www.lorraro.com") + "\n", s[16] + s[17]);
        Assert.Equal(first ? (ad1 + 1, ad2) : (ad1, ad2 + 1), (Clicks("AD1"), Clicks("AD2")));
        // Shared as a file, exported, offline an ad tap says so, then edited.
        Assert.Contains($"\n[device] share \"Shopping list\": file {phone}/cache/Shopping list.html", s[20] + s[21]);
        Assert.Equal("<h1>Shopping list</h1><hr/>Milk and bread", File.ReadAllText(Path.Combine(phone, "cache", "Shopping list.html")));
        Assert.Contains("The page is successfully exported in your Document folder.\n  Path : Shopping list.html", s[26] + s[27]);
        Assert.Equal("<h1>Shopping list</h1><hr/>Milk and bread", File.ReadAllText(export));
        File.Delete(export);
        Assert.Contains("  No Internet\n  [1] image: (picture)\n  Please connect to the internet and try again.", s[31] + s[32]);
        Assert.Contains("== Shopping list ==\nShopping list\nweb: \"Milk and bread\"", s[35]);
        // Offline, the Communique says so over the notebook: its page does not stay.
        Assert.Contains("--- No Internet ---\n  Please connect to internet", s[39] + s[40]);
        Assert.Contains("\nMyNoteBook\npull to refresh (swipe)\n", s[40]);
        // About LorraRo ends with its terms link; About's detailed info: the app and the device.
        Assert.Contains("\n[7] tap: image: mail.png | support@lorraro.com\n[8] Terms, License & Disclaimer", s[^4]);
        Assert.Contains("App Information\nApp Name MyNoteBook\nInstalled Version 1.0\n", s[^2]);
        Assert.Contains("\nCompany Name LorraRo\n", s[^2]);
        Assert.Contains("Device Information\nDevice Name stand-in\nModel Name Stand-in phone\nManufacturer Stand-in\n", s[^2]);
    }

    // The ad card's answers, in-process, where its display step (no animation manager here) fails and reports
    // "0": a reply read on a comma-decimal device while the loading picture downloads, then a server code.
    [Fact]
    public async Task AdHandsOnWhatItsReplyCameTo()
    {
        File.Delete(AppGlobal.GetAppInternalDataPath(AppPathType.System, "1aa7e45ca216321c0.gif"));
        var ad = new LorraRoAdvertisement();
        var culture = System.Globalization.CultureInfo.CurrentCulture;
        System.Globalization.CultureInfo.CurrentCulture = new("fr-FR");
        try { Assert.Equal("0", await ad.RetrieveAndDisplayAd(new() { "1", "", "", "", "", "", "", "", "", "", "", "AD2", "", "", "4.2" })); }
        finally { System.Globalization.CultureInfo.CurrentCulture = culture; }
        await Task.Delay(1000);
        Assert.False(ad.GetControl().IsVisible);   // no late loading view shows the card again
        Assert.Equal("-14", await ad.RetrieveAndDisplayAd(new() { "-14" }));
    }

    // A page's busy sign shown and at once stopped (as the Communique does for a quick load), then a page
    // left for another: nothing keeps it.
    [Fact]
    public async Task BusySignStoppedStaysHiddenAndAPageLeftIsLetGo()
    {
        var page = new LorraRoPage();
        page.DefaultTitleBar();
        page.ShowProcessing();
        page.StopProcessing();
        await Task.Delay(1500);
        Assert.False(AppGlobalTests.Find<Image>((Element)Shell.GetTitleView(page)).Single().IsVisible);
        void Life(Page p, string step) => typeof(Page).GetMethod(step, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, Type.EmptyTypes).Invoke(p, null);
        WeakReference Left() { var p = new LorraRoPage(); Life(p, "OnAppearing"); Life(p, "OnDisappearing"); return new(p); }
        var left = Left();
        Life(new LorraRoPage(), "OnAppearing");
        GC.Collect(); GC.WaitForPendingFinalizers(); GC.Collect();
        Assert.False(left.IsAlive);
    }

    // A page whose title has accents and a slash is shared and exported as a file (the slash made '_')
    // that keeps its words.
    [Fact]
    public void PageWithAccentsAndASlashInItsTitleIsSharedAndExported()
    {
        string phone = Phone(), file = "Crème_brûlée.html", export = Path.GetFullPath(file), html = "<h1>Crème/brûlée</h1><hr/>Crème brûlée";
        using (var db = new SQLiteConnection(Path.Combine(phone, "files", "Data", "APPDATA.db3"), storeDateTimeAsTicks: true))
            db.Execute("UPDATE NoteBookPage SET PageTitle = ?, PageContents = ?", TextEncryption.Encrypt("Crème/brûlée", AppGlobal.GetPassword), TextEncryption.Encrypt("Crème brûlée", AppGlobal.GetPassword));
        File.Delete(export);
        string s = Harness.Phone("open MyNoteBook.AppShell\nwait 1\ntap 3\nwait 1\ntap 3\nwait 1\ntap 2\nwait 1\ntap 3\nwait 1\ntap 3\nwait 1\ntap 2\nwait 1", phone, server.Url);
        Assert.Contains($"\n[device] share \"Crème/brûlée\": file {phone}/cache/{file}", s);
        Assert.Equal(html, File.ReadAllText(Path.Combine(phone, "cache", file)));
        Assert.Equal(html, File.ReadAllText(export));
        File.Delete(export);
    }

    // A Communique link opened outside leaves no progress bar.
    [Fact]
    public void CommuniqueLinkOpenedOutsideLeavesNoProgress()
    {
        var page = new Communique();
        var web = (IWebViewController)AppGlobalTests.Find<WebView>(page).Single();
        web.SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, null, server.Url, WebNavigationResult.Success));
        web.SendNavigating(new WebNavigatingEventArgs(WebNavigationEvent.NewPage, null, "https://www.lorraro.com/news"));
        Assert.False(AppGlobalTests.Find<ProgressBar>(page).Single().IsVisible);
    }

    [Fact]
    public async Task NoticeShowsWithItsButtonsAndTheAnswerIsReported()
    {
        // The check starts behind the licence: the settings row of a live licence gives the start-up status Ok.
        AppGlobalTests.WriteSettingsRow(new AppSettings { InitialVersion = 5, IsAutoEnabled = true, ExpiryDate = DateTime.UtcNow.AddDays(30) });
        Assert.Equal(InitialisationStatus.Ok, AppGlobal.GetStartUpStatus());
        AppGlobal.InitialiseLorraRo(new ContentPage(), new LorraRo.Platforms.GraphicsServices(), null, true);
        string answers = Path.Combine(server.DataFolder, "responses.json");

        await AppGlobal._1_Check();
        var notice = Popup.Shown.OfType<LorraRoPopUp>().Last();
        Assert.Contains(AppGlobalTests.Find<Label>(notice), l => l.Text.StartsWith("Welcome to MyNoteBook!"));
        var buttons = AppGlobalTests.Find<LorraRoButton>(notice).Where(b => !string.IsNullOrEmpty(b.Text)).ToList();
        Assert.Equal(new[] { "Ok", "Visit" }, buttons.Select(b => b.Text));
        buttons[1].PerformClick();
        // M1 answered from this device with button 2.
        bool Answered() => File.Exists(answers) && File.ReadAllText(answers)
            .Contains("\"Message\":\"M1\",\"Device\":\"" + AppGlobal.GetDeviceID() + "\",\"Product\":\"\",\"Button\":\"2\"");
        for (int i = 0; i < 50 && !Answered(); i++) await Task.Delay(100);
        Assert.True(Answered());
        while (Popup.Shown.Count > 0) Popup.Shown.Last().Close();

        // A notice whose first button has no command type and whose slot 7 is that button's web
        // address (so no second button) still shows, from a server that answers only it.
        var port = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        port.Start();
        string url = $"http://127.0.0.1:{((System.Net.IPEndPoint)port.LocalEndpoint).Port}/";
        port.Stop();
        using var stand = new System.Net.HttpListener { Prefixes = { url } };
        stand.Start();
        _ = Task.Run(async () =>
        {
            while (true)
            {
                var x = await stand.GetContextAsync();
                x.Response.OutputStream.Write(System.Text.Encoding.UTF8.GetBytes("""["1","M2","0","Read the news.","","","2","https://www.lorraro.com","",""]"""));
                x.Response.Close();
            }
        });
        Environment.SetEnvironmentVariable("LORRARO_SERVICE_URL", url);
        try { await AppGlobal._1_Check(); }
        finally { Environment.SetEnvironmentVariable("LORRARO_SERVICE_URL", server.Url); }
        notice = Popup.Shown.OfType<LorraRoPopUp>().LastOrDefault();
        Assert.NotNull(notice);
        Assert.Contains(AppGlobalTests.Find<Label>(notice), l => l.Text == "Read the news.");
        Assert.DoesNotContain(AppGlobalTests.Find<LorraRoButton>(notice), b => !string.IsNullOrEmpty(b.Text));
        while (Popup.Shown.Count > 0) Popup.Shown.Last().Close();
    }
}
