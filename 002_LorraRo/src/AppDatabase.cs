/*
 * Stores and reads the app's single-user settings in a local SQLite file, and fills in the user's
 * location from the device GPS and a chain of IP geolocation web services. Each UserInfo, AppInfo
 * or Admob read or write first calls OpenLorraRoDataBaseAsync, which opens a new connection and
 * makes sure the three tables and their keyed rows exist, so the getters find a row once the open
 * succeeds. Each IP lookup sends one GET, walks the JSON properties, copies what it finds into
 * static LorraRoApp fields and, when a country came back, saves it through the Save* helpers.
 * Those helpers also write to a separate APPSETTINGS table. UpdateLocationAddress runs the lookups
 * in turn until one of them returns something other than -1.
 */
using System;
using System.Threading.Tasks;
using System.Data;
using System.Transactions;
using System.Linq;
using System.Net.Http;
using SQLite;
using System.Text;
using Microsoft.Maui.Controls;
using Newtonsoft.Json;
using System.IO;
using System.Net;
using Android.Webkit;
using Microsoft.Maui.ApplicationModel;
using static System.Net.Mime.MediaTypeNames;


namespace LorraRo;

public partial class AppDatabase 
{

	#region IP Retrieval WEB API 

	/// <summary>
	/// PLEASE DO NOT DELETE THIS API BLOCK !!!!!  start block api 
	/// </summary>
	/// GET Location Information from Different WEB API begin here



	public async Task<int> UpdateLocationAddress(string ipaddress = "")
	{

		// The result stays -1 until an IP lookup succeeds, and it ends as the return value of the
		// last service that was tried.
		int retval = -1;
		// Only the IP lookups below set this flag. A GPS fix doesn't set it, so the first IP
		// service is called on every run.
		bool locationfound = false;
		double longitude = 0;
		double latitude = 0;

    // Get the current location of the user
    Android.Locations.LocationManager locationManager = (Android.Locations.LocationManager)Android.App.Application.Context.GetSystemService(Android.Content.Context.LocationService);
    // GetLastKnownLocation returns the GPS provider's cached fix without starting a new one, and
    // returns null when there is none. In that case latitude and longitude stay 0 and the log line
    // below prints "0, 0".
    Android.Locations.Location location = locationManager.GetLastKnownLocation(Android.Locations.LocationManager.GpsProvider);

		if (location != null)
		{
      Console.WriteLine("Current Latitude: " + location.Latitude + ", Longitude: " + location.Longitude);

			latitude = location.Latitude; 
			longitude = location.Longitude; 

      // SaveGPSLocation is not awaited. The GPS columns are written while the IP lookups start,
      // and the row count it returns is dropped.
      SaveGPSLocation(latitude, longitude);
    }

    Console.WriteLine("Device Latitude, longitude = " + latitude.ToString() + ", " + longitude.ToString());

		if (locationfound == false)
		{		
    // The services are tried in a fixed order: ExtremeIpLookUp, IpWhoIs, IpLocate, IpGeoLocation,
    // IpLocate again, then IPAPI. For example, if ExtremeIpLookUp returns -1 and IpWhoIs returns
    // 0, locationfound becomes true, every later block is skipped and the method returns 0.
    retval = await UpdateUserLocationFromExtremeIpLookUp(ipaddress);
		  if (retval != -1)
		  {
		      locationfound = true;
		  }
		} 

    // This block runs only when the previous service returned -1, and the same ipaddress is passed
    // on unchanged.
    if (locationfound == false)
    {
		retval = await UpdateUserLocationFromIpWhoIs(ipaddress);
		  if (retval != -1)
          {
              locationfound = true;
          }
      }

    if (locationfound == false)
		{
      retval = await UpdateUserLocationFromIpLocate(ipaddress);
			if (retval != -1)
			{
                locationfound = true;
            }
		}

		if (locationfound == false)
        {
            // IpGeoLocation turns an empty ipaddress into its own placeholder text. The other
            // services receive the empty string as given.
            retval = await UpdateUserLocationFromIpGeoLocation(ipaddress);
            if (retval != -1)
            {
                locationfound = true;
            }
        }

   if (locationfound == false)
   {

    // IpLocate is called a second time with the same address when the geolocation service has also
    // returned -1.
    retval = await UpdateUserLocationFromIpLocate(ipaddress);
    if (retval != -1)
    {
                 locationfound = true;
    }
    }

    if (locationfound == false)
		{
			// IPAPI is the last attempt. Its result, -1 or 0, is what the caller gets if every
			// earlier service returned -1.
			retval = await UpdateUserLocationFromIPAPI(ipaddress);
			if (retval != -1)
			{
                locationfound = true;
            }
		}

		// The method returns -1 only when all six lookup calls returned -1. Any other value means
		// one of them parsed at least one known field.
		return retval;
	}


    #region Fetch Location Information using API
    /// This is only to display - but cannot be trusted as it fetches the information based on IP address and 
    public async Task<int> UpdateUserLocationFromIPAPI(string ipaddress = "")
	{

		// The method returns 0 when the response held at least one of the location keys below, and
		// -1 when the request failed, the body could not be parsed, or none of those keys
		// appeared.
		int retval = -1;
		string strcountryname = "";
		string strregionname = "";
		string strcityname = "";
		string strzipcode = "";
		double longitude = 0;
		double latitude = 0;

		// An empty value stays empty and any other value passes through, so the URL is the
		// configured base followed by whatever address the caller gave.
		ipaddress = (ipaddress == "" ? "" : ipaddress);

		string msg = "";

		string WebResponse = "";

        // The address is appended directly to the configured base with no separator, so the base
        // setting must already end where the address belongs.
        string strPublicIP = LorraRoAppSettings.IPAPI_IPAddress_API + ipaddress;


		bool ResponseReceived = false;

        { 

            // The handler and the client are both disposed when this using block ends, so each
            // lookup builds and releases its own connection.
            HttpMessageHandler handler = Platform.CreateRestHttpsHandler();
            using (handler)
            using (HttpClient client = new HttpClient(handler))
            {
                // This is a 120-second limit. When it runs out, HttpClient throws a
                // TaskCanceledException, which the OperationCanceledException handler below
                // catches.
                TimeSpan ts = new TimeSpan(0, 0, 120);
                client.Timeout = ts;
                // This header asks for JSON. The parser below needs a JSON object body, whatever
                // header the service honours.
                client.DefaultRequestHeaders.Add("Accept", "application/json");
                client.DefaultRequestHeaders.ExpectContinue = false;

                try
                {
                    // GetAsync doesn't throw on an error status such as 404 or 429, so an error
                    // body is still read and parsed. Because of ConfigureAwait(false), the code
                    // after this await can continue on a thread-pool thread.
                    var response = await client.GetAsync(strPublicIP).ConfigureAwait(false);

                    var responseString = response.Content.ReadAsStringAsync();

                    WebResponse = (await responseString).ToString();

                    // This flag is the only gate for parsing. It is set only after the whole body
                    // has been read as text.
                    ResponseReceived = true;
                }
                catch (HttpRequestException ex)
                {
                    msg = ex.Message + Environment.NewLine + " Server URL = " + strPublicIP;

                    Console.WriteLine("xx ERROR IN Web Request HttpRequestException xx: " + msg);
                    // The snack bar call is not awaited. The method carries on to return -1
                    // without waiting for the message to close.
                    AlertOps.ShowSnackBarAsync("ERROR IN Web Request HttpRequestException : " + msg, "Close", 8000);
                }
                catch (OperationCanceledException ex)
                {
                    msg = ex.Message + Environment.NewLine +
                                  " Server URL = " + strPublicIP;
                    Console.WriteLine("xx ERROR IN Web Request OperationCanceledException xx: " + msg);
                    AlertOps.ShowSnackBarAsync("ERROR IN Web Request OperationCanceledException : " + msg, "Close", 8000);
                }
                catch (Exception ex)
                {
                    msg = ex.Message + Environment.NewLine +
                        " Server URL = " + strPublicIP;
                    Console.WriteLine("xx ERROR IN Making Web Request xx: " + msg);
                    // Failures that are neither HTTP nor timeout errors show an alert, and the
                    // method waits for it to be dismissed before returning.
                    await AlertOps.ShowAlertAsync(LorraRoApp.Appname ,"ERROR IN Making Web Request " + msg, "OK");
                }
            }

        }
        if (ResponseReceived == true)
		{ 
            try
			{
			  // With no target type, DeserializeObject yields a JObject for an object body.
			  // Enumerating it through dynamic gives its properties, each with a Name and a Value.
			  dynamic plt = JsonConvert.DeserializeObject(WebResponse);

                Console.WriteLine("IPAPI : " + WebResponse);

                // Keys not matched below are ignored. A key's value overwrites whatever an earlier
                // match stored in the same local.
                foreach (var item in plt)
                {

                    // The "ip" key updates LorraRoApp.PublicIPAddress but doesn't set retval. A
                    // body holding only "ip" still returns -1.
                    if (item.Name == "ip")
                    {
                        string IPAddressFromTheAPI = item.Value.ToString();
                        LorraRoApp.PublicIPAddress = IPAddressFromTheAPI;
                    }
                    else if (item.Name == "country_name")
                    {
                        strcountryname = item.Value.ToString();
                        // Any single recognised field sets retval to 0. A body with only "city"
                        // returns 0 with an empty country.
                        retval = 0;

                    }
                    else if (item.Name == "region_name")
                    {
                        strregionname = item.Value.ToString();
                        retval = 0;
                    }
                    else if (item.Name == "city")
                    {
                        strcityname = item.Value.ToString();
                        retval = 0;
                    }
                    else if (item.Name == "zip_code")
                    {
                        strzipcode = item.Value.ToString();
                        retval = 0;
                    }
                    else if (item.Name == "longitude")
                    {
                       double longval = 0;

                    // TryParse stores 0 when the text doesn't parse, so an unreadable value gives
                    // a coordinate of 0 that still counts as found.
                    double.TryParse(item.Value.ToString(), out longval);

                        longitude = longval;
                        retval = 0;
                    }
                    else if (item.Name == "latitude")
                    {
                        double longval = 0;
                        double.TryParse(item.Value.ToString(), out longval);

                        latitude = longval;
                        retval = 0;
                    }
                    
                }
            }
            catch (Exception ex)
            {
                // A body that isn't JSON, or that has an unexpected shape, lands here. retval
                // keeps whatever a field matched before the exception.
                Console.WriteLine("Error : UpdateUserLocationFromIPAPI() : " + ex.Message);
                await AlertOps.ShowAlertAsync(LorraRoApp.Appname, "ERROR IN UpdateUserLocationFromIPAPI() " + ex.Message, "OK");
            } 
        }
        // The static LorraRoApp fields are replaced whenever any field matched. Fields that
        // weren't in the response overwrite the previous values with "" and 0.
        if (retval != -1)
        {
            LorraRoApp.UserCountryName = strcountryname;
            LorraRoApp.UserRegionName = strregionname;
            LorraRoApp.UserCityName = strcityname;
            LorraRoApp.UserZipCode = strzipcode;

            LorraRoApp.UserLongitude = longitude;
            LorraRoApp.UserLatitude = latitude;

            Console.WriteLine("Latitude, Longitude = " + latitude.ToString() + ", " + longitude.ToString());

            // Values are written to the database only when a country came back. For example, a
            // response with city and coordinates but no country updates the in-memory fields and
            // returns 0, yet saves nothing.
            if (strcountryname != "")
            {
                // Each Save call opens its own connection and also updates APPSETTINGS where that
                // applies. These calls run one after another, in the order shown.
                await this.SaveUserRegionName(strregionname);
                await this.SaveUserCityName(strcityname);
                await this.SaveUserCountryName(strcountryname);
                await this.SaveUserZipCode(strzipcode);

                await this.SaveUserLongitude(longitude);
                await this.SaveUserLatitude(latitude);
            }
        }
		else
		{
			retval = -1;
		}
		return retval;
	}

