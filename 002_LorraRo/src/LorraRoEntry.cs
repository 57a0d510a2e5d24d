/*
 * Builds a framed text input from a rounded border that holds a grid, with an icon image in the
 * first column and a bold, transparent entry in the second. Focus events recolor the border: light
 * yellow with a 2-wide stroke while focused, then white with a stroke width that depends on the
 * constructor flag. Numeric fields without an icon show "0" instead of empty text. That rule is
 * applied when the keyboard type or text is set and when focus leaves, and it is undone on focus
 * so typing starts fresh. Most properties pass straight through to the inner entry, border or
 * image.
 */
using Image = Microsoft.Maui.Controls.Image;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls.Shapes;
using App.Utilities;

namespace LorraRo
{
    /// <summary>
    /// LorraRo Entry.
    /// </summary>
    public class LorraRoEntry : ContentView
    {
        #region Varable
        Grid g;
        Image img;
        /// <summary>
        /// Public, so callers can reach the inner entry directly; the wrapper's properties read and
        /// write this same instance.
        /// </summary>
        public Entry entry;
        Border border;
        LorraRoTheme theme = LorraRoTheme.Blue;
        #endregion
        #region Contructor
        /// <summary>
        /// Initializes the  LorraRo Entry .
        /// </summary>
        public LorraRoEntry(bool Enable_NoBorderAndBackEffect = true, double Entryheight = 50)
        {
            // The border below gets the same height, but EntryHeight later changes only this outer
            // request.
            HeightRequest = Entryheight;
            Margin = 0;
            Padding = 0;

            entry = new Entry
            {
                BackgroundColor = Colors.Transparent,
                FontAttributes = FontAttributes.Bold,
                Margin = 0,
                FontSize = 20,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };

            // The keyboard is read from the entry just created, so this branch follows its
            // starting keyboard; a later switch to Numeric through KeyboardType centers the text
            // but keeps this 5-unit side margin.
            if (KeyboardType == Keyboard.Numeric)
            {
                entry.HorizontalTextAlignment = TextAlignment.Center;
            }
            else
            {
                entry.Margin = new Thickness(5, 0);
            }



           

            border = new Border
            {
                BackgroundColor = Colors.White,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = 0,
                Padding = 0,
                HeightRequest = Entryheight,

            };

            // Both branches round the corners to 10 and differ only in stroke width: 2 for a
            // permanent frame, 0 when the flag asks for no border at rest.
            if (!Enable_NoBorderAndBackEffect)
            {
                border.StrokeShape = new RoundRectangle
                {
                    CornerRadius = new CornerRadius(10, 10, 10, 10)
                };
                border.StrokeThickness = 2;
                border.Margin = 0;
                border.Padding = 0;
            }
            else
            {
                border.StrokeShape = new RoundRectangle
                {
                    CornerRadius = new CornerRadius(10, 10, 10, 10)
                };
                border.Margin = 0;
                border.Padding = 0;
                border.StrokeThickness = 0;
            }



            // With the start point at the top, EndPoint (0, 1) runs the stroke vertically from
            // light green near the top to dark green at the bottom.
            border.Stroke = new LinearGradientBrush
            {
                EndPoint = new Point(0, 1),
                GradientStops = new GradientStopCollection
                                        {
                    new GradientStop{ Color = Colors.LightGreen, Offset = 0.1f },
                    new GradientStop{ Color = Colors.DarkGreen, Offset = 1.0f}
                }
            };

            g = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = 0,
            };


            // Starts at 1 by 1 so the image takes almost no room until the ImageSource setter
            // enlarges it.
            img = new Image
            {
                Margin = 2,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Aspect = Aspect.AspectFit,
                WidthRequest = 1,
                HeightRequest = 1,

            };
            // Because a source is assigned here, ImageSource reads as null only if this shared
            // source is null or is later replaced with null, and that decides whether the numeric
            // "0" placeholder applies.
            img.Source = ImageSourceHolder.HeaderImageSource;

            border.Content = g;
            Content = border;
            g.Add(img, 0, 0);
            g.Add(entry, 1, 0);

            // The border update is sent through the main thread, since it changes visual state.
            entry.Focused += (s, e) =>
            {
                MainThread.InvokeOnMainThreadAsync(async () =>
                {
                    // Both branches give the same focused look, so the frame shows while editing
                    // even when it is hidden at rest.
                    if (!Enable_NoBorderAndBackEffect)
                    {
                        border.BackgroundColor = Colors.LightYellow;
                        border.StrokeThickness = 2;
                    }
                    else
                    {
                        border.BackgroundColor = Colors.LightYellow;
                        border.StrokeThickness = 2;
                    }

                    // A numeric field that shows the "0" placeholder, which only a field with no icon
                    // gets and gets back, is cleared on focus, so typed digits replace it instead of
                    // following it, for example "05".
                    if (entry.Text == "0")
                    {
                        if (KeyboardType == Keyboard.Numeric && ImageSource == null)
                            entry.Text = "";
                    }
                });
            };

