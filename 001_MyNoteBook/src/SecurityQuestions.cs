/*
 * Builds a page where the user picks two security questions from separate pickers, types an answer
 * to each, and saves all four values through AppDatabase after running each one through
 * TextEncryption with AppGlobal.GetPassword. Save checks, in order, question 1, answer 1, question
 * 2 and answer 2, then writes the values and swaps Application.Current.MainPage. Skip or Cancel
 * only checks whether an email address is stored and switches pages. After the layout is set, a
 * background task loads any saved values back into the controls on the main thread.
 */
using LorraRo;

namespace MyNoteBook;

public class SecurityQuestions : LorraRoPage
{
	/// <summary>
	/// When isSecurityQuestionsOnly is true, Save goes straight to AppShell and the second button
	/// reads "Cancel". Cancel and Skip both still check for a linked email address.
	/// </summary>
	public SecurityQuestions(bool isSecurityQuestionsOnly = false)
	{
		// The first and second pickers have different lists of ten questions each, so the two
		// chosen questions can never be the same.
		Picker question1 = new Picker()
		{
			Margin = new Thickness(0, 5, 0, 0),
			Title = "Select one question",
			VerticalOptions = LayoutOptions.StartAndExpand,
			HorizontalOptions = LayoutOptions.CenterAndExpand,
			FontSize = 25,
		};

		question1.Items.Add("What was the name of your first pet?");
		question1.Items.Add("What is your mother's maiden name?");
		question1.Items.Add("What is your favorite color?");
		question1.Items.Add("What was the name of your first school?");
		question1.Items.Add("In what city were you born?");
		question1.Items.Add("What is your favorite food?");
		question1.Items.Add("What is the name of your favorite book?");
		question1.Items.Add("What is the name of the street you grew up on?");
		question1.Items.Add("What is your favorite movie?");
		question1.Items.Add("What is your favorite sports team?");

		Picker question2 = new Picker()
		{
			Margin = new Thickness(0, 5, 0, 0),
			Title = "Select second question",
			VerticalOptions = LayoutOptions.StartAndExpand,
			HorizontalOptions = LayoutOptions.CenterAndExpand,
			FontSize = 25,
		};

		question2.Items.Add("What was your first car make and model?");
		question2.Items.Add("What is the name of your favorite teacher?");
		question2.Items.Add("What is your favorite hobby?");
		question2.Items.Add("What was your high school mascot?");
		question2.Items.Add("What is your favorite vacation destination?");
		question2.Items.Add("What is your favorite type of music?");
		question2.Items.Add("What is the name of the first company you worked for?");
		question2.Items.Add("What is your favorite childhood memory?");
		question2.Items.Add("What is your favorite animal?");
		question2.Items.Add("What was your first job?");

		// MaxLength caps each answer at 20 characters, and the loader at 233 and 238 puts stored
		// answers back into these same entries.
		LorraRoEntry answer1 = new LorraRoEntry(true, 50) { WidthRequest = 250, MaxLength = 20 };
		LorraRoEntry answer2 = new LorraRoEntry(true, 50) { WidthRequest = 250, MaxLength = 20 };

		var stackLayout = new StackLayout
		{
			Margin = 10,
			HorizontalOptions = LayoutOptions.Center,
			VerticalOptions = LayoutOptions.Center
		};

		stackLayout.Children.Add(new Label()
		{
			HorizontalOptions = LayoutOptions.CenterAndExpand,
			HorizontalTextAlignment = TextAlignment.Center,
			Text = "Security Questions",
			FontSize = 25,
			FontAttributes = FontAttributes.Bold,
			Padding = new Thickness(0, 10)
		});
		stackLayout.Children.Add(new Label()
		{
			HorizontalOptions = LayoutOptions.CenterAndExpand,
			HorizontalTextAlignment = TextAlignment.Center,
			Text = "Security questions provide an added layer of protection and verification for your app, " +
			"which can help to prevent unauthorised access to your app. ",
			FontSize = 18,
			FontAttributes = FontAttributes.Bold,
			Padding = new Thickness(0, 10, 0, 10),
		});
		stackLayout.Children.Add(new Label()
		{
			HorizontalOptions = LayoutOptions.CenterAndExpand,
			HorizontalTextAlignment = TextAlignment.Center,
			Text = "Select your first security question and write the answer below. ",
			FontSize = 18,
			Padding = new Thickness(0, 10, 0, 0),
		});
		stackLayout.Children.Add(question1);
		stackLayout.Children.Add(answer1);
		stackLayout.Children.Add(new Label()
		{
			HorizontalOptions = LayoutOptions.CenterAndExpand,
			HorizontalTextAlignment = TextAlignment.Center,
			Text = "Select your second security question and write the answer below. ",
			FontSize = 18,
			Padding = new Thickness(0, 10, 0, 0),
		});
		stackLayout.Children.Add(question2);
		stackLayout.Children.Add(answer2);
		stackLayout.Children.Add(new Label()
		{
			HeightRequest = 30
		});

		////////////////////// SAVE
		LorraRoButton saveButton = new LorraRoButton(false, 50)
		{
			Text = "Save",
			ImageSource = ImageSource.FromFile(AppGlobal.GetAppInternalDataPath(AppPathType.Icons, "save.png")),
			HorizontalOptions = LayoutOptions.CenterAndExpand,
		};
		// One AppDatabase instance is shared by the Save handler, the Skip handler and the loader
		// task below.
		var db = new AppDatabase();
		saveButton.Clicked += async (s, e) =>
		{
			// The checks stop at the first gap. For example, if no first question is chosen and
			// answer 2 is empty, only the first-question alert is shown.
			if (question1.SelectedIndex == -1)
			{
				AppGlobal.DisplayAlert("Error! ", "Select your first question.");
				question1.Focus();
				return;
			}
			// IsNullOrEmpty accepts whitespace, so an answer made of a single space passes this
			// check.
			if (string.IsNullOrEmpty(answer1.Text))
			{
				AppGlobal.DisplayAlert("Error! ", "Write your first answer.");
				answer1.Focus();
				return;
			}
			if (question2.SelectedIndex == -1)
			{
				AppGlobal.DisplayAlert("Error! ", "Select your second question.");
				question2.Focus();
				return;
			}
			if (string.IsNullOrEmpty(answer2.Text))
			{
				AppGlobal.DisplayAlert("Error! ", "Write your second answer.");
				answer2.Focus();
				return;
			}

			// The question's text is stored, not its index. Reordering the Items list keeps
			// earlier choices, but rewording a question means the loader at 223 can no longer
			// match it.
			await db.SetSecurityQuestion1(TextEncryption.Encrypt(question1.Items[question1.SelectedIndex], AppGlobal.GetPassword));
			await db.SetSecurityAnswer1(TextEncryption.Encrypt(answer1.Text, AppGlobal.GetPassword));
			await db.SetSecurityQuestion2(TextEncryption.Encrypt(question2.Items[question2.SelectedIndex], AppGlobal.GetPassword));
			await db.SetSecurityAnswer2(TextEncryption.Encrypt(answer2.Text, AppGlobal.GetPassword));

			// When the page is opened only to edit questions, the email check is skipped and the
			// app returns straight to AppShell.
			if (isSecurityQuestionsOnly)
			{
				Application.Current.MainPage = new AppShell();
			}
			else
			{
				// With no stored email address, the user is sent on to LinkLorraRoAccount before
				// reaching AppShell.
				if (string.IsNullOrEmpty(await db.GetUserEmailAddress()))
				{
					Application.Current.MainPage = new LinkLorraRoAccount();
				}
				else
				{
					Application.Current.MainPage = new AppShell();
				}
			}

		};

		////////////////////////// SKIP
		LorraRoButton skip = new LorraRoButton(false, 50)
		{
			HorizontalOptions = LayoutOptions.CenterAndExpand,
		};
		// Only the label and icon depend on the flag; the Clicked handler below is the same for
		// both.
		if (isSecurityQuestionsOnly)
		{
			skip.Text = "Cancel";
			skip.ImageSource = ImageSource.FromFile(AppGlobal.GetAppInternalDataPath(AppPathType.Icons, "cancel.png"));
		}
		else
		{
			skip.Text = "Skip";
			skip.ImageSource = ImageSource.FromFile(AppGlobal.GetAppInternalDataPath(AppPathType.Icons, "forward.png"));
		}
		// This handler saves nothing, so answers typed before pressing Skip or Cancel are not
		// kept.
		skip.Clicked += async (s, e) =>
		{
			await Task.Delay(500);
			if (string.IsNullOrEmpty(await db.GetUserEmailAddress()))
			{
				Application.Current.MainPage = new LinkLorraRoAccount();
			}
			else
			{
				Application.Current.MainPage = new AppShell();
			}

		};

		var hs1 = new StackLayout()
		{
			Orientation = StackOrientation.Horizontal,
			HorizontalOptions = LayoutOptions.CenterAndExpand,
		};
		hs1.Children.Add(saveButton);
		hs1.Children.Add(skip);

		stackLayout.Children.Add(hs1);
		// Wrapping the layout in a ScrollView lets the labels, pickers and buttons scroll when
		// they do not fit on the screen.
		var cont2 = new ScrollView()
		{
			Content = stackLayout,
			HorizontalOptions = LayoutOptions.Center,
			VerticalOptions = LayoutOptions.Center,

		};

		/////////// End put widgets on the screen
		SetPageContent(cont2);

		// The loader runs after SetPageContent, so the empty page appears first and the saved
		// values are filled in later.
		Task.Run(async () =>
		{
			// The controls' properties are set inside InvokeOnMainThreadAsync, so the updates run
			// on the main thread rather than on the thread pool.
			await MainThread.InvokeOnMainThreadAsync(async () =>
			{
				// The empty catch stops the loader at the first exception, which can leave some
				// controls filled and later ones blank.
				try
				{
					// Each getter is awaited twice, once for the emptiness check and again for the
					// value that is decrypted.
					if (!string.IsNullOrEmpty(await db.GetSecurityQuestion1()))
					{
						// Setting SelectedItem only selects an entry when the decrypted text
						// exactly matches one of the question1 Items strings.
						question1.SelectedItem = TextEncryption.Decrypt(await db.GetSecurityQuestion1(), AppGlobal.GetPassword);
					}

					if (!string.IsNullOrEmpty(await db.GetSecurityQuestion2()))
					{
						question2.SelectedItem = TextEncryption.Decrypt(await db.GetSecurityQuestion2(), AppGlobal.GetPassword);
					}

					if (!string.IsNullOrEmpty(await db.GetSecurityAnswer1()))
					{
						answer1.Text = TextEncryption.Decrypt(await db.GetSecurityAnswer1(), AppGlobal.GetPassword);
					}

					if (!string.IsNullOrEmpty(await db.GetSecurityAnswer2()))
					{
						answer2.Text = TextEncryption.Decrypt(await db.GetSecurityAnswer2(), AppGlobal.GetPassword);
					}
				}
				catch { }
			});
		});
	}
}
