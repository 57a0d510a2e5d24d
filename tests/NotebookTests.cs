using System.Globalization;
using SQLite;
using Xunit;

/// <summary>
/// The notebook (J12-J19, J21-J23) on the phone, from the Shell's main page (behind the licence
/// check): pages made, written, opened, renamed, searched, dragged, given reminders, completed,
/// deleted, and the close button.
/// </summary>
[Collection("server")]
public class NotebookTests(ServiceServer server)
{
    static string D(DateTime d) => d.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);

    /// <summary>Runs the commands on a fresh install; gives the screen after each command (and the data folder).</summary>
    string[] Run(string commands, out string folder)
    {
        folder = Directory.CreateTempSubdirectory("phone").FullName;
        return Harness.Screens(Harness.Phone("open MyNoteBook.AppShell\nwait 1\n" + commands, folder, server.Url));
    }

    /// <summary>The screen after the first command cmd, or skip commands later.</summary>
    static string After(string[] screens, string cmd, int skip = 0) => screens[Array.FindIndex(screens, s => s.StartsWith(cmd + "\n")) + skip];

    const string NewPage = "wait 1\ntap 1\nwait 1\ntype 2 {0}\ntap 3\n";

    [Fact]
    public void PagesAreMadeWrittenOpenedRenamedSearchedAndDragged()
    {
        var s = Run("tap 3\nwait 1\ntap 1\nwait 1\ntap 3\ntype 2 Shopping\nwait 1\ntap 3\n"
            + "web Milk and bread\nwait 1\ntap 1\ntap 1\nwait 1\ntap 2\nback\n"
            + "tap 4\n" + string.Format(NewPage, "Notes") + "back\nswipe 4 0\nswipe 2\n"
            + "tap 4\nwait 1\ntap 1\ntap 2\nwait 1\ntype 2 Groceries\ntap 3\nback\n"
            + "tap 1\ntype 1 groc\ntap 2", out _);
        Assert.Contains("Please enter Page Title", After(s, "tap 1", 2));
        Assert.Contains("== Shopping ==", After(s, "type 2 Shopping", 2));
        Assert.Contains("Page saved successfully.", After(s, "web Milk and bread", 3));
        Assert.Contains("[3] item: 1 | Shopping\n[4] tap", After(s, "back"));
        Assert.Contains("[3] item: 1 | Shopping\n[4] item: 2 | Notes", After(s, "type 2 Notes", 2));
        // Dropped on the first page, Notes goes above it; the stored order comes back on a refresh.
        Assert.Contains("[3] item: 1 | Notes\n[4] item: 2 | Shopping", After(s, "swipe 4 0"));
        Assert.Contains("[3] item: 1 | Notes\n[4] item: 2 | Shopping", After(s, "swipe 2"));
        Assert.Contains("web: \"Milk and bread\"", After(s, "swipe 2", 1));
        Assert.Contains("== Groceries ==", After(s, "type 2 Groceries", 1));
        Assert.Contains("[4] item: 2 | Groceries", After(s, "type 2 Groceries", 2));
        Assert.Contains("result: Groceries", After(s, "type 1 groc"));
        Assert.Contains("== Groceries ==\nGroceries\nweb: \"Milk and bread\"", s[^2]);
    }

    // Quotes and a backslash come back into the editor as saved; on a new page, Save with the reminder type None
    // (its dates disabled, from the page's making) closes the dialog.
    [Fact]
    public void QuotesAndBackslashesComeBackAndNoneIsSavedOnANewPage()
    {
        var s = Run("tap 3\n" + string.Format(NewPage, "Quotes") + "web Say \"hi\" to C:\\new\nwait 1\ntap 1\ntap 1\nwait 1\ntap 2\nback\n"
            + "tap 3\nwait 1\ntap 1\ntap 3\nwait 1\ntap 3\nwait 1", out _);
        Assert.Contains("web: \"Say \"hi\" to C:\\new\"", After(s, "back", 2));
        Assert.DoesNotContain("--- popup ---", s[^2]);
    }

    // In-process, on the list page left unmade (its constructor starts the app): a page dropped after the last
    // row (the list's count) goes last.
    [Fact]
    public void PageDroppedAfterTheLastRowGoesLast()
    {
        _ = MauiServices.DataFolder;
        var list = (MyNoteBook.AppMainPage)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(typeof(MyNoteBook.AppMainPage));
        list.notebookItems = new(new[] { "A", "B", "C" }.Select(id => new MyNoteBook.NoteBookPageViewData { Id = id }));
        list.MoveItem(3, "A");
        Assert.Equal("B C A", string.Join(" ", list.notebookItems.Select(p => p.Id)));
    }

    [Fact]
    public void RemindersAreScheduledMovedOnAndCancelledWithTheirPage()
    {
        // A 31st whose next month is shorter: a monthly task moves to that month's last day.
        DateTime due = DateTime.Today.AddDays(4);
        while (due.Day != 31 || due.AddMonths(1).Day == 31) due = due.AddDays(1);
        DateTime next = due.AddMonths(1), picked = next.AddDays(2);
        var s = Run("tap 3\nwait 1\ntap 6\nwait 1\ntap 3\ncheck 4\nback\ntap 3\n" + string.Format(NewPage, "Rent")
            + $"wait 1\ntap 1\ntap 3\npick 2 Weekly\ndate 3 {D(DateTime.Today.AddDays(-1))}\nwait 1\ntap 6\nwait 1\ntap 2\n"
            + $"pick 2 Monthly\ndate 3 {D(due)}\ntime 4 09:00\ndate 5 {D(due.AddYears(1))}\ntap 6\n"
            + $"wait 1\ntap 1\ntap 4\ndate 2 {D(picked)}\nwait 1\ntap 3\nwait 1\ntap 2\nback\n"
            + "tap 3\nwait 1\ntap 1\ntap 5\nwait 1\ntap 2", out string folder);
        Assert.Contains("InValid target date mentioned.", After(s, "pick 2 Weekly", 3));
        Assert.Contains($"[device] notification 1 \"MyNoteBook - Task Reminder\" scheduled for {D(due)}", After(s, "time 4 09:00", 2));
        Assert.Contains($"date: {D(next)}", After(s, $"date 2 {D(picked)}", -1));
        // The notification waits for the date the user picks.
        string done = After(s, $"date 2 {D(picked)}", 2);
        Assert.Contains($"[device] notification 1 cancelled\n[device] notification 1 \"MyNoteBook - Task Reminder\" scheduled for {D(picked)}", done);
        Assert.Contains("Your next date for this task is set on " + picked.ToString("dddd, dd MMMM yyyy"), done);
        Assert.Contains($"item: {picked.Day} {picked.ToString("MMM", CultureInfo.InvariantCulture)} | {picked.Year} | Rent", After(s, $"date 2 {D(picked)}", 5));
        Assert.Contains("Are you sure to delete page - Rent", After(s, "tap 5"));
        Assert.Contains("[device] notification 1 cancelled", s[^2]);
        Assert.DoesNotContain("Rent", s[^2]);
        using var db = new SQLiteConnection(Path.Combine(folder, "files", "Data", "APPDATA.db3"));
        Assert.Equal(1, db.ExecuteScalar<int>("SELECT COUNT(*) FROM NoteBookPage WHERE IsDeleted = 1"));
    }

    [Fact]
    public void TasksEndAtTheirFinalDateRemindersClearAndTheSettingsOpenReadOnlyAndClose()
    {
        string soon = D(DateTime.Today.AddDays(2));
        var s = Run("tap 3\nwait 1\ntap 6\nwait 1\ntap 3\ncheck 4\ncheck 8\ncheck 9\nback\ntap 4\n" + string.Format(NewPage, "Gym")
            + "wait 1\ntap 1\ntap 4\nwait 1\ntap 2\n"
            + $"tap 1\ntap 3\npick 2 Weekly\ndate 3 {soon}\ntime 4 09:00\ndate 5 {soon}\nwait 1\ntap 6\nwait 1\ntap 1\ntap 4\nwait 1\ntap 2\n"
            + $"tap 1\ntap 3\npick 2 Daily\ndate 3 {soon}\nwait 1\ntap 6\nwait 1\ntap 1\ntap 3\npick 2 None\nwait 1\ntap 3\nback\n"
            + "tap 4\nback\ntap 2\nwait 1\ntap 3\nwait 1\ntap 2\nwait 1\ntap 2", out _);
        Assert.Contains("You have not assigned task in this page.", After(s, "type 2 Gym", 4));
        string end = After(s, $"date 5 {soon}", 5);
        Assert.Contains("Your Weekly task is finally marked as completed.", end);
        Assert.Contains("[device] notification 1 cancelled", end);
        Assert.Contains($"scheduled for {soon}", After(s, "pick 2 Daily", 3));
        Assert.Contains("[device] notification 1 cancelled", After(s, "pick 2 None", 2));
        Assert.Contains("[4] item: 1 | Gym", After(s, "pick 2 None", 3));
        Assert.Contains("== Page ReadOnly Mode ==", After(s, "pick 2 None", 4));
        Assert.Contains("Are you sure to close MyNoteBook?", After(s, "pick 2 None", 6));
        Assert.Contains("[2] tap: image: closebook.png", After(s, "pick 2 None", 8));
        Assert.Contains("[device] the app quit", s[^1]);
    }
}
