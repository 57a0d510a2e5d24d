using SQLite;

namespace LorraRo;

/// <summary>
/// Fixed settings of the LorraRo app: the file and open flags of the user/app database that
/// AppDatabase.cs's SQL uses (tables UserInfo, AppInfo, Admob), the IP-location services, the
/// AdMob ids used until the server sends the app's own, and the trial period after install.
/// No keys exist for the IP services: their public URLs are called without one.
/// </summary>
public static class LorraRoAppSettings
{
    public const string DatabaseFilename = "LorraRo.db3";

    public const SQLiteOpenFlags Flags = SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create | SQLiteOpenFlags.SharedCache;

    // Answers ip, country_name, region_name, city, zip_code, latitude, longitude (the address is appended).
    public const string IPAPI_IPAddress_API = "https://freegeoip.app/json/";

    public const string IpWhoIs_IPAddress_API = "https://ipwhois.app/json/";

    public const string ExtremeIpLookUp_Location_API = "https://extreme-ip-lookup.com/json/";

    public const string ExtremeIpLookUp_Location_API_Key = "";

    // Called with "?ip=<address>".
    public const string ArcGIS_IPAddress_API = "https://geocode.arcgis.com/arcgis/rest/services/World/GeocodeServer";

    // The key follows directly, then "&ip=<address>&fields=...".
    public const string IP_GEOLOCATION_API = "https://api.ipgeolocation.io/ipgeo?apiKey=";

    public const string IP_GEOLOCATION_Apikey = "";

    // Google's public AdMob test ids.
    public const string ADMOBID = "ca-app-pub-3940256099942544~3347511713";
    public const string ADMOBBANNER1 = "ca-app-pub-3940256099942544/6300978111";
    public const string ADMOBBANNER2 = "ca-app-pub-3940256099942544/6300978111";
    public const string ADMOBInterstitial1 = "ca-app-pub-3940256099942544/1033173712";
    public const string ADMOBInterstitial2 = "ca-app-pub-3940256099942544/1033173712";

    // Days.
    public const int TRIAL_EXPIRATION_PERIOD_AFTER_INSTALL = 30;
}
