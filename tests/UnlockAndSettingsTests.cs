using System.Text.RegularExpressions;
using LorraRo;
using Xunit;

/// <summary>Unlocking (PIN, fingerprint, account), the forgotten-PIN recovery, changing the PIN, and SettingsPage.</summary>
[Collection("server")]
public class UnlockAndSettingsTests(ServiceServer server)
{
    // A fresh install stops at the refused licence; the app's own set-up then sets PIN 123456 (and two security
    // questions), and the Login page (PIN offered first) takes the screen. Commands are separated by ";".
    const string Pin = "open MyNoteBook.Settings; wait 1; tap 1; type 1 123456; type 2 123456; wait 1; tap 3; ";
    const string Fresh = Pin + "wait 1; pick 1 What is your favorite color?; type 2 Blue; pick 3 What is your favorite hobby?; type 4 Chess; tap 5; ";
    const string Login = "open MyNoteBook.Login; wait 1; ";   // the wait: Login pre-selects the PIN after 500 ms
    const string NotebookList = "pull to refresh (swipe)\nimage: producticon.png";   // the notebook list, empty on these phones: its own image

    static string Lines(string commands) => Regex.Replace(commands, @"\s*;\s*", "\n");

    /// <summary>The phone's screens after each command past the prefix, the quit last.</summary>
    string[] Run(string commands, string prefix = Fresh)
        => Harness.Screens(Harness.Phone(Lines(prefix + Login + commands), null, server.Url))[(prefix + Login).Split(';').Length..];

    /// <summary>As Run, with the code of the app's mail to the address (once sent) for CODE in the commands after.</summary>
    string[] RunWithCode(string before, string after, string to)
    {
        string[] Mails() => Directory.GetFiles(Path.Combine(server.DataFolder, "outbox")).Where(f => File.ReadAllText(f).StartsWith("To: " + to + "\nSubject: OTP")).ToArray();
        using var phone = Harness.Start("Device", $"--data {Directory.CreateTempSubdirectory("phone").FullName}", server.Url);
        var output = phone.StandardOutput.ReadToEndAsync();
        phone.StandardInput.Write(Lines(Fresh + Login + before) + "\n");
        phone.StandardInput.Flush();
        for (int i = 0; i < 1800 && Mails().Length == 0; i++) Thread.Sleep(100);
        string code = Regex.Match(File.ReadAllText(Mails().Single()), @"OTP : (\d{6})").Groups[1].Value;
        phone.StandardInput.Write(Lines(after).Replace("CODE", code) + "\nquit\n");
        phone.StandardInput.Close();
        Assert.True(phone.WaitForExit(300_000));
        return Harness.Screens(output.Result)[(Fresh + Login).Split(';').Length..];
    }

    /// <summary>A verified account on the server, made as the Registration and EmailVerification pages make one.</summary>
    void Account(string email, string password)
    {
        server.Serve();
        string E(string text) => TextEncryption.Encrypt(text, AppGlobal.GetPassword);
        var client = new ClientLorraRo();
        string id = client.CreateAccount([E("Rita"), "", E("Lee"), E(password), "0", E(email), "", E("FRANKFURT"), E("HESSE"), E("GERMANY"), "",
            AppGlobal.GetServerDateFormat(new DateTime(1990, 5, 1), true), E("+49")]).Result[1];
        Assert.Equal("1", client.SendVerificationOTP([id, "1", E(email)]).Result);
        string code = Regex.Match(Directory.GetFiles(Path.Combine(server.DataFolder, "outbox")).Order().Select(File.ReadAllText).Last(m => m.StartsWith("To: " + email)), @"<b>(\d{6})</b>").Groups[1].Value;
        Assert.Equal("1", client.AuthenticateVerificationOTP([id, "1", E(email), E(code)]).Result);
    }

    /// <summary>The screen of the n-th command cmd, or (next) of the command after it.</summary>
    static string At(string[] s, string cmd, int n = 1, int next = 0) => s[s.Select((x, i) => (x, i)).Where(p => p.x.StartsWith(cmd + "\n")).ElementAt(n - 1).i + next];
    static string Next(string[] s, string cmd, int n = 1) => At(s, cmd, n, 1);

