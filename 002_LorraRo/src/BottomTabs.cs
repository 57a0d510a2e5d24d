/*
 * Builds a bottom tab bar: a bordered grid whose first column holds a horizontal row of tab
 * buttons and whose second column holds a "more" button. AddTab, SetTabText, SetTabImage, size
 * changes, loading and re-measuring of the row all lead to LayOutTabs, which splits the width
 * evenly among as many tabs as fit at the minimum width and records how many it placed. Tapping
 * the more button opens a popup that moves the remaining tabs into a vertical list and adds a
 * second click handler to each to fade and close it. Those handlers and list items are removed
 * again when the popup closes. Tab taps reach callers through TabClicked along with the tab's
 * index.
 */
using System.Drawing;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Layouts;
using Microsoft.Maui.Media;
using Size = Microsoft.Maui.Graphics.Size;
using Path = System.IO.Path;
using Colors = Microsoft.Maui.Graphics.Colors;
using CommunityToolkit.Maui;
using CommunityToolkit.Maui.Views;
using Point = Microsoft.Maui.Graphics.Point;
using Rect = Microsoft.Maui.Graphics.Rect;


namespace LorraRo;
public class BottomTabs : ContentView
{
    /// <summary>
    /// Tabs in the order added; a tab's position here is the index used by SetTabText, SetTabImage
    /// and TabClicked, and LayOutTabs shows a leading run of this list.
    /// </summary>
    List<LorraRoButton> tabs = new List<LorraRoButton>();
    /// <summary>
    /// Width below which a tab is not shrunk; once the tabs would fall under it, the rest go to the
    /// more menu.
    /// </summary>
    double MintabWidth = 70;
    Grid g = null;
    /// <summary>
    /// Called for a tap on any tab, whether it sits in the bar or in the more menu; while it is
    /// null, taps are not reported.
    /// </summary>
    public Action<LorraRoButton, LorraRoBottomTabsEventArgs> TabClicked = null;
    LorraRoButton morebutton= null;
    /// <summary>
    /// In the overflow branch this can exceed tabs.Count, and then ShowMoreMenu's loop adds no
    /// items.
    /// </summary>
    int CountOfTabsShown = 0;
    StackLayout sl = null;
    LorraRoTheme theme = LorraRoTheme.Blue;
    Border border=new Border()
    {
        BackgroundColor = Colors.White,
        VerticalOptions = LayoutOptions.Fill,
        HorizontalOptions = LayoutOptions.Fill,
    };
    /// <summary>
    /// Keeps ShowMoreMenu from opening a second popup while one is up; both close paths clear it.
    /// </summary>
    bool isMoreSubmenuShown = false;
    // Set while LayOutTabs rebuilds sl, whose own changes raise sl.MeasureInvalidated again.
    bool layingOut = false;
    /// <summary>
    /// The more-menu popup while it is open, otherwise null.
    /// </summary>
    Popup? p = null;
    /// <summary>
    /// Layout runs once here, before any width is known, and again on Loaded, on every size change
    /// and whenever sl is re-measured outside LayOutTabs.
    /// </summary>
    public BottomTabs()
    {
        border.Margin = 0;
        border.Padding = 0;
        border.StrokeThickness = 1;
        g = new Grid()
        {
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions=LayoutOptions.EndAndExpand
        };
        // Column 0 takes the width left after column 1, and column 1 takes the more button's
        // width, which LayOutTabs sets explicitly.
        g.RowDefinitions.Add(new RowDefinition(GridLength.Star));
        g.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
        g.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Auto));
        morebutton = new LorraRoButton(true,50)
        {
            Text = "",
            ButtonOrientationWithImage = LorraRoButtonOrientation.TopImage,
            ImageSource = ImageSource.FromFile(AppGlobal.GetAppInternalDataPath(AppPathType.Icons, "menuvertical2.png")),
            ButtonWidth = 50,
            ButtonHeight = this.BarHeight      
        };
        // ShowMoreMenu's signature matches the button's Clicked delegate, taking an object and a
        // TappedEventArgs.
        morebutton.Clicked += this.ShowMoreMenu;
        sl = new StackLayout()
        {
            Orientation = StackOrientation.Horizontal,
            HorizontalOptions = LayoutOptions.Fill,
            VerticalOptions = LayoutOptions.Fill,
        };
        g.Add(sl, 0, 0);
        g.Add(morebutton, 1, 0);
        VerticalOptions =LayoutOptions.EndAndExpand;
        HorizontalOptions = LayoutOptions.Fill;
        border.Content = g;
        Content = border;
        // This is set after g exists, because both the getter and the setter use it. The "more"
        // button above was created with the earlier value and is resized again in LayOutTabs.
        BarHeight = 60;
        this.SizeChanged += this.OnBarSizeChanged;
        LayOutTabs();
        this.Loaded += (s, e) => { LayOutTabs(); } ;
        sl.MeasureInvalidated += (s, e) => { if (!layingOut) LayOutTabs(); };
    }

   
    /// <summary>
    /// Setting this does not trigger a relayout; the value takes effect at the next LayOutTabs call
    /// and as the starting width of tabs added later.
    /// </summary>
    public double MinimumTabButtonWidth 
    { 
        get => MintabWidth ; 
        set { MintabWidth=value; }
    }

    public double BarHeight
    {
        // Before the grid has been measured its Height is not positive, so the requested height is
        // returned instead.
        get => (g.Height > 0 ? g.Height : g.HeightRequest);
        set
        {
            g.HeightRequest = value;
            g.MaximumHeightRequest= value;
            // Only tabs that already exist are resized here; tabs added later read BarHeight in
            // AddTab.
            foreach (LorraRoButton btn in tabs) btn.ButtonHeight = value;
        }
    }

    public LorraRoTheme TabBarTheme
    {
        get => theme;
        // Each theme gives the border a vertical gradient stroke, light near the top and dark at
        // the bottom, and recolours existing tabs with white backgrounds and the dark colour as
        // text. Tabs added later get the theme through ButtonTheme. A value other than these three
        // only updates the stored field.
        set {
            theme = value;
            if (theme == LorraRoTheme.Blue)
            {
                border.Stroke = new LinearGradientBrush()
                {
                    EndPoint = new Point(0.0, 1),
                    GradientStops = new GradientStopCollection()
                {
                    new GradientStop() { Color = Colors.LightBlue,Offset=0.1f},
                    new GradientStop() { Color = Colors.DarkBlue,Offset=1}
                }
                };
                foreach (LorraRoButton btn in tabs)
                {
                    btn.TextColour= Colors.DarkBlue;
                    btn.BackGroundColour = Colors.White;
                }
            }
            else if (theme == LorraRoTheme.Green)
            {
                border.Stroke = new LinearGradientBrush()
                {
                    EndPoint = new Point(0.0, 1),
                    GradientStops = new GradientStopCollection()
                {
                    new GradientStop() { Color = Colors.LightGreen,Offset=0.1f},
                    new GradientStop() { Color = Colors.DarkGreen,Offset=1}
                }
                };
                foreach (LorraRoButton btn in tabs)
                {
                    btn.TextColour = Colors.DarkGreen;
                    btn.BackGroundColour = Colors.White;
                }
            }
            else if (theme == LorraRoTheme.Red)
            {
                border.Stroke = new LinearGradientBrush()
                {
                    EndPoint = new Point(0.0, 1),
                    GradientStops = new GradientStopCollection()
                {
                    new GradientStop() { Color = Colors.LightPink,Offset=0.1f},
                    new GradientStop() { Color = Colors.Red,Offset=1}
                }
                };
                foreach (LorraRoButton btn in tabs)
                {
                    btn.TextColour = Colors.Red;
                    btn.BackGroundColour = Colors.White;
                }
            }


        }
    }


    public void SetTabText(int TabIndex,string TabText)
    {
        // An index at or past the tab count is ignored.
        if (TabIndex < tabs.Count)
        {
            tabs[TabIndex].Text=TabText;
            LayOutTabs();
        }
    }
    public void SetTabImage(int TabIndex, string SystemIconFileName,AppPathType pt)
    {
        if (TabIndex < tabs.Count)
        {
            // The file name is resolved through AppGlobal against the given path type, the same
            // way AddTab does it.
            tabs[TabIndex].ImageSource=ImageSource.FromFile(AppGlobal.GetAppInternalDataPath(pt,SystemIconFileName));
            LayOutTabs();
        }
    }
    public void AddTab(string ButtonText = "", string SystemIconFileName = "",AppPathType pt=AppPathType.Icons)
    {
        // A failure while creating the button is caught and dropped, and no tab is added.
        try
        {
            // The tab starts at the minimum width; LayOutTabs then gives it its real width.
            var b = new LorraRoButton(true,50)
            {
                Text = ButtonText,
                ButtonOrientationWithImage = LorraRoButtonOrientation.TopImage,
                ImageSource = ImageSource.FromFile(AppGlobal.GetAppInternalDataPath(pt, SystemIconFileName)),
                ButtonTheme = this.TabBarTheme,
                ButtonHeight = this.BarHeight,
                ButtonWidth = this.MinimumTabButtonWidth
            };
            // Read before the Add, so it equals the new tab's position in tabs and is reported as
            // TabIndex on every tap.
            var index=tabs.Count;
            b.DisplayTextWithTopImage = false;      
            // This is the first handler on each tab's Clicked; ShowMoreMenu's cleanup relies on
            // that order when it removes the second entry.
            b.Clicked += (s, e) => {
                if (TabClicked != null)
                    TabClicked(b, new LorraRoBottomTabsEventArgs(b, e) { TabIndex = index });
            };
            tabs.Add(b);
            LayOutTabs();
        }
        catch (Exception) { }
    }
    private void LayOutTabs()
    {
        try
        {
            // Layout touches views, so a call from another thread is sent to the main thread
            // without waiting for it.
            if (MainThread.IsMainThread)
            {
                layingOut = true;
                sl.Children.Clear();
                morebutton.IsVisible = false;
                // While the more button is hidden, its column is narrowed to one unit so the tab
                // row gets almost the full width.
                g.ColumnDefinitions[1].Width = new GridLength(1, GridUnitType.Absolute);
                double wid = 0;
                int CountOfTabsVisible = tabs.Count;
                // Example: with g.Width 400 and 5 tabs, 400/5 = 80 ≥ 70, so all five get width 80
                // and the more button stays hidden. With no tabs and a measured width the quotient
                // is infinite, this branch is taken and nothing is added.
                if (g.Width / tabs.Count() >= MintabWidth)
                {
                    wid = (g.Width) / (tabs.Count());
                }
                else
                {
                    // Example: 8 tabs in a 400-wide view give 50 < 70, so the more button takes 50
                    // and leaves 350. Then 350/70 = 5 tabs of width 70 are shown, and tabs 5 to 7
                    // go to the more menu. This branch measures from the view's own Width rather
                    // than the grid's.
                    morebutton.IsVisible = true;
                    morebutton.ButtonWidth = 50;
                    morebutton.ButtonHeight= this.BarHeight;
                    g.ColumnDefinitions[1].Width = new GridLength(morebutton.ButtonWidth, GridUnitType.Absolute);
                    double w = (this.Width - morebutton.ButtonWidth);
                    CountOfTabsVisible =(int)(w / MintabWidth);
                    wid = (w) / CountOfTabsVisible;
                }
                // ShowMoreMenu starts its overflow list at this index, so it must match the number of
                // tabs placed in sl.
                CountOfTabsShown = CountOfTabsVisible;
                // The bound is the smaller of the computed count and tabs.Count, so no index past
                // the list is read.
                for (int i = 0; i < (CountOfTabsVisible > tabs.Count?tabs.Count:CountOfTabsVisible); i++)
                {
                    var b = tabs[i];
                    // Orientation and size are reset on every pass because ShowMoreMenu switches
                    // moved tabs to LeftImage at width 200.
                    b.ButtonOrientationWithImage = LorraRoButtonOrientation.TopImage;
                    b.ButtonHeight = this.BarHeight;
                    b.ButtonWidth = wid;
                    sl.Children.Add(b);
                    b.buttonContents();
                }
            }
            else
            {
                var r = MainThread.InvokeOnMainThreadAsync(() => { LayOutTabs(); });
            }
        }
        catch (Exception ex)
        {
            // Errors are shown in an alert rather than rethrown.
            AppGlobal.DisplayAlert("", ex.ToString());
        }
        finally { layingOut = false; }

      }


    /// <summary>
    /// Builds a transparent popup the size of the main page that holds a bordered vertical list of
    /// the tabs LayOutTabs left out, and shows it on the main page.
    /// </summary>
    private void ShowMoreMenu(object s, TappedEventArgs e)
    {
        try 
        { 

            if (isMoreSubmenuShown) return;
            isMoreSubmenuShown=true;
            p = new Popup();
            p.Color = Colors.Transparent;
            p.Size = new Size(AppGlobal.AppMainPage.Width, AppGlobal.AppMainPage.Height);
            Border? menu = null;
            var b = new AbsoluteLayout()
            {
                Margin = 0,
                Padding = 0,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Opacity = 1
            };
            StackLayout? slpop = new StackLayout()
            {
                Padding = 5,
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Orientation = StackOrientation.Vertical
            };
            var str = CountOfTabsShown;
                // Each tab from CountOfTabsShown on is moved into the vertical list, and the tabs
                // before it stay in sl.
                for (int i = str; i < tabs.Count;i++)
                {
                    var bt = tabs[i];
                    // This handler is added after AddTab's, so a tap first raises TabClicked and
                    // then fades the menu to 0.1 opacity and closes the popup.
                    bt.Clicked += async(s, e) => {
                        var r = MainThread.InvokeOnMainThreadAsync(async () => 
                        {
                            try
                            {
                                // menu is assigned after this loop, but the lambda captures the
                                // variable, so at tap time it refers to the built border.
                                if (menu != null) 
                                { 
                                    await menu.FadeTo(0.1, 400);
                                    await Task.Delay(450);
                                }
                                if (p != null)
                                {
                                    p.Close(new object());
                                    isMoreSubmenuShown=false; 
                                    // Each item loses the handler added above and is detached from
                                    // slpop, so the tab can be placed in sl again and a later menu
                                    // does not leave two close handlers on it.
                                    while (slpop.Children.Count>0)
                                    {
                                        LorraRoButton? pt=(LorraRoButton?)slpop.Children[0];
                                        // Entry 1 of the invocation list is the handler
                                        // ShowMoreMenu added, given that AddTab's handler is entry
                                        // 0.
                                        pt.Clicked-=pt.Clicked.GetInvocationList().ToList()[1] as Action<object,TappedEventArgs>;
                                        slpop.Children.RemoveAt(0);
                                    }
                                    slpop?.Clear();
                                    p = null; 
                                }
                            }
                            catch (Exception ex)
                            {
                                AppGlobal.DisplayAlert("More menu item clicked Error", ex.ToString());
                            }
                        });
                    };
                    bt.ButtonOrientationWithImage = LorraRoButtonOrientation.LeftImage;
                    bt.HorizontalOptions=LayoutOptions.StartAndExpand;                
                    bt.ButtonWidth = 200;
                    try
                    {
                        slpop.Children.Add(bt);
                    }
                    catch (Exception ex)
                    {
                        AppGlobal.DisplayAlert("More sub menu addition error", ex.ToString());
                    }
                    
                }
            menu = new Border()
            {
                StrokeThickness = 2,
                Stroke = new SolidColorBrush(Colors.Black),
                Padding = 2,
                Margin = 5,
                BackgroundColor = Colors.White,
                VerticalOptions = LayoutOptions.EndAndExpand,
                HorizontalOptions=LayoutOptions.EndAndExpand
            };
            menu.Content = slpop;
            b.Add(menu);
            b.VerticalOptions=LayoutOptions.EndAndExpand;
            b.HorizontalOptions= LayoutOptions.EndAndExpand;
            p.Content = b;
            // Closing by tapping outside the menu skips the item handler, so the same cleanup runs
            // here as well. p is cleared so that OnBarSizeChanged does not try to close it again.
            p.Closed += (sender, e) =>
            {
                isMoreSubmenuShown = false;
                // Whichever of this and the item handler runs second finds slpop empty and removes
                // nothing.
                while (slpop.Children.Count > 0)
                {
                    LorraRoButton? pt = (LorraRoButton?)slpop.Children[0];
                    pt.Clicked -= pt.Clicked.GetInvocationList().ToList()[1] as Action<object, TappedEventArgs>;
                    slpop.Children.RemoveAt(0);
                }
                slpop?.Clear();
                p = null;

            };
            try
            {
                // ShowPopupAsync is started without awaiting; off the main thread it is dispatched
                // there first.
                if (MainThread.IsMainThread)
                {
                    AppGlobal.AppMainPage.ShowPopupAsync(p);
                }
                
                else
                {
                    var r = MainThread.InvokeOnMainThreadAsync(() =>
                    {
                        AppGlobal.AppMainPage.ShowPopupAsync(p);
                    });
                }
            }
            catch (Exception ex)
            {
                AppGlobal.DisplayAlert("Show more sub menu error!", ex.ToString());
            }
        }
        catch (Exception ex)
        {
            AppGlobal.DisplayAlert("Error!", ex.ToString());
        }
    }
    /// <summary>
    /// A size change alters how many tabs fit, so an open more menu is closed first, and its Closed
    /// handler returns the items. An error while closing is ignored so the relayout still runs.
    /// </summary>
    private void OnBarSizeChanged(object s, EventArgs? e)
    {
        try
        {
            if (p != null)
            {
                p.Close(new object());
            }
        }
        catch
        {
       
        }
        LayOutTabs();
    }
}
