/*
 * Builds the app's shell flyout and runs the account and synchronisation screens shown inside it.
 * The header (profile image and name), the footer (support email link) and the content area are
 * all built in code. The content area changes by assigning a new FlyoutContentTemplate whose
 * factory returns one of the view builders below, starting with a loading view. The constructor
 * starts a background task that reads settings, tries an automatic login with the stored encrypted
 * credentials, and then shows the sync tile, the email verification view or the link-account form.
 * The header fields userNameLabel and profileimage, the isAccountOptionsShown toggle and the
 * IsSyncing guard are shared by the header tap, the sync views and the options list, and work done
 * off the UI thread reaches controls only through MainThread.InvokeOnMainThreadAsync.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.IO;
using Microsoft.Maui.Controls.Shapes;
using Plugin.LocalNotification;
using LorraRo;
namespace MyNoteBook
{
    public partial class AppShell : Shell
    {
        /// <summary>
        /// Tracks which logged-in view the header tap will switch to next. The sync views read it
        /// when they finish so they can put back whichever view was showing, and log off resets it
        /// to false so the next header tap after a new login shows the account options first.
        /// </summary>
        bool isAccountOptionsShown = false;
        /// <summary>
        /// Set to true at the start of the SyncNow background work and cleared on each exit path.
        /// Only the tap handler in SyncPage reads it. StartSync and the Sync Now button in the
        /// account options open SyncNow without checking it.
        /// </summary>
        bool IsSyncing = false;
        /// <summary>
        /// The constructor only installs the three templates and queues the startup task, so it
        /// returns before any database or network work is done. The flyout shows the loading view
        /// until that task replaces the content template.
        /// </summary>
        public AppShell()
        {
            InitializeComponent();
            // This factory runs each time the shell builds the header, and each run assigns new
            // controls to the profileimage and userNameLabel fields. Later updates therefore go to
            // the most recently built header, and those fields stay null until the header has been
            // built at least once.
            FlyoutHeaderTemplate = new DataTemplate(() =>
            {
                // Horizontal strip 100 units high with the round profile image on the left and the
                // account name beside it. The tap recognizer added below covers the whole strip.
                StackLayout sl = new StackLayout
                {
                    BackgroundColor = Color.FromHex("#0039A8"),
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HeightRequest = 100
                };
                // The header starts with the app logo. After a successful login it is replaced by
                // the downloaded profile picture or, when there is none, by a gender icon, and log
                // off sets it back to the logo.
                profileimage = new Image
                {
                    Margin = 0,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    Source = AppGlobal.GetAppIconPath("shortlogo.png"),
                    Aspect = Aspect.AspectFill,
                    WidthRequest = 100,
                    HeightRequest = 100,
                };
                // A corner radius of 50 on a 100 by 100 box makes the rounded rectangle a circle,
                // so the AspectFill image inside is clipped to a round avatar with no visible
                // stroke.
                var profileImageBorder = new Border
                {
                    BackgroundColor = Colors.Transparent,
                    Opacity = 1,
                    StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(50, 50, 50, 50) },
                    Padding = 0,
                    Margin = 0,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    StrokeThickness = 0,
                    WidthRequest = 100,
                    HeightRequest = 100,
                    Content = profileimage
                };
                // The image is added first and the name label second, which fixes their
                // left-to-right order in the horizontal strip.
                sl.Children.Add(profileImageBorder);
                // The default caption is replaced with the decrypted name parts after a login and
                // is put back by the log off handler.
                userNameLabel = new Label
                {
                    Text = "LorraRo Account",
                    VerticalTextAlignment = Microsoft.Maui.TextAlignment.Center,
                    HorizontalTextAlignment = Microsoft.Maui.TextAlignment.Center,
                    TextColor = Colors.White,
                    FontSize = 25,
                    FontAttributes = FontAttributes.Bold,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                };
                // The label is added after the image, so the name appears on the right of the
                // avatar.
                sl.Children.Add(userNameLabel);
                // The tap does nothing beyond the animation unless an account is logged in. In
                // that case it alternates the flyout content between the account options and the
                // sync tile.
                var headerTap = new TapGestureRecognizer();
                // The handler is async so each animation can be awaited before the next step. The
                // content swap itself is queued on the main thread and is not awaited.
                headerTap.Tapped += async (s, e) =>
                {
                    // Each call is awaited, so the two animations run one after the other: 250 ms
                    // of growth to 110 percent, then 250 ms of fading to half opacity, giving
                    // about half a second of feedback before any content change.
                    await sl.ScaleTo(1.1, 250);
			        await sl.FadeTo(0.5, 250);
                    // The logged-in flag is set by a successful startup login or a successful
                    // login from the link form, and cleared by log off. When it is false the tap
                    // only animates.
                    if (MyGlobal.IsLorraRoAccountLogged)
                    {
                        // The swap is posted to the main thread without awaiting, so the restoring
                        // animations below start while the new content template is being applied.
                        MainThread.InvokeOnMainThreadAsync(() =>
                        {
                            // The choice is made inside the factory, so the toggle is read and
                            // flipped when the shell builds the content, not at the moment of the
                            // tap.
                            FlyoutContentTemplate = new DataTemplate(() =>
                            {
                                // Each tap on the header while logged in toggles the flyout
                                // between the account options and the sync page. isAccountOptionsShown
                                // records which one is showing, and the sync views read it to
                                // decide where to return.
                                if (isAccountOptionsShown)
                                {
                                    isAccountOptionsShown = false;
                                    return SyncPage();
                                }
                                else
                                {
                                    isAccountOptionsShown = true;
                                    return LoggedOptions();
                                }
                            });
                        });
                    }
                    // Restores the strip: scale back to 1 over 250 ms, then opacity back to full
                    // over a faster 100 ms.
                    await sl.ScaleTo(1, 250);
			        await sl.FadeTo(1, 100);
                };
                sl.GestureRecognizers.Add(headerTap);
                return sl;
            });
            // Footer strip 50 units high that shows the support address and opens an email draft
            // to it when tapped.
            FlyoutFooterTemplate = new DataTemplate(() =>
            {
                // The tap recognizer is added to the whole strip, so tapping anywhere in the
                // footer, not only the label, starts the email draft.
                StackLayout sl = new StackLayout
                {
                    BackgroundColor = Color.FromHex("#0039A8"),
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HeightRequest = 50
                };
                var supportEmailTap = new TapGestureRecognizer();
                // Handles the footer tap. Any failure, including an exception from the compose
                // call, ends in an alert, and the pulse animation then runs in every case.
                supportEmailTap.Tapped += async (s, e) =>
                {
                    try
                    {
                        // IsComposeSupported is checked first, so devices without a mail client
                        // get an explanatory alert instead of an exception from ComposeAsync.
                        if (Email.Default.IsComposeSupported)
                        {
                            // The subject joins the app name, the version string and the user's OS
                            // into one line, so feedback mails identify the build and platform
                            // without the user typing them. The body starts empty.
                            string subject = AppInfo.Name + " Ver:" + AppInfo.VersionString + "- FeedBack (" + AppGlobal.GetUserOS + ")";
                            string body = "";
                            // The single recipient is the same support address that the footer
                            // label displays, read from AppGlobal again for the message.
                            string[] recipients = new[] { AppGlobal.GetEmailAddress(LorraRoEmailTypes.support) };
                            var message = new EmailMessage
                            {
                                Subject = subject,
                                Body = body,
                                To = new List<string>(recipients),
                                BodyFormat = EmailBodyFormat.PlainText
                            };
                            // Opens the platform's email composer with the message pre-filled. The
                            // user still has to send it from there.
                            await Email.Default.ComposeAsync(message);
                        }
                        else
                        {
                            AppGlobal.DisplayAlert("Email Compose", "Unable to process the request as email compose is not supported in your device.", "Ok", "", AppPathType.Icons, LorraRoTheme.Orange);
                        }
                    }
                    catch (Exception ex)
                    {
                        // The full exception text, stack trace included, is shown to the user in
                        // an orange alert.
                        AppGlobal.DisplayAlert("Error!", ex.ToString(), "Ok", "", AppPathType.Icons, LorraRoTheme.Orange);

                    }
                    // A 500 ms pulse to 120 percent, then an immediate snap back to normal size
                    // with no reverse animation.
                    await sl.ScaleTo(1.2, 500);
                    sl.Scale = 1;
                };
                sl.GestureRecognizers.Add(supportEmailTap);
                var supportEmailLabel = new Label
                {
                    TextColor = Colors.Orange,
                    Text = AppGlobal.GetEmailAddress(LorraRoEmailTypes.support),
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalTextAlignment = Microsoft.Maui.TextAlignment.Center,
                    VerticalTextAlignment = Microsoft.Maui.TextAlignment.Center,
                    FontAttributes = FontAttributes.Bold,
                    FontFamily = "ARIAL",
                    FontSize = 18
                };
                // The label is the only child of the footer strip, centred in both directions.
                sl.Children.Add(supportEmailLabel);
                return sl;
            });
            // The content area starts as the loading placeholder and keeps it until the startup
            // task posts another template.
            FlyoutContentTemplate = new DataTemplate(() =>
            {
                return DisplayLoading();
            });
            // Startup work runs off the UI thread. Every change to FlyoutContentTemplate or to
            // controls below is marshalled to the main thread.
            Task.Run(async () =>
            {
                // These settings are read before the internet check, so clearing notifications and
                // the two display flags apply even when the device is offline.
                if (await MyGlobal.MyDatabase.IsAutoClearAlertEnabled())
                {
                    // Clears all pending local notifications, but only when the auto-clear option
                    // is enabled in the database.
                    LocalNotificationCenter.Current.ClearAll();
                }
                // The two database options are cached in MyGlobal, where other parts of the app
                // read them later.
                MyGlobal.ShowClosebutton = await MyGlobal.MyDatabase.IsCloseButtonEnabled();
                MyGlobal.InitiallyPageReadOnly = await MyGlobal.MyDatabase.IsPagePreviewEnabled();
                // With no connection the task shows the offline message and stops. No login is
                // attempted and nothing retries when the connection comes back, so the message
                // stays until another template replaces it.
                if (!AppGlobal.IsInternetAvailable)
                {
                    MainThread.InvokeOnMainThreadAsync(() =>
                    {
                        FlyoutContentTemplate = new DataTemplate(() =>
                        {
                            return InternetNotAvailable();
                        });
                    });
                    // Ends the startup task early, so the login attempt and the fallback link form
                    // below are skipped.
                    return;
                }
                // The stored email and password are already encrypted, because login_Click saves
                // them with TextEncryption.Encrypt. They are sent as they are, which gives the
                // same request shape that login_Click builds from typed values.
                AppDatabase db = new AppDatabase();
                string pass = await db.GetUserLorraRoPassword();
                var email = await db.GetUserEmailAddress();
                // A new client is created for this attempt. ChangeToNextAvailableServiceServer is
                // called on this instance when the first reply needs a retry.
                ClientLorraRo client = new ClientLorraRo();
                // The automatic login runs only when both values are stored. Log off empties the
                // password, so after a log off the startup skips straight to the link form,
                // prefilled with the email.
                if (!string.IsNullOrEmpty(email) && !string.IsNullOrEmpty(pass))
                {
                    // Request layout: encrypted email, encrypted password, three fixed flags "0",
                    // "1" and "1", then the encrypted country and region names. The login call in
                    // login_Click sends the same seven positions.
                    List<string> data = new List<string>
                    {
                        email,
                        pass,
                        "0",
                        "1",
                        "1",
                        TextEncryption.Encrypt(AppGlobal.GetUserCountryName,AppGlobal.GetPassword),
                        TextEncryption.Encrypt(AppGlobal.GetUserRegionName,AppGlobal.GetPassword)
                    };
                    // result[0] carries the status code, and the other positions carry the user
                    // data used below.
                    List<string> result = await client.LorraRoUserLogin(data);
                    // Only a "-11" status leads to a second attempt. The client first switches to
                    // the next service server; if no switch is made, the first reply is kept and
                    // handled by the branches below.
                    if (result[0] == "-11")
                    {
                        if (await client.ChangeToNextAvailableServiceServer())
                        {
                            result = await client.LorraRoUserLogin(data);
                        }
                    }
                    // Status "1" is the success path: it marks the account as logged in, fills the
                    // header and shows the sync tile.
                    if (result[0] == "1")
                    {
                        // The flag is set before the queued UI work, so the auto-sync check inside
                        // that work sees the account as logged in.
                        MyGlobal.IsLorraRoAccountLogged = true;
                        //result[5] - Is Male
                        //result[2]-Firstname
                        //result[3]-Middlename
                        //result[4]-Familyname
                        string imagename = TextEncryption.Decrypt(result[1], AppGlobal.GetPassword);
                        // The image name is decrypted from result[1]. The permanent copy is stored
                        // as the name plus ".jpg" in the System folder, while the download first
                        // goes to a temp file with a unique name.
                        string path = AppGlobal.GetAppInternalDataPath(AppPathType.System, imagename + ".jpg");
                        string temppath = AppGlobal.GetAppInternalDataPath(AppPathType.TEMP, AppGlobal.GetUniqueID() + ".jpg");
                        // The download is awaited, so the File.Exists check on temppath in the UI
                        // block sees the finished result. A failed download simply leaves no temp
                        // file.
                        await AppGlobal.DownloadSystemFile(imagename+".pss", temppath, true,true);
                        // The UI work is posted without awaiting, and the task reaches the return
                        // below right after queuing it.
                        MainThread.InvokeOnMainThreadAsync(async () =>
                        {
                            try
                            {
                                // Builds the display name from up to three encrypted parts, each
                                // decrypted and passed through GetFirstCharUpperCaseWords. Empty
                                // middle or family parts are skipped, so no extra spaces appear
                                // between the parts that are present.
                                userNameLabel.Text = AppGlobal.GetFirstCharUpperCaseWords(TextEncryption.Decrypt(result[2], AppGlobal.GetPassword));
                                if (!string.IsNullOrEmpty(result[3]))
                                {
                                    userNameLabel.Text += " " + AppGlobal.GetFirstCharUpperCaseWords(TextEncryption.Decrypt(result[3], AppGlobal.GetPassword));
                                }
                                if (!string.IsNullOrEmpty(result[4]))
                                {
                                    userNameLabel.Text += " " + AppGlobal.GetFirstCharUpperCaseWords(TextEncryption.Decrypt(result[4], AppGlobal.GetPassword));
                                }
                                // Shows the downloaded picture when it exists. Otherwise it falls
                                // back to a gender icon, and when result[5] is empty it keeps the
                                // logo the header started with.
                                if (System.IO.File.Exists(temppath))
                                {
                                    profileimage.Source = ImageSource.FromFile(temppath);
                                    // The copy to the permanent path runs off the main thread, so
                                    // the header shows the temp file at once while the copy is
                                    // still being written.
                                    Task.Run(async () =>
                                    {
                                        byte[] bytes = File.ReadAllBytes(temppath);
                                        FileStream fs = File.OpenWrite(path);
                                        await fs.WriteAsync(bytes, 0, bytes.Length);
                                        fs.Close();
                                    });
                                }
                                else if (!string.IsNullOrEmpty(result[5]))
                                {
                                    // "1" selects the male icon, and any other non-empty value
                                    // selects the female icon.
                                    if (result[5] == "1")
                                    {
                                        profileimage.Source = ImageSource.FromFile(AppGlobal.GetAppIconPath("maleuser.png"));
                                    }
                                    else
                                    {
                                        profileimage.Source = ImageSource.FromFile(AppGlobal.GetAppIconPath("femaleuser.png"));

                                    }
                                }
                                // Sync starts automatically only when the auto-sync option is
                                // enabled in the database. StartSync is on the main thread here,
                                // so it swaps the template directly.
                                if (MyGlobal.IsLorraRoAccountLogged)
                                {
                                    if (await MyGlobal.MyDatabase.IsAutoSyncEnabled())
                                    {
                                        ((AppShell)Shell.Current).StartSync();
                                    }
                                }
                                // Puts the sync tile in the content area. isAccountOptionsShown is
                                // still false at this point, so the next header tap switches to
                                // the account options.
                                FlyoutContentTemplate = new DataTemplate(() =>
                                {
                                    return SyncPage();
                                });
                            }
                            catch (Exception ex)
                            {
                                // Any exception while filling the header is shown with its full
                                // text in a popup. The content template is not changed in that
                                // case.
                                AppGlobal.DisplayAlert("Errr", new Label { Text = ex.ToString(), FontSize = 18 }, LorraRoTheme.Gray, "OK", "");
                            }
                        });
                        // Returns so that the link form at the end of the task does not replace
                        // the content posted above.
                        return;
                    }
                    else if (result[0] == "-23")
                    {
                        // Status "-23" opens the verification view. It passes result[1] as the
                        // user id and the decrypted stored email, so the address is shown as text
                        // instead of an input field.
                        MainThread.InvokeOnMainThreadAsync(() =>
                        {
                            FlyoutContentTemplate = new DataTemplate(() =>
                            {
                                return EmailVerification(result[1], !string.IsNullOrEmpty(email) ? TextEncryption.Decrypt(email, AppGlobal.GetPassword) : "");
                            });

                        });
                        // Returns so that the fallback below does not override the verification
                        // view.
                        return;
                    }
                    else if (result[0] == "-22")
                    {

                        // Status "-22" shows a failed-login alert and then falls through to the
                        // link form below, so the user can enter the password again.
                        AppGlobal.DisplayAlert("Login Failed", new Label { Padding = 10, Text = "Incorrect login credentials.", FontSize = 18 }, LorraRoTheme.Gray, "OK", "");
                    }
                }
                // Fallback for every other outcome: no stored credentials, "-22", or any status
                // not handled above. The link form is prefilled and locked with the decrypted
                // stored email when one exists, and left empty otherwise.
                MainThread.InvokeOnMainThreadAsync(() =>
                {
                    FlyoutContentTemplate = new DataTemplate(() =>
                    {
                        return LinkAccount(!string.IsNullOrEmpty(email) ? TextEncryption.Decrypt(email, AppGlobal.GetPassword) : "");
                    });
                });

            });
        }
        /// <summary>
        /// Can be called from any thread. Off the main thread it reposts itself and returns at
        /// once, and on the main thread it shows SyncNow when an account is logged in and does
        /// nothing otherwise.
        /// </summary>
        public void StartSync()
        {
            if (MainThread.IsMainThread)
            {
                if (MyGlobal.IsLorraRoAccountLogged)
                {
                    FlyoutContentTemplate = new DataTemplate(() =>
                    {
                        return SyncNow();
                    });
                }
            }
            else
            {
                // Calls itself again on the main thread, where the first branch runs. The post is
                // not awaited, so callers return before the template changes.
                MainThread.InvokeOnMainThreadAsync(() => { StartSync(); });
            }
        }
        /// <summary>
        /// Set by the header template factory. Login, log off and the startup task write the user's
        /// name into it.
        /// </summary>
        Label userNameLabel;
        /// <summary>
        /// Set by the header template factory. Login, log off, the profile image change handlers
        /// and the account options button use it, and the options button copies its current Source
        /// as its own icon.
        /// </summary>
        Image profileimage;
        /// <summary>
        /// Builds the sign-in form. An empty emailAddress gives an editable "Link your Account"
        /// form; a non-empty one locks the email field and retitles the form "Sign into your
        /// account". The catch lets the method always return a ScrollView, even if building stopped
        /// partway.
        /// </summary>
        View LinkAccount(string emailAddress = "")
        {
            StackLayout sl = new StackLayout();
            try
            {

                Image appImage = new Image
                {
                    Aspect = Aspect.AspectFit,
                    HeightRequest = 50,
                    Margin = 20
                };
                // The company logo is loaded off the UI thread. It is downloaded into the System
                // folder only when missing, and is then read and shown. The form appears first and
                // the logo fills in later.
                if (!string.IsNullOrEmpty(AppGlobal.CompanyLogoFileName))
                {
                    Task.Run(async () =>
                    {
                        if (!File.Exists(AppGlobal.GetAppInternalDataPath(AppPathType.System, AppGlobal.CompanyLogoFileName)))
                        {
                            await AppGlobal.DownloadSystemFile(AppGlobal.CompanyLogoFileName, AppGlobal.GetAppInternalDataPath(AppPathType.System, AppGlobal.CompanyLogoFileName), true, false);
                        }
                        if (File.Exists(AppGlobal.GetAppInternalDataPath(AppPathType.System, AppGlobal.CompanyLogoFileName)))
                        {
                            byte[] data = System.IO.File.ReadAllBytes(AppGlobal.GetAppInternalDataPath(AppPathType.System, AppGlobal.CompanyLogoFileName));
                            if (data != null)
                            {
                                MainThread.InvokeOnMainThreadAsync(() =>
                                {
                                    // FromStream's factory creates a new MemoryStream over the
                                    // same byte array each time the image source is read, so the
                                    // image can be reloaded without rereading the file.
                                    appImage.Source = ImageSource.FromStream(() => new MemoryStream(data));
                                });
                            }
                        }
                    });
                   
                }

                sl.Children.Add(appImage);
                Label lbl = new Label
                {
                    FontAttributes = FontAttributes.Bold,
                    FontSize = 25,
                    Text = "Link your Account",
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalTextAlignment = Microsoft.Maui.TextAlignment.Center,
                    Margin = new Thickness(0, 10),
                };
                sl.Children.Add(lbl);
                Label lbl2 = new Label
                {
                    Text = "Enter registered email address",
                    FontSize = 18,
                    Margin = new Thickness(0, 10, 0, 0),
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                };
                sl.Children.Add(lbl2);
                LorraRoEntry email = new LorraRoEntry
                {
                    WidthRequest = 250,
                };
                sl.Children.Add(email);
                // A prefilled address means an account is already known. The field is made
                // read-only, and createnow_Click checks that read-only state to refuse creating
                // another account.
                if (!string.IsNullOrEmpty(emailAddress))
                {
                    email.Text = emailAddress;
                    email.entry.IsReadOnly = true;
                    lbl.Text = "Sign into your account";
                }
                // The return key on the email field moves focus to the password field, and the
                // return key on the password field triggers login. The two commands are wired
                // further down, once the login button exists.
                email.entry.ReturnType = ReturnType.Next;
                Label lbl4 = new Label
                {
                    Text = "Enter PassWord",
                    FontSize = 18,
                    Margin = new Thickness(0, 10, 0, 0),
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                };
                sl.Children.Add(lbl4);
                // The password field is masked and limited to 20 characters. The change-password
                // popup uses the same limit and requires at least 6.
                LorraRoEntry password = new LorraRoEntry
                {
                    WidthRequest = 250,
                    ImageSource = AppGlobal.GetAppIconPath("key2.png"),
                    Ispassword = true,
                    MaxLength = 20
                };

                sl.Children.Add(password);
                password.entry.ReturnType = ReturnType.Go;

                LorraRoButton login = new LorraRoButton
                {
                    Margin = 20,
                    Text = "Login",
                    ImageSource = AppGlobal.GetAppInternalDataPath(AppPathType.Icons, "unlock.png"),
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                };
                // login_Click is a local function declared further down in this method. C# lets a
                // local function be used before its declaration, and it captures the email and
                // password entries.
                login.Clicked += login_Click;

                sl.Children.Add(new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    Children = { login }
                });
                // Pressing return in the email field moves focus to the password field.
                email.entry.ReturnCommand = new Command(() => { password.entry.Focus(); });
                // Pressing return in the password field runs the same Clicked handler as tapping
                // Login.
                password.entry.ReturnCommand = new Command(() => { login.PerformClick(); });
                Label notyet = new Label()
                {
                    Text = "Don't have an account?",
                    FontSize = 18,
                    Margin = new Thickness(0, 10, 0, 0),
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                };
                sl.Children.Add(notyet);
                LorraRoButton createnow = new LorraRoButton
                {
                    Margin = 20,
                    Text = "Create Now",
                    ImageSource = AppGlobal.GetAppInternalDataPath(AppPathType.Icons, "registration.png"),
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                };
                // The create-account button and the description under it are hidden by
                // createnow_Click when the form is already linked to an account.
                sl.Children.Add(createnow);
                Label line = new Label()
                {
                    HorizontalOptions = LayoutOptions.Fill,
                    BackgroundColor = Colors.Blue,
                    HeightRequest = 5
                };
                // A 5-unit-high blue label used only as a horizontal divider above the
                // description.
                sl.Children.Add(line);
                Label desc = new Label
                {
                    FontAttributes = FontAttributes.Bold,
                    Margin = 10,
                    Text = "   LINK LORRARO ACCOUNT\n\n" +
                   ">>\tFor password recovery of your App if you forget your PIN/password.\n\n" +
                   ">>\tTo synchronise your page contents with all your other devices for easy accessibility from any device, any time.\n\n" +
                   ">>\tIn case any device is lost, your data will never be lost.\n\n" +
                   ">>\tTo access or edit your page contents from any web browser without any mobile App.\n\n" +
                   ">>\tTo create new pages or note the important information / task from anywhere, any time.",
                    FontSize = 20,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                };
                sl.Children.Add(desc);
                createnow.Clicked += createnow_Click;
                // An empty label 500 units high is added after the description. It contains
                // nothing and only adds blank space at the end of the scroll view.
                sl.Children.Add(new Label { HeightRequest = 500 });

                // Checks both fields, tidies the email, sends the encrypted credentials and
                // handles three outcomes: "1" saves the credentials and shows the account, "-23"
                // saves partial data and opens verification, and any other status shows the code.
                async void login_Click(object s, TappedEventArgs e)
                {
                    // Each empty field gets its own alert and focus, and the method returns before
                    // any network call.
                    if (string.IsNullOrEmpty(email.Text))
                    {
                        AppGlobal.DisplayAlert("Error!", new Label
                        {
                            Margin = 5,
                            Text = "Enter your registered email address.",
                            FontSize = 18
                        }, LorraRoTheme.Gray, "OK", "");
                        email.Focus();
                        return;
                    }
                    if (string.IsNullOrEmpty(password.Text))
                    {
                        AppGlobal.DisplayAlert("Error!", new Label
                        {
                            Margin = 5,
                            Text = "Enter your account password.",
                            FontSize = 18
                        }, LorraRoTheme.Gray, "OK", "");
                        password.Focus();
                        return;
                    }
                    // Removes every space and writes the result back into the field. The address
                    // is also lowercased when it is encrypted. For example, " XY Z" becomes "XYZ"
                    // in the field and is sent as "xyz".
                    email.Text = email.Text.Replace(" ", "");
                    // Uses the same seven positions as the startup login. Here the values are
                    // encrypted from the typed text, and they are stored below in that same
                    // encrypted form, which the startup later sends unchanged.
                    List<string> data = new List<string>
                    {
                        TextEncryption.Encrypt(email.Text.ToLower(), AppGlobal.GetPassword),
                        TextEncryption.Encrypt(password.Text, AppGlobal.GetPassword),
                        "0",
                        "1",
                        "1",
                        TextEncryption.Encrypt(AppGlobal.GetUserCountryName, AppGlobal.GetPassword),
                        TextEncryption.Encrypt(AppGlobal.GetUserRegionName, AppGlobal.GetPassword)
                    };
                    // A new client is created for this attempt. As at startup, only a "-11" status
                    // triggers one retry after a server switch.
                    ClientLorraRo client = new ClientLorraRo();
                    List<string> result = await client.LorraRoUserLogin(data);
                    if (result[0] == "-11")
                    {
                        if (await client.ChangeToNextAvailableServiceServer())
                        {
                            result = await client.LorraRoUserLogin(data);
                        }
                    }
                    if (result[0] == "1")
                    {
                        // Shows the loading view while the credentials are saved and the profile
                        // picture is downloaded. The post is not awaited, so the saving starts at
                        // once.
                        MainThread.InvokeOnMainThreadAsync(() =>
                        {
                            FlyoutContentTemplate = new DataTemplate(() =>
                            {
                                return DisplayLoading();
                            });
                        });
                        AppDatabase db = new AppDatabase();
                        // The lowercased email and the password are stored encrypted. On the next
                        // launch the constructor reads these two values to log in automatically.
                        await db.SaveUserEmailAddress(TextEncryption.Encrypt(email.Text.ToLower(), AppGlobal.GetPassword));
                        await db.SaveUserLorraRoPassword(TextEncryption.Encrypt(password.Text, AppGlobal.GetPassword));
                        // result[1] is stored as the user id still encrypted. SyncNow sends it as
                        // it is, and the profile image handler decrypts it to name the image file.
                        await db.SaveUserID(result[1]);
                        // The stored gender decides which icon the "Remove Image" action falls
                        // back to, through db.IsMale.
                        if (result[5] == "1")
                        {
                            await db.UpdateGender_IsMale(true);
                        }
                        else
                        {
                            await db.UpdateGender_IsMale(false);
                        }
                        // The flag is set before the header is updated, so header taps now toggle
                        // between the account options and the sync tile.
                        MyGlobal.IsLorraRoAccountLogged = true;
                        // Uses the same download-to-temp-then-copy steps as the startup login.
                        string imagename = TextEncryption.Decrypt(result[1], AppGlobal.GetPassword);
                        string path = AppGlobal.GetAppInternalDataPath(AppPathType.System, imagename + ".jpg");
                        string temppath = AppGlobal.GetAppInternalDataPath(AppPathType.TEMP, AppGlobal.GetUniqueID() + ".jpg");
                        await AppGlobal.DownloadSystemFile(imagename + ".pss", temppath, true, true);
                        MainThread.InvokeOnMainThreadAsync(() =>
                        {
                            try
                            {
                                // In this path each name part is only decrypted. The word
                                // capitalising used by the startup path is not applied.
                                userNameLabel.Text = TextEncryption.Decrypt(result[2], AppGlobal.GetPassword);
                                if (!string.IsNullOrEmpty(result[3]))
                                {
                                    userNameLabel.Text += " " + TextEncryption.Decrypt(result[3], AppGlobal.GetPassword);
                                }
                                if (!string.IsNullOrEmpty(result[4]))
                                {
                                    userNameLabel.Text += " " + TextEncryption.Decrypt(result[4], AppGlobal.GetPassword);
                                }
                                if (File.Exists(temppath))
                                {
                                    profileimage.Source = ImageSource.FromFile(temppath);
                                    Task.Run(async () =>
                                    {
                                        byte[] bytes = File.ReadAllBytes(temppath);
                                        FileStream fs = File.OpenWrite(path);
                                        await fs.WriteAsync(bytes, 0, bytes.Length);
                                        fs.Close();
                                    });
                                }
                                else if (!string.IsNullOrEmpty(result[5]))
                                {
                                    if (result[5] == "1")
                                    {
                                        profileimage.Source = ImageSource.FromFile(AppGlobal.GetAppIconPath("maleuser.png"));
                                    }
                                    else
                                    {
                                        profileimage.Source = ImageSource.FromFile(AppGlobal.GetAppIconPath("femaleuser.png"));
                                    }
                                }
                                // After a login the content area shows the sync tile, and
                                // isAccountOptionsShown keeps whatever value it had.
                                FlyoutContentTemplate = new DataTemplate(() =>
                                {
                                    return SyncPage();
                                });
                            }
                            catch (Exception)
                            {
                            }
                        });
                    }
                    else if (result[0] == "-23")
                    {
                        // On "-23" the email and user id are stored but the password is not. The
                        // email is stored here without lowercasing.
                        AppDatabase db = new AppDatabase();
                        await db.SaveUserEmailAddress(TextEncryption.Encrypt(email.Text, AppGlobal.GetPassword));
                        await db.SaveUserID(result[1]);
                        if (result[5] == "1")
                        {
                            await db.UpdateGender_IsMale(true);
                        }
                        else
                        {
                            await db.UpdateGender_IsMale(false);
                        }
                        MainThread.InvokeOnMainThreadAsync(() =>
                        {
                            FlyoutContentTemplate = new DataTemplate(() =>
                            {
                                // Opens verification with the typed address shown as read-only
                                // text and result[1] as the user id needed to send the OTP.
                                return EmailVerification(result[1], !string.IsNullOrEmpty(email.Text) ? email.Text : "");
                            });
                        });
                    }
                    else
                    {
                        // Any other status is shown together with its code, and the form stays
                        // filled so the user can try again.
                        AppGlobal.DisplayAlert("Login Failed", new Label
                        {
                            Margin = 5,
                            Text = "Incorrect login credentials.\n Error Code : " + result[0],
                            FontSize = 18
                        }, LorraRoTheme.Gray, "OK", "");
                    }
                }

                // If the email field is read-only (the form was prefilled), it shows an alert and
                // hides the sign-up section. Otherwise it replaces the application's main page
                // with the registration page, leaving the shell.
                void createnow_Click(object s, TappedEventArgs e)
                {
                    if (email.entry.IsReadOnly)
                    {
                        AppGlobal.DisplayAlert("Account Creation", "You have already linked your LorraRo Account with this application.", "Ok", "ok.png", AppPathType.Icons, LorraRoTheme.Orange);
                        // Hides the prompt, the create button, the divider and the description
                        // together, so only the sign-in part stays visible.
                        notyet.IsVisible = false;
                        createnow.IsVisible = false;
                        line.IsVisible = false;
                        desc.IsVisible = false;
                        return;
                    }
                    Application.Current.MainPage = new Registration();
                }
            }
            catch(Exception ex)
            {

            }
            // Returned even when an exception stopped the form partway, in which case the scroll
            // view holds only the controls added before it.
            return new ScrollView
            {
                BackgroundColor = Colors.AliceBlue,
                Content = sl
            };
        }
        /// <summary>
        /// Builds the OTP verification view. userid is the encrypted id the server returned. When
        /// userEmailAddress is empty, the user types the address instead.
        /// </summary>
        View EmailVerification(string userid = "",string userEmailAddress="")
        {
            // The OTP view works in two phases on one layout. The first row shows Send OTP and
            // Skip; the OTP entry, Verify and a second Skip stay hidden until an OTP has been sent
            // successfully.
            StackLayout sl = new StackLayout();
            try
            {

                Image appImage = new Image
                {
                    Aspect = Aspect.AspectFit,
                    HeightRequest = 50,
                    Margin = 20
                };
                // Loads the company logo the same way as LinkAccount: download it if missing, then
                // read it and show it on the main thread.
                if (!string.IsNullOrEmpty(AppGlobal.CompanyLogoFileName))
                {
                    Task.Run(async () =>
                    {
                        if (!File.Exists(AppGlobal.GetAppInternalDataPath(AppPathType.System, AppGlobal.CompanyLogoFileName)))
                        {
                            await AppGlobal.DownloadSystemFile(AppGlobal.CompanyLogoFileName, AppGlobal.GetAppInternalDataPath(AppPathType.System, AppGlobal.CompanyLogoFileName), true, false);
                        }
                        if (File.Exists(AppGlobal.GetAppInternalDataPath(AppPathType.System, AppGlobal.CompanyLogoFileName)))
                        {
                            byte[] data = System.IO.File.ReadAllBytes(AppGlobal.GetAppInternalDataPath(AppPathType.System, AppGlobal.CompanyLogoFileName));
                            if (data != null)
                            {
                                MainThread.InvokeOnMainThreadAsync(() =>
                                {
                                    appImage.Source = ImageSource.FromStream(() => new MemoryStream(data));
                                });
                            }
                        }
                    });

                }

                sl.Children.Add(appImage);
                Label lbl = new Label
                {
                    FontAttributes = FontAttributes.Bold,
                    FontSize = 25,
                    Text = "Email Address Verification",
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalTextAlignment = Microsoft.Maui.TextAlignment.Center,
                    Margin = new Thickness(0, 10),
                };
                sl.Children.Add(lbl);
                Label lbl1 = new Label
                {
                    FontSize = 18,
                    Text = "Complete you e-mail address verification to activate your account.",
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalTextAlignment = Microsoft.Maui.TextAlignment.Center,
                    Margin = new Thickness(0, 10),
                };
                sl.Children.Add(lbl1);
                Label lbl2 = new Label
                {
                    Text = " Email address",
                    FontSize = 18,
                    Margin = new Thickness(0, 10, 0, 0),
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                };
                sl.Children.Add(lbl2);
                // The entry is added to the layout only when no address was passed in. Otherwise
                // the address is shown as bold read-only text.
                LorraRoEntry email = new LorraRoEntry
                {
                    WidthRequest = 250,
                };
               Label lblexistingemail = new Label
                {
                    Text = "",
                    FontAttributes = FontAttributes.Bold,
                    FontSize = 20,
                    Margin = new Thickness(0, 10, 0, 0),
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                };
                // The userEmailAddress parameter decides both what is shown here and where the
                // send and verify handlers take the address from.
                if(!string.IsNullOrEmpty(userEmailAddress))
                {
                lblexistingemail.Text = userEmailAddress;
                    sl.Children.Add(lblexistingemail);
                }
                else
                {
                    sl.Children.Add(email);
                }
                // Both Send OTP and Skip sit in the first horizontal row, and sendotp_Click hides
                // that row's buttons once the OTP has been sent.
                LorraRoButton sendotp = new LorraRoButton
                {
                    Margin = 5,
                    ButtonWidth = 150,
                    Text = "SEND OTP",
                    ImageSource = AppGlobal.GetAppInternalDataPath(AppPathType.Icons, "otp.png"),
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                };
                LorraRoButton skip = new LorraRoButton
                {
                    Margin = 5,
                    Text = "Skip",
                    ImageSource = AppGlobal.GetAppInternalDataPath(AppPathType.Icons, "cancel.png"),
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                };
                skip.Clicked += skip_Click;
                sl.Children.Add(new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Children = { sendotp, skip }
                });
                Label enterotp = new Label
                {
                    Text = "Enter OTP",
                    FontSize = 18,
                    Margin = new Thickness(0, 10, 0, 0),
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    IsVisible = false
                };
                // The OTP entry is hidden until sendotp_Click succeeds, and verifyotp_Click
                // refuses to run while it is empty.
                LorraRoEntry otp = new LorraRoEntry
                {
                    WidthRequest = 250,
                    IsVisible = false
                };
                LorraRoButton verifyotp = new LorraRoButton
                {
                    Margin = 5,
                    Text = "Verify",
                    ImageSource = AppGlobal.GetAppInternalDataPath(AppPathType.Icons, "otp.png"),
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    IsVisible = false
                };
                sl.Children.Add(enterotp);
                sl.Children.Add(otp);
                // A second Skip button for the second row, since the first one is hidden once the
                // OTP has been sent. Its handler behaves the same.
                LorraRoButton skip2 = new LorraRoButton
                {
                    Margin = 5,
                    Text = "Skip",
                    ImageSource = AppGlobal.GetAppInternalDataPath(AppPathType.Icons, "cancel.png"),
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    IsVisible = false
                };
                skip2.Clicked += skip2_Click;
                sl.Children.Add(new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Children = { verifyotp, skip2 }
                });
                // Both handlers are local functions declared below, and they capture the entries,
                // the buttons and the method's parameters.
                sendotp.Clicked += sendotp_Click;
                verifyotp.Clicked += verifyotp_Click;

                // Asks the user to confirm skipping. A No response posts an empty link form; any
                // other response leaves the verification view as it is.
                void skip_Click(object s, TappedEventArgs e)
                {
                    AppGlobal.DisplayAlert("Verification InProgress", new Label
                    {
                        Margin = 5,
                        Text = "Are you sure to skip the verification. This email verification is mandatory to activate your account.",
                        FontSize = 18
                    }, LorraRoTheme.Gray, "Continue Verification", "", "Skip", "", "", "", true, (res) =>
                    {
                        // The popup reports its result as an int, so the comparison casts the
                        // PopupResponseType value.
                        if (res == (int)PopupResponseType.No)
                        {
                            MainThread.InvokeOnMainThreadAsync(() =>
                            {
                                FlyoutContentTemplate = new DataTemplate(() =>
                                {
                                    return LinkAccount("");
                                });
                            });
                        }
                    }, true);
                }

                // Same confirmation as skip_Click, attached to the Skip button in the second row.
                void skip2_Click(object s, TappedEventArgs e)
                {
                    AppGlobal.DisplayAlert("Verification InProgress", new Label
                    {
                        Margin = 5,
                        Text = "Are you sure to skip the verification. This email verification is mandatory to activate your account.",
                        FontSize = 18
                    }, LorraRoTheme.Gray, "Continue Verification", "", "Skip", "", "", "", true, (res) =>
                    {
                        if (res == (int)PopupResponseType.No)
                        {
                            MainThread.InvokeOnMainThreadAsync(() =>
                            {
                                FlyoutContentTemplate = new DataTemplate(() =>
                                {
                                    return LinkAccount("");
                                });
                            });
                        }
                    }, true);
                }

                // Takes the address from the parameter or from the entry, and needs a non-empty
                // user id. It then sends the user id, a fixed "1" and the encrypted address, and
                // reveals the OTP controls on success.
                async void sendotp_Click(object s, TappedEventArgs e)
                {
                    string emailaddress = "";
                    ClientLorraRo client = new ClientLorraRo();
                    if (string.IsNullOrEmpty(userEmailAddress))
                    {
                        if (string.IsNullOrEmpty(email.Text))
                        {
                            AppGlobal.DisplayAlert("Error!", "Enter email address for verification", "Close", "close.png", AppPathType.Icons, LorraRoTheme.Gray);
                            return;
                        }
                        emailaddress = email.Text;
                    }
                    else
                    {
                        emailaddress = userEmailAddress;
                    }
                    // With no user id the handler returns without any message, so the button
                    // appears to do nothing.
                    if (string.IsNullOrEmpty(userid))
                    {
                        return;
                    }
                    List<string> data = new List<string>
                    {
                        userid,
                        "1",
                        TextEncryption.Encrypt(emailaddress, AppGlobal.GetPassword)
                    };
                    string result = await client.SendVerificationOTP(data);
                    // Unlike the login path, any status other than "1" triggers one server switch
                    // and retry here.
                    if (result != "1")
                    {
                        if (await client.ChangeToNextAvailableServiceServer())
                        {
                            result = await client.SendVerificationOTP(data);
                        }
                    }
                    // On success the first row's buttons are hidden and the OTP entry, Verify and
                    // the second Skip are shown, with focus placed in the OTP entry.
                    if (result == "1")
                    {
                        sendotp.IsVisible = false;
                        skip.IsVisible = false;
                        enterotp.IsVisible = true;
                        otp.IsVisible = true;
                        verifyotp.IsVisible = true;
                        skip2.IsVisible = true;
                        otp.Focus();
                    }
                    else
                    {
                        // Shows the failing status as an error code. The first-phase buttons stay
                        // visible so the user can try sending again.
                        AppGlobal.DisplayAlert("Verification", "Unable to send OTP (Error Code : " + result + "). \n Please try after sometime.", "Close", "close.png", AppPathType.Icons, LorraRoTheme.Gray);
                    }
                }

                // Repeats the address and user id checks of sendotp_Click, requires an OTP, and
                // sends user id, "1", the encrypted address and the encrypted OTP.
                async void verifyotp_Click(object s, TappedEventArgs e)
                {
                    string emailaddress = "";
                    ClientLorraRo client = new ClientLorraRo();
                    if (string.IsNullOrEmpty(userEmailAddress))
                    {
                        if (string.IsNullOrEmpty(email.Text))
                        {
                            AppGlobal.DisplayAlert("Error!", "Enter email address for verification", "Close", "close.png", AppPathType.Icons, LorraRoTheme.Gray);
                            return;
                        }
                        emailaddress = email.Text;
                    }
                    else
                    {
                        emailaddress = userEmailAddress;
                    }
                    if (string.IsNullOrEmpty(userid))
                    {
                        return;
                    }
                    if (string.IsNullOrEmpty(otp.Text))
                    {
                        AppGlobal.DisplayAlert("Error!", "Enter OTP for verification", "Close", "close.png", AppPathType.Icons, LorraRoTheme.Gray);
                        return;
                    }
                    List<string> data = new List<string>
                    {
                        userid,
                        "1",
                        TextEncryption.Encrypt(emailaddress, AppGlobal.GetPassword),
                        TextEncryption.Encrypt(otp.Text, AppGlobal.GetPassword)
                    };
                    string result = await client.AuthenticateVerificationOTP(data);
                    // As with sending, any status other than "1" triggers one server switch and
                    // retry.
                    if (result != "1")
                    {
                        if (await client.ChangeToNextAvailableServiceServer())
                        {
                            result = await client.AuthenticateVerificationOTP(data);
                        }
                    }
                    // After verification the view returns to the link form with userEmailAddress.
                    // When the address was typed into the entry, that parameter is empty, so the
                    // form comes back empty and unlocked.
                    if (result == "1")
                    {
                        AppGlobal.DisplayAlert("Verification", "Email address verified", "Ok", "ok.png", AppPathType.Icons, LorraRoTheme.Orange);
                        MainThread.InvokeOnMainThreadAsync(() =>
                        {
                            FlyoutContentTemplate = new DataTemplate(() =>
                            {
                                return LinkAccount(userEmailAddress);
                            });
                        });
                    }
                    else
                    {
                        // On a wrong or failed OTP, focus returns to the OTP entry and both phases
                        // keep their current visibility.
                        AppGlobal.DisplayAlert("InCorrect OTP!", "Please enter the correct OTP from the information sent to you through email.", "Close", "close.png", AppPathType.Icons, LorraRoTheme.Gray);
                        otp.Focus();
                    }
                }
            }
            catch
            {

            }

            return new ScrollView
            {
                Content = sl
            };
        }
        /// <summary>
        /// A single centred red message. The startup task shows it when no connection is available
        /// and then stops.
        /// </summary>
        View InternetNotAvailable()
        {
            StackLayout sl = new StackLayout() { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, };
            Label lbl = new Label()
            {
                Text = "You are not connected to the internet",
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                FontSize = 20,
                TextColor = Colors.Red,
                HorizontalTextAlignment = Microsoft.Maui.TextAlignment.Center,
                FontAttributes = FontAttributes.Bold,
            };
            sl.Children.Add(lbl);
            return sl;
        }
        /// <summary>
        /// A plain "Loading ..." placeholder. It is the initial flyout content and is shown again
        /// while a successful login from the form saves its data.
        /// </summary>
        View DisplayLoading()
        {
            StackLayout sl = new StackLayout() { HorizontalOptions = LayoutOptions.Fill, VerticalOptions = LayoutOptions.Fill, };
            Label lbl = new Label()
            {
                Text = "Loading ...",
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                FontSize = 30,
                TextColor = Colors.Blue,
            };
            sl.Children.Add(lbl);
            return sl;
        }
        /// <summary>
        /// Returns the progress view at once and runs the sync in the background. The background
        /// work compares the server and local lists of pages modified since the last sync, uploads
        /// the pages that are newer locally, downloads the pages that are newer on the server,
        /// records the sync time, and then puts back the options or the sync tile.
        /// </summary>
        View SyncNow()
        {
            // The indicator is built with the value 100 and is 100 by 100 in size. It is started
            // inside the background task with the sync icon and stopped on every exit.
            LorraRoProcessing processing = new LorraRoProcessing(100)
            {
                Margin = 10,
                WidthRequest = 100,
                HeightRequest = 100
            };
            Label lbl = new Label()
            {
                Text = "Synchronising...",
                FontSize = 30,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = Microsoft.Maui.TextAlignment.Center
            };
            var brd = new Border
            {
                Padding = 10,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Content = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    Children =
                    {
                        processing,
                        lbl
                    }
                }
            };
            // The returned view is only this scroll view. The background task below updates the
            // indicator and label inside it as the sync moves on.
            ScrollView all = new ScrollView
            {
                Content = brd
            };
            Task.Run(async () =>
            {
                try
                {
                    // IsSyncing is the guard that SyncPage checks to refuse a second sync while
                    // one is running, so every exit path, the catch block below included, clears it.
                    IsSyncing = true;
                    // Called from the background thread before any network work, with the sync
                    // icon path and true.
                    processing.showprocessing(AppGlobal.GetAppIconPath("synchronize.png"), true);
                    // The end mark is taken in UTC before any network call and is saved only after
                    // a full success. It becomes the next start point, so pages changed while this
                    // sync is running fall after it and are picked up by the next sync.
                    DateTime syncUpTo = DateTime.Now.ToUniversalTime();
                    AppDatabase db = new AppDatabase();
                    ClientLorraRo client = new ClientLorraRo();
                    List<string> data = new List<string>();
                    var lastSyncedUpTo = await db.GetLastSyncedDay();
                    // A fixed early default start date, used when no sync has been recorded, so
                    // the first sync compares every page changed since that date.
                    DateTime syncfrom = new DateTime(2001, 1, 1, 0, 0, 0);
                    if (lastSyncedUpTo != null && lastSyncedUpTo.HasValue)
                    {
                        syncfrom = lastSyncedUpTo.Value;
                    }
                    // The request holds the stored user id, still encrypted, and the start date in
                    // the server's date format.
                    data.Add(await db.GetUserID());
                    data.Add(AppGlobal.GetServerDateFormat(syncfrom));
                    // The first entry's value is the status. Every later entry maps a page id
                    // (key) to that page's server modified time (value), which the merge below
                    // parses with Convert.ToDateTime.
                    Dictionary<string, string> serverpagelist = await client.GetModifiedPagesList(data);
                    // One server switch and retry is made unless the status is "1" or "-14", the
                    // two statuses the code below handles as non-errors.
                    if (serverpagelist.ElementAt(0).Value != "1" && serverpagelist.ElementAt(0).Value != "-14")
                    {
                        if (await client.ChangeToNextAvailableServiceServer())
                        {
                            serverpagelist = await client.GetModifiedPagesList(data);
                        }
                    }
                    List<string> synctoserver = new List<string>();
                    List<string> syncfromserver = new List<string>();
                    // Local pages modified since the same start date. When this is null, every
                    // listed server page is downloaded and nothing is uploaded.
                    List<Models.NoteBookPage> localmodifiedlist = await MyGlobal.MyDatabase.GetModifiedPagesList(syncfrom);
                    //Creating Local Sync list
                    if (serverpagelist[serverpagelist.ElementAt(0).Key] == "1" && serverpagelist.Count() >= 2)
                    {
                        // With status "1" and at least one page entry, each server page is
                        // downloaded when there is no local list to compare against.
                        if (localmodifiedlist == null)
                        {
                            for (int i = 1; i < serverpagelist.Count(); i++)
                            {
                                syncfromserver.Add(serverpagelist.ElementAt(i).Key);
                            }
                        }
                        else
                        {
                            // Merge by id. For example, server {A at 10:00, B at 09:00} against
                            // local {A at 11:00, C at 08:00}: A is uploaded because the local copy
                            // is newer, B is downloaded because it has no local match, and C is
                            // left in the local list and uploaded by the loop after the merge.
                            bool foundLocally = false;
                            for (int i = 1; i < serverpagelist.Count(); i++)
                            {
                                // Reset for each server page, so an unmatched server id is
                                // downloaded even when an earlier id matched.
                                foundLocally = false;
                                for (int j = 0; j < localmodifiedlist.Count(); j++)
                                {
                                    if (localmodifiedlist[j].Id == serverpagelist.ElementAt(i).Key)
                                    {
                                        foundLocally = true;
                                        if (localmodifiedlist[j].ModifiedTime > Convert.ToDateTime(serverpagelist[serverpagelist.ElementAt(i).Key]))
                                        {
                                            synctoserver.Add(serverpagelist.ElementAt(i).Key);
                                            // The matched local entry is removed and the inner
                                            // loop stops at once, so the removal never shifts an
                                            // index that is still being iterated. Equal times
                                            // remove the entry and transfer nothing.
                                            localmodifiedlist.RemoveAt(j);
                                            break;
                                        }
                                        else if (localmodifiedlist[j].ModifiedTime < Convert.ToDateTime(serverpagelist[serverpagelist.ElementAt(i).Key]))
                                        {
                                            syncfromserver.Add(serverpagelist.ElementAt(i).Key);
                                            localmodifiedlist.RemoveAt(j);
                                            break;
                                        }
                                        else
                                        {
                                            localmodifiedlist.RemoveAt(j);
                                            break;
                                        }
                                    }
                                }
                                if (!foundLocally)
                                {
                                    syncfromserver.Add(serverpagelist.ElementAt(i).Key);
                                }
                            }
                            // Local pages not matched by any server id are all uploaded.
                            for (int i = 0; i < localmodifiedlist.Count(); i++)
                            {
                                synctoserver.Add(localmodifiedlist[i].Id);
                            }
                        }
                    }
                    else if (serverpagelist[serverpagelist.ElementAt(0).Key] == "-14")
                    {
                        // With status "-14" nothing is downloaded, and every local page modified
                        // since the start date is uploaded.
                        if (localmodifiedlist != null)
                        {
                            for (int i = 0; i < localmodifiedlist.Count(); i++)
                            {
                                synctoserver.Add(localmodifiedlist[i].Id);
                            }
                        }
                    }
                    else
                    {
                        // Any other status shows the code, clears IsSyncing and restores the
                        // previous view. The last-sync times are not updated, so the next sync
                        // covers the same range again.
                        AppGlobal.DisplayAlert("Synchronisation Error!", new Label
                        {
                            Margin = 5,
                            Text = "Synchronisation unsuccessful with error code : " + serverpagelist.ElementAt(0).Value,
                            FontSize = 18
                        }, LorraRoTheme.Gray, "OK", "");
                        IsSyncing = false;
                        MainThread.InvokeOnMainThreadAsync(() =>
                        {
                            processing.IsAnimationPlaying = false;
                            FlyoutContentTemplate = new DataTemplate(() =>
                            {
                                if (isAccountOptionsShown)
                                {
                                    return LoggedOptions();
                                }
                                else
                                {
                                    return SyncPage();
                                }
                            });
                        });
                        return;
                    }
                    // Starts as "1" so that an empty upload list passes the failure check below.
                    string result = "1";
                    foreach (string id in synctoserver)
                    {
                        // Each page is reloaded from the local database by id, so the upload sends
                        // its current stored state, not the version seen during the merge.
                        var page = await MyGlobal.MyDatabase.GetNoteBookPage(id);
                        // The upload sends 13 positions: user id, page id, title, contents, "1" or
                        // "0" for deleted, created time, modified time, page number, TARGETDT,
                        // FINALDT, REMTYPE, theme, and BACKIMAGE as an empty string when it is
                        // null or empty.
                        data = new List<string>
                        {
                            await db.GetUserID(),
                            page.Id,
                            page.PageTitle,
                            page.PageContents,
                            page.IsDeleted?"1":"0",
                            AppGlobal.GetServerDateFormat(page.CreatedTime),
                            AppGlobal.GetServerDateFormat(page.ModifiedTime),
                            page.PageNO.ToString(),
                            AppGlobal.GetServerDateFormat(page.TARGETDT),
                            AppGlobal.GetServerDateFormat(page.FINALDT),
                            page.REMTYPE.ToString(),
                            page.PageTheme.ToString(),
                            string.IsNullOrEmpty(page.BACKIMAGE)?"":page.BACKIMAGE
                        };
                        result = await client.SyncPageToServer(data);
                        // The first failed upload stops the loop, so later pages are not uploaded
                        // and the download phase below is skipped.
                        if (result != "1")
                        {
                            break;
                        }
                    }
                    // After a failed upload the error code is shown and the previous view is
                    // restored. The last-sync time stays unchanged, so the same pages are compared
                    // again next time.
                    if (result != "1")
                    {
                        AppGlobal.DisplayAlert("Synchronisation Error!", new Label
                        {
                            Margin = 5,
                            Text = "Error occurred while synchronisation. \nError code : " + result,
                            FontSize = 18
                        }, LorraRoTheme.Gray, "OK", "");
                        IsSyncing = false;
                        MainThread.InvokeOnMainThreadAsync(() =>
                        {
                            processing.IsAnimationPlaying = false;
                            FlyoutContentTemplate = new DataTemplate(() =>
                            {
                                if (isAccountOptionsShown)
                                {
                                    return LoggedOptions();
                                }
                                else
                                {
                                    return SyncPage();
                                }
                            });
                        });
                        return;
                    }
                    // Downloads run only after every upload has succeeded, one page at a time, and
                    // stop at the first failure.
                    foreach (string pageid in syncfromserver)
                    {
                        data = new List<string>
                        {
                           pageid,
                            await db.GetUserID()
                        };
                        // A "-11" reply triggers one retry on the next service server. A null
                        // reply fails the sync with code 0.
                        List<string> res = await client.GetPageforSync(data);
                        if (res != null && res[0] == "-11")
                        {
                            if (await client.ChangeToNextAvailableServiceServer())
                            {
                                res = await client.GetPageforSync(data);
                            }
                        }
                        // A null reply sets the result to "0". A non-"1" status is passed on as
                        // the error code.
                        if (res != null)
                        {
                            if (res[0] == "1")
                            {
                                // Builds the local page from the positional reply. Positions
                                // beyond the reply's length, or empty values, leave the field at
                                // its default. For example, a five-item reply sets only title,
                                // contents, created time and modified time.
                                var serverpage = new Models.NoteBookPage();
                                serverpage.Id = pageid;
                                if (res.Count() >= 2)
                                {
                                    serverpage.PageTitle = res[1];
                                }
                                if (res.Count() >= 3)
                                {
                                    serverpage.PageContents = res[2];
                                }
                                if (res.Count() >= 4 && !string.IsNullOrEmpty(res[3]))
                                {
                                    serverpage.CreatedTime = Convert.ToDateTime(res[3]);
                                }
                                if (res.Count() >= 5 && !string.IsNullOrEmpty(res[4]))
                                {
                                    serverpage.ModifiedTime = Convert.ToDateTime(res[4]);
                                }
                                if (res.Count() >= 6 && !string.IsNullOrEmpty(res[5]))
                                {
                                    // Only "1" marks the page as deleted. A non-numeric value
                                    // makes Convert throw, which ends the sync through the outer
                                    // catch.
                                    serverpage.IsDeleted = Convert.ToInt16(res[5]) == 1;
                                }
                                if (res.Count() >= 7 && !string.IsNullOrEmpty(res[6]))
                                {
                                    serverpage.PageNO = Convert.ToInt32(res[6]);
                                }
                                if (res.Count() >= 8 && !string.IsNullOrEmpty(res[7]))
                                {
                                    serverpage.TARGETDT = Convert.ToDateTime(res[7]);
                                }
                                if (res.Count() >= 9 && !string.IsNullOrEmpty(res[8]))
                                {
                                    serverpage.FINALDT = Convert.ToDateTime(res[8]);
                                }
                                if (res.Count() >= 10 && !string.IsNullOrEmpty(res[9]))
                                {
                                    serverpage.REMTYPE = Convert.ToInt32(res[9]);
                                }
                                if (res.Count() >= 11 && !string.IsNullOrEmpty(res[10]))
                                {
                                    serverpage.PageTheme = Convert.ToInt32(res[10]);
                                }
                                if (res.Count() >= 12 && !string.IsNullOrEmpty(res[11]))
                                {
                                    serverpage.BACKIMAGE = res[11];
                                }
                                // The local write's boolean result becomes "1" or "0", so a failed
                                // write stops the loop like a server error.
                                if (!await MyGlobal.MyDatabase.SyncPageToLocal(serverpage))
                                {
                                    result = "0";
                                }
                                else
                                {
                                    result = "1";
                                }
                            }
                            else
                            {
                                result = res[0];
                            }
                        }
                        else
                        {
                            result = "0";
                        }
                        if (result != "1")
                        {
                            break;
                        }
                    }
                    // After a failed download the label shows a red failure message for one second
                    // before the previous view returns. Pages saved before the failure stay saved,
                    // but the last-sync time is not moved forward.
                    if (result != "1")
                    {
                        AppGlobal.DisplayAlert("Synchronisation Error!", new Label
                        {
                            Margin = 5,
                            Text = "Error occurred while synchronisation. Please retry after sometime. \nError code : " + result,
                            FontSize = 18
                        }, LorraRoTheme.Gray, "OK", "");
                        IsSyncing = false;
                        MainThread.InvokeOnMainThreadAsync(() =>
                        {
                            processing.IsAnimationPlaying = false;
                            lbl.Text = "Sync process failed";
                            lbl.TextColor = Colors.Red;
                            lbl.FontSize = 18;
                        });
                        await Task.Delay(1000);
                        MainThread.InvokeOnMainThreadAsync(() =>
                        {
                            FlyoutContentTemplate = new DataTemplate(() =>
                            {
                                if (isAccountOptionsShown)
                                {
                                    return LoggedOptions();
                                }
                                else
                                {
                                    return SyncPage();
                                }
                            });
                        });
                        return;
                    }
                    // Only after both phases succeed are both stored times set to the mark taken
                    // at the start: the last synced day is the start point of the next sync, and
                    // the last synced on time is what the Sync Info popup shows.
                    IsSyncing = false;
                    await db.UpdateLastSyncedDay(syncUpTo);
                    await db.UpdateLastSyncedOn(syncUpTo);
                    MainThread.InvokeOnMainThreadAsync(() =>
                    {
                        processing.IsAnimationPlaying = false;
                        lbl.Text = "Sync completed successfully";
                        lbl.TextColor = Colors.Green;
                        lbl.FontSize = 18;
                        try
                        {
                            // The main page list is refreshed only while the flyout is open. The
                            // cast sits inside a try, so a current page of another type is
                            // silently ignored.
                            if (FlyoutIsPresented)
                            {
                                ((AppMainPage)this.CurrentPage).RetrievePageItems();
                            }
                        }
                        catch { }
                    });
                    // The green success message stays visible for one second before the flyout
                    // changes back.
                    await Task.Delay(1000);
                    MainThread.InvokeOnMainThreadAsync(() =>
                    {
                        FlyoutContentTemplate = new DataTemplate(() =>
                        {
                            if (isAccountOptionsShown)
                            {
                                return LoggedOptions();
                            }
                            else
                            {
                                return SyncPage();
                            }
                        });
                    });
                    IsSyncing = false;
                    MainThread.InvokeOnMainThreadAsync(() =>
                    {
                        processing.IsAnimationPlaying = false;
                        FlyoutContentTemplate = new DataTemplate(() =>
                        {
                            if (isAccountOptionsShown)
                            {
                                return LoggedOptions();
                            }
                            else
                            {
                                return SyncPage();
                            }
                        });
                    });
                }
                catch (Exception ex)
                {
                    // Any exception shows its full text, clears IsSyncing and restores the
                    // previous view. The last-sync times stay as they were.
                    AppGlobal.DisplayAlert("Error", ex.ToString(), "Ok", "", AppPathType.Icons, LorraRoTheme.Orange);
                    IsSyncing = false;
                    MainThread.InvokeOnMainThreadAsync(() =>
                    {
                        processing.IsAnimationPlaying = false;
                        FlyoutContentTemplate = new DataTemplate(() =>
                        {
                            if (isAccountOptionsShown)
                            {
                                return LoggedOptions();
                            }
                            else
                            {
                                return SyncPage();
                            }
                        });
                    });
                }
            });
            // Returned before the background task has done anything, so the caller shows the
            // progress view at once.
            return all;
        }
        /// <summary>
        /// Builds the account options list. Each button opens its own popup or view, and the
        /// profile image handler is a local function declared after the return statement.
        /// </summary>
        View LoggedOptions()
        {
            StackLayout sl = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
            };
            // The button takes the header image's current Source as its icon, so it shows the same
            // avatar. The remove and upload actions later update both images together.
            LorraRoButton changeprofileimage = new LorraRoButton
            {
                Text = "Change Profile Image",
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                ImageSource = profileimage.Source,
                Margin = new Thickness(10, 0, 10, 10),
            };
            changeprofileimage.Clicked += changeprofileimage_Clicked;
            var changepasswordbutton = new LorraRoButton
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Text = "Change Password",
                ImageSource = ImageSource.FromFile(AppGlobal.GetAppIconPath("shortlogo.png")),
                Margin = new Thickness(10, 0, 10, 10),
            };
            // A two-stage popup that reuses the same entry. nextButton.Text holds the stage: while
            // it is "Next", the typed text must match the stored password; after that it reads
            // "Set PassWord", the check is skipped, and the entry takes the new password.
            changepasswordbutton.Clicked += async (s, e) =>
            {
                AppDatabase db = new AppDatabase();
                LorraRoPopUp alert = null;
                StackLayout layout = new StackLayout
                {
                    Padding = 5,
                    BackgroundColor = Colors.AliceBlue
                };
                Image logo = new Image
                {
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    HeightRequest = 100
                };
                logo.Source = ImageSource.FromFile(AppGlobal.GetAppIconPath("shortlogo.png"));
                layout.Children.Add(logo);
                Label enterpass1 = new Label
                {
                    Text = "Enter PassWord",
                    FontSize = 18,
                    Margin = new Thickness(0, 10, 0, 0),
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                };
                LorraRoEntry password = new LorraRoEntry
                {
                    WidthRequest = 250,
                    ImageSource = AppGlobal.GetAppIconPath("key2.png"),
                    Ispassword = true,
                    MaxLength = 20
                };
                layout.Children.Add(enterpass1);
                layout.Children.Add(password);
                Label enterpass2 = new Label
                {
                    IsVisible = false,
                    Text = "RE-Enter new PassWord",
                    FontSize = 18,
                    Margin = new Thickness(0, 10, 0, 0),
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                };
                LorraRoEntry password2 = new LorraRoEntry
                {
                    IsVisible = false,
                    WidthRequest = 250,
                    ImageSource = AppGlobal.GetAppIconPath("key2.png"),
                    Ispassword = true,
                    MaxLength = 20
                };
                layout.Children.Add(enterpass2);
                layout.Children.Add(password2);
                LorraRoButton nextButton = new LorraRoButton
                {
                    Margin = 20,
                    Text = "Next",
                    ImageSource = AppGlobal.GetAppInternalDataPath(AppPathType.Icons, "forward.png"),
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                };
                layout.Children.Add(nextButton);
                nextButton.Clicked += async (ss, ee) =>
                {
                    // In the first stage an empty entry only raises an alert. Empty input in the
                    // second stage is caught by the checks further down.
                    if (string.IsNullOrEmpty(password.Text) && nextButton.Text == "Next")
                    {
                        AppGlobal.DisplayAlert("PassWord Required", new Label
                        {
                            Margin = 5,
                            Text = "Enter your existing password.",
                            FontSize = 18
                        }, LorraRoTheme.Gray, "OK", "");
                    }
                    else
                    {
                        string currentpassword = password.Text;
                        string existingpassword = await db.GetUserLorraRoPassword();
                        // Compares the typed text with the decrypted stored password. The second
                        // condition lets the "Set PassWord" stage through without repeating that
                        // comparison.
                        if (currentpassword == TextEncryption.Decrypt(existingpassword, AppGlobal.GetPassword) || nextButton.Text != "Next")
                        {
                            if (nextButton.Text == "Set PassWord")
                            {
                                if (string.IsNullOrEmpty(password.Text))
                                {
                                    AppGlobal.DisplayAlert("Account PassWord", "Please enter your PassWord", "Close", "close.png", AppPathType.Icons, LorraRoTheme.Gray);
                                    password.Focus();
                                    return;
                                }
                                // The new password must be 6 to 20 characters long: 6 is checked
                                // here, and 20 comes from the entry's MaxLength.
                                if (password.Text.Length < 6)
                                {
                                    AppGlobal.DisplayAlert("Account PassWord", "Minimum 6 character password is required", "Close", "close.png", AppPathType.Icons, LorraRoTheme.Gray);
                                    password.Focus();
                                    return;
                                }
                                if (password.Text != password2.Text)
                                {
                                    AppGlobal.DisplayAlert("PassWord mis-matched", "Please re-enter your PassWord", "Close", "close.png", AppPathType.Icons, LorraRoTheme.Gray);
                                    password2.Focus();
                                    return;
                                }
                                ClientLorraRo client = new ClientLorraRo();
                                // Sends the user id, the stored encrypted old password and the new
                                // password encrypted the same way.
                                var data = new List<string>
                                {
                                    await db.GetUserID(),
                                    await db.GetUserLorraRoPassword(),
                                    TextEncryption.Encrypt(password.Text, AppGlobal.GetPassword)
                                };
                                string result = await client.ChangePassWord(data);
                                if (result == "1")
                                {
                                    // The local copy is replaced only after the server accepts the
                                    // change, so the next automatic login uses the new password.
                                    await db.SaveUserLorraRoPassword(TextEncryption.Encrypt(password.Text, AppGlobal.GetPassword));
                                    // alert is assigned only once DisplayAlert below returns. This
                                    // handler can run only after the user presses the button in
                                    // the open popup, by which time the variable is set.
                                    alert.ClosePopUp();
                                }
                                else
                                {
                                    AppGlobal.DisplayAlert("Process Failed!", "Error Code : " + result, "Close", "close.png", AppPathType.Icons, LorraRoTheme.Gray);
                                }
                            }
                            else
                            {
                                // Switches to the second stage: the entry is cleared for the new
                                // password, the confirmation field appears, and the new button
                                // text marks the stage.
                                enterpass1.Text = "Enter new PassWord";
                                password.Text = "";
                                nextButton.Text = "Set PassWord";
                                enterpass2.IsVisible = true;
                                password2.IsVisible = true;
                                nextButton.ImageSource = ImageSource.FromFile(AppGlobal.GetAppIconPath("shortlogo.png"));
                            }
                        }
                        else
                        {
                            AppGlobal.DisplayAlert("InCorrect PassWord", new Label
                            {
                                Margin = 5,
                                Text = "Enter your existing password to change new password.",
                                FontSize = 18
                            }, LorraRoTheme.Gray, "OK", "");
                        }
                    }
                };
                // The popup shows the layout built above. The returned popup object is kept so the
                // handler can close it after a successful change.
                alert = await AppGlobal.DisplayAlert("Change Password", layout, default(LorraRoTheme), "", "", "", "", "", "", false, null, true);
                password.Focus();
            };
            var syncnow = new LorraRoButton
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Text = "Sync Now",
                ImageSource = ImageSource.FromFile(AppGlobal.GetAppIconPath("synchronize.png")),
                Margin = new Thickness(10, 0, 10, 10),
            };
            // Opens SyncNow directly without checking IsSyncing.
            syncnow.Clicked += (s, e) =>
            {
                FlyoutContentTemplate = new DataTemplate(() =>
                {
                    return SyncNow();
                });
            };
            var syncoptions = new LorraRoButton
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Text = "Sync Options",
                ImageSource = ImageSource.FromFile(AppGlobal.GetAppIconPath("synchronize2.png")),
                Margin = new Thickness(10, 0, 10, 10),
            };
            // Shows a checkbox preset from the stored auto-sync option. The option is written back
            // only when the popup reports Yes.
            syncoptions.Clicked += async (s, e) =>
            {
                StackLayout sl = new StackLayout()
                {
                    Orientation = StackOrientation.Horizontal,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                CheckBox cb = new CheckBox { IsChecked = await MyGlobal.MyDatabase.IsAutoSyncEnabled(), VerticalOptions = LayoutOptions.CenterAndExpand };
                Label lbl = new Label() { FontSize = 18, Text = "Auto Synchronisation", VerticalTextAlignment = Microsoft.Maui.TextAlignment.Center, VerticalOptions = LayoutOptions.CenterAndExpand };
                sl.Children.Add(cb);
                sl.Children.Add(lbl);
                AppGlobal.DisplayAlert("Synchronisation", sl, LorraRo.LorraRoTheme.Orange,
                    "Ok", "ok.png", "Cancel", "cancel.png", "", "", true, async (res) =>
                    {
                        if (res == (int)PopupResponseType.Yes)
                        {
                            await MyGlobal.MyDatabase.SetAutoSyncOption(cb.IsChecked);
                        }
                    }, true);
            };
            var syncinfo = new LorraRoButton
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Text = "Sync Info",
                Margin = new Thickness(10, 0, 10, 10),
                ImageSource = ImageSource.FromFile(AppGlobal.GetAppIconPath("history.png"))
            };
            // The stored time is the UTC mark recorded by SyncNow, so it is converted to local
            // time for display. When nothing has been stored yet, a fixed message is shown
            // instead.
            syncinfo.Clicked += async (s, e) =>
            {
                var lastsync = await new AppDatabase().GetLastSyncedOn();

                if (lastsync != null && lastsync.HasValue)
                {
                    AppGlobal.DisplayAlert("Last Sync Info", "Last synchronised on " + lastsync.Value.ToLocalTime().ToString(), "Ok", "", AppPathType.Icons, LorraRoTheme.Orange);
                }
                else
                {
                    AppGlobal.DisplayAlert("Last Sync Info", "NO SYNC DATA AVAILABLE.", "Ok", "", AppPathType.Icons, LorraRoTheme.Orange);
                }
            };
            var appsetting = new LorraRoButton
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Text = "Set App PIN/PassWord",
                ImageSource = ImageSource.FromFile(AppGlobal.GetAppIconPath("key2.png")),
                Margin = new Thickness(10, 0, 10, 10),
            };
            // Asks for the account password. When it matches the stored one, both the app PIN and
            // the app password are cleared and the main page is replaced by the settings page,
            // where new ones can be set.
            appsetting.Clicked += async (s, e) =>
            {
                AppDatabase db = new AppDatabase();
                LorraRoPopUp alert = null;
                StackLayout layout = new StackLayout
                {
                    Padding = 5,
                    BackgroundColor = Colors.AliceBlue
                };
                Image logo = new Image
                {
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    HeightRequest = 100
                };
                logo.Source = ImageSource.FromFile(AppGlobal.GetAppIconPath("shortlogo.png"));
                layout.Children.Add(logo);
                Label registeredemail = new Label
                {
                    Text = "Registered email address",
                    FontSize = 18,
                    Margin = new Thickness(0, 10, 0, 0),
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                };
                Label useremail = new Label
                {
                    Text = "",
                    FontSize = 18,
                    Margin = new Thickness(0, 0, 0, 0),
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                };
                // The stored email is encrypted and is decrypted only to show which account the
                // password belongs to.
                useremail.Text = TextEncryption.Decrypt(await db.GetUserEmailAddress(), AppGlobal.GetPassword);
                layout.Children.Add(registeredemail);
                layout.Children.Add(useremail);
                Label enterpass = new Label
                {
                    Text = "Enter Account PassWord",
                    FontSize = 18,
                    Margin = new Thickness(0, 10, 0, 0),
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                };
                LorraRoEntry password = new LorraRoEntry
                {
                    WidthRequest = 250,
                    ImageSource = AppGlobal.GetAppIconPath("key2.png"),
                    Ispassword = true,
                    MaxLength = 20
                };
                layout.Children.Add(enterpass);
                layout.Children.Add(password);
                LorraRoButton nextButton = new LorraRoButton
                {
                    Margin = 20,
                    Text = "Next",
                    ImageSource = AppGlobal.GetAppInternalDataPath(AppPathType.Icons, "forward.png"),
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                };
                layout.Children.Add(nextButton);
                nextButton.Clicked += async (ss, ee) =>
                {
                    if (string.IsNullOrEmpty(password.Text) && nextButton.Text == "Next")
                    {
                        AppGlobal.DisplayAlert("PassWord Required", new Label
                        {
                            Margin = 5,
                            Text = "Enter your account password.",
                            FontSize = 18
                        }, LorraRoTheme.Gray, "OK", "");
                    }
                    else
                    {
                        string currentpassword = password.Text;
                        string existingpassword = await db.GetUserLorraRoPassword();
                        if (currentpassword == TextEncryption.Decrypt(existingpassword, AppGlobal.GetPassword) || nextButton.Text != "Next")
                        {
                            alert.ClosePopUp();
                            // Both app credentials are cleared before the settings page opens, so
                            // the app is left with no PIN and no password set.
                            await db.SetAppPIN("");
                            await db.SetAppPassword("");
                            Application.Current.MainPage = new Settings();
                        }
                        else
                        {
                            AppGlobal.DisplayAlert("InCorrect PassWord", new Label
                            {
                                Margin = 5,
                                Text = "Enter your account password to set new App PIN / Password.",
                                FontSize = 18
                            }, LorraRoTheme.Gray, "OK", "");
                        }
                    }
                };
                alert = await AppGlobal.DisplayAlert("Set New Pin / Password", layout, default(LorraRoTheme), "", "", "", "", "", "", false, null, true);
                password.Focus();
            };
            var logoff = new LorraRoButton
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Text = "Log Off",
                ImageSource = ImageSource.FromFile(AppGlobal.GetAppIconPath("signout.png")),
                Margin = new Thickness(10, 0, 10, 10),
            };
            // Clears only the stored password and keeps the email, so the link form comes back
            // prefilled and locked, and the next launch skips the automatic login. It also puts
            // back the default header and resets the two flags.
            logoff.Clicked += async (s, e) =>
            {
                AppDatabase db = new AppDatabase();
                string email = await db.GetUserEmailAddress();
                await db.SaveUserLorraRoPassword("");
                FlyoutContentTemplate = new DataTemplate(() =>
                {
                    return LinkAccount(TextEncryption.Decrypt(email, AppGlobal.GetPassword));
                });
                userNameLabel.Text = "LorraRo Account";
                profileimage.Source = ImageSource.FromFile(AppGlobal.GetAppIconPath("shortlogo.png"));
                MyGlobal.IsLorraRoAccountLogged = false;
                isAccountOptionsShown = false;
            };
            sl.Children.Add(new Label
            {
                FontAttributes = FontAttributes.Bold,
                Text = "ACCOUNT OPTIONS",
                FontSize = 18,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Margin = 20
            });
            sl.Children.Add(new Label
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Text = "Change your account profile image",
                FontSize = 18,
                Margin = new Thickness(10, 0, 0, 0),
            });
            sl.Children.Add(changeprofileimage);
            sl.Children.Add(new Label
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Text = "Change your account password",
                FontSize = 18,
                Margin = new Thickness(10, 0, 0, 0),
            });
            sl.Children.Add(changepasswordbutton);
            sl.Children.Add(new Label
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Text = "Synchronise Now",
                FontSize = 18,
                Margin = new Thickness(10, 0, 0, 0),
            });
            sl.Children.Add(syncnow);
            sl.Children.Add(new Label
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Text = "Synchronisation Options",
                FontSize = 18,
                Margin = new Thickness(10, 0, 0, 0),
            });
            sl.Children.Add(syncoptions);
            sl.Children.Add(new Label
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Text = "Last synchronisation details",
                FontSize = 18,
                Margin = new Thickness(10, 0, 0, 0),
            });
            sl.Children.Add(syncinfo);
            sl.Children.Add(new Label
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Text = "Set New App PIN / PassWord",
                FontSize = 18,
                Margin = new Thickness(10, 0, 0, 0),
            });
            sl.Children.Add(appsetting);
            sl.Children.Add(new Label
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Text = "Account Log Off ",
                FontSize = 18,
                Margin = new Thickness(10, 0, 0, 0),
            });
            sl.Children.Add(logoff);
            return new ScrollView
            {
                Content = sl
            };

            // Local function declared after the return; it is reachable because Clicked was
            // subscribed at the top of the method. It shows a popup with capture, load and, when a
            // local image exists, remove options.
            async void changeprofileimage_Clicked(object s, TappedEventArgs e)
            {
                try
                {
                    LorraRoPopUp alert = null;
                    AppDatabase db = new AppDatabase();
                    string id = await db.GetUserID();
                    if (string.IsNullOrEmpty(id))
                    {
                        AppGlobal.DisplayAlert("Error Occurred!", new Label
                        {
                            Margin = 5,
                            Text = "Insufficient parameters for execution. Please relogin your account and try again.",
                            FontSize = 18
                        }, LorraRoTheme.Gray, "OK", "");
                        return;
                    }
                    // The decrypted user id is the file name stem, the same name the login paths
                    // use for the downloaded picture, so all of them refer to one file in the
                    // System folder.
                    id = TextEncryption.Decrypt(id, AppGlobal.GetPassword);
                    string path = AppGlobal.GetAppInternalDataPath(AppPathType.System, id + ".jpg");
                    var capture = new LorraRoButton
                    {
                        Margin = 10,
                        Text = "Capture Image",
                        ImageSource = AppGlobal.GetAppIconPath("camera.png"),
                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                    };
                    // Each option first closes the popup. On Android, storage write and then
                    // camera permission are requested if not already granted, and a refusal ends
                    // the action without a message.
                    capture.Clicked += async (ss, ee) =>
                    {
                        alert.ClosePopUp();
                        if (DeviceInfo.Platform == DevicePlatform.Android)
                        {
                            PermissionStatus status = await Permissions.CheckStatusAsync<Permissions.StorageWrite>();
                            if (status != PermissionStatus.Granted)
                            {
                                status = await Permissions.RequestAsync<Permissions.StorageWrite>();
                            }
                            if (status != PermissionStatus.Granted)
                            {
                                return;
                            }
                            status = await Permissions.CheckStatusAsync<Permissions.Camera>();
                            if (status != PermissionStatus.Granted)
                            {
                                status = await Permissions.RequestAsync<Permissions.Camera>();
                            }
                            if (status != PermissionStatus.Granted)
                            {
                                return;
                            }
                        }
                        // Capture runs only when the device supports it. Otherwise the popup has
                        // already closed and nothing else happens.
                        if (MediaPicker.Default.IsCaptureSupported)
                        {
                            FileResult photo = await MediaPicker.Default.CapturePhotoAsync();
                            await UpdateProfileImage(photo);
                        }
                    };
                    var load = new LorraRoButton
                    {
                        Margin = 10,
                        Text = "Load Image",
                        ImageSource = AppGlobal.GetAppIconPath("localbrowse.png"),
                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                    };
                    load.Clicked += async (ss, ee) =>
                    {
                        alert.ClosePopUp();
                        if (DeviceInfo.Platform == DevicePlatform.Android)
                        {
                            PermissionStatus status = await Permissions.CheckStatusAsync<Permissions.StorageWrite>();
                            if (status != PermissionStatus.Granted)
                            {
                                status = await Permissions.RequestAsync<Permissions.StorageWrite>();
                            }
                            if (status != PermissionStatus.Granted)
                            {
                                return;
                            }
                        }
                        // A cancelled pick gives a null result, which UpdateProfileImage ignores.
                        FileResult photo = await MediaPicker.Default.PickPhotoAsync();
                        await UpdateProfileImage(photo);
                    };
                    var remove = new LorraRoButton
                    {
                        Margin = 10,
                        Text = "Remove Image",
                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                    };
                    // Removal needs a connection. The local file is deleted and the gender icon
                    // shown only after the server reports "1" for deleting the file named by the
                    // user id.
                    remove.Clicked += async (ss, ee) =>
                    {
                        alert.ClosePopUp();
                        if (!AppGlobal.IsInternetAvailable)
                        {
                            AppGlobal.DisplayAlert("Internet Connectivity", new Label
                            {
                                Margin = 5,
                                Text = "There is no internet connectivity to perform the task.",
                                FontSize = 18
                            }, LorraRoTheme.Orange, "OK", "");
                            return;
                        }
                        if (await new ClientLorraRo().DeleteServerFileAsync(id) == "1")
                        {
                            File.Delete(path);
                            if (await db.IsMale())
                            {
                                profileimage.Source = ImageSource.FromFile(AppGlobal.GetAppIconPath("maleuser.png"));
                                changeprofileimage.ImageSource = ImageSource.FromFile(AppGlobal.GetAppIconPath("maleuser.png"));
                            }
                            else
                            {
                                profileimage.Source = ImageSource.FromFile(AppGlobal.GetAppIconPath("femaleuser.png"));
                                changeprofileimage.ImageSource = ImageSource.FromFile(AppGlobal.GetAppIconPath("femaleuser.png"));
                            }
                        }
                    };
                    StackLayout layout = new StackLayout
                    {
                        Padding = 10
                    };
                    layout.Children.Add(capture);
                    layout.Children.Add(load);
                    // Remove is offered only when the local picture exists, and the button shows
                    // the header's current image as its icon.
                    if (File.Exists(path))
                    {
                        remove.ImageSource = profileimage.Source;
                        layout.Children.Add(remove);
                    }
                    // Shows the options popup and keeps the returned popup object, which each
                    // option uses to close it.
                    alert = await AppGlobal.DisplayAlert("Select Option", layout, LorraRoTheme.Orange, "", "", "", "", "", "", false, null, true);

                    // Copies the chosen photo to the permanent path, resizes it so that its longer
                    // side is 400 and the other side keeps the ratio, and uploads it when a
                    // connection is available. With floating-point dimensions of 1200 by 800, w
                    // becomes 400 and h becomes 266 after truncation.
                    async Task UpdateProfileImage(FileResult photo)
                    {
                        if (photo == null || string.IsNullOrEmpty(id))
                        {
                            return;
                        }
                        // Any existing file is deleted first, so the copy does not write over old
                        // bytes.
                        if (File.Exists(path))
                        {
                            File.Delete(path);
                        }
                        int w = 0;
                        int h = 0;
                        try
                        {
                            FileStream localFileStream = File.OpenWrite(path);
                            Stream stream = File.OpenRead(photo.FullPath);
                            stream.CopyTo(localFileStream);
                            stream.Flush();
                            localFileStream.Flush();
                            stream.Close();
                            localFileStream.Close();
                            byte[] imagedata = File.ReadAllBytes(path);
                            var size = await AppGlobal.GraphicsServices.GetImageSizeAsync(imagedata);
                            if (size.Width > size.Height)
                            {
                                w = 400;
                                h = (int)(400f * (float)(size.Height / size.Width));
                            }
                            else
                            {
                                w = (int)(400f * (float)(size.Width / size.Height));
                                h = 400;
                            }
                            // The original bytes are already in memory, so the file is deleted and
                            // rewritten as a JPEG at quality 100 with the computed size.
                            File.Delete(path);
                            await AppGlobal.GraphicsServices.SaveImageAsync(imagedata, path, LorraRo.ImageFormat.JPEG, w, h, 100);
                        }
                        catch (Exception ex)
                        {
                            AppGlobal.DisplayAlert("Errrr", ex.ToString(), "Ok", "", AppPathType.Icons, LorraRoTheme.Orange);
                        }
                        // Without a connection the resized picture is kept locally but not
                        // uploaded, and the header keeps its previous image.
                        if (!AppGlobal.IsInternetAvailable)
                        {
                            AppGlobal.DisplayAlert("Internet Connectivity", new Label
                            {
                                Margin = 5,
                                Text = "There is no internet connectivity to perform the task.",
                                FontSize = 18
                            }, LorraRoTheme.Orange, "OK", "");
                            return;
                        }
                        // The upload counts as successful when the reply has more than two items.
                        // Otherwise result[0] is shown as the error code.
                        List<string> result = await AppGlobal.UploadProfileImage(path, true);
                        if (result.Count() > 2)
                        {
                            string temppath = AppGlobal.GetAppInternalDataPath(AppPathType.TEMP, AppGlobal.GetUniqueID() + ".jpg");
                            // A second resized copy is written to a fresh unique temp file, and
                            // both the header and the options button are pointed at it on the main
                            // thread.
                            Task.Run(async () =>
                            {
                                if (await AppGlobal.GraphicsServices.SaveImageAsync(File.ReadAllBytes(path), temppath, LorraRo.ImageFormat.JPEG, w, h, 100))
                                {
                                    MainThread.InvokeOnMainThreadAsync(() =>
                                    {
                                        profileimage.Source = ImageSource.FromFile(temppath);
                                        changeprofileimage.ImageSource = ImageSource.FromFile(temppath);
                                    });
                                }
                            });
                        }
                        else
                        {
                            AppGlobal.DisplayAlert("Profile Image", new Label
                            {
                                Margin = 5,
                                Text = "Error Occurred!\nError Code : " + result[0],
                                FontSize = 18
                            }, LorraRoTheme.Gray, "OK", "");
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
        }
        /// <summary>
        /// Shows a tappable sync tile and the last sync time. A tap opens SyncNow only when an
        /// account is logged in and IsSyncing is false, and shows an alert when a sync is already
        /// running.
        /// </summary>
        View SyncPage()
        {

            StackLayout sl = new StackLayout
            {
                Margin = 10,
            };
            Image syncIcon = new Image
            {
                Source = ImageSource.FromFile(AppGlobal.GetAppIconPath("synchronize.png")),
                HeightRequest = 100
            };
            Label lbl = new Label
            {
                Text = "Sync Now",
                FontSize = 30,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = Microsoft.Maui.TextAlignment.Center
            };
            var syncTile = new Border
            {
                Padding = 10,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Content = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    Children =
                    {
                        syncIcon,
                        lbl
                    }
                }
            };
            TapGestureRecognizer syncnow = new TapGestureRecognizer();
            syncnow.Tapped += async (s, e) =>
            {
                // Shrinks the tile to 90 percent as tap feedback. The return to full size further
                // down runs whatever the branch taken.
                await syncTile.ScaleTo(0.9, 250);
                if (MyGlobal.IsLorraRoAccountLogged)
                {
                    if (IsSyncing)
                    {
                        AppGlobal.DisplayAlert("Synchronisation", "Synchronisation is already in progress.", "Ok", "", AppPathType.Icons, LorraRoTheme.Orange);
                    }
                    else
                    {
                        MainThread.InvokeOnMainThreadAsync(() =>
                        {
                            FlyoutContentTemplate = new DataTemplate(() =>
                            {
                                return SyncNow();
                            });
                        });
                    }
                }
                await syncTile.ScaleTo(1, 250);
            };
            syncTile.GestureRecognizers.Add(syncnow);
            sl.Children.Add(syncTile);
            Label lastSyncedOnLabel = new Label
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = Microsoft.Maui.TextAlignment.Center,
                VerticalOptions = LayoutOptions.StartAndExpand
            };
            sl.Children.Add(lastSyncedOnLabel);
            // The last sync time is read off the UI thread, and the label text is set afterwards
            // on the main thread.
            Task.Run(async () =>
            {
                try
                {
                    var data = await new AppDatabase().GetLastSyncedOn();
                    MainThread.InvokeOnMainThreadAsync(async () =>
                    {
                        // A null value means no sync has finished yet, so the label asks the user
                        // to tap instead.
                        if (data != null)
                        {
                            lastSyncedOnLabel.Text = "Last synchronized on " + data.Value.ToString();
                        }
                        else
                        {
                            lastSyncedOnLabel.Text = "Tab to synchronize now";
                        }
                    });
                }
                catch (Exception ex)
                {
                    // Any failure while reading the time shows the exception text in an orange
                    // alert, and the label stays blank.
                    AppGlobal.DisplayAlert("eeer", ex.ToString(), "Ok", "", AppPathType.Icons, LorraRoTheme.Orange);
                }
            });
            return new ScrollView
            {
                Content = sl
            };
        }
    }
}
