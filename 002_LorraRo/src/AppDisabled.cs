/*
 * Shows a status page while the app decides whether it can run, with a product logo, the app name
 * and a status message. The logo is loaded in the background when a file name is configured. When
 * online, a background task contacts the server and checks or migrates the database tables. If
 * that succeeds, the app's main page is replaced with the supplied shell or page; otherwise, or
 * when offline, a red disabled message is shown.
 */
namespace LorraRo;

public class AppDisabled : LorraRoPage
{
	public AppDisabled(Microsoft.Maui.Controls.Shell appshell = null, Microsoft.Maui.Controls.Page page = null)
	{
		Microsoft.Maui.Controls.NavigationPage.SetHasNavigationBar(this, false);
		Microsoft.Maui.Controls.StackLayout stackLayout = new Microsoft.Maui.Controls.StackLayout
		{
			HorizontalOptions = Microsoft.Maui.Controls.LayoutOptions.FillAndExpand
		};
		Microsoft.Maui.Controls.Image appImage = new Microsoft.Maui.Controls.Image
		{
			Aspect = Microsoft.Maui.Aspect.AspectFit,
			HeightRequest = 200.0,
			Margin = new Microsoft.Maui.Thickness(20.0)
		};
		// The logo task is started without being awaited, so the page is built and shown before
		// the logo is available.
		if (!string.IsNullOrEmpty(AppGlobal.ProductLogoFileName))
		{
			System.Threading.Tasks.Task task = System.Threading.Tasks.Task.Run(GetProductLogo);
		}
		Microsoft.Maui.Controls.Label label = new Microsoft.Maui.Controls.Label
		{
			HorizontalOptions = Microsoft.Maui.Controls.LayoutOptions.CenterAndExpand,
			HorizontalTextAlignment = Microsoft.Maui.TextAlignment.Center,
			Text = Microsoft.Maui.ApplicationModel.AppInfo.Name,
			FontSize = 24.0,
			FontAttributes = Microsoft.Maui.Controls.FontAttributes.Bold
		};
		Microsoft.Maui.Controls.Label message = new Microsoft.Maui.Controls.Label
		{
			HorizontalOptions = Microsoft.Maui.Controls.LayoutOptions.CenterAndExpand,
			HorizontalTextAlignment = Microsoft.Maui.TextAlignment.Center,
			Text = "",
			FontSize = 18.0
		};
		stackLayout.Children.Add(appImage);
		stackLayout.Children.Add(label);
		stackLayout.Children.Add(new Microsoft.Maui.Controls.Label
		{
			HeightRequest = 30.0
		});
		stackLayout.Children.Add(message);
		AppDatabase db = new AppDatabase();
		// Without internet there is no server check, and the disabled message is set at once.
		if (AppGlobal.IsInternetAvailable)
		{
			message.Text = "Checking the status...";
			System.Threading.Tasks.Task task2 = System.Threading.Tasks.Task.Run(async delegate
			{
				int num = await AppGlobal.CommunicateWithServer();
				// The result of the table check alone decides the outcome: true swaps the main
				// page, false shows the disabled message.
				if (await db.CheckAndMigrateTablesAsync())
				{
					// The task runs on a thread-pool thread, so both the page swap and the label
					// update are sent back to the main thread.
					await Microsoft.Maui.ApplicationModel.MainThread.InvokeOnMainThreadAsync(async () =>
					{
						// The shell wins over the page; if both are null, this page stays visible
						// with "Checking the status..." as its message.
						if (appshell != null)
						{
							Microsoft.Maui.Controls.Application.Current.MainPage = appshell;
						}
						else if (page != null)
						{
							Microsoft.Maui.Controls.Application.Current.MainPage = page;
						}
					});
				}
				else
				{
					Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(delegate
					{
						message.Text = "This Application is disabled. ";
						message.TextColor = Microsoft.Maui.Graphics.Colors.Red;
					});
				}
			});
		}
		else
		{
			message.Text = "This Application is disabled. ";
			message.TextColor = Microsoft.Maui.Graphics.Colors.Red;
		}
		Microsoft.Maui.Controls.ScrollView scrollView = new Microsoft.Maui.Controls.ScrollView
		{
			HorizontalOptions = Microsoft.Maui.Controls.LayoutOptions.FillAndExpand,
			VerticalOptions = Microsoft.Maui.Controls.LayoutOptions.FillAndExpand
		};
		scrollView.Content = stackLayout;
		SetPageContent(scrollView);

		// Downloads the logo into the system data folder only if it is not already there. The logo
		// is shown only if the file exists after that, so a failed download leaves the image
		// empty.
		async System.Threading.Tasks.Task GetProductLogo()
		{
			if (!System.IO.File.Exists(AppGlobal.GetAppInternalDataPath(AppPathType.System, AppGlobal.ProductLogoFileName)))
			{
				await AppGlobal.DownloadSystemFile(AppGlobal.ProductLogoFileName, AppGlobal.GetAppInternalDataPath(AppPathType.System, AppGlobal.ProductLogoFileName), true, false);
			}
			if (System.IO.File.Exists(AppGlobal.GetAppInternalDataPath(AppPathType.System, AppGlobal.ProductLogoFileName)))
			{
				byte[] array = System.IO.File.ReadAllBytes(AppGlobal.GetAppInternalDataPath(AppPathType.System, AppGlobal.ProductLogoFileName));
				if (array != null)
				{
					// The stream wraps bytes already read into memory, and the factory lambda
					// returns this same stream instance each time it is called.
					System.IO.MemoryStream stream = new System.IO.MemoryStream(array);
					System.Threading.Tasks.Task task = Microsoft.Maui.ApplicationModel.MainThread.InvokeOnMainThreadAsync(delegate
					{
						appImage.Source = Microsoft.Maui.Controls.ImageSource.FromStream(() => stream);
					});
				}
			}
		}
	}
}
