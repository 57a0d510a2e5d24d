/*
 * Builds and shows a themed popup, runs download and upload routines off the calling thread,
 * detects an image format from the first bytes of a byte array, and captures or saves screenshots.
 * ShowPopup needs AppMainPage to be set. It wraps the caller's content in a scrolling area above a
 * row of up to three buttons and shows the result on the main thread. Each background wrapper
 * hands an existing method to Task.Run and returns its result unchanged. Both screenshot helpers
 * check capture support before they capture.
 */
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Media;
using CommunityToolkit.Maui.Views;
using System.Collections.Generic;
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using LorraRo;

namespace LorraRo
{
    public static partial class AppGlobal
    {
        /// <summary>
        /// Callback type that takes no parameters and returns nothing.
        /// </summary>
        public delegate void NewBackGroundImage();

        /// <summary>
        /// Returns the created popup, or null when AppMainPage is null or building or showing it
        /// throws. The show is only started, not awaited, so the caller gets the popup back while
        /// it is still open.
        /// </summary>
        public static async Task<LorraRoPopUp> ShowPopup(LorraRoButton? button1, LorraRoButton? button2, LorraRoButton? button3, View content, string Title, LorraRoTheme theme)
        {
            if (AppMainPage != null)
            {
                try
                {
                    var stackLayout1 = new StackLayout()
                    {
                        Padding = new Thickness(5),
                        Orientation = StackOrientation.Vertical,
                        BackgroundColor = Colors.White,
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                        HorizontalOptions = LayoutOptions.CenterAndExpand
                    };
                    var grid = new Grid()
                    {
                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                        VerticalOptions = LayoutOptions.CenterAndExpand
                    };
                    // Row 0 takes the remaining height for the scrolling content, and row 1 sizes
                    // to the button row, so the buttons stay below the content.
                    grid.RowDefinitions.Add(new RowDefinition(GridLength.Star));
                    grid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
                    grid.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
                    var stackLayout2 = new StackLayout()
                    {
                        Padding = new Thickness(0),
                        Margin = new Thickness(0),
                        Orientation = StackOrientation.Horizontal,
                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                        VerticalOptions = LayoutOptions.EndAndExpand
                    };
                    // Null buttons are skipped, so the row holds zero to three buttons in the
                    // order they were passed.
                    if (button1 != null)
                        stackLayout2.Children.Add(button1);
                    if (button2 != null)
                        stackLayout2.Children.Add(button2);
                    if (button3 != null)
                        stackLayout2.Children.Add(button3);
                    var scrollView = new ScrollView
                    {
                        HorizontalScrollBarVisibility = ScrollBarVisibility.Never,
                        VerticalScrollBarVisibility = ScrollBarVisibility.Default,
                        Content = content,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        HorizontalOptions = LayoutOptions.FillAndExpand
                    };
                    grid.Add(scrollView, 0, 0);
                    grid.Add(stackLayout2, 0, 1);
                    stackLayout1.Children.Add(grid);
                    LorraRoPopUp alert = new LorraRoPopUp(AppGlobal.AppMainPage, Title, stackLayout1, theme);
                    // The popup must be shown on the UI thread, so it is shown directly when
                    // already there and marshalled to that thread otherwise.
                    if (MainThread.IsMainThread)
                    {
                        Task<object?> task = AppGlobal.AppMainPage.ShowPopupAsync(alert);
                        // Focusing the first button makes it the active control once the popup
                        // opens.
                        if (button1 != null)
                            button1.Focus();
                    }
                    else
                    {
                        Task task = MainThread.InvokeOnMainThreadAsync(() =>
                        {
                            AppGlobal.AppMainPage.ShowPopupAsync(alert);
                            if (button1 != null)
                                button1.Focus();
                            // Only the off-thread path queues a keyboard hide. The ?. makes it do
                            // nothing when DependencyService has no ILorraRoKeyboardHelper
                            // registered.
                            MainThread.BeginInvokeOnMainThread(() => DependencyService.Get<ILorraRoKeyboardHelper>()?.HideKeyboard());
                        });
                    }
                    return alert;
                }
                catch
                {
                    // Any exception is reported as null, just like a missing main page, so callers
                    // must check for null.
                    return null;
                }
            }
            else
                return null;
        }

