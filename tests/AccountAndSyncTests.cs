using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using LorraRo;
using Xunit;

/// <summary>
/// The AppShell flyout's account jobs on the stand-in phone (J27-J32), begun behind the licence
/// check with `open MyNoteBook.AppShell`; the accounts are made in-process as the Registration page makes them.
/// </summary>
[Collection("server")]
public class AccountAndSyncTests
{
    readonly ServiceServer server;
    readonly ClientLorraRo client;

    public AccountAndSyncTests(ServiceServer server)
    {
        this.server = server;
        server.Serve();
        client = new ClientLorraRo();
    }

    static string E(string text) => TextEncryption.Encrypt(text, AppGlobal.GetPassword);

    /// <summary>An account "ann lee" (female) with a new address; returns the address and the plain user id.</summary>
    (string Email, string Id) Account(bool verified)
    {
        string email = $"u{Guid.NewGuid():N}@mail.example"[..20], id = client.CreateAccount(new() { E("ann"), "", E("lee"), E("secret1"), "0", E(email), "", "", "", "", "",
            AppGlobal.GetServerDateFormat(new DateTime(1990, 5, 1), true), "" }).Result[1];
        if (verified)
        {
            Assert.Equal("1", client.SendVerificationOTP(new() { id, "1", E(email) }).Result);
            Assert.Equal("1", client.AuthenticateVerificationOTP(new() { id, "1", E(email), E(MailedCode(email)) }).Result);
        }
        return (email, TextEncryption.Decrypt(id, AppGlobal.GetPassword));
    }

    string MailedCode(string email) => Directory.GetFiles(Path.Combine(server.DataFolder, "outbox")).Order().Select(File.ReadAllText)
        .Where(m => m.StartsWith("To: " + email)).Select(m => Regex.Match(m, @"<b>(\d{6})</b>").Groups[1].Value).LastOrDefault();

    string ServerFile(string name) => File.ReadAllText(Path.Combine(server.DataFolder, name));

    const string SignIn = "open MyNoteBook.AppShell\nwait 2\nflyout\n", SetPin = "open MyNoteBook.Settings\nwait 1\ntap 1\nwait 1\ntype 1 ";

    [Fact]
    public void TheFlyoutLinksAnAccountOnceItsMailIsVerifiedAndMailsSupport()
    {
        var (email, _) = Account(false);
        // The phone runs until the code is mailed, then goes on with it.
        using var phone = Harness.Start("Device", $"--data {Directory.CreateTempSubdirectory("phone").FullName}", server.Url);
        var output = phone.StandardOutput.ReadToEndAsync();
        phone.StandardInput.Write($"{SignIn}tap 5\n{SignIn}type 2 {email}\ntype 3 wrong12\ntap 4\nwait 1\ntap 2\ntype 3 secret1\ntap 4\nwait 2\ntap 2\nwait 2\n");
        phone.StandardInput.Flush();
        string code = null;
        for (int i = 0; i < 1500 && (code = MailedCode(email)) == null; i++) Thread.Sleep(100);
        phone.StandardInput.Write($"type 2 {(code == "000000" ? "000001" : "000000")}\ntap 3\nwait 1\ntap 2\ntype 2 {code}\ntap 3\nwait 2\ntap 2\nwait 1\n"
            + "tap 5\nwait 1\ntap 2\ntype 3 secret1\ntap 4\nwait 2\ntap 3\ntap 1\nwait 1\ntap 8\nquit\n");
        phone.StandardInput.Close();
        if (!phone.WaitForExit(300_000)) phone.Kill(true);
        string[] s = Harness.Screens(output.Result);

        Assert.Contains("Account Creation", s[4]);                                   // Create Now opens the registration page
        Assert.Contains("Error Code : -22", s[10]);                                  // a wrong password
        Assert.Contains("Email Address Verification", s[14]);                        // the unverified account is sent to verification
        Assert.Contains(email, s[14]);
        Assert.Contains("Enter OTP", s[16]);
        Assert.Contains("InCorrect OTP!", s[19]);                                    // a wrong code
        Assert.Contains("Email address verified", s[23]);
        Assert.Contains("Sign into your account", s[25]);
        Assert.Contains("already linked", s[27]);                                    // Create Now with a linked address
        Assert.Matches(@"femaleuser\.png \| ann lee\n.*Sync Now", s[31]);            // signed in
        Assert.Contains("[device] mail to support@lorraro.com", s[33]);              // the flyout footer
        Assert.Contains("Log Off", s[35]);
        Assert.Contains("shortlogo.png | LorraRo Account", s[36]);                   // logged off, the address kept
        Assert.Contains($"Sign into your account\n  Enter registered email address\n  [2] entry: \"{email}\"", s[36]);
    }

