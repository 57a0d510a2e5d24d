/*
 * Restores the app's saved settings at start-up and decides which start-up state the app is in,
 * filling AppGlobal's shared static fields with decrypted user, language, background and logo
 * values along the way. InitialiseLorraRo stores the main page and platform services, then starts
 * background work that first makes sure a key file exists and loads the password from it. Only
 * when that load reports KeyLoaded does GetAllClassesAsync read the settings again and start the
 * check. The rest of the file is helpers for capturing screenshots and for simple string, digit
 * and date formatting.
 */
using LorraRo.Models;
using System.Net.Mail;
using System.Net.Sockets;


namespace LorraRo;

public static partial class AppGlobal
{
    /// <summary>
    /// This is async void, so callers cannot await it. It shows the message alert with one button
    /// (AppGlobal.Alerts.cs).
    /// </summary>
    public static async void DisplayAlert(string Title, string message, string buttonText = "Ok", string SystemIconFileName = "", AppPathType IconPathType = AppPathType.Icons, LorraRoTheme theme = LorraRoTheme.Blue )
    {
        System.Diagnostics.Debug.WriteLine($"Application Display: {Title}:{message}:{buttonText}");

        // The arguments are in a different order here (theme before the icon values), so this
        // binds to another DisplayAlert overload rather than calling this method again.
        DisplayAlert(Title, message, buttonText, theme, SystemIconFileName, IconPathType);
    }

    /// <summary>
    /// Returns the first state that applies, and None if any step throws. This includes a build
    /// string that is not a whole number, since Convert.ToInt32 throws on it.
    /// </summary>
    public static InitialisationStatus GetStartUpStatus()
    {
        try
        {
            string v = "";

            AppDatabase mydb = new AppDatabase();

            AppSettings s = mydb.GetAppSettingsTableData();

            // When no settings row exists, FirstRun is returned before any shared field is set.
            if (s == null)
            {
                return InitialisationStatus.FirstRun;
            }
            else
            {
                // These integer columns are cast directly to the enums, so a stored number is used
                // as an enum value without any check.
                ActiveServiceServerCode = (ServiceServers)s.StartingStarCount;
                ActiveWebSiteCode = (LorraRoWebSite)s.WeeklyStarCount;

                UserCountryName = TextEncryption.Decrypt(s.CityName, GetPassword);
                UserCityName = TextEncryption.Decrypt(s.CountryName, GetPassword);
                UserRegionName = TextEncryption.Decrypt(s.RegionName, GetPassword);
                AppSelectedCountryName = TextEncryption.Decrypt(s.AccountCode, GetPassword);

                // An empty or missing language value falls back to ENGLISH instead of being
                // decrypted.
                if (!string.IsNullOrEmpty(s.UpdateLink))
                {
                    Userlanguage = TextEncryption.Decrypt(s.UpdateLink, GetPassword);
                }
                else
                {
                    Userlanguage = "ENGLISH";
                }

                PageBackGroundPortraitImageFileName = TextEncryption.Decrypt(s.PurchaseInfoMessage, GetPassword);
                PageBackGroundLandscapeImageFileName = TextEncryption.Decrypt(s.LimitMessage, GetPassword);
                
                // A missing label is decrypted as an empty string. The result replaces the default
                // logo only when it is longer than 5 characters, so "a.png" keeps the default
                // while "logo.png" replaces it.
                v = s.ChannelLabel;
                v = TextEncryption.Decrypt(!string.IsNullOrEmpty(v) ? v : "", GetPassword);
                CompanyLogoFileName = v.Length > 5 ? v : CompanyLogoFileName;

                v = s.PlatformName;
                v = TextEncryption.Decrypt(!string.IsNullOrEmpty(v) ? v : "", GetPassword);
                ProductLogoFileName = v.Length > 5 ? v : ProductLogoFileName;

                LorraRoADEnabled = s.PlayEnabled;
                GoogleADEnabled = s.GameEnabled;
                AppStoreURL = TextEncryption.Decrypt(!string.IsNullOrEmpty(s.ApplicationMarketUrl ) ? s.ApplicationMarketUrl : "", GetPassword);




                // The order matters: first run, then update, then disabled, then expiry or setup
                // checks. For example, a stored InitialVersion of 41 against a build string of
                // "42" gives AppUpdated, even if the app is also disabled.
                if (s.IsFirstRun)
                {
                //if true, first time initialisation for device 
                return InitialisationStatus.FirstRun; 
                }
                else if (s.InitialVersion<System.Convert.ToInt32(Microsoft.Maui.ApplicationModel.AppInfo.Current.BuildString))
                {
                    //Application is updated in the playstore
                    return InitialisationStatus.AppUpdated;
                }
                else if (!s.IsAutoEnabled)
                {
                    //Disabled from the web 
                    return InitialisationStatus.AppDisabled;
                }
                else
                {
                    // With an expiry date set, the app is expired only when fewer than zero
                    // minutes remain; otherwise it reaches Ok. Without a date, both setup flags
                    // must be true to reach Ok.
                    if (s.ExpiryDate != null)
                    {
                        if ((Convert.ToDateTime(s.ExpiryDate).ToLocalTime() - System.DateTime.Now).TotalMinutes < 0)
                        {
                            return InitialisationStatus.AppExpired; //Expired from the web manager
                        }

                    }
                    else
                    {
                        //is not a live version

                        if (!s.SyncDataChanged)
                        {
                            //SYS SET-UP COMPANY DATA FIRST

                            return InitialisationStatus.SystemSetUpNotCompleted;
                        }
                        else if (!s.UserSettingsChanged)
                        {
                            return InitialisationStatus.UserSettingNotCompleted;
                        }
                    }
                }

            }

            // ini_status is written only on this path, so every other return leaves its previous
            // value unchanged.
            ini_status = InitialisationStatus.Ok;
            return InitialisationStatus.Ok;
        }
        catch (Exception)
        {
            return InitialisationStatus.None;
        }
    }



