/*
 * Shows a screen that checks whether this app build has expired, then either moves on to the rest
 * of the app or tells the user to update. The logo and the server checks run on background tasks,
 * and every change to the screen is sent back to the main thread. When online, it syncs with the
 * server, asks whether a newer version exists, and reads the expiry date. If there is no date, or
 * the date has not passed, the main page is swapped to the given shell or page. Otherwise a red
 * expiry message appears, plus an update button when a store URL is set.
 */
using Microsoft.Maui.ApplicationModel.Communication;

namespace LorraRo;
public class AppVersionExpired : LorraRoPage
{
    #region CONSTRUCTOR
    public AppVersionExpired(Shell appshell = null, Page page = null)
    {
        Image appImage;
        AppDatabase d;
        bool isnewappversionavailable;
        AppDatabase db;
        Microsoft.Maui.Controls.Label message;
        StackLayout SL;
        Microsoft.Maui.Controls.Button upgrade;

        NavigationPage.SetHasNavigationBar(this, false);

        SL = new StackLayout();
        SL.HorizontalOptions = LayoutOptions.FillAndExpand;

        appImage = new Image() { Aspect = Aspect.AspectFit, HeightRequest = 200, Margin = new Thickness(20) };

        if (!string.IsNullOrEmpty(AppGlobal.ProductLogoFileName))
        {
            // The logo is loaded off the UI thread so that a download does not delay building the
            // page.
            Task.Run(async () =>
            {
                // The logo is downloaded only when no copy is already stored, so later visits
                // reuse the local file.
                if (!File.Exists(AppGlobal.GetAppInternalDataPath(AppPathType.System, AppGlobal.ProductLogoFileName)))
                {
                    await AppGlobal.DownloadSystemFile(AppGlobal.ProductLogoFileName, AppGlobal.GetAppInternalDataPath(AppPathType.System, AppGlobal.ProductLogoFileName), true);
                }
                // The file is checked again because the download may not have produced it; if it
                // is still missing, the image stays empty.
                if (File.Exists(AppGlobal.GetAppInternalDataPath(AppPathType.System, AppGlobal.ProductLogoFileName)))
                {
                    var data = File.ReadAllBytes(AppGlobal.GetAppInternalDataPath(AppPathType.System, AppGlobal.ProductLogoFileName));
                    if (data is not null)
                    {
                        MemoryStream stream2 = new MemoryStream(data);
                        // The image source is set on the main thread because this code runs inside
                        // Task.Run.
                        _ = MainThread.InvokeOnMainThreadAsync(() =>
                        {
                            appImage.Source = ImageSource.FromStream(() => { return stream2; });
                        });
                    }
                }
            });
        }

        Label appLbl = new Label { HorizontalOptions = LayoutOptions.CenterAndExpand, HorizontalTextAlignment = TextAlignment.Center, Text = AppInfo.Name, FontSize = 24 };
        message = new Label { HorizontalOptions = LayoutOptions.CenterAndExpand, HorizontalTextAlignment = TextAlignment.Center, Text = "", FontSize = 18 };
        SL.Children.Add(appImage);
        SL.Children.Add(appLbl);
        SL.Children.Add(new Label { HeightRequest = 30 });
        SL.Children.Add(message);

        db = new AppDatabase();

        upgrade = new Button { Text = "Update Now", FontSize = 18, WidthRequest = 100 };
        // Clicking does nothing when offline or when no store URL is set; otherwise the store link
        // opens in the external browser.
        upgrade.Clicked += async (s, e) =>
        {
            if (AppGlobal.IsInternetAvailable)
            {
                if (!string.IsNullOrEmpty(AppGlobal.AppStoreURL))
                {
                    await Microsoft.Maui.ApplicationModel.Browser.Default.OpenAsync(AppGlobal.AppStoreURL, Microsoft.Maui.ApplicationModel.BrowserLaunchMode.External);
                }
            }
        };

        d = new AppDatabase();
        isnewappversionavailable = false;
        if (AppGlobal.IsInternetAvailable)
        {
            message.Text = $"Checking the status...";
            // The network and database calls run in the background, so the constructor returns at
            // once and the "Checking" text stays visible until they finish.
            Task.Run(async () =>
            {
                await AppGlobal.CommunicateWithServer();// as the effect is on the label below firstly sync license with server
                // The version check comes before the expiry check so the flag is ready to choose
                // the message text.
                isnewappversionavailable = await d.IsNewVersionAvailable();
                var expiry = await db.GetED();
                // A missing expiry date is treated as not expired.
                if (expiry == null)
                {
                    _ = MainThread.InvokeOnMainThreadAsync(async () =>
                    {
                        // The shell takes priority over the page. If both are null, this page
                        // stays as the main page.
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
                    DateTime datetimenowutc = DateTime.Now;
                    // The difference is the current time minus the expiry converted to local time,
                    // and a positive value means the expiry has passed. For example, expiry 10:00
                    // and now 09:30 gives -30 minutes, so the app continues; now 10:05 gives 5
                    // minutes, so the app is expired.
                    TimeSpan ts = datetimenowutc - (await db.GetED()).Value.ToLocalTime();
                    if (ts.TotalMinutes <= 0)
                    {
                        _ = MainThread.InvokeOnMainThreadAsync(async () =>
                        {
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
                        _ = MainThread.InvokeOnMainThreadAsync(() =>
                        {
                            message.Text = $"This Application version is expired. ";
                            if (isnewappversionavailable)
                            {
                                message.Text += "\nUpdate to new version.";
                            }
                            else
                            {
                                message.Text += "\nCheck for latest version.";
                            }
                            message.FontAttributes = FontAttributes.Bold;
                            message.TextColor = Colors.Red;
                            if (!string.IsNullOrEmpty(AppGlobal.AppStoreURL))
                            {
                                // The update button is added only here, on the online expired
                                // path, and only when a store link exists.
                                SL.Children.Add(upgrade);
                            }
                        });
                    }
                }
            });
        }
        else
        {
            // When offline, no check has run and the flag is still false, so this message always
            // ends with the check-for-latest line and shows no button.
            message.Text = $"This Application version is expired. ";
            if (isnewappversionavailable)
            {
                message.Text += "\nUpdate to new version.";
            }
            else
            {
                message.Text += "\nCheck for latest version.";
            }
            message.FontAttributes = FontAttributes.Bold;
            message.TextColor = Colors.Red;
        }

        // The layout is wrapped in a scroll view so that the logo and the text can still be
        // reached on short screens.
        var ScrollCont = new ScrollView { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, Content = SL };

        SetPageContent(ScrollCont);
    }
    #endregion CONSTRUCTOR
}
