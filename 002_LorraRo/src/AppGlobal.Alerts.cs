/*
 * Builds and shows the app's popup alerts, and shares or displays a received notice. The general
 * DisplayAlert puts caller content and up to three themed buttons into a LorraRoPopUp. It wires
 * each button to a small handler object that holds the popup and the callback, then shows the
 * popup on the main thread, moving the work there when called from elsewhere. The message overload
 * does the same with a label and one close button. NoticeHandler reads its Notice's string list to
 * pick how a notice is shared and which buttons its alert gets, while BackgroundCheck runs the
 * server exchange on a worker thread after clearing the background-changed flag.
 */
using CommunityToolkit.Maui.Views;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;


namespace LorraRo
{

    public static partial class AppGlobal
    {

        private sealed partial class NoticeHandler
        {
            /// <summary>
            /// Shares the message as a file, a link or plain text, depending on the message data
            /// </summary>
            internal async Task ShareFlow()
            {
                // The branch is picked by which of entries 3, 4 and 6 in Owner.data are empty.
                // With 3 and 4 both set, the file at messagefilepath is shared, titled with the
                // label text. The list must hold at least five entries, and seven when entry 3 is
                // set and entry 4 is empty. If 3 and 4 are both empty, no branch matches and
                // nothing is shared.
                if (!string.IsNullOrEmpty(Owner.data[3]) && !string.IsNullOrEmpty(Owner.data[4]))
                {
                    ShareFileRequest request = new ShareFileRequest();
                    request.Title = message.Text;
                    request.File = new ShareFile(messagefilepath);
                    await Share.RequestAsync(request);
                }
                else if (!string.IsNullOrEmpty(Owner.data[3]) && string.IsNullOrEmpty(Owner.data[4]) && !string.IsNullOrEmpty(Owner.data[6]))
                {
                    // Entry 6 is decrypted with GetPassword and shared as a link (Uri). The title
                    // comes from decrypting entry 2, not from the label text as in the first
                    // branch.
                    ShareTextRequest request = new ShareTextRequest() { Uri = TextEncryption.Decrypt(Owner.data[6], GetPassword) };
                    request.Title = TextEncryption.Decrypt(Owner.data[2], GetPassword);
                    await Share.RequestAsync(request);
                }
                else if (!string.IsNullOrEmpty(Owner.data[3]) && string.IsNullOrEmpty(Owner.data[4]) && string.IsNullOrEmpty(Owner.data[6]))
                {
                    // Without entry 6, the label's displayed text is shared as plain text.
                    ShareTextRequest request = new ShareTextRequest() { Text = message.Text };
                    request.Title = TextEncryption.Decrypt(Owner.data[2], GetPassword);
                    await Share.RequestAsync(request);
                }
                else if (string.IsNullOrEmpty(Owner.data[3]) && !string.IsNullOrEmpty(Owner.data[4]))
                {
                    // Entry 4 alone still shares the file, but here the title is the decrypted
                    // entry 2 rather than the label text.
                    ShareFileRequest request = new ShareFileRequest();
                    request.Title = TextEncryption.Decrypt(Owner.data[2], GetPassword);
                    request.File = new ShareFile(messagefilepath);
                    await Share.RequestAsync(request);
                }
            }