    /// <summary>
    /// Page and service references are stored first so they are set even when initialiseOnly
    /// returns early. The background task is not awaited, and any exception inside it is discarded.
    /// </summary>
    public static void InitialiseLorraRo(Page MainPage, IGraphicsServices graphics, IDeviceServices device, bool initialiseOnly = false)
    {
        AppMainPage = MainPage;

        GraphicsServices = graphics;

        DeviceServices = device;

        if (initialiseOnly) return;

        Task.Run(async () =>
        {
            try
            {
                Func<bool> w = () =>
                {
                    string file = Path.Combine(AppGlobal.GetAppInternalDataPath(AppPathType.System, ""), "img.pss");
                    // If the local file is missing, the key file is downloaded to it once,
                    // blocking this background thread. The download may still leave it absent.
                    if (!File.Exists(file))
                    {

                        // The download is awaited synchronously, so this background thread is
                        // blocked until it finishes.
                        AppGlobal.DownloadSystemFile("797e4416329059b2a" + ".pss", file, true).Wait();

                    }

                    return LoadKeyFile();
                };


                // The result of running w through DebugExAsync is cast to ZalnoFenApps and passed
                // on as the load status.
                var status = (ZalnoFenApps)(await w.DebugExAsync()) ;

                // This continues only if the status equals KeyLoaded.
                await AppGlobal.GetAllClassesAsync(status);

                return;
            }
            catch (Exception e)
            {
            }
        });
    }


    /// <summary>
    /// Reads the password from System/img.pss into spassword. False when the file is absent or
    /// holds no password.
    /// </summary>
    private static bool LoadKeyFile()
    {
        string pwd = "";

        string file = Path.Combine(AppGlobal.GetAppInternalDataPath(AppPathType.System, ""), "img.pss");

        if (File.Exists(file))
        {
            TextSecurity secure = new TextSecurity();

            if (!secure.GetTextFromSecuredFile(file, ref pwd))
            {
                pwd = "-1"; //Error decrypting, reason not validated
            }
            else
            {
                pwd = TextEncryption.Decrypt(pwd, "<ENCRYPTION_KEY>");
            }
            // spassword is assigned only when the file exists. If the file is absent, a value from
            // an earlier call stays in place and still makes the method return true.
            AppGlobal.spassword = pwd.Secure();
        }

        return AppGlobal.spassword != null;
    }

    /// <summary>
    /// With the key loaded, reads the start-up status again (so the licence state is known) and
    /// starts the licence and notice check, which reports to the server when it is due.
    /// </summary>
    internal static async Task GetAllClassesAsync(ZalnoFenApps status)
    {
        if (status != ZalnoFenApps.KeyLoaded)
        {
            return;
        }
        // The returned status is discarded; the call is made only for the shared fields it sets.
        GetStartUpStatus();
        await _1_Check();
    }

