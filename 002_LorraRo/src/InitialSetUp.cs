/*
 * Shows a setup screen with the app name, an animated logo, rotating product feature text, a
 * status label and a progress bar, while a background task creates local folders and downloads
 * system files. The constructor builds the layout and starts the logo and feature animation, then
 * calls dosetup, which runs the downloads alongside a timed progress loop. The setupcompleted flag
 * links these tasks: once every download succeeds it is set, which stops the feature rotation and
 * sends the progress bar to 100%. On failure a popup offers Retry, which runs dosetup again, or
 * Close, which records the failed setup and closes the app; on success the page hands over to the
 * target page or the shell.
 */
using System.Runtime.InteropServices;
using CommunityToolkit.Maui.Views;

namespace LorraRo;

public class InitialSetUp : LorraRoPage
{
    ProgressBar pb;
    /// <summary>
    /// Set only by dosetup, after all downloads succeed and the database has recorded completion;
    /// the background loops poll it to stop rotating feature text and to jump the progress bar to
    /// full.
    /// </summary>
    bool setupcompleted = false;
    Label message;
    LorraRoProcessing processing = null;
    Label productdesc;
    Image appImage;
    /// <summary>
    /// Shell made the main page after a successful setup when the instructions give no target page;
    /// may be null, in which case only this page is removed.
    /// </summary>
    Shell _appshell;
    /// <summary>
    /// update only changes the progress wording ("Updating ..." instead of "Setting Up..."); the
    /// logo is first loaded from the resource file name and may later be replaced by a downloaded
    /// product logo.
    /// </summary>
    public InitialSetUp(bool update = false, string productlogofilename_resourcefolder = "", string backgroundfilename_resourcefolder = "", Shell appshell = null, InitialSetUpInstructions setupinstructions = null)
    {
        _appshell = appshell;
        // Without instructions no optional package is fetched and no feature blurbs are shown.
        setupinstructions ??= new InitialSetUpInstructions(null, false, false, false);
        NavigationPage.SetHasNavigationBar(this, false);
        this.Title = Microsoft.Maui.ApplicationModel.AppInfo.Name;
        Label title = new Label() { Text = Microsoft.Maui.ApplicationModel.AppInfo.Name, FontSize = 35, HorizontalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.CenterAndExpand, TextColor = Colors.DarkBlue, FontAttributes = FontAttributes.Bold };

        StackLayout sl = new StackLayout()
        {
            HorizontalOptions = LayoutOptions.Center,
        };
        // Scale starts at 0 so the logo is hidden until the background task grows it.
        appImage = new Image()
        {
            Aspect = Aspect.AspectFit,
            HeightRequest = 200,
            Margin = 20,
            Scale = 0,
        };
        this.appImage.Source = ImageSource.FromFile(productlogofilename_resourcefolder);

        pb = new ProgressBar { HorizontalOptions = LayoutOptions.CenterAndExpand, WidthRequest = 300, ProgressColor = Colors.Green, Progress = 0 };
        Label spaceLabel = new Label { HeightRequest = 20 };
        Label spaceLabel2 = new Label { HeightRequest = 10 };
        Label spaceLabel3 = new Label { HeightRequest = 20 };
        productdesc = new Label() { Text = "WelCome!", FontSize = 20, HorizontalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalTextAlignment = TextAlignment.Center, VerticalOptions = LayoutOptions.CenterAndExpand, TextColor = Colors.DarkBlue, Margin = 10, Padding = 10, FontAttributes = FontAttributes.Bold };

        // Runs off the UI thread, so every change to a view goes through MainThread. After a one
        // second pause the logo scales to 1.2 over 500 ms and back to 1 over 250 ms.
        Task.Run(async () =>
        {
            await Task.Delay(1000);
            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                await appImage.ScaleTo(1.2, 500);
                bool scale2 = await this.appImage.ScaleTo(1, 250);
            });

            int i = 0;
            // Skipped entirely when ProductFeatures is null, leaving the default text until
            // "Starting ..." is shown. Each feature stays for about three seconds, and the flag is
            // checked after every second so the loop exits within about a second of completion.
            // The index wraps: with three features it runs 0, 1, 2, 0, 1, ...
            while (productdesc is not null && setupinstructions.ProductFeatures is not null)
            {
                await Task.Delay(1000);
                if (setupcompleted)
                    break;
                await Task.Delay(1000);
                if (setupcompleted)
                    break;
                await Task.Delay(1000);
                if (setupcompleted)
                    break;
                await MainThread.InvokeOnMainThreadAsync(() => { this.productdesc.Text = setupinstructions.ProductFeatures[i]; });
                i++;
                if (i >= setupinstructions.ProductFeatures.Count())
                    i = 0;
            }
            // Reached once setup completes, or at once when there are no features to rotate.
            await MainThread.InvokeOnMainThreadAsync(() => { this.productdesc.Text = "Starting ..."; });
        });


        message = new Label() { Text = "Setting Up...", FontSize = 20, HorizontalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.CenterAndExpand, FontAttributes = FontAttributes.Bold };

        sl.Children.Add(spaceLabel);
        sl.Children.Add(title);
        sl.Children.Add(this.appImage);
        sl.Children.Add(this.productdesc);
        sl.Children.Add(spaceLabel2);
        sl.Children.Add(message);
        sl.Children.Add(spaceLabel3);
        sl.Children.Add(pb);

        ScrollView sv = new ScrollView { HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand };
        sv.Content = sl;
        this.SetPageContent(sv);
        // dosetup returns almost immediately because its work runs on a background task, so the
        // background image is set while setup is already running.
        dosetup(update, setupinstructions);
        this.SetBackgroundImage(backgroundfilename_resourcefolder);
    }
    /// <summary>
    /// Runs the whole setup on a background task: internet check, folder creation, a chain of
    /// downloads where each step runs only if the previous one returned 1, then either the failure
    /// popup or navigation away. Retry calls this method again from the start.
    /// </summary>
    private void dosetup(bool update = false, InitialSetUpInstructions setupinstructions = null)
    {
        // Local captured by the progress loop below; the failure path sets it to false so the loop
        // can stop and show "SetUp failed!".
        bool isprocessing = true;

        Task.Run(async () =>
        {
            // Without internet nothing is created or downloaded. In the alert, button 0 (Retry)
            // waits 500 ms and starts a fresh attempt; button 1 only shows the failure text.
            if (AppGlobal.IsInternetAvailable == false)
            {
                //No Internet Available
                Label label = new Label() { Text = "Error! Internet connectivity is not available to process the app setup." };
                label.Padding = 10;
                Task<LorraRoPopUp> alert = AppGlobal.DisplayAlert("No Internet!", label, LorraRoTheme.Khaki, "Retry", "", "Cancel", "", "", "", true, new Action<int>(async (e) =>
                 {
                     if (e == 0)
                     { await Task.Delay(500); dosetup(update, setupinstructions); }
                     else if (e == 1)
                     { _ = MainThread.InvokeOnMainThreadAsync(() => { this.message.Text = "SetUp failed!"; }); }
                 }));
                return;
            }
            double x = 0.0;
            // Not awaited: this loop runs alongside the downloads and shows a timed estimate, not
            // real progress. Each step adds 0.01 after a 300 ms wait, plus extra waits once x
            // passes 0.5, 0.7, 0.8, 0.85 and 0.9. Below 0.5 a step takes 300 ms; above 0.9 it
            // takes 300+400+500+700+900+2000 = 4800 ms. When x passes 0.98 without completion the
            // loop ends and the bar stays just short of full.
            Task task = Task.Run(async () =>
            {
                _ = MainThread.InvokeOnMainThreadAsync(async () =>
                {
                    this.pb.ProgressColor = Colors.Green;
                });
                while (x <= 0.98)
                {
                    _ = MainThread.InvokeOnMainThreadAsync(async () =>
                    {
                        if (update == false)
                            this.message.Text = "Setting Up..." + ((int)(x * 100)).ToString() + "%";
                        else
                            this.message.Text = "Updating ..." + ((int)(x * 100)).ToString() + "%";
                    });
                    await Task.Delay(300);
                    // The flag is checked after every wait so completion shows 100% without
                    // sitting through the remaining delays of that step.
                    if (setupcompleted)
                    {
                        _ = MainThread.InvokeOnMainThreadAsync(async () =>
                        {
                            this.pb.Progress = 1;
                            this.message.Text = "Completed...100%";
                        });
                        break;
                    }
                    if (x > 0.5)
                        await Task.Delay(400);
                    if (setupcompleted)
                    {
                        _ = MainThread.InvokeOnMainThreadAsync(async () =>
                        {
                            this.pb.Progress = 1;
                            this.message.Text = "Completed...100%";
                        });
                        break;
                    }
                    if (x > 0.7)
                        await Task.Delay(500);
                    if (setupcompleted)
                    {
                        _ = MainThread.InvokeOnMainThreadAsync(async () =>
                        {
                            this.pb.Progress = 1;
                            this.message.Text = "Completed...100%";
                        });
                        break;
                    }
                    if (x > 0.80)
                        await Task.Delay(700);
                    if (setupcompleted)
                    {
                        _ = MainThread.InvokeOnMainThreadAsync(async () =>
                        {
                            this.pb.Progress = 1;
                            this.message.Text = "Completed...100%";
                        });
                        break;
                    }
                    if (x > 0.85)
                        await Task.Delay(900);
                    if (setupcompleted)
                    {
                        _ = MainThread.InvokeOnMainThreadAsync(async () =>
                        {
                            this.pb.Progress = 1;
                            this.message.Text = "Completed...100%";
                        });
                        break;
                    }
                    if (x > 0.9)
                        await Task.Delay(2000);
                    if (setupcompleted)
                    {
                        _ = MainThread.InvokeOnMainThreadAsync(async () =>
                        {
                            this.pb.Progress = 1;
                            this.message.Text = "Completed...100%";
                        });
                        break;
                    }
                    _ = MainThread.InvokeOnMainThreadAsync(async () =>
                    {
                        this.pb.Progress = x;
                    });
                    x = x + 0.01;
                    if (setupcompleted)
                    {
                        _ = MainThread.InvokeOnMainThreadAsync(async () =>
                        {
                            this.pb.Progress = 1;
                            this.message.Text = "Completed...100%";
                        });
                        break;
                    }
                    // Failure ends the loop only after the failure path has set isprocessing to
                    // false.
                    if (!setupcompleted && !isprocessing)
                    {
                        _ = MainThread.InvokeOnMainThreadAsync(async () =>
                        {
                            this.message.Text = "SetUp failed!";
                        });
                        break;
                    }
                }
            });
            // Creates each internal data folder that does not exist yet; folders left by an
            // earlier attempt are reused.
            if (!Directory.Exists(AppGlobal.GetAppInternalDataPath(AppPathType.System)))
            {
                _ = Directory.CreateDirectory(AppGlobal.GetAppInternalDataPath(AppPathType.System));
            }
            if (!Directory.Exists(AppGlobal.GetAppInternalDataPath(AppPathType.TEMP)))
            {
                _ = Directory.CreateDirectory(AppGlobal.GetAppInternalDataPath(AppPathType.TEMP));
            }
            if (!Directory.Exists(AppGlobal.GetAppInternalDataPath(AppPathType.Data)))
            {
                _ = Directory.CreateDirectory(AppGlobal.GetAppInternalDataPath(AppPathType.Data));
            }
            if (!Directory.Exists(AppGlobal.GetAppInternalDataPath(AppPathType.Icons)))
            {
                _ = Directory.CreateDirectory(AppGlobal.GetAppInternalDataPath(AppPathType.Icons));
            }
            if (!Directory.Exists(AppGlobal.GetAppInternalDataPath(AppPathType.Messages)))
            {
                _ = Directory.CreateDirectory(AppGlobal.GetAppInternalDataPath(AppPathType.Messages));
            }

            // result 1 means success; any other value skips every later step and is shown as the
            // error code in the failure popup. The server exchange runs only after this first
            // download succeeds.
            int result = await AppGlobal.DownloadSystemFile("797e4416329059b2a.pss", AppGlobal.GetAppInternalDataPath(AppPathType.System, "img.pss"), true, true);
            if (result == 1)
            {
                result = await AppGlobal.CommunicateWithServer();
            }
            // Turns the bar red right away, before the later steps are skipped and the popup is
            // built.
            if (result != 1)
            {
                await MainThread.InvokeOnMainThreadAsync(() =>
                {
                    this.pb.ProgressColor = Colors.Red;
                });
            }
            if (result == 1)
            {
                result = await AppGlobal.DownloadSystemFile(AppGlobal.smallprocessingfile,
                                                 AppGlobal.GetAppInternalDataPath(AppPathType.System, AppGlobal.smallprocessingfile.Replace(".pss", ".gif")), true, true);
            }
            // Icons, flags and the text editor are optional packages fetched and extracted only
            // when the instructions ask for them.
            if ((result == 1) && setupinstructions.DownloadIcons)
            {
                result = await AppGlobal.DownloadAndExtractSystemFiles("s1c17e711ee38f8505b.pss", AppGlobal.GetAppInternalDataPath(AppPathType.Icons));
            }
            if ((result == 1) && setupinstructions.DownloadFlags)
            {
                result = await AppGlobal.DownloadAndExtractSystemFiles("s15c7e622a352f5fc055.pss", AppGlobal.GetAppInternalDataPath(AppPathType.Flags));
            }
            if ((result == 1) && setupinstructions.DownloadTextEditor)
            {
                result = await AppGlobal.DownloadAndExtractSystemFiles("s1217e710322c38a744d5.pss", AppGlobal.GetAppInternalDataPath(AppPathType.Editor));
            }
            // Stops at the first file that fails; result keeps that file's code for the popup.
            if ((result == 1) && setupinstructions.AdditionalFilesToDownload is not null)
            {
                foreach (string file in setupinstructions.AdditionalFilesToDownload)
                {
                    result = await AppGlobal.DownloadSystemFile(file, AppGlobal.GetAppInternalDataPath(AppPathType.System, file), true, true);
                    if (result != 1)
                        break;
                }
            }

            if (result == 1)
            {
                result = await AppGlobal.DownloadSystemFile(AppGlobal.CompanyLogoFileName, AppGlobal.GetAppInternalDataPath(AppPathType.System, AppGlobal.CompanyLogoFileName), true, true);
            }
            // A product logo is fetched only when a name is configured, and the displayed image is
            // pointed at the local copy just after the download call.
            if ((result == 1) && (!string.IsNullOrEmpty(AppGlobal.ProductLogoFileName)))
            {
                result = await AppGlobal.DownloadSystemFile(AppGlobal.ProductLogoFileName, AppGlobal.GetAppInternalDataPath(AppPathType.System, AppGlobal.ProductLogoFileName), true, true);
                Task task2 = MainThread.InvokeOnMainThreadAsync(() =>
                {
                    this.appImage.Source = ImageSource.FromFile(AppGlobal.GetAppInternalDataPath(AppPathType.System, AppGlobal.ProductLogoFileName));
                });
            }

            // Failure path: shows the error alert with Retry and Close, shows the popup built from
            // content, and reddens the bar.
            if (result != 1)
            {
                StackLayout content = new StackLayout() { Orientation = StackOrientation.Vertical, BackgroundColor = Colors.White, Padding = 5 };
                var page = new LorraRoPopUp(AppGlobal.AppMainPage, "Setup Status", content, LorraRoTheme.Red);
                Label l2 = new Label() { Text = "Error! Setup process failed with error Code : " + result.ToString(), Margin = 10, FontSize = 18, TextColor = Colors.Red };
                Task<LorraRoPopUp> alert = AppGlobal.DisplayAlert("SepUp Failed!", l2, LorraRoTheme.Red, "Retry", "", "Close", "", "", "", true, new Action<int>(async (e) =>
               {
                   if (e == 0)
                   {
                       await Task.Delay(500);
                       // Retry runs the whole of dosetup again, which starts a new progress loop
                       // and repeats every download.
                       this.dosetup(update, setupinstructions);
                   }
                   else if (e == 1)
                   {
                       _ = MainThread.InvokeOnMainThreadAsync(() =>
                       {
                           l2.TextColor = Colors.Blue;
                           l2.Text = "Closing....";
                           this.message.Text = "SetUp failed!";
                       });
                       // Close stores the failed setup status, shows "Closing...." for one second,
                       // then closes the app.
                       await new AppDatabase().SystemSetUpDownloadCompleted(false);
                       await Task.Delay(1000);
                       AppGlobal.CloseApp();
                   }
               }));

                Task task2 = MainThread.InvokeOnMainThreadAsync(() =>
                {
                    _ = this.ShowPopupAsync(page);
                    this.pb.ProgressColor = Colors.Red;
                });
                // Lets the progress loop end on its next check with "SetUp failed!".
                isprocessing = false;
            }
            else
            {
                // Completion is saved to the database before setupcompleted is set, so the loops
                // only report success after it has been stored.
                AppDatabase appDatabase = new AppDatabase();
                await appDatabase.SystemSetUpDownloadCompleted(true);
                this.setupcompleted = true;
                // Gives the polling loops a chance to show 100% and "Starting ..." before the page
                // is replaced.
                await Task.Delay(1000);

                Task task2 = MainThread.InvokeOnMainThreadAsync(async () =>
                {
                    // A target page from the instructions becomes the main page directly;
                    // otherwise the shell is used if one was given, and this page is removed from
                    // the navigation stack.
                    if (setupinstructions.TargetPage is not null)
                        Application.Current.MainPage = setupinstructions.TargetPage;
                    else
                    {
                        if (_appshell is not null)
                            Application.Current.MainPage = _appshell;
                        this.Navigation.RemovePage(this);
                    }
                });
            } 
        });
    }
}
