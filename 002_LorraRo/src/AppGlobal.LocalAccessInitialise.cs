/*
 * Starts the app from the bundled local access SQLite database and may show a new-version alert.
 * Initialise opens the database and indexes its AccessTable, then checks that regions, the "fix"
 * initialisation row and its client ID exist, recording any failure in ini_status for
 * GetInitialisationMessage to report. After loading the client it sets up LorraRo and the main
 * page. When the "fix" row carries an update message and the preferences allow it, it builds a
 * popup from that message, an image taken from a local cache or fetched from the server, and two
 * buttons. Each user choice is logged through UpdateAccessTableRow into the session's access-table
 * row.
 */
using CommunityToolkit.Maui.Views;
using LorraRo;

namespace LorraRo
{
public static partial class AppGlobal
{
    // The state of Initialise (the local access database start-up): the database file (it comes
    // with the app), what it holds, the client it names, the app version sent with file requests,
    // and the access-table row of this session (-1 while there is none).
    private static string _localaccessdbfilename = "LOCALACCESS.db3";
    private static IniLocalAccessDB ini_localaccessdb;
    private static ClientLorraRo ini_client;
    private static string _sqlite_client_id;
    private static string _appversion;
    /// <summary>
    /// Every logging call in this file first checks that this is above -1, so while it stays -1 no
    /// alert choice is written.
    /// </summary>
    private static int current_log_id = -1;

    /// <summary>Writes what the update alert logs into this session's access-table row, stamped with the time.</summary>
    private static void UpdateAccessTableRow(string key, string body, string title, string code, int id)
    {
        // The null-conditional means nothing is written until Initialise has published its
        // database as SQLiteOfflineDb. Arguments bind to the ? placeholders in order: key, body,
        // title, code, the current time for CHANGED, then the row ID.
        SQLiteOfflineDatabase.SQLiteOfflineDb?.ExecuteSql("UPDATE AccessTable SET KEY = ?, BODY = ?, TITLE = ?, CODE = ?, CHANGED = ? WHERE ID = ?", key, body, title, code, DateTime.Now, id);
    }

    /// <summary>
    /// Maps ini_status to a user-facing text. Starting and Ok get their own wording, and each
    /// failure gets a numbered error; for example, No_client_defined gives "App is initialising
    /// (error 6)". Any status not listed falls to the default, error 7.
    /// </summary>
    public static string GetInitialisationMessage()
    {
        switch (ini_status)
        {
            case (InitialisationStatus.Starting):
                return "App is still initialising...";
            case (InitialisationStatus.Ok):
                return "App is initialising (ok)";
            case (InitialisationStatus.No_local_db_file):
                return "App is initialising (error 1)";
            case (InitialisationStatus.No_open_local_db):
                return "App is initialising (error 2)";
            case (InitialisationStatus.No_regions_defined):
                return "App is initialising (error 3)";
            case (InitialisationStatus.No_initial_list_string):
                return "App is initialising (error 4)";
            case (InitialisationStatus.No_initial_list):
                return "App is initialising (error 5)";
            case (InitialisationStatus.No_client_defined):
                return "App is initialising (error 6)";
            default:
                return "App is initialising (error 7)";
        }
    }

