using Android.Content;
using CommunityToolkit.Maui.Core;
using Microsoft.Maui.Controls.PlatformConfiguration;
using LorraRo;
using System.Windows.Input;

#if ANDROID
using Microsoft.Maui.Handlers;
using AndroidX.AppCompat.App;
using Microsoft.Maui.Controls.PlatformConfiguration.AndroidSpecific;
using Microsoft.Maui.Controls.PlatformConfiguration.AndroidSpecific.AppCompat;
#endif



namespace MyNoteBook
{
    public class Registration : LorraRoPage
    {
        ScrollView sc;
        public Registration()
        {
            sc = new ScrollView();
            StackLayout data = new StackLayout();
            Title = "Account Creation";
            TitleText = Title;

            try
            {
                appImage = new Image { Aspect = Aspect.AspectFit, HeightRequest = 50, Margin = 20 };
                if (!string.IsNullOrEmpty(AppGlobal.CompanyLogoFileName))
                {
                    Task.Run(async () =>
                    {
                        if (!File.Exists(AppGlobal.GetAppInternalDataPath(AppPathType.System, AppGlobal.CompanyLogoFileName)))
                        {
                            await AppGlobal.DownloadSystemFile(AppGlobal.CompanyLogoFileName, AppGlobal.GetAppInternalDataPath(AppPathType.System, AppGlobal.CompanyLogoFileName));
                        }
                        if (File.Exists(AppGlobal.GetAppInternalDataPath(AppPathType.System, AppGlobal.CompanyLogoFileName)))
                        {
                            byte[] imagebytes = null;

                            imagebytes = File.ReadAllBytes(AppGlobal.GetAppInternalDataPath(AppPathType.System, AppGlobal.CompanyLogoFileName));
                            if (imagebytes != null)
                            {
                                MainThread.InvokeOnMainThreadAsync(() => { appImage.Source = ImageSource.FromStream(() => { return new MemoryStream(imagebytes); }); });
                            }
                        }
                    });
                }
                data.Children.Add(appImage);

                heading = new Label { Text = "LorraRo Account", FontSize = 25, FontAttributes = FontAttributes.Bold, Margin = new Thickness(0, 10), HorizontalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.CenterAndExpand };
                data.Children.Add(heading);

                data.Children.Add(new Label { Text = " * Select gender", FontSize = 18, Margin = new Thickness(0, 10, 0, 0), HorizontalOptions = LayoutOptions.CenterAndExpand });
                male = new RadioButton();
                female = new RadioButton();
                data.Children.Add(new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand, Children = { male, new Label { Text = "Male", VerticalOptions = LayoutOptions.CenterAndExpand }, female, new Label { Text = "Female", VerticalOptions = LayoutOptions.CenterAndExpand } } });

                data.Children.Add(new Label { Text = " * First name", FontSize = 18, Margin = new Thickness(0, 10, 0, 0), HorizontalOptions = LayoutOptions.CenterAndExpand });
                fname = new LorraRoEntry { WidthRequest = 250, MaxLength = 17 }; fname.entry.ReturnType = ReturnType.Next;
                data.Children.Add(fname);

                data.Children.Add(new Label { Text = "Middle name", FontSize = 18, Margin = new Thickness(0, 10, 0, 0), HorizontalOptions = LayoutOptions.CenterAndExpand });
                mname = new LorraRoEntry { WidthRequest = 250, MaxLength = 15 }; mname.entry.ReturnType = ReturnType.Next;
                data.Children.Add(mname);

                data.Children.Add(new Label { Text = " * Last name", FontSize = 18, Margin = new Thickness(0, 10, 0, 0), HorizontalOptions = LayoutOptions.CenterAndExpand });
                lname = new LorraRoEntry { WidthRequest = 250, MaxLength = 15 }; lname.entry.ReturnType = ReturnType.Next;
                data.Children.Add(lname);

                data.Children.Add(new Label { Text = " * Date of Birth", FontSize = 18, Margin = new Thickness(0, 10, 0, 0), HorizontalOptions = LayoutOptions.CenterAndExpand });
                dob = new DatePicker { MinimumDate = new DateTime(1910, 1, 1), MaximumDate = DateTime.Now.AddYears(-13), Date = DateTime.Now.AddYears(-30), HorizontalOptions = LayoutOptions.CenterAndExpand, Format = "dd-MMMM-yyyy", WidthRequest = 250, FontSize = 18 };
                data.Children.Add(dob);

                data.Children.Add(new Label { Text = "* Email Address", FontSize = 18, Margin = new Thickness(0, 10, 0, 0), HorizontalOptions = LayoutOptions.CenterAndExpand });
                email = new LorraRoEntry { WidthRequest = 250, KeyboardType = Microsoft.Maui.Keyboard.Email, MaxLength = 35 }; email.entry.ReturnType = ReturnType.Next;
                data.Children.Add(email);

                data.Children.Add(new Label { Text = "Mobile Number", FontSize = 18, Margin = new Thickness(0, 10, 0, 0), HorizontalOptions = LayoutOptions.CenterAndExpand });
                countrycode = new Picker { WidthRequest = 80, FontSize = 20, TextColor = Colors.Black, TitleColor = Colors.Orange, HorizontalOptions = LayoutOptions.EndAndExpand, VerticalTextAlignment = TextAlignment.Center };
                CountryDetails countryDetails = new CountryDetails();
                string[] phoneCodes = countryDetails.getCountryPhoneCodeList();
                foreach (string str in phoneCodes)
                { countrycode.Items.Add(str); }
                string culture = countryDetails.getCountryCulture(AppGlobal.GetFirstCharUpperCaseWords(AppGlobal.GetUserCountryName));
                if (!String.IsNullOrEmpty(culture))
                {
                    culture = culture.Substring(culture.Length - 2);
                    countrycode.SelectedItem = countryDetails.getCountryPhoneCode(culture);
                }
                mobileno = new LorraRoEntry { WidthRequest = 150, KeyboardType = Microsoft.Maui.Keyboard.Telephone, MaxLength = 11 }; mobileno.entry.ReturnType = ReturnType.Next;
                data.Children.Add(new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.CenterAndExpand, Children = { countrycode, mobileno } });

