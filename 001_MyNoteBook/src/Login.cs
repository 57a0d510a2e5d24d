/*
 * Builds the app's lock screen as a swipeable carousel of four unlock options: fingerprint, PIN or
 * password, online account, and recovery help. Each option is a LoginOptions item whose clicked
 * action runs when its picture is tapped, through the template built by
 * DataTemplateSelector_LoginOptions. Stored secrets are read from AppDatabase and decrypted with
 * AppGlobal.GetPassword before they are compared with what the user typed. Any successful unlock
 * replaces Application.Current.MainPage with a new AppShell. If no PIN or password is stored, the
 * password option opens Settings instead. Logo images are loaded on background tasks and handed
 * back to the main thread.
 */
using Microsoft.Maui.Layouts;
using LorraRo;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using static Microsoft.Maui.Controls.GridItemsLayout;
using static LorraRo.AppGlobal;
using Plugin.Fingerprint.Abstractions;
using System.Threading;
namespace MyNoteBook
{
    /// <summary>
    /// Lock page that the user must get past before the main shell is shown. All of its layout and
    /// behaviour is set up in the constructor.
    /// </summary>
    public class Login : LorraRoPage
    {
        /// <summary>
        /// Biometric service passed in through the constructor and used only by the fingerprint
        /// option.
        /// </summary>
        readonly IFingerprint fingerprint;
        /// <summary>
        /// Holds the timeout source for the most recent fingerprint attempt. A new one is created
        /// on every attempt.
        /// </summary>
        CancellationTokenSource? fingerprintcancel;
        /// <summary>
        /// Backing list for the carousel. The order in which items are added fixes their positions:
        /// 0 fingerprint, 1 PIN/password, 2 account, 3 recovery. The code later jumps to positions
        /// 1 and 2 by number, so it depends on this order.
        /// </summary>
        ObservableCollection<LoginOptions>? loginitems { get; set; }
        /// <summary>
        /// Creates the four options, chooses the starting option from the saved fingerprint
        /// setting, starts the logo download, and lays out the page. Nothing happens until the user
        /// taps an option.
        /// </summary>
        public Login(IFingerprint fp)
        {
            fingerprint = fp;

            // Hides the shell navigation bar so the lock screen has no back or title bar.
            Shell.SetNavBarIsVisible(this, false);
            // The carousel shows one option at a time; the user swipes left or right between them,
            // as the arrow marks in each Text suggest.
            var loginoptions = new CarouselView() {
                HeightRequest = 400,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand
            };
            // The selector builds a separate template for each item, so each item's tap handler
            // runs that item's own clicked action.
            loginoptions.ItemTemplate =new DataTemplateSelector_LoginOptions();
            loginitems = new ObservableCollection<LoginOptions>();
            // This one database instance is captured by the fingerprint action and by the start-up
            // task below. The other options create their own instances.
            AppDatabase db = new AppDatabase();
          
            loginitems.Add(new LoginOptions()
            {
                enabled = true,
                imagepath = AppGlobal.GetAppInternalDataPath(AppPathType.System, "s11a7e5151103d04365a.pss"),
                Text = "◄ Fingerprint Login ►",
                clicked = async () =>
                {
                    // Reads the user's saved setting first. The device check is never reached when
                    // the feature is turned off in settings.
                    var fingerprintEnabled = await db.GetFingerPrintAvailabilityStatus();

                    if (!fingerprintEnabled)
                    {
                        AppGlobal.DisplayAlert("Not Enabled", "Biometric authentication option is not enabled. To use this feature, please check in your app settings and enable the same.",
                               "Close", "close.png", AppPathType.Icons, LorraRoTheme.Blue);
                        return;
                    }
                    // Asks Plugin.Fingerprint whether biometric hardware is usable; false is
                    // passed for its allowAlternativeAuthentication argument. A false result leads
                    // to the "Not Available" alert.
                    if ((await fingerprint.IsAvailableAsync(false)))
                    {
                      
                            try
                            {
                                // Sets the prompt title shown by the platform's biometric dialog.
                                var request = new AuthenticationRequestConfiguration("UnLock MyNoteBook",
                                   "");
                            // The token cancels the biometric request after 10 seconds. Any
                            // exception from the request is caught below and ignored, so no alert
                            // is shown in that case.
                            fingerprintcancel = new CancellationTokenSource(TimeSpan.FromSeconds(10));
                            // Waits for the platform's biometric prompt to finish.
                            var result = await fingerprint.AuthenticateAsync(request, fingerprintcancel.Token);
                            // Only a result with Authenticated set unlocks; any other result shows
                            // the mismatch alert.
                            if (result.Authenticated)
                            {
                                // Puts a new AppShell in place as the root page, then takes this
                                // lock page off the navigation stack.
                                Application.Current.MainPage = new AppShell();
                                Navigation.RemovePage(this);
                            }
                            else
                            {
                                AppGlobal.DisplayAlert("Access Denied", "Fingerprint Mis-Matched.",
                               "Close", "close.png", AppPathType.Icons, LorraRoTheme.Red);
                            }
                        }
                            catch (Exception) { }
                            
                     
                    }
                    else
                    {
                        AppGlobal.DisplayAlert("Not Available", "Biometric authentication feature is not available in your device.",
                               "Close", "close.png", AppPathType.Icons, LorraRoTheme.Blue);
                    }
                }
            });
            loginitems.Add(new LoginOptions()
            {
                enabled = true,
                imagepath = AppGlobal.GetAppInternalDataPath(AppPathType.System, "1357e51331419a57cb2.pss"),
                Text = "◄ Password/Pin Login ►",
                clicked = async () =>
                {
                    // Reads both stored secrets. The PIN is checked first, so when a PIN exists it
                    // is used and any stored password is ignored.
                    var appdb = new AppDatabase();
                    var pin = await appdb.GetAppPIN();
                    var pass = await appdb.GetAppPassword();
                    // PIN branch: builds a small pop-up with an icon, a label, a numeric entry and
                    // an UnLock button.
                    if (!string.IsNullOrEmpty(pin))
                    {
                        // Numeric keyboard, masked text and at most 20 characters.
                        var password = new LorraRoEntry(true, 50) { WidthRequest = 250, ImageSource = AppGlobal.GetAppIconPath("key2.png"), Ispassword = true, MaxLength = 20, KeyboardType = Keyboard.Numeric };
                        // Declared before the button handler so the handler can close the pop-up.
                        // It is assigned further down, when the pop-up is shown, which happens
                        // before the user can press the button.
                        LorraRoPopUp alert = null;
                        var login = new LorraRoButton(false, 50)
                        {
                            Margin = 20,
                            Text = "UnLock",
                            ImageSource = AppGlobal.GetAppInternalDataPath(AppPathType.Icons, "unlock.png"),
                            HorizontalOptions = LayoutOptions.CenterAndExpand
                        };
                        // Runs when the button is tapped, or through PerformClick when the
                        // keyboard's Go key is pressed.
                        login.Clicked += (s, e) =>
                        {
                            // An empty entry shows a warning and stops here, without decrypting
                            // anything.
                            if (string.IsNullOrEmpty(password.Text))
                            {
                                AppGlobal.DisplayAlert("PIN Required", new Label()
                                {
                                    Margin = 5,
                                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                                    HorizontalTextAlignment = TextAlignment.Center,
                                    Text = "Enter your pin to UnLock MyNoteBook.",
                                    FontSize = 18
                                }, LorraRoTheme.Red, "OK", "", "", "", "", "");
                                return;
                            }
                            // Decrypts the stored PIN with the app-wide key and compares it
                            // exactly with the typed text. For example, stored "1234" and typed
                            // "1234" unlock; "1243" shows the incorrect-PIN alert and the entry
                            // keeps its text.
                            if (password.Text == TextEncryption.Decrypt(pin, AppGlobal.GetPassword))
                            {
                                // Clears the entry, closes the pop-up, then swaps the root page.
                                // Unlike the fingerprint path, this path does not call RemovePage.
                                password.Text = "";
                                alert.ClosePopUp();
                                Application.Current.MainPage = new AppShell();
                            }
                            else
                            {
                                AppGlobal.DisplayAlert("InCorrect PIN", new Label()
                                {
                                    Margin = 5,
                                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                                    HorizontalTextAlignment = TextAlignment.Center,
                                    Text = "Enter your correct pin to UnLock MyNoteBook.",
                                    FontSize = 18
                                }, LorraRoTheme.Red, "OK", "", "", "", "", "");
                            }
                        };
                        // The Go return key sends the entry through the same checks as the button.
                        password.entry.ReturnType = ReturnType.Go;
                        password.entry.ReturnCommand = new Command(() => { login.PerformClick(); });
                        var pinview = new StackLayout()
                        {
                            Padding = 5,
                            BackgroundColor = Colors.AliceBlue,
                            Children =
                            {
                            new Image
                            {
                                HorizontalOptions = LayoutOptions.CenterAndExpand,
                                HeightRequest = 100,
                                Source = ImageSource.FromFile(AppGlobal.GetAppIconPath("securitylock.png"))
                            },
                            new Label
                            {
                                Text = "Enter PIN",
                                FontSize = 18,
                                Margin = new Thickness(0,10,0,0),
                                HorizontalOptions = LayoutOptions.CenterAndExpand
                            },
                            password,
                            login}
                        };
                        // Shows the pop-up and keeps a reference to it in alert for the handler
                        // above. Focus is given only after the pop-up is on screen.
                        alert = await AppGlobal.DisplayAlert("UnLock MyNoteBook", pinview, LorraRoTheme.Blue,
                              "", "", "", "", "", "");
                        password.Focus();
                    }
                    else if (!string.IsNullOrEmpty(pass))
                    {
                        // Same limits as the PIN entry (masked, 20 characters) but without the
                        // numeric keyboard.
                        var password = new LorraRoEntry(true, 50) { WidthRequest = 250, ImageSource = AppGlobal.GetAppIconPath("key2.png"), Ispassword = true, MaxLength = 20 };
                        // Assigned when the pop-up is shown below and read by the handler to close
                        // it on success.
                        LorraRoPopUp alert = null;
                        var login = new LorraRoButton(false, 50)
                        {
                            Margin = 20,
                            Text = "UnLock",
                            ImageSource = AppGlobal.GetAppInternalDataPath(AppPathType.Icons, "unlock.png"),
                            HorizontalOptions = LayoutOptions.CenterAndExpand
                        };
                        // Runs from a tap or from the entry's Go key through PerformClick.
                        login.Clicked += (s, e) =>
                        {
                            // Stops with a warning when nothing was typed.
                            if (string.IsNullOrEmpty(password.Text))
                            {
                                AppGlobal.DisplayAlert("PassWord Required", new Label()
                                {
                                    Margin = 5,
                                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                                    HorizontalTextAlignment = TextAlignment.Center,
                                    Text = "Enter your password to UnLock MyNoteBook.",
                                    FontSize = 18
                                }, LorraRoTheme.Red, "OK", "", "", "", "", "");
                                return;
                            }
                            // Exact, case-sensitive comparison with the decrypted stored password.
                            if (password.Text == TextEncryption.Decrypt(pass, AppGlobal.GetPassword))
                            {
                                // On a match the entry is cleared, the pop-up closed and AppShell
                                // made the root page.
                                password.Text = "";
                                alert.ClosePopUp();
                                Application.Current.MainPage = new AppShell();
                            }
                            else
                            {
                                AppGlobal.DisplayAlert("InCorrect PassWord", new Label()
                                {
                                    Margin = 5,
                                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                                    HorizontalTextAlignment = TextAlignment.Center,
                                    Text = "Enter your correct password to UnLock MyNoteBook.",
                                    FontSize = 18
                                }, LorraRoTheme.Red, "OK", "", "", "", "", "");
                            }
                        };
                        // The Go key triggers the same checks as the button.
                        password.entry.ReturnType = ReturnType.Go;
                        password.entry.ReturnCommand = new Command(() => { login.PerformClick(); });
                        var pinview = new StackLayout()
                        {
                            Padding = 5,
                            BackgroundColor = Colors.AliceBlue,
                            Children =
                            {
                            new Image
                            {
                                HorizontalOptions = LayoutOptions.CenterAndExpand,
                                HeightRequest = 100,
                                Source = ImageSource.FromFile(AppGlobal.GetAppIconPath("securitylock.png"))
                            },
                            new Label
                            {
                                Text = "Enter PassWord",
                                FontSize = 18,
                                Margin = new Thickness(0,10,0,0),
                                HorizontalOptions = LayoutOptions.CenterAndExpand
                            },
                            password,
                            login}
                        };
                        // Shows the pop-up, stores its reference for the handler, then focuses the
                        // entry.
                        alert = await AppGlobal.DisplayAlert("UnLock MyNoteBook", pinview, LorraRoTheme.Blue,
                                "", "", "", "", "", "");
                        password.Focus();
                    }
                    else
                    {
                        // With neither a PIN nor a password stored there is nothing to check, so
                        // this option opens Settings directly.
                        Application.Current.MainPage = new Settings();
                    }

                }
            });
            loginitems.Add(new LoginOptions()
            {
                enabled = true,
                imagepath = AppGlobal.GetAppInternalDataPath(AppPathType.System, "s317e7142322fdad9dc.pss"),
                Text = "◄ Account Login ►",
                clicked = async () =>
                {
                    // Checked first because the account login sends the credentials to a server;
                    // with no connection it stops here.
                    if (!AppGlobal.IsInternetAvailable)
                    {
                        var lb = new Label()
                        {
                            Margin = 5,
                            Text = "There is no internet connectivity.",
                            FontSize = 18,
                        };
                        AppGlobal.DisplayAlert("Internet Connectivity", lb, LorraRoTheme.Orange, "OK", "", "", "", "", "");
                        return;
                    }

                    LorraRoPopUp loginPopup = null;
                    // An account counts as linked only when a stored, encrypted email address
                    // exists. The same value is read again when UnLock is pressed.
                    var linkedemail = await (new AppDatabase()).GetUserEmailAddress();
                    if (string.IsNullOrEmpty(linkedemail))
                    {
                        var lb = new Label()
                        {
                            Margin = 5,
                            Text = "This option is not enabled to unlock MyNoteBook.",
                            FontSize = 18,
                        };
                        AppGlobal.DisplayAlert("Account Not Linked", lb, LorraRoTheme.Red, "OK", "", "", "", "", "");
                    }
                    else
                    {
                        // Pop-up body. The controls are added in order: logo, email label and
                        // entry, password label and entry, then a row holding the UnLock button.
                        var logincontent = new StackLayout()
                        {
                            Margin = 5,
                        };
                        // Declared before use so the click handler and the return commands, set up
                        // later, can refer to the same controls.
                        LorraRoEntry email = null;
                        LorraRoEntry password = null;
                        LorraRoButton login = null;
                        try
                        {
                            // Empty placeholder. Its Source is filled in later by the background
                            // task when a logo file is available.
                            var logoImage = new Image()
                            {
                                Aspect = Aspect.AspectFit,
                                HeightRequest = 50,
                                Margin = 20,
                            };

                            // The logo is loaded only when a file name is configured. The work
                            // runs off the UI thread so the pop-up opens without waiting for a
                            // download.
                            if (!string.IsNullOrEmpty(CompanyLogoFileName))
                            {
                                _= Task.Run(async () =>
                                {
                                    // Downloads the file only when it is not already stored
                                    // locally, so later openings reuse the saved copy.
                                    if (!(File.Exists(GetAppInternalDataPath(AppPathType.System, CompanyLogoFileName))))
                                    {
                                        await DownloadSystemFile(CompanyLogoFileName, GetAppInternalDataPath(AppPathType.System, CompanyLogoFileName), true, false);
                                    }
                                    // Checked again because the download may not have created the
                                    // file; without a file the placeholder stays empty.
                                    if ((File.Exists(GetAppInternalDataPath(AppPathType.System, CompanyLogoFileName))))
                                    {
                                        byte[] binaryimage = File.ReadAllBytes(GetAppInternalDataPath(AppPathType.System, CompanyLogoFileName));

                                        if (binaryimage != null)
                                        {
                                            Stream stream2 = new MemoryStream(binaryimage);
                                            // Image sources have to be set on the UI thread, so
                                            // the stream is passed back through the main-thread
                                            // dispatcher.
                                            MainThread.InvokeOnMainThreadAsync(() =>
                                            {
                                                logoImage.Source = ImageSource.FromStream(() => stream2);
                                            });
                                        }
                                    }
                                });
                            }
                            logincontent.Children.Add(logoImage);
                            logincontent.Children.Add(new Label
                            {
                                Text = "Enter email address",
                                FontSize = 18,
                                Margin = new Thickness(0, 10, 0, 0),
                                HorizontalOptions = LayoutOptions.CenterAndExpand
                            });
                            // The assignment inside the Add call keeps a reference to the entry
                            // for the handlers below.
                            logincontent.Children.Add((email = new LorraRoEntry(true, 50) { WidthRequest = 250 }));
                            // Next marks the email field as the first of two; its return command,
                            // set after the pop-up opens, moves focus to the password field.
                            email.entry.ReturnType = ReturnType.Next;
                            logincontent.Children.Add(new Label
                            {
                                Text = "Enter PassWord",
                                FontSize = 18,
                                Margin = new Thickness(0, 10, 0, 0),
                                HorizontalOptions = LayoutOptions.CenterAndExpand
                            });
                            // Masked, at most 20 characters, with the same key icon as the local
                            // password entry.
                            logincontent.Children.Add((password = new LorraRoEntry(true, 50) { WidthRequest = 250, ImageSource = AppGlobal.GetAppIconPath("key2.png"), Ispassword = true, MaxLength = 20 }));
                            password.entry.ReturnType = ReturnType.Go;
                            logincontent.Children.Add(new StackLayout()
                            {
                                Orientation = StackOrientation.Horizontal,
                                HorizontalOptions = LayoutOptions.CenterAndExpand,
                                Children =
                                {
                                (login = new LorraRoButton(false, 50)
                                {
                                    Margin = 20,
                                    Text = "UnLock",
                                    ImageSource = AppGlobal.GetAppInternalDataPath(AppPathType.Icons, "unlock.png"),
                                    HorizontalOptions = LayoutOptions.CenterAndExpand
                                })
                                }
                            });
                            // Async handler. It checks the input locally, then calls the server,
                            // and retries once on another server if the server reports code "-11".
                            login.Clicked += async (s, e) =>
                            {
                                // Empty fields stop the flow and move focus to the missing field,
                                // email before password.
                                if (string.IsNullOrEmpty(email.Text))
                                {
                                    AppGlobal.DisplayAlert("Error!", new Label()
                                    {
                                        Margin = 5,
                                        Text = "Enter your registered email address.",
                                        FontSize = 18,
                                    }, LorraRoTheme.Red, "OK", "", "", "", "", "");
                                    email.Focus();
                                    return;
                                }
                                if (string.IsNullOrEmpty(password.Text))
                                {
                                    AppGlobal.DisplayAlert("Error!", new Label()
                                    {
                                        Margin = 5,
                                        Text = "Enter your account password.",
                                        FontSize = 18,
                                    }, LorraRoTheme.Red, "OK", "", "", "", "", "");
                                    password.Focus();
                                    return;
                                }
                                // Reads the linked email again when the button is pressed rather
                                // than reusing the value read when the pop-up opened.
                                var savedemail = await (new AppDatabase()).GetUserEmailAddress();
                                if (!string.IsNullOrEmpty(savedemail) && email.Text != TextEncryption.Decrypt(savedemail, AppGlobal.GetPassword))
                                {
                                    var lb = new Label()
                                    {
                                        Margin = 5,
                                        Text = "Incorrect login details. You need to enter the details of account which is linked with your MyNoteBook.",
                                        FontSize = 18,
                                    };
                                    AppGlobal.DisplayAlert("Login Failed", lb, LorraRoTheme.Red, "OK", "", "", "", "", "");
                                    return;
                                }
                                // Builds the login request as a list of nine positional strings.
                                // Email and password are encrypted with the app-wide key, followed
                                // by three fixed flags, then the encrypted country and region (or
                                // "" when unknown), then two empty entries.
                                List<string> data = new List<string>();
                                // The email is lowercased before it is encrypted, so the server
                                // always receives lowercase.
                                data.Add(LorraRo.TextEncryption.Encrypt(email.Text.ToLower(),
                                    AppGlobal.GetPassword));
                                data.Add(LorraRo.TextEncryption.Encrypt(password.Text,
                                    AppGlobal.GetPassword));
                                data.Add("0");
                                data.Add("1");
                                data.Add("1");
                                data.Add(!string.IsNullOrEmpty(LorraRo.AppGlobal.GetUserCountryName) ?
                                    LorraRo.TextEncryption.Encrypt(LorraRo.AppGlobal.GetUserCountryName,
                                    LorraRo.AppGlobal.GetPassword) : "");
                                data.Add(!string.IsNullOrEmpty(LorraRo.AppGlobal.GetUserRegionName) ?
                                    LorraRo.TextEncryption.Encrypt(LorraRo.AppGlobal.GetUserRegionName,
                                    LorraRo.AppGlobal.GetPassword) : "");
                                data.Add("");
                                data.Add("");
                                ClientLorraRo client = new ClientLorraRo();
                                // The first element of the result is the status code that decides
                                // the branch below.
                                var loginResult = await client.LorraRoUserLogin(data);
                                // On code "-11" the client is switched to the next service server.
                                // The same data is sent again only if that switch succeeds, and
                                // only once, so a second "-11" ends up in the generic failure
                                // branch.
                                if (loginResult[0] == "-11")
                                {
                                    if (await client.ChangeToNextAvailableServiceServer())
                                    {
                                        loginResult = await client.LorraRoUserLogin(data);
                                    }

                                }
                                // Code "1" is success. The fields are cleared, the pop-up closed
                                // and AppShell made the root page.
                                if (loginResult[0] == "1")
                                {
                                    email.Text = "";
                                    password.Text = "";
                                    loginPopup.ClosePopUp();
                                    Application.Current.MainPage = new AppShell();
                                }
                                else if (loginResult[0] == "-23")
                                {
                                    var lb = new Label()
                                    {
                                        Margin = 5,
                                        Text = "Your account is not active as email address is not verified yet.",
                                        FontSize = 18,
                                    };
                                    AppGlobal.DisplayAlert("Email not verified", lb, LorraRoTheme.Red, "OK", "", "", "", "", "");
                                }
                                else
                                {
                                    var lb = new Label()
                                    {
                                        Margin = 5,
                                        Text = "Incorrect login credentials. \nError Code : " + loginResult[0],
                                        FontSize = 18,
                                    };
                                    AppGlobal.DisplayAlert("Login Failed", lb, LorraRoTheme.Red, "OK", "", "", "", "", "");
                                    return;
                                }

                            };

                            // The awaited call returns the pop-up, which the success branch above
                            // closes through loginPopup. The focus and return-key wiring is done
                            // only after this, when the controls are on screen.
                            loginPopup = await AppGlobal.DisplayAlert("Login", logincontent, LorraRoTheme.Blue, "", "", "", "", "", "");
                            email.entry.Focus();
                            // Go on the password field presses UnLock, so the keyboard alone can
                            // complete the whole form.
                            email.entry.ReturnCommand = new Command(() => { password.entry.Focus(); });
                            password.entry.ReturnCommand = new Command(() => { login.PerformClick(); });
                        }
                        catch (Exception)
                        {

                        }
                    }
                }
            });
            // Recovery option. It signs nobody in; it explains that a linked account is needed and
            // offers two ways forward.
            loginitems.Add(new LoginOptions()
            {
                enabled = true,
                imagepath = AppGlobal.GetAppInternalDataPath(AppPathType.System, "s317e71423182250b2d0.pss"),
                Text = "◄ Forgot Pin / Password? ►",
                clicked = async () =>
                {
                    var lb = new Label()
                    {
                        Margin = 10,
                        FontSize=18,
                        Text =
                        "For Pin/Password recovery, you must have a LorraRo Account " +
                        "linked with your MyNoteBook. Use your account credentials to open your MyNoteBook " +
                        "and set your new Pin / Password."
                    };
                    // The callback's choice value decides the next step: Yes moves the carousel to
                    // the account option, No opens the account-linking page. Any other value does
                    // nothing.
                    AppGlobal.DisplayAlert("Pin / PassWord recovery", lb,
                         LorraRoTheme.Blue, "Ok", "ok.png",
                         "Link Now", "shortlogo.png", "", "", true, async (choice) =>
                         {
                             // Position 2 is the third item added above, Account Login.
                             if (choice == (int)PopupResponseType.Yes) { loginoptions.Position = 2; }
                             else if (choice == (int)PopupResponseType.No)
                             {
                                // Replaces the root page with the page for linking an account.
                                Application.Current.MainPage = new AccountLinkforRecovery();
                             }
                         }, true);
                }
            });

            // Assigned after all four items exist, so the carousel starts with the full list at
            // position 0, fingerprint.
            loginoptions.ItemsSource = loginitems;

            // Chooses the starting option without blocking the constructor.
            _ = Task.Run(async () =>
            {
                
                    // Waits half a second before moving the carousel. The carousel must already
                    // have its items (set just above) when Position 1 is chosen.
                    await Task.Delay(500);
                    await MainThread.InvokeOnMainThreadAsync(async () =>
                    {
                            // When fingerprint login is turned off in settings, the carousel opens
                            // on option 1, PIN/password, instead of the fingerprint option.
                            if(!(await db.GetFingerPrintAvailabilityStatus()))
                            {
                                loginoptions.Position = 1;
                            }
                    });
                
               
            });


            // Logo shown below the carousel. It stays empty until the background load below sets
            // its Source.
            var appImage = new Image()
            {
                Aspect = Aspect.AspectFit,
                HeightRequest = 80,
                Margin = new Thickness(20,50),
                HorizontalOptions= LayoutOptions.CenterAndExpand,
            };


            // Same load-or-download steps as the account pop-up's logo, targeting appImage
            // instead. The file is downloaded only when it is missing locally.
            if (!string.IsNullOrEmpty(CompanyLogoFileName))
            {
                _ = Task.Run(async () =>
                  {
                      if (!(File.Exists(GetAppInternalDataPath(AppPathType.System, CompanyLogoFileName))))
                      {
                          await DownloadSystemFile(CompanyLogoFileName, GetAppInternalDataPath(AppPathType.System, CompanyLogoFileName), true, false);
                      }
                      if ((File.Exists(GetAppInternalDataPath(AppPathType.System, CompanyLogoFileName))))
                      {
                          // Reads the whole file into memory. The stream is opened over this byte
                          // array, not over the file.
                          byte[] binaryimage = File.ReadAllBytes(GetAppInternalDataPath(AppPathType.System, CompanyLogoFileName));

                          if (binaryimage != null)
                          {
                              Stream stream2 = new MemoryStream(binaryimage);
                              // Hands the image to the UI thread, which is the only thread allowed
                              // to change the Image.
                              MainThread.InvokeOnMainThreadAsync(() =>
                              {
                                  appImage.Source = ImageSource.FromStream(() => stream2);
                              });
                          }
                      }
                  });
            }


            // Stacks the carousel above the logo, centred on the page.
            var content = new StackLayout()
            {
                Orientation=StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Children = {
                    loginoptions,
                    appImage
                }
            };


            // Hands the layout to the base page inside a ScrollView, so the 400-unit carousel and
            // the logo can scroll on short screens.
            SetPageContent(new ScrollView()
            {
                Content = content,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            });
        }
        /// <summary>
        /// Data for one carousel item: the picture file, the caption and the action run on tap. The
        /// template reads these members directly rather than through bindings.
        /// </summary>
        class LoginOptions
        {
            /// <summary>
            /// Full local path of the picture, built by GetAppInternalDataPath when the item is
            /// created.
            /// </summary>
            public string imagepath { get; set; }
            /// <summary>
            /// Set to true on every item; the template shown here never reads it.
            /// </summary>
            public bool enabled { get; set; }
            /// <summary>
            /// Caption shown above the picture.
            /// </summary>
            public string Text { get; set; }
            /// <summary>
            /// A plain Action, so the async lambdas given to it run as fire-and-forget. Invoke
            /// returns to the template at the action's first await, not when login finishes.
            /// </summary>
            public Action clicked;
        }