            /// <summary>
            /// Shows the message and its image in an alert
            /// </summary>
            internal async Task ShowAlert()
            {
                // Any failure while building or showing the alert is swallowed, so messagealert
                // keeps whatever it held before.
                try
                {
                    // Row 0 sizes to the message label and row 1 takes the remaining height for
                    // the image. Either row stays empty when its part is absent.
                    Grid grid = new Grid();
                    grid.HorizontalOptions = LayoutOptions.StartAndExpand;
                    grid.VerticalOptions = LayoutOptions.StartAndExpand;
                    grid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
                    grid.RowDefinitions.Add(new RowDefinition(GridLength.Star));
                    grid.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
                    if (!string.IsNullOrEmpty(message.Text))
                    {
                        grid.Add(message, 0, 0);
                    }
                    // Entry 4, the same entry ShareFlow uses to choose file sharing, decides
                    // whether the image is shown.
                    if (!string.IsNullOrEmpty(Owner.data[4]))
                    {
                        img.Margin = new Thickness(0);
                        img.VerticalOptions = LayoutOptions.StartAndExpand;
                        img.HorizontalOptions = LayoutOptions.CenterAndExpand;
                        grid.Add(img, 0, 1);
                    }
                    // The retry button is passed only when entry 5 is exactly "0", and cancel only
                    // when entry 7 is exactly "0". An empty value or any other text passes null in
                    // that slot. The title is entry 2 decrypted with GetPassword.
                    messagealert = await DisplayAlertWithButtons(TextEncryption.Decrypt(Owner.data[2], GetPassword), grid, LorraRoTheme.Orange,
                        !string.IsNullOrEmpty(Owner.data[5]) ? (Owner.data[5] == "0" ? retry : null) : null,
                        !string.IsNullOrEmpty(Owner.data[7]) ? (Owner.data[7] == "0" ? cancel : null) : null,
                        null);
                }
                catch (Exception)
                {
                }
            }
        }

        private sealed partial class NoticeHandler
        {
            /// <summary>The notice being handled: the server's reply to the message request.</summary>
            internal sealed class Notice
            {
                /// <summary>
                /// Entries are read by index: 2 holds an encrypted title and 6 an encrypted link,
                /// while 3, 4, 5 and 7 act as switches for sharing and for the alert's buttons.
                /// </summary>
                internal List<string> data;
            }

            internal Notice Owner;
            internal Label message;
            internal Image img;
            /// <summary>
            /// Path of the file handed to the share sheet in both file-sharing branches of
            /// ShareFlow.
            /// </summary>
            internal string messagefilepath;
            /// <summary>
            /// Popup returned by the last ShowAlert call that completed without an exception.
            /// </summary>
            internal LorraRoPopUp messagealert;
            /// <summary>
            /// These buttons reach the alert only when the notice data switches them on, as
            /// ShowAlert checks.
            /// </summary>
            internal LorraRoButton retry;
            internal LorraRoButton cancel;
        }

        /// <summary>
        /// The state of an alert with up to three buttons: a button tap closes the alert when
        /// AutoCloseOnButtonAction and hands UserAction the button's index (0, 1 or 2).
        /// </summary>
        private sealed class AlertButtonHandlers
        {
            internal LorraRoPopUp alert;
            internal LorraRoButton button1;
            internal Action<int> UserAction;
            internal bool AutoCloseOnButtonAction;

            /// <summary>
            /// Each Clicked handler maps its button to a fixed index: first 0, second 1, third 2,
            /// whichever other buttons exist. With only a second button, a tap still reports 1.
            /// </summary>
            internal void OnActionOneTapped(object sender, TappedEventArgs e) => OnAction(0);
            internal void OnActionTwoTapped(object sender, TappedEventArgs e) => OnAction(1);
            internal void OnActionThreeTapped(object sender, TappedEventArgs e) => OnAction(2);

            /// <summary>
            /// With auto-close on, ClosePopUp is called before the callback runs. With it off, the
            /// popup stays open until someone else closes it. A null UserAction makes the tap only
            /// close the popup, or do nothing at all.
            /// </summary>
            void OnAction(int index)
            {
                if (AutoCloseOnButtonAction)
                {
                    alert.ClosePopUp();
                }
                UserAction?.Invoke(index);
            }

            /// <summary>
            /// Runs on the main thread when DisplayAlert is called off the UI thread. The show task
            /// is not awaited, so focus is requested right after the show starts.
            /// </summary>
            internal void ShowAlertPopup()
            {
                _ = AppMainPage.ShowPopupAsync(alert);
                button1?.Focus();
            }
        }

