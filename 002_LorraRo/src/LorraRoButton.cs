/*
 * Builds a rounded, theme-coloured button from a Border that holds a Grid, with an Image and an
 * HTML Label arranged inside the Grid. Property setters push their values into these child views,
 * and most of them then call buttonContents. buttonContents empties the grid and re-adds the image
 * and label in the layout chosen by Orientation; SizeChanged triggers the same rebuild. A tap
 * passes a one-second debounce, raises Clicked and Tapped, and runs a shrink-and-recolour press
 * animation. That animation then restores the colours held in textcolour and bg. ButtonWidth and
 * ButtonHeight size the image as a square taken from the grid's measured or requested size.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Maui.Controls.Shapes;
using LorraRo;

namespace LorraRo
{
    public partial class LorraRoButton : ContentView
    {
        /// <summary>
        /// Being a plain delegate field rather than an event, assigning it with = replaces any
        /// earlier handler, and outside code can also invoke or clear it.
        /// </summary>
        public Action<object, TappedEventArgs> Clicked;
        /// <summary>Raised with Clicked, for callers that subscribe as to a gesture's Tapped.</summary>
        public event EventHandler<TappedEventArgs> Tapped;
        /// <summary>
        /// The outer rounded frame; it receives the tap gesture and is what shrinks and changes
        /// colour during the press animation.
        /// </summary>
        Border border;
        Image img;
        Label label;
        /// <summary>
        /// Layout container rebuilt by buttonContents; the button's ButtonWidth and ButtonHeight
        /// are read from and written to this grid, not the ContentView itself.
        /// </summary>
        Grid g;
        /// <summary>
        /// Resting background colour that the press animation restores once it finishes.
        /// </summary>
        private Color bg = Colors.White;
        /// <summary>
        /// Resting label colour; the press animation puts it back after turning the text white.
        /// </summary>
        private Color textcolour = Colors.Black;
        private LorraRoButtonOrientation Orientation;
        private LorraRoTheme theme;
        /// <summary>
        /// Gates whether the label is added under a top image and changes how ButtonWidth and
        /// ButtonHeight size the image.
        /// </summary>
        private Boolean displayTextwithtopimage = false;

        public LorraRoButton(Boolean Enable_NoBorderAndBackEffect = false, double Buttonheight = 50)
        {
            border = new Border()
            {
                BackgroundColor = Colors.White,
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalOptions = LayoutOptions.StartAndExpand,
            };

            // With the effect flag off, the button gets a visible 2-unit stroke with margin and
            // padding; with it on, the stroke is zero and the button sits flush, showing its
            // stroke only while pressed.
            if (!Enable_NoBorderAndBackEffect)
            {
                border.StrokeShape = new RoundRectangle
                {
                    CornerRadius = new CornerRadius(15, 15, 15, 15)
                };
                border.StrokeThickness = 2;
                border.Margin = new Thickness(5);
                border.Padding = new Thickness(2);
            }
            else
            {
                border.StrokeShape = new RoundRectangle
                {
                    CornerRadius = new CornerRadius(15, 15, 15, 15)
                };
                border.Margin = new Thickness(0);
                border.Padding = new Thickness(0);
                border.StrokeThickness = 0;

            }


            // This green stroke is replaced almost at once, because the constructor later applies
            // the Blue theme.
            border.Stroke = new LinearGradientBrush()
            {
                EndPoint = new Point(0, 1),
                GradientStops = new GradientStopCollection()
                {
                    new GradientStop { Color = Colors.LightGreen, Offset = 0.1f },
                    new GradientStop { Color = Colors.DarkGreen, Offset = 1.0f}
                }
            };

            // TextType Html means Text is parsed as HTML markup rather than shown literally.
            label = new Label()
            {
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                TextType = TextType.Html,
                Margin = new Thickness(0, 0, 3, 0),
            };
            g = new Grid()
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Padding = new Thickness(3),
            };
            // The 1x1 request keeps the image effectively invisible until ImageSource or a size
            // setter gives it a real size; buttonContents uses a width of at most 1 to detect that
            // no image is shown yet.
            img = new Image()
            {
                Margin = new Thickness(2),
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Aspect = Aspect.AspectFit,
                WidthRequest=1,
                HeightRequest=1
            };

            border.Content = g;
            Content = border;

            // Starts at construction time, so taps in the first second after the button is created
            // are also ignored.
            var lastTapTime = DateTime.Now;
            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += async (s, e) =>
            {
                // handle the tap
                if ((DateTime.Now - lastTapTime).TotalSeconds < 1)
                {
                    return;
                }
                lastTapTime = DateTime.Now;
                // Clicked receives the gesture's sender, while Tapped below receives this button
                // as sender.
                Clicked?.Invoke(s, new TappedEventArgs(s));
                Tapped?.Invoke(this, new TappedEventArgs(s));

                // The press animation runs off the UI thread so the handler returns at once; each
                // visual change is marshalled back through MainThread.
                _ = Task.Run(async () =>
                {
                    _ = MainThread.InvokeOnMainThreadAsync(async () =>
                    {
                        // Bordered buttons invert, filling with the text colour and showing white
                        // text; borderless buttons flash light yellow and show a 1-unit stroke.
                        if (!Enable_NoBorderAndBackEffect)
                        {
                            border.BackgroundColor = TextColour;
                            label.TextColor = Colors.White;
                        }
                        else
                        {
                            border.BackgroundColor = Colors.LightYellow;
                            border.StrokeThickness = 1;
                        }
                        await border.ScaleTo(0.8, 200, Easing.Linear);
                    });
                    // The first main-thread call is not awaited, so this 500 ms wait begins as
                    // soon as that call is queued, not after the 200 ms shrink completes.
                    await Task.Delay(500);
                    _ = MainThread.InvokeOnMainThreadAsync(async () =>
                    {
                        await border.ScaleTo(1, 250, Easing.Linear);
                        // The resting colours are read when the restore runs, so a theme or colour
                        // change made during the animation is what gets restored.
                        label.TextColor = TextColour;
                        border.BackgroundColor = bg;
                        if (Enable_NoBorderAndBackEffect)
                        {
                            border.StrokeThickness = 0;
                        }

                    });
                });
            };
            border.GestureRecognizers.Add(tapGestureRecognizer);

            // Must come after label is created, because the theme setter goes through TextColour,
            // which writes to label.TextColor.
            ButtonTheme = LorraRoTheme.Blue;

            // Rebuilding on every size change re-applies the per-orientation layout options after
            // the control is measured; any exception during that rebuild is discarded.
            SizeChanged += (s, e) =>
            {
                
                try
                {
                    buttonContents();
                }
                catch (Exception)
                {
                }
            };

            // Initial build, so the grid holds its children even before any property is set.
            buttonContents();
        }


        public Boolean DisplayTextWithTopImage
        {
            set
            {
                displayTextwithtopimage = value;
                // Setting true also switches Orientation to TopImage but does not rebuild the
                // grid; setting false leaves the orientation as it was.
                if (value)
                {
                    Orientation = LorraRoButtonOrientation.TopImage;
                }
            }
            get
            {
                return displayTextwithtopimage;
            }
        }
        public String Text
        {
            set
            {
                // Assigning any text also turns on text-under-top-image display, so a TopImage
                // button shows its label without setting DisplayTextWithTopImage.
                displayTextwithtopimage = true;
                label.Text = value;
                buttonContents();
            }
            get
            {
                return label.Text;
            }
        }

        /// <summary>
        /// Invokes only Clicked, not Tapped, passes null as the event's parameter, and bypasses the
        /// debounce and the press animation.
        /// </summary>
        public void PerformClick()
        {
            Clicked?.Invoke(this, new TappedEventArgs(null));
        }


        public double ButtonWidth
        {
            set
            {
                if (g != null)
                {
                    g.WidthRequest = value;
                    // Image-only, side-by-side or text-hidden layouts make the image a square that
                    // fits the smaller of the new width and the grid's height.
                    if (String.IsNullOrEmpty(label.Text) || !displayTextwithtopimage || ButtonOrientationWithImage == LorraRoButtonOrientation.LeftImage || ButtonOrientationWithImage == LorraRoButtonOrientation.RightImage)
                    {
                        // The 6 subtracted equals the grid's 3-unit padding on both sides. For
                        // example, width 40 with grid height 60 gives a 34x34 image.
                        if (g.Height > value)
                        {
                            img.HeightRequest = value - 6;
                            img.WidthRequest = value - 6;
                            img.HorizontalOptions = LayoutOptions.Center;
                            img.VerticalOptions = LayoutOptions.Center;
                        }
                        else
                        {
                            // Height falls back from the measured grid height to its request and
                            // then to the control's Height. For example, width 100 with grid
                            // height 60 gives a 54x54 image.
                            img.HeightRequest = (g.Height <= 0 ? (g.HeightRequest <= 0 ? Height : g.HeightRequest) : g.Height) - 6;
                            img.WidthRequest = (g.Height <= 0 ? (g.HeightRequest <= 0 ? Height : g.HeightRequest) : g.Height) - 6;
                            img.HorizontalOptions = LayoutOptions.Center;
                            img.VerticalOptions = LayoutOptions.Center;
                        }
                    }
                    else
                    {
                        img.HorizontalOptions = LayoutOptions.Center;
                        img.VerticalOptions = LayoutOptions.Fill;
                        // With a label stacked above or below, the image side is the grid height
                        // minus the label height, or 20 if the label is unsized, minus 6. For
                        // example, 100 - 20 - 6 = 74.
                        img.HeightRequest = (g.Height <= 0 ? g.HeightRequest : g.Height) - (label.Height <= 0 ? (label.HeightRequest<=0?20: label.HeightRequest) : label.Height) - 6;
                        img.WidthRequest = (g.Height <= 0 ? g.HeightRequest : g.Height) - (label.Height <= 0 ? (label.HeightRequest <= 0 ? 20 : label.HeightRequest) : label.Height) - 6;

                    }

                    buttonContents();
                }
            }
            get
            {
                // Reports the measured width once laid out, and the requested width before that.
                if (g != null)
                {
                    if (g.Width <= 0)
                    {
                        return g.WidthRequest;
                    }
                    else
                    {
                        return g.Width;
                    }
                }
                return 0;
            }
        }
        public double ButtonHeight
        {
            set
            {
                if (g != null)
                {
                    g.HeightRequest = value;
                    // Same sizing rules as ButtonWidth, but driven by the new height.
                    if (String.IsNullOrEmpty(label.Text) || !displayTextwithtopimage || ButtonOrientationWithImage == LorraRoButtonOrientation.LeftImage || ButtonOrientationWithImage == LorraRoButtonOrientation.RightImage)
                    {
                        if (value > g.Width)
                        {
                            // When the new height exceeds the grid's width, the square follows the
                            // width, or 50 if no width is measured or requested. For example,
                            // height 80 with no width yet gives 50 - 6 = 44.
                            img.HeightRequest = (g.Width <= 0 ? (g.WidthRequest <= 0 ? 50 : g.WidthRequest) : g.Width) - 6;
                            img.WidthRequest = (g.Width <= 0 ? (g.WidthRequest <= 0 ? 50 : g.WidthRequest) : g.Width) - 6;
                            img.HorizontalOptions = LayoutOptions.Center;
                            img.VerticalOptions = LayoutOptions.Center;
                        }
                        else
                        {
                            img.HeightRequest = value - 6;
                            img.WidthRequest = value - 6;
                            img.HorizontalOptions = LayoutOptions.Center;
                            img.VerticalOptions = LayoutOptions.Center;
                        }
                    }
                    else
                    {
                        img.HorizontalOptions = LayoutOptions.Center;
                        img.VerticalOptions = LayoutOptions.Center;
                        // For example, height 100 with an unsized label gives an image side of 100
                        // - 20 - 6 = 74.
                        img.HeightRequest = value - (label.Height <= 0 ? (label.HeightRequest <= 0 ? 20 : label.HeightRequest) : label.Height) - 6;
                        img.WidthRequest = value - (label.Height <= 0 ? (label.HeightRequest <= 0 ? 20 : label.HeightRequest) : label.Height) - 6;


                    }
                    buttonContents();
                }
            }
            get
            {
                if (g != null)
                {
                    // Reports the measured height once laid out, and the requested height before
                    // that.
                    if (g.Height <= 0)
                    {
                        return g.HeightRequest;
                    }
                    else
                    {
                        return g.Height;
                    }

                }
                return 0;
            }
        }

        public LorraRoTheme ButtonTheme
        {
            set
            {
                // Each theme sets a vertical gradient stroke from a light colour at the top to a
                // dark one at the bottom, text in the dark colour, and a white background.
                theme = value;

                if (theme == LorraRoTheme.Blue)
                {
                    border.Stroke = new LinearGradientBrush()
                    {
                        EndPoint = new Point(0, 1),
                        GradientStops = new GradientStopCollection()
                        {
                            new GradientStop { Color = Colors.LightBlue, Offset = 0.1f },
                            new GradientStop { Color = Colors.DarkBlue, Offset = 1.0f}
                        }
                    };
                    // Going through the TextColour and BackGroundColour setters also updates the
                    // resting colours used by the press animation and rebuilds the grid.
                    TextColour = Colors.DarkBlue;
                    BackGroundColour = Colors.White;
                }
                else if (theme == LorraRoTheme.Green)
                {
                    border.Stroke = new LinearGradientBrush()
                    {
                        EndPoint = new Point(0, 1),
                        GradientStops = new GradientStopCollection()
                        {
                            new GradientStop { Color = Colors.LightGreen, Offset = 0.1f },
                            new GradientStop { Color = Colors.DarkGreen, Offset = 1.0f}
                        }
                    };
                    TextColour = Colors.DarkGreen;
                    BackGroundColour = Colors.White;
                }
                else if (theme == LorraRoTheme.Red)
                {
                    border.Stroke = new LinearGradientBrush()
                    {
                        EndPoint = new Point(0, 1),
                        GradientStops = new GradientStopCollection()
                        {
                            new GradientStop { Color = Colors.LightPink, Offset = 0.1f },
                            new GradientStop { Color = Colors.Red, Offset = 1.0f}
                        }
                    };
                    TextColour = Colors.Red;
                    BackGroundColour = Colors.White;
                }
                else if (theme == LorraRoTheme.Orange)
                {
                    border.Stroke = new LinearGradientBrush()
                    {
                        EndPoint = new Point(0, 1),
                        GradientStops = new GradientStopCollection()
                        {
                            new GradientStop { Color = Colors.LightPink, Offset = 0.1f },
                            new GradientStop { Color = Colors.DarkOrange, Offset = 1.0f}
                        }
                    };
                    TextColour = Colors.DarkOrange;
                    BackGroundColour = Colors.White;
                }
                else if (theme == LorraRoTheme.Black)
                {
                    border.Stroke = new LinearGradientBrush()
                    {
                        EndPoint = new Point(0, 1),
                        GradientStops = new GradientStopCollection()
                        {
                            new GradientStop { Color = Colors.Gray, Offset = 0.1f },
                            new GradientStop { Color = Colors.Black, Offset = 1.0f}
                        }
                    };
                    // A value matching none of these branches is still stored in theme but changes
                    // no colours.
                    TextColour = Colors.Black;
                    BackGroundColour = Colors.White;
                }


            }
            get
            {
                return theme;
            }
        }
        public Color TextColour
        {
            set
            {
                // Also rebuilds the grid through buttonContents.
                label.TextColor = value;
                textcolour = value;
                buttonContents();
            }
            get
            {
                return textcolour;
            }
        }
        public Color BackGroundColour
        {
            set
            {
                // Does not rebuild the grid; it only changes the fill and the colour the press
                // animation returns to.
                border.BackgroundColor = value;
                bg = value;
            }
            get
            {
                return bg;
            }
        }
        public ImageSource ImageSource
        {
            set
            {
                // Resets the image to 30x30, overriding any size set earlier by ButtonWidth or
                // ButtonHeight, so set the size after the image when both are needed.
                img.HeightRequest = 30;
                img.WidthRequest = 30;
                img.Source = value;
                buttonContents();
                // The check is a case-insensitive search for .gif in the source's string form;
                // only then is the animation sequence started.
                if (value != null && value.ToString().ToLower().IndexOf(".gif") != -1)
                {
                    // Plays, pauses and replays the GIF with short gaps; each .Wait() blocks the
                    // background task until the main thread has applied that step.
                    Task.Run(async () =>
                    {
                        await Task.Delay(500);//> SHORT DELAY BEFORE THE FIRST RUN OF THE GIF
                        MainThread.InvokeOnMainThreadAsync(new Action(() =>
                        {
                            img.IsAnimationPlaying = true;//> PLAY ANIMATION
                        })).Wait();
                        await Task.Delay(100);//WAIT 100 MILL
                        MainThread.InvokeOnMainThreadAsync(new Action(() =>
                        {
                            img.IsAnimationPlaying = false;//> PAUSE ANIMATION

                        })).Wait();
                        await Task.Delay(100);//WAIT 100 MILL
                        MainThread.InvokeOnMainThreadAsync(new Action(() =>
                        {
                            img.IsAnimationPlaying = true;//PLAY AGAIN
                        })).Wait();
                    });
                }


            }
            get
            {
                return img.Source;
            }
        }

        public LorraRoButtonOrientation ButtonOrientationWithImage
        {
            set
            {
                // Rebuilds immediately so the new arrangement takes effect without waiting for a
                // size change.
                Orientation = value;
                buttonContents();
            }
            get
            {
                return Orientation;
            }
        }

        /// <summary>
        /// Layout order matters: children and row and column definitions are cleared first, so
        /// repeated calls never stack duplicate image or label entries.
        /// </summary>
        internal void buttonContents()
        {
            try
            {
                if (g != null)
                {
                    g.Children.Clear();
                    g.ColumnDefinitions.Clear();
                    g.RowDefinitions.Clear();

                    // Image in an auto-width left column and label in a star column filling the
                    // rest, bold at size 18.
                    if (Orientation == LorraRoButtonOrientation.LeftImage)
                    {
                        g.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
                        g.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Auto));
                        g.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
                        img.HorizontalOptions = LayoutOptions.StartAndExpand;
                        img.VerticalOptions = LayoutOptions.CenterAndExpand;
                        g.Add(img, 0, 0);
                        // When the image is still at most 1 unit wide (no image shown yet) and
                        // there is text, the label is centred with 10 units of side margin instead
                        // of hugging the image.
                        if (img.Width <= 1 && !String.IsNullOrEmpty(label.Text))
                        {
                            label.HorizontalOptions = LayoutOptions.CenterAndExpand;
                            label.Margin = new Thickness(10, 0);
                        }
                        else
                        {
                            label.HorizontalOptions = LayoutOptions.StartAndExpand;
                        }

                        label.VerticalOptions = LayoutOptions.CenterAndExpand;
                        label.FontSize = 18;
                        label.FontAttributes = FontAttributes.Bold;
                        g.Add(label,1,0);
                        g.HorizontalOptions = LayoutOptions.CenterAndExpand;
                    }
                    else if (Orientation == LorraRoButtonOrientation.TopImage)
                    {
                        // Image in a star row taking the spare height, label in an auto row
                        // beneath it at size 12.
                        g.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
                        g.RowDefinitions.Add(new RowDefinition(GridLength.Star));
                        g.RowDefinitions.Add(new RowDefinition(GridLength.Auto));

                        img.HorizontalOptions = LayoutOptions.CenterAndExpand;
                        img.VerticalOptions = LayoutOptions.CenterAndExpand;
                        g.Add(img, 0, 0);

                        label.HorizontalOptions = LayoutOptions.CenterAndExpand;
                        label.VerticalOptions = LayoutOptions.CenterAndExpand;
                        label.FontSize = 12;
                        // The label is added only when text exists and text-under-image display is
                        // on, so a TopImage button with DisplayTextWithTopImage false shows just
                        // the image.
                        if (!String.IsNullOrEmpty(label.Text) && displayTextwithtopimage)
                        {
                            g.Add(label, 0, 1);
                        }
                    }
                    else if (Orientation == LorraRoButtonOrientation.RightImage)
                    {
                        // Label in column 0 and image in column 1, both auto width, so the image
                        // follows the text on the right.
                        g.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
                        g.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Auto));
                        g.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Auto));

                        label.HorizontalOptions = LayoutOptions.CenterAndExpand;
                        label.VerticalOptions = LayoutOptions.CenterAndExpand;
                        label.FontSize = 18;
                        g.Add(img, 1, 0);
                        img.HorizontalOptions = LayoutOptions.StartAndExpand;
                        img.VerticalOptions = LayoutOptions.CenterAndExpand;
                        g.Add(label, 0, 0);
                    }
                    else if (Orientation == LorraRoButtonOrientation.BottomImage)
                    {
                        // Label in row 0 and image in row 1, both auto height, with both aligned
                        // to the start vertically.
                        g.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
                        g.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
                        g.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Auto));

                        label.HorizontalOptions = LayoutOptions.CenterAndExpand;
                        label.VerticalOptions = LayoutOptions.StartAndExpand;
                        label.FontSize = 12;
                        g.Add(img, 0, 1);
                        img.HorizontalOptions = LayoutOptions.CenterAndExpand;
                        img.VerticalOptions = LayoutOptions.StartAndExpand;
                        g.Add(label, 0, 0);

                    }
                }
            }
            catch (Exception)
            {

            }
        }
    }
}
