/*
 * Shows one advertisement in a rounded card with a gradient border, fills it from a remote service
 * and reports taps on it back to that service. The constructor builds the card's layout once.
 * RetrieveAndDisplayAd does the network, file and decryption work on a background task and hands
 * every view change to the main thread. It stores the reply's link, ad id and display id in
 * fields, which the tap handler later reads. SetAdvertisementTypes only affects requests made
 * after it runs, because the request reads its string at that time. A tap does nothing until an ad
 * with an id has been shown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;

namespace LorraRo
{
    public class LorraRoAdvertisement : View
    {
        private readonly System.Windows.Input.ICommand longPressCommand;
        private readonly System.Windows.Input.ICommand pressCommand;

        /// <summary>
        /// State shared between a retrieval and later taps. adid gates the tap handler, linkURL is
        /// opened on a tap and displayId is the value sent as the click report. producttype is the
        /// comma-separated list that SetAdvertisementTypes builds, and it is sent as request field
        /// 5.
        /// </summary>
        string linkURL = "", adid = "", ProviderLogoServerFile = "", displayId = "", producttype = "";


        /// <summary>
        /// The card that holds the whole layout, returned by GetControl. Every visibility change,
        /// stroke change and animation acts on it.
        /// </summary>
        private Border AdFrame;
        private string Title;
        private string AdPromo;
        private string productImageUrl;

        private string otherImageUrl;
        private float productRating;

        private Label titleLabel;
        private Image productImage;

        private Image loading;
        private Label promo;
        private Image imgothers;

        private Image adproviderLogo;

        private Border adproviderLogo_frame;
        /// <summary>
        /// Set to true by the tap handler once connectivity is confirmed, and reset to false at the
        /// start of each RetrieveAndDisplayAd call. IsTapped therefore tells whether the ad
        /// currently shown has been clicked.
        /// </summary>
        private bool tapped;

        private AdDisplayType _AdDisplayType;

        private Grid g;

        /// <summary>
        /// These initial values never take effect, because the constructor always assigns its
        /// parameters over them. With the defaults of 0, no size is requested and the card sizes
        /// itself.
        /// </summary>
        private int _FixedHeight = 500;
        private int _FixedWidth = 600;



        public LorraRoAdvertisement(AdDisplayType displayType = AdDisplayType.Normal, int FixedHeight = 0, int FixedWidth = 0)
        {
            // A value of 0 means no fixed size. Only a nonzero value sets HeightRequest or
            // WidthRequest below.
            _FixedHeight = FixedHeight;
            _FixedWidth = FixedWidth;

            _AdDisplayType = displayType;


            try
            {
                AdFrame = new Border { Margin = 5, StrokeThickness = 1, StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(15, 15, 15, 15) }, BackgroundColor = Colors.White };
                if (_FixedHeight != 0)
                {
                    AdFrame.HeightRequest = _FixedHeight;
                }

                if (_FixedWidth != 0)
                {
                    AdFrame.WidthRequest = _FixedWidth;
                }

                AdFrame.Stroke = new LinearGradientBrush { EndPoint = new Point(0, 1), GradientStops = new GradientStopCollection { new GradientStop { Color = Colors.Orange, Offset = 0.1f }, new GradientStop { Color = Colors.Brown, Offset = 1.0f } } };

                // Row 0 is sized to its content and holds the title. Row 1 takes the remaining
                // height and stacks the image, the loading animation, the promo label and the
                // logo.
                g = new Grid { Margin = 2, HorizontalOptions = LayoutOptions.Fill, VerticalOptions = LayoutOptions.StartAndExpand };
                g.RowDefinitions.Add(new RowDefinition(GridLength.Auto)); //0
                g.RowDefinitions.Add(new RowDefinition(GridLength.Star)); //1
                g.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star)); //0

                titleLabel = new Label { Margin = 5, Padding = 0, FontAttributes = FontAttributes.Bold, HorizontalTextAlignment = TextAlignment.Center, FontSize = 18 };
                // The title is added only for the Normal display type. For other types titleLabel
                // is still created and has its text set, but it is never shown.
                if (_AdDisplayType == AdDisplayType.Normal)
                {
                    g.Add(titleLabel, 0, 0);
                }

                productImage = new Image { Margin = 1, HorizontalOptions = LayoutOptions.CenterAndExpand, Aspect = Aspect.AspectFit };
                g.Add(productImage, 0, 1);


                loading = new Image { Margin = 1, HorizontalOptions = LayoutOptions.CenterAndExpand, Aspect = Aspect.AspectFit, HeightRequest = 300 };
                // productImage, loading, promo and the logo frame all share row 1 and overlap. Later
                // additions are drawn on top.
                g.Add(loading, 0, 1);

                promo = new Label { TextType = TextType.Html, BackgroundColor = Colors.Yellow, TextColor = Colors.Red, FontSize = 21, VerticalOptions = LayoutOptions.Start, HorizontalOptions = LayoutOptions.StartAndExpand, Margin = 10, Padding = 0 };
                g.Add(promo, 0, 1);



                adproviderLogo = new Image { WidthRequest = 80, BackgroundColor = Colors.White, Aspect = Aspect.AspectFit, HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand };
                // The logo frame starts hidden. RetrieveAndDisplayAd shows it only when the reply
                // names a provider logo file, and hides it while loading.
                adproviderLogo_frame = new Border { Padding = 2, IsVisible = false, VerticalOptions = LayoutOptions.EndAndExpand, HorizontalOptions = LayoutOptions.EndAndExpand, Margin = 5, StrokeThickness = 1, StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(10, 10, 10, 10) }, BackgroundColor = Colors.White, Stroke = new LinearGradientBrush { EndPoint = new Point(0, 1), GradientStops = new GradientStopCollection { new GradientStop { Color = Colors.Brown, Offset = 0.1f }, new GradientStop { Color = Colors.Brown, Offset = 1.0f } } } };


                adproviderLogo_frame.Content = adproviderLogo;
                g.Add(adproviderLogo_frame, 0, 1);

                AdFrame.Content = g;


                var tapGesture = new TapGestureRecognizer();
                // Tap flow: ignore the tap when no ad id is loaded, check connectivity, mark the
                // ad as tapped, start the open-and-animate sequence on the main thread, report the
                // click, then restore the orange-to-brown border.
                tapGesture.Tapped += async (s, e) =>
                {
                    // adid is cleared at the start of every retrieval and is set only from a
                    // successful reply. Taps during loading, or after a failed load, are therefore
                    // ignored.
                    if (adid == "")
                    {
                        return;
                    }

                    // The work runs off the UI thread and is not awaited, so the gesture handler
                    // returns at once.
                    _ = Task.Run(async () =>
                    {
                        if (!AppGlobal.IsInternetAvailable)
                        {
                            AppGlobal.DisplayAlert("No Internet", "Please connect to the internet and try again.", "Ok", "", AppPathType.Icons, LorraRoTheme.Blue);
                            return;
                        }
                        tapped = true;


                        // This main-thread sequence is not awaited, so the click report below
                        // starts while the browser opens and the card is still animating.
                        _ = MainThread.InvokeOnMainThreadAsync(async () =>
                        {
                            // A link of five characters or fewer, including an empty one, is
                            // treated as absent. The card animates but no browser is opened.
                            if (linkURL.Length > 5)
                            {
                                await Browser.Default.OpenAsync(linkURL, BrowserLaunchMode.External);
                            }

                            if (AdFrame != null)
                            {
                                // The card shrinks to 80% and its rotations are reset to 0,
                                // clearing the tilt added on display. The border turns green until
                                // the click report finishes.
                                await AdFrame.ScaleTo(0.8, 500, Easing.CubicIn);
                                await AdFrame.RotateXTo(0, 500, Easing.CubicIn);
                                await AdFrame.RotateYTo(0, 500, Easing.CubicIn);
                                AdFrame.Stroke = new LinearGradientBrush { EndPoint = new Point(0, 1), GradientStops = new GradientStopCollection { new GradientStop { Color = Colors.Green, Offset = 0.1f }, new GradientStop { Color = Colors.GreenYellow, Offset = 1.0f } } };
                            }
                            await AdFrame.ScaleTo(1, 250, Easing.CubicIn);
                        });

                        List<string> data = new List<string>();

                        data.Add(displayId);


                        ClientLorraRo client = new ClientLorraRo();
                        // The click is reported with displayId only.
                        string rm = await client.LorraRoAdClicked(data);
                        // On the code "-11" the client is switched to the next service server and
                        // the report is retried once, but only if the switch succeeds. Any other
                        // reply is not checked.
                        if (rm == "-11")
                        {
                            if (await client.ChangeToNextAvailableServiceServer())
                            {
                                rm = await client.LorraRoAdClicked(data);
                            }
                        }

                        _ = MainThread.InvokeOnMainThreadAsync(async () =>
                        {
                            if (AdFrame != null)
                            {
                                AdFrame.Stroke = new LinearGradientBrush { EndPoint = new Point(0, 1), GradientStops = new GradientStopCollection { new GradientStop { Color = Colors.Orange, Offset = 0.1f }, new GradientStop { Color = Colors.Brown, Offset = 1.0f } } };
                            }
                        });
                    });

                };
                AdFrame.GestureRecognizers.Add(tapGesture);
            }
            catch (Exception)
            {
            }
        }

        public System.Windows.Input.ICommand LongPressCommand => longPressCommand;

        public System.Windows.Input.ICommand PressCommand => pressCommand;

        public bool IsTapped => tapped;

        /// <summary>
        /// Returns a reference to the field itself rather than a copy of it. Assigning through the
        /// returned ref replaces the card that this class later animates and updates.
        /// </summary>
        public ref Border GetControl()
        {
            return ref AdFrame;
        }

        /// <summary>
        /// Builds producttype from the integer values of the types. The first type is always
        /// included, even when it is Default. Each later one is appended after a comma only if it
        /// is not Default, so gaps are skipped. For example, if ptype has the value 2, ptype2 is
        /// Default and ptype3 has the value 7, the result is "2,7".
        /// </summary>
        public void SetAdvertisementTypes(AdProductType ptype, AdProductType ptype2 = AdProductType.Default, AdProductType ptype3 = AdProductType.Default, AdProductType ptype4 = AdProductType.Default, AdProductType ptype5 = AdProductType.Default)
        {
            producttype = ((int)ptype).ToString();
            if (ptype2 != AdProductType.Default)
            {
                producttype += "," + ((int)ptype2).ToString();
            }
            if (ptype3 != AdProductType.Default)
            {
                producttype += "," + ((int)ptype3).ToString();
            }
            if (ptype4 != AdProductType.Default)
            {
                producttype += "," + ((int)ptype4).ToString();
            }
            if (ptype5 != AdProductType.Default)
            {
                producttype += "," + ((int)ptype5).ToString();
            }
        }

        /// <summary>
        /// Fetches an ad, or uses readydata as the reply when given, and renders it. The result is
        /// a code: "1" when shown, "-32" offline, "" when the card is missing or the reply is null,
        /// "-1" on an unexpected error, "0" when rendering or the call itself fails, or otherwise
        /// the server's own first reply field.
        /// </summary>
        public async Task<string> RetrieveAndDisplayAd(List<string>? readydata = null)
        {

            try
            {
                if (AdFrame != null)
                {
                    // Clearing adid disables taps until the new reply provides an id. A tap on the
                    // previous ad cannot fire during the reload.
                    tapped = false;
                    adid = "";

                    string r = await Task.Run(async () =>
                    {



                        // When offline, the card is hidden and no request is made. The "Network
                        // Error" text is set on the title but is not visible while the card is
                        // hidden.
                        if (!AppGlobal.IsInternetAvailable)
                        {
                            await MainThread.InvokeOnMainThreadAsync(() =>
                            {
                                titleLabel.Text = "Network Error";
                                AdFrame.IsVisible = false;
                            });

                            return "-32";
                        }


                        try
                        {
                            // If the loading GIF is missing, it is downloaded first and awaited, so
                            // the loading view, set only after the download reports 1, comes
                            // before the ad is displayed.
                            if (!File.Exists(AppGlobal.GetAppInternalDataPath(AppPathType.System, "1aa7e45ca216321c0.gif")))
                            {
                                await Task.Run(async () =>
                                {
                                    // A download code other than 1 leaves the previous view
                                    // unchanged: the loading animation is not shown, and retrieval
                                    // still continues.
                                    if (await AppGlobal.DownloadSystemFile("1aa7e45ca216321c0.pss", AppGlobal.GetAppInternalDataPath(AppPathType.System, "1aa7e45ca216321c0.gif")) == 1)
                                    {
                                        await MainThread.InvokeOnMainThreadAsync(async () =>
                                        {
                                            AdFrame.IsVisible = true;
                                            productImage.IsVisible = false;
                                            loading.IsVisible = true;
                                            loading.Source = ImageSource.FromFile(AppGlobal.GetAppInternalDataPath(AppPathType.System, "1aa7e45ca216321c0.gif"));
                                            titleLabel.Text = "Loading...";
                                            promo.Text = "";
                                            adproviderLogo_frame.IsVisible = false;
                                            loading.IsAnimationPlaying = true;
                                        });
                                    }
                                });

                            }
                            else
                            {
                                await MainThread.InvokeOnMainThreadAsync(async () =>
                                {
                                    try
                                    {
                                        AdFrame.IsVisible = true;
                                        productImage.IsVisible = false;
                                        loading.IsVisible = true;
                                        loading.Source = ImageSource.FromFile(AppGlobal.GetAppInternalDataPath(AppPathType.System, "1aa7e45ca216321c0.gif"));
                                        titleLabel.Text = "Loading...";
                                        promo.Text = "";
                                        adproviderLogo_frame.IsVisible = false;
                                        loading.IsAnimationPlaying = true;
                                    }
                                    catch (System.Exception ex)
                                    {

                                    }
                                });
                            }
                        }
                        catch (System.Exception ex)
                        { }

                        try
                        {
                            AppDatabase database = new AppDatabase();


                            // The request is positional. Index 0 is empty, 1 is the encrypted
                            // device id, 2 country, 3 product id, 4 access medium, 5 the
                            // product-type list, 6 region, 7 city, 8 display type. The retry below
                            // clears index 5 by position, so the order must be kept.
                            List<string> data = new List<string>();


                            data.Add("");
                            data.Add(TextEncryption.Encrypt(AppGlobal.GetDeviceID(), AppGlobal.GetPassword)); //str Device ID



                            string userCountryName = await database.GetUserCountryName();


                            data.Add(userCountryName);

                            data.Add(AppGlobal.GetProductID());
                            data.Add(AppGlobal.GetUserDeviceAccessMedium().ToString());
                            data.Add(producttype);


                            string userRegionName = await database.GetUserRegionName();
                            data.Add(userRegionName);

                            string userCityName = await database.GetUserCityName();
                            data.Add(userCityName);


                            data.Add(((int)_AdDisplayType).ToString());

                            ClientLorraRo client = new ClientLorraRo();
                            List<string>? d = null;
                            // With readydata the first request is skipped. A "-11" or "-14" in
                            // that data still triggers a real request through the retries below.
                            if (readydata is null) {
                                d = await client.GetLorraRoAdvertisementAsync(data);
                            } else{
                                d = readydata;
                            }

                            if (d == null)
                            {
                                return "";
                            }
                            // "-11" causes a switch to the next service server and one retry, and
                            // only if the switch succeeds. Without the retry, d keeps the "-11"
                            // reply and ends up in the else branch.
                            if (d[0] == "-11")
                            {
                                if (await client.ChangeToNextAvailableServiceServer())
                                {
                                    d = await client.GetLorraRoAdvertisementAsync(data);
                                }

                            }

                            // The retry runs at most once, because the product-type list is empty
                            // on the second pass. If no types were set (index 5 already empty), no
                            // retry happens.
                            if (d[0] == "-14" && data[5] != "")
                            {
                                data[5] = "";//remove the general ad condition
                                d = await client.GetLorraRoAdvertisementAsync(data);
                            }


                            // Reply layout used here: fields 1 to 5 are encrypted (link, product
                            // image URL, other image URL, title, promo), 11 is the ad id, 12 the
                            // logo file name, 13 the display id and 14 an optional rating. A reply
                            // shorter than 14 fields throws when indexed and ends in the outer
                            // catch, which returns "-1".
                            if (d[0] == "1")
                            {
                                string[] replyFields = d.ToArray();

                                if (string.IsNullOrEmpty(replyFields[1]) == false)
                                {
                                    linkURL = TextEncryption.Decrypt(replyFields[1], AppGlobal.GetPassword);
                                }
                                else { linkURL = ""; }
                                if (string.IsNullOrEmpty(replyFields[2]) == false)
                                {
                                    productImageUrl = TextEncryption.Decrypt(replyFields[2], AppGlobal.GetPassword);
                                }
                                else { productImageUrl = ""; }

                                if (string.IsNullOrEmpty(replyFields[3]) == false)
                                {
                                    otherImageUrl = TextEncryption.Decrypt(replyFields[3], AppGlobal.GetPassword);
                                }
                                else { otherImageUrl = ""; }

                                if (string.IsNullOrEmpty(replyFields[4]) == false)
                                {
                                    Title = TextEncryption.Decrypt(replyFields[4], AppGlobal.GetPassword);
                                }
                                else { Title = ""; }
                                // Each field left empty in the reply clears its value, so
                                // nothing of the previous ad is kept.
                                if (string.IsNullOrEmpty(replyFields[5]) == false)
                                {
                                    AdPromo = TextEncryption.Decrypt(replyFields[5], AppGlobal.GetPassword);
                                }
                                else { AdPromo = ""; }
                                // An empty ad id leaves adid at the "" set at the start of this
                                // call, so taps stay disabled for this ad.
                                if (string.IsNullOrEmpty(replyFields[11]) == false)
                                {
                                    adid = replyFields[11];
                                }
                                if (string.IsNullOrEmpty(replyFields[12]) == false)
                                {
                                    ProviderLogoServerFile = replyFields[12];
                                }
                                else { ProviderLogoServerFile = ""; }


                                if (string.IsNullOrEmpty(replyFields[13]) == false)
                                {
                                    displayId = replyFields[13];
                                }
                                else { displayId = ""; }


                                // The rating is read only when the reply has 15 or more fields,
                                // using the invariant culture so "4.5" parses the same under every
                                // locale. A missing or empty rating keeps the value from an
                                // earlier ad.
                                if (replyFields.Length >= 15)
                                {
                                    if (string.IsNullOrEmpty(replyFields[14]) == false)
                                    {
                                        productRating = Convert.ToSingle(replyFields[14], System.Globalization.CultureInfo.InvariantCulture);
                                    }
                                }


                                // re == 1 means the logo file is on disk and can be loaded from
                                // its path. Any other value falls back to logodata, the bytes
                                // fetched straight from the server.
                                int re = 0;
                                byte[]? logodata = null;
                                if (string.IsNullOrEmpty(ProviderLogoServerFile) == false)
                                {

                                    // A logo name with no dot is stored locally with ".pss" added,
                                    // so "abc" becomes "abc.pss" while "abc.png" stays as it is.
                                    // The same expression is used when the file is loaded below,
                                    // so both refer to the same path.
                                    if (File.Exists(AppGlobal.GetAppInternalDataPath(AppPathType.System, ProviderLogoServerFile.IndexOf(".") == -1 ? ProviderLogoServerFile + ".pss" : ProviderLogoServerFile)) == false)
                                    {
                                        re = await AppGlobal.DownloadSystemFile(ProviderLogoServerFile, AppGlobal.GetAppInternalDataPath(AppPathType.System, ProviderLogoServerFile.IndexOf(".") == -1 ? ProviderLogoServerFile + ".pss" : ProviderLogoServerFile));

                                        if (re != 1)
                                        {
                                            logodata = await client.GetImageFromServerAsync(ProviderLogoServerFile);
                                        }
                                    }
                                    else
                                    {
                                        re = 1;
                                    }
                                }

                                if (string.IsNullOrEmpty(productImageUrl) == false && productImageUrl.StartsWith("http", StringComparison.Ordinal) == false)
                                {
                                    productImageUrl = "https:" + productImageUrl;
                                }

                                // All view updates for a successful reply run in one main-thread
                                // call. Its "1" or "0" result becomes the method's result.
                                string rs = await MainThread.InvokeOnMainThreadAsync<string>(async () =>
                                {
                                    try
                                    {
                                        AdFrame.IsVisible = true;
                                        titleLabel.Text = Title;
                                        // The logo frame is shown whenever a logo name was given,
                                        // even when neither the file nor the byte fallback
                                        // produced a source.
                                        if (string.IsNullOrEmpty(ProviderLogoServerFile) == false)
                                        {
                                            if (re == 1)
                                            {
                                                adproviderLogo.Source = ImageSource.FromFile(AppGlobal.GetAppInternalDataPath(AppPathType.System, ProviderLogoServerFile.IndexOf(".") == -1 ? ProviderLogoServerFile + ".pss" : ProviderLogoServerFile));
                                            }
                                            else
                                            {
                                                if (logodata != null)
                                                {
                                                    // The stream is created once and returned by the
                                                    // factory on every call, so the same MemoryStream
                                                    // instance is handed back each time.
                                                    var stream2 = new MemoryStream(logodata);
                                                    adproviderLogo.Source = ImageSource.FromStream(() => stream2);
                                                }
                                            }

                                            adproviderLogo_frame.IsVisible = true;
                                        }
                                        else
                                        {
                                            adproviderLogo_frame.IsVisible = false;
                                        }


                                        // In both branches the loading animation is stopped and
                                        // hidden. The product image is shown only when a URL
                                        // exists and building the Uri does not throw. Otherwise
                                        // row 1 is left without an image.
                                        if (string.IsNullOrEmpty(productImageUrl) == false)
                                        {
                                            loading.IsVisible = false;
                                            if (loading.IsAnimationPlaying)
                                            {
                                                loading.IsAnimationPlaying = false;
                                            }
                                            try
                                            {
                                                // The URL passes through Platform.RestUrl before
                                                // becoming a Uri. A malformed result throws in the
                                                // Uri constructor, is caught by the empty catch, and
                                                // leaves the image hidden.
                                                productImage.Source = ImageSource.FromUri(new Uri(Platform.RestUrl(productImageUrl)));
                                                productImage.IsVisible = true;
                                            }
                                            catch { };

                                        }
                                        else
                                        {
                                            loading.IsVisible = false;
                                            if (loading.IsAnimationPlaying)
                                            {
                                                loading.IsAnimationPlaying = false;
                                            }
                                        }

                                        promo.Text = AdPromo;

                                        if (AdFrame != null)
                                        {
                                            AdFrame.Stroke = new LinearGradientBrush { EndPoint = new Point(0, 1), GradientStops = new GradientStopCollection { new GradientStop { Color = Colors.Orange, Offset = 0.1f }, new GradientStop { Color = Colors.Brown, Offset = 1.0f } } };

                                        }
                                        // Random.Next excludes its upper bound. For Horizontal the
                                        // tilt is -1 or 0 degrees on each axis; for other types it
                                        // is from -2 to 1. A tap resets both rotations to 0.
                                        Random rr = new Random();

                                        if (_AdDisplayType == AdDisplayType.Horizontal)
                                        {
                                            await AdFrame.RotateXTo(rr.Next(-1, 1), 500, Easing.CubicIn);
                                            await AdFrame.RotateYTo(rr.Next(-1, 1), 500, Easing.CubicIn);
                                        }
                                        else
                                        {
                                            await AdFrame.RotateXTo(rr.Next(-2, 2), 500, Easing.CubicIn);
                                            await AdFrame.RotateYTo(rr.Next(-2, 2), 500, Easing.CubicIn);
                                        }
                                        rr = null;
                                    }
                                    catch (Exception exadrender)
                                    {
                                        // If rendering fails partway, the loading animation is
                                        // stopped and the card is hidden. "0" tells the caller
                                        // that the data arrived but could not be shown.
                                        loading.IsVisible = false;
                                        if (loading.IsAnimationPlaying)
                                        {
                                            loading.IsAnimationPlaying = false;
                                        }
                                        titleLabel.Text = "Loading failed!";
                                        AdFrame.IsVisible = false;
                                        return "0";
                                    }

                                    return "1";
                                });

                                d = null;



                                return rs;
                            }
                            else
                            {
                                // A non-"1" code, such as an unhandled "-14" or a "-11" that
                                // persisted, is written into the title, the card is hidden, and
                                // the code is returned unchanged. An empty reply list throws on
                                // d[0] and is handled by the catch below as "-1".
                                await MainThread.InvokeOnMainThreadAsync(() =>
                                {
                                    try
                                    {
                                        if (loading.IsAnimationPlaying)
                                        {
                                            loading.IsAnimationPlaying = false;
                                        }
                                        titleLabel.Text = d[0];
                                        AdFrame.IsVisible = false;
                                    }
                                    catch
                                    {
                                    }
                                });

                                return d[0];
                            }
                        }
                        catch (Exception)
                        {
                            // Any exception in the request or reply parsing hides the card and
                            // yields "-1", as opposed to "0" for a render failure.
                            await MainThread.InvokeOnMainThreadAsync(() =>
                            {
                                AdFrame.IsVisible = false;
                            });

                            return "-1";
                        }

                    });




                    // The inner task's code is passed on: "1" for a displayed ad, otherwise the
                    // offline, failure or server code.
                    return r;

                }
                else
                {
                    // Without a card there is nothing to update, so no request is made.
                    return "";
                }
            }
            catch (Exception ex)
            {
                // Exceptions outside the background task's own handlers, for example from Task.Run
                // itself, map to "0".
                return "0";
            }
        }

    }
}
