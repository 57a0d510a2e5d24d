/*
 * Builds a page where the user sets either a six-digit PIN or a 6 to 20 character password, typed
 * twice, and stores it encrypted through AppDatabase. The constructor creates every control as a
 * local and wires Clicked lambdas that capture those locals. The two choice buttons reconfigure
 * one shared pair of entries and the save button, and save.Text later tells the save handler which
 * mode is active. If a PIN or password is already stored, saving first opens a popup that checks
 * the old value, and only a match writes the new one. After storing, the app replaces MainPage
 * with security questions, account linking or AppShell, depending on what the database still
 * lacks.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using LorraRo;

namespace MyNoteBook;
public class Settings : LorraRoPage
{
	public Settings()
	{
		var stack = new StackLayout()
		{
			HorizontalOptions = LayoutOptions.FillAndExpand,
		};

		// The image is added to the layout right away and gets its source later from a background
		// task; with no logo file name set, it stays empty.
		Image appImage = new Image() { Aspect = Aspect.AspectFit, HeightRequest = 200 ,Margin = 20};
		if (!string.IsNullOrEmpty(AppGlobal.ProductLogoFileName))
		{
			// The constructor does not await this task, so the page shows before the logo loads.
			Task.Run(async () =>
			{
				if (!File.Exists(AppGlobal.GetAppInternalDataPath(AppPathType.System, AppGlobal.ProductLogoFileName)))
				{
					// Downloads only when the file is missing, so later visits reuse the cached
					// copy; if the download fails, the File.Exists check below skips loading and
					// the image stays blank.
					await AppGlobal.DownloadSystemFile(AppGlobal.ProductLogoFileName, AppGlobal.GetAppInternalDataPath(AppPathType.System, AppGlobal.ProductLogoFileName), true, false);
				}
				if (File.Exists(AppGlobal.GetAppInternalDataPath(AppPathType.System, AppGlobal.ProductLogoFileName)))
				{
					byte[] image = File.ReadAllBytes(AppGlobal.GetAppInternalDataPath(AppPathType.System, AppGlobal.ProductLogoFileName));
					if (image != null)
					{
						// The FromStream factory makes a new MemoryStream over the bytes on each
						// call, so a reload reads the logo from its start.
						// Image.Source must be set on the main thread because this code runs
						// inside Task.Run.
						MainThread.InvokeOnMainThreadAsync(() =>
						{
							appImage.Source = ImageSource.FromStream(() => new MemoryStream(image));
						});

					}

				}
			});
		}
		stack.Children.Add(appImage);
		Label heading = new Label() {   FontAttributes = FontAttributes.Bold, FontSize = 25, Text = "Security Options", HorizontalOptions = LayoutOptions.CenterAndExpand, HorizontalTextAlignment = TextAlignment.Center, Margin = new Thickness(0, 10)};
		Label desc = new Label() {  FontSize = 18,HorizontalOptions = LayoutOptions.CenterAndExpand, HorizontalTextAlignment = TextAlignment.Center, Margin = new Thickness(10, 10), Text = "Set your secret PIN / PASSWORD to protect your MyNoteBook from any unauthorized access. This PIN / PASSWORD will be required everytime to access your MyNoteBook contents. \n \n"};
		
		Label enterpass1 = new Label() { FontSize = 18, Margin= new Thickness(0, 10,0,0),IsVisible = false, HorizontalOptions = LayoutOptions.CenterAndExpand };
		Label enterpass2 = new Label() { FontSize = 18, Margin = new Thickness(0, 10, 0, 0), IsVisible = false, HorizontalOptions = LayoutOptions.CenterAndExpand };
		// These start as null and are assigned further down; the click lambdas capture the
		// variables rather than their current values, so by the time a button is clicked they
		// refer to the real controls.
		LorraRoEntry password1 = null;
		LorraRoEntry password2 = null;
		LorraRoButton save = null;
        StackLayout buttons = new StackLayout() {Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.CenterAndExpand }; 
		LorraRoButton setPinButton, setPasswordButton;
		setPinButton = new LorraRoButton(false, 50) { Text = "Set Pin", ImageSource = AppGlobal.GetAppIconPath("key2.png")};
		setPinButton.Clicked += (s, e) =>
		{

			// Hiding the choice buttons locks the page into PIN mode; no control shown here makes
			// them visible again.
			buttons.IsVisible = false;
			heading.Text = "Set MyNoteBook Pin";
			password1.IsVisible = true;
			password2.IsVisible = true;
			save.IsVisible = true;
			// This exact text is the mode flag: the save handler and both old-value popups compare
			// save.Text with "Set PIN", so any change to this string must also be made there.
			save.Text = "Set PIN";
			password1.KeyboardType = Microsoft.Maui.Keyboard.Numeric;
			password2.KeyboardType = Microsoft.Maui.Keyboard.Numeric;
			password1.Text = "";
			password2.Text = "";
			desc.Text = "Your PIN must have 6 digits";
			enterpass1.IsVisible = true;
			enterpass2.IsVisible = true;
			enterpass1.Text = "Enter PIN :";
			enterpass2.Text = "Re-enter PIN : ";
			// MaxLength 6 together with the save handler's minimum of 6 means a PIN must be
			// exactly six characters.
			password1.MaxLength = 6;
			password2.MaxLength = 6;


		};

		setPasswordButton = new LorraRoButton(false, 50) { Text = "Set Password", ImageSource = AppGlobal.GetAppIconPath("key2.png") };
		setPasswordButton.Clicked += (s, e) =>
		{
			desc.IsVisible = false;
			buttons.IsVisible = false;
			heading.Text = "Set MyNoteBook PassWord";
			password1.IsVisible = true;
			password2.IsVisible = true;
			save.IsVisible = true;
			save.Text = "Set PassWord";
			desc.Text = "Your password must have 6 characters.";
			enterpass1.IsVisible = true;
			enterpass2.IsVisible = true;
			enterpass1.Text = "Enter PassWord :";
			enterpass2.Text = "Re-enter PassWord : ";
			// With the save handler's minimum of 6, a password can be 6 to 20 characters long.
			password1.MaxLength = 20;
			password2.MaxLength = 20;
		};
		password1 = new LorraRoEntry(true) { IsVisible = false, WidthRequest = 200, ImageSource =AppGlobal.GetAppIconPath("key2.png"),Ispassword =true};
		password2 = new LorraRoEntry(true) { IsVisible = false, WidthRequest = 200, ImageSource = AppGlobal.GetAppIconPath("key2.png"), Ispassword = true };
		save = new LorraRoButton(false, 50) { IsVisible = false, ImageSource = AppGlobal.GetAppIconPath("key2.png"), HorizontalOptions = LayoutOptions.CenterAndExpand,Margin = 10 };
		// Checks run in this order: empty first entry, first entry too short, then entries not
		// matching. Each failure shows an alert, focuses the entry to correct and returns before
		// anything is written.
		save.Clicked += async (s, e) =>
		{
			// check for pin is matching pin 2
			// set the pin with save event
			// then proceed to security Que
			if (string.IsNullOrEmpty(password1.Text))
			{
				if (save.Text == "Set PIN")
				{
					AppGlobal.DisplayAlert("MyNoteBook PIN", "Please enter your PIN", "Close", "close.png", AppPathType.Icons);
				}
				else
				{
					AppGlobal.DisplayAlert("MyNoteBook PassWord", "Please enter your PassWord", "Close", "close.png", AppPathType.Icons);
				}
				password1.Focus();
				return;
			}
			// For example, "12345" has length 5 and is rejected, while "123456" passes to the
			// match check.
			if (password1.Text.Length < 6)
			{
				if (save.Text == "Set PIN")
				{
					AppGlobal.DisplayAlert("MyNoteBook PIN", "6 digits PIN is required", "Close", "close.png", AppPathType.Icons);
				}
				else
				{
					AppGlobal.DisplayAlert("MyNoteBook PassWord", "Minimum 6 character password is required", "Close", "close.png", AppPathType.Icons);
				}
				password1.Focus();
				return;
			}
			// An ordinal string comparison, so for passwords "Abc123" and "abc123" count as a
			// mismatch.
			if (password1.Text != password2.Text)
			{
				if (save.Text == "Set PIN")
				{
					AppGlobal.DisplayAlert("PIN mis-matched", "Please re-enter your PIN", "Close", "close.png", AppPathType.Icons);
				}
				else
				{
					AppGlobal.DisplayAlert("PassWord mis-matched", "Please re-enter your PassWord", "Close", "close.png", AppPathType.Icons);
				}
				password2.Focus();
				return;
			}
			// Both stored values are read. If either is non-empty, the old value must be
			// confirmed; when both exist, the old PIN branch wins and the old password is never
			// asked for.
			string oldpin = null, oldpass = null;
			AppDatabase db = new AppDatabase();
			oldpin = await db.GetAppPIN();
			oldpass = await db.GetAppPassword();
			if (!string.IsNullOrEmpty(oldpin) || !string.IsNullOrEmpty(oldpass))
			{
				if (!string.IsNullOrEmpty(oldpin))
				{
					// Assigned only after the popup is shown below; the OK handler captures the
					// variable, so it can close the popup when clicked.
					LorraRoPopUp alert = null;
					var stk = new StackLayout() { Margin = 5, BackgroundColor = Colors.AliceBlue };
					stk.Children.Add(new Image() { HorizontalOptions = LayoutOptions.CenterAndExpand,HeightRequest=100, Source = ImageSource.FromFile(AppGlobal.GetAppIconPath("key.png")) });
					stk.Children.Add(new Label() {  Text = "Enter old PIN", FontSize = 18, Margin = new Thickness(0, 10, 0, 0),  HorizontalOptions = LayoutOptions.CenterAndExpand });
					var passentry = new LorraRoEntry(true) { WidthRequest = 250 , ImageSource = AppGlobal.GetAppIconPath("key2.png"), Ispassword = true,MaxLength=20,KeyboardType=Keyboard.Numeric};

					stk.Children.Add(passentry);
					var okbtn = new LorraRoButton(false, 50) { Margin = 20,  Text = "Set New PIN", ImageSource = AppGlobal.GetAppInternalDataPath(AppPathType.Icons, "forward.png"), HorizontalOptions = LayoutOptions.CenterAndExpand };

					stk.Children.Add(okbtn);
					okbtn.Clicked += async (s, e) =>
					{
						if (string.IsNullOrEmpty(passentry.Text))
						{
							
							AppGlobal.DisplayAlert("Old PIN Required", new Label() { Margin = 5, Text = "Enter your old pin to set new PIN.", FontSize = 18 });

							return;
						}

						    // The stored value was encrypted with AppGlobal.GetPassword, so it is
						    // decrypted with the same key and compared as plain text. The new
						    // value is then written as a PIN or a password according to save.Text,
						    // so moving from a PIN to a password also needs the old PIN.
						    if (passentry.Text == TextEncryption.Decrypt(oldpin, AppGlobal.GetPassword))
						    {


							    if (save.Text == "Set PIN")
							    {
								    await db.SetAppPIN(TextEncryption.Encrypt(password1.Text, AppGlobal.GetPassword));
							    }
							    else
							    {
								    await db.SetAppPassword(TextEncryption.Encrypt(password1.Text, AppGlobal.GetPassword));
							    }

							    // Setup is marked complete before navigating, whichever page comes
							    // next.
							    await db.UserSetUpCompleted(true);
							    await Task.Delay(500);
							    alert.ClosePopUp();
							    // Navigation goes to the first missing step: no first security
							    // question leads to SecurityQuestions(false), otherwise no email
							    // leads to LinkLorraRoAccount, otherwise to the main AppShell.
							    if (string.IsNullOrEmpty(await db.GetSecurityQuestion1()))
							    {
								    Application.Current.MainPage = new SecurityQuestions(false);
							    }
							    else if (string.IsNullOrEmpty(await db.GetUserEmailAddress()))
							    {
								    Application.Current.MainPage = new LinkLorraRoAccount();
							    }
							    else { Application.Current.MainPage = new AppShell(); }


						    }
						    else
						    {
							    AppGlobal.DisplayAlert("InCorrect old PIN", new Label() { Margin = 5, Text = "Enter your old pin to continue.", FontSize = 18 });
						    }
						
					};
				
					// The save handler returns right after the popup opens; the new value is
					// stored later, only from the OK handler once the old PIN matches.
					alert = await AppGlobal.DisplayAlert("Old PIN", stk, AutoCloseOnButtonAction: true);
					passentry.Focus();
					return;
				}
				else if (!string.IsNullOrEmpty(oldpass))
				{
					// The same flow as the PIN popup, but checked against the stored password; its
					// entry has no numeric keyboard, so letters can be typed.
					LorraRoPopUp alert = null;
					var stk = new StackLayout() { Margin = 5, BackgroundColor = Colors.AliceBlue };
					stk.Children.Add(new Image() { HorizontalOptions = LayoutOptions.CenterAndExpand, HeightRequest = 100, Source = ImageSource.FromFile(AppGlobal.GetAppIconPath("securitylock.png")) });
					stk.Children.Add(new Label() { Text = "Enter PassWord", FontSize = 18, Margin = new Thickness(0, 10, 0, 0), HorizontalOptions = LayoutOptions.CenterAndExpand });
					var passentry = new LorraRoEntry(true) { WidthRequest = 250, ImageSource = AppGlobal.GetAppIconPath("key2.png"), Ispassword = true, MaxLength = 20 };

					stk.Children.Add(passentry);
					var okbtn = new LorraRoButton(false, 50) { Margin = 20, Text="Next", ImageSource = AppGlobal.GetAppInternalDataPath(AppPathType.Icons, "forward.png"), HorizontalOptions = LayoutOptions.CenterAndExpand };
					 
					stk.Children.Add(okbtn);
					okbtn.Clicked += async (s, e) =>
					{
						if (string.IsNullOrEmpty(passentry.Text) && okbtn.Text == "Next")
						{
							AppGlobal.DisplayAlert("Old PassWord Required", new Label() { Margin = 5, Text = "Enter your old password to set new password.", FontSize = 18 });

							return;
						}

						else  if (passentry.Text == TextEncryption.Decrypt(oldpass, AppGlobal.GetPassword))
						{


							if (save.Text == "Set PIN")
							{
								await db.SetAppPIN(TextEncryption.Encrypt(password1.Text, AppGlobal.GetPassword));
							}
							else
							{
								await db.SetAppPassword(TextEncryption.Encrypt(password1.Text, AppGlobal.GetPassword));
							}

							await db.UserSetUpCompleted(true);
							await Task.Delay(500);
							alert.ClosePopUp();
							if (string.IsNullOrEmpty(await db.GetSecurityQuestion1()))
							{
								Application.Current.MainPage = new SecurityQuestions(false);
							}
							else if (string.IsNullOrEmpty(await db.GetUserEmailAddress()))
							{
								Application.Current.MainPage = new LinkLorraRoAccount();
							}
							else { Application.Current.MainPage = new AppShell(); }


						}
						else
						{
							// A wrong old password leaves the popup open, so the user can try
							// again without re-entering the new value.
							AppGlobal.DisplayAlert("InCorrect Old PassWord", new Label() { Margin = 5, Text = "Enter your old password to set new password.", FontSize = 18 });
						}
					};
					
					alert = await AppGlobal.DisplayAlert("Old Password", stk, AutoCloseOnButtonAction: true);
					passentry.Focus();
					return;
				}


			}
			else
			{
				// No credential is stored yet, so this first-time path writes the new value
				// directly with no verification popup.
				if (save.Text == "Set PIN")
				{
					await db.SetAppPIN(TextEncryption.Encrypt(password1.Text,AppGlobal.GetPassword));
				}
				else
				{
					await db.SetAppPassword(TextEncryption.Encrypt(password1.Text, AppGlobal.GetPassword));
				}

				await db.UserSetUpCompleted(true);
				// Same navigation order as after a verified change, without a popup to close.
				if(string.IsNullOrEmpty(await db.GetSecurityQuestion1()))
				{
					Application.Current.MainPage = new SecurityQuestions(false);
				}
				else if (string.IsNullOrEmpty(await db.GetUserEmailAddress()))
				{
					Application.Current.MainPage = new LinkLorraRoAccount();
				}
				else { Application.Current.MainPage = new AppShell(); } 


			}
		};

		// Setting Up
		stack.Children.Add(heading);
		stack.Children.Add(desc);
		stack.Children.Add(buttons);
		// Each label sits directly above its entry. Both start hidden and appear only after a mode
		// is chosen.
		stack.Children.Add(enterpass1);
		stack.Children.Add(password1);
		stack.Children.Add(enterpass2);
		stack.Children.Add(password2);
		stack.Children.Add(save);
		// A blank 500-unit label below the save button, so the scroll view has space to scroll the
		// form upward.
		stack.Children.Add(new Label() { HeightRequest = 500 });
		buttons.Children.Add(setPinButton);
		buttons.Children.Add(setPasswordButton);

        // The whole stack is wrapped in a ScrollView so the page can scroll, and it is handed to
        // the base page's SetPageContent.
        var scrollView = new ScrollView() { Content = stack };
        SetPageContent(scrollView);


	}
}