                data.Children.Add(new Label { Text = " * PassWord", FontSize = 18, Margin = new Thickness(0, 10, 0, 0), HorizontalOptions = LayoutOptions.CenterAndExpand });
                password1 = new LorraRoEntry { WidthRequest = 250, ImageSource = AppGlobal.GetAppIconPath("key2.png"), Ispassword = true, MaxLength = 20 }; password1.entry.ReturnType = ReturnType.Next;
                data.Children.Add(password1);

                data.Children.Add(new Label { Text = " * Re-enter PassWord", FontSize = 18, Margin = new Thickness(0, 10, 0, 0), HorizontalOptions = LayoutOptions.CenterAndExpand });
                password2 = new LorraRoEntry { WidthRequest = 250, ImageSource = AppGlobal.GetAppIconPath("key2.png"), Ispassword = true, MaxLength = 20 }; password2.entry.ReturnType = ReturnType.Done;
                data.Children.Add(password2);

                register = new LorraRoButton { Margin = new Thickness(1, 10, 1, 10), Text = "Create", ImageSource = AppGlobal.GetAppInternalDataPath(AppPathType.Icons, "registration.png"), HorizontalOptions = LayoutOptions.CenterAndExpand };
                data.Children.Add(new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    Children = {
                     register,
                     new LorraRoButton { Margin = new Thickness(1, 10, 1, 10), Text="Cancel" ,ImageSource= AppGlobal.GetAppInternalDataPath( AppPathType.Icons , "cancel.png"), HorizontalOptions=LayoutOptions.CenterAndExpand, Clicked = (s, e) => { AppGlobal.DisplayAlert("Cloud Account", new Label {Margin=5, Text = "Are you sure to cancel the cloud account creation? "+Environment.NewLine+"You will not be able to sync your contents with your cloud account or other devices.", FontSize=18}, LorraRoTheme.Orange,"Continue","","Cancel","","", "", true, (b)=> { if(b== (int)PopupResponseType.No) { Application.Current.MainPage = new AppShell(); } } , true); } }
                    }
                });
                data.Children.Add(new Label { HeightRequest = 500 });

