/*
 * Builds a read-only info page: a table of device facts read synchronously from MAUI DeviceInfo
 * and AppGlobal, then an app section assembled later from AppDatabase. When AppGlobal reports
 * internet, a background task first calls the server and then switches to the main thread to build
 * the app section. Otherwise the section is built straight away with no server call. Either way
 * the app section is inserted at index 0 of the table root, so it sits above the device rows. An
 * optional ad banner goes below the table, and the whole stack is wrapped in a grid and scroll
 * view that is handed to SetPageContent.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using static Microsoft.Maui.ApplicationModel.Permissions;
using Microsoft.Maui.ApplicationModel;

namespace LorraRo
{
    /// <summary>
    /// All content is built in the constructor; after construction only the deferred app section is
    /// added to the page.
    /// </summary>
    public class AboutInfoPage : LorraRoPage
    {
        public AboutInfoPage( )
        {
            int Z;
            Label appVersionDetails;
            AppDatabase DATABASE;
            TableView tv_device;
            StackLayout SL;
            Title = "App Info";
            TitleText = "App Info";
            // Captured by both branches' callbacks, which use it for the expiry date, new-version
            // flag and new-version name lookups.
            DATABASE = new AppDatabase();
            SL = new StackLayout()
            {
                VerticalOptions = LayoutOptions.StartAndExpand,
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            // Top-of-stack placeholder: it holds a loading message only in the online branch, and
            // both branches clear and hide it once they start building the app section.
            appVersionDetails = new Label()
            {
                Margin = new Thickness(10),
                HorizontalTextAlignment = TextAlignment.Start,
                FontSize = 14,
                FontFamily = "ARIAL",
            };

            Label bigSpaceSeparator = new Label
            {
                Margin = new Thickness(10),
                HorizontalTextAlignment = TextAlignment.Start,
                FontSize = 16,

            };

            // Sections are inserted at root index 0, so the section inserted last is shown first.
            tv_device = new TableView { VerticalOptions = LayoutOptions.FillAndExpand };
            /* Device Info */
            TableSection deviceSection = new TableSection("Device Information")
            {
                TextColor = Colors.DarkBlue
            };
            deviceSection.Add(new TextCell
            {
                Text = "Device Name",
                Detail = Microsoft.Maui.Devices.DeviceInfo.Name,
                TextColor = Colors.Black,
                DetailColor = Colors.Gray,
            });
            deviceSection.Add(new TextCell
            {
                Text = "Model Name",
                Detail = Microsoft.Maui.Devices.DeviceInfo.Model,
                TextColor = Colors.Black,
                DetailColor = Colors.Gray
            });
            deviceSection.Add(new TextCell
            {
                Text = "Manufacturer",
                Detail = Microsoft.Maui.Devices.DeviceInfo.Manufacturer,
                TextColor = Colors.Black,
                DetailColor = Colors.Gray
            });

            // Text comes from ToString on AppGlobal.GetUserOS rather than from DeviceInfo.
            deviceSection.Add(new TextCell
            {
                Text = "OS Platform",
                Detail = AppGlobal.GetUserOS.ToString(),
                TextColor = Colors.Black,
                DetailColor = Colors.Gray
            });
            deviceSection.Add(new TextCell
            {
                Text = "OS Version",
                Detail = Microsoft.Maui.Devices.DeviceInfo.Current.Version.ToString(),
                TextColor = Colors.Black,
                DetailColor = Colors.Gray
            });
            // Any orientation other than Portrait, including an unknown one, is labelled
            // Landscape.
            deviceSection.Add(new TextCell
            {
                Text = "Screen Orientation",
                Detail = AppGlobal.ScreenDisplayOrientation != DisplayOrientation.Portrait ? "Landscape" : "Portrait",
                TextColor = Colors.Black,
                DetailColor = Colors.Gray
            });

            // Width comes before height, so 1080 and 2340 give "1080x2340 px".
            deviceSection.Add(new TextCell
            {
                Text = "Screen Resolution",
                Detail = AppGlobal.ScreenDisplayWidth.ToString() + "x" + AppGlobal.ScreenDisplayHeight.ToString() + " px",
                TextColor = Colors.Black,
                DetailColor = Colors.Gray
            });
            // The density factor is multiplied by 160, so 2.75 shows as "440 dpi" and 1.5 as "240
            // dpi".
            deviceSection.Add(new TextCell
            {
                Text = "Screen Density",
                Detail = (AppGlobal.ScreenDisplayDensity * 160).ToString() + " dpi",
                TextColor = Colors.Black,
                DetailColor = Colors.Gray
            });
            deviceSection.Add(new TextCell
            {
                Text = "Internet Connectivity",
                Detail = AppGlobal.IsInternetAvailable ? "Connected" : "Not Connected",
                TextColor = Colors.Black,
                DetailColor = Colors.Gray
            });
            // WiFi is checked first; without WiFi, the internet flag decides between Mobile and No
            // Network.
            deviceSection.Add(new TextCell
            {
                Text = "Network Type ",
                Detail = AppGlobal.IsWiFiConnected ? "WiFi" : AppGlobal.IsInternetAvailable ? "Mobile" : "No Network",
                TextColor = Colors.Black,
                DetailColor = Colors.Gray
            });
           
            // Inserted now at index 0; the app section inserted later at index 0 pushes this
            // section down to second place.
            tv_device.Root.Insert(0, deviceSection);

            SL.Children.Add(appVersionDetails);
            SL.Children.Add(tv_device);
            // Empty label with a 100-unit height that leaves blank space below the table, above
            // any ad banner.
            SL.Children.Add(new Label
            {
                HeightRequest = 100
            });

            Grid GD;
            // The banner is added only when AppGlobal enables ads; otherwise the stack ends with
            // the spacer label.
            if (AppGlobal.LorraRoADEnabled)
            {
              
                // Display Advertisement Banner
                LorraRoAdvertisement LorraRoAd = new LorraRoAdvertisement(
                       AdDisplayType.Normal,
                       0,
                       0);
                StackLayout AD = new StackLayout()
                {
                    VerticalOptions = LayoutOptions.StartAndExpand,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                     BackgroundColor = Colors.Transparent
                };
                AD.Children.Add(LorraRoAd.GetControl());

                SL.Children.Add(AD);
                // The ad is requested only after its control has been placed in the stack.
                var result = LorraRoAd.RetrieveAndDisplayAd();

            }
            // One star-width column and one auto-height row, so the stack takes the full width and
            // its natural height. The scroll view then scrolls whenever that height exceeds the
            // screen.
            GD = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
            };
            GD.AddColumnDefinition(new ColumnDefinition() { Width = GridLength.Star });
            GD.AddRowDefinition(new RowDefinition() { Height = GridLength.Auto });
            GD.Add(SL, 0, 0);

            var sv = new ScrollView { Content = GD,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            SetPageContent(sv);
            Z = -111;
            // Chooses between fetching from the server first (online) and building the app section
            // from local data alone (offline).
            if (AppGlobal.IsInternetAvailable)
            {
                appVersionDetails.Text = "\n\n" + "Retrieving latest details ...";
                // Runs the server call off the UI thread; the cells and labels are then changed
                // only inside the main-thread callback below.
                Task.Run(async () => {

                    // Awaited before the callback is queued, so every database read for the app
                    // section happens after the server call returns.
                    Z = await AppGlobal.CommunicateWithServer();
                    MainThread.InvokeOnMainThreadAsync(async () => {
                        // Any exception while building is swallowed. The page then keeps only the
                        // device section, and the loading label may already be hidden.
                        try
                        {
                            appVersionDetails.Text = "";

                            appVersionDetails.IsVisible = false;

                            TableSection LorraRoAppInfo = new TableSection("App Information")
                            {
                                TextColor = Colors.DarkBlue
                            };
                            LorraRoAppInfo.Add(new TextCell
                            {
                                Text = "App Name",
                                Detail = AppInfo.Name,
                                TextColor = Colors.Black,
                                DetailColor = Colors.Gray
                            });
                            // The online section has no Build Version row; that row appears only
                            // in the offline branch.
                            LorraRoAppInfo.Add(new TextCell
                            {
                                Text = "Installed Version",
                                Detail = AppInfo.Current.VersionString,
                                TextColor = Colors.Black,
                                DetailColor = Colors.Gray
                            });

                            LorraRoAppInfo.Add(new TextCell
                            {
                                Text = "Company Name",
                                Detail = "LorraRo",
                                TextColor = Colors.Black,
                                DetailColor = Colors.Gray
                            });
                            // A null expiry date adds no expiry row at all, neither a date nor
                            // "<Not Set>".
                            DateTime? expiryDate = await DATABASE.GetED();
                            if (expiryDate != null)
                            {
                                // The whole days from the expiry date to the reference date are
                                // rounded to an int, and a result of 0 or 1 is shown as "<Not
                                // Set>". An expiry exactly on the reference date gives 0, one day
                                // earlier gives 1, and half a day later gives -0.5, which Convert
                                // rounds to 0. All three show "<Not Set>".
                                if ((Convert.ToInt32((new DateTime(2001, 1, 1) - expiryDate).Value.TotalDays) != 0)
                                    && (Convert.ToInt32((new DateTime(2001, 1, 1) - expiryDate).Value.TotalDays) != 1))
                                {
                                    // Converted to local time, then shown as a two-digit day, full
                                    // month name and four-digit year.
                                    LorraRoAppInfo.Add(new TextCell
                                    {
                                        Text = "Version ExpiryDate",
                                        Detail = expiryDate.Value.ToLocalTime().ToString("dd MMMM yyyy"),
                                        TextColor = Colors.Black,
                                        DetailColor = Colors.Gray
                                    });

                                }
                                else
                                {
                                    LorraRoAppInfo.Add(new TextCell
                                    {
                                        Text = "Version ExpiryDate",
                                        Detail = "<Not Set>",
                                        TextColor = Colors.Black,
                                        DetailColor = Colors.Gray
                                    });
                                }
                            }
                            // NewVersionUpdate and NewVersionDetails are aliases of
                            // LorraRoAppInfo and NewVersion, so this row is added to the same
                            // section as the other app rows.
                            TableSection NewVersionUpdate = LorraRoAppInfo;
                            var NewVersion = new TextCell();
                            NewVersion.Text = "New Version Update Available";   
                            var NewVersionDetails = NewVersion;

                            bool data =  await DATABASE.IsNewVersionAvailable();

                            // When no update is flagged, the row says the version is current; when
                            // one is flagged, a null version name becomes "N/A".
                            NewVersionDetails.Detail = data ? "New Version : " + ((await DATABASE.GetNewVersionName()) ?? "N/A").ToString() : "Your App Version is up-to-date";
                            NewVersion.TextColor = Colors.Black;
                            NewVersion.DetailColor = Colors.Gray;
                            NewVersionUpdate.Add(NewVersion);

                            // A blank cell at the end of the section separates it visually from
                            // the device section beneath.
                            LorraRoAppInfo.Add(new TextCell
                            { Text = "", Detail = "" });
                            // Index 0 places this section above the device section that was
                            // inserted during construction.
                            tv_device.Root.Insert(0, LorraRoAppInfo);
                            // Sets the same vertical option the stack already received at
                            // construction.
                            SL.VerticalOptions = LayoutOptions.StartAndExpand;
                        }
                        catch
                        {
                        }
                    });

                });

            }
            else
                // No network !
                MainThread.InvokeOnMainThreadAsync(async () =>
                {
                    // The offline branch skips the server call and shows no loading text, but
                    // otherwise builds the same section, with the exceptions noted below. Errors
                    // are swallowed here too.
                    try
                    {
                        appVersionDetails.Text = "";

                        appVersionDetails.IsVisible = false;

                        TableSection LorraRoAppInfo = new TableSection("App Information")
                        {
                            TextColor = Colors.DarkBlue
                        };
                        LorraRoAppInfo.Add(new TextCell
                        {
                            Text = "App Name",
                            Detail = AppInfo.Name,
                            TextColor = Colors.Black,
                            DetailColor = Colors.Gray
                        });
                        LorraRoAppInfo.Add(new TextCell
                        {
                            Text = "Installed Version",
                            Detail = AppInfo.Current.VersionString,
                            TextColor = Colors.Black,
                            DetailColor = Colors.Gray
                        });
                        // This Build Version row is present only when the page is built without
                        // internet.
                        LorraRoAppInfo.Add(new TextCell
                        {
                            Text = "Build Version",
                            Detail = AppInfo.Current.BuildString,
                            TextColor = Colors.Black,
                            DetailColor = Colors.Gray
                        });
                        LorraRoAppInfo.Add(new TextCell
                        {
                            Text = "Company Name",
                            Detail = "LorraRo",
                            TextColor = Colors.Black,
                            DetailColor = Colors.Gray
                        });
                        // Same null and rounding rule as the online branch, so a null date adds no
                        // row.
                        DateTime? expiryDate = await DATABASE.GetED();
                        if (expiryDate != null)
                        {
                            if ((Convert.ToInt32((new DateTime(2001, 1, 1) - expiryDate).Value.TotalDays) != 0)
                                && (Convert.ToInt32((new DateTime(2001, 1, 1) - expiryDate).Value.TotalDays) != 1))
                            {
                                // Unlike the online branch, the stored value is formatted as is,
                                // with no conversion to local time.
                                LorraRoAppInfo.Add(new TextCell
                                {
                                    Text = "Version ExpiryDate",
                                    Detail = expiryDate.Value.ToString("dd MMMM yyyy"),
                                    TextColor = Colors.Black,
                                    DetailColor = Colors.Gray
                                });
                            }
                            else
                            {
                                LorraRoAppInfo.Add(new TextCell
                                {
                                    Text = "Version ExpiryDate",
                                    Detail = "<Not Set>",
                                    TextColor = Colors.Black,
                                    DetailColor = Colors.Gray
                                });
                            }
                        }
                        // Again an alias, so the version row is appended to the same app section.
                        TableSection NewVersionUpdate = LorraRoAppInfo;
                        var NewVersion = new TextCell();
                        NewVersion.Text = "New Version Update Available";
                        var NewVersionDetails = NewVersion;

                        bool data = await DATABASE.IsNewVersionAvailable();

                        NewVersionDetails.Detail = data ? "New Version : " + ((await DATABASE.GetNewVersionName()) ?? "N/A").ToString() : "Your App Version is up-to-date";
                        NewVersion.TextColor = Colors.Black;
                        NewVersion.DetailColor = Colors.Gray;
                        NewVersionUpdate.Add(NewVersion);

                        LorraRoAppInfo.Add(new TextCell
                        { Text = "", Detail = "" });
                        // Inserted above the device section, exactly as in the online branch.
                        tv_device.Root.Insert(0, LorraRoAppInfo);
                    }
                    catch
                    {
                    }
                });

        }
    }
}
