/*
 * Exercises the client library against the service server fixture shared through the "server"
 * collection. It covers registration, mail verification and login, page sync, messages and ads,
 * news queries, exchange rates, server files and the codes returned for an unreachable host.
 * Requests are positional string lists built with L, with private fields encrypted by E and
 * replies decrypted by D. Replies lead with a status string: "1" for success, or negative codes
 * such as -14 or -22 for the failures asserted. Two tests change the LORRARO_SERVICE_URL
 * environment variable and end in finally blocks that serve again or reset it to the server's URL.
 */
using System.Data;
using System.Text.RegularExpressions;
using LorraRo;
using Xunit;

/// <summary>
/// LorraRo's client calls, made in-process as the app (or a caller of the library) makes them,
/// against the service server stand-in; the key comes from the key file the set-up downloads.
/// </summary>
[Collection("server")]
public class ClientTests
{
    readonly ServiceServer server;
    readonly ClientLorraRo client;

    /// <summary>
    /// Every test object starts serving and gets its own client, so no client state carries over
    /// between tests.
    /// </summary>
    public ClientTests(ServiceServer server)
    {
        this.server = server;
        server.Serve();
        client = new ClientLorraRo();
    }

    static List<string> L(params string[] items) => items.ToList();
    /// <summary>
    /// E and D both use the app password. Fields passed without E, such as flags and server-format
    /// dates, travel as plain text.
    /// </summary>
    static string E(string text) => TextEncryption.Encrypt(text, AppGlobal.GetPassword);
    static string D(string text) => TextEncryption.Decrypt(text, AppGlobal.GetPassword);
    /// <summary>
    /// Overwrites any earlier file of the same name, as the profile-image steps do with me.jpg.
    /// </summary>
    static string Local(string name, string text) { var f = Path.Combine(MauiServices.DataFolder, name); File.WriteAllText(f, text); return f; }

    /// <summary>Registers an account as the Registration page does; returns its (encrypted) user id.</summary>
    async Task<string> Register(string email, string password = "secret1")
    {
        // Thirteen positional fields: encrypted names, password, email and place, plain flag and
        // blank slots, and the birth date in server date format.
        var reply = await client.CreateAccount(L(E("Ann"), "", E("Lee"), E(password), "0", E(email), "", E("FRANKFURT"), E("HESSE"), E("GERMANY"), "",
            AppGlobal.GetServerDateFormat(new DateTime(1990, 5, 1), true), E("+49")));
        Assert.Equal("1", reply[0]);
        // reply[1] is the user id, still encrypted; callers apply D when they need the plain one.
        return reply[1];
    }

    /// <summary>
    /// Blocks on .Result. Email, password, country and state go encrypted and the three middle
    /// flags plain; element 0 of the reply is the status.
    /// </summary>
    List<string> Login(string email, string password) => client.LorraRoUserLogin(L(E(email), E(password), "0", "1", "1", E("GERMANY"), E("HESSE"))).Result;

    /// <summary>
    /// Reads the outbox files in name order, keeps the mails addressed to email, and takes the
    /// six-digit code between &lt;b&gt; tags from the last one. If no such mail exists, Last
    /// throws.
    /// </summary>
    string MailedCode(string email) => Directory.GetFiles(Path.Combine(server.DataFolder, "outbox")).Order().Select(File.ReadAllText)
        .Where(m => m.StartsWith("To: " + email)).Select(m => Regex.Match(m, @"<b>(\d{6})</b>").Groups[1].Value).Last();