        public static async Task<int> DownloadAndExtractSystemFilesInBackground(string serverFileName, string clientPath)
        {
            // Task.Run moves the work off the calling thread, and the int result is passed through
            // unchanged.
            return await Task.Run(() => DownloadAndExtractSystemFiles(serverFileName, clientPath));
        }

        public static async Task<int> DownloadClientFolderInBackground(string serverFileName, string clientPath, bool forceDownload, bool AutoChangeServerIfRequired)
        {
            // clientPath is passed before serverFileName here, the reverse of this method's own
            // parameter order.
            return await Task.Run(() => DownloadClientFolderFromServiceServerAsync(clientPath, serverFileName, forceDownload, AutoChangeServerIfRequired));
        }

        public static async Task<ImageFormat> CheckByteArrayFileFormat(byte[] data)
        {
            // A null array or one shorter than 8 bytes is reported as UNKNOWN.
            if (data != null && data.Length >= 8)
            {
                byte[] header = new byte[8];
                for (int index = 0; index < 8; ++index)
                    header[index] = data[index];
                // Each byte becomes two uppercase hex digits, so 8 bytes give a 16-character
                // string. For example, leading bytes 0x42 0x4D give "424D…", which matches the BMP
                // check. The checks run in order and the first matching prefix wins, and the
                // shorter prefixes compare only their leading characters.
                StringBuilder stringBuilder = new StringBuilder();
                foreach (byte num in header)
                    stringBuilder.Append(num.ToString("X2"));
                string hexHeader = stringBuilder.ToString();
                if (hexHeader.StartsWith("FFD8FFE0"))
                    return ImageFormat.JPEG;
                if (hexHeader.StartsWith("49492A"))
                    return ImageFormat.TIFF;
                if (hexHeader.StartsWith("424D"))
                    return ImageFormat.BMP;
                if (hexHeader.StartsWith("474946"))
                    return ImageFormat.GIF;
                return hexHeader.StartsWith("89504E470D0A1A0A") ? ImageFormat.PNG : ImageFormat.UNKNOWN;
            }
            return ImageFormat.UNKNOWN;
        }

        public static async Task<ImageSource> GetScreenshot()
        {
            // Returns null rather than throwing when the platform cannot capture.
            if (!Screenshot.Default.IsCaptureSupported)
                return null;
            else
            {
                // The capture is kept and a fresh stream is opened on it each time the image
                // source reads it.
                IScreenshotResult screenshot = await Screenshot.Default.CaptureAsync();
                return ImageSource.FromStream(token => screenshot.OpenReadAsync());
            }
        }

        public static async Task<bool> SaveScreenshotAsFile(string DestinationpathWithFileName)
        {
            try
            {
                if (!Screenshot.Default.IsCaptureSupported)
                    return false;
                IScreenshotResult screenshot = await Screenshot.Default.CaptureAsync();
                // File.Create creates or overwrites the file. The using block closes the stream
                // after the JPEG is written and before true is returned.
                using (FileStream fileStream = File.Create(DestinationpathWithFileName))
                    await screenshot.CopyToAsync(fileStream, ScreenshotFormat.Jpeg);
                return true;
            }
            catch
            {
                // Any failure, including a bad path or a failed capture, gives false instead of an
                // exception.
                return false;
            }
        }

        public static async Task<List<string>> UploadProfileImageInBackground(
          string UploadableFileNameWithPath,
          bool AutoChangeServerIfRequired)
        {
            // Runs the upload on a worker thread and passes its list of strings through unchanged.
            return await Task.Run(() => UploadProfileImage(UploadableFileNameWithPath, AutoChangeServerIfRequired));
        }
    }
}
