using System.Reflection;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using CommunityToolkit.Maui.Views;
using LorraRo;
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
        _ = MauiServices.DataFolder;
        Environment.SetEnvironmentVariable("LORRARO_SERVICE_URL", server.Url);
        string key = AppGlobal.GetAppInternalDataPath(AppPathType.System, "img.pss");
        if (!File.Exists(key)) Assert.Equal(1, AppGlobal.DownloadSystemFile("797e4416329059b2a.pss", key, true, true).Result);
    }

    static string started;

    /// <summary>
    /// A copy of a phone started once (its set-up stops at the licence), whose notebook holds the page
    /// "Shopping list" ("Milk and bread") and opens pages read-only first, with the close button off.
    /// </summary>
    string Phone()
    {
        if (started == null)
        {
            string dir = Directory.CreateTempSubdirectory("phone").FullName;
            Assert.Contains("SetUp failed!", Harness.Phone("show", dir, server.Url));
            started = dir;
        }
        string copy = Directory.CreateTempSubdirectory("phone").FullName;
        foreach (var f in Directory.GetFiles(started, "*", SearchOption.AllDirectories))
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(copy, Path.GetRelativePath(started, f))));
            File.Copy(f, Path.Combine(copy, Path.GetRelativePath(started, f)));
        }
        Directory.CreateDirectory(Path.Combine(copy, "files", "Data"));
        using var db = new SQLiteConnection(Path.Combine(copy, "files", "Data", "APPDATA.db3"), storeDateTimeAsTicks: true);
        db.CreateTable<LocalSettings>();
        db.CreateTable<NoteBookPage>();
        db.InsertOrReplace(new LocalSettings { Id = 1, closebutton = false });
        var now = DateTime.UtcNow;
        db.Insert(new NoteBookPage { Id = "p1", PageTitle = TextEncryption.Encrypt("Shopping list", AppGlobal.GetPassword), PageNO = 1,
            PageContents = TextEncryption.Encrypt("Milk and bread", AppGlobal.GetPassword), CreatedTime = now, ModifiedTime = now, TARGETDT = now, FINALDT = now });
        return copy;
    }

    static IEnumerable<T> Find<T>(Element e) where T : Element
    {
        if (e is T t) yield return t;
        IEnumerable<Element> children = e is Popup p ? new[] { (Element)p.Content } : ((IElementController)e).LogicalChildren;
        foreach (var c in children.Where(c => c != null))
            foreach (var f in Find<T>(c)) yield return f;
    }

    [Fact]
    public void ReadOnlyPageIsReadSharedExportedAndEditedAndItsAdClicked()
    {
        string phone = Phone(), export = Path.GetFullPath("Shopping list.html"), log = Path.Combine(server.DataFolder, "adlog.json");
        File.Delete(export);   // not Android: no Documents folder, the export goes to the working folder
        // Set as the licence reply would have left it: LorraRo's own ads are on.
        using (var db = new SQLiteConnection(Path.Combine(phone, "files", "System", "SYSDATA.db3"))) db.Execute("UPDATE AppSettings SET PlayEnabled = 1");
        int Clicks(string id) => File.Exists(log) ? JsonNode.Parse(File.ReadAllText(log)).AsObject().Count(d => (string)d.Value["Ad"] == id && (string)d.Value["Clicked"] != "") : 0;
        int ad1 = Clicks("AD1"), ad2 = Clicks("AD2");
        var s = Harness.Screens(Harness.Phone("open MyNoteBook.AppShell\nwait 3\ntap 3\nwait 3\ntap 2\nwait 1\ntap 3\nwait 1\ntap 2\nwait 1\ntap 3\nwait 1\ntap 3\nwait 1\n"
            + "tap 2\nwait 1\ntap 2\nnet off\nwait 1\ntap 2\nwait 1\ntap 2\nwait 1\ntap 1\nwait 2", phone, server.Url));
        var ad = Regex.Match(s[4], @"\n\[1\] tap: image: edit.png\nPage ReadOnly Mode\nShopping list\nweb: ""<div style='margin:0px;padding :0px;'>Milk and bread</div>""\n"
            + @"\[2\] tap: image: (\S+) \| (.+) \| image: ad_provider.pss\n");
        Assert.True(ad.Success, s[4]);
        bool first = ad.Groups[2].Value == "Your notes, synced and safe.";
        Assert.Equal(server.Url + "/server/GetServerFileStreamAsync?filename=" + (first ? "ad_mynotebook.png" : "ad_lorraro.png"), ad.Groups[1].Value);
        Assert.Contains("\n[device] browser opens " + (first ? "https://www.lorraro.com/mynotebook" : "https://www.lorraro.com") + "\n", s[5] + s[6]);
        Assert.Equal(first ? (ad1 + 1, ad2) : (ad1, ad2 + 1), (Clicks("AD1"), Clicks("AD2")));
        Assert.Contains($"\n[device] share \"Shopping list\": file {phone}/cache/Shopping list.html", s[9] + s[10]);
        Assert.Equal("<h1>Shopping list</h1><hr/>Milk and bread", File.ReadAllText(Path.Combine(phone, "cache", "Shopping list.html")));
        Assert.Contains("The page is successfully exported in your Document folder.\nPath : Shopping list.html", s[15] + s[16]);
        Assert.Equal("<h1>Shopping list</h1><hr/>Milk and bread", File.ReadAllText(export));
        File.Delete(export);
        // Offline an ad tap says so.
        Assert.Contains("  No Internet\n  [1] image: (picture)\n  Please connect to the internet and try again.", s[20] + s[21]);
        Assert.Contains("== Shopping list ==\nShopping list\nweb: \"Milk and bread\"", s[^2]);
    }

    [Fact]
    public void ReferFeedbackCommuniqueAndAboutInfoReachTheDeviceAndTheServer()
    {
        var s = Harness.Screens(Harness.Phone("open MyNoteBook.AppShell\nwait 3\ntap 4\nwait 1\ntap 4\nwait 1\ntap 4\nwait 1\ntap 7\nwait 1\ntap 4\nwait 1\ntap 3\nback\n"
            + "net off\ntap 4\nwait 1\ntap 3\nwait 1\nopen LorraRo.AboutInfoPage\nwait 1", Phone(), server.Url));
        Assert.Contains("\n[device] share \"My NoteBook\": https://www.lorraro.com/Products/MyNoteBook\n", s[5]);
        Assert.Contains("Download App Now... \n https://www.lorraro.com/Products/MyNoteBook/App\n", s[5]);
        Assert.Contains("\n[device] mail to feedback@lorraro.com subject \"MyNoteBook Ver:1.0- FeedBack (UnKnown)\"", s[9]);
        Assert.Contains("Communique\nweb: \"\" at " + server.Url + "/server/communique?code=", s[13]);
        // Offline, the Communique says so.
        Assert.Contains("--- No Internet ---\n  Please connect to internet", s[18]);
        // The About page's detailed info: the app and the device.
        Assert.Contains("App Information\nApp Name MyNoteBook\nInstalled Version 1.0\nCompany Name LorraRo\n", s[^2]);
        Assert.Contains("Device Information\nDevice Name stand-in\nModel Name Stand-in phone\nManufacturer Stand-in\n", s[^2]);
    }

    [Fact]
    public async Task NoticeShowsWithItsButtonsAndTheAnswerIsReported()
    {
        // The check starts behind the licence: the start-up status is Ok.
        typeof(AppGlobal).GetField("ini_status", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, InitialisationStatus.Ok);
        AppGlobal.InitialiseLorraRo(new ContentPage(), new LorraRo.Platforms.GraphicsServices(), null, true);
        string answers = Path.Combine(server.DataFolder, "responses.json");

        await AppGlobal._1_Check();
        var notice = Popup.Shown.OfType<LorraRoPopUp>().Last();
        Assert.Contains(Find<Label>(notice), l => l.Text.StartsWith("Welcome to MyNoteBook!"));
        var buttons = Find<LorraRoButton>(notice).Where(b => !string.IsNullOrEmpty(b.Text)).ToList();
        Assert.Equal(new[] { "Ok", "Visit" }, buttons.Select(b => b.Text));
        buttons[1].PerformClick();
        // M1 answered from this device with button 2.
        bool Answered() => File.Exists(answers) && File.ReadAllText(answers)
            .Contains("\"Message\":\"M1\",\"Device\":\"" + AppGlobal.GetDeviceID() + "\",\"Product\":\"\",\"Button\":\"2\"");
        for (int i = 0; i < 50 && !Answered(); i++) await Task.Delay(100);
        Assert.True(Answered());
        while (Popup.Shown.Count > 0) Popup.Shown.Last().Close();
    }
}
