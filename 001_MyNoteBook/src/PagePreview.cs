using LorraRo;
using MyNoteBook.Models;
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Threading.Tasks;
using CommunityToolkit.Maui.Views;
using CommunityToolkit.Maui.Core.Extensions;
using System.ComponentModel;
using Microsoft.Maui.ApplicationModel.DataTransfer;
#if ANDROID
using Android.Content;
using Microsoft.Maui.Controls.PlatformConfiguration.AndroidSpecific;
#endif

namespace MyNoteBook
{
    public class PagePreview : LorraRoPage
    {
        string _pageid = "";
        public PagePreview(string pageId = "")
        {
            _pageid = pageId;
            base.TitleText = "Page ReadOnly Mode";
            base.Title = "Page ReadOnly Mode";

            Grid g = new Grid { Margin = 0, Padding = 0, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.StartAndExpand };
            g.AddColumnDefinition(new ColumnDefinition { Width = GridLength.Star });
            g.AddRowDefinition(new RowDefinition { Height = GridLength.Star });
            g.AddRowDefinition(new RowDefinition { Height = GridLength.Auto });

            StackLayout sc = new StackLayout() { Margin = 0, Padding = 0, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.StartAndExpand };

            Label pagetitle = new Label()
            {
                Padding = new Thickness(0, 10, 0, 3),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontSize = 25,
                FontAttributes = FontAttributes.Bold
            };
            HybridWebView wv = new HybridWebView()
            {
                Margin = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand
            };

            sc.Children.Add(pagetitle);
            sc.Children.Add(new Label() { BackgroundColor = Colors.Black, Margin = new Thickness(0, 5), HeightRequest = 2, HorizontalOptions = LayoutOptions.FillAndExpand });
            sc.Children.Add(wv);

            Frame fr = new Frame()
            {
                Margin = 5,
                Padding = 5,
                CornerRadius = 10,
                BorderColor = Colors.Blue,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                Content = sc
            };
            g.Add(fr, 0, 0);

            ScrollView f = new ScrollView
            {
                Content = g,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand
            };
            this.SetPageContent(f);
            _ = Task.Run(async () =>
            {
                await Task.Delay(500);
                NoteBookPage page = await MyGlobal.MyDatabase.GetNoteBookPage(_pageid);
                await MainThread.InvokeOnMainThreadAsync(() =>
                {
                    pagetitle.Text = TextEncryption.Decrypt(page.PageTitle, AppGlobal.GetPassword);
                    wv.Source = new HtmlWebViewSource()
                    {
                        Html = "<html><head></head><body><div style='margin:0px;padding :0px;'>" + ConvertHTML(TextEncryption.Decrypt(page.PageContents, AppGlobal.GetPassword)) + "</div></body></html>"
                    };
                });
                try
                {
                    LorraRoAdvertisement ads = null;
                    if (AppGlobal.ScreenDisplayHeight > AppGlobal.ScreenDisplayWidth)
                    {
                        if (AppGlobal.ScreenDisplayWidth / AppGlobal.ScreenDisplayDensity > 400)
                            ads = new LorraRoAdvertisement(AdDisplayType.Vertical, FixedHeight: 400);  //if the device maximum supported resolution is greater than 400 px, we do not need to exceed 400
                        else
                            ads = new LorraRoAdvertisement(AdDisplayType.Vertical);  // if not it will be automatcally adjusted to your device screen.
                    }
                    else
                        ads = new LorraRoAdvertisement(AdDisplayType.Horizontal); //for horisontal display
                    MainThread.InvokeOnMainThreadAsync(() =>
                    {
                        if (AppGlobal.LorraRoAdvertisementStatus)
                        {
                            var contpanel = new StackLayout
                            {
                                Padding = 20,
                                VerticalOptions = LayoutOptions.StartAndExpand,
                                HorizontalOptions = LayoutOptions.CenterAndExpand,
                                BackgroundColor = Colors.Transparent
                            };
                            contpanel.Children.Add(ads.GetControl());
                            g.Add(contpanel, 0, 1);
                            ads.SetAdvertisementTypes(AdProductType.MoviesOrMusic, AdProductType.FireTVStick, AdProductType.Games, AdProductType.Mobile);
                            ads.RetrieveAndDisplayAd();
                        }
                    });
                }
                catch { }
            });
            LorraRoButton btnEdit = new LorraRoButton(true, 40)
            {
                BackGroundColour = Colors.Transparent,
                ImageSource = ImageSource.FromFile(AppGlobal.GetAppIconPath("edit.png"))
            };
            btnEdit.Clicked += async (s, e) =>
            {
                await MainThread.InvokeOnMainThreadAsync(async () =>
                {
                    await Shell.Current.Navigation.PushAsync(new PageEditor(_pageid), true);
                    Navigation.RemovePage(this);
                });
            };

            this.AddTitlebarIconButton(btnEdit);
            base.AddBottomTab("Edit", "edit.png", AppPathType.Icons);
            base.AddBottomTab("Share", "share.png", AppPathType.Icons);
            base.AddBottomTab("Export", "export.png", AppPathType.Icons);
            base.AddBottomTab("back", "back.png", AppPathType.Icons);
            base.GetTabsControl.TabClicked += async (s, e) =>
            {
                if (e.TabIndex == 0)
                {
                    await Task.Delay(500);
                    await MainThread.InvokeOnMainThreadAsync(async () =>
                    {
                        await Shell.Current.Navigation.PushAsync(new PageEditor(_pageid), true);
                        Navigation.RemovePage(this);
                    });
                }
                else if (e.TabIndex == 1)
                {
                    await Task.Delay(500);
                    await MainThread.InvokeOnMainThreadAsync(async () =>
                    {
                        NoteBookPage page = await MyGlobal.MyDatabase.GetNoteBookPage(_pageid);
                        string data = "<h1>" + TextEncryption.Decrypt(page.PageTitle, AppGlobal.GetPassword) + "</h1>";
                        data += "<hr/>";
                        data += ConvertHTML(TextEncryption.Decrypt(page.PageContents, AppGlobal.GetPassword));
                        string path = AppGlobal.GetAppInternalDataPath(AppPathType.Cache);
                        // Characters a file name cannot hold become '_', so the file stays in the cache folder.
                        path = Path.Combine(path, string.Join("_", TextEncryption.Decrypt(page.PageTitle, AppGlobal.GetPassword).Split(Path.GetInvalidFileNameChars())) + ".html");

                        var myBytes = Encoding.UTF8.GetBytes(data);
                        using (var mySourceStream = new FileStream(path,
                        FileMode.Create, FileAccess.Write, FileShare.Read))
                        {
                            await mySourceStream.WriteAsync(myBytes, 0, myBytes.Length);
                            await mySourceStream.FlushAsync();
                        }
                        ShareFileRequest shareRequest = new ShareFileRequest { Title = TextEncryption.Decrypt(page.PageTitle, AppGlobal.GetPassword) };
                        var shareItem = new ShareFile(path);
                        shareRequest.File = shareItem;
                        await Share.RequestAsync(shareRequest);
                    });
                }
                else if (e.TabIndex == 2)
                {
                    await Task.Delay(500);

                    AppGlobal.DisplayAlert("Export Page", new Label() { Text = "Do you want this page to be exported into your Documents folder?", Padding = 10, FontSize = 18 }, LorraRoTheme.Blue, "Yes", "ok.png", "No", "cancel.png", "", "", true, async (casevalue) =>
                    {
                        if (casevalue == (int)PopupResponseType.Yes)
                        {
                            try
                            {
                                if (DeviceInfo.Platform == DevicePlatform.Android)
                                {
                                    var writeStatus = await Permissions.CheckStatusAsync<Permissions.StorageWrite>();
                                    if (writeStatus != PermissionStatus.Granted)
                                        writeStatus = await Permissions.RequestAsync<Permissions.StorageWrite>();
                                    if (writeStatus != PermissionStatus.Granted)
                                        return;
                                }
                                NoteBookPage page = await MyGlobal.MyDatabase.GetNoteBookPage(_pageid);
                                string data = "<h1>" + TextEncryption.Decrypt(page.PageTitle, AppGlobal.GetPassword) + "</h1>";
                                data += "<hr/>";
                                data += ConvertHTML(TextEncryption.Decrypt(page.PageContents, AppGlobal.GetPassword));
                                string path = "";
#if ANDROID
                    path = Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDocuments).AbsolutePath;
#endif
                                path = Path.Combine(path, string.Join("_", TextEncryption.Decrypt(page.PageTitle, AppGlobal.GetPassword).Split(Path.GetInvalidFileNameChars())) + ".html");
                                var myBytes = Encoding.UTF8.GetBytes(data);
                                using (var mySourceStream = new FileStream(path,
                                FileMode.Create, FileAccess.Write, FileShare.None))
                                {
                                    await mySourceStream.WriteAsync(myBytes, 0, myBytes.Length);
                                    await mySourceStream.FlushAsync();
                                }

                                AppGlobal.DisplayAlert("Page Export", "The page is successfully exported in your Document folder.\nPath : " + path, "Ok", "ok.png", AppPathType.Icons, LorraRoTheme.Blue);
                            }
                            catch
                            {
                                AppGlobal.DisplayAlert("Error occurred!", "Export failed due to an error.", "Ok", "", AppPathType.Icons, LorraRoTheme.Blue);
                            }
                        }
                    }, true);
                }
                else if (e.TabIndex == 3)
                {
                    await Task.Delay(500);
                    await MainThread.InvokeOnMainThreadAsync(async () =>
                    {
                        Navigation.RemovePage(this);
                    });
                }
            };
        }
        private string ConvertHTML(string text)
        {
            if (text.IndexOf("<") != -1)
                return text;
            else
                return text.Replace(Environment.NewLine, "<br />").Replace("\r", "<br />").Replace("\n", "<br />");
        }
    }
