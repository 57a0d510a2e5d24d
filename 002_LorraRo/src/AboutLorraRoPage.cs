/*
 * Builds an About page entirely in its constructor: a logo image, a description, a row of link
 * buttons, a support button, a terms link and, when enabled, an advert, stacked vertically inside
 * a scroll view. The logo is read from app storage on a background task, downloaded first when the
 * file is missing, and assigned to the image on the main thread, so the page can appear before the
 * logo does. Every link handler first checks AppGlobal.IsInternetAvailable, shows an alert and
 * returns when offline, and otherwise opens its address in the external browser. Which store
 * button joins the link row depends on AppGlobal.GetUserOS.
 */
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using System.IO;
using System.Threading.Tasks;

namespace LorraRo
{
    /// <summary>
    /// The page keeps no fields, so all behaviour lives in controls and handlers created by the
    /// constructor, which capture its local variables.
    /// </summary>
    public class AboutLorraRoPage : LorraRoPage
    {
        /// <summary>
        /// Each control is built, wired up and then added to pageStackLayout. The order of the Add
        /// calls, not the order of creation, sets the on-screen layout.
        /// </summary>
        public AboutLorraRoPage()
        {
            base.Title = "LorraRo";

            // CenterAndExpand centres the whole column horizontally. Rows that fill their width,
            // such as the link row, are laid out inside it.
            StackLayout pageStackLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };

            // The image box is fixed at 250 by 100, and AspectFit scales the logo to fit inside
            // that box without cropping or stretching.
            Microsoft.Maui.Controls.Image appImage = new Microsoft.Maui.Controls.Image
            {
                Aspect = Aspect.AspectFit, WidthRequest = 250,
                HeightRequest = 100,
                Margin = 10
            };

            // With no logo file name configured, no load is attempted. The empty image and its
            // frame are still added to the page.
            if (!string.IsNullOrEmpty(AppGlobal.CompanyLogoFileName))
            {
                // The task is started but not awaited, so file access and any download run on a
                // thread-pool thread while the constructor carries on building the page.
                Task t = Task.Run(async () =>
                {
                    // A logo already stored from an earlier visit is reused, so the download runs
                    // only when the file is absent.
                    if (!File.Exists(AppGlobal.GetAppInternalDataPath(AppPathType.System, AppGlobal.CompanyLogoFileName)))
                    {
                        await AppGlobal.DownloadSystemFile(AppGlobal.CompanyLogoFileName, AppGlobal.GetAppInternalDataPath(AppPathType.System, AppGlobal.CompanyLogoFileName), true, false);
                    }

                    // Existence is checked again because the download may not have produced the
                    // file. In that case the image simply stays empty.
                    if (File.Exists(AppGlobal.GetAppInternalDataPath(AppPathType.System, AppGlobal.CompanyLogoFileName)))
                    {
                        byte[] logoBytes = File.ReadAllBytes(AppGlobal.GetAppInternalDataPath(AppPathType.System, AppGlobal.CompanyLogoFileName));
                        if (logoBytes != null)
                        {
                            // The bytes are wrapped in a MemoryStream, and the factory given to
                            // FromStream returns this same stream whenever it is invoked.
                            Stream stream2 = new MemoryStream(logoBytes);
                            // This code runs on a background thread, so the image source is set
                            // through MainThread to touch the control on the UI thread. The
                            // returned task is not awaited.
                            Task tImage = MainThread.InvokeOnMainThreadAsync(() => { appImage.Source = ImageSource.FromStream(() => stream2); });
                        }
                    }
                });
            }

            // Tapping the logo follows the same offline check as the buttons, then opens
            // AppGlobal.GetActiveWebSiteURL in the external browser.
            TapGestureRecognizer logoTap = new TapGestureRecognizer();
            logoTap.Tapped += async (s, e) =>
            {
                if (!AppGlobal.IsInternetAvailable) { AppGlobal.DisplayAlert("No Internet", "You are not connected to the internet!", "Ok"); return; }

                await Browser.OpenAsync(AppGlobal.GetActiveWebSiteURL, BrowserLaunchMode.External);
            };
            appImage.GestureRecognizers.Add(logoTap);