    [Fact]
    public async Task SetUpPackagesDownloadAndTheKeyFileReadsAsTheKey()
    {
        string keyFile = AppGlobal.GetAppInternalDataPath(AppPathType.System, "img.pss");
        // 1 is the success result. The key file is then read back through TextSecurity, which
        // reports success and fills text by ref.
        Assert.Equal(1, await AppGlobal.DownloadSystemFile(ServiceServer.KeyPackage, keyFile, true, true));
        string text = "";
        Assert.True(new TextSecurity().GetTextFromSecuredFile(keyFile, ref text));
        Assert.NotEmpty(text);
        Assert.Equal(L("1", "USD", "EUR", "GBP", "INR", "JPY", "CAD", "AUD"), await client.GetExchangeRateCurrencyList());   // the key opens a PASSCODE call

        string flags = AppGlobal.GetAppInternalDataPath(AppPathType.Flags);
        Assert.Equal(1, await AppGlobal.DownloadAndExtractSystemFiles("s15c7e622a352f5fc055.pss", flags));
        Assert.True(File.Exists(Path.Combine(flags, "de.png")));
        // A package the server lacks yields a result other than 1 rather than throwing.
        Assert.NotEqual(1, await AppGlobal.DownloadSystemFile("nosuchpackage.pss", AppGlobal.GetAppInternalDataPath(AppPathType.System, "x.pss"), false, true));
    }

    [Fact]
    public async Task AccountRegistersVerifiesItsMailAndChangesItsPassword()
    {
        string id = await Register("ann@mail.example");
        // -26 comes back for a second account with an already registered address, and -23 for
        // signing in before the address is verified.
        Assert.Equal("-26", (await client.CreateAccount(L(E("Bob"), "", E("Roe"), E("pw1234"), "1", E("ann@mail.example"), "", "", "", "", "", "2000-01-01", "")))[0]);
        Assert.Equal("-23", Login("ann@mail.example", "secret1")[0]);

        Assert.Equal("1", await client.SendVerificationOTP(L(id, "1", E("ann@mail.example"))));
        string code = MailedCode("ann@mail.example");
        // The wrong code is chosen to differ from the mailed one ("000001" only when the real code
        // is "000000"), so -29 cannot come from a lucky match.
        Assert.Equal("-29", await client.AuthenticateVerificationOTP(L(id, "1", E("ann@mail.example"), E(code == "000000" ? "000001" : "000000"))));
        Assert.Equal("1", await client.AuthenticateVerificationOTP(L(id, "1", E("ann@mail.example"), E(code))));
        var login = Login("ann@mail.example", "secret1");
        // Login reply layout: status, then the encrypted user id matching the registered one, with
        // first name at 2 and last name at 4, both encrypted.
        Assert.Equal(new[] { "1", D(id), "Ann", "Lee" }, new[] { login[0], D(login[1]), D(login[2]), D(login[4]) });
        Assert.Equal("-22", Login("ann@mail.example", "wrong")[0]);

        // ChangePassWord checks the old password first and gives -22 like a failed login. After a
        // change, only the new password signs in.
        Assert.Equal("-22", await client.ChangePassWord(L(id, E("wrong"), E("newpass1"))));
        Assert.Equal("1", await client.ChangePassWord(L(id, E("secret1"), E("newpass1"))));
        Assert.Equal("-22", Login("ann@mail.example", "secret1")[0]);
        Assert.Equal("1", Login("ann@mail.example", "newpass1")[0]);
    }

    [Fact]
    public async Task PagesSyncToTheServerAndBack()
    {
        string id = await Register("sync@mail.example");
        DateTime created = new(2025, 1, 2, 3, 4, 5), modified = new(2025, 2, 3, 4, 5, 6);
        string F(DateTime d) => AppGlobal.GetServerDateFormat(d);
        Assert.Equal("1", await client.SyncPageToServer(L(id, "P1", "Shopping", "<p>milk</p>", "0", F(created), F(modified), "2", F(created), F(modified), "1", "3", "")));

        // The reply maps each page modified since the given date to its modified date, beside
        // RESULT. P1's modified date falls after the first cutoff but before the second, so the
        // second query lists nothing and RESULT is -14.
        var list = await client.GetModifiedPagesList(L(id, F(new DateTime(2025, 1, 1))));
        Assert.Equal(new Dictionary<string, string> { ["RESULT"] = "1", ["P1"] = F(modified) }, list);
        Assert.Equal("-14", (await client.GetModifiedPagesList(L(id, F(new DateTime(2025, 3, 1)))))["RESULT"]);
        // The reply leads with status "1" and drops both ids. The "0" sent before the dates now
        // follows the first pair of dates, and the other values keep their order.
        Assert.Equal(L("1", "Shopping", "<p>milk</p>", F(created), F(modified), "0", "2", F(created), F(modified), "1", "3", ""), await client.GetPageforSync(L("P1", id)));
        Assert.Equal("-14", (await client.GetPageforSync(L("P2", id)))[0]);
    }