    /// <summary>
    /// This lookup follows the same pattern as the IPAPI lookup, but reads the keys "country",
    /// "region", "city", "postal", "longitude" and "latitude". It returns 0 when any of them is
    /// found and -1 otherwise.
    /// </summary>
    public async Task<int> UpdateUserLocationFromIpWhoIs(string ipaddress = "")
    {

		  int retval = -1;
		  string strcountryname = "";
		  string strregionname = "";
		  string strcityname = "";
		  string strzipcode = "";
		  double longitude = 0;
		  double latitude = 0;

		string msg = "";

		string WebResponse = "";

        ipaddress = (ipaddress == "" ? "" : ipaddress);

		// The address is appended straight after the configured base, so an empty address leaves
		// the URL as the bare base setting.
		string strPublicIP = LorraRoAppSettings.IpWhoIs_IPAddress_API + ipaddress;

		bool ResponseReceived = false;
		{ 

		HttpMessageHandler handler = Platform.CreateRestHttpsHandler();
		using (handler)
		using (HttpClient client = new HttpClient(handler))
		{
			TimeSpan ts = new TimeSpan(0, 0, 120);
			client.Timeout = ts;
			client.DefaultRequestHeaders.Add("Accept", "application/json");
			client.DefaultRequestHeaders.ExpectContinue = false;

			try
			{
				// A non-success status code doesn't throw here. The body of an error reply goes on
				// to the parser, and it yields 0 only if it contains one of the keys below.
				var response = await client.GetAsync(strPublicIP).ConfigureAwait(false);

				var responseString = response.Content.ReadAsStringAsync();

				WebResponse = (await responseString).ToString();

				ResponseReceived = true;
			}
			catch (HttpRequestException ex)
			{
				msg = ex.Message + Environment.NewLine + " Server URL = " + strPublicIP;

				Console.WriteLine("xx ERROR IN Web Request HttpRequestException xx: " + msg);
				AlertOps.ShowSnackBarAsync("ERROR IN Web Request HttpRequestException : " + msg, "Close", 8000);
			}
			catch (OperationCanceledException ex)
			{
				msg = ex.Message + Environment.NewLine +
							  " Server URL = " + strPublicIP;
				Console.WriteLine("xx ERROR IN Web Request OperationCanceledException xx: " + msg);
				AlertOps.ShowSnackBarAsync("ERROR IN Web Request OperationCanceledException : " + msg, "Close", 8000);
			}
			catch (Exception ex)
			{
				msg = ex.Message + Environment.NewLine +
					" Server URL = " + strPublicIP;
				Console.WriteLine("xx ERROR IN Making Web Request xx: " + msg);
                await AlertOps.ShowAlertAsync(LorraRoApp.Appname, "ERROR IN Making Web Request " + msg, "OK");
            }
			}

		}
		if (ResponseReceived == true)
		{ 
			try
			{
			  dynamic plt = JsonConvert.DeserializeObject(WebResponse);

              // The raw response is written to the console before parsing, so a body that fails to
              // parse can still be seen in the log.
              Console.WriteLine("IPWHOIS : " + WebResponse);

              foreach (var item in plt)
				{

					if (item.Name == "country")
					{
						strcountryname = item.Value.ToString();
						retval = 0;

					}
					else if (item.Name == "region")
					{
						strregionname = item.Value.ToString();
						retval = 0;
					}
					else if (item.Name == "city")
					{
						strcityname = item.Value.ToString();
						retval = 0;
					}
					else if (item.Name == "postal")
					{
						// This service's "postal" key fills the same zip code field that other
						// services fill from "zip_code" or "zipcode".
						strzipcode = item.Value.ToString();
						retval = 0;
					}
					else if (item.Name == "longitude")
					{
					   double longval = 0;

					double.TryParse(item.Value.ToString(), out longval);

						longitude = longval;
						retval = 0;
					}
					else if (item.Name == "latitude")
					{
						double longval = 0;
						double.TryParse(item.Value.ToString(), out longval);

						latitude = longval;
						retval = 0;
					}
					
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine("Error : UpdateUserLocationFromIpWhoIs() : " + ex.Message);
				await AlertOps.ShowAlertAsync(LorraRoApp.Appname, "ERROR IN UpdateUserLocationFromIpWhoIs() " + ex.Message, "OK");
			} 
		}

		// As in the other lookups, the in-memory location is replaced even when the country is
		// empty. Only the database write below depends on the country.
		if (retval != -1)
		{
			LorraRoApp.UserCountryName = strcountryname;
			LorraRoApp.UserRegionName = strregionname;
			LorraRoApp.UserCityName = strcityname;
			LorraRoApp.UserZipCode = strzipcode;

			LorraRoApp.UserLongitude = longitude;
			LorraRoApp.UserLatitude = latitude;

			if (strcountryname != "")
			{
				await this.SaveUserRegionName(strregionname);
				await this.SaveUserCityName(strcityname);
				await this.SaveUserCountryName(strcountryname);
				await this.SaveUserZipCode(strzipcode);

				await this.SaveUserLongitude(longitude);
				await this.SaveUserLatitude(latitude);
			}
		}
		else
		{
			retval = -1;
		}
		return retval;
	}

	 /// <summary>
	 /// This lookup sends the configured key as a query parameter and reads coordinates from "lon"
	 /// and "lat" instead of "longitude" and "latitude".
	 /// </summary>
	 public async Task<int> UpdateUserLocationFromExtremeIpLookUp(string ipaddress = "")
	 {
		 
        int retval = -1;
        string strcountryname = "";
        string strregionname = "";
        string strcityname = "";
        string strzipcode = "";
        double longitude = 0;
        double latitude = 0;

        string msg = "";
        string WebResponse = "";

        ipaddress = (ipaddress == "" ? "" : ipaddress);

        // The request URL is the base, then the address, then "?key=" and the configured key.
        string strPublicIP = LorraRoAppSettings.ExtremeIpLookUp_Location_API + ipaddress + "?key=" + LorraRoAppSettings.ExtremeIpLookUp_Location_API_Key;
        // The logged URL leaves out the key, so the error messages and alerts below show the base
        // and the address only.
        string strLogUrl = LorraRoAppSettings.ExtremeIpLookUp_Location_API + ipaddress;

        bool ResponseReceived = false;
        {

            HttpMessageHandler handler = Platform.CreateRestHttpsHandler();
            using (handler)
            using (HttpClient client = new HttpClient(handler))
            {
                TimeSpan ts = new TimeSpan(0, 0, 120);
                client.Timeout = ts;
                client.DefaultRequestHeaders.Add("Accept", "application/json");
                client.DefaultRequestHeaders.ExpectContinue = false;

                try
                {
                    var response = await client.GetAsync(strPublicIP).ConfigureAwait(false);

                    var responseString = response.Content.ReadAsStringAsync();

                    WebResponse = (await responseString).ToString();

                    ResponseReceived = true;
                }
                catch (HttpRequestException ex)
                {
                    // The message uses strLogUrl instead of the request URL, so the key doesn't
                    // appear in the console or the snack bar.
                    msg = ex.Message + Environment.NewLine + " Server URL = " + strLogUrl;

                    Console.WriteLine("xx ERROR IN Web Request HttpRequestException xx: " + msg);
                    AlertOps.ShowSnackBarAsync("ERROR IN Web Request HttpRequestException : " + msg, "Close", 8000);
                }
                catch (OperationCanceledException ex)
                {
                    msg = ex.Message + Environment.NewLine +
                                  " Server URL = " + strLogUrl;
                    Console.WriteLine("xx ERROR IN Web Request OperationCanceledException xx: " + msg);
                    AlertOps.ShowSnackBarAsync("ERROR IN Web Request OperationCanceledException : " + msg, "Close", 8000);
                }
                catch (Exception ex)
                {
                    msg = ex.Message + Environment.NewLine +
                        " Server URL = " + strLogUrl;
                    Console.WriteLine("xx ERROR IN Making Web Request xx: " + msg);
                    await AlertOps.ShowAlertAsync(LorraRoApp.Appname, "ERROR IN Making Web Request " + msg, "OK");
                }
            }

        }
        if (ResponseReceived == true)
        {
            try
            {
                dynamic plt = JsonConvert.DeserializeObject(WebResponse);

                Console.WriteLine("ExtremeIpLookUp : " + WebResponse);

                foreach (var item in plt)
                {
                    if (item.Name == "country")
                    {
                        strcountryname = item.Value.ToString();
                        retval = 0;

                    }
                    else if (item.Name == "region")
                    {
                        strregionname = item.Value.ToString();
                        retval = 0;
                    }
                    else if (item.Name == "city")
                    {
                        strcityname = item.Value.ToString();
                        retval = 0;
                    }
                    else if (item.Name == "zip_code")
                    {
                        strzipcode = item.Value.ToString();
                        retval = 0;
                    }
                    else if (item.Name == "lon")
                    {
                        // A missing or unparsable "lon" leaves longitude at 0. A present but
                        // unparsable value still counts as found.
                        double longval = 0;

                        double.TryParse(item.Value.ToString(), out longval);

                        longitude = longval;
                        retval = 0;
                    }
                    else if (item.Name == "lat")
                    {
                        double longval = 0;
                        double.TryParse(item.Value.ToString(), out longval);

                        latitude = longval;
                        retval = 0;
                    }

                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error : UpdateUserLocationFromIpLocate() : " + ex.Message);
                await AlertOps.ShowAlertAsync(LorraRoApp.Appname, "ERROR IN UpdateUserLocationFromIpLocate() " + ex.Message, "OK");
            }
        }

        if (retval != -1)
        {
            LorraRoApp.UserCountryName = strcountryname;
            LorraRoApp.UserRegionName = strregionname;
            LorraRoApp.UserCityName = strcityname;
            LorraRoApp.UserZipCode = strzipcode;

            LorraRoApp.UserLongitude = longitude;
            LorraRoApp.UserLatitude = latitude;

            // When the country is empty, the region, city, zip code and coordinates found are kept
            // in memory only.
            if (strcountryname != "")
            {
                await this.SaveUserRegionName(strregionname);
                await this.SaveUserCityName(strcityname);
                await this.SaveUserCountryName(strcountryname);
                await this.SaveUserZipCode(strzipcode);

                await this.SaveUserLongitude(longitude);
                await this.SaveUserLatitude(latitude);
            }
        }
        else
        {
            retval = -1;
        }
        return retval;
    }

    /// <summary>
    /// This lookup follows the same pattern, reading "country", "region", "city", "zip_code", "lon"
    /// and "lat". UpdateLocationAddress may call it twice in one run.
    /// </summary>
    public async Task<int> UpdateUserLocationFromIpLocate(string ipaddress = "")
    {
        int retval = -1;
        string strcountryname = "";
        string strregionname = "";
        string strcityname = "";
        string strzipcode = "";
        double longitude = 0;
        double latitude = 0;

        ipaddress = (ipaddress == "" ? "" : ipaddress);

        string msg = "";
        string WebResponse = "";

        // The address goes in an "ip" query parameter. An empty address gives a URL ending in
        // "?ip=" with no value.
        string strPublicIP = LorraRoAppSettings.ArcGIS_IPAddress_API + "?ip=" + ipaddress;


        bool ResponseReceived = false;
        {

            HttpMessageHandler handler = Platform.CreateRestHttpsHandler();
            using (handler)
            using (HttpClient client = new HttpClient(handler))
            {
                TimeSpan ts = new TimeSpan(0, 0, 120);
                client.Timeout = ts;
                client.DefaultRequestHeaders.Add("Accept", "application/json");
                client.DefaultRequestHeaders.ExpectContinue = false;

                try
                {
                    // GetAsync throws only on transport problems or the timeout. An HTTP error
                    // status still leads to the body being parsed.
                    var response = await client.GetAsync(strPublicIP).ConfigureAwait(false);

                    var responseString = response.Content.ReadAsStringAsync();

                    WebResponse = (await responseString).ToString();

                    ResponseReceived = true;
                }
                catch (HttpRequestException ex)
                {
                    msg = ex.Message + Environment.NewLine + " Server URL = " + strPublicIP;

                    Console.WriteLine("xx ERROR IN Web Request HttpRequestException xx: " + msg);
                    AlertOps.ShowSnackBarAsync("ERROR IN Web Request HttpRequestException : " + msg, "Close", 8000);
                }
                catch (OperationCanceledException ex)
                {
                    msg = ex.Message + Environment.NewLine +
                                  " Server URL = " + strPublicIP;
                    Console.WriteLine("xx ERROR IN Web Request OperationCanceledException xx: " + msg);
                    AlertOps.ShowSnackBarAsync("ERROR IN Web Request OperationCanceledException : " + msg, "Close", 8000);
                }
                catch (Exception ex)
                {
                    msg = ex.Message + Environment.NewLine +
                        " Server URL = " + strPublicIP;
                    Console.WriteLine("xx ERROR IN Making Web Request xx: " + msg);
                    await AlertOps.ShowAlertAsync(LorraRoApp.Appname, "ERROR IN Making Web Request " + msg, "OK");
                }
            }

        }
        if (ResponseReceived == true)
        {
            try
            {
                dynamic plt = JsonConvert.DeserializeObject(WebResponse);

                Console.WriteLine("IPAPI : " + WebResponse);

                // Each JSON property is compared against the six key names. Nested objects are not
                // searched, so the keys must sit at the top level of the reply.
                foreach (var item in plt)
                {
                    if (item.Name == "country")
                    {
                        strcountryname = item.Value.ToString();
                        retval = 0;

                    }
                    else if (item.Name == "region")
                    {
                        strregionname = item.Value.ToString();
                        retval = 0;
                    }
                    else if (item.Name == "city")
                    {
                        strcityname = item.Value.ToString();
                        retval = 0;
                    }
                    else if (item.Name == "zip_code")
                    {
                        strzipcode = item.Value.ToString();
                        retval = 0;
                    }
                    else if (item.Name == "lon")
                    {
                        double longval = 0;

                        double.TryParse(item.Value.ToString(), out longval);

                        longitude = longval;
                        retval = 0;
                    }
                    else if (item.Name == "lat")
                    {
                        double longval = 0;
                        double.TryParse(item.Value.ToString(), out longval);

                        latitude = longval;
                        retval = 0;
                    }

                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error : UpdateUserLocationFromIpLocate() : " + ex.Message);
                await AlertOps.ShowAlertAsync(LorraRoApp.Appname, "ERROR IN UpdateUserLocationFromIpLocate() " + ex.Message, "OK");
            }
        }

        if (retval != -1)
        {
            LorraRoApp.UserCountryName = strcountryname;
            LorraRoApp.UserRegionName = strregionname;
            LorraRoApp.UserCityName = strcityname;
            LorraRoApp.UserZipCode = strzipcode;

            LorraRoApp.UserLongitude = longitude;
            LorraRoApp.UserLatitude = latitude;

            // The coordinates are logged whenever any field matched, including when they stayed at
            // 0 because the reply held no "lon" or "lat".
            Console.WriteLine("Latitude, Longitude = " + latitude.ToString() + ", " + longitude.ToString());

            if (strcountryname != "")
            {
                await this.SaveUserRegionName(strregionname);
                await this.SaveUserCityName(strcityname);
                await this.SaveUserCountryName(strcountryname);
                await this.SaveUserZipCode(strzipcode);

                await this.SaveUserLongitude(longitude);
                await this.SaveUserLatitude(latitude);
            }
        }
        else
        {
            retval = -1;
        }
        return retval;
    }

    /// <summary>
    /// This lookup builds its URL from an API base, a key and a fixed "fields" list, then reads
    /// "country_name", "state_prov", "city", "zipcode", "longitude" and "latitude".
    /// </summary>
    public async Task<int> UpdateUserLocationFromIpGeoLocation(string ipaddress = "")
    {
        int retval = -1;
        string strcountryname = "";
        string strregionname = "";
        string strcityname = "";
        string strzipcode = "";
        double longitude = 0;
        double latitude = 0;

        string msg = "";
        string WebResponse = "";

        // An empty ipaddress becomes the literal text "PublicIPAddress" in the "ip" parameter. Any
        // other value is passed unchanged.
        ipaddress = (ipaddress == "" ? "PublicIPAddress" : ipaddress);              // null for my IP address

        // The configured base is followed directly by the key setting, then "&ip=", the address,
        // and the fields and excludes lists that narrow the reply.
        string strPublicIP = LorraRoAppSettings.IP_GEOLOCATION_API + LorraRoAppSettings.IP_GEOLOCATION_Apikey + "&ip=" + ipaddress + "&fields=ip,country_name,country_code2,state_prov,city,zipcode,latitude,longitude&excludes=network,security";
        // The logged URL drops the key and the fields list, keeping only the base and the address
        // for the messages below.
        string strLogUrl = LorraRoAppSettings.IP_GEOLOCATION_API + "&ip=" + ipaddress;

        bool ResponseReceived = false;
        {

            HttpMessageHandler handler = Platform.CreateRestHttpsHandler();
            using (handler)
            using (HttpClient client = new HttpClient(handler))
            {
                TimeSpan ts = new TimeSpan(0, 0, 120);
                client.Timeout = ts;
                client.DefaultRequestHeaders.Add("Accept", "application/json");
                client.DefaultRequestHeaders.ExpectContinue = false;

                try
                {
                    var response = await client.GetAsync(strPublicIP).ConfigureAwait(false);

                    var responseString = response.Content.ReadAsStringAsync();

                    WebResponse = (await responseString).ToString();

                    ResponseReceived = true;
                }
                catch (HttpRequestException ex)
                {
                    msg = ex.Message + Environment.NewLine + " Server URL = " + strLogUrl;

                    Console.WriteLine("xx ERROR IN Web Request HttpRequestException xx: " + msg);
                    AlertOps.ShowSnackBarAsync("ERROR IN Web Request HttpRequestException : " + msg, "Close", 8000);
                }
                catch (OperationCanceledException ex)
                {
                    msg = ex.Message + Environment.NewLine +
                                  " Server URL = " + strLogUrl;
                    Console.WriteLine("xx ERROR IN Web Request OperationCanceledException xx: " + msg);
                    AlertOps.ShowSnackBarAsync("ERROR IN Web Request OperationCanceledException : " + msg, "Close", 8000);
                }
                catch (Exception ex)
                {
                    msg = ex.Message + Environment.NewLine +
                        " Server URL = " + strLogUrl;
                    Console.WriteLine("xx ERROR IN Making Web Request xx: " + msg);
                    // Unlike the other lookups, this alert uses a fixed title instead of
                    // LorraRoApp.Appname, so users can tell which service failed.
                    await AlertOps.ShowAlertAsync("IP Geo Location API Error", "ERROR IN Making Web Request " + msg, "OK");
                }
            }

        }
        if (ResponseReceived == true)
        {
            try
            {
                dynamic plt = JsonConvert.DeserializeObject(WebResponse);

                Console.WriteLine("IPGeoLocation : " + WebResponse);

                foreach (var item in plt)
                {
                    if (item.Name == "country_name")
                    {
                        strcountryname = item.Value.ToString();
                        retval = 0;

                    }
                    else if (item.Name == "state_prov")
                    {
                        // The "state_prov" key fills the region name that the other services take
                        // from "region" or "region_name".
                        strregionname = item.Value.ToString();
                        retval = 0;
                    }
                    else if (item.Name == "city")
                    {
                        strcityname = item.Value.ToString();
                        retval = 0;
                    }
                    else if (item.Name == "zipcode")
                    {
                        strzipcode = item.Value.ToString();
                        retval = 0;
                    }
                    else if (item.Name == "longitude")
                    {
                        double longval = 0;

                        double.TryParse(item.Value.ToString(), out longval);

                        longitude = longval;
                        retval = 0;
                    }
                    else if (item.Name == "latitude")
                    {
                        double longval = 0;
                        double.TryParse(item.Value.ToString(), out longval);

                        latitude = longval;
                        retval = 0;
                    }

                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error : UpdateUserLocationFromIPGeo() : " + ex.Message);
                await AlertOps.ShowAlertAsync(LorraRoApp.Appname, "ERROR IN UpdateUserLocationFromIPGeolocation() " + ex.Message, "OK");
            }
        }

        // As in the other lookups, a single matched key, even the city alone, updates every static
        // location field and returns 0.
        if (retval != -1)
        {
            LorraRoApp.UserCountryName = strcountryname;
            LorraRoApp.UserRegionName = strregionname;
            LorraRoApp.UserCityName = strcityname;
            LorraRoApp.UserZipCode = strzipcode;

            LorraRoApp.UserLongitude = longitude;
            LorraRoApp.UserLatitude = latitude;

            Console.WriteLine("Latitude, Longitude = " + latitude.ToString() + ", " + longitude.ToString());

            if (strcountryname != "")
            {
                await this.SaveUserRegionName(strregionname);
                await this.SaveUserCityName(strcityname);
                await this.SaveUserCountryName(strcountryname);
                await this.SaveUserZipCode(strzipcode);

                await this.SaveUserLongitude(longitude);
                await this.SaveUserLatitude(latitude);
            }
        }
        else
        {
            retval = -1;
        }
        return retval;
    }

    #endregion

	/// <summary>
	/// Opens the user/app database whose tables this file's SQL names, and creates them with
	/// their single rows (UserCode_1, LORRAROAPP) when missing. Dates are stored as ticks.
	/// </summary>
	protected async Task<SQLiteAsyncConnection> OpenLorraRoDataBaseAsync()
	{
		// The database file sits in the app's private data directory, under the file name set in
		// LorraRoAppSettings.
		var path = Path.Combine(Microsoft.Maui.Storage.FileSystem.AppDataDirectory, LorraRoAppSettings.DatabaseFilename);
		// Each call creates a new async connection with the configured open flags. The caller
		// receives it, and nothing in this method closes it.
		var _database = new SQLiteAsyncConnection(path, LorraRoAppSettings.Flags);

		// IF NOT EXISTS leaves an existing table as it is, so columns added to these statements
		// later don't reach databases created before the change.
		await _database.ExecuteAsync("CREATE TABLE IF NOT EXISTS UserInfo (UserCode varchar PRIMARY KEY, ProductExpiryDate_UniversalTime bigint, UserLatitude float, UserLongitude float, GPS_Latitude float, GPS_Longitude float, EmailAddress varchar, PhoneNumber varchar, LorraRoPassword varchar, UserRegionName varchar, UserCityName varchar, UserZipCode varchar, UserCountryName varchar, LastDataSyncedUpto_UniversalTime bigint, LastDataSyncedOn_UniversalTime bigint, ServerCommunicated_UniversalTime bigint, ServerCommunicationFailed integer NOT NULL DEFAULT 0, ServerComFailedTimes integer NOT NULL DEFAULT 0, IsFirstRunAfterInstallOrUpdate integer NOT NULL DEFAULT 1, PageBackgroundPortraitImagePath varchar, PageBackgroundLandscapeImagePath varchar)");
		await _database.ExecuteAsync("CREATE TABLE IF NOT EXISTS AppInfo (AppId varchar PRIMARY KEY, IsNewVersionAvailable integer NOT NULL DEFAULT 0, LatestVersion varchar, InstalledVersion integer NOT NULL DEFAULT 0, DisplayGoogleAds integer NOT NULL DEFAULT 0, DisplayAmazonAds integer NOT NULL DEFAULT 0, DisplayGoogleAdsFromUTC bigint, DisplayLorraRoAds integer NOT NULL DEFAULT 1, IsAppEnabled integer NOT NULL DEFAULT 1, ApplicationCountryName varchar)");
		await _database.ExecuteAsync("CREATE TABLE IF NOT EXISTS Admob (UserCode varchar PRIMARY KEY, AdMobID_ITEM0 varchar, AdMobIntBanner1ID_ITEM1 varchar, AdMobIntBanner2ID_ITEM2 varchar, AdMobIntInterstitial1ID_ITEM3 varchar, AdMobIntInterstitial2ID_ITEM4 varchar, AdMobActive integer NOT NULL DEFAULT 1, ProductGoogleAdsFromUTC bigint)");

		// The days since the last server contact count from the install until a contact is made.
		await _database.ExecuteAsync("INSERT OR IGNORE INTO UserInfo (UserCode, ServerCommunicated_UniversalTime) VALUES (?, ?)", "UserCode_1", DateTime.UtcNow);
		// INSERT OR IGNORE skips the insert when the key already exists. Reopening never resets a
		// stored row, and column defaults such as DisplayLorraRoAds = 1 and IsAppEnabled = 1 apply
		// only to a freshly inserted row.
		await _database.ExecuteAsync("INSERT OR IGNORE INTO AppInfo (AppId) VALUES (?)", "LORRAROAPP");
		// The Admob row is keyed by the same UserCode_1 value as the UserInfo row, and every Admob
		// update below filters on it.
		await _database.ExecuteAsync("INSERT OR IGNORE INTO Admob (UserCode) VALUES (?)", "UserCode_1");

		return _database;
	}


	#endregion 


	/// <summary>
	/// The method returns the stored expiry, or null when the column is still empty, which it is
	/// until UpdateExpiryDate or IsFirstRunAfterInstallOrUpdate writes it.
	/// </summary>
	public async Task<DateTime?> GetExpiryDateUTC()
	{

		DateTime? retval = null;

		var _database = await OpenLorraRoDataBaseAsync();

		string Query = "SELECT ProductExpiryDate_UniversalTime FROM UserInfo";

		// GetConnection returns the synchronous connection under the async wrapper, so this query
		// and its reads run on the calling thread.
		var cmd = _database.GetConnection().CreateCommand(Query);

		// ExecuteQueryScalars yields the first column of each row. With only the UserCode_1 row it
		// yields a single value.
		var record = cmd.ExecuteQueryScalars<DateTime?>();

		// The count check protects First from an empty table. Once the open has inserted the row,
		// the stored value is returned, even when that value is null.
		if (record.Count() > 0)
		{
			DateTime? Rec = record.First();
			retval = Rec;
		}
		return retval;
	}

		#region INTIAL GOOGLE ADS  ID

		/// <summary>
		/// The method reads the Admob start time, which nothing in this class writes, so it returns
		/// null unless other code fills the column.
		/// </summary>
		public async Task<DateTime?> GoogleAdsStartFromUTC()
		{

			DateTime? retval = null;

			var _database = await OpenLorraRoDataBaseAsync();

			string Query = "SELECT ProductGoogleAdsFromUTC FROM Admob";


			var cmd = _database.GetConnection().CreateCommand(Query);

			var record = cmd.ExecuteQueryScalars<DateTime?>();

			if (record.Count() > 0)
			{
				DateTime? Rec = record.First();
				retval = Rec;
			}
			return retval;
		}


		public async Task<string> GetGoogleAdMobID()
		{

			var _database = await OpenLorraRoDataBaseAsync();

			// The configured ID is the fallback only when the table has no row. Because the open
			// inserts the Admob row, the stored column replaces it, and that column is null until
			// SaveGoogleAdsID writes it.
			string retval = LorraRoAppSettings.ADMOBID;

			string Query = "SELECT AdMobID_ITEM0 FROM Admob";

			var cmd = _database.GetConnection().CreateCommand(Query);

			var record0 = cmd.ExecuteQueryScalars<string>();

			if (record0.Count() > 0)
			{
				string Rec0 = record0.First();
				retval = Rec0;
				// The value read is also copied into LorraRoApp.GoogleAdMobID, so callers that
				// read the static field see the same value, null included.
				LorraRoApp.GoogleAdMobID = Rec0;
			}
			return retval;
		}


		public async Task<string> GetGoogleAdMobIntBanner1ID()
		{

			var _database = await OpenLorraRoDataBaseAsync();

			string retval = LorraRoAppSettings.ADMOBBANNER1;

			string Query = "SELECT AdMobIntBanner1ID_ITEM1 FROM Admob";

			var cmd = _database.GetConnection().CreateCommand(Query);

			var record1 = cmd.ExecuteQueryScalars<string>();

			if (record1.Count() > 0)
			{
				string Rec1 = record1.First();
				retval = Rec1;
				// The same rule applies as for the main ID: after the open, the stored column,
				// which can be null, replaces the configured banner ID and is copied to
				// LorraRoApp.ADMOBBANNER1.
				LorraRoApp.ADMOBBANNER1 = Rec1;
			}
			return retval;
		}

		public async Task<string> GetGoogleAdMobIntBanner2ID()
		{

			var _database = await OpenLorraRoDataBaseAsync();

			string retval = LorraRoAppSettings.ADMOBBANNER2;

			string Query = "SELECT AdMobIntBanner2ID_ITEM2 FROM Admob";

			var cmd = _database.GetConnection().CreateCommand(Query);

			var record2 = cmd.ExecuteQueryScalars<string>();

			if (record2.Count() > 0)
			{
				string Rec2 = record2.First();
				retval = Rec2;
				// The stored second banner ID, or null before SaveGoogleAdsID runs, goes to both
				// the return value and LorraRoApp.ADMOBBANNER2.
				LorraRoApp.ADMOBBANNER2 = Rec2;
			}
			return retval;
		}

		public async Task<string> GetGoogleAdMobIntInterstitial1ID()
		{

			var _database = await OpenLorraRoDataBaseAsync();

			string retval = LorraRoAppSettings.ADMOBInterstitial1;

			string Query = "SELECT AdMobIntInterstitial1ID_ITEM3 FROM Admob";

			var cmd = _database.GetConnection().CreateCommand(Query);

			var record = cmd.ExecuteQueryScalars<string>();

			if (record.Count() > 0)
			{
				string Rec = record.First();
				retval = Rec;
				// The stored interstitial ID overrides the configured fallback and is mirrored
				// into LorraRoApp.ADMOBInterstitial1.
				LorraRoApp.ADMOBInterstitial1 = Rec;
			}
			return retval;
		}
		public async Task<string> GetGoogleAdMobIntInterstitial2ID()
		{

			var _database = await OpenLorraRoDataBaseAsync();

			string retval = LorraRoAppSettings.ADMOBInterstitial2;

			string Query = "SELECT AdMobIntInterstitial2ID_ITEM4 FROM Admob";

			var cmd = _database.GetConnection().CreateCommand(Query);

			var record4 = cmd.ExecuteQueryScalars<string>();

			if (record4.Count() > 0)
			{
				string Rec4 = record4.First();
				retval = Rec4;
				// The same pattern applies to the second interstitial ID, which ends in
				// LorraRoApp.ADMOBInterstitial2.
				LorraRoApp.ADMOBInterstitial2 = Rec4;
			}
			return retval;
		}

		#endregion


		public async Task<bool> IsNewVersionAvailable()
		{
			bool retval = false;

			var _database = await OpenLorraRoDataBaseAsync();

			string Query = "SELECT IsNewVersionAvailable FROM AppInfo";

			var cmd = _database.GetConnection().CreateCommand(Query);

			// The integer column is read as bool, so any non-zero stored value is true. A fresh
			// row holds the default 0, which reads as false.
			var record = cmd.ExecuteQueryScalars<bool>();

			if (record.Count() > 0)
			{
				Boolean Rec = record.First();
				retval = Rec;
			}

			return retval;
		}

		public async Task<int> GetInstalledVersion()
		{
			int retval = 0;

			var _database = await OpenLorraRoDataBaseAsync();

			string Query = "SELECT InstalledVersion FROM AppInfo";

			var cmd = _database.GetConnection().CreateCommand(Query);

			// This reads the number UpdateInstalledVersion last wrote. A freshly inserted AppInfo
			// row holds the column default of 0.
			var record = cmd.ExecuteQueryScalars<int>();

			if (record.Count() > 0)
			{
				int Rec = record.First();
				retval = Rec;
			}

			return retval;
		}

		public async Task<string> GetNewVersionName()
		{
			var _database = await OpenLorraRoDataBaseAsync();
			string retval = "";

			string Query = "SELECT LatestVersion FROM AppInfo";

			var cmd = _database.GetConnection().CreateCommand(Query);

			// LatestVersion has no default, so this returns null until UpdateLatestVersionName
			// runs.
			var record = cmd.ExecuteQueryScalars<string>();

			if (record.Count() > 0)
			{
				string Rec = record.First();
				retval = Rec;
			}

			return retval;
		}

		// User Latitude

		public async Task<double> GetUserLatitude()
		{

			var _database = await OpenLorraRoDataBaseAsync();
			double retval = 0;

			string Query = "SELECT UserLatitude FROM UserInfo";

			var cmd = _database.GetConnection().CreateCommand(Query);

			// This reads the latitude saved by the IP lookups through SaveUserLatitude, not the
			// GPS_Latitude column that SaveGPSLocation fills.
			var record = cmd.ExecuteQueryScalars<double>();

			if (record.Count() > 0)
			{
				double Rec = record.First();
				retval = Rec;
			}

			return retval;
		}

		// User Longitude

		public async Task<double> GetUserLongitude()
		{

			var _database = await OpenLorraRoDataBaseAsync();
			double retval = 0;

			string Query = "SELECT UserLongitude FROM UserInfo";

			var cmd = _database.GetConnection().CreateCommand(Query);

			// This reads the IP-derived longitude that SaveUserLongitude stores. The GPS value is
			// kept in a separate column.
			var record = cmd.ExecuteQueryScalars<double>();

			if (record.Count() > 0)
			{
				double Rec = record.First();
				retval = Rec;
			}

			return retval;
		}

		public async Task<string> GetUserEmailAddress()
		{
			var _database = await OpenLorraRoDataBaseAsync();

			string retval = "";

			string Query = "SELECT EmailAddress FROM UserInfo";

			var cmd = _database.GetConnection().CreateCommand(Query);

			// The returned address is whatever SaveUserEmailAddress or
			// IsFirstRunAfterInstallOrUpdate last wrote, and it is null when neither has run.
			var record = cmd.ExecuteQueryScalars<string>();

			if (record.Count() > 0)
			{
				string Rec = record.First();
				retval = Rec;
			}

			return retval;
		}

		public async Task<string> GetUserPhoneNumber()
		{
			var _database = await OpenLorraRoDataBaseAsync();

			string retval = "";

			string Query = "SELECT PhoneNumber FROM UserInfo";

			var cmd = _database.GetConnection().CreateCommand(Query);

			// Only IsFirstRunAfterInstallOrUpdate writes this column in this class, copying
			// LorraRoApp.UserPhoneNumber.
			var record = cmd.ExecuteQueryScalars<string>();

			if (record.Count() > 0)
			{
				string Rec = record.First();
				retval = Rec;
			}

			return retval;
		}

		public async Task<string> GetUserLorraRoPassword()
		{
			var _database = await OpenLorraRoDataBaseAsync();

			string retval = "";

			string Query = "SELECT LorraRoPassword FROM UserInfo";

			var cmd = _database.GetConnection().CreateCommand(Query);

			var record = cmd.ExecuteQueryScalars<string>();

			if (record.Count() > 0)
			{
				string Rec = record.First();
				// The stored text is Base64 of the UTF-16 bytes that SaveUserLorraRoPassword
				// produced. A null column becomes "", FromBase64String("") gives no bytes, and the
				// result is "". A stored value that isn't valid Base64 throws FormatException out
				// of this method.
				string DecodedRec = System.Text.Encoding.Unicode.GetString(Convert.FromBase64String(Rec ?? ""));

				retval = DecodedRec;
			}

			return retval;
		}


		public async Task<int> SaveUserLorraRoPassword(string LorraRoLoginPassword)
		{
			var _database = await OpenLorraRoDataBaseAsync();
			int retval = -1;
			string UPDATEQuery = "UPDATE UserInfo SET LorraRoPassword=? WHERE UserCode=?";
			// Encoding.Unicode is little-endian UTF-16, so each character takes two bytes. For
			// example, "ab" becomes 61 00 62 00, which is stored as "YQBiAA==".
			// GetUserLorraRoPassword must decode with the same encoding.
			byte[] DataEncrypted = System.Text.Encoding.Unicode.GetBytes(LorraRoLoginPassword);
			string DataEncryptedb64 = Convert.ToBase64String(DataEncrypted);
			// ExecuteAsync returns the number of rows changed, which is 1 when the UserCode_1 row
			// exists. The -1 set above is replaced by that count.
			retval = await _database.ExecuteAsync(UPDATEQuery, DataEncryptedb64, "UserCode_1");

			return retval;
		}

		public async Task<int> SaveUserEmailAddress(string emailaddress)
		{
			var _database = await OpenLorraRoDataBaseAsync();

			int retval = -1;

			string UPDATEQuery = "UPDATE UserInfo SET EmailAddress=? WHERE UserCode=?";

			// The address is bound as a parameter. Null or empty values are stored as given, with
			// no check.
			retval = await _database.ExecuteAsync(UPDATEQuery, emailaddress, "UserCode_1");

			return retval;
		}


		public async Task<int> SaveGPSLocation(double GPS_Latitude, double GPS_Longitude)
		{
			var _database = await OpenLorraRoDataBaseAsync();

			int retval = -1;

			string UPDATEQuery = "UPDATE UserInfo SET GPS_Latitude=?,GPS_Longitude=? WHERE UserCode=?";

			// The parameters bind in order: latitude to GPS_Latitude, longitude to GPS_Longitude,
			// then the row key.
			retval = await _database.ExecuteAsync(UPDATEQuery, GPS_Latitude, GPS_Longitude, "UserCode_1");

			return retval;
		}

		public async Task<bool> IsLorraRoAdsEnabled()
		{
			// The method returns true when the table has no row. A newly inserted AppInfo row also
			// reads true through the column default of 1.
			bool retval = true;

			var _database = await OpenLorraRoDataBaseAsync();
			string Query = "SELECT DisplayLorraRoAds FROM AppInfo";

			var cmd = _database.GetConnection().CreateCommand(Query);

			var record = cmd.ExecuteQueryScalars<bool>();

			if (record.Count() > 0)
			{
				retval = record.First();
			}

			return retval;

		}
		


		public async Task<string> GetAppCountryName()
		{
			var _database = await OpenLorraRoDataBaseAsync();

			string retval = "";

			string Query = "Select ApplicationCountryName From AppInfo";

			var cmd = _database.GetConnection().CreateCommand(Query);

			// The application country is a separate column from the IP-derived UserCountryName.
			// Only SaveAppCountryName writes it.
			var record = cmd.ExecuteQueryScalars<string>();

			if (record.Count() > 0)
			{
				string Rec = record.First();
				retval = Rec;
			}
			
			return retval;
		}

		#region COUNTRY

		public async Task<string> GetUserRegionName(bool Decrypt = false)
		{
			var _database = await OpenLorraRoDataBaseAsync();

			string retval = "";

			string Query = "SELECT UserRegionName FROM UserInfo";

			var cmd = _database.GetConnection().CreateCommand(Query);

			// This reads the region that SaveUserRegionName stored from an IP lookup, or null
			// before any lookup saved one.
			var record = cmd.ExecuteQueryScalars<string>();

			if (record.Count() > 0)
			{
				string Rec = record.First();
				if (Decrypt == true)
				{
					retval = Rec;
				}
				else
				{
					retval = Rec;
				}

			}

			return retval;
		}


		public async Task<string> GetUserCityName(bool Decrypt = false)
		{
			var _database = await OpenLorraRoDataBaseAsync();

			string retval = "";

			string Query = "SELECT UserCityName FROM UserInfo";

			var cmd = _database.GetConnection().CreateCommand(Query);

			var record = cmd.ExecuteQueryScalars<string>();

			if (record.Count() > 0)
			{
				string Rec = record.First();
				if (Decrypt == true)
				{
					retval = Rec;
				}
				else
				{
					retval = Rec;
				}

			}

			return retval;
		}

		public async Task<string> GetUserZipCode()
		{
			var _database = await OpenLorraRoDataBaseAsync();

			string retval = "";

			string Query = "SELECT UserZipCode FROM UserInfo";

			var cmd = _database.GetConnection().CreateCommand(Query);

			// The zip code comes from whichever service's key filled it ("zip_code", "postal" or
			// "zipcode") on the last saved lookup.
			var record = cmd.ExecuteQueryScalars<string>();

			if (record.Count() > 0)
			{
				string Rec = record.First();
				retval = Rec;
			}

			return retval;
		}

		public async Task<string> GetUserCountryName(bool Decrypt = false)
		{
			var _database = await OpenLorraRoDataBaseAsync();

			string retval = "";

			string Query = "SELECT UserCountryName FROM UserInfo";

			var cmd = _database.GetConnection().CreateCommand(Query);

			// The country is plain text in UserInfo. The encrypted, upper-cased copy goes to
			// APPSETTINGS.
			var record = cmd.ExecuteQueryScalars<string>();

			if (record.Count() > 0)
			{
				string Rec = record.First();
				if (Decrypt == true)
				{
					retval = Rec;
				}
				else
				{
					retval = Rec;
				}

			}

			return retval;
		}


		// The location an IP lookup found goes into the UserInfo columns read above. Country, region
		// and city also go into APPSETTINGS, where start-up reads them (AppGlobal.GetStartUpStatus:
		// country in CityName, city in CountryName; upper case, encrypted).

		public async Task<int> SaveUserCountryName(string countryname)
		{
			// countryname.ToUpper() runs inside the delegate, so a null name throws within
			// SaveUserLocationSetting's try and makes it return -3. The UserInfo write still runs.
			// The delegate's result code is not checked, and the count returned here comes from
			// SaveUserInfo.
			await SaveUserLocationSetting(s => s.CityName = TextEncryption.Encrypt(countryname.ToUpper(), AppGlobal.GetPassword));
			return await SaveUserInfo("UserCountryName", countryname);
		}

		public async Task<int> SaveUserRegionName(string regionname)
		{
			// The APPSETTINGS write happens first, and its result is ignored. The method returns
			// the row count from the UserInfo update.
			await SaveUserLocationSetting(s => s.RegionName = TextEncryption.Encrypt(regionname.ToUpper(), AppGlobal.GetPassword));
			return await SaveUserInfo("UserRegionName", regionname);
		}

		public async Task<int> SaveUserCityName(string cityname)
		{
			// The APPSETTINGS copy and the UserInfo value are written through two separate
			// connections, so one can succeed while the other fails.
			await SaveUserLocationSetting(s => s.CountryName = TextEncryption.Encrypt(cityname.ToUpper(), AppGlobal.GetPassword));
			return await SaveUserInfo("UserCityName", cityname);
		}

		public async Task<int> SaveUserZipCode(string zipcode)
		{
			// Only UserInfo is written here. Zip code, latitude and longitude have no APPSETTINGS
			// copy.
			return await SaveUserInfo("UserZipCode", zipcode);
		}

		public async Task<int> SaveUserLatitude(double latitude)
		{
			return await SaveUserInfo("UserLatitude", latitude);
		}

		public async Task<int> SaveUserLongitude(double longitude)
		{
			return await SaveUserInfo("UserLongitude", longitude);
		}

		/// <summary>
		/// The column name is joined into the SQL text, while the value is bound as a parameter.
		/// Callers must pass an existing UserInfo column name. Every caller in this class passes a
		/// fixed literal.
		/// </summary>
		private async Task<int> SaveUserInfo(string column, object value)
		{
			var _database = await OpenLorraRoDataBaseAsync();

			string UPDATEQuery = "UPDATE UserInfo SET " + column + "=? WHERE UserCode=?";

			// The row count is 1 when the UserCode_1 row exists, which the open guarantees unless
			// the insert failed.
			return await _database.ExecuteAsync(UPDATEQuery, value, "UserCode_1");
		}

		// Returns the rows updated, 0 without a settings row, -1 without a connection, -3 on error.
		private async Task<int> SaveUserLocationSetting(Action<Models.AppSettings> set)
		{
			// APPSETTINGS is reached through OpenDataBaseAsync, which is a different open from
			// OpenLorraRoDataBaseAsync.
			SQLiteAsyncConnection SQLData = await OpenDataBaseAsync();
			if (SQLData == null) { return -1; }
			try
			{
				var rows = await SQLData.QueryAsync<Models.AppSettings>("SELECT * FROM APPSETTINGS");
				// An empty APPSETTINGS table is not filled here. The method returns 0 and leaves
				// the table as it is.
				if (rows.Count < 1) { return 0; }
				set(rows[0]);
				// UpdateAsync writes the whole model row back, matched by its primary key, and
				// returns the number of rows changed.
				return await SQLData.UpdateAsync(rows[0], typeof(Models.AppSettings));
			}
			catch (Exception)
			{
				return -3;
			}
			finally
			{
				// The finally block closes the connection on every path after a successful open,
				// including the early return of 0 and the -3 error path.
				await SQLData.CloseAsync();
			}
		}


		# endregion
		#region UPDATING AND SAVING TABLE INFO

		public async Task<int> UpdateLatestVersionName(string LatestVersion, bool IsNewVerAvailable)
		{
			var _database = await OpenLorraRoDataBaseAsync();
			int retval = -1;

			string UPDATEQuery = "UPDATE AppInfo SET LatestVersion=?, IsNewVersionAvailable=? WHERE AppId=?";

			// The bool is bound as an integer, 1 for true and 0 for false, which
			// IsNewVersionAvailable reads back as a bool.
			retval = await _database.ExecuteAsync(UPDATEQuery, LatestVersion, IsNewVerAvailable, "LORRAROAPP");

			return retval;
		}

		public async Task<int> UpdateAdv(bool displayAmazonAds, bool displayGoogleAds, DateTime DisplayGoogleAdsFromUTC, bool displayLorraRoAds)
		{
			int retval = 0;

			var _database = await OpenLorraRoDataBaseAsync();

			string UPDATEQuery = "UPDATE AppInfo SET DisplayGoogleAds=?, DisplayAmazonAds=?,DisplayGoogleAdsFromUTC=?, DisplayLorraRoAds=?  WHERE AppId=?";

			// The arguments bind in the order of the placeholders: Google flag, Amazon flag, start
			// time, LorraRo flag, then the AppInfo key.
			retval = await _database.ExecuteAsync(UPDATEQuery, displayGoogleAds, displayAmazonAds, DisplayGoogleAdsFromUTC, displayLorraRoAds, "LORRAROAPP");

			return retval;
		}

		public async Task<int> AppEnabled(bool status)
		{
			var _database = await OpenLorraRoDataBaseAsync();
			int retval = 0;

			string UPDATEQuery = "UPDATE AppInfo SET IsAppEnabled=? WHERE AppId=?";

			// The status is stored as 1 or 0 in IsAppEnabled. Nothing in this class reads that
			// column back.
			retval = await _database.ExecuteAsync(UPDATEQuery, status, "LORRAROAPP");

			return retval;
		}

		public async Task<int> UpdateInstalledVersion()
		{
			int retval = 0;

			var _database = await OpenLorraRoDataBaseAsync();

			string UPDATEQuery = "UPDATE AppInfo SET InstalledVersion=? WHERE AppId=?";

			// The stored value is LorraRoApp.VersionCode at the moment of the call, which is later
			// compared through GetInstalledVersion.
			retval = await _database.ExecuteAsync(UPDATEQuery, LorraRoApp.VersionCode, "LORRAROAPP");

			return retval;
		}

		public async Task<int> UpdateExpiryDate(DateTime? ProductExpiryDate_UniversalTime)
		{
			int retval = 0;

			var _database = await OpenLorraRoDataBaseAsync();

			string UPDATEQuery = "UPDATE UserInfo SET ProductExpiryDate_UniversalTime=? WHERE UserCode=?";

			// Passing null clears the stored expiry, after which GetExpiryDateUTC returns null.
			retval = await _database.ExecuteAsync(UPDATEQuery, ProductExpiryDate_UniversalTime, "UserCode_1");

			return retval;
		}

		public async Task<int> UpdateLastDataSyncedUpto(DateTime LastDataSyncedUpto_UniversalTime)
		{
			int retval = 0;

			var _database = await OpenLorraRoDataBaseAsync();

			string UPDATEQuery = "UPDATE UserInfo SET LastDataSyncedUpto_UniversalTime=? WHERE UserCode=?";


			// The method returns the number of rows changed. The 0 set above remains only when the
			// key matches no row.
			retval = await _database.ExecuteAsync(UPDATEQuery, LastDataSyncedUpto_UniversalTime, "UserCode_1");

			return retval;
		}




		public async Task<int> UpdateLastDataSyncedOn(DateTime LastDataSyncedOn_UniversalTime)
		{
			int retval = 0;

			var _database = await OpenLorraRoDataBaseAsync();

			string UPDATEQuery = "UPDATE UserInfo SET LastDataSyncedOn_UniversalTime=? WHERE UserCode=?";

			// This stamp is separate from LastDataSyncedUpto. Each method writes only its own
			// column.
			retval = await _database.ExecuteAsync(UPDATEQuery, LastDataSyncedOn_UniversalTime, "UserCode_1");

			return retval;
		}

		public async Task<int> UpdateServerCommunicated()
		{
			int retval = 0;

			var _database = await OpenLorraRoDataBaseAsync();

			// In one statement, a success stores the current UTC time, clears
			// ServerCommunicationFailed and adds 1 to the ServerComFailedTimes column in UserInfo.
			string UPDATEQuery = "UPDATE UserInfo SET ServerCommunicated_UniversalTime=? ,	ServerCommunicationFailed = 0, ServerComFailedTimes = ServerComFailedTimes + 1   WHERE UserCode=?";

			// DateTime.UtcNow is taken at the call and stored under the same date settings the
			// open uses, so DaysBeforeLastServerCommunicated measures from this moment.
			retval = await _database.ExecuteAsync(UPDATEQuery, DateTime.UtcNow, "UserCode_1");
			// The failure count GetServerComFailedTimes reads is in APPSETTINGS: a contact resets it.
			await UpdateAppCSAsync();

			return retval;
		}

		public async Task<int> UpdateServerCommunicationFailed()
		{
			int retval = 0;

			var _database = await OpenLorraRoDataBaseAsync();

			// A failure sets the flag and the counter but leaves the contact time unchanged, so
			// the days since the last contact keep growing.
			string UPDATEQuery = "UPDATE UserInfo SET ServerCommunicationFailed = 1, ServerComFailedTimes = ServerComFailedTimes + 1 WHERE UserCode=?";

			retval = await _database.ExecuteAsync(UPDATEQuery, "UserCode_1");

			return retval;
		}


		public async Task<DateTime> GetLastServerCommunicatedOnUTC()
		{
			// The default date is returned only when UserInfo has no row. After the open, the row
			// holds the insert-time stamp or a later contact time.
			DateTime retval = LorraRoApp.ApplicationDeafaultMinDate;
			var _database = await OpenLorraRoDataBaseAsync();

			string Query = "SELECT ServerCommunicated_UniversalTime FROM UserInfo";

			var cmd = _database.GetConnection().CreateCommand(Query);

			var record = cmd.ExecuteQueryScalars<DateTime>();

			if (record.Count() > 0)
			{
				DateTime Rec = record.First();
				retval = Rec;
			}

			return retval;
		}


		public async Task<int> DaysBeforeLastServerCommunicated()
		{
			var _database = await OpenLorraRoDataBaseAsync();
			int DaysDiff = 0;

			string Query = "SELECT ServerCommunicated_UniversalTime FROM UserInfo";

			var cmd = _database.GetConnection().CreateCommand(Query);

			var record = cmd.ExecuteQueryScalars<DateTime>();

			if (record.Count() > 0)
			{
				DateTime Rec = record.First();
				DateTime UTCNow = DateTime.UtcNow;

				// Subtracting the stored UTC time from the current UTC time gives the time elapsed
				// since the last contact, or since the row was first inserted.
				TimeSpan ts = UTCNow.Subtract(Rec);

				// TimeSpan.Days drops the partial day. For example, 2 days and 23 hours gives 2,
				// and a stored time in the future gives 0 or a negative count.
				DaysDiff = ts.Days;
			}
			return DaysDiff;
		}

		public async Task<bool> IsFirstRunAfterInstallOrUpdate()
		{
			var _database = await OpenLorraRoDataBaseAsync();
			bool retval = false;

			string Query1 = "SELECT IsFirstRunAfterInstallOrUpdate FROM UserInfo";

			var cmd1 = _database.GetConnection().CreateCommand(Query1);

			var record1 = cmd1.ExecuteQueryScalars<bool>();

			if (record1.Count() > 0)
			{
				// The value returned is the one read here, before the writes below. A fresh row
				// gives true through the column default of 1.
				retval = record1.First();
			}

			// IS FIRST RUN

			string UPDATEQuery = "UPDATE UserInfo SET IsFirstRunAfterInstallOrUpdate=? WHERE UserCode=?";

			// The flag is written as true on every call, so later calls also read true.
			await _database.ExecuteAsync(UPDATEQuery, true, "UserCode_1");

			/// UPDATE PRODUCT EXPIRY DATE TO THE TRIAL PERIOD FROM NOW

			DateTime NowUTC = DateTime.UtcNow;

			int number = LorraRoAppSettings.TRIAL_EXPIRATION_PERIOD_AFTER_INSTALL;

			// The expiry is reset on every call, counted from now. For example, with a setting of
			// 7, a call made now stores an expiry 7 days ahead, replacing any earlier date.
			DateTime NewExpiryDateUTC = NowUTC.AddDays(number);

			string UPDATEQuery1 = "UPDATE UserInfo SET ProductExpiryDate_UniversalTime=? WHERE UserCode=?";

			await _database.ExecuteAsync(UPDATEQuery1, NewExpiryDateUTC, "UserCode_1");

			// UPDATE USER EMAIL

			string UPDATEQuery2 = "UPDATE UserInfo SET EmailAddress=? WHERE UserCode=?";

			// The email, phone and GPS updates below copy whatever the LorraRoApp static fields
			// hold at this point, including null or 0, over the stored values.
			await _database.ExecuteAsync(UPDATEQuery2, LorraRoApp.UserEmailAddress, "UserCode_1");

			// UPDATE USER PHONE NUMBER

			string UPDATEQuery3 = "UPDATE UserInfo SET PhoneNumber=? WHERE UserCode=?";

			await _database.ExecuteAsync(UPDATEQuery3, LorraRoApp.UserPhoneNumber, "UserCode_1");

			// UPDATE USER GPS LOCATION - GPS_Latitude

			string UPDATEQuery4 = "UPDATE UserInfo SET GPS_Latitude=? WHERE UserCode=?";

			// This writes the static LorraRoApp.GPSLatitude value, which is a different source
			// from the location fix that UpdateLocationAddress saves through SaveGPSLocation.
			await _database.ExecuteAsync(UPDATEQuery4, LorraRoApp.GPSLatitude, "UserCode_1");

			// UPDATE USER GPS LOCATION - GPS_Longitude

			string UPDATEQuery5 = "UPDATE UserInfo SET GPS_Longitude=? WHERE UserCode=?";

			await _database.ExecuteAsync(UPDATEQuery5, LorraRoApp.GPSLongitude, "UserCode_1");


			return retval;
		}


		public async Task<int> SaveGoogleAdsID(string AdMobID, string ADMOBBANNER1, string ADMOBBANNER2, string ADMOBInterstitial1, string ADMOBInterstitial2)
		{
			var _database = await OpenLorraRoDataBaseAsync();
			int retval = -1;
			string UPDATEQuery = "UPDATE Admob SET AdMobID_ITEM0=?,AdMobIntBanner1ID_ITEM1=?,AdMobIntBanner2ID_ITEM2=?,AdMobIntInterstitial1ID_ITEM3=?, AdMobIntInterstitial2ID_ITEM4=? WHERE UserCode=?";

			// All five IDs are replaced in one update. A null argument clears its column, and the
			// matching getter then returns null.
			retval = await _database.ExecuteAsync(UPDATEQuery, AdMobID, ADMOBBANNER1, ADMOBBANNER2, ADMOBInterstitial1, ADMOBInterstitial2, "UserCode_1");

			return retval;
		}


		public async Task<int> SaveAppCountryName(string userSelectedApp_CountryName)
		{
			var _database = await OpenLorraRoDataBaseAsync();

			int retval = -1;

			string UPDATEQuery = "UPDATE AppInfo SET ApplicationCountryName=? WHERE AppId=?";

			// The user's chosen app country is stored in AppInfo, apart from the IP-derived
			// country in UserInfo.
			retval = await _database.ExecuteAsync(UPDATEQuery, userSelectedApp_CountryName, "LORRAROAPP");

			return retval;
		}

		public async Task<int> DisableGoogleAds()
		{
			var _database = await OpenLorraRoDataBaseAsync();
			int retval = -1;
			// SQLite column names are case-insensitive, so "AdmobActive" updates the AdMobActive
			// column created in the open.
			string UPDATEQuery = "UPDATE Admob SET AdmobActive=? WHERE UserCode=?";

			// Writing 0 turns the flag off. Nothing in this class sets it back to 1 after this.
			retval = await _database.ExecuteAsync(UPDATEQuery, 0, "UserCode_1");
			return retval;
		}

		public async Task<int> SavePageBackGroundPortraitImageFilename(string filename)
		{
			var _database = await OpenLorraRoDataBaseAsync();
			int retval = -1;

			string UPDATEQuery = "UPDATE UserInfo SET PageBackgroundPortraitImagePath=? WHERE UserCode=?";

			// Only the file name or path string is stored. This method doesn't check that the file
			// exists.
			retval = await _database.ExecuteAsync(UPDATEQuery, filename, "UserCode_1");

			return retval;
		}

		public async Task<int> SavePageBackGroundLandscapeImageFilename(string filename)
		{
			var _database = await OpenLorraRoDataBaseAsync();
			int retval = -1;

			string UPDATEQuery = "UPDATE UserInfo SET PageBackgroundLandscapeImagePath=? WHERE UserCode=?";

			// The landscape path is kept in its own column, so the portrait and landscape images
			// are saved and replaced independently.
			retval = await _database.ExecuteAsync(UPDATEQuery, filename, "UserCode_1");

			return retval;
		}


		#endregion


	}
