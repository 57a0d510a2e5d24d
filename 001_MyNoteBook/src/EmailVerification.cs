/*
 * Builds an email verification page that mails a one-time code to the user's address and then
 * checks the code the user types. The constructor lays out a logo, the address (as fixed text when
 * one is given, or as an entry box), and two button rows. The second row holds the code box and
 * stays hidden until a send succeeds. Both button handlers are local functions that share the
 * constructor's arguments and controls. Each posts an encrypted list to the service and retries
 * once on another server, and a successful check marks the account logged and replaces the app's
 * main page.
 */
using LorraRo;
using System;

namespace MyNoteBook
{
    /// <summary>
    /// A LorraRoPage with no fields: all of its layout and behaviour come from the constructor, and
    /// all state lives in the constructor's locals and arguments, which the handlers capture.
    /// </summary>
    public class EmailVerification : LorraRoPage
    {
        /// <summary>
        /// Both arguments default to empty. An empty userEmailAddress shows an entry box instead of
        /// the address. An empty userid makes both Send and Verify return without any message.
        /// </summary>
        public EmailVerification(string userid = "", string userEmailAddress = "")
        {
            // The control locals are declared here, outside the try, so the local functions below,
            // which also sit outside the try, can reach them. Starting them at null lets the
            // compiler treat them as assigned.
            StackLayout mainlayout = new StackLayout();
            Microsoft.Maui.Controls.Image appImage = null;
            LorraRoEntry email = null;
            LorraRoButton sendotp = null;
            LorraRoButton skip = null;
            Label enterotp = null;
            LorraRoEntry otp = null;
            LorraRoButton verifyotp = null;
            LorraRoButton skip2 = null;
            this.Title = "Email Verification";
            this.TitleText = "Email Verification";
            try
            {
                appImage = new Microsoft.Maui.Controls.Image
                {   
                    HeightRequest = 50,
                    Aspect = Aspect.AspectFit,
                    Margin=new Thickness(20)
                };
                // When no logo file name is set this block is skipped and the image stays blank.
                if (!string.IsNullOrEmpty(AppGlobal.CompanyLogoFileName))
                {
                    // The logo loads on a background task that is not awaited, so the page appears
                    // at once with an empty 50-high image that fills in later. The file is
                    // downloaded into the system data path only if it is not already there, and is
                    // then read from that path in both cases.
                    Task.Run(async () =>
                    {
                        if (!File.Exists(AppGlobal.GetAppInternalDataPath(AppPathType.System, AppGlobal.CompanyLogoFileName)))
                        {
                            await AppGlobal.DownloadSystemFile(AppGlobal.CompanyLogoFileName, AppGlobal.GetAppInternalDataPath(AppPathType.System, AppGlobal.CompanyLogoFileName));
                        }
                        
                        if (File.Exists(AppGlobal.GetAppInternalDataPath(AppPathType.System, AppGlobal.CompanyLogoFileName)))
                        {
                            byte[] imageAsBytes = File.ReadAllBytes(AppGlobal.GetAppInternalDataPath(AppPathType.System, AppGlobal.CompanyLogoFileName));

                            if (imageAsBytes != null)
                            {
                                // Source is set on the UI thread, hence the hop back. The stream
                                // factory wraps the same byte array in a new MemoryStream each
                                // time the image asks for one.
                                MainThread.InvokeOnMainThreadAsync(() =>
                                {
                                    appImage.Source = ImageSource.FromStream(() => new MemoryStream(imageAsBytes));
                                });
                            }
                        }
                    });
                }

                mainlayout.Children.Add(appImage);

                Label lblheader = new Label
                {
                    FontAttributes = FontAttributes.Bold,
                    FontSize = 25,
                    Text = "Email Address Verification",
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalTextAlignment = TextAlignment.Center,
                    Margin=new Thickness(0,10)
                };
                mainlayout.Children.Add(lblheader);
                Label lblmessage = new Label
                {
                    FontSize = 18,
                    Text = "Complete you e-mail address verification to activate your account.",
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalTextAlignment = TextAlignment.Center,
                    Margin = new Thickness(0, 10)
                };
                mainlayout.Children.Add(lblmessage);
                Label lblemailaddress = new Label
                {
                    Text = " Email address",
                    FontSize = 18,
                    Margin = new Thickness(0, 10, 0, 0),
                    HorizontalOptions = LayoutOptions.CenterAndExpand
                };
                mainlayout.Children.Add(lblemailaddress);
                // The entry is built even when an address was passed, but it is added to the page
                // only in the empty-address case below, and the handlers read its Text only in
                // that case.
                email = new LorraRoEntry(true)
                {
                    WidthRequest=250
                };
                Label lblemail = new Label
                {
                    FontAttributes=FontAttributes.Bold,
                    FontSize = 20,
                    Margin = new Thickness(0, 10, 0, 0),
                    HorizontalOptions = LayoutOptions.CenterAndExpand
                };
                // A known address is shown read-only. Otherwise the user types one. Both handlers
                // test userEmailAddress again to decide whether to read email.Text.
                if (!string.IsNullOrEmpty(userEmailAddress))
                {
                    lblemail.Text = userEmailAddress;
                    mainlayout.Children.Add(lblemail);
                }
                else
                {
                    mainlayout.Children.Add(email);
                }


                sendotp = new LorraRoButton
                {
                    Margin=5,
                    Text = "SEND OTP",
                    ImageSource = AppGlobal.GetAppInternalDataPath(AppPathType.Icons, "otp.png"),
                    HorizontalOptions = LayoutOptions.CenterAndExpand
                };

                skip = new LorraRoButton
                {
                    Margin = 2,
                    Text = "Skip",
                    ImageSource = AppGlobal.GetAppInternalDataPath(AppPathType.Icons, "cancel.png"),
                    HorizontalOptions = LayoutOptions.CenterAndExpand
                };
                // The dialog's answer arrives through the callback rather than as a return value,
                // so the click handler itself finishes right away.
                skip.Clicked += (s, e) =>
                    {
                        AppGlobal.DisplayAlert("Verification InProgress", new Label
                        {
                            Margin = 5,
                            Text = "Are you sure to skip the verification. This email verification is mandatory to activate your account.",
                            FontSize = 18
                        }, LorraRoTheme.Red, "Continue Verification", "", "Skip", "", "", "", true, (b) =>
                        {
                            // Only result 1 leaves the page. Any other result just closes the
                            // dialog and keeps the user here. Leaving this way does not set
                            // IsLorraRoAccountLogged, unlike a successful verification.
                            if (b == (int)PopupResponseType.No)
                            {
                                Application.Current.MainPage = new AppShell();
                            }
                        });
                    };


                mainlayout.Children.Add(new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions=LayoutOptions.FillAndExpand,
                    Children =
                        {
                            sendotp,
                            skip
                        }
                });
                

                // The code row starts hidden. SendOTPRequest reveals it, and hides the first row,
                // only after the server accepts the send.
                enterotp = new Label
                {
                    IsVisible=false,
                    Text = "Enter OTP",
                    FontSize = 18,
                    Margin = new Thickness(0, 10, 0, 0),
                    HorizontalOptions = LayoutOptions.CenterAndExpand
                };
                otp = new LorraRoEntry(true)
                {
                    IsVisible = false,
                    WidthRequest = 250
                };

                 verifyotp = new LorraRoButton
                {
                    IsVisible=false,
                    Margin = 5,
                    Text = "Verify OTP",
                    ImageSource = AppGlobal.GetAppInternalDataPath(AppPathType.Icons, "otp.png"),
                    HorizontalOptions = LayoutOptions.CenterAndExpand
                };

                mainlayout.Children.Add(enterotp);
                mainlayout.Children.Add(otp);

                skip2 = new LorraRoButton
                {
                    IsVisible = false,
                    Margin = 5,
                    Text = "Skip",
                    ImageSource = AppGlobal.GetAppInternalDataPath(AppPathType.Icons, "cancel.png"),
                    HorizontalOptions = LayoutOptions.CenterAndExpand
                };
                // Gives the same confirmation as the first Skip button. This one sits in the
                // second row, which replaces the first once a code has been sent.
                skip2.Clicked += (s, e) =>
                {
                    AppGlobal.DisplayAlert("Verification InProgress", new Label
                    {
                        Margin = 5,
                        Text = "Are you sure to skip the verification. This email verification is mandatory to activate your account.",
                        FontSize = 18
                    }, LorraRoTheme.Red, "Continue Verification", "", "Skip", "", "", "", true, (b) =>
                    {
                        if (b == (int)PopupResponseType.No)
                        {
                            Application.Current.MainPage = new AppShell();
                        }
                    });
                };
                mainlayout.Children.Add(new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    Children =
                        {
                            verifyotp,
                            skip2
                        }
                });