    [Fact]
    public async Task MessagesAreAnsweredOnceAndAdClicksAreReported()
    {
        // Seven fields: encrypted country and device, the accessor id, two plain numbers, then
        // encrypted city and state.
        var request = L(E("GERMANY"), E("device-7"), "YOUR_ANDROID_PRODUCT_ID", "5", "3", E("FRANKFURT"), E("HESSE"));
        var message = await client.GetMessage(request);
        Assert.Equal(L("1", "M1"), message.Take(2).ToList());
        Assert.Equal("1", await client.UpdateMessageResponse(L("M1", E("device-7"), "YOUR_ANDROID_PRODUCT_ID", "1")));
        // Once the device answers M1, the same request gets -14, so a message is offered once per
        // device. Answering an unknown message is also -14.
        Assert.Equal("-14", (await client.GetMessage(request))[0]);
        Assert.Equal("-14", await client.UpdateMessageResponse(L("M9", E("device-7"), "YOUR_ANDROID_PRODUCT_ID", "1")));

        var ad = await client.GetLorraRoAdvertisementAsync(L(""));
        Assert.Equal("1", ad[0]);
        // ad[1] holds the encrypted link, and ad[13] holds the identifier the click report takes.
        // An unknown identifier gives -14.
        Assert.StartsWith("https://", D(ad[1]));
        Assert.Equal("1", await client.LorraRoAdClicked(L(ad[13])));
        Assert.Equal("-14", await client.LorraRoAdClicked(L("unknown")));
    }

    [Fact]
    public async Task NewsProvidersCategoriesItemsSearchLinksLanguagesAndCountries()
    {
        string[] Column(DataTable t, string c) => t.Rows.Cast<DataRow>().Select(r => (string)r[c]).ToArray();
        Assert.Equal(new[] { "LRN", "FFM" }, Column(await client.GetActiveNewsProviders(L("", "", "", "", "", "")), "SourceCode"));
        // The RetrieveDefaultNewsProviderSources mode with "de" narrows the two providers to FFM.
        Assert.Equal(new[] { "FFM" }, Column(await client.GetActiveNewsProviders(L("", "", "", "", "", "RetrieveDefaultNewsProviderSources", "", "de", "")), "SourceCode"));
        Assert.Equal(L("General", "Technology", "Business"), await client.GetCurrentNewsCategories(L("", "", "", "", "")));

        Assert.Equal(new[] { "N1003", "N1002" }, (await client.GetLatestNewsItems(L("", "", "", "", "", "", "Technology"))).Select(n => n.Number));
        Assert.Equal(new[] { "N1003", "N1002" }, (await client.GetNewsItems(L("", "", "", "", "", "RetrieveInitialLatestNews", "Technology", "", "", "", ""))).Select(n => n.Number));
        // The upper-case query PRIVACY matches the lower-case word in the narrative, so search
        // ignores case.
        Assert.Equal(new[] { "New notebook apps focus on privacy" }, (await client.SearchNewsItems(L("", "", "", "", "", "RetrieveSearchResultsNewsItems", "PRIVACY"))).Select(n => n.Narrative));
        Assert.Equal(new[] { "N1001" }, (await client.NewsItemsBroadSearch(L("", "", "", "", "", "", "de", ""))).Select(n => n.Number));
        Assert.Equal("Business, Case Status: Published", (await client.GetTwilio(L("N1001")))[0].Disposition);

        Assert.Equal(new[] { "https://play.google.com/store/apps/details?id=com.lorraro.news" }, Column(await client.GetNewsLinks(L("", "", "", "", "", "", "LRN", "Android")), "Link"));
        Assert.Equal(new[] { "ms-windows-store://pdp/?productid=LORRARONEWS" },
            Column(await client.GetActiveNewsLinks(L("", "", "", "", "", "RetrieveApplicationWindowStoreLinks", "LRN", "WinUI", "")), "Link"));
        Assert.Equal(new[] { "English", "Deutsch" }, Column(await client.GetNewsLanguages(L("", "", "", "", "", "RetrieveDefaultLanguage", "General")), "Language"));
        Assert.Equal(new[] { "United States", "Germany" }, Column(await client.GetNewsCountries(L("", "", "", "", "", "RetrieveDefaultCountry", "General")), "Country"));
    }