    [Fact]
    public void SyncCarriesPagesBothWaysAndShowsWhenItRan()
    {
        var (email, id) = Account(true);
        // Another device's page, already on the server.
        string now = AppGlobal.GetServerDateFormat(DateTime.UtcNow);
        Assert.Equal("1", client.SyncPageToServer(new() { E(id), "P-other", E("Groceries"), E("<p>milk</p>"), "0", now, now, "1", now, now, "0", "0", "" }).Result);

        string[] s = Harness.Screens(Harness.Phone($"{SignIn}type 2 {email}\ntype 3 secret1\ntap 4\nwait 2\ntap 2\nwait 2\nback\ntap 4\nwait 1\ntap 1\nwait 1\ntype 2 Shopping\ntap 3\nwait 2\nback\n"
            + "flyout\ntap 2\nwait 2\nback", serverUrl: server.Url, seconds: 300));

        Assert.Contains("Tab to synchronize now", s[6]);
        Assert.Matches(@"Last synchronized on \d", s[8]);
        Assert.Contains("Groceries", s[10]);                                          // down from the server
        Assert.Contains("Shopping", s[^2]);
        Assert.Equal(2, JsonNode.Parse(ServerFile("pages.json"))[id].AsObject().Count);   // up to the server
    }

    [Fact]
    public void StoredAccountSignsInOnOpeningAndItsImageAndPasswordChange()
    {
        var (email, id) = Account(true);
        string photo = Path.Combine(Directory.CreateTempSubdirectory("photo").FullName, "me.png");
        File.WriteAllBytes(photo, Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8/5+hHgAHggJ/PchI7wAAAABJRU5ErkJggg=="));
        string[] s = Harness.Screens(Harness.Phone($"{SetPin}111111\ntype 2 111111\ntap 3\nwait 1\n{SignIn}type 2 {email}\ntype 3 secret1\ntap 4\nwait 2\ntap 1\nwait 1\ntap 2\nwait 1\nphoto {photo}\ntap 2\nwait 3\n"
            + "tap 3\nwait 1\ntype 2 wrong12\ntap 3\nwait 1\ntap 2\ntype 2 secret1\ntap 3\nwait 1\ntype 2 newpass1\ntype 3 newpass1\ntap 4\nwait 2\n"
            + $"{SignIn}tap 1\nwait 1\ntap 2\nwait 1\ntap 4\nwait 2\ntap 7\nwait 1\ntype 2 secret1\ntap 3\nwait 1\ntap 2\ntype 2 newpass1\ntap 3\nwait 1\n"
            + "tap 1\nwait 1\ntype 1 222222\ntype 2 222222\ntap 3\nwait 1\nnet off\nopen MyNoteBook.AppShell\nflyout", serverUrl: server.Url, seconds: 300));

        Assert.Contains("ann lee", s[14]);
        Assert.Matches(@"\[1\] tap: image: \w+\.jpg \| ann lee", s[22]);                 // the photo taken is the profile image
        Assert.Contains("InCorrect PassWord", s[27]);                                   // the old password is checked
        Assert.Contains("Enter new PassWord", s[31]);
        Assert.Equal("1", client.LorraRoUserLogin(new() { E(email), E("newpass1"), "0", "1", "1", "", "" }).Result[0]);
        Assert.Matches(@"\[1\] tap: image: \w+\.jpg \| Ann Lee", s[38]);                 // signed in on opening with the new password, image downloaded
        Assert.Contains("Remove Image", s[42]);
        Assert.Contains("femaleuser.png | Ann Lee", s[44]);                             // removed
        Assert.DoesNotContain($"\"{id}.pss\"", ServerFile("files.json"));
        Assert.Contains("InCorrect PassWord", s[49]);                                   // the account password is asked for a new app PIN
        Assert.Contains("Security Options", s[53]);
        Assert.Contains("Security Questions", s[58]);                                   // the new PIN is set without the old one
        Assert.DoesNotContain("Old PIN", s[58]);
        Assert.Contains("You are not connected to the internet", s[^2]);
    }
}