        /// <summary>
        /// The state of a message alert: its one button closes it.
        /// </summary>
        private sealed class MessageAlertHandlers
        {
            internal LorraRoPopUp alert;
            internal LorraRoButton FocusButton;

            internal void OnCloseTapped(object sender, TappedEventArgs e) => alert.ClosePopUp();

            /// <summary>
            /// Main-thread counterpart of ShowAlertPopup for the single-button message alert.
            /// </summary>
            internal void ShowAlertAndFocus()
            {
                _ = AppMainPage.ShowPopupAsync(alert);
                FocusButton?.Focus();
            }
        }

        /// <summary>
        /// The background check: the background-changed flag and the exchange with the server.
        /// </summary>
        private sealed class BackgroundCheckHost
        {
            /// <summary>
            /// Passes straight through to the static IsBackImageChanged flag, so setting it on any
            /// host changes the shared value.
            /// </summary>
            internal bool isbackgroundchanged
            {
                get => IsBackImageChanged;
                set => IsBackImageChanged = value;
            }

            /// <summary>
            /// Exposes CommunicateWithServer as a Func&lt;Task&lt;int&gt;&gt; that Task.Run can
            /// take.
            /// </summary>
            internal Task<int> SynchronizeAsync() => CommunicateWithServer();
        }

        private sealed class ScreenshotHolder
        {
            public Stream stream;

            /// <summary>
            /// Returns the stored stream as is. This class neither opens nor disposes it.
            /// </summary>
            internal Stream GetStream()
            {
                return stream;
            }
        }

        /// <summary>
        /// Runs the background check on a worker thread
        /// </summary>
        /// <returns>Result of the background check</returns>
        public static async Task<int> BackgroundCheck()
        {
            // The shared background-changed flag is reset to false before the server exchange
            // starts.
            BackgroundCheckHost host = new BackgroundCheckHost();
            host.isbackgroundchanged = false;
            // Task.Run with an async delegate unwraps the inner task, so the awaited value is
            // CommunicateWithServer's int. The exchange starts on a thread-pool thread rather than
            // the caller's.
            return await Task.Run<int>(host.SynchronizeAsync);
        }

