/*
 * Builds a scrolling settings screen in sections for security, notifications, sync and notebook
 * options, and saves each choice through the app database. Each checkbox's CheckedChanged handler
 * reads the stored value first and writes only when it differs. CheckSettings loads the stored
 * values about a second after construction, and setting those checkboxes fires the same handlers.
 * Changing the PIN or password, opening security questions, enabling biometric login and deleting
 * all pages each first read the stored PIN and password, use the PIN when one exists, and ask the
 * user to type it again in a pop-up. That entry is compared with the stored value after decryption
 * with AppGlobal.GetPassword.
 */
using CommunityToolkit.Maui.Core.Extensions;
using Plugin.Fingerprint;
using LorraRo;

namespace MyNoteBook;
/// <summary>
/// A LorraRoPage whose whole UI is built in code in the constructor. The checkbox fields are kept
/// as fields so CheckSettings can set them later from the database.
/// </summary>
public class SettingsPage : LorraRoPage
{
    /// <summary>
    /// Builds every section in order, attaches all handlers, hands the scroll view to
    /// SetPageContent, and only then starts CheckSettings. Every checkbox field must be assigned
    /// before that background load reads them.
    /// </summary>
    public SettingsPage()
    {
        Title = "Settings";
        TitleText = "Settings";

        // The shared instance used by the biometric handler and by CheckSettings. Other handlers
        // either create a fresh AppDatabase per call or use MyGlobal.MyDatabase.
        db = new AppDatabase();

        // Vertical stack that holds every section. It is wrapped in a ScrollView at the end so the
        // long list can scroll.
        var content = new StackLayout
        {
            Padding = 10,
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.StartAndExpand,
        };

        #region Security settings

        // Section heading. The next label has no text, a black background and a height of 5, so it
        // draws a horizontal divider under the heading.
        content.Children.Add(new Label { Text = "Security options", FontSize = 25, FontAttributes = FontAttributes.Bold, Padding = new Thickness(0, 10) });
        content.Children.Add(new Label { BackgroundColor = Colors.Black, Margin = new Thickness(0, 10), HeightRequest = 5, HorizontalOptions = LayoutOptions.FillAndExpand });

        content.Children.Add(new Label { FontSize = 18, Text = "MyNoteBook UnLock PIN / Password", Padding = 5 });

        // Opens a two-stage pop-up. The first stage checks the current secret, and the second
        // collects and confirms the new one. Whether it works on the PIN or the password depends
        // on which one is stored.
        var changepin = new LorraRoButton { Text = "Change PIN / Password", ImageSource = ImageSource.FromFile(AppGlobal.GetAppIconPath("key2.png")) };
        content.Children.Add(changepin);
        changepin.Clicked += async (s, e) =>
        {
            // Both values are read on every click, so the dialog reflects what is stored now and
            // not at page load. A non-empty PIN takes precedence over a password. If neither is
            // stored, the click does nothing.
            var pin = await new AppDatabase().GetAppPIN();
            var pass = await new AppDatabase().GetAppPassword();

            if (!string.IsNullOrEmpty(pin))
            {
                // Declared as null before the pop-up exists so the button handler below can
                // capture it. It is assigned when DisplayAlert returns, which happens before the
                // user can press the button.
                LorraRoPopUp alert = null;
                StackLayout alertcontent = new StackLayout
                {
                    Padding = 5,
                    BackgroundColor = Colors.AliceBlue
                };

                alertcontent.Children.Add(new Image { Source = ImageSource.FromFile(AppGlobal.GetAppIconPath("securitylock.png")), HorizontalOptions = LayoutOptions.CenterAndExpand, HeightRequest = 100 });
                var enterpass1 = new Label { Text = "Enter PIN", FontSize = 18, Margin = new Thickness(0, 10, 0, 0), HorizontalOptions = LayoutOptions.CenterAndExpand };
                alertcontent.Children.Add(enterpass1);
                // Numeric keyboard for PIN entry, masked, and capped at 20 characters. The same
                // entry first takes the old PIN and later the new one.
                var password = new LorraRoEntry { WidthRequest = 250, ImageSource = AppGlobal.GetAppIconPath("key2.png"), Ispassword = true, MaxLength = 20, KeyboardType = Keyboard.Numeric };
                // The re-entry label and field stay hidden until the old PIN has been verified,
                // then the second stage makes them visible.
                var enterpass2 = new Label { IsVisible = false, Text = "RE-Enter new PIN", FontSize = 18, Margin = new Thickness(0, 10, 0, 0), HorizontalOptions = LayoutOptions.CenterAndExpand };
                var password2 = new LorraRoEntry { IsVisible = false, WidthRequest = 250, ImageSource = AppGlobal.GetAppIconPath("key2.png"), Ispassword = true, MaxLength = 20, KeyboardType = Keyboard.Numeric };
                var login = new LorraRoButton { Margin = 20, Text = "Next", ImageSource = AppGlobal.GetAppInternalDataPath(AppPathType.Icons, "forward.png"), HorizontalOptions = LayoutOptions.CenterAndExpand };
                // The button's Text doubles as the dialog state. "Next" means the old PIN is being
                // verified, and "Set PIN" means a new PIN is being entered.
                login.Clicked += async (s, e) =>
                {
                    // The empty check here applies only in the "Next" stage. The "Set PIN" stage
                    // has its own empty check below.
                    if (string.IsNullOrEmpty(password.Text) && login.Text == "Next")
                    {
                        AppGlobal.DisplayAlert("PIN Required", new Label { Margin = 5, Text = "Enter your existing pin to set new PIN.", FontSize = 18 }, LorraRoTheme.Red, "OK");
                        return;
                    }

                    // In the first stage the typed text must equal the decrypted stored PIN. Once
                    // the text has left "Next", the old-PIN comparison is bypassed because the
                    // field now holds the new PIN. Example: stored PIN 123456, user types 123456
                    // and presses Next, the strings match, and the text is not "Set PIN", so the
                    // else branch below switches stages.
                    if (password.Text == TextEncryption.Decrypt(pin, AppGlobal.GetPassword) || login.Text != "Next")
                    {
                        // Second stage: checks run in order for empty entry, too short, and
                        // mismatch with the re-entered field. The first check that fails refocuses
                        // the offending field and returns without saving.
                        if (login.Text == "Set PIN")
                        {
                            if (string.IsNullOrEmpty(password.Text))
                            {
                                AppGlobal.DisplayAlert("MyNoteBook PIN", "Please enter your PIN", "Close", "close.png", AppPathType.Icons, LorraRoTheme.Red);
                                password.Focus();
                                return;
                            }
                            else if (password.Text.Length < 6)
                            {
                                // Reached for fewer than six characters, for example "12345" of
                                // length 5. Together with MaxLength the accepted length is 6 to
                                // 20.
                                AppGlobal.DisplayAlert("MyNoteBook PIN", "6 digits PIN is required", "Close", "close.png", AppPathType.Icons, LorraRoTheme.Red);
                                password.Focus();
                                return;
                            }
                            else if (password.Text != password2.Text)
                            {
                                // Both fields must match exactly. For example, 654321 and 654320
                                // are rejected and focus moves to the second field.
                                AppGlobal.DisplayAlert("PIN mis-matched", "Please re-enter your PIN", "Close", "close.png", AppPathType.Icons, LorraRoTheme.Red);
                                password2.Focus();
                                return;
                            }
                            else
                            {
                                // The new PIN is encrypted with the same AppGlobal.GetPassword key
                                // used for decryption above, so the next check by any dialog in
                                // this page compares against it.
                                await new AppDatabase().SetAppPIN(TextEncryption.Encrypt(password.Text, AppGlobal.GetPassword));
                                AppGlobal.DisplayAlert("Pin Changed", "Login PIN changed successfully", "Ok", "", AppPathType.Icons, LorraRoTheme.Blue);
                                await Task.Delay(500);
                                // Closes the pop-up captured in alert. It was assigned when
                                // DisplayAlert returned below.
                                alert.ClosePopUp();
                            }
                        }
                        else
                        {
                            // Switches to the second stage. The entry is cleared so the old PIN
                            // typed for verification does not carry over as the new one. The
                            // button text becomes "Set PIN", which the next click tests.
                            enterpass1.Text = "Enter new PIN";
                            password.Text = "";
                            login.Text = "Set PIN";
                            enterpass2.IsVisible = true;
                            password2.IsVisible = true;
                            login.ImageSource = ImageSource.FromFile(AppGlobal.GetAppIconPath("securitylock.png"));
                        }
                    }
                    else
                    {
                        AppGlobal.DisplayAlert("InCorrect PIN", new Label { Margin = 5, Text = "Enter your existing correct pin to set new pin.", FontSize = 18 }, LorraRoTheme.Red, "OK");
                    }
                };
                alertcontent.Children.Add(password);
                alertcontent.Children.Add(enterpass2);
                alertcontent.Children.Add(password2);
                alertcontent.Children.Add(login);
                // DisplayAlert returns the pop-up instance it shows, and that instance is stored
                // for the button handler to close. The empty string is passed where other calls
                // give a button caption.
                alert = await AppGlobal.DisplayAlert("Change PIN", alertcontent, LorraRoTheme.Green, "");
                // Focus is set after the pop-up is shown so the keyboard opens on the entry.
                password.Focus();
            }
            else if (!string.IsNullOrEmpty(pass))
            {

                // Password variant of the same two-stage flow. The keyboard is not restricted to
                // digits, and the state text is "Set PassWord" instead of "Set PIN". The handler's
                // comparisons must use these exact strings.
                LorraRoPopUp alert = null;
                StackLayout alertcontent = new StackLayout
                {
                    Padding = 5,
                    BackgroundColor = Colors.AliceBlue
                };

                alertcontent.Children.Add(new Image { Source = ImageSource.FromFile(AppGlobal.GetAppIconPath("securitylock.png")), HorizontalOptions = LayoutOptions.CenterAndExpand, HeightRequest = 100 });
                var enterpass1 = new Label { Text = "Enter PassWord", FontSize = 18, Margin = new Thickness(0, 10, 0, 0), HorizontalOptions = LayoutOptions.CenterAndExpand };
                alertcontent.Children.Add(enterpass1);
                var password = new LorraRoEntry { WidthRequest = 250, ImageSource = AppGlobal.GetAppIconPath("key2.png"), Ispassword = true, MaxLength = 20 };
                var enterpass2 = new Label { IsVisible = false, Text = "RE-Enter new PassWord", FontSize = 18, Margin = new Thickness(0, 10, 0, 0), HorizontalOptions = LayoutOptions.CenterAndExpand };
                var password2 = new LorraRoEntry { IsVisible = false, WidthRequest = 250, ImageSource = AppGlobal.GetAppIconPath("key2.png"), Ispassword = true, MaxLength = 20 };
                var login = new LorraRoButton { Margin = 20, Text = "Next", ImageSource = AppGlobal.GetAppInternalDataPath(AppPathType.Icons, "forward.png"), HorizontalOptions = LayoutOptions.CenterAndExpand };
                login.Clicked += async (s, e) =>
                {
                    if (string.IsNullOrEmpty(password.Text) && login.Text == "Next")
                    {
                        AppGlobal.DisplayAlert("PassWord Required", new Label { Margin = 5, Text = "Enter your existing password to set new password.", FontSize = 18 }, LorraRoTheme.Red, "OK");
                        return;
                    }

                    // Same rule as the PIN branch: verify against the decrypted stored password
                    // only while the button reads "Next".
                    if (password.Text == TextEncryption.Decrypt(pass, AppGlobal.GetPassword) || login.Text != "Next")
                    {
                        if (login.Text == "Set PassWord")
                        {
                            if (string.IsNullOrEmpty(password.Text))
                            {
                                AppGlobal.DisplayAlert("MyNoteBook PassWord", "Please enter your PassWord", "Close", "close.png", AppPathType.Icons, LorraRoTheme.Red);
                                password.Focus();
                                return;
                            }
                            else if (password.Text.Length < 6)
                            {
                                // Minimum length is six characters here too. With MaxLength 20 the
                                // accepted range is 6 to 20.
                                AppGlobal.DisplayAlert("MyNoteBook PassWord", "Minimum 6 character password is required", "Close", "close.png", AppPathType.Icons, LorraRoTheme.Red);
                                password.Focus();
                                return;
                            }
                            else if (password.Text != password2.Text)
                            {
                                AppGlobal.DisplayAlert("PassWord mis-matched", "Please re-enter your PassWord", "Close", "close.png", AppPathType.Icons, LorraRoTheme.Red);
                                password2.Focus();
                                return;
                            }
                            else
                            {
                                // Stores the encrypted new password with the same key used for
                                // decryption.
                                await new AppDatabase().SetAppPassword(TextEncryption.Encrypt(password.Text, AppGlobal.GetPassword));
                                AppGlobal.DisplayAlert("PassWord Changed", "Login PassWord changed successfully", "Ok", "", AppPathType.Icons, LorraRoTheme.Blue);
                                await Task.Delay(500);
                                alert.ClosePopUp();
                            }
                        }
                        else
                        {
                            // Enters the new-password stage. It clears the entry and sets the
                            // button text that the handler tests on the next click.
                            enterpass1.Text = "Enter new PassWord";
                            password.Text = "";
                            login.Text = "Set PassWord";
                            enterpass2.IsVisible = true;
                            password2.IsVisible = true;
                            login.ImageSource = ImageSource.FromFile(AppGlobal.GetAppIconPath("securitylock.png"));
                        }
                    }
                    else
                    {
                        AppGlobal.DisplayAlert("InCorrect PassWord", new Label { Margin = 5, Text = "Enter your existing correct password to set new password.", FontSize = 18 }, LorraRoTheme.Red, "OK");
                    }
                };
                alertcontent.Children.Add(password);
                alertcontent.Children.Add(enterpass2);
                alertcontent.Children.Add(password2);
                alertcontent.Children.Add(login);
                alert = await AppGlobal.DisplayAlert("Change Password", alertcontent, LorraRoTheme.Green, "");
                password.Focus();
            }
        };

        // Gate in front of the security questions screen. The user must give the current PIN, or
        // the password if no PIN is stored, before navigation.
        var securityquestions = new LorraRoButton { Text = "Security Questions", ImageSource = ImageSource.FromFile(AppGlobal.GetAppIconPath("questions.png")) };
        content.Children.Add(securityquestions);
        securityquestions.Clicked += async (s, e) =>
        {
            // As with changing credentials, the PIN wins when both are stored, and nothing opens
            // when neither is.
            var pin = await new AppDatabase().GetAppPIN();
            var pass = await new AppDatabase().GetAppPassword();

            if (!string.IsNullOrEmpty(pin))
            {
                LorraRoPopUp alert = null;
                StackLayout alertcontent = new StackLayout
                {
                    Padding = 5,
                    BackgroundColor = Colors.AliceBlue
                };

                alertcontent.Children.Add(new Image { Source = ImageSource.FromFile(AppGlobal.GetAppIconPath("securitylock.png")), HorizontalOptions = LayoutOptions.CenterAndExpand, HeightRequest = 100 });
                alertcontent.Children.Add(new Label { Text = "Enter PIN", FontSize = 18, Margin = new Thickness(0, 10, 0, 0), HorizontalOptions = LayoutOptions.CenterAndExpand });
                var password = new LorraRoEntry { WidthRequest = 250, ImageSource = AppGlobal.GetAppIconPath("key2.png"), Ispassword = true, MaxLength = 20, KeyboardType = Keyboard.Numeric };
                var enterpass2 = new Label { IsVisible = false, Text = "RE-Enter new PIN", FontSize = 18, Margin = new Thickness(0, 10, 0, 0), HorizontalOptions = LayoutOptions.CenterAndExpand };
                var password2 = new LorraRoEntry { IsVisible = false, WidthRequest = 250, ImageSource = AppGlobal.GetAppIconPath("key2.png"), Ispassword = true, MaxLength = 20, KeyboardType = Keyboard.Numeric };
                // This dialog has a single stage. The button keeps the text "Open" throughout, so
                // the empty check below always applies.
                var login = new LorraRoButton { Margin = 20, Text = "Open", ImageSource = AppGlobal.GetAppInternalDataPath(AppPathType.Icons, "forward.png"), HorizontalOptions = LayoutOptions.CenterAndExpand };
                login.Clicked += async (s, e) =>
                {
                    if (string.IsNullOrEmpty(password.Text) && login.Text == "Open")
                    {
                        AppGlobal.DisplayAlert("PIN Required", new Label { Margin = 5, Text = "Enter your pin to open security questions.", FontSize = 18 }, LorraRoTheme.Red, "OK");
                        return;
                    }

                    // Every click compares against the decrypted PIN. There is no stage bypass
                    // here, unlike the change-PIN dialog.
                    if (password.Text == TextEncryption.Decrypt(pin, AppGlobal.GetPassword))
                    {
                        // The pop-up is closed before the main page is replaced, and the
                        // half-second pause runs between the two.
                        alert.ClosePopUp();
                        await Task.Delay(500);
                        // Replaces the whole Application.MainPage, not a navigation push, so
                        // leaving that screen depends on what SecurityQuestions itself does.
                        Application.Current.MainPage = new SecurityQuestions(true);
                    }
                    else
                    {
                        AppGlobal.DisplayAlert("InCorrect PIN", new Label { Margin = 5, Text = "Enter your pin to open security questions.", FontSize = 18 }, LorraRoTheme.Red, "OK");
                    }
                };
                alertcontent.Children.Add(password);
                alertcontent.Children.Add(enterpass2);
                alertcontent.Children.Add(password2);
                alertcontent.Children.Add(login);
                alert = await AppGlobal.DisplayAlert("Security Questions", alertcontent, LorraRoTheme.Green, "");
                password.Focus();
            }
            else if (!string.IsNullOrEmpty(pass))
            {

                LorraRoPopUp alert = null;
                StackLayout alertcontent = new StackLayout
                {
                    Padding = 5,
                    BackgroundColor = Colors.AliceBlue
                };

                alertcontent.Children.Add(new Image { Source = ImageSource.FromFile(AppGlobal.GetAppIconPath("securitylock.png")), HorizontalOptions = LayoutOptions.CenterAndExpand, HeightRequest = 100 });
                alertcontent.Children.Add(new Label { Text = "Enter PassWord", FontSize = 18, Margin = new Thickness(0, 10, 0, 0), HorizontalOptions = LayoutOptions.CenterAndExpand });
                var password = new LorraRoEntry { WidthRequest = 250, ImageSource = AppGlobal.GetAppIconPath("key2.png"), Ispassword = true, MaxLength = 20 };
                var enterpass2 = new Label { IsVisible = false, Text = "RE-Enter new PassWord", FontSize = 18, Margin = new Thickness(0, 10, 0, 0), HorizontalOptions = LayoutOptions.CenterAndExpand };
                var password2 = new LorraRoEntry { IsVisible = false, WidthRequest = 250, ImageSource = AppGlobal.GetAppIconPath("key2.png"), Ispassword = true, MaxLength = 20 };
                var login = new LorraRoButton { Margin = 20, Text = "Open", ImageSource = AppGlobal.GetAppInternalDataPath(AppPathType.Icons, "forward.png"), HorizontalOptions = LayoutOptions.CenterAndExpand };
                login.Clicked += async (s, e) =>
                {
                    if (string.IsNullOrEmpty(password.Text) && login.Text == "Open")
                    {
                        AppGlobal.DisplayAlert("PassWord Required", new Label { Margin = 5, Text = "Enter your password to open security questions.", FontSize = 18 }, LorraRoTheme.Red, "OK");
                        return;
                    }

                    // Password branch of the same gate: the typed text must equal the decrypted
                    // stored password.
                    if (password.Text == TextEncryption.Decrypt(pass, AppGlobal.GetPassword))
                    {

                        alert.ClosePopUp();
                        await Task.Delay(500);
                        Application.Current.MainPage = new SecurityQuestions(true);
                    }
                    else
                    {
                        AppGlobal.DisplayAlert("InCorrect PassWord", new Label { Margin = 5, Text = "Enter your correct password to open security questions.", FontSize = 18 }, LorraRoTheme.Red, "OK");
                    }
                };
                alertcontent.Children.Add(password);
                alertcontent.Children.Add(enterpass2);
                alertcontent.Children.Add(password2);
                alertcontent.Children.Add(login);
                alert = await AppGlobal.DisplayAlert("Security Questions", alertcontent, LorraRoTheme.Green, "");
                password.Focus();
            }
        };

        // Checkbox for biometric login. Its handler prompts for the current PIN or password before
        // saving the enabled state. Disabling it needs no prompt.
        biometric = new CheckBox();
        biometric.CheckedChanged += async (s, e) =>
        {
            // Setting IsChecked in code (as CheckSettings does) raises this event too, so each
            // branch first compares with the stored status.
            if (e.Value == true)
            {
                // Already enabled in the database, so the event came from loading the stored state
                // or from a repeat. Returning here avoids asking for the PIN again.
                if (await db.GetFingerPrintAvailabilityStatus() == true)
                    return;

                // Fresh reads decide which credential to ask for. The PIN is preferred, then the
                // password. If neither is stored, the user is offered a route to set one.
                var pin = await new AppDatabase().GetAppPIN();
                var pass = await new AppDatabase().GetAppPassword();
                if (!string.IsNullOrEmpty(pin))
                {
                    LorraRoPopUp alert = null;
                    StackLayout alertcontent = new StackLayout
                    {
                        Padding = 5,
                        BackgroundColor = Colors.AliceBlue
                    };

                    alertcontent.Children.Add(new Image { Source = ImageSource.FromFile(AppGlobal.GetAppIconPath("securitylock.png")), HorizontalOptions = LayoutOptions.CenterAndExpand, HeightRequest = 100 });
                    alertcontent.Children.Add(new Label { Text = "Enter PIN to enable biometric authentication option.", FontSize = 18, Margin = new Thickness(0, 10, 0, 0), HorizontalOptions = LayoutOptions.CenterAndExpand, HorizontalTextAlignment = TextAlignment.Center });
                    var password = new LorraRoEntry { WidthRequest = 250, ImageSource = AppGlobal.GetAppIconPath("key2.png"), Ispassword = true, MaxLength = 20, KeyboardType = Keyboard.Numeric };
                    // Single-stage dialog: one entry and one button. Success writes the biometric
                    // flag and closes the pop-up.
                    var login = new LorraRoButton { Margin = 20, Text = "Enable Biometric", ImageSource = AppGlobal.GetAppInternalDataPath(AppPathType.Icons, "fingerprint4.png"), HorizontalOptions = LayoutOptions.CenterAndExpand };
                    login.Clicked += async (s, e) =>
                    {
                        if (string.IsNullOrEmpty(password.Text))
                        {
                            AppGlobal.DisplayAlert("PIN Required", new Label { Margin = 5, HorizontalOptions = LayoutOptions.CenterAndExpand, HorizontalTextAlignment = TextAlignment.Center, Text = "Enter your pin to enable biometric authentication option.", FontSize = 18 }, LorraRoTheme.Red, "OK");
                            return;
                        }

                        // Only an exact match with the decrypted stored PIN enables biometric
                        // login. A wrong entry shows an alert and leaves the dialog open for
                        // another try.
                        if (password.Text == TextEncryption.Decrypt(pin, AppGlobal.GetPassword))
                        {
                            // The flag is written through the shared db instance, the same one
                            // whose GetFingerPrintAvailabilityStatus CheckSettings and the early
                            // return above read.
                            await db.Update_IsFingerPrintEnabled(true);
                            await Task.Delay(500);
                            alert.ClosePopUp();
                        }
                        else
                        {
                            AppGlobal.DisplayAlert("InCorrect PIN", new Label { Margin = 5, HorizontalOptions = LayoutOptions.CenterAndExpand, HorizontalTextAlignment = TextAlignment.Center, Text = "Enter your correct pin to enable biometric authentication option.", FontSize = 18 }, LorraRoTheme.Red, "OK");
                        }
                    };
                    alertcontent.Children.Add(password);
                    alertcontent.Children.Add(login);
                    // The pop-up is shown after its content and handler are fully built, and the
                    // returned instance is kept for the handler to close.
                    alert = await AppGlobal.DisplayAlert("Biometric Authentication", alertcontent, LorraRoTheme.Green, "");
                    password.Focus();
                }
                else if (!string.IsNullOrEmpty(pass))
                {

                    LorraRoPopUp alert = null;
                    StackLayout alertcontent = new StackLayout
                    {
                        Padding = 5,
                        BackgroundColor = Colors.AliceBlue
                    };

                    alertcontent.Children.Add(new Image { Source = ImageSource.FromFile(AppGlobal.GetAppIconPath("securitylock.png")), HorizontalOptions = LayoutOptions.CenterAndExpand, HeightRequest = 100 });
                    alertcontent.Children.Add(new Label { Text = "Enter PassWord to enable biometric authentication option.", FontSize = 18, Margin = new Thickness(0, 10, 0, 0), HorizontalOptions = LayoutOptions.CenterAndExpand, HorizontalTextAlignment = TextAlignment.Center });
                    // Password variant: a free-text keyboard, otherwise the same flow and the same
                    // database write as the PIN variant.
                    var password = new LorraRoEntry { WidthRequest = 250, ImageSource = AppGlobal.GetAppIconPath("key2.png"), Ispassword = true, MaxLength = 20 };
                    var login = new LorraRoButton { Margin = 20, Text = "Enable Biometric", ImageSource = AppGlobal.GetAppInternalDataPath(AppPathType.Icons, "fingerprint4.png"), HorizontalOptions = LayoutOptions.CenterAndExpand };
                    login.Clicked += async (s, e) =>
                    {
                        if (string.IsNullOrEmpty(password.Text))
                        {
                            AppGlobal.DisplayAlert("PassWord Required", new Label { Margin = 5, HorizontalOptions = LayoutOptions.CenterAndExpand, HorizontalTextAlignment = TextAlignment.Center, Text = "Enter your password to enable biometric authentication option.", FontSize = 18 }, LorraRoTheme.Red, "OK");
                            return;
                        }

                        // Compared with the decrypted stored password. Only a match sets the
                        // biometric flag.
                        if (password.Text == TextEncryption.Decrypt(pass, AppGlobal.GetPassword))
                        {
                            await db.Update_IsFingerPrintEnabled(true);
                            await Task.Delay(500);
                            alert.ClosePopUp();
                        }
                        else
                        {
                            AppGlobal.DisplayAlert("InCorrect PassWord", new Label { Margin = 5, HorizontalOptions = LayoutOptions.CenterAndExpand, HorizontalTextAlignment = TextAlignment.Center, Text = "Enter your correct password to enable biometric authentication option.", FontSize = 18 }, LorraRoTheme.Red, "OK");
                        }
                    };
                    alertcontent.Children.Add(password);
                    alertcontent.Children.Add(login);
                    alert = await AppGlobal.DisplayAlert("Biometric Authentication", alertcontent, LorraRoTheme.Green, "");
                    password.Focus();
                }

                else
                {
                    // No PIN or password is stored, so biometric login cannot be tied to either.
                    // The callback receives the chosen button as an int compared with
                    // PopupResponseType.
                    AppGlobal.DisplayAlert("Set Pin / PassWord", new Label { Text = "You must set Pin / PassWord to enable biometric authentication option. Do you want to set your PIN / PassWord now ?", FontSize = 18, Padding = 10 }, LorraRoTheme.Blue, "Yes", "ok.png", "No", "cancel.png","","",true,(choice)=> { 
                    
                        // Only the Yes choice acts. Any other choice just closes the prompt.
                        if(choice == (int)PopupResponseType.Yes)
                        {
                            // Replaces the main page with a new Settings instance. Settings is a
                            // different type from this SettingsPage class.
                            Application.Current.MainPage = new Settings();
                        }
                    
                    });
                }
            }
            else if (e.Value == false)
            {
                // Already disabled in the database, for example when CheckSettings loads an
                // unchecked state, so there is nothing to write.
                if (await db.GetFingerPrintAvailabilityStatus() == false)
                    return;

                // Turning biometric login off needs no PIN or password.
                await db.Update_IsFingerPrintEnabled(false);
            }
        };

        var bio = new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.StartAndExpand };
        bio.Children.Add(biometric);
        bio.Children.Add(new Label { FontSize = 18, Text = "Enable Biometric Login", VerticalOptions = LayoutOptions.CenterAndExpand, VerticalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.StartAndExpand });
        content.Children.Add(bio);

