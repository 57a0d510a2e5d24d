/*
 * Runs a delayed start-up routine that first checks how long ago the server was last reached. It
 * warns the user, or calls UpdateInternetAccess(false), when contact has failed for too long. It
 * then asks the server for a broadcast notice and shows it over the main page. The reply is a
 * positional string list whose fields set the text, an optional image and two buttons; the image
 * is fetched from a web address or a service server and saved into the messages folder. Each
 * button's command type, action code and target come from their own fields, and a click opens a
 * store listing, a web address or an in-app page. Around each hand-over to the store or a browser,
 * WriteServerComState records a WriteWebComState and resets it to None afterwards, while UI work
 * is queued onto the main thread without waiting.
 */
using Plugin.StoreReview;

namespace LorraRo;

public static partial class AppGlobal
{
    /// <summary>
    /// The broadcast notice shown over the main page.
    /// </summary>
    internal static LorraRoBroadCastMessage BroadCastMessage = new LorraRoBroadCastMessage();

    /// <summary>
    /// What the app has last handed over to the store or a browser (None once it is back).
    /// </summary>
    internal static WriteWebComState ServerComState = WriteWebComState.None;

    /// <summary>
    /// Notes the hand-over in memory and in the preferences, so it survives the app being left.
    /// </summary>
    public static Task WriteServerComState(WriteWebComState state = WriteWebComState.None)
    {
        // The field is set first so code running in this session sees the new state at once. The
        // preference copy is what remains if the process ends while the user is in the store or a
        // browser. The key is the enum's type name, "WriteWebComState", and the stored value is
        // the member's name, such as request_market.
        ServerComState = state;
        Preferences.Default.Set(nameof(WriteWebComState), state.ToString());
        // Nothing above is asynchronous, so the returned task is already complete when callers
        // await it.
        return Task.CompletedTask;
    }

    /// <summary>
    /// True for an absolute http or https address.
    /// </summary>
    public static bool IsLinkLegit(string url)
    {
        // Both tests must pass. A relative text with no scheme fails TryCreate as an absolute
        // address, and an absolute address with another scheme, such as ftp or mailto, fails the
        // scheme test. A null argument also gives false, because TryCreate reports failure instead
        // of throwing.
        return Uri.TryCreate(url, UriKind.Absolute, out Uri uri) && (uri.Scheme == Uri.UriSchemeHttps || uri.Scheme == Uri.UriSchemeHttp);
    }

    /// <summary>
    /// Read from the platform app info on each use. The store-listing handlers below search it for
    /// the button's target to decide whether to ask the user before opening the store.
    /// </summary>
    internal static string PackageName => AppInfo.Current.PackageName;

    /// <summary>
    /// The action of a prompt button that only closes the prompt.
    /// </summary>
    internal static readonly Action emptyaction = () => { };

    /// <summary>
    /// A message with two buttons: the first runs PositiveAction (and closes the prompt when
    /// PositiveButtonIsCloseAction), the second closes it and runs NegativeAction.
    /// </summary>
    public static async Task<LorraRoPopUp> DisplayAlert(string Title, string message, string Button1text, string Button2text, AppPathType IconPathType, LorraRoTheme theme,
                                                        Action PositiveAction, bool PositiveButtonIsCloseAction, Action NegativeAction)
    {
        // Declared before the call so the button callback can capture it. The variable holds the
        // popup only after the awaited call returns, and the null-conditional close below skips
        // the close for a click that arrives earlier.
        LorraRoPopUp popup = null;
        // The message text is wrapped in a Label with a 10-unit margin and font size 18. The
        // callback receives the clicked button's index, where 0 is the first button and any other
        // value is the second.
        popup = await DisplayAlert(Title, new Label { Text = message, Margin = new Thickness(10), FontSize = 18 }, theme, Button1text, Button2text, "", (index) =>
        {
            // The second button always closes the popup, while the first closes it only when
            // PositiveButtonIsCloseAction is true. For example, index 0 with that flag false
            // leaves the prompt open and just runs PositiveAction; index 1 closes it and then runs
            // NegativeAction.
            if (index != 0 || PositiveButtonIsCloseAction)
            {
                popup?.ClosePopUp();
            }
            (index == 0 ? PositiveAction : NegativeAction)?.Invoke();
        }, false, false, "", "", "");
        // The popup is returned so a caller can close it later; every DisplayAlert call of this
        // overload in this file discards it and does not await it.
        return popup;
    }

