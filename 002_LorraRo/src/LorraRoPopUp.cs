/*
 * Shows a modal, draggable popup over a page: a coloured title bar with a close image above
 * caller-supplied content, wrapped in a rounded border. The public message constructors chain into
 * a private one that fills a stack with the text and only those buttons given a text. That
 * constructor then chains into the main constructor, which builds the frame, centres it and wires
 * the close tap and the drag. PopUpX and PopUpY hold the box's resting translation, which the
 * centring code and the drag handlers share. LorraRoPopUp2 swaps in a Frame-based layout on an
 * already built popup, and ClosePopUp fades the box and closes from any thread.
 */
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Controls;
using CommunityToolkit.Maui.Views;

namespace LorraRo;

public partial class LorraRoPopUp : Popup
{
    /// <summary>
    /// Resting translation of the box. A drag adds its cumulative offset to these, and they are
    /// rewritten when a drag completes or the box is recentred.
    /// </summary>
    double PopUpX;
    double PopUpY;
    /// <summary>
    /// Assigned before the try in the main constructor, so the message constructor can still add to
    /// it even if building the frame threw.
    /// </summary>
    StackLayout _popupcontent;

    LorraRoTheme _theme;
    /// <summary>
    /// Kept so ClosePopUp can fade the box out. It stays null if construction failed before the
    /// border was made, and ClosePopUp then closes without fading.
    /// </summary>
    Border popupbox;
    /// <summary>
    /// Backs the Title property. It is null if building threw before the label was created.
    /// </summary>
    Label titlelabel;

    /// <summary>
    /// The buttons of a message popup; a button shows only when it was given a text.
    /// </summary>
    public LorraRoButton buttonLeft = new LorraRoButton(), buttonRight = new LorraRoButton(), buttonCenter = new LorraRoButton(), ZStackWaitingPickerButton1 = new LorraRoButton();

    /// <summary>An empty popup over the main page; the caller sets its Title and contents.</summary>
    public LorraRoPopUp() : this(AppGlobal.AppMainPage, null, null)
    {
    }

    /// <summary>A message with one "Ok" button that the caller handles.</summary>
    public LorraRoPopUp(string Title, string Text) : this(Title, Text, null, null, null, "Ok")
    {
    }

    /// <summary>A message with one button that closes the popup.</summary>
    public LorraRoPopUp(string Title, string Text, string ButtonCenter) : this(Title, Text, null, null, ButtonCenter, null)
    {
        // Only this overload wires a button to close the popup; with the other overloads the
        // caller must handle the button's Tapped event and close the popup itself.
        buttonCenter.Tapped += (s, e) => ClosePopUp();
    }

    /// <summary>A message with a left and a right button that the caller handles.</summary>
    public LorraRoPopUp(string Title, string Text, string ButtonLeft, string ButtonRight) : this(Title, Text, ButtonLeft, ButtonRight, null, null)
    {
    }

    /// <summary>
    /// Builds a message body: a white vertical stack padded by 5 goes to the main constructor, then
    /// receives the text label and a centred row of buttons.
    /// </summary>
    LorraRoPopUp(string Title, string Text, string ButtonLeft, string ButtonRight, string ButtonCenter, string WaitingButton)
        : this(AppGlobal.AppMainPage, Title, new StackLayout() { Orientation = StackOrientation.Vertical, BackgroundColor = Colors.White, Padding = 5 })
    {
        _popupcontent.Children.Add(new Label() { Text = Text, Margin = 10, FontSize = 18 });
        var buttons = new HorizontalStackLayout() { HorizontalOptions = LayoutOptions.Center };
        // Buttons are added in the fixed order left, centre, right, waiting. A null or empty text
        // leaves that button out of the row, so (Title, Text) shows only the waiting button,
        // labelled "Ok".
        foreach (var (button, text) in new[] { (buttonLeft, ButtonLeft), (buttonCenter, ButtonCenter), (buttonRight, ButtonRight), (ZStackWaitingPickerButton1, WaitingButton) })
        {
            if (!String.IsNullOrEmpty(text))
            {
                button.Text = text;
                buttons.Children.Add(button);
            }
        }
        _popupcontent.Children.Add(buttons);
    }