                // Send and Verify are wired last, inside the try, so if any earlier step throws,
                // those two buttons do nothing when clicked.
                sendotp.Clicked += SendOTPRequest;
                verifyotp.Clicked += VerifyOTP;
            }
            catch { }

            // The content is set whether or not construction threw, so a failure still shows
            // whatever controls were added before it.
            var scrollview = new ScrollView
            {
                Content = mainlayout
            };

            SetPageContent(scrollview);

            // Resolves the address (the passed one, or else the entry text, with an alert if that
            // is empty) and then the user id, and asks the service to mail a code. Because the
            // address is checked first, an empty address still raises its alert even when userid
            // is empty.
            async void SendOTPRequest(object s,TappedEventArgs e)
            {                
                string currentuserid = "";
                string currentuseremail = "";
                ClientLorraRo client = new ClientLorraRo();
                if (string.IsNullOrEmpty(userEmailAddress))
                {
                    if (string.IsNullOrEmpty(email.Text))
                    {
                        AppGlobal.DisplayAlert("Error!", "Enter email address for verification", "Close", "close.png", AppPathType.Icons, LorraRoTheme.Red);
                        return;
                    }
                    else
                    {
                        currentuseremail = email.Text;
                    }
                }
                else
                {
                    currentuseremail = userEmailAddress;
                }

                if (!string.IsNullOrEmpty(userid))
                {
                    currentuserid = userid;
                }
                else
                {
                    return;
                }

                // The payload order is fixed: user id, the literal "1", then the address encrypted
                // with the app password. VerifyOTP sends the same three items followed by the
                // encrypted code.
                List<string> data = new List<string>();
                data.Add(currentuserid);
                data.Add("1");
                data.Add(TextEncryption.Encrypt(currentuseremail,AppGlobal.GetPassword));
                string returnResult = await client.SendVerificationOTP(data);

                // Any reply other than "1" counts as failure and gets one retry, but only if the
                // client can switch to another server. For example, a reply of "0" with no other
                // server available leaves returnResult as "0", and the alert reads Error Code : 0.
                if (returnResult != "1")
                {
                    if (await client.ChangeToNextAvailableServiceServer())
                    {
                        returnResult = await client.SendVerificationOTP(data);
                    }
                }

                if (returnResult == "1")
                {
                    // Swaps the send row for the code row. The send button stays hidden from then
                    // on, so this page offers no second send.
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
                    AppGlobal.DisplayAlert("Verification", "Unable to send OTP (Error Code : " + returnResult + "). \n Please try after sometime.", "Close", "close.png", AppPathType.Icons, LorraRoTheme.Red);
                }
            }