    public static async Task<ImageSource> GetScreenshotAsync()
    {
        try
        {
            var image = await AppMainPage.CaptureAsync();

            // The stream factory opens the captured image each time the source needs it. Null is
            // returned if capture fails.
            return ImageSource.FromStream(token => image.OpenReadAsync());

        }
        catch (Exception ex)
        {
            System.Diagnostics.Debug.WriteLine($"Application Error: {ex.Message}");

            return null;
        }
    }
    public static async Task<bool> SaveScreenShotAsync(string DestinationpathWithFileName)
    {
        try
        {
            var image = await AppMainPage.CaptureAsync();

            using (Stream stream = await image.OpenReadAsync())
            {

                byte[] bytes;

                using (var memoryStream = new MemoryStream())
                {
                    stream.CopyTo(memoryStream);
                    bytes = memoryStream.ToArray();
                }

                // The bytes are written into the Cache "ScreenShot" folder, combined with the
                // given name. Any failure, such as a missing page or folder, returns false.
                File.WriteAllBytes(Path.Combine(AppGlobal.GetAppInternalDataPath(AppPathType.Cache, "ScreenShot"), DestinationpathWithFileName), bytes);

            }

            return true;

        }
        catch (Exception ex )
        {
            System.Diagnostics.Debug.WriteLine($"Application Error: {ex.Message}");

            return false;
        }
    }

  


    public static async Task<ImageFormat> GetImageTypeAsync(byte[] data)
    {
        Microsoft.Maui.Graphics.Size s = await GraphicsServices.GetImageSizeAsync(data);

        // The format comes only from CheckByteArrayFileFormat.
        ImageFormat format = await CheckByteArrayFileFormat(data);

        return format;
    }

    public static string GetFirstCharUpperCaseWords(string s)
    {
        // Splits on spaces and underscores after lowercasing. Empty pieces from repeated
        // separators are skipped, so "HELLO__big world" becomes "Hello Big World".
        List<string> words = new List<string>(s.ToLower().Split(new char[] { ' ', '_' }));

        string newname = "";

        foreach (var w in words)
        {
            s = w;

            if (!string.IsNullOrEmpty(s))
            {
                s = s.ToString().ToLower();

                s = s.First().ToString().ToUpper() + s.Substring(1);
                if (!string.IsNullOrEmpty(newname))
                {
                    newname += " ";
                }
                newname += s;
            }
        }

        return newname;
    }


    /// <summary>
    /// Keeps the first letter of each word, upper-cased: "new york city" gives "NYC", or "N.Y.C"
    /// with addDots. No dot is added after the last letter.
    /// </summary>
    public static string Abbreviate(string s, bool addDots = false)
    {


        s = s.ToLower();

        List<string> words = new List<string>(s.Split(' '));

        string newname = "";

        foreach (var w in words)
        {
            s = w;

            if (!string.IsNullOrEmpty(s))
            {
                s = s.ToString().ToLower();

                s = s.First().ToString().ToUpper();

                if (!string.IsNullOrEmpty(newname) && addDots)
                {
                    newname += ".";
                }
                newname += s;
            }
        }

        return newname;
    }

    /// <summary>
    /// Counts the pieces left by splitting on single spaces, including empty ones, so "a  b" gives
    /// 3 and "" gives 1.
    /// </summary>
    public static int WordCount(string s)
    {

        s = s.ToLower();

        List<string> words = new List<string>(s.Split(' '));

        return words.Count();
    }




    #region Date Time

    /// <summary>
    /// Uses a 24-hour clock, e.g. 2:05 pm is written as "14:05:00".
    /// </summary>
    public static string GetServerDateFormat(System.DateTime _date, bool includeTime = true)
    {

        if (includeTime)
        {
            return _date.ToString("yyyy-MM-dd HH:mm:ss");

        }
        else
        {
            return _date.ToString("yyyy-MM-dd");
        }
    }
    #endregion

    /// <summary>
    /// An empty string returns true because the loop never runs. char.IsDigit also accepts
    /// non-ASCII Unicode decimal digits.
    /// </summary>
    public static bool IsAllDigits(string s)
    {
        foreach (char c in s)
        {
            if (!char.IsDigit(c))

                return false;
        }
        return true;
    }
}