#if ANDROID
    [Android.App.Activity(Theme = "@style/Maui.SplashTheme", MainLauncher = true, ConfigurationChanges = Android.Content.PM.ConfigChanges.ScreenSize | Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.UiMode | Android.Content.PM.ConfigChanges.ScreenLayout | Android.Content.PM.ConfigChanges.SmallestScreenSize | Android.Content.PM.ConfigChanges.Density)]
    public class MainActivity : MauiAppCompatActivity
    {
        protected override void OnCreate(Android.OS.Bundle savedInstanceState)
        {

            Plugin.Fingerprint.CrossFingerprint.SetCurrentActivityResolver(() => { return this; });
            base.OnCreate(savedInstanceState);
            //Control position of typing caret while setting focus to the page
            Microsoft.Maui.Controls.Application.Current.On<PlatformConfiguration.Android>()
                .UseWindowSoftInputModeAdjust(WindowSoftInputModeAdjust.Resize);
        }
    }
    public class PostNotifications : Microsoft.Maui.ApplicationModel.Permissions.BasePlatformPermission
    {
        public override (string androidPermission, bool isRuntime)[] RequiredPermissions => new List<(string androidPermission, bool isRuntime)>
        {
        (global::Android.Manifest.Permission.PostNotifications, true)
        }.ToArray();
    }
    [Android.App.Application]
    public class MainApplication : MauiApplication
    {
        public MainApplication(IntPtr handle, global::Android.Runtime.JniHandleOwnership ownership)
            : base(handle, ownership)
        {
        }

        protected override MauiApp CreateMauiApp() => MauiProgram.CreateMauiApp();
    }
#endif
}