                register.Clicked += async (s, e) =>
                {
                    if (!male.IsChecked && !female.IsChecked)
                    {
                        AppGlobal.DisplayAlert("Gender", "Select your gender", "Close", "close.png", AppPathType.Icons, LorraRoTheme.Orange);
                        return;
                    }

                    if (string.IsNullOrEmpty(fname.Text))
                    {
                        AppGlobal.DisplayAlert("First Name", "Enter your first name", "Close", "close.png", AppPathType.Icons, LorraRoTheme.Orange);
                        fname.Focus();
                        return;
                    }
                    fname.Text = fname.Text.ToUpper();

                    if (!string.IsNullOrEmpty(mname.Text))
                    {
                        mname.Text = mname.Text.ToUpper();
                    }

                    if (string.IsNullOrEmpty(lname.Text))
                    {
                        AppGlobal.DisplayAlert("Last / Sur Name", "Enter your last name", "Close", "close.png", AppPathType.Icons, LorraRoTheme.Orange);
                        lname.Focus();
                        return;
                    }
                    lname.Text = lname.Text.ToUpper();

                    if (string.IsNullOrEmpty(email.Text))
                    {
                        AppGlobal.DisplayAlert("EMail Address", "Enter your email address", "Close", "close.png", AppPathType.Icons, LorraRoTheme.Orange);
                        email.Focus();
                        return;
                    }
                    if (email.Text.IndexOf("@") == -1)
                    {
                        AppGlobal.DisplayAlert("InValid EMail Address", "Enter your valid email address", "Close", "close.png", AppPathType.Icons, LorraRoTheme.Orange);
                        email.Focus();
                        return;
                    }
                    if (email.Text.Substring(email.Text.IndexOf("@") + 1).IndexOf(".") == -1)
                    {
                        AppGlobal.DisplayAlert("InValid EMail Address", "Enter your valid email address", "Close", "close.png", AppPathType.Icons, LorraRoTheme.Orange);
                        email.Focus();
                        return;
                    }
                    if (email.Text.Substring(email.Text.Length - 1) == "." || email.Text.Substring(email.Text.Length - 1) == "@")
                    {
                        AppGlobal.DisplayAlert("InValid EMail Address", "Enter your valid email address", "Close", "close.png", AppPathType.Icons, LorraRoTheme.Orange);
                        email.Focus();
                        return;
                    }
                    email.Text = email.Text.ToLower();

                    if (!string.IsNullOrEmpty(mobileno.Text) && mobileno.Text.Length < 10)
                    {
                        AppGlobal.DisplayAlert("Mobile Number", "Check your mobile number.", "Close", "close.png", AppPathType.Icons, LorraRoTheme.Orange);
                        mobileno.Focus();
                        return;
                    }

                    if (string.IsNullOrEmpty(password1.Text))
                    {
                        AppGlobal.DisplayAlert("Password", "Enter password for your account", "Close", "close.png", AppPathType.Icons, LorraRoTheme.Orange);
                        password1.Focus();
                        return;
                    }
                    if (password1.Text.Length < 6)
                    {
                        AppGlobal.DisplayAlert("Password length", "Your password must have minimum 6 characters including alphabets, digits or special characters.", "Close", "close.png", AppPathType.Icons, LorraRoTheme.Orange);
                        password1.Focus();
                        return;
                    }
                    if (string.IsNullOrEmpty(password2.Text))
                    {
                        AppGlobal.DisplayAlert("Password", "Re-enter password for your account", "Close", "close.png", AppPathType.Icons, LorraRoTheme.Orange);
                        password2.Focus();
                        return;
                    }
                    if (password1.Text != password2.Text)
                    {
                        AppGlobal.DisplayAlert("Password Mis-matched!", "Re-enter the same password for your account", "Close", "close.png", AppPathType.Icons, LorraRoTheme.Orange);
                        password2.Focus();
                        return;
                    }
                    AppGlobal.DisplayAlert("Confirmation", new Label { Text = $"As per date of birth specified, your current age is {Math.Round((DateTime.Now - dob.Date.Value).TotalDays / 365, 0, MidpointRounding.ToNegativeInfinity).ToString()} years. " + Environment.NewLine + Environment.NewLine + "Is this correct?", FontSize = 18, HorizontalOptions = LayoutOptions.Center, HorizontalTextAlignment = TextAlignment.Center }, LorraRoTheme.Red, "Yes", "ok.png", "No", "cancel.png", "", "", true, async i => {
                        if (i == (int)PopupResponseType.Yes)
                        {
                            await Task.Delay(500);
                            heading.Text = "Creating ....";
                            heading.BackgroundColor = Colors.Yellow;
                            await sc.ScrollToAsync(0, 0, true);
                            if (!AppGlobal.IsInternetAvailable)
                            {
                                heading.Text = "LorraRo Account";
                                heading.BackgroundColor = Colors.Transparent;
                                AppGlobal.DisplayAlert("No Internet", "Please check your internet connectivity.", "Close", "close.png", AppPathType.Icons, LorraRoTheme.Orange);
                                return;
                            }
                            List<string> accountData = new List<string>();
                            accountData.Add(!string.IsNullOrEmpty(fname.Text) ? TextEncryption.Encrypt(fname.Text, AppGlobal.GetPassword) : "");
                            accountData.Add(!string.IsNullOrEmpty(mname.Text) ? TextEncryption.Encrypt(mname.Text, AppGlobal.GetPassword) : "");
                            accountData.Add(!string.IsNullOrEmpty(lname.Text) ? TextEncryption.Encrypt(lname.Text, AppGlobal.GetPassword) : "");
                            accountData.Add(!string.IsNullOrEmpty(password1.Text) ? TextEncryption.Encrypt(password1.Text, AppGlobal.GetPassword) : "");
                            accountData.Add(male.IsChecked ? "1" : "0");
                            accountData.Add(!string.IsNullOrEmpty(email.Text) ? TextEncryption.Encrypt(email.Text, AppGlobal.GetPassword) : "");
                            accountData.Add(!string.IsNullOrEmpty(mobileno.Text) ? TextEncryption.Encrypt(mobileno.Text, AppGlobal.GetPassword) : "");
                            accountData.Add(!String.IsNullOrEmpty(AppGlobal.GetUserCityName) ? TextEncryption.Encrypt(AppGlobal.GetUserCityName.ToUpper(), AppGlobal.GetPassword) : "");
                            accountData.Add(!String.IsNullOrEmpty(AppGlobal.GetUserRegionName) ? TextEncryption.Encrypt(AppGlobal.GetUserRegionName.ToUpper(), AppGlobal.GetPassword) : "");
                            accountData.Add(!String.IsNullOrEmpty(AppGlobal.GetUserCountryName) ? TextEncryption.Encrypt(AppGlobal.GetUserCountryName.ToUpper(), AppGlobal.GetPassword) : "");
                            accountData.Add("");
                            accountData.Add(AppGlobal.GetServerDateFormat(dob.Date.Value, true));
                            accountData.Add((countrycode.SelectedIndex != -1) ? TextEncryption.Encrypt(countrycode.SelectedItem.ToString(), AppGlobal.GetPassword) : "");
                            ClientLorraRo client = new ClientLorraRo();
                            var returnlist = await client.CreateAccount(accountData);
                            heading.Text = "LorraRo Account";
                            heading.BackgroundColor = Colors.Transparent;
                            if (returnlist != null)
                            {
                                if (returnlist.Count > 0)
                                {
                                    if (returnlist[0] == "-11")
                                    {
                                        if (await client.ChangeToNextAvailableServiceServer())
                                        {
                                            var retrylist = await client.CreateAccount(accountData);
                                            if (retrylist != null && retrylist.Count > 0)
                                            {
                                                returnlist = retrylist;
                                            }
                                        }
                                    }
                                    if (returnlist[0] == "1")
                                    {
                                        var em = email.Text;
                                        AppGlobal.DisplayAlert("Account Creation", "LorraRo Account is created successfully.", "Ok", "ok.png", AppPathType.Icons, LorraRoTheme.Red);
                                        AppDatabase db = new AppDatabase();
                                        await db.SaveUserEmailAddress(TextEncryption.Encrypt(em, AppGlobal.GetPassword));
                                        await db.SaveUserID(returnlist[1]);
                                        Application.Current.MainPage = new EmailVerification(returnlist[1], em);
                                    }
                                    else
                                    {
                                        if (returnlist[0] == "-11")
                                        {
                                            AppGlobal.DisplayAlert("Account Creation", "Error! Unable to access server.", "Close", "close.png", AppPathType.Icons, LorraRoTheme.Orange);
                                            return;
                                        }
                                        if (returnlist[0] == "-13" || returnlist[0] == "-5")
                                        {
                                            AppGlobal.DisplayAlert("Account Creation", "Server Error occurred. Please try after sometime.", "Close", "close.png", AppPathType.Icons, LorraRoTheme.Orange);
                                            return;
                                        }
                                        if (returnlist[0] == "-26")
                                        {
                                            AppGlobal.DisplayAlert("Account Creation", "Mentioned email address is already registrated.", "Close", "close.png", AppPathType.Icons, LorraRoTheme.Orange);
                                            email.Focus();
                                            return;
                                        }
                                        if (returnlist[0] == "-27")
                                        {
                                            AppGlobal.DisplayAlert("Account Creation", "Mentioned mobile number is already registrated.", "Close", "close.png", AppPathType.Icons, LorraRoTheme.Orange);
                                            mobileno.Focus();
                                            return;
                                        }
                                        AppGlobal.DisplayAlert("Error!", "Account creation failed with error code " + returnlist[0], "Close", "close.png", AppPathType.Icons, LorraRoTheme.Orange);
                                        return;
                                    }
                                }
                                else
                                {
                                    AppGlobal.DisplayAlert("Account Creation", "Account creation failed.", "Close", "close.png", AppPathType.Icons, LorraRoTheme.Orange);
                                    return;
                                }
                            }
                            else
                            {
                                AppGlobal.DisplayAlert("Account Creation", "Account creation failed with null response", "Close", "close.png", AppPathType.Icons, LorraRoTheme.Orange);
                                return;
                            }

                        }
                        else if (i != (int)PopupResponseType.Yes)
                        {
                            dob.Focus();
                        }
                    }, true);
                };

                fname.entry.ReturnCommand = new Command(() => { mname.entry.Focus(); });
                mname.entry.ReturnCommand = new Command(() => { lname.entry.Focus(); });
                lname.entry.ReturnCommand = new Command(() => { dob.Focus(); });
                email.entry.ReturnCommand = new Command(() => { countrycode.Focus(); });
                mobileno.entry.ReturnCommand = new Command(() => { password1.entry.Focus(); });
                password1.entry.ReturnCommand = new Command(() => { password2.entry.Focus(); });
                password2.entry.ReturnCommand = new Command(() => { register.PerformClick(); });

            }
            catch (Exception ex)
            {
                AppGlobal.DisplayAlert("", ex.ToString(), "Ok");
            }
            sc.Content = data;
            SetPageContent(sc);
        }
        Image appImage;
        RadioButton male, female;
        LorraRoEntry fname, mname, lname, email, mobileno, password1, password2;
        DatePicker dob;
        Label heading;
        Picker countrycode; LorraRoButton register;
    }
}