            // Re-derives the address and user id exactly as SendOTPRequest does. When the entry
            // box is shown, the address checked is whatever the box holds at this moment. It then
            // requires a non-empty code before calling the service.
            async void VerifyOTP(object s, TappedEventArgs e)
            {              
                string currentuserid = "";
                string currentuseremail = "";
                ClientLorraRo client = new ClientLorraRo();

                if (string.IsNullOrEmpty(userEmailAddress))
                {
                    if (string.IsNullOrEmpty(email.Text))
                    {
                        AppGlobal.DisplayAlert("Error!", "Enter email address for verification", "Close", "close.png", AppPathType.Icons, LorraRoTheme.Red);
                        return;
                    }
                    else
                    {
                        currentuseremail = email.Text;
                    }
                }
                else
                {
                    currentuseremail = userEmailAddress;
                }

                if (!string.IsNullOrEmpty(userid))
                {
                    currentuserid = userid;
                }
                else
                {
                    return;
                }

                if (string.IsNullOrEmpty(otp.Text))
                {
                    AppGlobal.DisplayAlert("Error!", "Enter OTP for verification", "Close", "close.png", AppPathType.Icons, LorraRoTheme.Red);
                    return;
                }

                List<string> data = new List<string>();
                data.Add(currentuserid);
                data.Add("1");
                data.Add(TextEncryption.Encrypt(currentuseremail, AppGlobal.GetPassword));
                data.Add(TextEncryption.Encrypt(otp.Text, AppGlobal.GetPassword));
                // Uses the same reply rule and single server-switch retry as the send.
                string returnResult = await client.AuthenticateVerificationOTP(data);
                if (returnResult != "1")
                {
                    if (await client.ChangeToNextAvailableServiceServer())
                    {
                        returnResult = await client.AuthenticateVerificationOTP(data);
                    }
                }
                if (returnResult == "1")
                {
                    AppGlobal.DisplayAlert("Verification", "Email address verified", "Ok", "ok.png", AppPathType.Icons, LorraRoTheme.Green);
                    // The flag is set before the main page is replaced, so AppShell is created
                    // with it already true.
                    MyGlobal.IsLorraRoAccountLogged = true;
                    Application.Current.MainPage = new AppShell();
                }
                else
                {
                    // Any reply other than "1", including one caused by a server failure, is
                    // reported as a wrong code. The code box keeps its text and takes focus again
                    // for another try.
                    AppGlobal.DisplayAlert("InCorrect OTP!", "Please enter the correct OTP from the information sent to you through email.", "Close", "close.png", AppPathType.Icons, LorraRoTheme.Red);
                    otp.Focus();
                }
            }

        }        
    }

    /// <summary>
    /// Carries the new WebViewSource for a source change. The private setter means only the
    /// constructor assigns it.
    /// </summary>
    public class SourceChangedEventArgs : EventArgs
    {
        public WebViewSource Source { get; private set; }

        public SourceChangedEventArgs(WebViewSource source)
        {
            Source = source;
        }
    }

    /// <summary>
    /// Carries a string payload for a JavaScript action. As with SourceChangedEventArgs, the value
    /// is fixed at construction.
    /// </summary>
    public class JavaScriptActionEventArgs : EventArgs
    {
        public string Payload { get; private set; }

        public JavaScriptActionEventArgs(string payload)
        {
            Payload = payload;
        }
    }

}