    [Fact]
    public async Task ExchangeRatesAndTheCurrencyList()
    {
        Assert.Equal("0.92", await client.GetExchangeRateAsync("USD", "EUR"));
        // Rates work in reverse and ignore case: EUR to USD is 1 / 0.92 = 1.0869565…, rounded to
        // six decimals as 1.086957. An unknown currency gives -14.
        Assert.Equal("1.086957", await client.GetExchangeRateAsync("eur", "usd"));
        Assert.Equal("-14", await client.GetExchangeRateAsync("USD", "XYZ"));
        Assert.Contains("INR", await client.GetExchangeRateCurrencyList());
    }

    [Fact]
    public async Task ServerFilesUploadDownloadListDeleteAndProfileImage()
    {
        string file = Local("report.txt", "quarterly figures");
        // Reply: status, stored name and size in bytes. "quarterly figures" is 9 + 1 + 7 = 17
        // characters.
        Assert.Equal(L("1", "report.txt", "17"), await client.UploadFileToServiceServerAsync(file, LorraRo_ServerFileCategory.UserFiles, "u1", CancellationToken.None));
        Assert.Equal("-1", (await client.UploadFile(4096, file, LorraRo_ServerFileCategory.UserFiles, "u2", null, CancellationToken.None))[0]);   // another owner's name

        Assert.Equal(L("report.txt", "UserFiles", "17", "u1"), (await client.GetServerFileDetailsAsync("report.txt")).Take(4).ToList());
        var summary = (await client.GetServerFileSummaryAsync()).Rows.Cast<DataRow>().ToDictionary(r => (string)r["Category"], r => (string)r["Files"]);
        Assert.Equal("1", summary["UserFiles"]);
        Assert.Equal(2, (await client.GetServerFileTableAsync(2, 0)).Rows.Count);

        string into = Path.Combine(MauiServices.DataFolder, "downloads");
        Directory.CreateDirectory(into);
        Assert.Equal(1, await client.DownloadFileFromServiceServerAsync("report.txt", into, CancellationToken.None, 4096, null, true));
        Assert.Equal("quarterly figures", File.ReadAllText(Path.Combine(into, "report.txt")));
        // Unlike the folder download, which returns 1, these two calls return the byte count (17)
        // and write to the exact path given.
        Assert.Equal(17, await client.DownloadServerFileAsSPSHelper("report.txt", Path.Combine(into, "copy.txt"), true, CancellationToken.None, null));
        Assert.Equal("quarterly figures", File.ReadAllText(Path.Combine(into, "copy.txt")));
        Assert.Equal(17, await client.DownloadFromUrlAsync(client.GetActiveServiceURL + "FilesOnServer/report.txt", Path.Combine(into, "url.txt"), true, CancellationToken.None, null));
        var cancel = new CancellationTokenSource();   // cancelled after the first 4 bytes
        // The cancellation surfaces as the return code -34 rather than as an exception.
        Assert.Equal(-34, await client.DownloadFileFromServiceServerAsync("report.txt", "report.txt", Path.Combine(into, "part.txt"), true, cancel.Token, 4, (done, total) => cancel.Cancel()));
        Assert.Equal("quarterly figures", System.Text.Encoding.UTF8.GetString(await client.GetImageFromServerAsync("report.txt")));

        Assert.Equal("1", await client.DeleteServerFileAsync("report.txt"));
        // Once the file is gone, both a second delete and a details lookup give -18.
        Assert.Equal("-18", await client.DeleteServerFileAsync("report.txt"));
        Assert.Equal("-18", (await client.GetServerFileDetailsAsync("report.txt"))[0]);
        Assert.Equal("-1", await client.DeleteServerFileAsync(ServiceServer.KeyPackage));   // system files stay

        string user = D(await Register("photo@mail.example"));
        Assert.Empty(await client.GetProfileImageAsync(user));
        // A profile image is stored as the user id plus ".pss", whatever the local name. An id
        // with no account gives -14.
        Assert.Equal(L("1", user + ".pss"), (await client.UploadFileToServiceServerAsync(Local("me.jpg", "jpeg bytes"), LorraRo_ServerFileCategory.ProfileImage, user, CancellationToken.None)).Take(2).ToList());
        Assert.Equal("jpeg bytes", System.Text.Encoding.UTF8.GetString(await client.GetProfileImageAsync(user)));
        Assert.Equal("-14", (await client.UploadFileToServiceServerAsync(Local("me.jpg", "x"), LorraRo_ServerFileCategory.ProfileImage, "nobody", CancellationToken.None))[0]);

        // Binding port 0 lets the system pick a free loopback port. The listener is then stopped
        // so HttpListener can take that port.
        var free = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        free.Start();
        string other = $"http://127.0.0.1:{((System.Net.IPEndPoint)free.LocalEndpoint).Port}/";   // a host not the service server's
        free.Stop();
        using var listener = new System.Net.HttpListener { Prefixes = { other } };
        listener.Start();
        // The variable is cleared for this request. The listener then checks that the request
        // reaching the other host carries no PASSCODE header.
        Environment.SetEnvironmentVariable("LORRARO_SERVICE_URL", null);
        var download = client.DownloadFromUrlAsync(other + "notes.txt", into, true, CancellationToken.None, null);
        try
        {
            var call = await listener.GetContextAsync().WaitAsync(TimeSpan.FromSeconds(30));
            Assert.Null(call.Request.Headers["PASSCODE"]);
            call.Response.OutputStream.Write("notes"u8);
            call.Response.Close();
        }
        finally { server.Serve(); }
        // The download is awaited only after the response closes. The 5 bytes written land in the
        // into folder under the URL's file name.
        Assert.Equal(5, await download);
        Assert.Equal("notes", File.ReadAllText(Path.Combine(into, "notes.txt")));
    }

