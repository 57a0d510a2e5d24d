namespace LorraRo;

/// <summary>
/// The app-wide values AppDatabase.cs keeps in memory. The user's country, region and city are
/// AppGlobal's (filled at start-up from APPSETTINGS and read by the pages), so an IP lookup
/// updates them there.
/// </summary>
public static class LorraRoApp
{
    public static string Appname => AppInfo.Current.Name;

    // The build number, as AppGlobal.GetStartUpStatus compares it.
    public static int VersionCode => Convert.ToInt32(AppInfo.Current.BuildString);

    // The date that stands in when none is stored, as in the APPSETTINGS readers.
    public static readonly DateTime ApplicationDeafaultMinDate = new DateTime(2001, 1, 1);

    public static string PublicIPAddress = "";

    public static string UserCountryName { get => AppGlobal.UserCountryName; set => AppGlobal.UserCountryName = value; }
    public static string UserRegionName { get => AppGlobal.UserRegionName; set => AppGlobal.UserRegionName = value; }
    public static string UserCityName { get => AppGlobal.UserCityName; set => AppGlobal.UserCityName = value; }
    public static string UserZipCode = "";
    public static double UserLatitude;
    public static double UserLongitude;
    public static double GPSLatitude;
    public static double GPSLongitude;

    public static string UserEmailAddress = "";
    public static string UserPhoneNumber = "";

    public static string GoogleAdMobID = LorraRoAppSettings.ADMOBID;
    public static string ADMOBBANNER1 = LorraRoAppSettings.ADMOBBANNER1;
    public static string ADMOBBANNER2 = LorraRoAppSettings.ADMOBBANNER2;
    public static string ADMOBInterstitial1 = LorraRoAppSettings.ADMOBInterstitial1;
    public static string ADMOBInterstitial2 = LorraRoAppSettings.ADMOBInterstitial2;
}
