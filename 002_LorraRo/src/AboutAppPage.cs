/*
 * Builds an about screen as a centered vertical stack inside a scroll view, holding the product
 * logo, the app version, caller-supplied body text, a button to a detailed info page, a tappable
 * terms label and, when enabled, an advertisement. The logo loads in the background: it is
 * downloaded to the app's internal system folder only if no copy exists there, then read and
 * assigned on the main thread. All controls are built in the constructor and passed to
 * SetPageContent at the end.
 */
using CommunityToolkit.Maui.Views;

namespace LorraRo;

public class AboutAppPage : LorraRoPage
{
    public AboutAppPage(string bodytext)
    {
        Title = AppInfo.Name;
        TitleText = AppInfo.Name;

        StackLayout contentLayout = new()
        {
            HorizontalOptions = LayoutOptions.Center
        };

        Image appImage = new()
        {
            Aspect = Aspect.AspectFit,
            HeightRequest = 200,
            Margin = new Thickness(20)
        };

        // Logo work runs only when a logo file name is configured; otherwise the image stays
        // without a source but keeps its 200-unit height request.
        if (!string.IsNullOrEmpty(AppGlobal.ProductLogoFileName))
        {
            // The task is started and not awaited, so the constructor returns and the page can
            // show before any network download ends.
            Task LoadLogo = Task.Run(async () =>
            {
#pragma warning disable CS4014
                int fileSize = 0;
                // A cached copy from an earlier visit skips the download entirely.
                if (!File.Exists(AppGlobal.GetAppInternalDataPath(AppPathType.System, AppGlobal.ProductLogoFileName)))
                    fileSize = await AppGlobal.DownloadSystemFile(AppGlobal.ProductLogoFileName, AppGlobal.GetAppInternalDataPath(AppPathType.System, AppGlobal.ProductLogoFileName), true, false);

                // Existence is checked again because the download may not have produced the file;
                // in that case the image is simply left blank.
                if (File.Exists(AppGlobal.GetAppInternalDataPath(AppPathType.System, AppGlobal.ProductLogoFileName)))
                {
                    byte[] logoBytes = File.ReadAllBytes(AppGlobal.GetAppInternalDataPath(AppPathType.System, AppGlobal.ProductLogoFileName));
                    if (logoBytes != null)
                    {
                        Stream stream2 = new MemoryStream(logoBytes);
                        // This code runs on a pool thread, so the image source is set through the
                        // main thread.
                        MainThread.InvokeOnMainThreadAsync(() => { appImage.Source = ImageSource.FromStream(() => stream2); });
                    }
                }
#pragma warning restore CS4014
            });
        }

        Label versionLbl = new()
        {
            Text = "Version : " + AppInfo.VersionString,
            HorizontalOptions = LayoutOptions.CenterAndExpand,
            HorizontalTextAlignment = TextAlignment.Center,
            FontSize = 18,
            FontAttributes = FontAttributes.Bold
        };

        Label bodyLbl = new()
        {
            Text = bodytext,
            Margin = new Thickness(10),
            Padding = new Thickness(5),
            HorizontalTextAlignment = TextAlignment.Start,
            FontSize = 18,
            BackgroundColor = Color.FromRgba(255, 255, 255, 150)
        };

        contentLayout.Children.Add(appImage);
        contentLayout.Children.Add(versionLbl);
        contentLayout.Children.Add(bodyLbl);

        LorraRoButton detailedInfoButton = new(false, 50)
        {
            Text = "View Detailed Info",
            HorizontalOptions = LayoutOptions.CenterAndExpand,
            Margin = new Thickness(5)
        };

        detailedInfoButton.Clicked += async (s, e) =>
        {
            // Navigation to the detailed page starts half a second after the click.
            await Task.Delay(500);
            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                await Navigation.PushAsync(new AboutInfoPage(), true);
            });
        };
        contentLayout.Children.Add(detailedInfoButton);

        Label termsLbl = new()
        {
            Text = "Terms, License & Disclaimer\n\n",
            HorizontalTextAlignment = TextAlignment.Center,
            FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label))
        };

        TapGestureRecognizer termsTap = new();
        async void termsTap_Tapped(object s, TappedEventArgs e)
        {
            // When offline, the tap is ignored with no message to the user.
            if (!AppGlobal.IsInternetAvailable)
            {
                return;
            }

            Uri uri = new Uri(@"https://www.company.example/Terms/");
            // The comparison is exact and case-sensitive, so only the value "INDIA" selects the
            // regional page and every other value gets the general one.
            if (AppGlobal.UserCountryName.Equals("INDIA"))
                uri = new Uri(@"https://in.company.example/Privacy");
            else
                uri = new Uri(@"https://www.company.example/Privacy");
            // The link opens in an external browser, and the task is not awaited, so the handler
            // returns at once.
            Task openBrowser = MainThread.InvokeOnMainThreadAsync(async () => await Browser.Default.OpenAsync(uri, BrowserLaunchMode.External));
        }

        termsTap.Tapped += termsTap_Tapped;
        termsLbl.GestureRecognizers.Add(termsTap);
        contentLayout.Children.Add(termsLbl);

        // The ad control is added to the layout before retrieval starts, and retrieval is not
        // awaited, so the page does not wait for the ad to load.
        if (AppGlobal.LorraRoADEnabled)
        {
            LorraRoAdvertisement ad = new LorraRoAdvertisement(AdDisplayType.Normal);
            StackLayout containerLayout = new()
            {
                Margin = new Thickness(10),
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                BackgroundColor = Colors.Transparent
            };

            containerLayout.Children.Add(ad.GetControl());
            contentLayout.Children.Add(containerLayout);
            Task<string> t4 = ad.RetrieveAndDisplayAd();
        }

        // The empty 50-unit label adds space below the last item so it can scroll clear of the
        // bottom edge.
        contentLayout.Children.Add(new Label() { HeightRequest = 50 });

        ScrollView outerLayout = new ScrollView
        {
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.FillAndExpand,
            Content = contentLayout
        };
        SetPageContent(outerLayout);
    }
}