    [Fact]
    public async Task PingStoreUrlBackgroundsClientIpTestPostAndCommunique()
    {
        Assert.True(await client.IsAlive());
        Assert.True(await new ClientLorraRo().ConnectToServer());
        Assert.Equal("https://play.google.com/store/apps/details?id=com.lorraro.mynotebook", await client.GetAppStoreURL("YOUR_ANDROID_PRODUCT_ID"));
        // The control call leads with status "1". The filename call, given an AccessorID= query
        // string, returns the names alone.
        Assert.Equal(L("1", "bg_portrait.png", "bg_landscape.png"), await client.GetControlAppBackGround("YOUR_ANDROID_PRODUCT_ID"));
        Assert.Equal(L("bg_portrait.png", "bg_landscape.png"), await client.GetAppBackGroundImageServerFilenames("AccessorID=YOUR_ANDROID_PRODUCT_ID"));
        Assert.Equal("127.0.0.1", await client.GetClientIPAddressAsync());
        Assert.Equal("hello server", await client.PostTestAsync("hello server"));
        Assert.Contains("<h2>MyNoteBook news</h2>", await client.Communique(L("", "", "", "", "", "", "", "", "", "")));
    }

    [Fact]
    public async Task AnUnreachableServerGivesTheCodesCallersSwitchServersOn()
    {
        try
        {
            // Pointing the client at loopback port 9 makes IsAlive false and makes each call here
            // reply -11.
            Environment.SetEnvironmentVariable("LORRARO_SERVICE_URL", "http://127.0.0.1:9");
            Assert.False(await client.IsAlive(2));
            Assert.Equal("-11", await client.GetExchangeRateAsync("USD", "EUR"));
            Assert.Equal("-11", (await client.LorraRoUserLogin(L(E("ann@mail.example"), E("x"), "0", "1", "1", "", "")))[0]);
            Assert.Equal("-11", (await client.UploadFileToServiceServerAsync(Local("n.txt", "n"), LorraRo_ServerFileCategory.UserFiles, "u1", CancellationToken.None))[0]);
            Assert.Equal("-11", await client.DeleteServerFileAsync("n.txt"));
        }
        finally { Environment.SetEnvironmentVariable("LORRARO_SERVICE_URL", server.Url); }
    }
}
