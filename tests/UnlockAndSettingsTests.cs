using System.Text.RegularExpressions;
using LorraRo;
using Xunit;

/// <summary>Unlocking (PIN, fingerprint, account), the forgotten-PIN recovery, changing the PIN, and SettingsPage.</summary>
[Collection("server")]
public class UnlockAndSettingsTests(ServiceServer server)
{
    // A fresh install stops at the refused licence; the app's own set-up then sets PIN 123456 and two security
    // questions, and the Login page (PIN offered first) takes the screen. Commands are separated by ";".
    const string Fresh = "open MyNoteBook.Settings; wait 1; tap 1; type 1 123456; type 2 123456; wait 1; tap 3; wait 1; "
        + "pick 1 What is your favorite color?; type 2 Blue; pick 3 What is your favorite hobby?; type 4 Chess; tap 5; "
        + "open MyNoteBook.Login; wait 1; ";

    static string Lines(string commands) => Regex.Replace(Fresh + commands, @"\s*;\s*", "\n");

    /// <summary>The screens after each of the commands (those of Fresh left out), the quit last.</summary>
    string[] Run(string commands)
    {
        var t = Harness.Phone(Lines(commands), null, server.Url);
        File.WriteAllText("/tmp/w3-test-" + commands.Length + ".txt", t);
        return Harness.Screens(t)[Fresh.Split(';').Length..];
    }

    /// <summary>The screen of the n-th command cmd, or (next) of the command after it.</summary>
    static string At(string[] s, string cmd, int n = 1, int next = 0) => s[s.Select((x, i) => (x, i)).Where(p => p.x.StartsWith(cmd + "\n")).ElementAt(n - 1).i + next];
    static string Next(string[] s, string cmd, int n = 1) => At(s, cmd, n, 1);

    [Fact]
    public void PinUnlocksAWrongOneSaysSoAndTheFingerprintWorksOnceEnabledWithThePin()
    {
        var s = Run("swipe 1 0; tap 2; wait 1; tap 2; swipe 1 1; tap 2; wait 1; type 2 111111; tap 3; wait 1; tap 2; type 2 123456; tap 3; "
            + "tap 3; wait 1; tap 6; wait 2; check 3; wait 1; type 2 000000; tap 3; wait 1; tap 2; wait 1; type 2 123456; tap 3; wait 1; "
            + "open MyNoteBook.Login; finger fail; tap 2; wait 1; tap 2; finger ok; tap 2; wait 1; tap 3; wait 1; tap 6; wait 2; check 3; "
            + "open MyNoteBook.Login");
        Assert.Contains("Not Enabled", Next(s, "swipe 1 0"));
        Assert.Contains("InCorrect PIN", Next(s, "type 2 111111"));
        Assert.Contains("menuvertical2.png", Next(s, "type 2 123456"));                  // the notebook list
        Assert.Contains("Enter PIN to enable biometric", At(s, "check 3"));
        Assert.Contains("InCorrect PIN", Next(s, "type 2 000000"));
        Assert.Contains("carousel 1 of 4", At(s, "open MyNoteBook.Login", 2));          // enabled: the fingerprint is offered first
        Assert.Contains("Access Denied", Next(s, "finger fail"));
        Assert.Contains("menuvertical2.png", Next(s, "finger ok"));
        Assert.Contains("carousel 2 of 4", s[^2]);                                       // unticked: the PIN first again
    }

    [Fact]
    public void PinIsChangedFromTheTabAndInSettingsWhoseOptionsStayAndDeleteAllPagesAsksThePin()
    {
        var s = Run("tap 2; wait 1; type 2 123456; tap 3; "
            + "tap 3; wait 1; tap 5; wait 1; type 2 111111; tap 3; wait 1; tap 2; type 2 123456; tap 3; "
            + "wait 1; type 2 654321; type 3 654322; tap 4; wait 1; tap 2; wait 1; type 3 654321; tap 4; wait 1; tap 2; "
            + "tap 3; wait 1; tap 1; wait 1; type 2 Alpha; tap 3; wait 2; back; "
            + "tap 4; wait 1; tap 6; wait 2; check 4; check 5; check 8; check 9; "
            + "tap 1; wait 1; type 2 654321; tap 3; wait 1; type 2 112233; type 3 112233; tap 4; wait 1; tap 2; "
            + "tap 7; wait 1; tap 2; wait 1; type 2 000000; tap 3; wait 1; tap 2; wait 1; type 2 112233; tap 3; wait 1; back; "
            + "tap 4; wait 1; tap 6; wait 2; tap 2; wait 1; type 2 123123; tap 3; wait 1; tap 2; wait 1; type 2 112233; tap 3; "
            + "open MyNoteBook.Login; tap 2; wait 1; type 2 654321; tap 3; wait 1; tap 2; wait 1; type 2 112233; tap 3");
        Assert.Contains("InCorrect PIN", Next(s, "type 2 111111"));
        Assert.Contains("PIN mis-matched", Next(s, "type 3 654322"));
        Assert.Contains("Pin Changed", Next(s, "type 3 654321"));
        Assert.Contains("item: 1 | Alpha", At(s, "back"));
        Assert.Contains("Pin Changed", Next(s, "type 3 112233"));
        Assert.Contains("InCorrect PIN", Next(s, "type 2 000000"));
        Assert.DoesNotContain("Alpha", At(s, "back", 2));                               // all pages deleted
        Assert.Contains("closebook.png", At(s, "back", 2));                               // the close button shown
        Assert.Matches(@"\[3\] check box: \[ \][^[]*\[4\] check box: \[x\][^[]*\[5\] check box: \[x\][^[]*\[6\] check box: \[ \]"
            + @"[^[]*\[7\][^[]*\[8\] check box: \[x\][^[]*\[9\] check box: \[x\]", Next(s, "tap 6", 2));   // kept
        Assert.Contains("InCorrect PIN", Next(s, "type 2 123123"));
        Assert.Contains("picker: What is your favorite color?", Next(s, "type 2 112233", 3));   // the saved questions, to edit
        Assert.Contains("InCorrect PIN", Next(s, "type 2 654321", 2));                 // the old PIN no longer unlocks
        Assert.Contains("menuvertical2.png", s[^2]);
    }
}
