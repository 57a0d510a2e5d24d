using System;
using Microsoft.Maui;
using Microsoft.Maui.Controls;

namespace LorraRo
{
    public class Communique : LorraRoPage
    {
        ProgressBar pb;
        public Communique()
        {
            try
            {
                TitleText = "Communique";
                if (!AppGlobal.IsInternetAvailable)
                {
                    DisplayAlert("No Internet", "Please connect to internet", "Ok");
                    // The page is not on the navigation stack until its push is done, so it leaves it after it appears.
                    Appearing += (s, e) => Dispatcher.Dispatch(() => Navigation.RemovePage(this));
                    return;
                }
                var browser = new WebView
                {
                    Source = Platform.RestUrl($"{AppGlobal.GetActiveServiceServerURL}server/communique?" +
                    $"code={TextEncryption.Encrypt(AppGlobal.UserCountryName, AppGlobal.GetPassword)}&did={TextEncryption.Encrypt(AppGlobal.GetDeviceID(), AppGlobal.GetPassword)}&pc={AppGlobal.GetProductID()}"),
                    VerticalOptions = LayoutOptions.FillAndExpand,
                }; pb = new ProgressBar() { Progress = 0.1 };
                browser.Navigating += async (ss, ee) =>
                {
                    ShowProcessing(); if (isopenned) if (!pb.IsVisible) pb.IsVisible = true;
                    if (isopenned) if (ee.Url.StartsWith("http") || ee.Url.StartsWith("mail"))
                        {
                            ee.Cancel = true;
                            // A cancelled navigation raises no Navigated, so the indicators are stopped here.
                            pb.IsVisible = false; StopProcessing();
                            try
                            {
                                var uri = new System.Uri(ee.Url);
                                bool rs = await Microsoft.Maui.ApplicationModel.Browser.Default.OpenAsync(ee.Url, Microsoft.Maui.ApplicationModel.BrowserLaunchMode.External);
                            }
                            catch { }
                        }
                };
                browser.Navigated += (ss, ee) =>
                {
                    if (ee.Result == WebNavigationResult.Timeout || ee.Result == WebNavigationResult.Failure)
                    { browser.Source = new HtmlWebViewSource() { Html = @"<html><body style='background-color:lightgray;' /><center><h1>Contents not available</H1> </center> </body></html>" }; }
                    pb.IsVisible = false;
                    isopenned = true; StopProcessing();
                };
                StackLayout stackLayout1 = new StackLayout();
                stackLayout1.Orientation = StackOrientation.Vertical;
                stackLayout1.Children.Add(pb);
                stackLayout1.Children.Add(browser);
                SetPageContent(stackLayout1);
            }
            catch (Exception ee) { DisplayAlert("Er", ee.ToString(), "ok"); }
        }
        bool isopenned;
        protected override async void OnAppearing()
        {
            base.OnAppearing(); if (pb != null)
                await pb.ProgressTo(0.9, 2000, Easing.CubicIn);
        }
    }
}
