/*
 * Holds app-wide state and helpers as one static class. Enum codes become server and website URLs,
 * user location and language live in fields, and there are platform and device checks, app data
 * paths, connectivity and display queries, and a password getter. The country and language setters
 * encrypt with GetPassword and then write through AppDatabase, so a key must be loadable for those
 * writes to use a real key. Several methods just forward to other methods of this partial class,
 * passing their arguments on. The static constructor empties the TEMP folder before the class is
 * first used.
 */
using System;
using System.IO;
using System.Net;
using SQLite;
using Microsoft.Maui.Devices;
using System.Security;
using System.Security.Cryptography;
using System.Xml.Serialization;
using System.Runtime.InteropServices;
using Microsoft.Maui.Storage;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Accessibility;
using Newtonsoft.Json;
using System.Net.NetworkInformation;
using System.Net.Http;
using CommunityToolkit.Maui.Core.Extensions;
using System.Text;
using System.Net.Sockets;
using System.Net.Http.Json;
using System.Net.Http.Headers;
using System.Text.Json;
using System.Drawing;
using System.IO.Compression;
using System.Security.Policy;
using System.Security.AccessControl;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Maui.Controls.PlatformConfiguration;
using Microsoft.Maui.Graphics.Platform;
using Microsoft.Maui.Devices.Sensors;
using CommunityToolkit.Maui.Views;
using Microsoft.Maui.Controls.Platform;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Hosting;
using Microsoft.Maui;
using Font = Microsoft.Maui.Graphics.Font;
using System.Net.Mail;
using System.Net.Security;