        /// <summary>
        /// Builds the visual for one LoginOptions item. Every item gets the same layout, filled
        /// with that item's own caption, picture and action.
        /// </summary>
        public class DataTemplateSelector_LoginOptions: DataTemplateSelector
        {
            /// <summary>
            /// Returns a new template for each item. The item is captured in a closure rather than
            /// bound, so each item's picture always triggers that item's action.
            /// </summary>
            protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
            {
                return new DataTemplate(() =>
                {
                    // One column, two rows: the caption row takes only the height it needs and the
                    // picture fills the rest.
                    var g = new Grid
                    {
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Padding= 2,
                        ColumnDefinitions =
                            {
                                new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                            },
                        RowDefinitions =
                            {
                                new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) },
                                new RowDefinition { Height = new GridLength(1, GridUnitType.Star) }
                            }
                    };


                    // Blue bold caption taken from the item's Text.
                    var optionLabel = new Label
                    {
                        Text = ((LoginOptions)item).Text,
                        FontSize=20,
                        FontAttributes=FontAttributes.Bold,
                        VerticalOptions=LayoutOptions.StartAndExpand,
                        HorizontalOptions=LayoutOptions.CenterAndExpand,
                        TextColor=Colors.Blue,
                    };

                    // Picture loaded from the item's file path and scaled to fit without cropping.
                    var picture = new Image
                    {
                        Source =ImageSource.FromFile(((LoginOptions)item).imagepath),
                        VerticalOptions=LayoutOptions.CenterAndExpand,
                        HorizontalOptions=LayoutOptions.CenterAndExpand,
                        Aspect=Aspect.AspectFit,
                    };
                    // The tap handler is attached only to the picture; the caption itself does not
                    // react to taps.
                    var tap= new TapGestureRecognizer();
                    // Runs the press animation and the action on the main thread, because the
                    // actions build pop-ups and replace pages.
                    tap.Tapped += (s, e) => {
                        // The sequence is: shrink the picture to 90% over 250 ms, start the
                        // action, then grow back over 250 ms. Because the action is an Action, the
                        // grow-back begins as soon as the action reaches its first await, for
                        // example the database read.
                        MainThread.InvokeOnMainThreadAsync(async () =>
                        {
                            // Shrinks the picture as visible feedback for the tap.
                            await picture.ScaleTo(0.9, 250);
                            ((LoginOptions)item).clicked?.Invoke();
                            // Grows the picture back to full size over 250 ms.
                            await picture.ScaleTo(1, 250);
                        });
                    };
                    // The gesture recognizer only has an effect once it is added to the picture.
                    picture.GestureRecognizers.Add(tap);
                   
                    // Caption in row 0 and picture in row 1, both in the single column.
                    g.Add(optionLabel, 0, 0);
                    g.Add(picture, 0, 1);
                  


                    // The finished grid is the view the carousel shows for this item.
                    return g;
                });
            }
        }

    }
}