        #endregion

        #region Notification settings

        content.Children.Add(new Label { Text = "Notification Options", FontSize = 25, FontAttributes = FontAttributes.Bold, Padding = new Thickness(0, 10) });
        content.Children.Add(new Label { BackgroundColor = Colors.Black, Margin = new Thickness(0, 10), HeightRequest = 5, HorizontalOptions = LayoutOptions.FillAndExpand });

        // Task notification toggle. The handler mirrors the checkbox into the database only when
        // the stored value differs, so the load in CheckSettings does not cause a second write.
        taskalert = new CheckBox();
        taskalert.CheckedChanged += async (s, e) =>
        {
            if (e.Value == true)
            {
                // Example: the user checks the box while the stored value is false, so true is
                // written. If CheckSettings had just set it from a stored true, the read returns
                // true and nothing is written.
                if (await MyGlobal.MyDatabase.IsTaskAlertEnabled() == false)
                {
                    await MyGlobal.MyDatabase.SetTaskAlertStatus(true);
                }
            }
            else if (e.Value == false)
            {
                if (await MyGlobal.MyDatabase.IsTaskAlertEnabled() == true)
                {
                    await MyGlobal.MyDatabase.SetTaskAlertStatus(false);
                }
            }
        };
        var tasksn = new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.StartAndExpand };
        tasksn.Children.Add(taskalert);
        tasksn.Children.Add(new Label { FontSize = 18, Text = "Enable task notification alerts", VerticalOptions = LayoutOptions.CenterAndExpand, VerticalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.StartAndExpand });
        content.Children.Add(tasksn);



        // Toggle for clearing shown task notifications when the app opens. It uses the same
        // read-compare-write pattern as the task alert toggle.
        autoclearalerts = new CheckBox();
        autoclearalerts.CheckedChanged += async (s, e) =>
        {
            if (e.Value == true)
            {
                // A write happens only when the stored value is false and the box became checked,
                // or the reverse in the branch below.
                if (await MyGlobal.MyDatabase.IsAutoClearAlertEnabled() == false)
                {
                    await MyGlobal.MyDatabase.SetAutoClearAlertStatus(true);
                }
            }
            else if (e.Value == false)
            {
                if (await MyGlobal.MyDatabase.IsAutoClearAlertEnabled() == true)
                {
                    await MyGlobal.MyDatabase.SetAutoClearAlertStatus(false);
                }
            }
        };
        var acla = new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.StartAndExpand };
        acla.Children.Add(autoclearalerts);
        acla.Children.Add(new Label { FontSize = 18, Text = "Auto clear displayed task notifications on App open", VerticalOptions = LayoutOptions.CenterAndExpand, VerticalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.StartAndExpand });
        content.Children.Add(acla);
        #endregion

        #region Synchronisation settings

        content.Children.Add(new Label { Text = "Sync Options", FontSize = 25, FontAttributes = FontAttributes.Bold, Padding = new Thickness(0, 10) });
        content.Children.Add(new Label { BackgroundColor = Colors.Black, Margin = new Thickness(0, 10), HeightRequest = 5, HorizontalOptions = LayoutOptions.FillAndExpand });

        // Auto sync toggle. Enabling it also checks whether the user is signed in.
        autosync = new CheckBox();
        autosync.CheckedChanged += async (s, e) =>
        {
            if (e.Value == true)
            {
                if (await MyGlobal.MyDatabase.IsAutoSyncEnabled() == false)
                {
                    // The option is saved as enabled even when no account is signed in. The
                    // sign-in prompt below does not undo it.
                    await MyGlobal.MyDatabase.SetAutoSyncOption(true);

                    // When not signed in, the user is shown a notice and the Shell flyout is
                    // opened.
                    if (MyGlobal.IsLorraRoAccountLogged == false)
                    {
                        AppGlobal.DisplayAlert("LogIn ", "Kindly login into your account for auto synchronisation", "Ok", "", AppPathType.Icons, LorraRoTheme.Blue);
                        // Opening the Shell flyout presents the menu to the user and assumes
                        // Shell.Current exists at this point.
                        Shell.Current.FlyoutIsPresented = true;
                    }
                }
            }
            else if (e.Value == false)
            {
                if (await MyGlobal.MyDatabase.IsAutoSyncEnabled() == true)
                {
                    await MyGlobal.MyDatabase.SetAutoSyncOption(false);
                }
            }
        };
        var autosynchdup = new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.StartAndExpand };
        autosynchdup.Children.Add(autosync);
        autosynchdup.Children.Add(new Label { FontSize = 18, Text = "Enable auto synchronisation", VerticalOptions = LayoutOptions.CenterAndExpand, VerticalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.StartAndExpand });
        content.Children.Add(autosynchdup);

        #endregion

        #region set up options

        content.Children.Add(new Label { Text = "MyNoteBook options", FontSize = 25, FontAttributes = FontAttributes.Bold, Padding = new Thickness(0, 10) });
        content.Children.Add(new Label { BackgroundColor = Colors.Black, Margin = new Thickness(0, 10), HeightRequest = 5, HorizontalOptions = LayoutOptions.FillAndExpand });

        content.Children.Add(new Label { FontSize = 18, Text = "Delete All Pages", Padding = 5 });

        // Deleting all pages takes two confirmations: a Yes/Cancel prompt, then re-entry of the
        // PIN or password.
        var delBtn = new LorraRoButton { Text = "Delete All Pages", ImageSource = ImageSource.FromFile(AppGlobal.GetAppIconPath("delete.png")) };
        content.Children.Add(delBtn);
        delBtn.Clicked += (s, e) =>
        {
            // The async callback runs only after the user picks a button. The boolean argument
            // here is false, while the biometric and security-question prompts pass true.
            AppGlobal.DisplayAlert("Delete All Pages", new Label { Text = "Are you sure to delete all the pages.", FontSize = 18, Margin = 5 }, LorraRoTheme.Orange, "Delete", "delete.png", "Cancel", "cancel.png", "", "", false, async (choice) =>
            {
                // Anything other than Yes, including Cancel, ends the flow before any credential
                // is read.
                if (choice != (int)PopupResponseType.Yes)
                    return;

                // As elsewhere the PIN takes precedence. If neither a PIN nor a password is
                // stored, the flow ends here after the confirmation and nothing is deleted.
                var pin = await new AppDatabase().GetAppPIN();
                var pass = await new AppDatabase().GetAppPassword();

                if (!string.IsNullOrEmpty(pin))
                {

                    LorraRoPopUp alert = null;
                    StackLayout alertcontent = new StackLayout
                    {
                        Padding = 5,
                        BackgroundColor = Colors.AliceBlue
                    };

                    // The PIN version of this dialog shows only a text label, while the password
                    // version below also shows the lock image.
                    alertcontent.Children.Add(new Label { Margin = new Thickness(0, 10, 0, 0), HorizontalOptions = LayoutOptions.CenterAndExpand, HorizontalTextAlignment = TextAlignment.Center, Text = "Enter PIN to delete all MyNoteBook pages.", FontSize = 18 });
                    var password = new LorraRoEntry { WidthRequest = 250, ImageSource = AppGlobal.GetAppIconPath("key2.png"), Ispassword = true, MaxLength = 20, KeyboardType = Keyboard.Numeric };
                    var del = new LorraRoButton { Margin = 20, Text = "Delete All Pages", ImageSource = AppGlobal.GetAppInternalDataPath(AppPathType.Icons, "delete.png"), HorizontalOptions = LayoutOptions.CenterAndExpand };
                    del.Clicked += async (s, e) =>
                    {
                        if (string.IsNullOrEmpty(password.Text))
                        {
                            AppGlobal.DisplayAlert("PIN Required", new Label { Margin = 5, HorizontalOptions = LayoutOptions.CenterAndExpand, HorizontalTextAlignment = TextAlignment.Center, Text = "Enter your pin to delete all MyNoteBook pages..", FontSize = 18 }, LorraRoTheme.Red, "OK");
                            return;
                        }

                        // Pages are deleted only on an exact match with the decrypted stored PIN.
                        // A wrong entry leaves the dialog open.
                        if (password.Text == TextEncryption.Decrypt(pin, AppGlobal.GetPassword))
                        {
                            // Deletes every page through MyGlobal.MyDatabase, then reloads the
                            // main page's list so it no longer shows deleted pages.
                            await MyGlobal.MyDatabase.DeleteAllPages();
                            // Assumes MyGlobal.MyAppMainPage is set. This call is made without the
                            // null check that the close-button handler uses.
                            MyGlobal.MyAppMainPage.RetrievePageItems();
                            await Task.Delay(500);
                            alert.ClosePopUp();
                        }
                        else
                        {
                            AppGlobal.DisplayAlert("InCorrect PIN", new Label { Margin = 5, HorizontalOptions = LayoutOptions.CenterAndExpand, HorizontalTextAlignment = TextAlignment.Center, Text = "Enter your correct pin to delete all MyNoteBook pages.", FontSize = 18 }, LorraRoTheme.Red, "OK");
                        }
                    };
                    alertcontent.Children.Add(password);
                    alertcontent.Children.Add(del);
                    alert = await AppGlobal.DisplayAlert("Delete All Pages", alertcontent, LorraRoTheme.Orange, "");
                    password.Focus();
                }
                else if (!string.IsNullOrEmpty(pass))
                {

                    LorraRoPopUp alert = null;
                    StackLayout alertcontent = new StackLayout
                    {
                        Padding = 5,
                        BackgroundColor = Colors.AliceBlue
                    };

                    // Password variant, with a lock image above the prompt and a free-text
                    // keyboard.
                    alertcontent.Children.Add(new Image { Source = ImageSource.FromFile(AppGlobal.GetAppIconPath("securitylock.png")), HorizontalOptions = LayoutOptions.CenterAndExpand, HeightRequest = 100 });
                    alertcontent.Children.Add(new Label { Text = "Enter PassWord to delete all MyNoteBook pages.", FontSize = 18, Margin = new Thickness(0, 10, 0, 0), HorizontalOptions = LayoutOptions.CenterAndExpand, HorizontalTextAlignment = TextAlignment.Center });
                    var password = new LorraRoEntry { WidthRequest = 250, ImageSource = AppGlobal.GetAppIconPath("key2.png"), Ispassword = true, MaxLength = 20 };
                    var del = new LorraRoButton { Margin = 20, Text = "Delete All Pages", ImageSource = AppGlobal.GetAppInternalDataPath(AppPathType.Icons, "delete.png"), HorizontalOptions = LayoutOptions.CenterAndExpand };
                    del.Clicked += async (s, e) =>
                    {
                        if (string.IsNullOrEmpty(password.Text))
                        {
                            AppGlobal.DisplayAlert("PassWord Required", new Label { Margin = 5, HorizontalOptions = LayoutOptions.CenterAndExpand, HorizontalTextAlignment = TextAlignment.Center, Text = "Enter your password to delete all MyNoteBook pages.", FontSize = 18 }, LorraRoTheme.Red, "OK");
                            return;
                        }

                        // Compares against the decrypted stored password before the same delete
                        // and refresh as the PIN variant.
                        if (password.Text == TextEncryption.Decrypt(pass, AppGlobal.GetPassword))
                        {
                            await MyGlobal.MyDatabase.DeleteAllPages();
                            MyGlobal.MyAppMainPage.RetrievePageItems();
                            await Task.Delay(500);
                            alert.ClosePopUp();
                        }
                        else
                        {
                            AppGlobal.DisplayAlert("InCorrect PassWord", new Label { Margin = 5, HorizontalOptions = LayoutOptions.CenterAndExpand, HorizontalTextAlignment = TextAlignment.Center, Text = "Enter your correct password to delete all MyNoteBook pages.", FontSize = 18 }, LorraRoTheme.Red, "OK");
                        }
                    };
                    alertcontent.Children.Add(password);
                    alertcontent.Children.Add(del);
                    alert = await AppGlobal.DisplayAlert("Delete All Pages", alertcontent, LorraRoTheme.Orange, "");
                    password.Focus();
                }
            });
        };

        // Toggle for the main page's close button. The handler applies the change to the live UI
        // at once, then persists it.
        closebutton = new CheckBox();
        closebutton.CheckedChanged += async (s, e) =>
        {
            // The global flag and the live button are updated only when the main page exists. The
            // database write below runs either way.
            if (MyGlobal.MyAppMainPage is not null)
            {
                // Sets MyGlobal.ShowClosebutton to the new value first. The main page's closebook
                // button, when present, then follows the same value immediately.
                MyGlobal.ShowClosebutton = e.Value;
                if (MyGlobal.MyAppMainPage.closebook is not null)
                    MyGlobal.MyAppMainPage.closebook.IsVisible = e.Value;
            }

            // Persists only when the stored value differs, which also avoids a rewrite when
            // CheckSettings restores the box.
            if (e.Value == true)
            {
                if (await MyGlobal.MyDatabase.IsCloseButtonEnabled() == false)
                {
                    await MyGlobal.MyDatabase.SetCloseButtonStatus(true);
                }
            }
            else if (e.Value == false)
            {
                if (await MyGlobal.MyDatabase.IsCloseButtonEnabled() == true)
                {
                    await MyGlobal.MyDatabase.SetCloseButtonStatus(false);
                }
            }
        };
        var closeButtonRow = new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.StartAndExpand };
        closeButtonRow.Children.Add(closebutton);
        closeButtonRow.Children.Add(new Label { FontSize = 18, Text = "Show MyNoteBook Close Button", VerticalOptions = LayoutOptions.CenterAndExpand, VerticalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.StartAndExpand });
        content.Children.Add(closeButtonRow);





        // Read-only first view toggle for pages. It sets a global flag for the running app and
        // stores the choice.
        pagepreview = new CheckBox();
        pagepreview.CheckedChanged += async (s, e) =>
        {
            if (MyGlobal.MyAppMainPage is not null)
            {
                // MyGlobal.InitiallyPageReadOnly is updated only when the main page exists. The
                // stored option is still written below.
                MyGlobal.InitiallyPageReadOnly = e.Value;
            }

            // Same compare-before-write rule as the other toggles, so loading the stored value in
            // CheckSettings writes nothing.
            if (e.Value == true)
            {
                if (await MyGlobal.MyDatabase.IsPagePreviewEnabled() == false)
                {
                    await MyGlobal.MyDatabase.SetPagePreviewOption(true);
                }
            }
            else if (e.Value == false)
            {
                if (await MyGlobal.MyDatabase.IsPagePreviewEnabled() == true)
                {
                    await MyGlobal.MyDatabase.SetPagePreviewOption(false);
                }
            }
        };
        var pagepreviewop = new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.StartAndExpand };
        pagepreviewop.Children.Add(pagepreview);
        pagepreviewop.Children.Add(new Label { FontSize = 18, Text = "Enable initial page view in readonly mode.", VerticalOptions = LayoutOptions.CenterAndExpand, VerticalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.StartAndExpand });
        content.Children.Add(pagepreviewop);

        #endregion
        // The full stack goes inside a ScrollView so all sections stay reachable on small screens.
        var scroll = new ScrollView { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, Content = content };

        SetPageContent(scroll);

        // Fire-and-forget load of the stored settings. It runs last so every checkbox field and
        // handler is already in place.
        Task.Run(CheckSettings);
    }

    /// <summary>
    /// Shared database instance, created in the constructor, used by the biometric handler and
    /// CheckSettings.
    /// </summary>
    AppDatabase db = null;
    /// <summary>
    /// Biometric checkbox, assigned in the constructor and set from the database in CheckSettings.
    /// </summary>
    CheckBox biometric = null;
    /// <summary>
    /// Loads every stored setting into its checkbox, then offers to set up security questions if
    /// the first one is empty. Each IsChecked assignment raises that checkbox's CheckedChanged
    /// handler, which is why the handlers compare against the database before acting.
    /// </summary>
    private async Task CheckSettings()
    {
        // Waits one second off the UI thread after construction before touching the controls.
        await Task.Delay(1000);
        // Checkbox and pop-up changes must run on the main thread, but this method is started with
        // Task.Run, so the work is marshalled back with MainThread.
        await MainThread.InvokeOnMainThreadAsync(async () =>
        {

            // The biometric value comes from the page's own db instance. The other toggles below
            // read MyGlobal.MyDatabase.
            biometric.IsChecked = await db.GetFingerPrintAvailabilityStatus();

            // Each assignment fires the matching handler. The stored value equals the new value,
            // so the handler finds nothing to write.
            taskalert.IsChecked = await MyGlobal.MyDatabase.IsTaskAlertEnabled();
            autoclearalerts.IsChecked = await MyGlobal.MyDatabase.IsAutoClearAlertEnabled();
            autosync.IsChecked = await MyGlobal.MyDatabase.IsAutoSyncEnabled();
            closebutton.IsChecked = await MyGlobal.MyDatabase.IsCloseButtonEnabled();
            pagepreview.IsChecked = await MyGlobal.MyDatabase.IsPagePreviewEnabled();

            // An empty or null first security question is treated as "security questions not set
            // up" and triggers the prompt below. This happens each time the page is built while it
            // stays empty.
            if (string.IsNullOrEmpty(await db.GetSecurityQuestion1()))
            {
                // The Yes/Cancel prompt's callback receives the chosen button as an int.
                AppGlobal.DisplayAlert("Security Questions", new Label { Text = "You have not set your security questions yet. This is an additional layer of security to prevent unauthorised access to your app. Additionally, these questions will be used to verify your identity to recover and set up a new app pin/password.\n\nDo you want to set the same now?.", FontSize = 18, Padding = 5 }, LorraRoTheme.Blue, "Yes", "ok.png", "Cancel", "cancel.png", "", "", true, async (choice) =>
                {

                    if (choice == (int)PopupResponseType.Yes)
                    {
                        await Task.Delay(500);
                        // On Yes, the main page is replaced with the security questions screen
                        // after a half-second pause.
                        Application.Current.MainPage = new SecurityQuestions(true);
                    }
                });
            }
        });
    }


    /// <summary>
    /// Notification, sync and option checkboxes. Each is assigned in the constructor, and
    /// CheckSettings needs them set before it runs.
    /// </summary>
    CheckBox taskalert = null;
    CheckBox autoclearalerts = null;
    CheckBox autosync = null;
    CheckBox closebutton = null;
    CheckBox pagepreview = null;
}