    /// <summary>
    /// Background routine with no result. After a fixed wait it checks the age of the last server
    /// contact, then fetches and displays at most one broadcast notice. It returns early when
    /// initialisation is not Ok, when a server file name resolves outside the messages folder, and
    /// when a server file download fails. The catch around the whole body swallows any other
    /// exception, including an index error from a reply with fewer fields than the code reads.
    /// </summary>
    public static async Task _1_Check()
    {
        try
        {
            // Each run waits 10 000 ms before reading ini_status, so the initialisation state it
            // acts on is the one reached after that delay.
            await Task.Delay(10000);

            // Only a fully initialised app runs any step; every other status goes to the else
            // branch at the end and returns with nothing done.
            if (ini_status == InitialisationStatus.Ok)
            {
                //first empty messages folder to avoid over usage of storage
                bool mr = AppGlobal.DeleteAllFolderContents(AppGlobal.GetAppInternalDataPath(AppPathType.Messages, ""));


                //calculate days
                AppDatabase db = new();
                // k is the day count from the database. The test that follows is true at once for
                // k == 0, the only integer with k >= 0 and k < 1. Only for any other k does it
                // call CommunicateWithServer, and only when that result is not 1 does it read
                // IsInternetAvailable. When any of the three holds, the warning branch is empty
                // and the code goes straight to the notice request.
                int k = await db.DaysBeforeLastServerCommunicated();

                //calculate app is ok
                if ((k < 1 && k >= 0) || await CommunicateWithServer() == 1 || IsInternetAvailable)
                {


                }
                else
                {
                    // Thresholds are checked from the largest down. With k = 31 and 22 failures
                    // this test passes. With k = 31 and 10 failures it fails, but the next one
                    // passes because 31 > 10 and 10 > 5. With k = 8 neither passes, so only the
                    // connectivity handler below is added. The failure count is read from the
                    // database again for the second test.
                    if (k > 30 && await db.GetServerComFailedTimes() > 21)
                    {
                        // IsInternetAvailable is read again here, after the database awaits, so a
                        // connection that came up in the meantime skips the notice.
                        if (!IsInternetAvailable)
                        {
                            // The notice is shown in the Black theme and not awaited, so
                            // UpdateInternetAccess(false) below runs while the notice may still be
                            // on screen.
                            DisplayAlert("App Disabled", "Please run your installed app online to update the validity of the installed version.", "Close", "cancel.png", AppPathType.Icons, LorraRoTheme.Black);
                            int sr = await db.UpdateInternetAccess(false);
                        }
                    }
                    else if (k > 10 && await db.GetServerComFailedTimes() > 5)
                    {
                        if (!IsInternetAvailable)
                        {
                            // The milder case re-checks IsInternetAvailable the same way, then
                            // shows a notice in the Blue theme and changes nothing in the
                            // database.
                            DisplayAlert("Internet Connectivity", "Connect to the internet to update the validity of your current installed version.", "Ok", "ok.png", AppPathType.Icons, LorraRoTheme.Blue);
                        }
                    }
                    // This runs on every pass through this else branch, including both notice
                    // cases. The handler is added on each such run, is not removed anywhere in
                    // this method, and outlives it. Whenever access changes to full Internet, it
                    // calls UpdateServerCommunicated and reads the day count again through the
                    // same db instance captured here.
                    Connectivity.ConnectivityChanged += async (s, e) =>
                    {
                        //calculate internet connectivity
                        if (Connectivity.Current.NetworkAccess == NetworkAccess.Internet)
                        {

                            //server success - so write 0 to db
                            int j = await db.UpdateServerCommunicated();

                            //calculate days                 
                            int days = await db.DaysBeforeLastServerCommunicated();
                        }
                    };
                }



                //request message
                ClientLorraRo c = new ClientLorraRo();

                // _data is the outgoing request; data is replaced wholesale by the reply list
                // returned from GetMessage.
                List<string> _data = new List<string>();
                List<string> data = new List<string>();

                // The request fields are positional: 0 country, 1 device id, 2 product id, 3 build
                // string, 4 access medium, 5 city, 6 region. The device id and the three location
                // names are encrypted with GetPassword; product id, build and medium are sent as
                // plain text.
                _data.Add(TextEncryption.Encrypt(AppGlobal.UserCountryName, AppGlobal.GetPassword));
                _data.Add(TextEncryption.Encrypt(AppGlobal.GetDeviceID(), AppGlobal.GetPassword));
                _data.Add(AppGlobal.GetProductID());
                _data.Add(AppInfo.BuildString);
                _data.Add(AppGlobal.GetUserDeviceAccessMedium().ToString());
                _data.Add(TextEncryption.Encrypt(AppGlobal.UserCityName, AppGlobal.GetPassword));
                _data.Add(TextEncryption.Encrypt(AppGlobal.UserRegionName, AppGlobal.GetPassword));
                // The reply fields read below are positional: 0 status, 1 echoed back in each
                // button report, 2 alert style, 3 message text, 4 encrypted image reference, 5 and
                // 6 the first button's command type and action code, 7 its target, and 8 and 9 the
                // second button's action code and target.
                data = await c.GetMessage(_data);
                // Only status "1" leads to a notice; any other value falls through to the end of
                // the method with no UI shown.
                if (data[0] == "1")
                {
                    try
                    {



                        //display message
                        LorraRo_BroadCastMessageAlert messagealert = LorraRo_BroadCastMessageAlert.StripBottom;
                        // The Label and Image are created here and filled in by the steps below;
                        // both are passed to BroadCastMessageAlert at the end, along with the two
                        // buttons.
                        Label message = new Label();
                        Image img = new Image();
                        // Stays empty unless data[4] gives an image reference; otherwise it ends
                        // as the local file the Image loads from.
                        string messagefilepath = "";
                        // Filled only on the server-file route below.
                        List<string> serverfiledetails = new List<string>();

                        // This is queued on the main thread and not awaited, so the image work
                        // below starts without waiting for it. Because the returned task is
                        // discarded, an exception inside it, such as a non-numeric data[2] failing
                        // Convert.ToInt32, does not reach the surrounding catch.
                        _ = MainThread.InvokeOnMainThreadAsync(() =>
                        {
                            //set message config - general
                            messagealert = (LorraRo_BroadCastMessageAlert)Convert.ToInt32(data[2]);

                            //set message width
                            if (!string.IsNullOrEmpty(data[3]))
                            {
                                message.Text = data[3];
                                if (AppGlobal.AppMainPage != null)
                                {
                                    // The width is the page width cut to an integer, less 120, so
                                    // a 400-wide page gives 280. With no main page the label keeps
                                    // its default width.
                                    message.WidthRequest = (double)((int)(AppGlobal.AppMainPage.Width) - 120);
                                }
                            }


                        });



                        //get message image path
                        if (!string.IsNullOrEmpty(data[4]))
                        {
                            // The text decides the source. A value containing "/" is downloaded as
                            // a web image, and anything else is asked of the service server as a
                            // file reference. The server route decrypts data[4] again at each use.
                            string messageimagepath = TextEncryption.Decrypt(data[4], AppGlobal.GetPassword);
                            //get message image 
                            //if the remote path is provided
                            if (messageimagepath.IndexOf("/") != -1)
                            {
                                // Set to the remote path first, but every branch of the format
                                // chain below replaces it with a messages-folder path.
                                messagefilepath = messageimagepath;
                                // The bytes stay in memory for the size probe, the format probe
                                // and the write to disk, so the image is downloaded only once.
                                byte[] imageData = await c.DownloadWebImageAsync(messageimagepath);
                                // The pixel size of the downloaded bytes is used only by the
                                // sizing block below.
                                var img2 = await AppGlobal.GraphicsServices.GetImageSizeAsync(imageData);
                                var imagetype = await AppGlobal.GetImageTypeAsync(imageData);
                                // The detected format only picks the extension for a fresh
                                // unique-id file name in the messages folder. For example, JPEG
                                // data is saved as <id>.jpg.
                                if (imagetype == ImageFormat.PNG)
                                {
                                    messagefilepath = AppGlobal.GetAppInternalDataPath(AppPathType.Messages, AppGlobal.GetUniqueID().ToString() + ".png");
                                }
                                else if (imagetype == ImageFormat.JPEG)
                                {
                                    messagefilepath = AppGlobal.GetAppInternalDataPath(AppPathType.Messages, AppGlobal.GetUniqueID().ToString() + ".jpg");
                                }
                                else if (imagetype == ImageFormat.BMP)
                                {
                                    messagefilepath = AppGlobal.GetAppInternalDataPath(AppPathType.Messages, AppGlobal.GetUniqueID().ToString() + ".bmp");
                                }
                                else if (imagetype == ImageFormat.GIF)
                                {
                                    messagefilepath = AppGlobal.GetAppInternalDataPath(AppPathType.Messages, AppGlobal.GetUniqueID().ToString() + ".gif");
                                }
                                else if (imagetype == ImageFormat.TIFF)
                                {
                                    messagefilepath = AppGlobal.GetAppInternalDataPath(AppPathType.Messages, AppGlobal.GetUniqueID().ToString() + ".tif");
                                }
                                else if (imagetype == ImageFormat.WEBP)
                                {
                                    messagefilepath = AppGlobal.GetAppInternalDataPath(AppPathType.Messages, AppGlobal.GetUniqueID().ToString() + ".webp");
                                }
                                else
                                {
                                    // An unrecognised format is still saved, under a .png name.
                                    messagefilepath = AppGlobal.GetAppInternalDataPath(AppPathType.Messages, AppGlobal.GetUniqueID().ToString() + ".png");
                                    imagetype = ImageFormat.JPEG;
                                }
                                try
                                {
                                    // File.Open with FileMode.Create needs the folder to exist, so
                                    // the folder is created first if missing; Create also
                                    // overwrites any file already at that path.
                                    if (!System.IO.Directory.Exists(AppGlobal.GetAppInternalDataPath(AppPathType.Messages, "")))
                                    {
                                        System.IO.DirectoryInfo di = System.IO.Directory.CreateDirectory(AppGlobal.GetAppInternalDataPath(AppPathType.Messages, ""));
                                    }

                                    using (System.IO.BinaryWriter bw = new System.IO.BinaryWriter(System.IO.File.Open(messagefilepath, System.IO.FileMode.Create)))
                                    {
                                        bw.Write(imageData);
                                    }
                                }
                                catch (Exception)
                                {
                                }

                                try
                                {
                                    // Sizing is skipped when there is no main page, which leaves
                                    // the Image to size itself; any exception during sizing is
                                    // dropped.
                                    if (AppGlobal.AppMainPage != null)
                                    {
                                        // Portrait screens, narrower than they are tall, fit the
                                        // image by width; landscape and square screens fit it by
                                        // height.
                                        if (AppGlobal.ScreenDisplayWidth < AppGlobal.ScreenDisplayHeight)
                                        {
                                            // Only images wider than 85% of the page are shrunk.
                                            // With a 400-wide page the limit is 340, and the width
                                            // request becomes (int)340 - 20 = 320. The height
                                            // request is that width multiplied by img2.Height /
                                            // img2.Width.
                                            if (img2.Width > AppGlobal.AppMainPage.Width * 0.85)
                                            {
                                                img.WidthRequest = (double)((int)(AppGlobal.AppMainPage.Width * 0.85) - 20);
                                                img.HeightRequest = (double)((double)img.WidthRequest * (img2.Height / img2.Width));
                                                // The height is then capped at 75% of the page
                                                // height, cut to an integer; a 700-high page gives a
                                                // cap of 525.
                                                if (img.HeightRequest > AppGlobal.AppMainPage.Height * 0.75)
                                                {
                                                    img.HeightRequest = (double)((int)(AppGlobal.AppMainPage.Height * 0.75));
                                                }

                                            }

                                            if (img2.Width > AppGlobal.AppMainPage.Width * 0.85)
                                            {
                                                img.WidthRequest = (double)((int)(AppGlobal.AppMainPage.Width * 0.85) - 20);
                                                img.HeightRequest = (double)((double)img.WidthRequest * (img2.Height / img2.Width));

                                            }

                                        }
                                        else
                                        {
                                            // Only images taller than 75% of the page are shrunk.
                                            // The height budget is that 75% cut to an integer,
                                            // less the label's HeightRequest when its text is not
                                            // empty, less 100. For a 600-high page the starting
                                            // figure is 450. The width then follows the image's
                                            // width-to-height ratio in double arithmetic.
                                            if (img2.Height > AppGlobal.AppMainPage.Height * 0.75)
                                            {
                                                img.HeightRequest = (double)((int)(AppGlobal.AppMainPage.Height * 0.75) - (message.Text != "" ? message.HeightRequest : 0) - 50 - 50);
                                                img.WidthRequest = (double)((double)img.HeightRequest * ((double)img2.Width / img2.Height));
                                                // The width is then capped at 85% of the page width
                                                // cut to an integer, for example 680 on an 800-wide
                                                // page. The height request is not recomputed after
                                                // this cap.
                                                if (img.WidthRequest > (int)(AppGlobal.AppMainPage.Width * 0.85))
                                                {
                                                    img.WidthRequest = (double)((int)(AppGlobal.AppMainPage.Width * 0.85));
                                                }

                                            }
                                            if (img2.Height > AppGlobal.AppMainPage.Height * 0.75)
                                            {
                                                img.HeightRequest = (double)(int)(AppGlobal.AppMainPage.Height * 0.75) - (message.Text != "" ? message.HeightRequest : 0) - 50 - 50;
                                                img.WidthRequest = (double)((double)(img.HeightRequest) * ((double)img2.Width / img2.Height));

                                            }



                                        }
                                    }
                                }
                                catch (Exception)
                                {

                                }

                                //display message after few seconds
                                img.Source = ImageSource.FromFile(messagefilepath);
                                // AspectFit keeps the picture's proportions inside whatever box
                                // the size requests above produced.
                                img.Aspect = Aspect.AspectFit;
                                // A ".gif" anywhere in the lower-cased path starts a sequence on
                                // the shared notice view: after 200 ms it is hidden, after another
                                // 200 ms it is shown, and after 100 ms IsRunning is set, about 500
                                // ms in all. Each step is queued on the main thread and not
                                // awaited, so only the delays keep them in order.
                                if (messagefilepath.ToLower().IndexOf(".gif") != -1)
                                {
                                    await Task.Delay(200);
                                    _ = MainThread.InvokeOnMainThreadAsync(() =>
                                    {
                                        AppGlobal.BroadCastMessage.IsVisible = false;
                                        return;
                                    });

                                    await Task.Delay(200);
                                    _ = MainThread.InvokeOnMainThreadAsync(() =>
                                    {
                                        AppGlobal.BroadCastMessage.IsVisible = true;
                                        return;
                                    });

                                    await Task.Delay(100);
                                    _ = MainThread.InvokeOnMainThreadAsync(() =>
                                    {
                                        AppGlobal.BroadCastMessage.IsRunning = true;
                                        return;
                                    });
                                }


                            }
                            else
                            {
                                //download server file only if downloaded from server
                                serverfiledetails = await c.GetServerFileDetailsAsync(TextEncryption.Decrypt(data[4], AppGlobal.GetPassword));
                                // The file route needs at least two entries in the details list.
                                // With fewer, no image is loaded and the code goes on to build the
                                // buttons with an empty Image.
                                if (serverfiledetails.Count > 1)
                                {
                                    // Entry 0 is the file name, joined onto the messages folder
                                    // path.
                                    messagefilepath = AppGlobal.GetAppInternalDataPath(AppPathType.Messages, serverfiledetails[0]);
                                    // The file name comes from the server, so the joined path must
                                    // stay inside the messages folder. A name such as ../x
                                    // resolves outside it and ends the whole method with no notice
                                    // shown.
                                    if (!IsPathInsideMessageFolder(AppGlobal.GetAppInternalDataPath(AppPathType.Messages, ""), messagefilepath))
                                    {
                                        return;
                                    }
                                    CancellationTokenSource source = new System.Threading.CancellationTokenSource();
                                    // The file is downloaded to messagefilepath in 65 536-byte (64
                                    // KiB) chunks, with a progress callback that does nothing.
                                    int ds = await c.DownloadFileFromServiceServerAsync(TextEncryption.Decrypt(data[4], AppGlobal.GetPassword), messagefilepath, source.Token, 1024 * 64, (long a, long b) =>
                                    {

                                    }, false);
                                    // Results 1 and -33 both count as success. Any other result
                                    // moves to the next service server, when
                                    // ChangeToNextAvailableServiceServer reports one, for a single
                                    // retry with the same arguments.
                                    if (ds == 1 || ds == -33)
                                    {
                                        //download success
                                    }
                                    else
                                    {
                                        //try another server
                                        if (await c.ChangeToNextAvailableServiceServer())
                                        {
                                            ds = await c.DownloadFileFromServiceServerAsync(TextEncryption.Decrypt(data[4], AppGlobal.GetPassword), messagefilepath, source.Token, 1024 * 64, (long a, long b) =>
                                            {

                                            }, false);
                                        }
                                    }


                                    // The result of the last attempt decides what happens. Success
                                    // sizes and shows the image, while failure returns from the
                                    // method, so the notice is never displayed.
                                    if (ds == 1 || ds == -33)
                                    {
                                        //download success
                                        var img2 = await AppGlobal.GraphicsServices.GetImageSizeAsync(System.IO.File.ReadAllBytes(messagefilepath));
                                        // The same sizing rules as for a web image apply, but the
                                        // pixel size is probed from the file just written to disk.
                                        try
                                        {
                                            if (AppGlobal.AppMainPage != null)
                                            {
                                                if (AppGlobal.ScreenDisplayWidth < AppGlobal.ScreenDisplayHeight)
                                                {
                                                    if (img2.Width > AppGlobal.AppMainPage.Width * 0.85)
                                                    {
                                                        img.WidthRequest = (double)((int)(AppGlobal.AppMainPage.Width * 0.85) - 20);
                                                        img.HeightRequest = (double)((double)img.WidthRequest * (img2.Height / img2.Width));
                                                        if (img.HeightRequest > AppGlobal.AppMainPage.Height * 0.75)
                                                        {
                                                            img.HeightRequest = (double)((int)(AppGlobal.AppMainPage.Height * 0.75));
                                                        }

                                                    }

                                                    if (img2.Width > AppGlobal.AppMainPage.Width * 0.85)
                                                    {
                                                        img.WidthRequest = (double)((int)(AppGlobal.AppMainPage.Width * 0.85) - 20);
                                                        img.HeightRequest = (double)((double)img.WidthRequest * (img2.Height / img2.Width));

                                                    }

                                                }
                                                else
                                                {
                                                    if (img2.Height > AppGlobal.AppMainPage.Height * 0.75)
                                                    {
                                                        img.HeightRequest = (double)((int)(AppGlobal.AppMainPage.Height * 0.75) - (message.Text != "" ? message.HeightRequest : 0) - 50 - 50);
                                                        img.WidthRequest = (double)((double)img.HeightRequest * ((double)img2.Width / img2.Height));
                                                        if (img.WidthRequest > (int)(AppGlobal.AppMainPage.Width * 0.85))
                                                        {
                                                            img.WidthRequest = (double)((int)(AppGlobal.AppMainPage.Width * 0.85));
                                                        }

                                                    }
                                                    if (img2.Height > AppGlobal.AppMainPage.Height * 0.75)
                                                    {
                                                        img.HeightRequest = (double)(int)(AppGlobal.AppMainPage.Height * 0.75) - (message.Text != "" ? message.HeightRequest : 0) - 50 - 50;
                                                        img.WidthRequest = (double)((double)(img.HeightRequest) * ((double)img2.Width / img2.Height));

                                                    }



                                                }
                                            }
                                        }
                                        catch (Exception)
                                        {

                                        }




                                    }
                                    else
                                    {
                                        return;
                                    }

                                    //display message after few seconds
                                    img.Source = ImageSource.FromFile(messagefilepath);
                                    // The same AspectFit setting and .gif start sequence as for a
                                    // web image apply here.
                                    img.Aspect = Aspect.AspectFit;
                                    if (messagefilepath.ToLower().IndexOf(".gif") != -1)
                                    {
                                        await Task.Delay(200);
                                        _ = MainThread.InvokeOnMainThreadAsync(() =>
                                        {
                                            AppGlobal.BroadCastMessage.IsVisible = false;
                                            return;
                                        });

                                        await Task.Delay(200);
                                        _ = MainThread.InvokeOnMainThreadAsync(() =>
                                        {
                                            AppGlobal.BroadCastMessage.IsVisible = true;
                                            return;
                                        });

                                        await Task.Delay(100);
                                        _ = MainThread.InvokeOnMainThreadAsync(() =>
                                        {
                                            AppGlobal.BroadCastMessage.IsRunning = true;
                                            return;
                                        });
                                    }
                                }
                            }
                        }


                        // Both buttons are orange; a browser opened by them takes SaddleBrown for its
                        // bars, and a confirmed positive button closes its prompt.
                        LorraRoTheme theme = LorraRoTheme.Orange;
                        Color buttontheme = Colors.DarkOrange;
                        int buttonerroneousthemesignal = 0;
                        bool positivebuttoniscloseaction = true;

                        //get buttons           
                        LorraRoButton retryButton = new LorraRoButton(false, 50);
                        // The button text is the enum name of the numeric command type in data[5],
                        // or empty when no type is given (type1 then stays None, 0).
                        retryButton.Text = int.TryParse(data[5], out int type1) ? ((LorraRo_BroadCastMessageCommandType)type1).ToString() : "";
                        // The first button gets a 5-unit margin and the Orange theme;
                        // LorraRoButton is constructed with false and 50, exactly as the second
                        // button is.
                        retryButton.Margin = new Thickness(5);
                        retryButton.ButtonTheme = LorraRoTheme.Orange;
                        //set buttons images
                        if (type1 == (int)LorraRo_BroadCastMessageCommandType.Browse)
                        {
                            // Each command type maps to one icon file under the app icon path.
                            // Feedback, RateUs and SupportUs share feedback.png, and a type with
                            // no matching branch leaves the button without an image.
                            retryButton.ImageSource = ImageSource.FromFile(AppGlobal.GetAppIconPath("browse.png"));
                        }
                        else if (type1 == (int)LorraRo_BroadCastMessageCommandType.Buy)
                        {
                            retryButton.ImageSource = ImageSource.FromFile(AppGlobal.GetAppIconPath("buy.png"));
                        }
                        else if (type1 == (int)LorraRo_BroadCastMessageCommandType.Cancel)
                        {
                            retryButton.ImageSource = ImageSource.FromFile(AppGlobal.GetAppIconPath("cancel.png"));
                        }
                        else if (type1 == (int)LorraRo_BroadCastMessageCommandType.Close)
                        {
                            retryButton.ImageSource = ImageSource.FromFile(AppGlobal.GetAppIconPath("close.png"));
                        }
                        else if (type1 == (int)LorraRo_BroadCastMessageCommandType.Connect)
                        {
                            retryButton.ImageSource = ImageSource.FromFile(AppGlobal.GetAppIconPath("connect.png"));
                        }
                        else if (type1 == (int)LorraRo_BroadCastMessageCommandType.Email)
                        {
                            retryButton.ImageSource = ImageSource.FromFile(AppGlobal.GetAppIconPath("email2.png"));
                        }
                        else if (type1 == (int)LorraRo_BroadCastMessageCommandType.Install)
                        {
                            retryButton.ImageSource = ImageSource.FromFile(AppGlobal.GetAppIconPath("install.png"));
                        }
                        else if (type1 == (int)LorraRo_BroadCastMessageCommandType.Launch)
                        {
                            retryButton.ImageSource = ImageSource.FromFile(AppGlobal.GetAppIconPath("Launch.png"));
                        }
                        else if (type1 == (int)LorraRo_BroadCastMessageCommandType.Ok)
                        {
                            retryButton.ImageSource = ImageSource.FromFile(AppGlobal.GetAppIconPath("ok.png"));
                        }
                        else if (type1 == (int)LorraRo_BroadCastMessageCommandType.Open)
                        {
                            retryButton.ImageSource = ImageSource.FromFile(AppGlobal.GetAppIconPath("open.png"));
                        }
                        else if (type1 == (int)LorraRo_BroadCastMessageCommandType.Reply)
                        {
                            retryButton.ImageSource = ImageSource.FromFile(AppGlobal.GetAppIconPath("reply.png"));
                        }
                        else if (type1 == (int)LorraRo_BroadCastMessageCommandType.Sale)
                        {
                            retryButton.ImageSource = ImageSource.FromFile(AppGlobal.GetAppIconPath("sale.png"));
                        }
                        else if (type1 == (int)LorraRo_BroadCastMessageCommandType.Save)
                        {
                            retryButton.ImageSource = ImageSource.FromFile(AppGlobal.GetAppIconPath("save.png"));
                        }
                        else if (type1 == (int)LorraRo_BroadCastMessageCommandType.Send)
                        {
                            retryButton.ImageSource = ImageSource.FromFile(AppGlobal.GetAppIconPath("send.png"));
                        }
                        else if (type1 == (int)LorraRo_BroadCastMessageCommandType.Share)
                        {
                            retryButton.ImageSource = ImageSource.FromFile(AppGlobal.GetAppIconPath("share.png"));
                        }
                        else if (type1 == (int)LorraRo_BroadCastMessageCommandType.Shop)
                        {
                            retryButton.ImageSource = ImageSource.FromFile(AppGlobal.GetAppIconPath("shop.png"));
                        }
                        else if (type1 == (int)LorraRo_BroadCastMessageCommandType.Show)
                        {
                            retryButton.ImageSource = ImageSource.FromFile(AppGlobal.GetAppIconPath("show.png"));
                        }
                        else if (type1 == (int)LorraRo_BroadCastMessageCommandType.Update)
                        {
                            retryButton.ImageSource = ImageSource.FromFile(AppGlobal.GetAppIconPath("update.png"));
                        }
                        else if (type1 == (int)LorraRo_BroadCastMessageCommandType.Visit)
                        {
                            retryButton.ImageSource = ImageSource.FromFile(AppGlobal.GetAppIconPath("visit.png"));
                        }
                        else if (type1 == (int)LorraRo_BroadCastMessageCommandType.Subscribe)
                        {
                            retryButton.ImageSource = ImageSource.FromFile(AppGlobal.GetAppIconPath("subscribe.png"));
                        }
                        else if (type1 == (int)LorraRo_BroadCastMessageCommandType.Like)
                        {
                            retryButton.ImageSource = ImageSource.FromFile(AppGlobal.GetAppIconPath("like.png"));
                        }
                        else if (type1 == (int)LorraRo_BroadCastMessageCommandType.Follow)
                        {
                            retryButton.ImageSource = ImageSource.FromFile(AppGlobal.GetAppIconPath("followus.png"));
                        }
                        else if (type1 == (int)LorraRo_BroadCastMessageCommandType.Page)
                        {
                            retryButton.ImageSource = ImageSource.FromFile(AppGlobal.GetAppIconPath("page.png"));
                        }
                        else if (type1 == (int)LorraRo_BroadCastMessageCommandType.LorraRo)
                        {
                            retryButton.ImageSource = ImageSource.FromFile(AppGlobal.GetAppIconPath("shortlogo.png"));
                        }
                        else if (type1 == (int)LorraRo_BroadCastMessageCommandType.Feedback)
                        {
                            retryButton.ImageSource = ImageSource.FromFile(AppGlobal.GetAppIconPath("feedback.png"));
                        }
                        else if (type1 == (int)LorraRo_BroadCastMessageCommandType.RateUs)
                        {
                            retryButton.ImageSource = ImageSource.FromFile(AppGlobal.GetAppIconPath("feedback.png"));
                        }
                        else if (type1 == (int)LorraRo_BroadCastMessageCommandType.SupportUs)
                        {
                            retryButton.ImageSource = ImageSource.FromFile(AppGlobal.GetAppIconPath("feedback.png"));
                        }
                        else if (type1 == (int)LorraRo_BroadCastMessageCommandType.Play)
                        {
                            retryButton.ImageSource = ImageSource.FromFile(AppGlobal.GetAppIconPath("playbutton.png"));
                        }
                        else if (type1 == (int)LorraRo_BroadCastMessageCommandType.Download)
                        {
                            retryButton.ImageSource = ImageSource.FromFile(AppGlobal.GetAppIconPath("down.png"));
                        }
                        else if (type1 == (int)LorraRo_BroadCastMessageCommandType.Upload)
                        {
                            retryButton.ImageSource = ImageSource.FromFile(AppGlobal.GetAppIconPath("up.png"));
                        }
                        //set buttons commands   
                        retryButton.Clicked += (_, _) =>
                        {
                            // This try guards only the queuing call. The handler body runs later
                            // on the main thread, where its own catches apply.
                            try
                            {
                                // The action is queued and not awaited, so the click handler goes
                                // straight on to the response report below. That report is sent
                                // before the chosen action has run, whatever the action turns out
                                // to do.
                                _ = MainThread.InvokeOnMainThreadAsync(async () =>
                                {
                                    LorraRoMediaClipPlayer pm = null;
                                    // A media player (the rotating star clip) exists only for the
                                    // LorraRo command type. Every later pm step is skipped when
                                    // pm is null.
                                    if (type1 == (int)LorraRo_BroadCastMessageCommandType.LorraRo)
                                    {
                                        pm = new LorraRoMediaClipPlayer(LorraRoMediaClipPlayerSource.LocalFile, 0, AppGlobal.GetAppIconPath("starrotate.mp4"));
                                    }


                                    // data[6] is the first button's action code. An empty code
                                    // means no action, but the click is still reported.
                                    if (!string.IsNullOrEmpty(data[6]))
                                    {
                                        try
                                        {
                                            // Each branch test parses data[6] again, and a
                                            // non-numeric code throws on the first parse and is
                                            // caught below, so nothing runs. The codes are: 0
                                            // none, 1 store listing, 2 web address, 3 in-app page,
                                            // 4 nothing, 5 store listing stored as an update, 6
                                            // web address stored as an update. Any other number
                                            // matches no branch.
                                            if (Convert.ToInt32(data[6]) == 0)
                                            {
                                                //no action

                                            }
                                            //open in store browse product page id
                                            else if (Convert.ToInt32(data[6]) == 1)
                                            {
                                                // The prompt appears only when the command type text
                                                // is exactly "0" and this app's lower-cased package
                                                // name does not contain the lower-cased target. A
                                                // target that is another package id shows the
                                                // prompt, while a target contained in this app's own
                                                // package name opens the store directly.
                                                if (data[5] == "0" && AppGlobal.PackageName.ToLower().IndexOf(data[7].ToLower()) == -1)
                                                {
                                                    // This prompt is not awaited. Yes runs the store
                                                    // hand-over below and closes the prompt, because
                                                    // positivebuttoniscloseaction is true; No closes it
                                                    // with no other step.
                                                    DisplayAlert("Confirm", "Do you want to buy the advertised product ?", "Yes", "No", AppPathType.Icons, LorraRoTheme.Orange, //positivebuttontheme
                                                    async () =>
                                                    {
                                                        try
                                                        {
                                                            // When the LorraRo clip player exists, it is
                                                            // switched to the still loading image with LoopCount
                                                            // 0 before the store opens.
                                                            if (pm != null)
                                                            {
                                                                pm.MediaClipPlayerSource = LorraRoMediaClipPlayerSource.LocalFile;
                                                                pm.LoopCount = 0;
                                                                pm.SetMedia(AppGlobal.GetAppIconPath("loading.png"));
                                                            }

                                                            // The state is written before the store opens, so it
                                                            // is already stored if the app is left or ended
                                                            // during the hand-over; the call at the end puts it
                                                            // back to None.
                                                            await AppGlobal.WriteServerComState(WriteWebComState.request_market);

                                                            int val = type1;
                                                            try
                                                            {
                                                                // Every branch of the nested conditional gives
                                                                // Browse, so the listing opens with Browse whatever
                                                                // type1 is. A failure of the store call is
                                                                // swallowed, and the reset below still runs.
                                                                bool log = await StoreReview.Default.OpenStoreListingAsync(data[7], val == (int)LorraRo_BroadCastMessageCommandType.Sale ? StoreListingAction.Browse : val == (int)LorraRo_BroadCastMessageCommandType.Buy ? StoreListingAction.Browse : val == (int)LorraRo_BroadCastMessageCommandType.Page ? StoreListingAction.Browse : StoreListingAction.Browse);
                                                            }
                                                            catch (Exception)
                                                            {

                                                            }

                                                            // The state is reset to None only after the awaited
                                                            // store call has returned or failed.
                                                            await AppGlobal.WriteServerComState();
                                                        }
                                                        catch (Exception)
                                                        {

                                                        }
                                                    },
                                                    positivebuttoniscloseaction,
                                                    AppGlobal.emptyaction);
                                                }
                                                else
                                                {
                                                    //write request for market state
                                                    await AppGlobal.WriteServerComState(WriteWebComState.request_market);

                                                    // The direct path repeats the confirmed one without
                                                    // the prompt and without touching pm.
                                                    int val = type1;
                                                    try
                                                    {
                                                        bool log = await StoreReview.Default.OpenStoreListingAsync(data[7], val == (int)LorraRo_BroadCastMessageCommandType.Sale ? StoreListingAction.Browse : val == (int)LorraRo_BroadCastMessageCommandType.Buy ? StoreListingAction.Browse : val == (int)LorraRo_BroadCastMessageCommandType.Page ? StoreListingAction.Browse : StoreListingAction.Browse);
                                                    }
                                                    catch (Exception)
                                                    {

                                                    }

                                                    await AppGlobal.WriteServerComState();
                                                }
                                            }
                                            //open in webbrowser page uri
                                            else if (Convert.ToInt32(data[6]) == 2)
                                            {
                                                // Only an absolute http or https target is acted on;
                                                // for anything else the click does nothing beyond
                                                // the report.
                                                if (AppGlobal.IsLinkLegit(data[7]))
                                                {
                                                    // Command types 3, 7, 8 and 12, compared as text
                                                    // against data[5], need a confirmation first; all
                                                    // other types open the address at once.
                                                    if (data[5] == "3" || data[5] == "7" || data[5] == "8" || data[5] == "12")
                                                    {
                                                        DisplayAlert("Confirm", "Do you want to remove the advertisement feature ?", "Yes", "No", AppPathType.Icons, LorraRoTheme.Orange, //positivebuttontheme
                                                        async () =>
                                                        {
                                                            try
                                                            {
                                                                if (pm != null)
                                                                {
                                                                    pm.MediaClipPlayerSource = LorraRoMediaClipPlayerSource.LocalFile;
                                                                    pm.LoopCount = 0;
                                                                    pm.SetMedia(AppGlobal.GetAppIconPath("loading.png"));
                                                                }

                                                                // request_uri stays stored while the address is open
                                                                // in another app, and is reset to None once the
                                                                // launch attempts below have finished.
                                                                await AppGlobal.WriteServerComState(WriteWebComState.request_uri);
                                                                try
                                                                {
                                                                    // The launcher hands the address to the system
                                                                    // first. The Browser call below runs only when this
                                                                    // call throws, not when it returns false.
                                                                    await Microsoft.Maui.ApplicationModel.Launcher.TryOpenAsync(new Uri(data[7]));
                                                                }
                                                                catch (Exception sslslll)
                                                                {
                                                                    try
                                                                    {
                                                                        // The fallback browser uses the colors set by the
                                                                        // theme locals; its own failure is dropped, and the
                                                                        // state reset after it still runs.
                                                                        await Browser.Default.OpenAsync(data[7], new BrowserLaunchOptions()
                                                                        {
                                                                            PreferredControlColor = theme == LorraRoTheme.Orange ? (buttonerroneousthemesignal == 0 ? Microsoft.Maui.Graphics.Colors.SaddleBrown : Microsoft.Maui.Graphics.Colors.Blue) : buttontheme,
                                                                            PreferredToolbarColor = theme == LorraRoTheme.Orange ? (buttonerroneousthemesignal == 0 ? Microsoft.Maui.Graphics.Colors.SaddleBrown : Microsoft.Maui.Graphics.Colors.Blue) : buttontheme
                                                                        }
                                                                        );
                                                                    }
                                                                    catch (Exception)
                                                                    {

                                                                    }
                                                                }

                                                                await AppGlobal.WriteServerComState();
                                                            }
                                                            catch (Exception)
                                                            {

                                                            }
                                                        },
                                                        positivebuttoniscloseaction,
                                                        AppGlobal.emptyaction);
                                                    }
                                                    else
                                                    {
                                                        // With no prompt, the loading image, the state
                                                        // write, the launch and the reset all happen
                                                        // straight away.
                                                        if (pm != null)
                                                        {
                                                            pm.MediaClipPlayerSource = LorraRoMediaClipPlayerSource.LocalFile;
                                                            pm.LoopCount = 0;
                                                            pm.SetMedia(AppGlobal.GetAppIconPath("loading.png"));
                                                        }

                                                        // Like the confirmed path above, this one records
                                                        // request_uri.
                                                        await AppGlobal.WriteServerComState(WriteWebComState.request_uri);
                                                        try
                                                        {
                                                            await Microsoft.Maui.ApplicationModel.Launcher.TryOpenAsync(new Uri(data[7]));
                                                        }
                                                        catch (Exception a)
                                                        {
                                                            try
                                                            {
                                                                await Browser.Default.OpenAsync(data[7], new BrowserLaunchOptions()
                                                                {
                                                                    PreferredControlColor = theme == LorraRoTheme.Orange ? (buttonerroneousthemesignal == 0 ? Microsoft.Maui.Graphics.Colors.SaddleBrown : Microsoft.Maui.Graphics.Colors.Blue) : buttontheme,
                                                                    PreferredToolbarColor = theme == LorraRoTheme.Orange ? (buttonerroneousthemesignal == 0 ? Microsoft.Maui.Graphics.Colors.SaddleBrown : Microsoft.Maui.Graphics.Colors.Blue) : buttontheme
                                                                }
                                                                );
                                                            }
                                                            catch (Exception)
                                                            {

                                                            }
                                                        }

                                                        await AppGlobal.WriteServerComState();
                                                    }
                                                }

                                            }
                                            //open in app page
                                            else if (Convert.ToInt32(data[6]) == 3)
                                            {
                                                // Code 3 opens a LorraRoPage with the target as its
                                                // only request argument, on top of the main page's
                                                // navigation stack; nothing happens when there is no
                                                // main page.
                                                if (pm != null)
                                                {
                                                    pm.MediaClipPlayerSource = LorraRoMediaClipPlayerSource.LocalFile;
                                                    pm.LoopCount = 0;
                                                    pm.SetMedia(AppGlobal.GetAppIconPath("loading.png"));
                                                }

                                                try
                                                {
                                                    if (AppGlobal.AppMainPage != null)
                                                    {
                                                        LorraRoPage pg = new LorraRoPage();

                                                        pg.RequestMessage(new string[] { data[7] });

                                                        pg.HasNoBackButton = true;
                                                        try
                                                        {
                                                            // After a 100 ms wait, the page is pushed and then
                                                            // initialised on the main thread, awaiting both, so
                                                            // Initialize runs on a page that is already on the
                                                            // stack.
                                                            await Task.Delay(100);
                                                            await MainThread.InvokeOnMainThreadAsync(async () =>
                                                            {
                                                                await AppGlobal.AppMainPage.Navigation.PushAsync(pg);
                                                                await pg.Initialize();
                                                                return;
                                                            });
                                                        }
                                                        catch (Exception)
                                                        {

                                                        }
                                                    }

                                                }
                                                catch (Exception)
                                                {

                                                }
                                            }
                                            else if (Convert.ToInt32(data[6]) == 4)
                                            {

                                            }
                                            else if (Convert.ToInt32(data[6]) == 5)
                                            {
                                                //app update
                                                //launch install dialog without opening google play download account
                                                if (pm != null)
                                                {
                                                    pm.MediaClipPlayerSource = LorraRoMediaClipPlayerSource.LocalFile;
                                                    pm.LoopCount = 0;
                                                    pm.SetMedia(AppGlobal.GetAppIconPath("loading.png"));
                                                }

                                                // Code 5 stores request_update_app instead of
                                                // request_market, but otherwise opens the store
                                                // listing for the target with Browse, with no prompt
                                                // and no package-name test.
                                                await AppGlobal.WriteServerComState(WriteWebComState.request_update_app);
                                                try
                                                {
                                                    int val2 = type1;
                                                    await StoreReview.Default.OpenStoreListingAsync(data[7], StoreListingAction.Browse);
                                                }
                                                catch (Exception)
                                                {

                                                }

                                                await AppGlobal.WriteServerComState();

                                            }
                                            else if (Convert.ToInt32(data[6]) == 6)
                                            {
                                                //app update
                                                //launch install dialog without opening google play download account
                                                if (AppGlobal.IsLinkLegit(data[7]))
                                                {
                                                    // Code 6 needs a valid http or https target like
                                                    // code 2, but never prompts, and it stores
                                                    // request_update_app_uri while the address is away.
                                                    if (pm != null)
                                                    {
                                                        pm.MediaClipPlayerSource = LorraRoMediaClipPlayerSource.LocalFile;
                                                        pm.LoopCount = 0;
                                                        pm.SetMedia(AppGlobal.GetAppIconPath("loading.png"));
                                                    }

                                                    await AppGlobal.WriteServerComState(WriteWebComState.request_update_app_uri);
                                                    try
                                                    {
                                                        // The inner try handles a launcher failure with the
                                                        // browser fallback. The outer catch, if reached,
                                                        // tries the browser again with only the Orange-theme
                                                        // test choosing SaddleBrown, without the signal
                                                        // check.
                                                        try
                                                        {
                                                            await Microsoft.Maui.ApplicationModel.Launcher.TryOpenAsync(new Uri(data[7]));
                                                        }
                                                        catch (Exception adadd)
                                                        {
                                                            try
                                                            {
                                                                await Browser.Default.OpenAsync(data[7], new BrowserLaunchOptions()
                                                                {
                                                                    PreferredControlColor = theme == LorraRoTheme.Orange ? (buttonerroneousthemesignal == 0 ? Microsoft.Maui.Graphics.Colors.SaddleBrown : Microsoft.Maui.Graphics.Colors.Blue) : buttontheme,
                                                                    PreferredToolbarColor = theme == LorraRoTheme.Orange ? (buttonerroneousthemesignal == 0 ? Microsoft.Maui.Graphics.Colors.SaddleBrown : Microsoft.Maui.Graphics.Colors.Blue) : buttontheme
                                                                }
                                                                );
                                                            }
                                                            catch (Exception)
                                                            {

                                                            }
                                                        }
                                                    }
                                                    catch (Exception eewweewew)
                                                    {
                                                        try
                                                        {
                                                            await Browser.Default.OpenAsync(data[7], new BrowserLaunchOptions()
                                                            {
                                                                PreferredControlColor = theme == LorraRoTheme.Orange ? Microsoft.Maui.Graphics.Colors.SaddleBrown : buttontheme,
                                                                PreferredToolbarColor = theme == LorraRoTheme.Orange ? Microsoft.Maui.Graphics.Colors.SaddleBrown : buttontheme
                                                            }
                                                            );
                                                        }
                                                        catch (Exception)
                                                        {

                                                        }
                                                    }

                                                    await AppGlobal.WriteServerComState();
                                                }
                                            }
                                        }
                                        catch (Exception)
                                        {

                                        }
                                    }
                                });
                            }
                            catch (Exception)
                            {

                            }
                            // The answer (this button) is reported back for the notice, as the message handlers report it.
                            _ = c.UpdateMessageResponse(new List<string> { data[1], TextEncryption.Encrypt(AppGlobal.GetDeviceID(), AppGlobal.GetPassword), AppGlobal.GetProductID(), "1" });

                        };

                        // The second button is built and wired like the first, with type2 in place
                        // of type1, and with data[8] and data[9] as its action code and target.
                        LorraRoButton cancel = new LorraRoButton(false, 50);
                        // The second button takes its command type from data[7], the same field
                        // the first button uses as its target; a target (a web address or package
                        // id) gives no type, so the second button stays empty and is not shown.
                        cancel.Text = int.TryParse(data[7], out int type2) ? ((LorraRo_BroadCastMessageCommandType)type2).ToString() : "";
                        cancel.Margin = new Thickness(5);
                        cancel.ButtonTheme = LorraRoTheme.Orange;
                        //set buttons images
                        if (type2 == (int)LorraRo_BroadCastMessageCommandType.Browse)
                        {
                            // This is the same icon table as the first button's, keyed by type2.
                            cancel.ImageSource = ImageSource.FromFile(AppGlobal.GetAppIconPath("browse.png"));
                        }
                        else if (type2 == (int)LorraRo_BroadCastMessageCommandType.Buy)
                        {
                            cancel.ImageSource = ImageSource.FromFile(AppGlobal.GetAppIconPath("buy.png"));
                        }
                        else if (type2 == (int)LorraRo_BroadCastMessageCommandType.Cancel)
                        {
                            cancel.ImageSource = ImageSource.FromFile(AppGlobal.GetAppIconPath("cancel.png"));
                        }
                        else if (type2 == (int)LorraRo_BroadCastMessageCommandType.Close)
                        {
                            cancel.ImageSource = ImageSource.FromFile(AppGlobal.GetAppIconPath("close.png"));
                        }
                        else if (type2 == (int)LorraRo_BroadCastMessageCommandType.Connect)
                        {
                            cancel.ImageSource = ImageSource.FromFile(AppGlobal.GetAppIconPath("connect.png"));
                        }
                        else if (type2 == (int)LorraRo_BroadCastMessageCommandType.Email)
                        {
                            cancel.ImageSource = ImageSource.FromFile(AppGlobal.GetAppIconPath("email2.png"));
                        }
                        else if (type2 == (int)LorraRo_BroadCastMessageCommandType.Install)
                        {
                            cancel.ImageSource = ImageSource.FromFile(AppGlobal.GetAppIconPath("install.png"));
                        }
                        else if (type2 == (int)LorraRo_BroadCastMessageCommandType.Launch)
                        {
                            cancel.ImageSource = ImageSource.FromFile(AppGlobal.GetAppIconPath("Launch.png"));
                        }
                        else if (type2 == (int)LorraRo_BroadCastMessageCommandType.Ok)
                        {
                            cancel.ImageSource = ImageSource.FromFile(AppGlobal.GetAppIconPath("ok.png"));
                        }
                        else if (type2 == (int)LorraRo_BroadCastMessageCommandType.Open)
                        {
                            cancel.ImageSource = ImageSource.FromFile(AppGlobal.GetAppIconPath("open.png"));
                        }
                        else if (type2 == (int)LorraRo_BroadCastMessageCommandType.Reply)
                        {
                            cancel.ImageSource = ImageSource.FromFile(AppGlobal.GetAppIconPath("reply.png"));
                        }
                        else if (type2 == (int)LorraRo_BroadCastMessageCommandType.Sale)
                        {
                            cancel.ImageSource = ImageSource.FromFile(AppGlobal.GetAppIconPath("sale.png"));
                        }
                        else if (type2 == (int)LorraRo_BroadCastMessageCommandType.Save)
                        {
                            cancel.ImageSource = ImageSource.FromFile(AppGlobal.GetAppIconPath("save.png"));
                        }
                        else if (type2 == (int)LorraRo_BroadCastMessageCommandType.Send)
                        {
                            cancel.ImageSource = ImageSource.FromFile(AppGlobal.GetAppIconPath("send.png"));
                        }
                        else if (type2 == (int)LorraRo_BroadCastMessageCommandType.Share)
                        {
                            cancel.ImageSource = ImageSource.FromFile(AppGlobal.GetAppIconPath("share.png"));
                        }
                        else if (type2 == (int)LorraRo_BroadCastMessageCommandType.Shop)
                        {
                            cancel.ImageSource = ImageSource.FromFile(AppGlobal.GetAppIconPath("shop.png"));
                        }
                        else if (type2 == (int)LorraRo_BroadCastMessageCommandType.Show)
                        {
                            cancel.ImageSource = ImageSource.FromFile(AppGlobal.GetAppIconPath("show.png"));
                        }
                        else if (type2 == (int)LorraRo_BroadCastMessageCommandType.Update)
                        {
                            cancel.ImageSource = ImageSource.FromFile(AppGlobal.GetAppIconPath("update.png"));
                        }
                        else if (type2 == (int)LorraRo_BroadCastMessageCommandType.Visit)
                        {
                            cancel.ImageSource = ImageSource.FromFile(AppGlobal.GetAppIconPath("visit.png"));
                        }
                        else if (type2 == (int)LorraRo_BroadCastMessageCommandType.Subscribe)
                        {
                            cancel.ImageSource = ImageSource.FromFile(AppGlobal.GetAppIconPath("subscribe.png"));
                        }
                        else if (type2 == (int)LorraRo_BroadCastMessageCommandType.Like)
                        {
                            cancel.ImageSource = ImageSource.FromFile(AppGlobal.GetAppIconPath("like.png"));
                        }
                        else if (type2 == (int)LorraRo_BroadCastMessageCommandType.Follow)
                        {
                            cancel.ImageSource = ImageSource.FromFile(AppGlobal.GetAppIconPath("followus.png"));
                        }
                        else if (type2 == (int)LorraRo_BroadCastMessageCommandType.Page)
                        {
                            cancel.ImageSource = ImageSource.FromFile(AppGlobal.GetAppIconPath("page.png"));
                        }
                        else if (type2 == (int)LorraRo_BroadCastMessageCommandType.LorraRo)
                        {
                            cancel.ImageSource = ImageSource.FromFile(AppGlobal.GetAppIconPath("shortlogo.png"));
                        }
                        else if (type2 == (int)LorraRo_BroadCastMessageCommandType.Feedback)
                        {
                            cancel.ImageSource = ImageSource.FromFile(AppGlobal.GetAppIconPath("feedback.png"));
                        }
                        else if (type2 == (int)LorraRo_BroadCastMessageCommandType.RateUs)
                        {
                            cancel.ImageSource = ImageSource.FromFile(AppGlobal.GetAppIconPath("feedback.png"));
                        }
                        else if (type2 == (int)LorraRo_BroadCastMessageCommandType.SupportUs)
                        {
                            cancel.ImageSource = ImageSource.FromFile(AppGlobal.GetAppIconPath("feedback.png"));
                        }
                        else if (type2 == (int)LorraRo_BroadCastMessageCommandType.Play)
                        {
                            cancel.ImageSource = ImageSource.FromFile(AppGlobal.GetAppIconPath("playbutton.png"));
                        }
                        else if (type2 == (int)LorraRo_BroadCastMessageCommandType.Download)
                        {
                            cancel.ImageSource = ImageSource.FromFile(AppGlobal.GetAppIconPath("down.png"));
                        }
                        else if (type2 == (int)LorraRo_BroadCastMessageCommandType.Upload)
                        {
                            cancel.ImageSource = ImageSource.FromFile(AppGlobal.GetAppIconPath("up.png"));
                        }
                        //set buttons commands   
                        cancel.Clicked += (_, _) =>
                        {
                            // The queuing is the same as for the first button; the report at the
                            // end of this handler carries "2" instead of "1".
                            try
                            {
                                _ = MainThread.InvokeOnMainThreadAsync(async () =>
                                {

                                    LorraRoMediaClipPlayer pm = null;
                                    if (type2 == (int)LorraRo_BroadCastMessageCommandType.LorraRo)
                                    {
                                        pm = new LorraRoMediaClipPlayer(LorraRoMediaClipPlayerSource.LocalFile, 0, AppGlobal.GetAppIconPath("starrotate.mp4"));
                                    }
                                    // data[8] is this button's action code, with the codes meaning
                                    // the same as for the first button.
                                    if (!string.IsNullOrEmpty(data[8]))
                                    {
                                        try
                                        {
                                            if (Convert.ToInt32(data[8]) == 0)
                                            {
                                                //no action

                                            }
                                            //open in store browse product page id
                                            else if (Convert.ToInt32(data[8]) == 1)
                                            {
                                                // The prompt test reads data[7] as the command type
                                                // text and data[9] as the package id to look for in
                                                // this app's package name.
                                                if (data[7] == "0" && AppGlobal.PackageName.ToLower().IndexOf(data[9].ToLower()) == -1)
                                                {
                                                    DisplayAlert("Confirm", "Do you want to buy the advertised product ?", "Yes", "No", AppPathType.Icons, LorraRoTheme.Orange, //positivebuttontheme
                                                    async () =>
                                                    {
                                                        try
                                                        {
                                                            if (pm != null)
                                                            {
                                                                pm.MediaClipPlayerSource = LorraRoMediaClipPlayerSource.LocalFile;
                                                                pm.LoopCount = 0;
                                                                pm.SetMedia(AppGlobal.GetAppIconPath("loading.png"));
                                                            }

                                                            await AppGlobal.WriteServerComState(WriteWebComState.request_market);
                                                            int val = type2;
                                                            try
                                                            {
                                                                bool log = await StoreReview.Default.OpenStoreListingAsync(data[9], val == (int)LorraRo_BroadCastMessageCommandType.Sale ? StoreListingAction.Browse : val == (int)LorraRo_BroadCastMessageCommandType.Buy ? StoreListingAction.Browse : val == (int)LorraRo_BroadCastMessageCommandType.Page ? StoreListingAction.Browse : StoreListingAction.Browse);
                                                            }
                                                            catch (Exception)
                                                            {

                                                            }

                                                            await AppGlobal.WriteServerComState();
                                                        }
                                                        catch (Exception)
                                                        {

                                                        }
                                                    },
                                                    positivebuttoniscloseaction,
                                                    AppGlobal.emptyaction);

                                                }
                                                else
                                                {
                                                    //write request for market state
                                                    if (pm != null)
                                                    {
                                                        // Unlike the first button's direct store path, this
                                                        // one switches pm to the loading image before the
                                                        // hand-over.
                                                        pm.MediaClipPlayerSource = LorraRoMediaClipPlayerSource.LocalFile;
                                                        pm.LoopCount = 0;
                                                        pm.SetMedia(AppGlobal.GetAppIconPath("loading.png"));
                                                    }

                                                    await AppGlobal.WriteServerComState(WriteWebComState.request_market);

                                                    int val = type2;
                                                    try
                                                    {
                                                        bool log = await StoreReview.Default.OpenStoreListingAsync(data[9], val == (int)LorraRo_BroadCastMessageCommandType.Sale ? StoreListingAction.Browse : val == (int)LorraRo_BroadCastMessageCommandType.Buy ? StoreListingAction.Browse : val == (int)LorraRo_BroadCastMessageCommandType.Page ? StoreListingAction.Browse : StoreListingAction.Browse);
                                                    }
                                                    catch (Exception)
                                                    {

                                                    }

                                                    await AppGlobal.WriteServerComState();
                                                }
                                            }
                                            //open in webbrowser page uri
                                            else if (Convert.ToInt32(data[8]) == 2)
                                            {
                                                if (AppGlobal.IsLinkLegit(data[9]))
                                                {
                                                    // The same four type values, read here from data[7],
                                                    // decide whether a confirmation comes first.
                                                    if (data[7] == "3" || data[7] == "7" || data[7] == "8" || data[7] == "12")
                                                    {
                                                        DisplayAlert("Confirm", "Do you want to remove the advertisement feature ?", "Yes", "No", AppPathType.Icons, LorraRoTheme.Orange, //positivebuttontheme
                                                        async () =>
                                                        {
                                                            try
                                                            {
                                                                if (pm != null)
                                                                {
                                                                    pm.MediaClipPlayerSource = LorraRoMediaClipPlayerSource.LocalFile;
                                                                    pm.LoopCount = 0;
                                                                    pm.SetMedia(AppGlobal.GetAppIconPath("loading.png"));
                                                                }

                                                                await AppGlobal.WriteServerComState(WriteWebComState.request_uri);
                                                                try
                                                                {
                                                                    await Microsoft.Maui.ApplicationModel.Launcher.TryOpenAsync(new Uri(data[9]));
                                                                }
                                                                catch (Exception aaaaasss)
                                                                {
                                                                    try
                                                                    {
                                                                        await Browser.Default.OpenAsync(data[9], new BrowserLaunchOptions()
                                                                        {
                                                                            PreferredControlColor = theme == LorraRoTheme.Orange ? (buttonerroneousthemesignal == 0 ? Microsoft.Maui.Graphics.Colors.SaddleBrown : Microsoft.Maui.Graphics.Colors.Blue) : buttontheme,
                                                                            PreferredToolbarColor = theme == LorraRoTheme.Orange ? (buttonerroneousthemesignal == 0 ? Microsoft.Maui.Graphics.Colors.SaddleBrown : Microsoft.Maui.Graphics.Colors.Blue) : buttontheme
                                                                        }
                                                                        );
                                                                    }
                                                                    catch (Exception)
                                                                    {

                                                                    }
                                                                }

                                                                await AppGlobal.WriteServerComState();
                                                            }
                                                            catch (Exception)
                                                            {

                                                            }
                                                        },
                                                        positivebuttoniscloseaction,
                                                        AppGlobal.emptyaction);
                                                    }
                                                    else
                                                    {
                                                        if (pm != null)
                                                        {
                                                            pm.MediaClipPlayerSource = LorraRoMediaClipPlayerSource.LocalFile;
                                                            pm.LoopCount = 0;
                                                            pm.SetMedia(AppGlobal.GetAppIconPath("loading.png"));
                                                        }

                                                        await AppGlobal.WriteServerComState(WriteWebComState.request_uri);
                                                        try
                                                        {
                                                            await Microsoft.Maui.ApplicationModel.Launcher.TryOpenAsync(new Uri(data[9]));
                                                        }
                                                        catch (Exception aaasss)
                                                        {
                                                            try
                                                            {
                                                                await Browser.Default.OpenAsync(data[9], new BrowserLaunchOptions()
                                                                {
                                                                    PreferredControlColor = theme == LorraRoTheme.Orange ? (buttonerroneousthemesignal == 0 ? Microsoft.Maui.Graphics.Colors.SaddleBrown : Microsoft.Maui.Graphics.Colors.Blue) : buttontheme,
                                                                    PreferredToolbarColor = theme == LorraRoTheme.Orange ? (buttonerroneousthemesignal == 0 ? Microsoft.Maui.Graphics.Colors.SaddleBrown : Microsoft.Maui.Graphics.Colors.Blue) : buttontheme
                                                                }
                                                                );
                                                            }
                                                            catch (Exception)
                                                            {

                                                            }
                                                        }

                                                        await AppGlobal.WriteServerComState();
                                                    }
                                                }

                                            }
                                            //open in app page
                                            else if (Convert.ToInt32(data[8]) == 3)
                                            {
                                                if (pm != null)
                                                {
                                                    pm.MediaClipPlayerSource = LorraRoMediaClipPlayerSource.LocalFile;
                                                    pm.LoopCount = 0;
                                                    pm.SetMedia(AppGlobal.GetAppIconPath("loading.png"));
                                                }

                                                try
                                                {
                                                    if (AppGlobal.AppMainPage != null)
                                                    {
                                                        LorraRoPage pg = new LorraRoPage();

                                                        pg.RequestMessage(new string[] { data[9] });

                                                        pg.HasNoBackButton = true;
                                                        try
                                                        {
                                                            await Task.Delay(100);
                                                            // Here the main-thread push is not awaited, unlike
                                                            // the first button's code 3, so the surrounding
                                                            // catch sees only errors in queuing it.
                                                            _ = MainThread.InvokeOnMainThreadAsync(async () =>
                                                            {
                                                                await AppGlobal.AppMainPage.Navigation.PushAsync(pg);
                                                                await pg.Initialize();
                                                                return;
                                                            });
                                                        }
                                                        catch (Exception)
                                                        {

                                                        }
                                                    }

                                                }
                                                catch (Exception)
                                                {

                                                }
                                            }
                                            else if (Convert.ToInt32(data[8]) == 4)
                                            {

                                            }
                                            else if (Convert.ToInt32(data[8]) == 5)
                                            {
                                                //app update
                                                //launch install dialog without opening google play download account
                                                if (pm != null)
                                                {
                                                    pm.MediaClipPlayerSource = LorraRoMediaClipPlayerSource.LocalFile;
                                                    pm.LoopCount = 0;
                                                    pm.SetMedia(AppGlobal.GetAppIconPath("loading.png"));
                                                }

                                                await AppGlobal.WriteServerComState(WriteWebComState.request_update_app);
                                                try
                                                {
                                                    await StoreReview.Default.OpenStoreListingAsync(data[9], StoreListingAction.Browse);
                                                }
                                                catch (Exception)
                                                {

                                                }

                                                await AppGlobal.WriteServerComState();

                                            }
                                            else if (Convert.ToInt32(data[8]) == 6)
                                            {
                                                //app update
                                                //launch install dialog without opening google play download account
                                                if (AppGlobal.IsLinkLegit(data[9]))
                                                {
                                                    if (pm != null)
                                                    {
                                                        pm.MediaClipPlayerSource = LorraRoMediaClipPlayerSource.LocalFile;
                                                        pm.LoopCount = 0;
                                                        pm.SetMedia(AppGlobal.GetAppIconPath("loading.png"));
                                                    }

                                                    await AppGlobal.WriteServerComState(WriteWebComState.request_update_app_uri);

                                                    // Code 6 for this button has only the single
                                                    // launcher try with its browser fallback, without
                                                    // the extra outer catch the first button has.
                                                    try
                                                    {
                                                        await Microsoft.Maui.ApplicationModel.Launcher.TryOpenAsync(new Uri(data[9]));
                                                    }
                                                    catch (Exception a)
                                                    {
                                                        try
                                                        {
                                                            await Browser.Default.OpenAsync(data[9], new BrowserLaunchOptions()
                                                            {
                                                                PreferredControlColor = theme == LorraRoTheme.Orange ? (buttonerroneousthemesignal == 0 ? Microsoft.Maui.Graphics.Colors.SaddleBrown : Microsoft.Maui.Graphics.Colors.Blue) : buttontheme,
                                                                PreferredToolbarColor = theme == LorraRoTheme.Orange ? (buttonerroneousthemesignal == 0 ? Microsoft.Maui.Graphics.Colors.SaddleBrown : Microsoft.Maui.Graphics.Colors.Blue) : buttontheme,
                                                            }
                                                            );
                                                        }
                                                        catch (Exception)
                                                        {

                                                        }
                                                    }

                                                    await AppGlobal.WriteServerComState();
                                                }
                                            }
                                        }
                                        catch (Exception)
                                        {

                                        }
                                    }

                                });
                            }
                            catch (Exception)
                            {

                            }
                            // The answer (this button) is reported back for the notice, as the message handlers report it.
                            _ = c.UpdateMessageResponse(new List<string> { data[1], TextEncryption.Encrypt(AppGlobal.GetDeviceID(), AppGlobal.GetPassword), AppGlobal.GetProductID(), "2" });

                        };

                        // All parts go to the shared notice view in one queued main-thread step,
                        // and the method returns without waiting for the display.
                        _ = MainThread.InvokeOnMainThreadAsync(async () =>
                        {

                            try
                            {
                                //wait for page to appear before changing it's property

                                await AppGlobal.BroadCastMessage.BroadCastMessageAlert(message, img, retryButton, cancel, LorraRo_BroadCastMessageCommandType.None, async () =>
                                 {

                                     // The first callback passed to BroadCastMessageAlert asks
                                     // whether to remember the choice. Yes stores true under
                                     // dialogalertsremember and opens a follow-up prompt, while No
                                     // opens an information prompt that changes nothing.
                                     DisplayAlert("Confirm", "Would you like this application to remember your choice so that it will not prompt you again to choose an option?", "Yes", "No", AppPathType.Icons, LorraRoTheme.Orange, //positivebuttontheme
                                                                                 () =>
                                                                                 {
                                                                                     Preferences.Set("dialogalertsremember", true);
                                                                                     DisplayAlert("Confirmed", "Select 'No' to prompt again.", "Yes", "No", AppPathType.Icons, LorraRoTheme.Orange, //positivebuttontheme
                                                                                    () =>
                                                                                    {
                                                                                        // The follow-up prompt's first button writes false
                                                                                        // under the same key, undoing the true stored just
                                                                                        // before.
                                                                                        Preferences.Set("dialogalertsremember", false);
                                                                                    },
                                                                                    positivebuttoniscloseaction,
                                                                                    AppGlobal.emptyaction);
                                                                                 },
                                                                                 positivebuttoniscloseaction,
                                                                                 () =>
                                                                                 {
                                                                                     // Both button actions of this prompt are
                                                                                     // emptyaction, so it only informs.
                                                                                     DisplayAlert("Confirmed", "Value reverted, application will prompt you again the next time you are required to make choice between resuming or replcing a partially downloaded file.", "Ok", "ok.png", AppPathType.Icons, LorraRoTheme.Orange, //positivebuttontheme

                                                                                    AppGlobal.emptyaction,
                                                                                    positivebuttoniscloseaction,
                                                                                    AppGlobal.emptyaction);
                                                                                 }
                                                                                 );


                                 }, async () =>
                                 {


                                     // The second callback only waits 100 ms.
                                     await Task.Delay(100);

                                 });
                                return;
                            }
                            catch (Exception)
                            {

                            }

                        });




                        // The method returns right after queuing the display. The button handlers
                        // keep data, c and the built controls alive through their captures for as
                        // long as the buttons exist.
                        return;
                    }
                    catch (Exception)
                    {

                    }

                }
            }
            else
            {
                return;
            }
        }
        catch (Exception)
        {
        }

    }

    /// <summary>
    /// Both paths are resolved to absolute, normalised form before comparing, so "..", "." and
    /// relative parts are applied first. An empty or null folder stands for the current directory.
    /// </summary>
    private static bool IsPathInsideMessageFolder(string folder, string path)
    {
        string basePath = System.IO.Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder);
        // The trailing separator stops a sibling folder with the same prefix from matching. With
        // the base /data/Messages/, the path /data/MessagesOld/a.png fails, while
        // /data/Messages/a.png passes.
        if (!basePath.EndsWith(System.IO.Path.DirectorySeparatorChar))
        {
            basePath += System.IO.Path.DirectorySeparatorChar;
        }
        // The comparison is ordinal, so case must match exactly. For example,
        // /data/Messages/../a.png resolves to /data/a.png and fails the test.
        return System.IO.Path.GetFullPath(path).StartsWith(basePath, StringComparison.Ordinal);
    }

}