    [Fact]
    public void PinUnlocksAWrongOneSaysSoAndTheFingerprintWorksOnceEnabledWithThePin()
    {
        var s = Run("swipe 1 0; tap 2; wait 1; tap 2; swipe 1 1; tap 2; wait 1; type 2 111111; tap 3; wait 1; tap 2; type 2 123456; tap 3; "
            + "tap 3; wait 1; tap 6; wait 3; tap 3; check 3; wait 1; type 2 000000; tap 3; wait 1; tap 2; wait 1; type 2 123456; tap 3; wait 1; "
            + "open MyNoteBook.Login; wait 1; finger fail; tap 2; wait 1; tap 2; finger ok; tap 2; wait 1; tap 3; wait 1; tap 6; wait 3; tap 3; check 3; "
            + "open MyNoteBook.Login; wait 1", Pin);
        Assert.Contains("Not Enabled", Next(s, "swipe 1 0"));
        Assert.Contains("InCorrect PIN", Next(s, "type 2 111111"));
        Assert.Contains(NotebookList, Next(s, "type 2 123456"));                         // the notebook list
        Assert.Contains("You have not set your security questions", Next(s, "tap 6"));
        Assert.Contains("Enter PIN to enable biometric", At(s, "check 3"));
        Assert.Contains("InCorrect PIN", Next(s, "type 2 000000"));
        Assert.Contains("carousel 1 of 4", Next(s, "open MyNoteBook.Login"));          // enabled: the fingerprint is offered first
        Assert.Contains("Access Denied", Next(s, "finger fail"));
        Assert.Contains(NotebookList, Next(s, "finger ok"));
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
            + "open MyNoteBook.Login; wait 1; tap 2; wait 1; type 2 654321; tap 3; wait 1; tap 2; wait 1; type 2 112233; tap 3");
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
        Assert.Contains("InCorrect PIN", Next(s, "type 2 654321", 3));                 // the old PIN no longer unlocks
        Assert.Contains(NotebookList, s[^2]);
    }

    [Fact]
    public async Task DeleteAllPagesStampsEachPageWithTheTimeItWasDeleted()
    {
        _ = MauiServices.DataFolder;
        var db = new MyNoteBook.DATABASE();
        string id = await db.CreateNewPage("Alpha");
        DateTime before = DateTime.UtcNow.AddSeconds(-1);
        Assert.True(await db.DeleteAllPages());
        Assert.InRange((await db.GetNoteBookPage(id)).ModifiedTime, before, DateTime.UtcNow.AddSeconds(1));
        Assert.Null(await db.GetModifiedPagesList(DateTime.UtcNow.AddMinutes(1)));   // nothing is newer than the sync window
    }

    [Fact]
    public void ForgottenPinIsRecoveredWithTheMailedCodeAndAnswersThenTheAccountUnlocksAndSetsANewPin()
    {
        Account("rita.w3@mail.example", "secret1");
        var s = RunWithCode("swipe 1 2; tap 2; wait 1; tap 2; swipe 1 3; tap 2; wait 1; tap 3; wait 1; type 1 Rita.W3@mail.example; type 2 secret1; tap 3",
            "wait 1; type 2 000000; tap 3; wait 1; tap 2; wait 1; type 2 CODE; tap 3; wait 1; type 2 BLUE; tap 3; wait 1; type 2 Chess; tap 3; wait 1; tap 2; "
            + "open MyNoteBook.Login; wait 1; swipe 1 2; tap 2; wait 1; type 2 other@mail.example; type 3 secret1; tap 4; wait 1; tap 2; "
            + "wait 1; type 2 rita.w3@mail.example; type 3 wrong1; tap 4; wait 1; tap 2; wait 1; type 3 secret1; tap 4; wait 3; "
            + "flyout; tap 1; wait 1; tap 7; wait 1; type 2 secret1; tap 3", "rita.w3@mail.example");
        Assert.Contains("Account Not Linked", Next(s, "swipe 1 2"));
        Assert.Contains("Wrong OTP", Next(s, "type 2 000000"));
        Assert.Contains("What is your favorite color?", s.First(x => x.Contains("Security Answer")));
        Assert.Contains("What is your favorite hobby?", Next(s, "type 2 BLUE"));             // answers are not case-sensitive
        Assert.Contains("Account Linked", Next(s, "type 2 Chess"));
        Assert.Contains("Incorrect login details", Next(s, "type 3 secret1"));               // not the linked account
        Assert.Contains("Error Code : -22", Next(s, "type 3 wrong1"));
        Assert.Contains(NotebookList, Next(s, "type 3 secret1", 2));                         // unlocked with the account
        Assert.Contains("| Rita Lee", At(s, "flyout"));                                      // signed in with the stored account
        Assert.Contains("Set Pin", s[^2]);                                                   // the PIN is set anew
    }
}
