using System.Security.Cryptography;
using System.Xml.Schema;
using LorraRo;
using CommunityToolkit.Maui.Core;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.DataTransfer;
#if ANDROID
using Android.OS;
#endif

namespace MyNoteBook
{
	public class AccountLinkforRecovery : LorraRoPage
	{
		public AccountLinkforRecovery()
        {
			bool isOTPsent = false;
			Image appImage;
			LorraRoEntry email;
			LorraRoEntry password;
			LorraRoButton login;

			Microsoft.Maui.Controls.StackLayout mainLayout = new StackLayout();
			this.Title = "Link Account";
			this.TitleText = "Link Account";

			try
			{

				//Company Logo
				appImage = new Microsoft.Maui.Controls.Image();
				appImage.Aspect = Microsoft.Maui.Aspect.AspectFit;
				appImage.HeightRequest = 50;
				appImage.Margin = 20;


				if (!string.IsNullOrEmpty(AppGlobal.CompanyLogoFileName))
				{
					_ = Task.Run(async () => {

						if (!File.Exists(AppGlobal.GetAppInternalDataPath(AppPathType.System, AppGlobal.CompanyLogoFileName)))
						{
							//download file
							await AppGlobal.DownloadSystemFile(AppGlobal.CompanyLogoFileName, AppGlobal.GetAppInternalDataPath(AppPathType.System, AppGlobal.CompanyLogoFileName), true, false);
						}

						if (File.Exists(AppGlobal.GetAppInternalDataPath(AppPathType.System, AppGlobal.CompanyLogoFileName)))
						{
							Byte[] binaryData = File.ReadAllBytes(AppGlobal.GetAppInternalDataPath(AppPathType.System, AppGlobal.CompanyLogoFileName));
							if (binaryData != null)
							{
								Stream stream = new MemoryStream(binaryData);
								MainThread.InvokeOnMainThreadAsync(() => { appImage.Source = ImageSource.FromStream(() => stream); });
							}


						}


					});

				}



				mainLayout.Children.Add(appImage);



				Microsoft.Maui.Controls.Label labelMyPage = new Microsoft.Maui.Controls.Label()
				{
					FontAttributes = Microsoft.Maui.Controls.FontAttributes.Bold,
					FontSize = 25,
					Text = "Link your Account",
					HorizontalOptions = Microsoft.Maui.Controls.LayoutOptions.CenterAndExpand,
					HorizontalTextAlignment = Microsoft.Maui.TextAlignment.Center,
					Margin = new Microsoft.Maui.Thickness(0, 10, 0, 10)
				};

				mainLayout.Children.Add(labelMyPage);


				Microsoft.Maui.Controls.Label labelemail = new Microsoft.Maui.Controls.Label()
				{
					Text="Enter registered email address",
					FontSize = 18,
					Margin = new Microsoft.Maui.Thickness(0, 10, 0, 0),
					HorizontalOptions = Microsoft.Maui.Controls.LayoutOptions.CenterAndExpand,
				};

				mainLayout.Children.Add(labelemail);

				email = new LorraRoEntry(true, 50);
				email.WidthRequest = 250;
				mainLayout.Children.Add(email);

				Microsoft.Maui.Controls.Label labelPassword = new Microsoft.Maui.Controls.Label()
				{
					Text = "Enter PassWord",
					FontSize = 18,
					Margin = new Microsoft.Maui.Thickness(0, 10, 0, 0),
					HorizontalOptions = Microsoft.Maui.Controls.LayoutOptions.CenterAndExpand,
				};

				mainLayout.Children.Add(labelPassword);


				password = new LorraRoEntry(true, 50);
				password.WidthRequest = 250;
				password.ImageSource = AppGlobal.GetAppIconPath("key2.png");
				password.Ispassword = true;
				password.MaxLength = 20;
				mainLayout.Children.Add(password);



				login = new LorraRoButton(false,50);
				login.Margin = 20;
				login.Text = "Next";
				login.ImageSource = AppGlobal.GetAppInternalDataPath(AppPathType.Icons, "forward.png");
				login.HorizontalOptions = Microsoft.Maui.Controls.LayoutOptions.CenterAndExpand;
				login.Clicked += async (sender, e) => {
					if (isOTPsent)
					{
						return;
					}
					if (string.IsNullOrEmpty(email.Text))
					{

						AppGlobal.DisplayAlert("Error!", new Label() { Margin = 5, Text = "Enter your registered email address.", FontSize=18 }, LorraRoTheme.Black, "OK", "", "", "", "", "", false, null, true);
						email.Focus();
						return;
					}

					if (string.IsNullOrEmpty(password.Text))
					{
						AppGlobal.DisplayAlert("Error!", new Label() { Margin=5, Text = "Enter your account password.", FontSize=18 }, LorraRoTheme.Black, "OK", "", "", "", "", "", false, null, true);
						password.Focus();
						return;
					}

					email.Text = email.Text.Replace(" ", "");


					List<string> data = new List<string>();


					data.Add(TextEncryption.Encrypt(email.Text.ToLower(), AppGlobal.GetPassword));// Email                 
					data.Add(TextEncryption.Encrypt(password.Text, AppGlobal.GetPassword)); //Password
					data.Add("0");
					data.Add("1");
					data.Add("1");
					data.Add(TextEncryption.Encrypt(AppGlobal.GetUserCountryName, AppGlobal.GetPassword));
					data.Add(TextEncryption.Encrypt(AppGlobal.GetUserRegionName, AppGlobal.GetPassword));


					var client = new ClientLorraRo();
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


						string OTP = "";


						for (int i = 0; i < 6; i++)
						{
							OTP = OTP + RandomNumberGenerator.GetInt32(0, 10).ToString();
						}

						//send OTP to mail
						string qStr = "<p>Dear ";



						if (result[5] == "1")
						{
							qStr += "Mr. " + AppGlobal.GetFirstCharUpperCaseWords(TextEncryption.Decrypt(result[2], AppGlobal.GetPassword)) + ", ";
						}
						else
						{
							qStr += "Ms. " + AppGlobal.GetFirstCharUpperCaseWords(TextEncryption.Decrypt(result[2], AppGlobal.GetPassword)) + ", ";
						}
						qStr += "</p>";
						qStr += "<p>Greetings from LorraRo!</p>";
						qStr += "<p>In order to link your account with the app, you need to enter the following one-time password (OTP) into the app:</p>";
						qStr += "<p><b>OTP : " + OTP + "</b>";
						qStr += "<br/><font color=white>System secret code : " + TextEncryption.Encrypt(AppGlobal.GetDeviceID(), AppGlobal.GetPassword) + "</font></p>";
						qStr += "<p>Please enter this OTP within the next 10 minutes to complete the account linking process. If you did not request this OTP, please contact us immediately at support@notebook-help.example and do not enter the OTP.</p>";
						qStr += "Thank you and keep using our app.";


						string subject = "OTP to link your account with MyNoteBook App";

						List<string> newdata = new List<string>();
						newdata.Add(TextEncryption.Encrypt(email.Text.ToLower(), AppGlobal.GetPassword));
						newdata.Add(TextEncryption.Encrypt(subject, AppGlobal.GetPassword));
						newdata.Add(TextEncryption.Encrypt(qStr, AppGlobal.GetPassword));


						if (await client.SendMail(newdata) == "1")
						{
							isOTPsent = true;
							
							var stl = new StackLayout() { Margin = 10, HorizontalOptions=LayoutOptions.CenterAndExpand };
							var textotp = new Label() { Text = "Enter the OTP sent to your mail address.", FontSize=18 };
							
							LorraRoEntry enteredotp = new LorraRoEntry(true, 50);
							enteredotp.WidthRequest = 250;
							enteredotp.KeyboardType = Keyboard.Numeric;
							enteredotp.MaxLength = 7;
							stl.Children.Add(textotp);
							stl.Children.Add(enteredotp);
							LorraRoPopUp otpalert = null;
							otpalert =await AppGlobal.DisplayAlert("Enter OTP", stl, LorraRoTheme.Gray, "Next", "forward.png", "", "", "", "", false, async (buttonIndex) =>
							{
								if (buttonIndex != 0)
								{
									return;
								}
								if (string.IsNullOrEmpty(enteredotp.Text))
								{
									AppGlobal.DisplayAlert("Enter OTP", "Enter OTP sent to your email address", "Ok", "", AppPathType.Icons, LorraRoTheme.Gray);
									enteredotp.Focus();
								}
								else
								{
									if (enteredotp.Text == OTP)
									{
										await Task.Delay(500);
										otpalert.ClosePopUp();

										AppDatabase db = new AppDatabase();
										var security = await db.GetSecurityQuestion1();

										if (!string.IsNullOrEmpty(security))
										{


											string question = await db.GetSecurityQuestion1();
											string answer = await db.GetSecurityAnswer1();
											bool firstquestionAnswered = false;
	

											var stl = new StackLayout() { Margin = 10, HorizontalOptions = LayoutOptions.CenterAndExpand };
											Label ss;
											LorraRoEntry ans;
											LorraRoButton chk;

											ss = new Label();
											ss.Text = TextEncryption.Decrypt(question, AppGlobal.GetPassword);
											ss.FontSize = 18;

											ans = new LorraRoEntry(true, 50)
											{
												WidthRequest = 250
											};
											chk = new LorraRoButton(false, 50)
											{
												Text = "Next",
												ImageSource = AppGlobal.GetAppInternalDataPath(AppPathType.Icons, "forward.png")
											};
											
											stl.Children.Add(ss);
											stl.Children.Add(ans);
											stl.Children.Add(chk);

											LorraRoPopUp alert = null;

											chk.Clicked += async (s, e) =>
											{
												if (string.IsNullOrEmpty(ans.Text))
												{
													AppGlobal.DisplayAlert("Error!", "Enter your answer", "Ok", "", AppPathType.Icons, LorraRoTheme.Black);
													ans.Focus();
													return;
												}
												else
												{
													if (ans.Text.ToUpper().Trim() == TextEncryption.Decrypt(answer, AppGlobal.GetPassword).ToUpper().Trim())
													{
														if (!firstquestionAnswered)
														{
															question = await db.GetSecurityQuestion2();
															answer = await db.GetSecurityAnswer2();
															ss.Text = TextEncryption.Decrypt(question, AppGlobal.GetPassword);
															ans.Text = "";
															ans.Focus();
															firstquestionAnswered = true;
															chk.Text = "Link Now";
														}
														else
														{
															await db.SaveUserEmailAddress(TextEncryption.Encrypt(email.Text.ToLower(), AppGlobal.GetPassword));
															await db.SaveUserLorraRoPassword(TextEncryption.Encrypt(password.Text, AppGlobal.GetPassword));
															await db.SaveUserID(result[1]);

															if (result[5] == "1")
															{
																await db.UpdateGender_IsMale(true);
															}
															else
															{
																await db.UpdateGender_IsMale(false);
															}

															AppGlobal.DisplayAlert("Account Linked", "Your account is now linked with your app. Kindly open the app again and login with your account credentials.", "Ok", "", AppPathType.Icons, LorraRoTheme.Gray);
															await Task.Delay(500);
															alert.ClosePopUp();
														}
													}
												}

											};
											alert = await AppGlobal.DisplayAlert("Security Answer", stl, LorraRoTheme.Gray, "", "", "", "", "", "", false, (button) => { }, false);
											ans.Focus();


										}
										else
										{
											if (string.IsNullOrEmpty(await MyGlobal.MyDatabase.GetActiveCreatedLastPageTitle()))
											{
												AppGlobal.DisplayAlert("Link failed!", "We are unable to find any secure way to authenticate your identity.", "Ok", "", AppPathType.Icons, LorraRoTheme.Gray);
												return;
											}

											if (string.IsNullOrEmpty(await MyGlobal.MyDatabase.GetActiveOrderedNormalLastPageTitle()))
											{
												AppGlobal.DisplayAlert("Link failed!", "We are unable to find any secure way to authenticate your identity.", "Ok", "", AppPathType.Icons, LorraRoTheme.Gray);
												return;
											}

											if (string.IsNullOrEmpty(await MyGlobal.MyDatabase.GetActiveCreatedFirstPageTitle()))
											{
												AppGlobal.DisplayAlert("Link failed!", "We are unable to find any secure way to authenticate your identity.", "Ok", "", AppPathType.Icons, LorraRoTheme.Gray);
												return;
											}

											if (string.IsNullOrEmpty(await MyGlobal.MyDatabase.GetActiveOrderedNormalTopPageTitle()))
											{
												AppGlobal.DisplayAlert("Link failed!", "We are unable to find any secure way to authenticate your identity.", "Ok", "", AppPathType.Icons, LorraRoTheme.Gray);
												return;
											}

											string question = "Enter the title of the last page you have created.";


											var stl = new StackLayout() { Margin = 10, HorizontalOptions = LayoutOptions.CenterAndExpand };
											Label ss;
											LorraRoEntry ans;
											LorraRoButton chk;
											bool firstquestionAnswered = false;

											ss = new Label();
											ss.Text = question;
											ss.FontSize = 18;

											ans = new LorraRoEntry(true, 50)
											{
												WidthRequest = 250
											};
											chk = new LorraRoButton(false, 50)
											{
												Text = "Next",
												ImageSource = AppGlobal.GetAppInternalDataPath(AppPathType.Icons, "forward.png")
											};
											stl.Children.Add(ss);
											stl.Children.Add(ans);
											stl.Children.Add(chk);

											LorraRoPopUp alert = null;

											chk.Clicked += async (s, e) =>
											{
												if (string.IsNullOrEmpty(ans.Text))
												{
													AppGlobal.DisplayAlert("Error!", "Enter your answer", "Ok", "", AppPathType.Icons, LorraRoTheme.Black);
													ans.Focus();
													return;
												}
												else
												{
													bool matched = ans.Text.ToUpper().Trim() == TextEncryption.Decrypt(await MyGlobal.MyDatabase.GetActiveCreatedLastPageTitle(), AppGlobal.GetPassword).ToUpper().Trim()
														|| ans.Text.ToUpper().Trim() == TextEncryption.Decrypt(await MyGlobal.MyDatabase.GetActiveOrderedNormalLastPageTitle(), AppGlobal.GetPassword).ToUpper().Trim();

													if (matched && !firstquestionAnswered)
													{
														if (!firstquestionAnswered)
														{
															question = "Enter the first active page title that you have created.";
															ss.Text = question;
															ans.Text = "";
															ans.Focus();
															firstquestionAnswered = true;
															chk.Text = "Link Now";
														}
													}
													else
													{
														matched = ans.Text.ToUpper().Trim() == TextEncryption.Decrypt(await MyGlobal.MyDatabase.GetActiveCreatedFirstPageTitle(), AppGlobal.GetPassword).ToUpper().Trim()
															|| ans.Text.ToUpper().Trim() == TextEncryption.Decrypt(await MyGlobal.MyDatabase.GetActiveOrderedNormalTopPageTitle(), AppGlobal.GetPassword).ToUpper().Trim();

														if (matched && firstquestionAnswered)
														{

															await db.SaveUserEmailAddress(TextEncryption.Encrypt(email.Text.ToLower(), AppGlobal.GetPassword));
															await db.SaveUserLorraRoPassword(TextEncryption.Encrypt(password.Text, AppGlobal.GetPassword));
															await db.SaveUserID(result[1]);

															if (result[5] == "1")
															{
																await db.UpdateGender_IsMale(true);
															}
															else
															{
																await db.UpdateGender_IsMale(false);
															}

															AppGlobal.DisplayAlert("Account Linked", "Your account is now linked with your app. Kindly open the app again and login with your account credentials.", "Ok", "", AppPathType.Icons, LorraRoTheme.Gray);
															await Task.Delay(500);
															alert.ClosePopUp();
														}
													}

												}

											};
											alert = await AppGlobal.DisplayAlert("Security Answer", stl, LorraRoTheme.Gray, "", "", "", "", "", "", false, (button) => { }, false);

										}

									}
									else
									{
										AppGlobal.DisplayAlert("Wrong OTP", "Enter the correct OTP sent to your email address", "Ok", "", AppPathType.Icons, LorraRoTheme.Gray);
										enteredotp.Focus();
									}
								}

							}, false);



							enteredotp.Focus();


						}
						else
						{
							AppGlobal.DisplayAlert("Error Occurred!", "Please try after sometime.", "Ok", "", AppPathType.Icons, LorraRoTheme.Gray);
							return;
						}

					}
					else
					{
						if (result[0] == "-23")
						{
							AppGlobal.DisplayAlert("Error!", "Your account is not activated yet. Please visit www.notebook-help.example and complete the account activation process.", "Ok", "", AppPathType.Icons, LorraRoTheme.Gray);
							return;


						}


						AppGlobal.DisplayAlert("Login Failed", new Label() { Margin=5, Text = "Incorrect login credentials.", FontSize=18 }, LorraRoTheme.Black, "OK", "", "", "", "", "", false, null, true);
						return;

					}





				};

				email.entry.ReturnCommand = new Microsoft.Maui.Controls.Command(() => { password.entry.Focus(); });

				password.entry.ReturnCommand = new Microsoft.Maui.Controls.Command(() => { login.PerformClick(); });



				var closeButton = new LorraRoButton(false, 50);
				closeButton.Margin = 20;
				closeButton.Text = "Close";
				closeButton.ImageSource = AppGlobal.GetAppInternalDataPath(AppPathType.Icons, "close.png");
				closeButton.HorizontalOptions = Microsoft.Maui.Controls.LayoutOptions.CenterAndExpand;
				closeButton.Clicked += async (s, e) => {

					await Task.Delay(500);
					AppGlobal.CloseApp();
				};

				StackLayout slp1 = new StackLayout();
				slp1.Orientation = StackOrientation.Horizontal;
				slp1.HorizontalOptions = LayoutOptions.CenterAndExpand;
				slp1.Children.Add(login);
				slp1.Children.Add(closeButton);

	
				mainLayout.Children.Add(slp1);



				var seperator = new Label()
				{
					HorizontalOptions = LayoutOptions.Fill,
					BackgroundColor = Colors.Blue,
					HeightRequest = 5
				};

				mainLayout.Children.Add(seperator);



				Microsoft.Maui.Controls.Label label6 = new Microsoft.Maui.Controls.Label()
				{
					FontAttributes = Microsoft.Maui.Controls.FontAttributes.Bold,
					Margin = 10,
					Text = "     LINK YOUR LORRARO ACCOUNT\n\n" +
					">>\tFor password recovery of your App if you forget your PIN/password.\n\n" +
					">>\tTo synchronise your page contents with all your other devices for easy accessibility from any device, any time.\n\n" +
					">>\tIn case any device is lost, your data will never be lost.\n\n" +
					">>\tTo access or edit your page contents from any web browser without any mobile App.\n\n" +
					">>\tTo create new pages or note the important information / task from anywhere, any time.",
					FontSize = 20,
					
					HorizontalOptions = LayoutOptions.CenterAndExpand
				};

				mainLayout.Children.Add(label6);

				mainLayout.Children.Add(new Label() {  HeightRequest=500 });

			}
			catch(Exception ex)
			{
				
			}

			ScrollView scrollView = new ScrollView();
			scrollView.Content = mainLayout;
			SetPageContent(scrollView);
		}
	}
}