    /// <summary>
    /// Being async void, it cannot be awaited, so callers follow its progress only through
    /// ini_status and GetInitialisationMessage. The work runs only while the status is Starting.
    /// Any other value, success or error, makes a later call return at once.
    /// </summary>
    public static async void Initialise()
    {
        if (ini_status != InitialisationStatus.Starting)
        {
            return; //prevent re-initialise
        }
        ini_status = InitialisationStatus.Starting;

        Boolean LocalDbOk = false;
        
        // The database file sits in the app data directory under the name held in
        // _localaccessdbfilename.
        AppDatabase d = new AppDatabase(Path.Combine(FileSystem.AppDataDirectory, _localaccessdbfilename));
        if (d.OpenDb())
        {
            string sql = "CREATE INDEX IF NOT EXISTS DateIdx ON AccessTable (CHANGED);";
            // LocalDbOk becomes true only when the file opens and the CHANGED index is created. A
            // failure at either step is reported as No_local_db_file.
            if (d.ExecuteSql(sql))
            {
                LocalDbOk = true;
                IniLocalAccessDB d_holder = d.GetIniLocalAccessDB();
                ini_localaccessdb = d_holder;
                // Publishing d here is what lets UpdateAccessTableRow write to the access table
                // later.
                SQLiteOfflineDatabase.SQLiteOfflineDb = d;
            }
        }

        if (!LocalDbOk)
        {
            ini_status = InitialisationStatus.No_local_db_file;
            return;
        }

        // Regions are required, so start-up stops here when they are missing.
        if (ini_localaccessdb.regions == null)
        {
            ini_status = InitialisationStatus.No_regions_defined;
            return;
        }

        // The handler captures d and is attached before the later checks, so it stays subscribed
        // even if start-up stops. With an error status it returns at once. Under Ok with Internet
        // access it syncs when the days since the last server contact are 1 or more, or negative:
        // 0 does nothing, while 3 or -1 both call CommunicateWithServer.
        Connectivity.Current.ConnectivityChanged += async (o, e) =>
        {
            if (e.NetworkAccess != NetworkAccess.Internet || ini_status != InitialisationStatus.Ok)
            {
                return;
            }
            int days = await d.DaysBeforeLastServerCommunicated();
            if (days >= 1 || days < 0)
            {
                await CommunicateWithServer();
            }
        };

        List<string> data = new List<string>();

        // In the returned list, index 2 holds the encrypted update message and index 3 the client
        // ID. An empty list stops start-up with No_initial_list.
        data = d.GetInitialisationByCode("fix");
        if (data.Count <= 0)
        {
            ini_status = InitialisationStatus.No_initial_list;
            return;
        }

        // A null or empty client ID stops start-up before any client lookup.
        if (string.IsNullOrEmpty(data[3]))
        {
            ini_status = InitialisationStatus.No_client_defined;
            return;
        }

        // MainPage is replaced only after the client has been loaded and LorraRo initialised, so
        // the page never starts without them.
        ClientLorraRo client = await d.GetClientByID(data[3]);

        // The loaded client's ID is kept as _sqlite_client_id and also passed with every server
        // file request below.
        ini_client = client;
        _sqlite_client_id = client.id;
        InitialiseLorraRo(AppMainPage, GraphicsServices, DeviceServices);
        Application.Current.MainPage = AppMainPage;

        // Kept in _appversion because the server file requests below send it.
        _appversion = AppInfo.VersionString;

        // The alert is built only when the "fix" row has a message. LorraRoUpdateAlert defaults to
        // true, so the first session that sees a message shows it.
        if  (!string.IsNullOrEmpty(data[2]))
        {
            if (Preferences.Default.Get("LorraRoUpdateAlert", true) == true)
            {
                LorraRoPopUp messagealert = new LorraRoPopUp();
                Label message = new Label();
                // The stored message is encrypted and is decrypted with GetPassword before
                // display.
                message.Text = TextEncryption.Decrypt(data[2], GetPassword);
                message.Margin = 5;
                message.FontSize = 18;
                message.VerticalOptions = LayoutOptions.StartAndExpand;
                message.HorizontalOptions = LayoutOptions.StartAndExpand;
                messagealert.Content = message;
                string messagebodytouse = "Update app";
                string messagetitletouse = "New version available";
                // A "<" anywhere marks the text as HTML. The logged body then stays "Update app".
                // Plain text becomes the logged body itself, so "Version 2 is out" is logged as
                // "Version 2 is out".
                if (message.Text != null && message.Text.IndexOf("<") != -1)
                {
                    message.TextType = TextType.Html;
                }
                else
                {
                    messagebodytouse = message.Text;
                }
                Image img = new Image();
                img.Aspect = Aspect.AspectFill;
                img.HorizontalOptions = LayoutOptions.CenterAndExpand;
                img.VerticalOptions = LayoutOptions.StartAndExpand;
                img.Margin = 0;
                // The path is relative to AppDataDirectory for the local cache. With "files/" in
                // front, it also names the file on the server side.
                string messagefilepath = AppInfo.PackageName + @"/Messages/goodnewsimg.pkz";
                // With a cached image file present, the server copy is fetched only when the
                // file's last access time is older than the server date in serverfiledetails[1];
                // otherwise the cached copy (kept as it came, encrypted) is shown.
                if (File.Exists(Path.Combine(FileSystem.AppDataDirectory, messagefilepath)) == true)
                {
                    // In the returned details, index 0 is the server file name, index 1 its server
                    // date and index 3 its folder. The server path is built as index 3, then "/",
                    // then index 0.
                    List<string> serverfiledetails = await d.GetServerFileDetails(client.id, "goodnewsimg", "171");
                    if ((serverfiledetails[0] != null) && (
                            File.GetLastAccessTime(Path.Combine(FileSystem.AppDataDirectory, messagefilepath)) <
                            Convert.ToDateTime(serverfiledetails[1])))
                    {
                        // An empty returned name stops the fetch, leaving the image without a
                        // source.
                        string testfilname = ExtractZipFile.CheckAndRetrieveZipFile("files/" + messagefilepath,
                                   serverfiledetails[3] + "/" + serverfiledetails[0],
                                                   Path.Combine(FileSystem.AppDataDirectory), "171", "Server");
                        if (!string.IsNullOrEmpty(testfilname))
                        {
                            // Two requests follow, each with a fresh token. The first asks for
                            // "File=Password" with an empty password. The second asks for the
                            // returned file name using the password the first one returned.
                            string pstoken = ExtractZipFile.ReturnOAuthKey();
                            string filecontentpwd = await TokenHeaderCommunicator.GetFileContentWithPasswordKeyAndAuthHeaderAsync
                                   (
                                       client.id,
                                       0,
                                       _appversion,
                                       Preferences.Default.Get("UserId", 0),
                                       "File=Password",
                                       "",
                                       pstoken
                                   );

                            if (!string.IsNullOrEmpty(filecontentpwd))
                            {
                                pstoken = ExtractZipFile.ReturnOAuthKey();
                                string filecontent = await TokenHeaderCommunicator.GetFileContentWithPasswordKeyAndAuthHeaderAsync
                                       (
                                           client.id,
                                           0,
                                           _appversion,
                                           Preferences.Default.Get("UserId", 0),
                                           testfilname,
                                           filecontentpwd,
                                           pstoken
                                       );
                                if (!string.IsNullOrEmpty(filecontent))
                                {
                                    // The content arrives as Base64 and is decrypted in memory. In
                                    // this branch the cached file is not rewritten. Only its last
                                    // access time is reset, so later sessions use the cache until
                                    // the server date is newer than this moment.
                                    using (var stream = new MemoryStream(Convert.FromBase64String(filecontent)))
                                    {
                                        var decrypted = stream.Decrypt(GetPassword);
                                        img.Source = ImageSource.FromStream(() => new MemoryStream(decrypted));
                                        File.SetLastAccessTime(Path.Combine(FileSystem.AppDataDirectory, messagefilepath), DateTime.Now);
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // The cached file holds the encrypted bytes, so it is decrypted on every
                        // read. A null result leaves the image empty.
                        using (var stream = File.OpenRead(Path.Combine(FileSystem.AppDataDirectory, messagefilepath)))
                        {
                            var cached = stream.Decrypt(GetPassword);
                            if (cached != null)
                            {
                                img.Source = ImageSource.FromStream(() => new MemoryStream(cached));
                            }
                        }
                    }
                }
                else
                {
                    // With no cached file, the image is fetched in the same two steps as in the
                    // refresh branch. After a successful decrypt it is also stored for later
                    // sessions.
                    string testfilname = string.Empty;
                    List<string> serverfiledetails = await d.GetServerFileDetails(client.id, "goodnewsimg", "171");
                    if ((serverfiledetails[0] != null))
                    {
                        testfilname = ExtractZipFile.CheckAndRetrieveZipFile("files/" + messagefilepath,
                               serverfiledetails[3] + "/" + serverfiledetails[0],
                                               Path.Combine(FileSystem.AppDataDirectory), "171", "Server");
                        if (!string.IsNullOrEmpty(testfilname))
                        {
                            string pstoken = ExtractZipFile.ReturnOAuthKey();
                            string filecontentpwd = await TokenHeaderCommunicator.GetFileContentWithPasswordKeyAndAuthHeaderAsync
                            (
                                client.id,
                                0,
                                _appversion,
                                Preferences.Default.Get("UserId", 0),
                                "File=Password",
                                "",
                                pstoken
                            );

                            if (!string.IsNullOrEmpty(filecontentpwd))
                            {
                                pstoken = ExtractZipFile.ReturnOAuthKey();
                                string filecontent = await TokenHeaderCommunicator.GetFileContentWithPasswordKeyAndAuthHeaderAsync
                                (
                                    client.id,
                                    0,
                                    _appversion,
                                    Preferences.Default.Get("UserId", 0),
                                    testfilname,
                                    filecontentpwd,
                                    pstoken
                                );
                                if (!string.IsNullOrEmpty(filecontent))
                                {
                                    using (var stream = new MemoryStream(Convert.FromBase64String(filecontent)))
                                    {
                                        var decrypted = stream.Decrypt(GetPassword);

                                        if (decrypted != null)
                                        {
                                            img.Source = ImageSource.FromStream(() => new MemoryStream(decrypted));
                                            // Creates the Messages folder if it does not exist
                                            // yet, so the File.Open below can create the file.
                                            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(FileSystem.AppDataDirectory, messagefilepath)));
                                            // Rewinding makes CopyTo start from the first byte,
                                            // whatever position Decrypt left. The encrypted bytes
                                            // are saved, which matches the cache branch that
                                            // decrypts on read.
                                            stream.Position = 0;
                                            using (var filestream = File.Open(Path.Combine(FileSystem.AppDataDirectory, messagefilepath), FileMode.Create))
                                            {
                                                stream.CopyTo(filestream);
                                            }
                                            // Stamping the access time with now is what the next
                                            // session compares against the server date.
                                            File.SetLastAccessTime(Path.Combine(FileSystem.AppDataDirectory, messagefilepath), DateTime.Now);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // Logs that the alert was shown, keyed by the running version and using the body
                // and title chosen above.
                if (current_log_id > -1)
                {
                    UpdateAccessTableRow("CLIENT_UPDATE_ALERT_" + AppInfo.VersionString, messagebodytouse, messagetitletouse, "219", current_log_id);
                }
                TapGestureRecognizer imageTap = new TapGestureRecognizer();
                // A tap on the image logs the same key, with "_Later" appended to both body and
                // title.
                imageTap.Tapped += async (s, e) =>
                {
                    if (current_log_id > -1)
                    {
                        UpdateAccessTableRow("CLIENT_UPDATE_ALERT_" + AppInfo.VersionString, messagebodytouse + "_Later", messagetitletouse + "_Later", "220", current_log_id);
                    }
                };
                img.GestureRecognizers.Add(imageTap);
                img.IsAnimationPlaying = true;

                LorraRoButton later = new LorraRoButton();
                later.BorderColor = Colors.Orange;
                later.BorderWidth = 2;
                later.BorderRadius = 3;
                later.HorizontalOptions = LayoutOptions.Fill;
                later.Margin = 5;
                later.Text = "Not now";
                later.BackgroundColor = Colors.White;
                later.TextColour = Colors.Black;
                // The width is half the display in device-independent units, less 12 for margins.
                // For example, 1080 px at density 2.75 gives 1080 / 2.75 = 392.7, halved to 196.4,
                // minus 12, which is about 184.4.
                later.WidthRequest = ((DeviceDisplay.Current.MainDisplayInfo.Width /
                                       DeviceDisplay.Current.MainDisplayInfo.Density) / 2) - 12;
                later.HeightRequest = 60;
                later.FontSize = 10;
                var laterTap = new TapGestureRecognizer();
                // The "Not now" tap only writes this choice to the access-table row and does
                // nothing else.
                laterTap.Tapped += async (s, e) =>
                {
                    if (current_log_id > -1)
                    {
                        UpdateAccessTableRow("CLIENT_UPDATE_MORE_ALERT_" + AppInfo.VersionString, "Later3", "UPDATE MENU", "220", current_log_id);
                    }
                };
                later.GestureRecognizers.Add(laterTap);

                LorraRoButton now = new LorraRoButton();
                now.BorderColor = Colors.Orange;
                now.BorderWidth = 2;
                now.BorderRadius = 3;
                now.Margin = 5;
                now.Text = "Yes thanks";
                now.BackgroundColor = Colors.Orange;
                now.TextColour = Colors.White;
                now.WidthRequest = ((DeviceDisplay.Current.MainDisplayInfo.Width /
                                     DeviceDisplay.Current.MainDisplayInfo.Density) / 2) - 12;
                now.HeightRequest = 60;
                now.FontSize = 10;
                var nowTap = new TapGestureRecognizer();
                nowTap.Tapped += async (s, e) =>
                {
                    // The store page opens only after the StorageWrite permission is granted
                    // (Android 13 and later have none to grant, so there it is taken as granted);
                    // otherwise the tap does nothing and logs nothing.
                    PermissionStatus status = OperatingSystem.IsAndroidVersionAtLeast(33) ? PermissionStatus.Granted : await Permissions.RequestAsync<Permissions.StorageWrite>();
                    if (status != PermissionStatus.Granted)
                    {
                        return;
                    }
                    // Opens the store page for this app's package. The "Now3" entry is logged only
                    // after the launcher call returns.
                    await Launcher.OpenAsync($"market://details?id=" + AppInfo.PackageName);
                    if (current_log_id > -1)
                    {
                        UpdateAccessTableRow("CLIENT_UPDATE_MORE_ALERT_" + AppInfo.VersionString, "Now3", "NOW", "220", current_log_id);
                    }
                };
                now.GestureRecognizers.Add(nowTap);

                var sl = new StackLayout();
                sl.Children.Add(img);
                sl.HorizontalOptions = LayoutOptions.CenterAndExpand;
                sl.VerticalOptions = LayoutOptions.StartAndExpand;

                LorraRoPopUp updatemessagealert = new LorraRoPopUp();
                updatemessagealert.Title = "New Version of this App Available ";
                var f = new Grid();
                f.Margin = 5;
                f.RowSpacing = 5;
                // With GridUnitType.Auto the numbers 5, 3 and 2 play no part, so each row takes
                // its content's height. The rows hold, in order, the image, the message and the
                // buttons.
                f.RowDefinitions.Add(new RowDefinition { Height = new GridLength(5, GridUnitType.Auto) });
                f.RowDefinitions.Add(new RowDefinition { Height = new GridLength(3, GridUnitType.Auto) });
                f.RowDefinitions.Add(new RowDefinition { Height = new GridLength(2, GridUnitType.Auto) });

                f.Add(sl, 0, 0);
                f.Add(message, 0, 1);
                // The two buttons sit side by side in the last row.
                var bl = new StackLayout { Orientation = StackOrientation.Horizontal };
                bl.Children.Add(later);
                bl.Children.Add(now);
                f.Add(bl, 0, 2);

                updatemessagealert.Content = f;
                // Shown on the MainPage that was set just after LorraRo was initialised.
                Application.Current.MainPage.ShowPopup(updatemessagealert);

                // With UpdateAlertEverySession at its default of false, the alert is switched off
                // for later sessions. Setting it true keeps the alert on each start. This runs as
                // soon as the popup is shown, whatever the user taps.
                if (Preferences.Default.Get("UpdateAlertEverySession", false) == false)
                {
                    Preferences.Default.Set($"LorraRoUpdateAlert", false);
                }
                else
                {
                    Preferences.Default.Set($"LorraRoUpdateAlert", true);
                }
            }
        }
    }
}
}
