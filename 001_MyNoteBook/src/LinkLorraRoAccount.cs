/*
 * Builds a page where the user can link an existing cloud account by email and password, skip
 * linking, or go to registration. The constructor puts every control into one vertical stack
 * inside a scroll view. It starts a background task that downloads the logo if it is not on disk
 * and then sets the image on the UI thread, and it wires up the button handlers. The login handler
 * checks both fields and sends an encrypted positional payload. If the first reply is "-11" and
 * switching to another server succeeds, it tries once more. A success or an unverified-email reply
 * stores account details in the local database before the main page is replaced.
 */
using LorraRo;

using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;
using Microsoft.Maui.ApplicationModel;


namespace MyNoteBook
{
    public class LinkLorraRoAccount : LorraRoPage
    {
        /// <summary>
        /// All work here is synchronous except the logo load, which is started and not awaited, so
        /// the page can appear before the image has a source.
        /// </summary>
        public LinkLorraRoAccount()
        {
            StackLayout vertical = new();
            Title = "Link Account";
            TitleText = "Link Account";           
            
            // An exception while building the controls is caught and ignored. Controls added
            // before the failure stay in the stack, and the scroll view below is still set as the
            // page content.
            try
            {
                Image appImage = new()
                {
                    Aspect = Aspect.AspectFit,
                    HeightRequest = 50,
                    Margin = 20,
                };

                // When no logo file name is set, no task starts, but the empty image is still
                // added to the layout below and keeps its space.
                if (!string.IsNullOrEmpty(AppGlobal.CompanyLogoFileName))
                    Task.Run(async () =>
                    {

                        // The logo is downloaded only if it is not already in the system data
                        // folder, so later visits reuse the cached file.
                        if (!File.Exists(AppGlobal.GetAppInternalDataPath(AppPathType.System, AppGlobal.CompanyLogoFileName)))
                        {
                            await AppGlobal.DownloadSystemFile(AppGlobal.CompanyLogoFileName, AppGlobal.GetAppInternalDataPath(AppPathType.System, AppGlobal.CompanyLogoFileName));
                        }

                        // This second check is needed because the download may not produce the
                        // file. Without the file the block is skipped and the image stays empty.
                        if (File.Exists(AppGlobal.GetAppInternalDataPath(AppPathType.System, AppGlobal.CompanyLogoFileName)))
                        {
                            // The whole file is read into memory once, and the stream factory
                            // below captures that array.
                            byte[]? imageData = null; imageData = File.ReadAllBytes(AppGlobal.GetAppInternalDataPath(AppPathType.System, AppGlobal.CompanyLogoFileName));

                            if (imageData != null)
                            {
                                // The FromStream factory makes a new stream each time it is called.
                                // Image.Source must be set on the UI thread, while this code runs
                                // on a pool thread.
                                _ = MainThread.InvokeOnMainThreadAsync(() =>
                                {
                                    appImage.Source = ImageSource.FromStream(() => new MemoryStream(imageData));
                                });
                            }
                        }

                    });

                vertical.Children.Add(appImage);

                Label title = new()
                {
                    FontAttributes = FontAttributes.Bold,
                    FontSize = 25,
                    Text = $"Link your Account",
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalTextAlignment = TextAlignment.Center,
                    Margin = new Thickness(0, 10)
                };
                vertical.Children.Add(title);

                Label label_email = new()
                {
                    Text = $"Enter registered email address",
                    FontSize = 18,
                    Margin = new Thickness(0, 10, 0, 0),
                    HorizontalOptions = LayoutOptions.CenterAndExpand
                };
                vertical.Children.Add(label_email);

                // Both entries are used later by the login handler, which reads their text at
                // click time rather than at construction.
                LorraRoEntry email = new(true, 50) { WidthRequest = 250 }; vertical.Children.Add(email);

                Label label_pass = new()
                {
                    Text = $"Enter PassWord",
                    FontSize = 18,
                    Margin = new Thickness(0, 10, 0, 0),
                    HorizontalOptions = LayoutOptions.CenterAndExpand
                };
                vertical.Children.Add(label_pass);

                // MaxLength caps typed passwords at 20 characters, and that text is what gets
                // encrypted and sent.
                LorraRoEntry password = new(true, 50)
                {
                    WidthRequest = 250,
                    ImageSource = AppGlobal.GetAppIconPath("key2.png"),
                    Ispassword = true,
                    MaxLength = 20,
                }; vertical.Children.Add(password);


                LorraRoButton loginButton = new(false, 50)
                {
                    Margin = 20,
                    Text = $"Login",
                    ImageSource = AppGlobal.GetAppInternalDataPath(AppPathType.Icons, "unlock.png"),
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                };

                // The handler is async, so a slow login call does not block the UI thread.
                loginButton.Clicked += async (s, e) =>
                {
                    // The email is checked before the password, so only one alert shows and focus
                    // moves to the first empty field.
                    if (string.IsNullOrEmpty(email.Text))
                    {
                        AppGlobal.DisplayAlert("Error!", new Label()
                        {
                            Margin = 5,
                            Text = $"Enter your registered email address.",
                            FontSize = 18
                        });
                        email.Focus();
                        return;
                    }

                    if (string.IsNullOrEmpty(password.Text))
                    {
                        AppGlobal.DisplayAlert("Error!", new Label()
                        {
                            Margin = 5,
                            Text = $"Enter your account password.",
                            FontSize = 18
                        });
                        password.Focus();
                        return;
                    }

                    //check for user account existence
                    email.Text = email.Text.Replace(" ", "");
                    // The login payload is positional: encrypted email, encrypted password, three
                    // fixed flags, then encrypted country and region. LorraRoUserLogin reads
                    // by index, so items must not be reordered, inserted or removed.
                    var data = new List<string>();
                    data.Add(TextEncryption.Encrypt(email.Text.ToLower(), AppGlobal.GetPassword));
                    data.Add(TextEncryption.Encrypt(password.Text, AppGlobal.GetPassword));
                    data.Add("0");
                    data.Add("1");
                    data.Add("1");
                    data.Add(TextEncryption.Encrypt(AppGlobal.GetUserCountryName, AppGlobal.GetPassword));
                    data.Add(TextEncryption.Encrypt(AppGlobal.GetUserRegionName, AppGlobal.GetPassword));

                    var client = new ClientLorraRo();
                    // The reply is read by index: item 0 is a status code, and the success and
                    // unverified branches also read items 1 and 5.
                    var result = await client.LorraRoUserLogin(data);

                    // On "-11" the client switches server and retries once. If the switch returns
                    // false, the result stays "-11" and falls through to the failure alert.
                    if (result[0] == "-11")
                    {
                        if (await client.ChangeToNextAvailableServiceServer())
                            result = await client.LorraRoUserLogin(data);
                    }

                    // On success the encrypted email and password, the user ID from item 1 and the
                    // gender flag are saved before navigating.
                    if (result[0] == "1") //login success
                    {
                        var db = new AppDatabase();
                        await db.SaveUserEmailAddress(TextEncryption.Encrypt(email.Text.ToLower(), AppGlobal.GetPassword));
                        await db.SaveUserLorraRoPassword(TextEncryption.Encrypt(password.Text, AppGlobal.GetPassword));
                        await db.SaveUserID(result[1]);
                        // Only "1" sets male; any other value, such as "0", stores false.
                        if (result[5] == "1")
                            await db.UpdateGender_IsMale(true);
                        else
                            await db.UpdateGender_IsMale(false);

                        // The main page is replaced before the logged-in flag is set, so the new
                        // shell is built while the flag still holds its old value.
                        Application.Current.MainPage = new AppShell();
                        MyGlobal.IsLorraRoAccountLogged = true;
                    }
                    else if (result[0] == "-23") //email not verified
                    {
                        // Unlike the success branch, this one does not save the password, only the
                        // email, user ID and gender.
                        var db = new AppDatabase();
                        await db.SaveUserEmailAddress(TextEncryption.Encrypt(email.Text.ToLower(), AppGlobal.GetPassword));
                        await db.SaveUserID(result[1]);
                        if (result[5] == "1")
                            await db.UpdateGender_IsMale(true);
                        else
                            await db.UpdateGender_IsMale(false);

                        // The verification page receives the user ID and the entered email without
                        // lowercasing, because only the stored copy was lowercased.
                        Application.Current.MainPage = new EmailVerification(result[1], !string.IsNullOrEmpty(email.Text) ? email.Text : "");
                    }
                    else
                    {
                        // Every other status code, including "-11" after a failed retry, ends here
                        // with the same message.
                        AppGlobal.DisplayAlert("Login Failed", new Label()
                        {
                            Margin = 5,
                            Text = $"Incorrect login credentials.",
                            FontSize = 18
                        });
                    }
                };

                LorraRoButton skip = new(false, 50)
                {
                    Margin = 20,
                    Text = $"Skip",
                    ImageSource = AppGlobal.GetAppInternalDataPath(AppPathType.Icons, "cancel.png"),
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                };
                // Skipping asks for confirmation first. Only a No response from the popup leaves
                // for the shell; any other response keeps the user on this page.
                skip.Clicked += (s, e) =>
                {
                    AppGlobal.DisplayAlert("Link Account", new Label()
                    {
                        Margin = 5,
                        Text = $"Are you sure to skip the linking of your cloud account? \n" +
                            $"You will not be able to sync the page contents with your cloud account or other devices.",
                        FontSize = 18
                    }, LorraRoTheme.Blue, "Link Account", "", "Skip", "", "", "", true, (b) =>
                    {
                        if (b == (int)PopupResponseType.No)
                        {
                            Application.Current.MainPage = new AppShell();
                        }
                    });
                };

                // Login and Skip sit side by side in a horizontal row centered under the fields.
                vertical.Children.Add(new StackLayout()
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    Children =
                    {
                        loginButton, skip
                    }
                });


                Label str2 = new()
                {
                    Text = $"Don't have an account?",
                    FontSize = 18,
                    Margin = new Thickness(0, 10, 0, 0),
                    HorizontalOptions = LayoutOptions.CenterAndExpand
                };
                vertical.Children.Add(str2);

                LorraRoButton createAccountButton = new(false, 50)
                {
                    Margin = 20,
                    Text = $"Create Now",
                    ImageSource = AppGlobal.GetAppInternalDataPath(AppPathType.Icons, "registration.png"),
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                };
                vertical.Children.Add(createAccountButton);
                createAccountButton.Clicked += (s, e) =>
                {
                    // Registration replaces the whole main page, so this page is dropped rather
                    // than kept on a navigation stack.
                    Application.Current.MainPage = new Registration();
                };

                // A blank label 5 units high with a blue background serves as a divider line above
                // the feature text.
                vertical.Children.Add(new Label()
                {
                    HorizontalOptions = LayoutOptions.Fill,
                    BackgroundColor = Colors.Blue,
                    HeightRequest = 5
                });
                vertical.Children.Add(new Label
                {

                    FontAttributes = FontAttributes.Bold,
                    Margin = 10,
                    Text = $"     LINK YOUR LORRARO ACCOUNT" +
                    $"\n\n>>\tFor password recovery of your App if you forget your PIN/password." +
                    $"\n\n>>\tTo synchronise your page contents with all your other devices for " +
                    $"easy accessibility from any device, any time.\n\n" +
                    $">>\tIn case any device is lost, your data will never be lost." +
                    $"\n\n>>\tTo access or edit your page contents from any web browser without any mobile App." +
                    $"\n\n>>\tTo create new pages or note the important information / task from anywhere, any time.",
                    FontSize = 20,
                    HorizontalOptions = LayoutOptions.CenterAndExpand
                });

                //bottom space
                vertical.Children.Add(new Label
                {
                    HeightRequest = 500
                });
            }
            catch (Exception) { }

            // The stack is wrapped in a scroll view because the feature text and the 500-unit
            // spacer make it taller than most screens.
            var scroll = new ScrollView() { Content = vertical };

            // The scroll view is handed to the base page's content setter.
            SetPageContent(scroll);
        }
    }
}