            entry.Unfocused += (s, e) =>
            {
                MainThread.InvokeOnMainThreadAsync(async () =>
                {
                    // Only here does the flag matter: the stroke goes back to 2 for a framed field
                    // or 0 for a borderless one.
                    if (!Enable_NoBorderAndBackEffect)
                    {
                        border.BackgroundColor = Colors.White;
                        border.StrokeThickness = 2;
                    }
                    else
                    {
                        border.BackgroundColor = Colors.White;
                        border.StrokeThickness = 0;
                    }

                    // Leaving a numeric, iconless field empty puts "0" back, so a field cleared on
                    // focus and then left restores the placeholder.
                    if (string.IsNullOrEmpty(entry.Text))
                    {
                        if (KeyboardType == Keyboard.Numeric)
                        {
                            if (ImageSource == null)
                                entry.Text = "0";
                        }

                    }
                });
            };


        }
        #endregion
        #region Properties
        /// <summary>
        /// Keyboard Type Input.
        /// </summary>
        public Keyboard KeyboardType
        {
            // Falls back to the default keyboard only when the public entry field has been set to
            // null.
            get { return entry != null ? entry.Keyboard : Keyboard.Default; }
            set
            {
                if (entry != null)
                    entry.Keyboard = value;

                // Setting Numeric on an empty, iconless field fills it with "0" at once; for
                // example, a new field whose keyboard becomes Numeric shows "0" before it is ever
                // focused.
                if (string.IsNullOrEmpty(entry.Text))
                {
                    if (KeyboardType == Keyboard.Numeric)
                    {
                        if (ImageSource == null)
                            entry.Text = "0";
                    }
                }

                // Only centers the text; setting a non-numeric keyboard afterwards leaves the
                // alignment as it was.
                if (KeyboardType == Keyboard.Numeric)
                {
                    entry.HorizontalTextAlignment = TextAlignment.Center;
                }

            }
        }

        /// <summary>
        /// Entry Text.
        /// </summary>
        public string Text
        {
            get { return entry != null ? entry.Text : string.Empty; }
            set
            {
                if (entry != null)
                    entry.Text = value;
                // Assigning null or "" to a numeric, iconless field reads back as "0": after Text
                // = "", Text returns "0".
                if (string.IsNullOrEmpty(entry.Text))
                {
                    if (KeyboardType == Keyboard.Numeric)
                    {
                        if (ImageSource == null)
                            entry.Text = "0";
                    }
                }


            }
        }

        /// <summary>
        /// EntryWidth.
        /// </summary>
        public double EntryWidth
        {
            // Maps onto the view's own width request, which the border and grid fill.
            get { return WidthRequest; }
            set { WidthRequest = value; }
        }

        /// <summary>
        /// EntryHeight.
        /// </summary>
        public double EntryHeight
        {
            // Changes only the outer view's request; the border keeps the height passed to the
            // constructor.
            get { return HeightRequest; }
            set { HeightRequest = value; }
        }

        /// <summary>
        /// Theme. LorraRo Theme.
        /// </summary>
        public LorraRoTheme ButtonTheme
        {
            get => theme;
            set { theme = value; }
        }

        /// <summary>
        /// Entry Text Colour.
        /// </summary>
        public Color TextColour
        {
            get { return entry != null ? entry.TextColor : Colors.Blue; }
            set { if (entry != null) entry.TextColor = value; }
        }

        /// <summary>
        /// Entry Max Length.
        /// </summary>
        public int MaxLength
        {
            get { return entry != null ? entry.MaxLength : 0; }
            set
            {
                if (entry != null)
                    entry.MaxLength = value;
            }
        }

        /// <summary>
        /// Entry BackGroundColour.
        /// </summary>
        public Color BackGroundColour
        {
            // The color goes to the border that frames the field, because the entry itself is
            // transparent.
            get { return border != null ? border.BackgroundColor : Colors.Black; }
            set
            {
                if (border != null)
                    border.Background = value;
            }
        }
        /// <summary>
        /// Entry Image Source.
        /// </summary>
        public ImageSource ImageSource
        {
            get { return img != null ? img.Source : null; }
            set
            {
                if (img != null)
                {
                    // Any assignment, even null, grows the image from its 1 by 1 start to 30 by
                    // 30. The placeholder rule is not re-run here, so a field already showing "0"
                    // keeps it.
                    img.HeightRequest = 30;
                    img.WidthRequest = 30;
                    img.Source = value;
                }
            }
        }


        /// <summary>
        /// EntryPassword.
        /// </summary>
        public bool Ispassword
        {
            // Passes straight to the entry, which masks the characters typed when this is true.
            get { return entry.IsPassword; }
            set { entry.IsPassword = value; }
        }
        #endregion
    }


}
