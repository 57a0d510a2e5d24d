/*
 * Builds a content page that places a background image, a content area and optional bottom tabs in
 * one full-size layout, and installs a custom title bar as the Shell title view. The constructor
 * builds the title bar; SetPageContent must run before any tab member, because tabs are placed in
 * the content grid it creates. The background image comes from a path given by the caller, or else
 * from a portrait or landscape file picked by screen shape, and it is reloaded on size changes, on
 * appearing and on a static change event. ShowProcessing and StopProcessing share the busy flag,
 * so a late show step on the main thread follows whichever call came last.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.ApplicationModel;
using System.Threading.Tasks;
using System.Xml.Linq;
using Microsoft.Maui.Layouts;
using Microsoft.Maui.Platform;
using System.Linq;
using System.ComponentModel.DataAnnotations;

namespace LorraRo
{
    public class LorraRoPage : ContentPage
	{
        /// <summary>
        /// Replaced by every SetPageContent call, so opacity and source set earlier stay with the
        /// old image.
        /// </summary>
        Image backimage;
        /// <summary>
        /// Created hidden by the constructor only when the gif is already on disk; otherwise
        /// ShowProcessing creates it on first use.
        /// </summary>
        Image busyIndicator;
        Grid titlebarGrid = null;
        StackLayout titlebuttons = null;
        Grid contentgrid;
        /// <summary>
        /// Holds the last non-empty path given to SetBackgroundImage; once set, the portrait and
        /// landscape defaults are no longer used.
        /// </summary>
        string userpath = "";
        /// <summary>
        /// Read by the show and toggle steps queued on the main thread, so StopProcessing can
        /// cancel a show that has not yet run.
        /// </summary>
        bool busy = false;

        public LorraRoPage()
		{
            // Create the title bar incase it is needed
            titlebarGrid = new Grid();
            // Column 0 stretches for the title or a custom view, and column 1 sizes to the icon
            // buttons.
            titlebarGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            titlebarGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            titlebarGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            titlebarGrid.Add(titlebuttons = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            }, 1, 0);
            // The gif name is derived from the processing file name by swapping the extension, so
            // the same path expression is used here and in ShowProcessing.
            if (File.Exists(AppGlobal.GetAppInternalDataPath(AppPathType.System, AppGlobal.smallprocessingfile.Replace(".pss", ".gif"))))
            {
                busyIndicator = new Image()
                {
                    Source = ImageSource.FromFile(AppGlobal.GetAppInternalDataPath(AppPathType.System, AppGlobal.smallprocessingfile.Replace(".pss", ".gif"))),
                    IsVisible = false,
                    HeightRequest = 30,
                    WidthRequest = 30
                };
                titlebuttons.Children.Add(busyIndicator);
            }

            // Default title is the app name
            titletext = new Label
            {
                Text = AppInfo.Current.Name,
                FontSize = 20,
                FontFamily = "ARIAL",
                TextColor = Colors.White,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                LineBreakMode = LineBreakMode.NoWrap
            };
            titlebarGrid.Add(titletext, 0, 0);
            Title = AppInfo.Current.Name;

            // The static event refreshes this page's background until the page disappears;
            // OnAppearing takes it up again.
            AppGlobal.BackgroundImageChanged += OnBackImageChanged;
        }//        public LorraRoPage()
        Label titletext;
        BottomTabs tabs = null;
        /// <summary>
        /// Lazily creates the tabs in row 1 of the content grid; it throws if SetPageContent has
        /// not run yet, because contentgrid is still null.
        /// </summary>
        public BottomTabs GetTabsControl
        {
            get
            {
                if (tabs != null) return tabs;
                tabs = new BottomTabs();
                contentgrid.Add(tabs, 0, 1);
                return tabs;
            }
        }
        public void AddTitleBarView(View view)
        {
            if (titletext != null)
            {
                // After removal, titletext is null, so TitleText reads as empty and ignores
                // writes.
                var res = titlebarGrid.Remove(titletext);
                titletext = null;
            }
            // Every call adds another view to cell 0,0, so several custom views overlap.
            titlebarGrid.Add(view, 0, 0);
        }
        /// <summary>
        /// Buttons are added after the busy indicator when it already exists, and a null button is
        /// ignored.
        /// </summary>
        public void AddTitlebarIconButton(LorraRoButton button)
        {
            if (titlebarGrid != null)
            {
                if (button != null)
                    titlebuttons.Children.Add(button);
            }
        }
        public string TitleText
        {
            get
            {
                if (titletext != null)
                    return titletext.Text;
                return "";
            }
            set
            {
                if (titletext != null)
                    titletext.Text = value;
            }
        }
        /// <summary>
        /// Creates the tabs on demand in the same way as GetTabsControl before setting the width.
        /// </summary>
        public void SetMinimumWidth_BottomTab(int width)
        {
            if (tabs == null)
            {
                tabs = new BottomTabs();
                contentgrid.Add(tabs, 0, 1);
                tabs.MinimumTabButtonWidth = width;
            }
            else
            {
                tabs.MinimumTabButtonWidth = width;
            }
        }
        /// <summary>
        /// Any exception is swallowed, including the one thrown when contentgrid is still null, so
        /// a tab can silently fail to appear.
        /// </summary>
        public void AddBottomTab(string TabText, string SystemIconFileName = "", AppPathType pt = AppPathType.Icons)
        {
            try
            {
                if (tabs == null)
                {
                    tabs = new BottomTabs();
                    contentgrid.Add(tabs, 0, 1);
                    tabs.AddTab(TabText, SystemIconFileName, pt);
                }
                else tabs.AddTab(TabText, SystemIconFileName, pt);
            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// Throws if no tab has been created yet, because tabs is still null.
        /// </summary>
        public void SetTabText(int TabIndex, string TabText)
        {
            tabs.SetTabText(TabIndex, TabText);
        }
        public void SetTabImage(int TabIndex, string SystemIconFileName, AppPathType pt)
        {
            tabs.SetTabImage(TabIndex, SystemIconFileName, pt);
        }
 

        string[] requestmessage;

        /// <summary>
        /// What the page is asked to show; Initialize shows its first item.
        /// </summary>
        public void RequestMessage(string[] message)
        {
            requestmessage = message;
        }

        public bool HasNoBackButton
        {
            // The getter reads only the NavigationPage setting, while the setter changes both the
            // NavigationPage and the Shell back button.
            get => !NavigationPage.GetHasBackButton(this);
            set
            {
                NavigationPage.SetHasBackButton(this, !value);
                Shell.SetBackButtonBehavior(this, new BackButtonBehavior { IsVisible = !value });
            }
        }

        /// <summary>
        /// Shows the requested item: a web address in a web view, anything else as text.
        /// </summary>
        public async Task Initialize()
        {
            // A null or empty request array gives an empty string. The method has no await, so it
            // completes synchronously.
            string request = requestmessage?.FirstOrDefault() ?? "";
            SetPageContent(AppGlobal.IsLinkLegit(request) ? new WebView { Source = request } : new Label { Text = request, Margin = 10, FontSize = 18 });
        }

        public void SetPageContent(View v)
        {
            // Background image and content grid both get proportional bounds of 0,0,1,1, so each
            // fills the page; the image is added first and so draws beneath.
            var mainlayout = new AbsoluteLayout { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand };
            backimage = new Image { BackgroundColor = Color.FromRgb(250, 255, 255), Aspect = Aspect.AspectFill };

            contentgrid = new Grid()
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                BackgroundColor = Colors.Transparent
            };
            // Row 0 takes the given view and the remaining height; row 1 sizes to the bottom tabs,
            // if they are added.
            contentgrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            contentgrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            contentgrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            contentgrid.Add(v, 0, 0);
            mainlayout.Children.Add(backimage);
            mainlayout.Children.Add(contentgrid);
            AbsoluteLayout.SetLayoutBounds(backimage, new Rect(0, 0, 1d, 1d));
            AbsoluteLayout.SetLayoutFlags(backimage, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(contentgrid, new Rect(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(contentgrid, AbsoluteLayoutFlags.All);

            Content = mainlayout;

            // Loads the stored user path, or the default file, into the new image just created.
            SetBackgroundImage("");
        }
        public void ShowProcessing()
        {
            busy = true;
            // The work runs off the UI thread so the download and the delays do not block it; each
            // Wait blocks only this worker until its main-thread step ends.
            Task.Factory.StartNew(async () =>
            {
                // The gif is downloaded only when no indicator exists and the file is missing.
                if (busyIndicator == null)
                {
                    if (!File.Exists(AppGlobal.GetAppInternalDataPath(AppPathType.System, AppGlobal.smallprocessingfile.Replace(".pss", ".gif"))))
                    {
                        var res = await AppGlobal.DownloadSystemFile (AppGlobal.smallprocessingfile, AppGlobal.GetAppInternalDataPath(AppPathType.System, AppGlobal.smallprocessingfile.Replace(".pss", ".gif")));
                    }
                }
                // This call is not awaited, so the following delays run alongside it; the 200 ms
                // wait inside means the show step can finish after the toggles below, or after a
                // StopProcessing, so each step shows only while busy is still set.
                var addres = MainThread.InvokeOnMainThreadAsync( async () =>
                {
                    try
                    {
                        if (busyIndicator == null)
                        {
                            // Unlike the constructor's indicator, this one starts visible and
                            // stays visible for the 200 ms delay before busy decides its
                            // visibility.
                            busyIndicator = new Image()
                            {
                                Source = ImageSource.FromFile(AppGlobal.GetAppInternalDataPath(AppPathType.System, AppGlobal.smallprocessingfile.Replace(".pss", ".gif"))),
                                VerticalOptions = LayoutOptions.CenterAndExpand,
                                HeightRequest = 30,
                                WidthRequest = 30,
                           };
                            titlebuttons.Children.Add(busyIndicator);
                        }
                        await Task.Delay(200);
                        busyIndicator.IsVisible = busy;
                        busyIndicator.IsAnimationPlaying = busy;

                    }
                    catch
                    {

                    }
                    return true;
                });
                await Task.Delay(100);
                // Turning the animation on, off and on again at 100 ms steps forces the gif to
                // restart playing. If busyIndicator is still null here, the main thread call throws
                // and the exception stays inside the unobserved task.
                MainThread.InvokeOnMainThreadAsync(() =>
                {
                    busyIndicator.IsAnimationPlaying = busy;
                }).Wait();
                await Task.Delay(100);
                MainThread.InvokeOnMainThreadAsync(() =>
                {
                    busyIndicator.IsAnimationPlaying = false;
                }).Wait();
                await Task.Delay(100);
                MainThread.InvokeOnMainThreadAsync(() =>
                {
                    busyIndicator.IsAnimationPlaying = busy;
                }).Wait();
            });
        }
        public void StopProcessing()
        {
            // Cleared first so show steps still queued find busy false and hide the indicator.
            busy = false;
            // With no indicator yet there is nothing to hide; a pending ShowProcessing step will
            // still read busy as false.
            if (busyIndicator == null) return;
            try
            {
                if (MainThread.IsMainThread)
                {
                    busyIndicator.IsAnimationPlaying = false;
                    busyIndicator.IsVisible = false;
                    return;
                }
                else MainThread.InvokeOnMainThreadAsync(() =>
                {
                    // Called again on the main thread, this takes the first branch and hides the
                    // indicator there.
                    StopProcessing();
                });
            }
            catch
            {

            }
        }
        private void OnBackImageChanged()
        {
            SetBackgroundImage("");
        }
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // A new size can change the screen shape, so the portrait or landscape default is
            // picked again.
            SetBackgroundImage("");
        }
        /// <summary>
        /// Sets the title grid as the Shell title view from any thread, queuing the change on the
        /// main thread when needed.
        /// </summary>
        public void DefaultTitleBar()
        {
            if (MainThread.IsMainThread)
            {
                if (titlebarGrid != null)
                {
                    Shell.SetTitleView(this, titlebarGrid);
                }
            }
            else
            {
                MainThread.InvokeOnMainThreadAsync(() =>
                {
                    if (titlebarGrid != null)
                    {
                        Shell.SetTitleView(this, titlebarGrid);
                    }
                });
            }
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (MainThread.IsMainThread)
            {
                SetBackgroundImage("");
                if (titlebarGrid != null)
                {
                    Shell.SetTitleView(this, titlebarGrid);
                }
            }
            else
            {
                MainThread.InvokeOnMainThreadAsync(() =>
                {
                    SetBackgroundImage("");
                    if (titlebarGrid != null)
                    {
                        Shell.SetTitleView(this, titlebarGrid);
                    }
                });
            }
            // The page that appears last becomes the app-wide main page.
            AppGlobal.ApplicationMainPage = this;
            // Taken up again once (the constructor's is removed first); OnDisappearing lets go of
            // the static event, so it keeps no page that has gone alive.
            AppGlobal.BackgroundImageChanged -= OnBackImageChanged;
            AppGlobal.BackgroundImageChanged += OnBackImageChanged;
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Drops the static subscription first so a hidden page is not refreshed, then removes
            // its title view.
            AppGlobal.BackgroundImageChanged -= OnBackImageChanged;
            if (MainThread.IsMainThread)
            {
                if (titlebarGrid != null)
                {
                    Shell.SetTitleView(this, null);
                }
            }
            else
            {
                MainThread.InvokeOnMainThreadAsync(() =>
                {
                    if (titlebarGrid != null)
                    {
                        Shell.SetTitleView(this, null);
                    }
                });
            }
        }
        public void SetBackgroundImageOpacity(double Opacity)
        {
            if (backimage != null)
            {
                // Only the current image gets the opacity; a later SetPageContent makes a new
                // image with default opacity.
                Microsoft.Maui.Controls.Device.BeginInvokeOnMainThread(() =>
                {
                    backimage.Opacity = Opacity;
                });
            }
        }
        /// <summary>
        /// Exceptions thrown inside this async void method are not returned to the caller.
        /// </summary>
        public async void SetBackgroundImage(string path = "")
        {
            // A non-empty path is remembered; an empty one falls back to the remembered path.
            if (!string.IsNullOrEmpty(path)) userpath = path;
            else if (!string.IsNullOrEmpty(userpath)) path = userpath;
            if (string.IsNullOrEmpty(path))
            {
                // Defaults apply only when both file names are set. Width below height picks
                // portrait, so for example 1080 by 1920 is portrait, while a square screen gets
                // landscape.
                if (!string.IsNullOrEmpty(AppGlobal.PageBackGroundPortraitImageFileName))
                    if (!string.IsNullOrEmpty(AppGlobal.PageBackGroundLandscapeImageFileName))
                        path = (float)AppGlobal.ScreenDisplayWidth < (float)AppGlobal.ScreenDisplayHeight ? AppGlobal.GetAppInternalDataPath(AppPathType.System,AppGlobal.PageBackGroundPortraitImageFileName) : AppGlobal.GetAppInternalDataPath(AppPathType.System, AppGlobal.PageBackGroundLandscapeImageFileName);
            }
            if (!string.IsNullOrEmpty(path))
            {
                if (MainThread.IsMainThread)
                {
                    // A missing file or a null image leaves the current source unchanged.
                    if (File.Exists(path))
                    {
                        if (backimage != null)
                        {
                            backimage.Source = ImageSource.FromFile(path);
                        }
                    }
                }
                else
                {
                    // Off the UI thread, the file check and the source change both run on the main
                    // thread, and the method waits for them.
                    await MainThread.InvokeOnMainThreadAsync(() =>
                    {
                        if (File.Exists(path))
                        {
                            if (backimage != null)
                            {
                                backimage.Source = ImageSource.FromFile(path);
                            }
                        }
                    });
                }
            }
        }
    }
}