            // The alpha of 150 out of 255 makes the white background about 59 percent opaque, so
            // whatever is behind the label shows through faintly.
            Label descriptionLabel = new Label
            {
                Margin = 10,
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = 20,
                TextColor = Colors.DarkBlue,
                BackgroundColor = Color.FromRgba(255, 255, 255, 150)
            };
            // The text is built up by appending. The leading newline leaves a blank line at the
            // top, and the final "\n\n" adds space below the signature.
            descriptionLabel.Text = "\nWe are providing very simple, easy, smooth, powerful, and secured software solutions for each and every individual user. We pay great attention to the quality of our products and services. Our Software applications are designed for computers, tablets and mobile phones. ";
            descriptionLabel.Text += "\n\nWe design and develop all the applications with the objective of mobilisation and easy accessibility of the required information from anywhere, at any time or from any device. ";
            descriptionLabel.Text += "\n\nThe LorraRo Team";
            descriptionLabel.Text += "\n\n";

            // Padding 0 lets the logo reach the frame edges, and CornerRadius 25 rounds the
            // frame's border.
            Frame appImageFrame = new Frame
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Margin = 20,
                Padding = 0,
                CornerRadius = 25,
                BorderColor = Colors.Black,
                BackgroundColor = Colors.Transparent
            };
            appImageFrame.Content = appImage;
            pageStackLayout.Children.Add(appImageFrame);

            // Only this button sets ButtonTheme to Green. The other buttons keep whatever default
            // LorraRoButton applies.
            LorraRoButton btnFacebook = new LorraRoButton(false)
            {
                ButtonTheme = LorraRoTheme.Green,
                Text = " Facebook",
                ImageSource = ImageSource.FromFile(AppGlobal.GetAppIconPath("facebook.png"))
            };
            // This handler sets the pattern every link button repeats: when offline it shows an
            // alert and returns before any browser call, otherwise it awaits Browser.OpenAsync
            // with External launch mode.
            btnFacebook.Clicked += async (s, e) =>
            {

                if (!AppGlobal.IsInternetAvailable) { AppGlobal.DisplayAlert("No Internet", "You are not connected to the internet!", "Ok"); return; }

                await Browser.OpenAsync("https://www.facebook.com/examplecompany/", BrowserLaunchMode.External);
            };

            LorraRoButton btnTwitter = new LorraRoButton(false)
            {
                Text = " Twitter",
                ImageSource = ImageSource.FromFile(AppGlobal.GetAppIconPath("twitter.png"))
            };
            btnTwitter.Clicked += async (s, e) =>
            {

                if (!AppGlobal.IsInternetAvailable) { AppGlobal.DisplayAlert("No Internet", "You are not connected to the internet!", "Ok"); return; }

                await Browser.OpenAsync("https://twitter.com/examplecompany", BrowserLaunchMode.External);
            };
            btnTwitter.ImageSource = ImageSource.FromFile(AppGlobal.GetAppIconPath("twitter.png"));

            LorraRoButton btnLinkedIn = new LorraRoButton(false)
            {
                Text = " LinkedIn",
                ImageSource = ImageSource.FromFile(AppGlobal.GetAppIconPath("linkedin.png"))
            };
            btnLinkedIn.Clicked += async (s, e) =>
            {

                if (!AppGlobal.IsInternetAvailable) { AppGlobal.DisplayAlert("No Internet", "You are not connected to the internet!", "Ok"); return; }

                await Browser.OpenAsync("https://www.linkedin.com/company/examplecompany/", BrowserLaunchMode.External);
            };