namespace LorraRo
{
    public static partial class AppGlobal
    {
        public static string smallprocessingfile = "s1aa7e6101e1c1ca48725.pss";
        public static string ProductLogoFileName = "";
        public static string CompanyLogoFileName = "sa97e623512327cc95b.pss";
        internal static ServiceServers ActiveServiceServerCode = ServiceServers.services_lorraro_com;
        internal static LorraRoWebSite ActiveWebSiteCode = LorraRoWebSite.lorraro_com;
        /// <summary>
        /// GetProductID picks one of these four by platform. MacCatalyst shares the macOS ID and
        /// UWP shares the WinUI ID, so all four start empty and are returned as they are until set.
        /// </summary>
        public static string ProductID_Android = "";
        public static string ProductID_iOS = "";
        public static string ProductID_WinUI = "";
        public static string ProductID_macOS = "";
        internal static string AppStoreURL = "";
        /// <summary>
        /// The user location fields are exposed read-only through the GetUserCountryName,
        /// GetUserCityName and GetUserRegionName properties.
        /// </summary>
        internal static string UserCountryName = "";
        internal static string UserCityName = "";
        internal static string UserRegionName = "";
        /// <summary>
        /// UserSelectedCountryName writes the country field and also saves it to the database. The
        /// city field has no setter here that persists it.
        /// </summary>
        internal static string AppSelectedCountryName = "";
        internal static string AppSelectedCityName = "";
        internal static string Userlanguage = "";
        /// <summary>
        /// Starts as an empty ContentPage, so ApplicationMainPage never returns null before a real
        /// page is assigned.
        /// </summary>
        public static Page AppMainPage = new ContentPage();
        public static event NewBackGroundImage BackgroundImageChanged;
        /// <summary>
        /// Both service interfaces are assigned from outside. If DeviceServices is still null,
        /// GetDeviceID returns an empty string instead of throwing.
        /// </summary>
        public static IGraphicsServices GraphicsServices;
        public static IDeviceServices DeviceServices;
        /// <summary>
        /// Cached key. It stays null until retrivePassword loads it through LoadKeyFile. When it
        /// holds the text "-1", GetPassword treats that as no usable password.
        /// </summary>
        private static SecureString spassword;
        private static InitialisationStatus ini_status = InitialisationStatus.None;
        public static Page ApplicationMainPage
        {
            get
            {
                return AppMainPage;
            }
            set
            {
                AppMainPage = value;
            }
        }
        /// <summary>
        /// Settings for the page background. An opacity of 1 means fully opaque.
        /// </summary>
        internal static string PageBackGroundPortraitImageFileName = "";
        internal static string PageBackGroundLandscapeImageFileName = "";
        internal static double PageBackGroundImageOpacity = 1;
        internal static bool IsBackImageChanged = false;
        /// <summary>
        /// Both ad flags start off and can only be read from outside, through
        /// LorraRoAdvertisementStatus and GoogleAdvertisementStatus.
        /// </summary>
        internal static bool LorraRoADEnabled = false;
        internal static bool GoogleADEnabled = false;
        public static bool LorraRoAdvertisementStatus
        {
            get
            {
                return LorraRoADEnabled;
            }
        }
        public static bool GoogleAdvertisementStatus
        {
            get
            {
                return GoogleADEnabled;
            }
        }
        public static string GetUserCountryName
        {
            get
            {
                return UserCountryName;
            }
        }
        public static string GetUserCityName
        {
            get
            {
                return UserCityName;
            }
        }
        public static string GetUserRegionName
        {
            get
            {
                return UserRegionName;
            }
        }
        public static string UserSelectedCountryName
        {
            get
            {
                return AppSelectedCountryName;
            }
            set
            {
                // The in-memory value is updated first. It is saved only when non-empty, so
                // setting null or "" clears memory but leaves the last saved country in the
                // database.
                AppSelectedCountryName = value;
                if (!string.IsNullOrEmpty(value))
                {
                    AppDatabase db = new AppDatabase();
                    // Encrypts with whatever GetPassword returns, including the "-1" marker when
                    // no key could be loaded. A new AppDatabase is made on each set, and its
                    // return value is not checked.
                    string encryptedtext = TextEncryption.Encrypt(value, GetPassword);
                    var result2 = db.UpdateSettingsWithCountry(encryptedtext);
                }
            }
        }
        public static string UserSelectedLanguage
        {
            get
            {
                return Userlanguage;
            }
            set
            {
                // Same pattern as the country setter: memory is always updated, and only a
                // non-empty language is encrypted and saved.
                Userlanguage = value;
                if (!string.IsNullOrEmpty(value))
                {
                    AppDatabase db = new AppDatabase();
                    string encryptedtext = TextEncryption.Encrypt(value, GetPassword);
                    // The value returned by UpdateAppLanguageAsync is kept in a local and not used
                    // further, so this setter returns without waiting on it.
                    var result2 = db.UpdateAppLanguageAsync(encryptedtext);
                }
            }
        }
        /// <summary>
        /// Tested in order against DeviceInfo.Platform. Any platform not listed, such as Tizen or
        /// tvOS, gets an empty string.
        /// </summary>
        public static string GetProductID()
        {
            if (DeviceInfo.Platform == DevicePlatform.Android)
            {
                return ProductID_Android;
            }
            else if (DeviceInfo.Platform == DevicePlatform.WinUI)
            {
                return ProductID_WinUI;
            }
            else if (DeviceInfo.Platform == DevicePlatform.iOS)
            {
                return ProductID_iOS;
            }
            else if (DeviceInfo.Platform == DevicePlatform.macOS)
            {
                return ProductID_macOS;
            }
            else if (DeviceInfo.Platform == DevicePlatform.MacCatalyst)
            {
                return ProductID_macOS;
            }
            else if (DeviceInfo.Platform == DevicePlatform.UWP)
            {
                return ProductID_WinUI;
            }
            else
            {
                return "";
            }
        }
        public static void CloseApp()
        {
            // Quit must run on the UI thread. From a worker thread the call is dispatched and the
            // method returns at once, without waiting for the app to close.
            if (MainThread.IsMainThread)
            {
                Application.Current.Quit();
                return;
            }
            else
            {
                MainThread.InvokeOnMainThreadAsync(() =>
                {
                    Application.Current.Quit();
                });
                return;
            }
        }
        public static string GetDeviceID()
        {
            if (DeviceServices != null)
            {
                return DeviceServices.GetDeviceID();
            }
            else
            {
                return "";
            }
        }
        public static string GetActiveServiceServerURL
        {
            get
            {
                return "https://" + ActiveServiceServerCode.ToString().Replace("_", ".") + "/";
            }
        }
        public static string GetActiveWebSiteURL
        {
            get
            {
                return "https://www." + ActiveWebSiteCode.ToString().Replace("_", ".");
            }
        }
        public static string GetEmailAddress(LorraRoEmailTypes type = LorraRoEmailTypes.support)
        {
            return type.ToString() + "@" + GetActiveWebSiteURL.ToString().Substring(GetActiveWebSiteURL.ToString().IndexOf(".") + 1);
        }
        /// <summary>
        /// Maps each path type to a fixed subfolder of AppDataDirectory. Cache uses CacheDirectory
        /// instead, and any other value uses the root. An empty filename returns the folder itself.
        /// No folders are created here, so callers must create them before writing.
        /// </summary>
        public static string GetAppInternalDataPath(AppPathType pathtype = AppPathType.DefaultRoot, string filename = "")
        {
            if (pathtype == AppPathType.System)
            {
                return Path.Combine(FileSystem.AppDataDirectory, "System", filename);
            }
            else if (pathtype == AppPathType.Data)
            {
                return Path.Combine(FileSystem.AppDataDirectory, "Data", filename);
            }
            else if (pathtype == AppPathType.Icons)
            {
                return Path.Combine(FileSystem.AppDataDirectory, "System", "Icons", filename);
            }
            else if (pathtype == AppPathType.Messages)
            {
                return Path.Combine(FileSystem.AppDataDirectory, "Messages", filename);
            }
            else if (pathtype == AppPathType.TEMP)
            {
                return Path.Combine(FileSystem.AppDataDirectory, "TEMP", filename);
            }
            else if (pathtype == AppPathType.Editor)
            {
                return Path.Combine(FileSystem.AppDataDirectory, "System", "EDITOR", filename);
            }
            else if (pathtype == AppPathType.Flags)
            {
                return Path.Combine(FileSystem.AppDataDirectory, "System", "Flags", filename);
            }
            else if (pathtype == AppPathType.Cache)
            {
                return Path.Combine(FileSystem.CacheDirectory, filename);
            }
            else
            {
                return Path.Combine(FileSystem.AppDataDirectory, filename);
            }
        }
        /// <summary>
        /// Gives the same result as GetAppInternalDataPath(AppPathType.Icons, iconfilename).
        /// GetAppFlagsPath likewise matches the Flags type.
        /// </summary>
        public static string GetAppIconPath(string iconfilename)
        {
            return Path.Combine(FileSystem.AppDataDirectory, "System", "Icons", iconfilename);
        }
        public static string GetAppFlagsPath(string flagfilename)
        {
            return Path.Combine(FileSystem.AppDataDirectory, "System", "Flags", flagfilename);
        }
        public static bool IsInternetAvailable
        {
            get
            {
                NetworkAccess accessType = Connectivity.Current.NetworkAccess;
                // Only full Internet access counts. ConstrainedInternet, Local and None all return
                // false.
                if (Connectivity.Current.NetworkAccess == NetworkAccess.Internet)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }
        public static bool IsWiFiConnected
        {
            get
            {
                try
                {
                    // True whenever a WiFi profile is active, even if that network has no
                    // internet. Any exception from the connectivity API is treated as not
                    // connected.
                    if (Connectivity.Current.ConnectionProfiles.Contains(ConnectionProfile.WiFi))
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                catch
                {
                    return false;
                }
            }
        }
        public static int ScreenDisplayWidth
        {
            get
            {
                // MainDisplayInfo sizes are physical pixels. The cast truncates, so 1080.7 becomes
                // 1080. Divide by ScreenDisplayDensity to get device-independent units.
                return (int)DeviceDisplay.MainDisplayInfo.Width;
            }
        }
        public static int ScreenDisplayHeight
        {
            get
            {
                return (int)DeviceDisplay.MainDisplayInfo.Height;
            }
        }
        public static DisplayOrientation ScreenDisplayOrientation
        {
            get
            {
                return DeviceDisplay.MainDisplayInfo.Orientation;
            }
        }
        public static DisplayRotation ScreenDisplayRotation
        {
            get
            {
                return DeviceDisplay.MainDisplayInfo.Rotation;
            }
        }
        public static double ScreenDisplayDensity
        {
            get
            {
                return DeviceDisplay.MainDisplayInfo.Density;
            }
        }
        /// <summary>
        /// Runs on the thread pool. It returns false when nothing is cached and LoadKeyFile fails;
        /// otherwise it returns true once a key is present.
        /// </summary>
        private static Task<bool> retrivePassword()
        {
            return Task.Run(() =>
            {
                // Nothing loaded yet: the key file is read as InitialiseLorraRo reads it; without
                // it there is no usable password.
                if (spassword == null && !LoadKeyFile())
                {
                    return false;
                }
                SecureString secureprevpassword = spassword;
                string result = secureprevpassword.GetString();
                if (result == "-1" && secureprevpassword == null)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            });
        }
        /// <summary>
        /// Callers must check for the "-1" marker, which means no key, before using the value as an
        /// encryption password. Otherwise the unsecured key is returned with a fixed suffix
        /// appended, so a stored "abc" comes back as "abc" followed by that suffix.
        /// </summary>
        public static string GetPassword
        {
            get
            {
                // When no password has been loaded, retrivePassword reads the key file on a worker
                // thread and the result is awaited synchronously with .Result, which blocks the
                // calling thread until that task finishes.
                if (spassword == null)
                {
                    if (retrivePassword().Result)
                    {
                        string result = spassword.GetString();
                        if (result == "-1")
                        {
                            return "-1";
                        }
                        else
                        {
                            return (spassword.Unsecure()) + "PASSWORD_SUFFIX_PLACEHOLDER";
                        }
                    }
                    else
                    {
                        return "-1";
                    }
                }
                else
                {
                    // With the key already cached, no task is started and the value is built
                    // straight from spassword.
                    string result = spassword.GetString();
                    if (result == "-1")
                    {
                        return "-1";
                    }
                    else
                    {
                        return (spassword.Unsecure()) + "PASSWORD_SUFFIX_PLACEHOLDER";
                    }
                }
            }
        }
        public static string GetInternalIPAddress()
        {
            string localIP = "";
            IPAddress[] addresses = Dns.GetHostAddresses(Dns.GetHostName());

            for (int i = 0; i < addresses.Length; i++)
            {
                IPAddress ipaddress = addresses[i];
                if (ipaddress.AddressFamily == AddressFamily.InterNetwork)
                {
                    localIP = ipaddress.ToString();
                }
            }

            return localIP;
        }
        /// <summary>
        /// WinUI and UWP both map to Windows, and MacCatalyst maps to macOS. Anything unmatched is
        /// UnKnown.
        /// </summary>
        public static UserOS GetUserOS
        {
            get
            {
                if (DeviceInfo.Platform == DevicePlatform.Android)
                {
                    return UserOS.Android;
                }
                else if (DeviceInfo.Platform == DevicePlatform.iOS)
                {
                    return UserOS.IOS;
                }
                else if (DeviceInfo.Platform == DevicePlatform.macOS)
                {
                    return UserOS.macOS;
                }
                else if (DeviceInfo.Platform == DevicePlatform.watchOS)
                {
                    return UserOS.watchOS;
                }
                else if (DeviceInfo.Platform == DevicePlatform.Tizen)
                {
                    return UserOS.Tizen;
                }
                else if (DeviceInfo.Platform == DevicePlatform.WinUI)
                {
                    return UserOS.Windows;
                }
                else if (DeviceInfo.Platform == DevicePlatform.UWP)
                {
                    return UserOS.Windows;
                }
                else if (DeviceInfo.Platform == DevicePlatform.MacCatalyst)
                {
                    return UserOS.macOS;
                }
                else if (DeviceInfo.Platform == DevicePlatform.tvOS)
                {
                    return UserOS.tvOS;
                }
                else
                {
                    return UserOS.UnKnown;
                }
            }
        }
        /// <summary>
        /// The checks run in order, and for each platform the first matching idiom wins. WinUI
        /// falls back to plain Windows (20) when no idiom matches. Android or iOS with an unmatched
        /// idiom, and every other platform, fall through to OtherDevice (24).
        /// </summary>
        public static int GetUserDeviceAccessMedium()
        {
            // Default is Unkown

            if (DeviceInfo.Platform == DevicePlatform.Android)
            {
                if (DeviceInfo.Idiom == DeviceIdiom.Phone)
                {
                    // 3
                    // Its Android Phone
                    return (int)UserAccessingMedium.AndroidPhone;
                }
            }

            if (DeviceInfo.Platform == DevicePlatform.Android)
            {
                if (DeviceInfo.Idiom == DeviceIdiom.Watch)
                {
                    // 10
                    // Its Android Watch
                    return (int)UserAccessingMedium.AndroidWatch;
                }
            }

            if (DeviceInfo.Platform == DevicePlatform.Android)
            {
                if (DeviceInfo.Idiom == DeviceIdiom.TV)
                {
                    // 13
                    // Its Android TV, not sure whether it is supported or not
                    return (int)UserAccessingMedium.AndroidTV;
                }
            }

            if (DeviceInfo.Platform == DevicePlatform.Android)
            {
                if (DeviceInfo.Idiom == DeviceIdiom.Tablet)
                {
                    // 7
                    // Its Android Tablet
                    return (int)UserAccessingMedium.AndroidTablet;
                }
            }

            if (DeviceInfo.Platform == DevicePlatform.iOS)
            {
                if (DeviceInfo.Idiom == DeviceIdiom.Phone)
                {
                    // 4
                    // Its iOS Phone
                    return (int)UserAccessingMedium.iPhonePhone;
                }
            }

            if (DeviceInfo.Platform == DevicePlatform.iOS)
            {
                if (DeviceInfo.Idiom == DeviceIdiom.Watch)
                {
                    // 11
                    // Its iOS Watch
                    return (int)UserAccessingMedium.AppleWatch;
                }
            }

            if (DeviceInfo.Platform == DevicePlatform.iOS)
            {
                if (DeviceInfo.Idiom == DeviceIdiom.TV)
                {
                    // 14
                    // Its iOS TV , not sure supported or not
                    return (int)UserAccessingMedium.AppleTV;
                }
            }

            if (DeviceInfo.Platform == DevicePlatform.iOS)
            {
                if (DeviceInfo.Idiom == DeviceIdiom.Tablet)
                {
                    // 8
                    // Its iOS iPAD
                    return (int)UserAccessingMedium.AppleiPad;
                }
            }

            if (DeviceInfo.Platform == DevicePlatform.WinUI)
            {
                if (DeviceInfo.Idiom == DeviceIdiom.Phone)
                {
                    // 5
                    // Its Window Phone
                    return (int)UserAccessingMedium.WindowsPhone;
                }
            }

            if (DeviceInfo.Platform == DevicePlatform.WinUI)
            {
                if (DeviceInfo.Idiom == DeviceIdiom.Watch)
                {
                    // 12
                    // Its Window Watch
                    return (int)UserAccessingMedium.WindowsWatch;
                }
            }

            if (DeviceInfo.Platform == DevicePlatform.WinUI)
            {
                if (DeviceInfo.Idiom == DeviceIdiom.TV)
                {
                    // 15
                    // Its Windows TV
                    return (int)UserAccessingMedium.WindowsTV;
                }
            }

            if (DeviceInfo.Platform == DevicePlatform.WinUI)
            {
                if (DeviceInfo.Idiom == DeviceIdiom.Tablet)
                {
                    // 9
                    // Its Windows Tablet
                    return (int)UserAccessingMedium.WindowsTablet;
                }
            }

            if (DeviceInfo.Platform == DevicePlatform.WinUI)
            {
                // 20
                // Its Windows
                return (int)UserAccessingMedium.DeskTopLaptop;
            }

            // Only DevicePlatform.macOS reaches this branch. MacCatalyst is a separate platform
            // value and ends as OtherDevice, whereas GetUserOS reports it as macOS.
            if (DeviceInfo.Platform == DevicePlatform.macOS)
            {
                // Its macOS
                return (int)UserAccessingMedium.macOS;
            }

            return (int)UserAccessingMedium.OtherDevice;
        }
        /// <summary>
        /// Typed wrapper that casts the integer code from GetUserDeviceAccessMedium back to the
        /// enum.
        /// </summary>
        public static UserAccessingMedium GetUserDeviceType()
        {
            return (UserAccessingMedium)GetUserDeviceAccessMedium();
        }
        /// <summary>
        /// Each date and time part is written in hex with no padding or separators, and
        /// DateTime.Now is read anew for each part. For example, hour 14 gives "e", minute 7 gives
        /// "7" and millisecond 255 gives "ff". Two calls within the same millisecond yield the same
        /// string.
        /// </summary>
        public static string GetUniqueID()
        {
            return ("" + DateTime.Now.Day.ToString("x") + DateTime.Now.Month.ToString("x") + DateTime.Now.Year.ToString("x") + DateTime.Now.Hour.ToString("x") + DateTime.Now.Minute.ToString("x") + DateTime.Now.Second.ToString("x") + DateTime.Now.Millisecond.ToString("x")).Replace(" ", "");
        }
        /// <summary>
        /// Forwards to UpdateInstanceAsync and returns its integer status unchanged.
        /// </summary>
        public async static Task<int> CommunicateWithServer()
        {
            return await UpdateInstanceAsync();
        }
        /// <summary>
        /// Deletes the folder recursively and recreates it, so on success it exists and is empty. A
        /// missing folder is simply created. Any exception returns false, and a failed delete can
        /// leave the folder partly emptied or absent.
        /// </summary>
        public static bool DeleteAllFolderContents(string DirectoryPath)
        {
            try
            {
                if (Directory.Exists(DirectoryPath))
                {
                    Directory.Delete(DirectoryPath, true);
                    Directory.CreateDirectory(DirectoryPath);
                }
                else
                {
                    DirectoryInfo directoryInfo = Directory.CreateDirectory(DirectoryPath);
                }
                return true;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Downloads the archive from the service server into clientPath and unpacks it there.
        /// </summary>
        internal async static Task<int> DownloadAndExtractSystemFiles(string serverFileName, string clientPath)
        {
            // The callee takes clientPath first, so the two arguments are swapped here. It uses
            // that method's defaults for force download and server switching.
            return await DownloadClientFolderFromServiceServerAsync(clientPath, serverFileName);
        }
        public async static Task<int> DownloadSystemFile(string serverFileName, string clientPath, bool AutoChangeServerIfRequired = true, bool forceDownload = false)
        {
            // Passes both flags through. AutoChangeServerIfRequired defaults to true and
            // forceDownload to false.
            return await DownloadClientFolderFromServiceServerAsync(clientPath, serverFileName, forceDownload, AutoChangeServerIfRequired);
        }
        public async static Task<List<string>> UploadProfileImage(string UploadableFileNameWithPath, bool AutoChangeServerIfRequired = true)
        {
            // Forwards to the shared uploader, which returns a list of strings.
            return await UploadFileToServiceServerAsync(UploadableFileNameWithPath, AutoChangeServerIfRequired);
        }
        /// <summary>
        /// A new XmlSerializer is built on each call. The type must be XML-serializable, which
        /// means public with a parameterless constructor, and o must be an instance of that type.
        /// </summary>
        public static string SerialiseObject(Object o, System.Type type)
        {
            XmlSerializer serializer = new XmlSerializer(type);
            using (StringWriter textWriter = new StringWriter())
            {
                serializer.Serialize(textWriter, o);
                return textWriter.ToString();
            }
        }
        /// <summary>
        /// Reverses SerialiseObject for the same type. The caller casts the returned object, and
        /// malformed XML throws from Deserialize.
        /// </summary>
        public static Object DeserializeToObject(string SerialiseObject, System.Type type)
        {
            XmlSerializer serializer = new XmlSerializer(type);
            using (StringReader textReader = new StringReader(SerialiseObject))
            {
                return serializer.Deserialize(textReader);
            }
        }
        public async static Task<LorraRoPopUp> DisplayAlertWithButtons(string Title, View content, LorraRoTheme theme = LorraRoTheme.Blue, LorraRoButton button1 = null, LorraRoButton button2 = null, LorraRoButton button3 = null)
        {
            // The popup is returned at once, so callers get it while it is still open.
            return await ShowPopup(button1, button2, button3, content, Title, theme);
        }
        /// <summary>
        /// With YesNoTheme, only empty first and second labels are filled with "Yes" and "No".
        /// Labels the caller set are kept, and the third button is never defaulted.
        /// </summary>
        public async static Task<LorraRoPopUp> DisplayAlert(string Title, View content, LorraRoTheme theme = LorraRoTheme.Blue, string Button1text = "", string Button1_Image = "", string Button2text = "", string Button2_Image = "", string Button3text = "", string Button3_Image = "", bool YesNoTheme = false, Action<int> UserAction = null, bool AutoCloseOnButtonAction = true)
        {
            if (YesNoTheme)
            {
                if (Button1text == "")
                {
                    Button1text = "Yes";
                }
                if (Button2text == "")
                {
                    Button2text = "No";
                }
            }

            // Only buttons with text are built; UserAction receives 0, 1 or 2 for the first, second
            // or third button.
            return await DisplayAlert(Title, content, theme, Button1text, Button2text, Button3text, UserAction, AutoCloseOnButtonAction, YesNoTheme, Button1_Image, Button2_Image, Button3_Image);
        }
        /// <summary>
        /// Runs once, before the class is first used. It empties or creates the TEMP folder. Its
        /// boolean result is ignored, so a failure here goes unnoticed and initialisation
        /// continues.
        /// </summary>
        static AppGlobal()
        {
            bool result1 = AppGlobal.DeleteAllFolderContents(AppGlobal.GetAppInternalDataPath(AppPathType.TEMP, ""));

        }
    }
}
