/*
 * Shows a server-hosted communique inside a WebView, with a progress bar above it that animates
 * while the first page loads. The request URL carries the encrypted country name and device ID
 * plus the product ID. isOpened separates the first load, which stays in the WebView, from later
 * http or mail links, which are cancelled and opened in the external browser. Without internet the
 * page shows an alert and removes itself once it appears.
 */
using System;
using Microsoft.Maui;
using Microsoft.Maui.Controls;

namespace LorraRo
{
    public class Communique : LorraRoPage
    {
        /// <summary>
        /// Stays null when the constructor returns early for lack of internet, which is why
        /// OnAppearing checks it.
        /// </summary>
        ProgressBar progressBar;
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
                // Both query values are encrypted under AppGlobal.GetPassword before going into
                // the URL; the product ID is sent as is.
                var browser = new WebView
                {
                    Source = Platform.RestUrl($"{AppGlobal.GetActiveServiceServerURL}server/communique?" +
                    $"code={TextEncryption.Encrypt(AppGlobal.UserCountryName, AppGlobal.GetPassword)}&did={TextEncryption.Encrypt(AppGlobal.GetDeviceID(), AppGlobal.GetPassword)}&pc={AppGlobal.GetProductID()}"),
                    VerticalOptions = LayoutOptions.FillAndExpand,
                }; progressBar = new ProgressBar() { Progress = 0.1 };
                browser.Navigating += async (ss, ee) =>
                {
                    // Runs for every navigation; the bar is only re-shown after the first page has
                    // opened, since before that it is still visible.
                    ShowProcessing(); if (isOpened) if (!progressBar.IsVisible) progressBar.IsVisible = true;
                    // Before the first Navigated, isOpened is false, so the initial load and its
                    // redirects stay in the WebView; afterwards any http, https or mailto link
                    // leaves the app.
                    if (isOpened) if (ee.Url.StartsWith("http") || ee.Url.StartsWith("mail"))
                        {
                            ee.Cancel = true;
                            // A cancelled navigation raises no Navigated, so the indicators are stopped here.
                            progressBar.IsVisible = false; StopProcessing();
                            try
                            {
                                var uri = new System.Uri(ee.Url);
                                // Failures, such as a URL the Uri constructor rejects or no
                                // available external browser, are swallowed so the handler never
                                // throws.
                                bool rs = await Microsoft.Maui.ApplicationModel.Browser.Default.OpenAsync(ee.Url, Microsoft.Maui.ApplicationModel.BrowserLaunchMode.External);
                            }
                            catch { }
                        }
                };
                browser.Navigated += (ss, ee) =>
                {
                    // On timeout or failure the content becomes a local placeholder page; isOpened
                    // is still set, so later links go external.
                    if (ee.Result == WebNavigationResult.Timeout || ee.Result == WebNavigationResult.Failure)
                    { browser.Source = new HtmlWebViewSource() { Html = @"<html><body style='background-color:lightgray;' /><center><h1>Contents not available</H1> </center> </body></html>" }; }
                    progressBar.IsVisible = false;
                    isOpened = true; StopProcessing();
                };
                StackLayout stackLayout1 = new StackLayout();
                stackLayout1.Orientation = StackOrientation.Vertical;
                stackLayout1.Children.Add(progressBar);
                stackLayout1.Children.Add(browser);
                SetPageContent(stackLayout1);
            }
            catch (Exception ee) { DisplayAlert("Er", ee.ToString(), "ok"); }
        }
        /// <summary>
        /// False until the first Navigated event fires.
        /// </summary>
        bool isOpened;
        protected override async void OnAppearing()
        {
            // Animates from the constructor's 0.1 to 0.9 over 2000 ms with a cubic ease-in; the
            // bar never reaches 1 and is hidden by Navigated instead.
            base.OnAppearing(); if (progressBar != null)
                await progressBar.ProgressTo(0.9, 2000, Easing.CubicIn);
        }
    }
}