            LorraRoButton btnYouTube = new LorraRoButton(false)
            {
                Text = " Youtube",
                ImageSource = ImageSource.FromFile(AppGlobal.GetAppIconPath("youtube.png"))
            };
            btnYouTube.Clicked += async (s, e) =>
            {

                if (!AppGlobal.IsInternetAvailable) { AppGlobal.DisplayAlert("No Internet", "You are not connected to the internet!", "Ok"); return; }

                await Browser.OpenAsync("https://www.youtube.com/c/ExampleCompany", BrowserLaunchMode.External);
            };

            LorraRoButton btnAndroidApp = new LorraRoButton(false)
            {
                Text = " Android",
                ImageSource = ImageSource.FromFile(AppGlobal.GetAppIconPath("android.png"))
            };
            btnAndroidApp.Clicked += async (s, e) =>
            {

                if (!AppGlobal.IsInternetAvailable) { AppGlobal.DisplayAlert("No Internet", "You are not connected to the internet!", "Ok"); return; }

                await Browser.OpenAsync("https://play.google.com/store/apps/dev?id=DEVELOPER_ID&hl=en_US", BrowserLaunchMode.External);
            };

            LorraRoButton btnWindowsApp = new LorraRoButton(false)
            {
                Text = " Windows",
                ImageSource = ImageSource.FromFile(AppGlobal.GetAppIconPath("windows.png"))
            };
            btnWindowsApp.Clicked += async (s, e) =>
            {

                if (!AppGlobal.IsInternetAvailable) { AppGlobal.DisplayAlert("No Internet", "You are not connected to the internet!", "Ok"); return; }

                await Browser.OpenAsync("https://www.company.example", BrowserLaunchMode.External);
            };

            LorraRoButton btnIOSApp = new LorraRoButton(false)
            {
                Text = " Apple",
                ImageSource = ImageSource.FromFile(AppGlobal.GetAppIconPath("apple.png"))
            };
            btnIOSApp.Clicked += async (s, e) =>
            {

                if (!AppGlobal.IsInternetAvailable) { AppGlobal.DisplayAlert("No Internet", "You are not connected to the internet!", "Ok"); return; }

                await Browser.OpenAsync("https://www.company.example", BrowserLaunchMode.External);
            };

            LorraRoButton btnLorraRoApp = new LorraRoButton(false)
            {
                Text = " LorraRo",
                ImageSource = ImageSource.FromFile(AppGlobal.GetAppIconPath("starlorraro.png"))
            };
            btnLorraRoApp.Clicked += async (s, e) =>
            {

                if (!AppGlobal.IsInternetAvailable) { AppGlobal.DisplayAlert("No Internet", "You are not connected to the internet!", "Ok"); return; }

                await Browser.OpenAsync("https://www.company.example", BrowserLaunchMode.External);
            };

            // The button text is the support address from AppGlobal.GetEmailAddress rather than a
            // fixed label.
            LorraRoButton btnSupportEmail = new LorraRoButton(false)
            {
                Text = AppGlobal.GetEmailAddress(LorraRoEmailTypes.support),
                ImageSource = ImageSource.FromFile(AppGlobal.GetAppIconPath("mail.png"))
            };
            btnSupportEmail.Clicked += async (s, e) =>
            {
            };

