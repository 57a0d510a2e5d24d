/*
 * Checks how the start-up status follows the one settings row in the system database, how alert
 * popups show their buttons and report taps, and how buttons place their image and a tab bar lays
 * out its tabs. All tests share the static data folder taken from MauiServices.DataFolder.
 * WriteSettingsRow rewrites the settings table before each status check, so every check reads at
 * most one row. Find walks the logical tree, entering a popup through its Content, to reach the
 * controls the tests assert on.
 */
using CommunityToolkit.Maui.Views;
using LorraRo;
using LorraRo.Models;
using SQLite;
using Xunit;

/// <summary>
/// LorraRo's start-up gate and its alerts, on a data folder and main thread of the test's own (what
/// the stand-in device gives MAUI's reference build).
/// </summary>
public class AppGlobalTests
{
    static readonly string DataFolder;

    static AppGlobalTests() => DataFolder = MauiServices.DataFolder;

    /// <summary>
    /// Walks depth-first, yielding a parent before its children and children in LogicalChildren
    /// order, which gives the button and tab orders the tests compare. A Popup is entered through
    /// its single Content, and null children are skipped.
    /// </summary>
    internal static IEnumerable<T> Find<T>(Element e) where T : Element
    {
        if (e is T t) yield return t;
        IEnumerable<Element> children = e is Popup p ? new[] { (Element)p.Content } : ((IElementController)e).LogicalChildren;
        foreach (var c in children.Where(c => c != null))
            foreach (var f in Find<T>(c)) yield return f;
    }

    /// <summary>
    /// Replaces whatever rows the table holds with the given one, or leaves the table empty for
    /// null. The row is changed in place to carry code "1". The using block closes the connection
    /// before AppGlobal reads the file.
    /// </summary>
    internal static void WriteSettingsRow(AppSettings row)
    {
        string db = Path.Combine(DataFolder, "System", "SYSDATA.db3");
        Directory.CreateDirectory(Path.GetDirectoryName(db));
        using var conn = new SQLiteConnection(db);
        conn.CreateTable<AppSettings>();
        conn.DeleteAll<AppSettings>();
        if (row != null)
        {
            row.code = "1";
            conn.Insert(row);
        }
    }

    [Fact]
    public void StartUpStatusFollowsTheSettingsRow()
    {
        WriteSettingsRow(null);
        Assert.Equal(InitialisationStatus.FirstRun, AppGlobal.GetStartUpStatus());

        WriteSettingsRow(new AppSettings { IsFirstRun = true });
        Assert.Equal(InitialisationStatus.FirstRun, AppGlobal.GetStartUpStatus());

        // A recorded build of 4 reads as AppUpdated, while 5 passes on to the later checks.
        WriteSettingsRow(new AppSettings { InitialVersion = 4, IsAutoEnabled = true });
        Assert.Equal(InitialisationStatus.AppUpdated, AppGlobal.GetStartUpStatus());

        // AppDisabled wins over the two changed flags, which on their own give the later statuses.
        WriteSettingsRow(new AppSettings { InitialVersion = 5, IsAutoEnabled = false, SyncDataChanged = true, UserSettingsChanged = true });
        Assert.Equal(InitialisationStatus.AppDisabled, AppGlobal.GetStartUpStatus());

        WriteSettingsRow(new AppSettings { InitialVersion = 5, IsAutoEnabled = true, ExpiryDate = DateTime.UtcNow.AddDays(-1) });
        Assert.Equal(InitialisationStatus.AppExpired, AppGlobal.GetStartUpStatus());

        // With no expiry date set, the row is not counted as expired. A future expiry date, as in
        // the last row, gives Ok instead.
        WriteSettingsRow(new AppSettings { InitialVersion = 5, IsAutoEnabled = true });
        Assert.Equal(InitialisationStatus.SystemSetUpNotCompleted, AppGlobal.GetStartUpStatus());

        WriteSettingsRow(new AppSettings { InitialVersion = 5, IsAutoEnabled = true, SyncDataChanged = true });
        Assert.Equal(InitialisationStatus.UserSettingNotCompleted, AppGlobal.GetStartUpStatus());

        WriteSettingsRow(new AppSettings { InitialVersion = 5, IsAutoEnabled = true, ExpiryDate = DateTime.UtcNow.AddDays(30) });
        Assert.Equal(InitialisationStatus.Ok, AppGlobal.GetStartUpStatus());
        // Past its first run, the update check compares build 5 with the none recorded.
        Assert.True(new AppDatabase().IsAppUpdated().Result);
    }

    [Fact]
    public async Task ViewAlertShowsItsButtonsAndHandsOnTheTappedIndex()
    {
        int tapped = -1;
        LorraRoPopUp popup = await AppGlobal.DisplayAlert("Close MyNoteBook", new Label { Text = "Close?" }, LorraRoTheme.Blue,
            "Yes", "", "No", "", "", "", true, i => tapped = i, false);

        Assert.Contains(popup, Popup.Shown);
        // Empty button texts are filtered out, leaving the two shown buttons. "No" is the third
        // button text passed, but it reports index 1.
        var buttons = Find<LorraRoButton>(popup).Where(b => !string.IsNullOrEmpty(b.Text)).ToList();
        Assert.Equal(new[] { "Yes", "No" }, buttons.Select(b => b.Text));
        buttons[1].PerformClick();
        Assert.Equal(1, tapped);
        buttons[0].PerformClick();
        Assert.Equal(0, tapped);
        popup.Close();
        Assert.DoesNotContain(popup, Popup.Shown);
    }

    [Fact]
    public void MessageAlertShowsTitleMessageAndButton()
    {
        AppGlobal.DisplayAlert("No Internet", "Connect and retry.", "Ok");

        // The popup is found through Popup.Shown by its title. The last match is taken in case
        // earlier popups with that title are still open.
        LorraRoPopUp popup = Popup.Shown.OfType<LorraRoPopUp>().Last(p => p.Title == "No Internet");
        Assert.Contains(Find<Label>(popup), l => l.Text == "Connect and retry.");
        Assert.Contains(Find<LorraRoButton>(popup), b => b.Text == "Ok");
        popup.Close();
    }

    [Fact]
    public void ButtonImageSidesAndBottomTabsLaidOut()
    {
        var button = new LorraRoButton { Text = "Go", ButtonOrientationWithImage = LorraRoButtonOrientation.RightImage };
        Image image = Find<Image>(button).Single();
        Label text = Find<Label>(button).Single();
        // RightImage puts the image in column 1 and the text in column 0. Switching to BottomImage
        // afterwards moves them to rows 1 and 0.
        Assert.Equal((1, 0), (Grid.GetColumn(image), Grid.GetColumn(text)));
        button.ButtonOrientationWithImage = LorraRoButtonOrientation.BottomImage;
        Assert.Equal((1, 0), (Grid.GetRow(image), Grid.GetRow(text)));

        // A bar of three tabs given its size lays them out once.
        var bar = new BottomTabs();
        foreach (string tab in new[] { "A", "B", "C" }) bar.AddTab(tab);
        ((IView)bar).Measure(360, 60);
        ((IView)bar).Arrange(new Rect(0, 0, 360, 60));
        Assert.Equal(new[] { "A", "B", "C", "" }, Find<LorraRoButton>(bar).Select(b => b.Text));   // and the "more" button
    }
}