    public string Title
    {
        // Null-safe because titlelabel is assigned only inside the main constructor's try; if it
        // was never made, get returns null and set does nothing.
        get => titlelabel?.Text;
        set { if (titlelabel != null) titlelabel.Text = value; }
    }

    public LorraRoPopUp(Page sender, String Title, StackLayout popupcontent,LorraRoTheme theme = LorraRoTheme.Gray)
    {
        _popupcontent = popupcontent;
        this.Color = Colors.Transparent;
        // The popup covers the whole sender page at its size at construction time, and the border
        // is positioned inside that area by translation.
        this.Size = new Microsoft.Maui.Graphics.Size(sender.Width, sender.Height);
        // The popup can only be closed through the close image or a button; tapping outside does
        // nothing.
        this.CanBeDismissedByTappingOutsideOfPopup = false;

        // An AbsoluteLayout lets the border be placed and dragged freely through TranslationX and
        // TranslationY.
        var ln = new AbsoluteLayout() { Margin = 0, Padding = 0, VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand, Opacity = 1 };
        // Any exception while building is swallowed, leaving a popup with whichever parts were set
        // before the failure.
        try
        {
            //MAIN GRID
            var g = new Grid() { Margin = 0, Padding = 0, HorizontalOptions = LayoutOptions.StartAndExpand, VerticalOptions = LayoutOptions.StartAndExpand, BackgroundColor = Colors.LightGray };
            // Row 0 sizes itself to the 40-high title bar, and row 1 takes the remaining height
            // for the content.
            g.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
            g.RowDefinitions.Add(new RowDefinition(GridLength.Star));
            g.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
            //TITLE
            var titletext = titlelabel = new Label() { HeightRequest = 40, Margin = 0, TextColor = Colors.White, FontSize = 20, FontAttributes = FontAttributes.Bold, VerticalTextAlignment = TextAlignment.Center, Padding = new Thickness(10, 0, 0, 0), HorizontalOptions = LayoutOptions.FillAndExpand, LineBreakMode = LineBreakMode.NoWrap };
            // A null or empty title falls back to "LorraRo"; the Title property can change it
            // afterwards.
            if (!String.IsNullOrEmpty(Title))
            {
                titletext.Text = $"{Title}";
            }
            else
            {
                titletext.Text = $"LorraRo";
            }
            //CLOSE BUTTON
            var close = new Image { Source = ImageSource.FromResource("LorraRo.Resources.Images.smallclose.png"), WidthRequest = 30, Margin = new Thickness(0, 0, 3, 0), HorizontalOptions = LayoutOptions.End };
            // Debounce stamp that starts at construction time, so taps in the first second after
            // building are ignored too. For example, a tap 0.4 s after the last accepted one gives
            // a span of 0.4 and does nothing.
            DateTime clickedon = DateTime.Now;
            var tg = new TapGestureRecognizer();
            tg.Tapped += async (sender, e) =>
            {
                var span = DateTime.Now - clickedon;
                if (span.TotalSeconds >= 1)
                {
                    clickedon = DateTime.Now;
                    // The shrink is awaited before closing. ClosePopUp returns at its first await,
                    // so the scale is reset while the fade is still running.
                    await close.ScaleTo(0.8, 250, Easing.Linear);
                    this.ClosePopUp();
                    close.Scale = 1;
                }
            };
            close.GestureRecognizers.Add(tg);
            //TITLE BAR
            var titlebar = new StackLayout { Orientation = StackOrientation.Horizontal, VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand, HeightRequest = 40, Margin = 0, Padding = 0, IsClippedToBounds = true, Children = { titletext, close } };
            // For a theme not listed here, the bar's background stays unset, and the border below
            // copies whatever the bar has.
            if (theme == LorraRoTheme.Blue)
            {
                titlebar.BackgroundColor = Colors.DarkBlue;
            }
            else if (theme == LorraRoTheme.Green)
            {
                titlebar.BackgroundColor = Colors.DarkGreen;
            }
            else if (theme == LorraRoTheme.Brown)
            {
                titlebar.BackgroundColor = Colors.Brown;
            }
            else if (theme == LorraRoTheme.Red)
            {
                titlebar.BackgroundColor = Colors.Red;
            }
            else if (theme == LorraRoTheme.Black)
            {
                titlebar.BackgroundColor = Colors.Black;
            }
            else if (theme == LorraRoTheme.Khaki)
            {
                titlebar.BackgroundColor = Colors.DarkKhaki;
            }
            else if (theme == LorraRoTheme.Orange)
            {
                titlebar.BackgroundColor = Colors.DarkOrange;
            }
            else if (theme == LorraRoTheme.Gray)
            {
                titlebar.BackgroundColor = Colors.DarkGray;
            }
            //PUT TITLE BAR INTO MAIN GRID
            g.Add(titlebar, 0, 0);
            //PUT CONTENT INTO MAIN GRID
            if (popupcontent != null)
            {
                g.Add(popupcontent, 0, 1);
                popupcontent.IsClippedToBounds = true;
            }
            else
            {
                // Placeholder used when no content is given, as with the parameterless
                // constructor; _popupcontent stays null in that case.
                g.Add(new Label { Text = "LorraRo" }, 0, 1);

            }
            //BUILD
            var popupbox = new Border
            {
                Content = g,
                Padding = 0,
                Margin = 0,
                StrokeThickness = 4,
                StrokeShape = new RoundRectangle
                {
                    CornerRadius = new CornerRadius(15, 15, 15, 15)
                },
                Stroke = new SolidColorBrush(titlebar.BackgroundColor),
                BackgroundColor = titlebar.BackgroundColor,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Start
            };
            // Kept in the field for ClosePopUp. The border's stroke and background copy the bar's
            // colour, so the frame and the bar read as one shape.
            this.popupbox = popupbox;
            ln.Add(popupbox);
            // First centring guess only: the border has not been laid out yet, so its size is not
            // known. The SizeChanged handler recentres it once the grid has been measured.
            popupbox.TranslationX = (int)((sender.Width / 2) - (popupbox.Width / 2));
            popupbox.TranslationY = (int)((sender.Height / 2) - (popupbox.Height / 2));
            PopUpX = popupbox.TranslationX;
            PopUpY = popupbox.TranslationY;
            this.Content = ln;
            // Runs on the main thread each time the grid's size changes, to cap the box and
            // recentre it.
            g.SizeChanged += (ss, e) =>
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        // Caps the box at 90% of the page width; for example, a 400-wide page and
                        // a 380-wide box give a WidthRequest of 360.
                        if (popupbox.Width > sender.Width * 0.9)
                        {
                            popupbox.WidthRequest = sender.Width * 0.9;
                            g.HorizontalOptions = LayoutOptions.StartAndExpand;
                            // popupcontent is null when the placeholder label took its place.
                            if (popupcontent != null) popupcontent.HorizontalOptions = LayoutOptions.StartAndExpand;
                        }
                        // The same cap at 85% of the page height, so an 800-high page allows at
                        // most 680.
                        if (popupbox.Height > sender.Height * 0.85)
                        {
                            popupbox.HeightRequest = sender.Height * 0.85;
                            g.VerticalOptions = LayoutOptions.StartAndExpand;
                            if (popupcontent != null) popupcontent.VerticalOptions = LayoutOptions.StartAndExpand;
                        }
                        if (sender.Height > sender.Width)
                        {
                            //portrait
                            g.HorizontalOptions = LayoutOptions.Fill;
                            g.VerticalOptions = LayoutOptions.Fill;
                            popupbox.VerticalOptions = LayoutOptions.StartAndExpand;
                            popupbox.HorizontalOptions = LayoutOptions.StartAndExpand;
                        }
                        else
                        {
                            //landscap
                            g.HorizontalOptions = LayoutOptions.Fill;
                            g.VerticalOptions = LayoutOptions.Fill;
                            popupbox.HorizontalOptions = LayoutOptions.StartAndExpand;
                            popupbox.VerticalOptions = LayoutOptions.StartAndExpand;
                        }
                        // Centres on the grid's measured size rather than the border's: a 400×800
                        // page and a 300×200 grid give a translation of (50, 300). The result
                        // becomes the new drag base.
                        popupbox.TranslationX = (int)((sender.Width / 2) - (g.Width / 2));
                        popupbox.TranslationY = (int)((sender.Height / 2) - (g.Height / 2));
                        PopUpX = popupbox.TranslationX;
                        PopUpY = popupbox.TranslationY;

                    }
                    catch(Exception ex)
                    {

                    }
                }
                );
            };

            //pan
            var pan = new PanGestureRecognizer();
            // TotalX and TotalY are cumulative since the gesture began, so each update sets the
            // position from the stored base rather than adding to the current one.
            pan.PanUpdated += (sender, e) =>
            {
                switch (e.StatusType)
                {
                    // On release, the final position becomes the base for the next drag.
                    case GestureStatus.Completed:
                        {
                            PopUpX = popupbox.TranslationX;
                            PopUpY = popupbox.TranslationY;
                        }
                        break;
                    case GestureStatus.Running:
                        {
                            // On Android the totals are divided by AppGlobal.ScreenDisplayDensity;
                            // with a base of 50, a TotalX of 60 and a density of 3, the box moves
                            // to 70.
                            if(Microsoft.Maui.Devices.DeviceInfo.Current.Platform == Microsoft.Maui.Devices.DevicePlatform.Android)
                            {
                                popupbox.TranslationX = PopUpX + (e.TotalX / AppGlobal.ScreenDisplayDensity);
                                popupbox.TranslationY = PopUpY + (e.TotalY / AppGlobal.ScreenDisplayDensity);
                            }
                            else
                            {
                                popupbox.TranslationX = PopUpX + e.TotalX;
                                popupbox.TranslationY = PopUpY + e.TotalY;
                            }
                        }
                        break;
                }
            };
            // The recognizer is attached to the border, so the whole box moves with the drag.
            popupbox.GestureRecognizers.Add(pan);
        }
        catch (Exception)
        {

        }
    }
    /// <summary>
    /// Because this is async void, callers cannot await the close, and any exception inside the try
    /// is swallowed.
    /// </summary>
    public async void ClosePopUp()
    {
        // The animation and Close must run on the UI thread. Off it, the method queues itself
        // there and returns at once without waiting.
        if (MainThread.IsMainThread)
        {
            try
            {
                if (popupbox != null)
                {
                    // Fades over 200 ms, then waits another 250 ms before closing.
                    await popupbox.FadeTo(0, 200, Easing.Linear);
                    await Task.Delay(250);
                }
                // "OK" is the result seen by whoever awaits the popup whenever it is closed
                // through this method.
                Close("OK");
            }
            catch
            {

            }
        }
        else
        {
            var contaction = MainThread.InvokeOnMainThreadAsync(() => { this.ClosePopUp();});
        }
    }
    /// <summary>
    /// Builds an alternative layout on the same popup using a Frame, sized from the global screen
    /// dimensions rather than a page. Title falls back to "LorraRo" when null or empty, and body
    /// to a placeholder label.
    /// </summary>
    public void LorraRoPopUp2(string Title = null, StackLayout body = null,LorraRoPopUpTheme theme = LorraRoPopUpTheme.Gray, double opacity = 0.85)
    {


        // Reconfigures this popup and replaces its Content, so the layout built by the constructor
        // is no longer shown; sizes come from the AppGlobal screen dimensions.
        this.CanBeDismissedByTappingOutsideOfPopup = false;
        this.Color = Colors.Transparent;
        this.Size = new Microsoft.Maui.Graphics.Size(AppGlobal.ScreenDisplayWidth, AppGlobal.ScreenDisplayHeight);
        var pagespace = new AbsoluteLayout { Margin = 0, Padding = 0, VerticalOptions = LayoutOptions.Fill, HorizontalOptions = LayoutOptions.Fill, Opacity = opacity };
        // SaddleBrown is only the default border colour; every listed theme below overwrites it.
        var f = new Frame { BackgroundColor = Colors.White };

        f.Margin = new Thickness(15);
        f.Padding = new Thickness(0);
        f.CornerRadius = 15;
        f.HasShadow = true;
        f.BorderColor = Colors.SaddleBrown;
        var sl = new StackLayout() { Orientation = StackOrientation.Vertical, VerticalOptions = LayoutOptions.StartAndExpand };
        sl.Margin = new Thickness(0);
        sl.Padding = new Thickness(0);
        sl.IsClippedToBounds = true;
        // pagespace has not been laid out yet, so this width and the one set on f are provisional;
        // AnimateIn sets both again after layout.
        sl.WidthRequest = (int)(pagespace.Width * 0.8) - 5;
        var titletext = new Label { HeightRequest = 40, Margin = 0, TextColor = Colors.White, FontSize = 20, FontAttributes = FontAttributes.Bold, VerticalTextAlignment = TextAlignment.Center, Padding = new Thickness(10, 0, 0, 0), HorizontalOptions = LayoutOptions.FillAndExpand };
        var close = new Image();
        // Android and iOS load the image by file name, while other platforms look under images/.
        if (Device.RuntimePlatform == "Android")
        {

            close.Source = ImageSource.FromFile("smallclose.png");
        }
        else
        if (Device.RuntimePlatform == "iOS")
        {
            close.Source = ImageSource.FromFile("smallclose.png");
        }
        else
        {
            close.Source = ImageSource.FromFile("images/smallclose.png");
        }
        close.WidthRequest = 30;
        close.Margin = new Thickness(0, 0, 3, 0);
        var tgclose = new TapGestureRecognizer();
        // Closes straight away with "OK", without the debounce or fade of the constructor's close
        // image.
        tgclose.Tapped += async (sender, e) =>
        {
            this.Close("OK");
        };
        close.GestureRecognizers.Add(tgclose);
        if (!String.IsNullOrEmpty(Title))
        {
            titletext.Text = $"{Title}";
        }
        else
        {
            titletext.Text = $"LorraRo";
        }
        var titlebar = new StackLayout() { Orientation = StackOrientation.Horizontal, VerticalOptions = LayoutOptions.StartAndExpand, HeightRequest = 40 };
        titlebar.Margin = new Thickness(0);
        titlebar.Padding = new Thickness(0);
        titlebar.IsClippedToBounds = true;

        titlebar.Children.Add(titletext);
        titlebar.Children.Add(close);

        // Each theme colours both the bar and the frame border. An unlisted value leaves the bar
        // at its default and the border SaddleBrown.
        if (theme == LorraRoPopUpTheme.Blue)
        {
            titlebar.BackgroundColor = Colors.DarkBlue;
            f.BorderColor = Colors.DarkBlue;
        } else
        if (theme == LorraRoPopUpTheme.Green)
        {
            titlebar.BackgroundColor = Colors.DarkGreen;
            f.BorderColor = Colors.DarkGreen;
        }
        else
        if (theme == LorraRoPopUpTheme.Brown)
        {
            titlebar.BackgroundColor = Colors.Brown;
            f.BorderColor = Colors.Brown;
        } else
        if (theme == LorraRoPopUpTheme.Red)
        {
            titlebar.BackgroundColor = Colors.Red;
            f.BorderColor = Colors.Red;
        } else
        if (theme == LorraRoPopUpTheme.Black)
        {
            titlebar.BackgroundColor = Colors.Black;
            f.BorderColor = Colors.Black;
        } else
        if (theme == LorraRoPopUpTheme.Khaki)
        {
            titlebar.BackgroundColor = Colors.DarkKhaki;
            f.BorderColor = Colors.DarkKhaki;
        } else
        if (theme == LorraRoPopUpTheme.Orange)
        {
            titlebar.BackgroundColor = Colors.DarkOrange;
            f.BorderColor = Colors.DarkOrange;
        }
        else
        if (theme == LorraRoPopUpTheme.Gray)
        {
            titlebar.BackgroundColor = Colors.DarkGray;
            f.BorderColor = Colors.DarkGray;
        }
        var noback = new Label() { Text = "LorraRo" };

        sl.Children.Add(titlebar);

        if ((body != null))
        {
            // The spacer is appended to the caller's own layout, so calling this again with the
            // same body adds another spacer.
            var spacer = new Label { HeightRequest = 5 };
            body.Children.Add(spacer);
            sl.Children.Add(body);
            
        }
        else
        {
            sl.Children.Add(noback);
        }

        f.WidthRequest = (int)pagespace.Width * 0.8;
        f.Content = sl;

        pagespace.Children.Add(f);

        // Waits 500 ms so the layout has real sizes, then positions the frame and widens it.
        async void AnimateIn()
        {
            await Task.Delay(500);
            // The frame takes 80% of the width, with X = 0.1·W − 10, so a W of 400 gives 30. Y
            // centres the stack less 20, so an H of 800 and a stack of 300 give 230. Both values
            // become the drag base.
            PopUpX = (pagespace.Width - (pagespace.Width * 0.8)) / 2 - 10;
            PopUpY = (pagespace.Height - (sl.Height)) / 2 - 20;
            f.TranslationX = PopUpX;
            f.TranslationY = PopUpY;
            f.WidthRequest = (pagespace.Width * 0.8);
            sl.WidthRequest = (int)(pagespace.Width * 0.8) - 5;
            if (body != null)
            {
                body.WidthRequest = (int)(pagespace.Width * 0.8) - 5;
                // Height is set only when there is a body: the title bar plus the body plus 10.
                f.HeightRequest = titlebar.Height + body.Height + 10;
            }

        }
        this.Content = pagespace;

        //drag


        var pan = new PanGestureRecognizer();
        // Uses the same base-plus-total scheme as the constructor's drag, but moves the frame
        // instead of the border.
        pan.PanUpdated += (sender, e) =>
        {
            switch (e.StatusType)
            {
                case GestureStatus.Completed:
                    {
                        PopUpX = f.TranslationX;
                        PopUpY = f.TranslationY;
                    }
                    break;
                case GestureStatus.Running:
                    {
                        if (Device.RuntimePlatform == "Android")
                        {
                            f.TranslationX = PopUpX + (e.TotalX / AppGlobal.ScreenDisplayDensity);
                            f.TranslationY = PopUpY + (e.TotalY / AppGlobal.ScreenDisplayDensity);
                        }
                        else
                        {
                            f.TranslationX = PopUpX + e.TotalX;
                            f.TranslationY = PopUpY + e.TotalY;
                        }
                    }
                    break;
            }
        };
        // One recognizer serves both the bar and the frame, and both share PopUpX and PopUpY.
        titlebar.GestureRecognizers.Add(pan);
        f.GestureRecognizers.Add(pan);

        // Queued to the main thread, so the method returns before positioning. The frame shows at
        // its untranslated spot until AnimateIn runs at least 500 ms later.
        Device.BeginInvokeOnMainThread(AnimateIn);
    }
}