        /// <summary>
        /// Shows an alert with custom content and up to three buttons
        /// </summary>
        /// <returns>The shown alert, or null if it could not be shown</returns>
        public static async Task<LorraRoPopUp> DisplayAlert(string Title, View content, LorraRoTheme theme,
                                                                string Button1text, string Button2text, string Button3text,
                                                                Action<int> UserAction, bool AutoCloseOnButtonAction, bool YesNoTheme,
                                                                string Button1_Image, string Button2_Image, string Button3_Image)
        {
            // The handler object is the only link between the buttons and the popup. It keeps the
            // callback, the auto-close choice, the alert, and the first button for focusing.
            AlertButtonHandlers handlers = new AlertButtonHandlers();
            handlers.UserAction = UserAction;
            handlers.AutoCloseOnButtonAction = AutoCloseOnButtonAction;
            // Without a main page nothing can host the popup, so the call returns null before any
            // view is built.
            if (AppMainPage == null)
            {
                return null;
            }
            try
            {
                handlers.button1 = null;
                LorraRoButton button2 = null;
                LorraRoButton button3 = null;
                // A button is created only when its text is non-empty. An image name alone does
                // not create one.
                if (!string.IsNullOrEmpty(Button1text))
                {
                    handlers.button1 = new LorraRoButton(false, 50d);
                    handlers.button1.Text = Button1text;
                    // With YesNoTheme the first button is green and the second red. The third
                    // always takes the alert theme.
                    if (YesNoTheme)
                    {
                        handlers.button1.ButtonTheme = LorraRoTheme.Green;
                    }
                    else
                    {
                        handlers.button1.ButtonTheme = theme;
                    }
                    if (!string.IsNullOrEmpty(Button1_Image))
                    {
                        handlers.button1.ImageSource = GetAppIconPath(Button1_Image);
                    }
                    handlers.button1.Margin = new Thickness(5d);
                }
                if (!string.IsNullOrEmpty(Button2text))
                {
                    button2 = new LorraRoButton(false, 50d);
                    button2.Text = Button2text;
                    if (YesNoTheme)
                    {
                        button2.ButtonTheme = LorraRoTheme.Red;
                    }
                    else
                    {
                        button2.ButtonTheme = theme;
                    }
                    if (!string.IsNullOrEmpty(Button2_Image))
                    {
                        button2.ImageSource = GetAppIconPath(Button2_Image);
                    }
                    button2.Margin = new Thickness(5d);
                }
                if (!string.IsNullOrEmpty(Button3text))
                {
                    button3 = new LorraRoButton(false, 50d);
                    button3.Text = Button3text;
                    button3.ButtonTheme = theme;
                    if (!string.IsNullOrEmpty(Button3_Image))
                    {
                        button3.ImageSource = GetAppIconPath(Button3_Image);
                    }
                    button3.Margin = new Thickness(5d);
                    // When a third button exists and the screen is taller than it is wide, the
                    // margins of all three buttons drop from 5 to 1, narrowing the horizontal
                    // button row.
                    if (ScreenDisplayHeight > ScreenDisplayWidth)
                    {
                        handlers.button1.Margin = new Thickness(1d);
                        button2.Margin = new Thickness(1d);
                        button3.Margin = new Thickness(1d);
                    }
                }
                StackLayout layout = new StackLayout();
                layout.Padding = new Thickness(5d);
                layout.Orientation = StackOrientation.Vertical;
                layout.BackgroundColor = Colors.White;
                layout.VerticalOptions = LayoutOptions.CenterAndExpand;
                layout.HorizontalOptions = LayoutOptions.CenterAndExpand;
                // Row 0 (star) holds the scrollable content and row 1 (auto) the button row, so
                // long content scrolls while the buttons keep their height below it.
                Grid grid = new Grid();
                grid.HorizontalOptions = LayoutOptions.CenterAndExpand;
                grid.VerticalOptions = LayoutOptions.CenterAndExpand;
                grid.RowDefinitions.Add(new RowDefinition(GridLength.Star));
                grid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
                grid.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
                StackLayout buttonlayout = new StackLayout();
                buttonlayout.Padding = new Thickness(0d);
                buttonlayout.Margin = new Thickness(0d);
                buttonlayout.Orientation = StackOrientation.Horizontal;
                buttonlayout.HorizontalOptions = LayoutOptions.CenterAndExpand;
                buttonlayout.VerticalOptions = LayoutOptions.EndAndExpand;
                // Buttons are added in order and missing ones are skipped. With only texts 1 and
                // 3, the row shows two buttons that still report indices 0 and 2.
                if (handlers.button1 != null)
                {
                    buttonlayout.Children.Add(handlers.button1);
                }
                if (button2 != null)
                {
                    buttonlayout.Children.Add(button2);
                }
                if (button3 != null)
                {
                    buttonlayout.Children.Add(button3);
                }
                // Only vertical scrolling is offered for the caller's content.
                ScrollView scrollview = new ScrollView()
                {
                    HorizontalScrollBarVisibility = ScrollBarVisibility.Never,
                    VerticalScrollBarVisibility = ScrollBarVisibility.Default,
                    Content = content,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                grid.Add(scrollview, 0, 0);
                grid.Add(buttonlayout, 0, 1);
                layout.Children.Add(grid);
                // Click handlers are attached only after handlers.alert is set, because OnAction
                // closes that popup when auto-close is on.
                handlers.alert = new LorraRoPopUp(AppMainPage, Title, layout, theme);
                if (handlers.button1 != null)
                {
                    handlers.button1.Clicked += handlers.OnActionOneTapped;
                }
                if (button2 != null)
                {
                    button2.Clicked += handlers.OnActionTwoTapped;
                }
                if (button3 != null)
                {
                    button3.Clicked += handlers.OnActionThreeTapped;
                }
                // On the UI thread the popup is shown and focused at once; elsewhere the same work
                // is posted to the main thread. In neither case is the show awaited. The method
                // returns the alert without waiting for it to close, and off the UI thread
                // possibly before it appears.
                if (MainThread.IsMainThread)
                {
                    _ = AppMainPage.ShowPopupAsync(handlers.alert);
                    if (handlers.button1 != null)
                    {
                        handlers.button1.Focus();
                    }
                }
                else
                {
                    _ = MainThread.InvokeOnMainThreadAsync(handlers.ShowAlertPopup);
                }
                return handlers.alert;
            }
            catch (Exception)
            {
                // Any exception while building or showing yields null, the same result as having
                // no main page.
                return null;
            }
        }

        /// <summary>
        /// Shows an alert with a message and a single close button
        /// </summary>
        public static async void DisplayAlert(string Title, string message, string buttonText, LorraRoTheme theme,
                                              string SystemIconFileName, AppPathType IconPathType)
        {
            // Declared async void with no await inside, so it runs synchronously and returns
            // nothing; callers never receive the popup. Without a main page it does nothing.
            if (AppMainPage == null)
            {
                return;
            }
            try
            {
                MessageAlertHandlers handlers = new MessageAlertHandlers();
                StackLayout layout = new StackLayout();
                layout.Padding = new Thickness(5d);
                layout.Orientation = StackOrientation.Vertical;
                // Minimum width 300 keeps the layout from shrinking below that for short messages.
                layout.MinimumWidthRequest = 300d;
                layout.BackgroundColor = Colors.White;
                Label messagelabel = new Label();
                messagelabel.HorizontalOptions = LayoutOptions.StartAndExpand;
                messagelabel.Margin = new Thickness(10d);
                messagelabel.FontSize = 18d;
                messagelabel.Text = message;
                handlers.FocusButton = new LorraRoButton(false, 50d) { HorizontalOptions = LayoutOptions.CenterAndExpand };
                handlers.FocusButton.Text = buttonText;
                handlers.FocusButton.ButtonTheme = theme;
                // With an icon name, the icon file comes from the app's internal data path for
                // IconPathType. Without one, the button gets a fixed width of 100 instead.
                if (!string.IsNullOrEmpty(SystemIconFileName))
                {
                    handlers.FocusButton.ImageSource = ImageSource.FromFile(GetAppInternalDataPath(IconPathType, SystemIconFileName));
                }
                else
                {
                    handlers.FocusButton.ButtonWidth = 100d;
                }
                layout.Children.Add(new ScrollView()
                {
                    Content = messagelabel,
                    VerticalOptions = LayoutOptions.StartAndExpand,
                    HorizontalOptions = LayoutOptions.StartAndExpand
                });
                layout.Children.Add(handlers.FocusButton);
                handlers.alert = new LorraRoPopUp(AppMainPage, Title, layout, theme);
                // The only button just closes the popup; no result is reported back to the caller.
                handlers.FocusButton.Clicked += handlers.OnCloseTapped;
                // Same threading split as the three-button overload: show and focus directly on
                // the UI thread, otherwise post ShowAlertAndFocus to the main thread without
                // awaiting it.
                if (MainThread.IsMainThread)
                {
                    _ = AppMainPage.ShowPopupAsync(handlers.alert);
                    if (handlers.FocusButton != null)
                    {
                        handlers.FocusButton.Focus();
                    }
                }
                else
                {
                    _ = MainThread.InvokeOnMainThreadAsync(handlers.ShowAlertAndFocus);
                }
            }
            catch (Exception)
            {
            }
        }

    }

}
