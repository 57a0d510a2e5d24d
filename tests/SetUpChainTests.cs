using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>The set-up chain behind the licence check: PIN, security questions, account link, creation, e-mail verification.</summary>
[Collection("server")]
public class SetUpChainTests(ServiceServer server)
{
    /// <summary>The phone given the commands before, then, once the server has mailed a code, those after with it for CODE.</summary>
    string[] RunWithCode(string before, string after, string data)
    {
        string outbox = Path.Combine(server.DataFolder, "outbox");
        // Counted before the phone starts, so only a mail from this run ends the wait below; the
        // outbox folder must already exist or GetFiles throws.
        int mails = Directory.GetFiles(outbox).Length;
        // Started directly rather than through Harness.Phone, because standard input has to stay
        // open between the two batches.
        using var phone = Harness.Start("Device", $"--data {data}", server.Url);
        // Read concurrently from the start so a full output pipe never blocks the phone while the
        // test waits.
        var output = phone.StandardOutput.ReadToEndAsync();
        phone.StandardInput.Write(before.Trim() + "\n");
        // Without the flush the first batch could sit in the writer's buffer, the phone would
        // never ask for a mail, and the loop below would wait out its limit.
        phone.StandardInput.Flush();
        for (int i = 0; i < 1500 && Directory.GetFiles(outbox).Length == mails; i++) Thread.Sleep(100);
        // Takes the path greatest in string order; an empty outbox makes Max throw, and a mail
        // without a bold six-digit number gives an empty code.
        string code = Regex.Match(File.ReadAllText(Directory.GetFiles(outbox).Max()), @"<b>(\d{6})</b>").Groups[1].Value;
        phone.StandardInput.Write(after.Trim().Replace("CODE", code) + "\nquit\n");
        phone.StandardInput.Close();
        if (!phone.WaitForExit(180_000)) { phone.Kill(true); Assert.Fail("the phone hung"); }
        return Harness.Screens(output.Result);
    }

    // One run along the first-run chain (a phone's start takes some 20 s): PIN (J03), security questions (J04),
    // the link page (J05), account creation (J06), e-mail verification (J07), then the saved questions and the link.
    [Fact]
    public void PinQuestionsNewAccountVerifiedByTheMailedCodeThenLinked()
    {
        // s[k] is the screen after the k-th command counted over both batches, with s[0] the
        // start: commands 7 to 11 (wait, tap 2, PINs 123456 and 123457, tap 3) give s[11] "PIN
        // mis-matched". The first batch holds 72 commands, so s[74] follows the second batch's tap
        // 2 after the wrong code 000000. Adding or dropping a command shifts every later index.
        var s = RunWithCode("""
            open MyNoteBook.Settings
            wait 1
            tap 1
            type 1 12345
            type 2 12345
            tap 3
            wait 1
            tap 2
            type 1 123456
            type 2 123457
            tap 3
            wait 1
            tap 2
            type 2 123456
            tap 3
            open MyNoteBook.Settings
            wait 1
            tap 2
            type 1 secret1
            type 2 secret1
            tap 3
            wait 1
            type 2 111111
            tap 3
            wait 1
            tap 1
            type 2 123456
            wait 1
            tap 3
            wait 1
            tap 5
            wait 1
            tap 2
            pick 1 What is your favorite color?
            type 2 Blue
            pick 3 What was your first job?
            tap 5
            wait 1
            tap 2
            type 4 Baker
            tap 5
            type 1 anna.smith@example.com
            type 2 secret12
            tap 3
            wait 1
            tap 1
            tap 5
            wait 1
            check 1
            type 3 anna
            type 5 smith
            type 7 anna.smith@example
            pick 8 +44
            type 9 0770090
            type 10 secret12
            type 11 secret12
            tap 12
            wait 1
            tap 2
            type 7 Anna.Smith@Example.com
            tap 12
            wait 1
            tap 2
            type 9 07700900123
            tap 12
            wait 1
            tap 2
            wait 2
            tap 2
            wait 1
            tap 1
            wait 1
            """, """
            type 1 000000
            tap 2
            wait 1
            tap 2
            type 1 CODE
            wait 1
            tap 2
            open MyNoteBook.SecurityQuestions
            wait 1
            open MyNoteBook.LinkLorraRoAccount
            wait 1
            type 1 anna.smith@example.com
            type 2 secret12
            tap 3
            wait 2
            flyout
            """, Directory.CreateTempSubdirectory("phone").FullName);
        Assert.Contains("Set MyNoteBook Pin", s[3]);
        Assert.Contains("6 digits PIN is required", s[6]);
        Assert.Contains("PIN mis-matched", s[11]);
        Assert.Contains("Select your first security question", s[15]);
        Assert.Contains("Set MyNoteBook PassWord", s[18]);
        Assert.Contains("Enter old PIN", s[21]);
        Assert.Contains("InCorrect old PIN", s[24]);
        Assert.Contains("Select your first security question", s[29]);
        Assert.Contains("Select your first question.", s[31]);
        Assert.Contains("Write your second answer.", s[37]);
        Assert.Contains("Link your Account", s[41]);
        Assert.Contains("Incorrect login credentials.", s[44]);
        Assert.Contains("[8] picker: +49", s[47]);
        Assert.Contains("InValid EMail Address", s[57]);
        Assert.Contains("Check your mobile number.", s[61]);
        Assert.Contains("your current age is", s[65]);
        Assert.Contains("LorraRo Account is created successfully.", s[68]);
        Assert.Contains("anna.smith@example.com", s[69]);
        Assert.Contains("Enter OTP", s[72]);
        Assert.Contains("InCorrect OTP!", s[74]);
        Assert.Contains("Email address verified", s[79]);
        Assert.Contains("[1] picker: What is your favorite color?", s[81]);
        Assert.Contains("[2] entry: \"Blue\"", s[81]);
        Assert.Contains("[3] picker: What was your first job?", s[81]);
        Assert.Contains("[4] entry: \"Baker\"", s[81]);
        Assert.Contains("pull to refresh", s[86]);
        Assert.Contains("Anna Smith", s[88]);
        var a = JsonNode.Parse(File.ReadAllText(Path.Combine(server.DataFolder, "accounts.json"))).AsObject().Select(p => p.Value)
            .First(a => (string)a["Email"] == "anna.smith@example.com");
        // The typed first name "anna" comes back stored as "ANNA", and Verified reads "1" once the
        // mailed code was accepted.
        Assert.Equal(("ANNA", "+44", "1"), ((string)a["First"], (string)a["CountryCode"], (string)a["Verified"]));
    }

    // A PIN field (numeric, with its key icon) holding 0, focused and left without typing (in-process).
    [Fact]
    public void PinFieldKeepsItsZeroOverAFocus()
    {
        _ = MauiServices.DataFolder;
        // IsFocused is set through IView, as a handler would set it, to focus and leave the field
        // without a platform.
        var pin = new LorraRo.LorraRoEntry { ImageSource = "key2.png", KeyboardType = Keyboard.Numeric, Text = "0" };
        ((IView)pin.entry).IsFocused = true;
        ((IView)pin.entry).IsFocused = false;
        Assert.Equal("0", pin.Text);
    }
}