            // The buttons sit in one horizontal row that fills the available width.
            StackLayout linkStackLayout = new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.FillAndExpand };
            linkStackLayout.Children.Add(btnFacebook);
            linkStackLayout.Children.Add(btnTwitter);
            linkStackLayout.Children.Add(btnLinkedIn);
            linkStackLayout.Children.Add(btnYouTube);
            // At most one of these three checks matches, so the row holds six buttons on Android,
            // Windows or iOS and five on any other value of GetUserOS.
            if (AppGlobal.GetUserOS == UserOS.Android) { linkStackLayout.Children.Add(btnAndroidApp); }
            if (AppGlobal.GetUserOS == UserOS.Windows) { linkStackLayout.Children.Add(btnWindowsApp); }
            if (AppGlobal.GetUserOS == UserOS.IOS) { linkStackLayout.Children.Add(btnIOSApp); }
            linkStackLayout.Children.Add(btnLorraRoApp);

            // This order sets the on-screen sequence: description, heading, link row, spacer,
            // support button, spacer, terms link, then the advert when enabled.
            pageStackLayout.Children.Add(descriptionLabel);
            // This heading introduces the link row added just after it.
            pageStackLayout.Children.Add(new Label() { HorizontalTextAlignment = TextAlignment.Center, Text = "Stay connected with us ....", FontSize = 18 });
            pageStackLayout.Children.Add(linkStackLayout);
            // An empty label with HeightRequest 30 serves as a vertical spacer before the support
            // button.
            pageStackLayout.Children.Add(new Label() { HeightRequest = 30 });

            //add advert
            LorraRoAdvertisement ad = new LorraRoAdvertisement(AdDisplayType.Normal, 0, 0);

            // The advert object was created above, but it is added to the layout only at the end,
            // and only when adverts are enabled.
            pageStackLayout.Children.Add(btnSupportEmail);

            // This is another empty-label spacer, 10 high, between the support button and the
            // terms link.
            pageStackLayout.Children.Add(new Label() { HeightRequest = 10 });
            // The trailing "\n\n" leaves space under the terms link, so it does not sit against
            // the advert or the page end.
            Label termsLabel = new Label { Text = "Terms, License & Disclaimer\n\n", HorizontalTextAlignment = TextAlignment.Center };
            // Device.GetNamedSize picks the platform's Large font size for this label instead of a
            // fixed number.
            termsLabel.FontSize = Device.GetNamedSize(NamedSize.Large, termsLabel);

            TapGestureRecognizer termsTapGesture = new TapGestureRecognizer();
            // The label acts as a link. Its tap handler follows the same offline check as the
            // buttons.
            termsTapGesture.Tapped += async (s, e) =>
            {
                if (!AppGlobal.IsInternetAvailable) { AppGlobal.DisplayAlert("No Internet", "You are not connected to the internet!", "Ok"); return; }

                // "/Privacy" is appended directly to AppGlobal.GetActiveWebSiteURL with no
                // separator check, so the base value is expected to have no trailing slash.
                await Browser.OpenAsync(AppGlobal.GetActiveWebSiteURL + "/Privacy", BrowserLaunchMode.External);
            };
            termsLabel.GestureRecognizers.Add(termsTapGesture);
            pageStackLayout.Children.Add(termsLabel);

            // The advert control is placed on the page and asked for content only when adverts are
            // enabled. Otherwise the page ends at the terms link.
            if (AppGlobal.LorraRoADEnabled)
            {
                // The advert sits in its own transparent, centred container so it does not take on
                // the page column's layout options.
                StackLayout advertStackLayout = new StackLayout
                {
                    VerticalOptions = LayoutOptions.StartAndExpand,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    BackgroundColor = Colors.Transparent
                };
                // The control from GetControl goes into the layout first and receives its content
                // later from RetrieveAndDisplayAd.
                advertStackLayout.Children.Add(ad.GetControl());
                pageStackLayout.Children.Add(advertStackLayout);

                // The advert types are set before retrieval so the first request uses the LorraRo
                // category rather than defaults. The returned task is not awaited, so the ad fills
                // in after the page appears.
                ad.SetAdvertisementTypes(AdProductType.LorraRoCategory, AdProductType.Default, AdProductType.Default, AdProductType.Default, AdProductType.Default);

                // The returned string task is kept in a local but never read here.
                Task<string> tAD = ad.RetrieveAndDisplayAd();
            }

            // The scroll view lets the long column of content scroll on small screens.
            ScrollView scrollView = new ScrollView();
            scrollView.Content = pageStackLayout;
            // SetPageContent, inherited from LorraRoPage, receives the finished scroll view as the
            // page's content.
            SetPageContent(scrollView);
        }
    }
}
