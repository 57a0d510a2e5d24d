/*
 * Looks up a location for an IP address from a public geolocation web service, parses the JSON
 * reply with Json.NET and stores the result in the first row of the APPSETTINGS table. The two
 * public methods follow the same path. They fetch the reply and reject any reply without a
 * country. They then open a connection through OpenDataBaseAsync, read the settings rows,
 * overwrite only the fields that have a non-empty new value, update the row and close the
 * connection. Place names are upper-cased and encrypted with TextEncryption and
 * AppGlobal.GetPassword before storage. A private helper requests an XML reply from a third
 * service.
 */
using Newtonsoft.Json;
using LorraRo.Models;
using System;
using System.Threading.Tasks;
using SQLite;
using System.Linq;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using System.Net.Http;


namespace LorraRo
{
    public partial class AppDatabase
    {
        /// <summary>
        /// The address is appended to the service path without escaping, so an empty ipaddress
        /// requests the bare path.
        /// </summary>
        private async Task FetchIpApiXmlAsync(string ipaddress)
        {
            var xmlstring = "";
            ClientLorraRo web = new ClientLorraRo();
            xmlstring = await web.ReadWebResponseStringAsync("http://ip-api.com/xml/" + ipaddress, LorraRo_FileTypes.XML);
        }
        /// <summary>
        /// Returns 1 when the single settings row was updated, 0 when no connection, no row or no
        /// row changed, UnableToRetrieveClientLocation when the lookup yields no country, SQLExecutionError on a
        /// database exception, and -1 on any other exception.
        /// </summary>
        public async Task<int> UpdateSettingsLocationFromIpWhoIsAsync(string ipaddress)
        {
            
            var jsonstring = "";
            try
            {

                UserLocation_IpWhoIs APPSETT = null;
                ClientLorraRo web = new ClientLorraRo();
                jsonstring = await web.ReadWebResponseStringAsync("https://ipwhois.app/json/" + ipaddress, LorraRo_FileTypes.XML);
                // Bodies of three characters or fewer are treated as no result, so APPSETT stays
                // null and the method reports UnableToRetrieveClientLocation.
                if (jsonstring.Length > 3)
                {
                    // Malformed JSON throws here and ends in the outer catch. A body of "null"
                    // passes the length test but deserializes to null, which the next check
                    // rejects.
                    UserLocation_IpWhoIs ip_api = JsonConvert.DeserializeObject<Models.UserLocation_IpWhoIs>(jsonstring);
                    APPSETT = ip_api;
                }

                // Only country is tested, so a reply with a region and city but no country never
                // reaches the database.
                if (APPSETT == null || string.IsNullOrEmpty(APPSETT.country))
                {
                    return (int)ExecutionResult.UnableToRetrieveClientLocation;
                }

                SQLiteAsyncConnection conn = null;
                int retvalue = 0;
                try
                {
                    // A null connection reports 0, the same code as an empty settings table.
                    conn = await OpenDataBaseAsync();
                    if (conn == null)
                    {
                        return retvalue = 0;
                    }
                    // Every row is loaded but only index 0 is edited, so the table is used as a
                    // single-row store.
                    var qrsttings = await conn.QueryAsync<AppSettings>("SELECT * FROM APPSETTINGS");
                    if (qrsttings.Count() >= 1)
                    {
                        // Each field keeps its stored value when the reply's value is null or
                        // empty. A non-empty value is upper-cased first, so "Bucharest" is stored
                        // as encrypted "BUCHAREST".
                        qrsttings[0].CityName = !string.IsNullOrEmpty(APPSETT.country) ? TextEncryption.Encrypt(APPSETT.country.ToUpper(), AppGlobal.GetPassword) : qrsttings[0].CityName;
                        qrsttings[0].RegionName = !string.IsNullOrEmpty(APPSETT.region) ? TextEncryption.Encrypt(APPSETT.region.ToUpper(), AppGlobal.GetPassword) : qrsttings[0].RegionName;
                        qrsttings[0].CountryName = !string.IsNullOrEmpty(APPSETT.city) ? TextEncryption.Encrypt(APPSETT.city.ToUpper(), AppGlobal.GetPassword) : qrsttings[0].CountryName;
                        // Locale is always overwritten, with the string forms of the two values
                        // joined by a comma, so 44.43 and 26.1 give "44.43,26.1".
                        qrsttings[0].Locale = APPSETT.latitude + "," + APPSETT.longitude;
                        // UpdateAsync returns the number of rows changed. Only exactly 1 counts as
                        // success, and any other count falls through to 0.
                        var b = await conn.UpdateAsync((AppSettings)qrsttings[0], typeof(AppSettings));
                        if (b == 1) { return retvalue = 1; }
                    }
                    return retvalue = 0;
                }
                catch (Exception)
                {
                    // Exceptions from opening, querying or updating stop here, so database errors
                    // never reach the outer catch.
                    return retvalue = (int)ExecutionResult.SQLExecutionError;
                }
                finally
                {
                    // The finally block runs after each return in the try, including the early
                    // null-connection return, so an opened connection is closed on every path.
                    if (conn != null)
                    {
                        await conn.CloseAsync();
                    }
                }


            }
            catch (Exception)
            {

            }
            // This line is reached only after the outer catch swallows an exception, such as a
            // network failure or unparseable JSON.
            return -1;
        }
        /// <summary>
        /// Same flow and return codes as UpdateSettingsLocationFromIpWhoIsAsync, but reads a different service whose
        /// coordinate fields are lat and lon.
        /// </summary>
        public async Task<int> UpdateSettingsLocationFromExtremeIpLookUpAsync(string ipaddress)
        {
            
            var jsonstring = "";
            try
            {

                UserLocation_ExtremeIpLookUp APPSETT = null;
                ClientLorraRo web = new ClientLorraRo();
                // The shape matches the first method, but this service's reply type exposes the
                // coordinates as lat and lon.
                jsonstring = await web.ReadWebResponseStringAsync("https://extreme-ip-lookup.com/json/" + ipaddress, LorraRo_FileTypes.XML);
                if (jsonstring.Length > 3)
                {
                    UserLocation_ExtremeIpLookUp ip_api = JsonConvert.DeserializeObject<Models.UserLocation_ExtremeIpLookUp>(jsonstring);
                    APPSETT = ip_api;
                }

                if (APPSETT == null || string.IsNullOrEmpty(APPSETT.country))
                {
                    return (int)ExecutionResult.UnableToRetrieveClientLocation;
                }

                SQLiteAsyncConnection conn = null;
                int retvalue = 0;
                try
                {
                    conn = await OpenDataBaseAsync();
                    if (conn == null)
                    {
                        return retvalue = 0;
                    }
                    var qrsttings = await conn.QueryAsync<AppSettings>("SELECT * FROM APPSETTINGS");
                    if (qrsttings.Count() >= 1)
                    {
                        qrsttings[0].CityName = !string.IsNullOrEmpty(APPSETT.country) ? TextEncryption.Encrypt(APPSETT.country.ToUpper(), AppGlobal.GetPassword) : qrsttings[0].CityName;
                        qrsttings[0].RegionName = !string.IsNullOrEmpty(APPSETT.region) ? TextEncryption.Encrypt(APPSETT.region.ToUpper(), AppGlobal.GetPassword) : qrsttings[0].RegionName;
                        qrsttings[0].CountryName = !string.IsNullOrEmpty(APPSETT.city) ? TextEncryption.Encrypt(APPSETT.city.ToUpper(), AppGlobal.GetPassword) : qrsttings[0].CountryName;
                        // Like the first method, Locale is overwritten even when lat or lon is
                        // empty, in which case the value can be just ",".
                        qrsttings[0].Locale = APPSETT.lat + "," + APPSETT.lon;
                        var b = await conn.UpdateAsync((AppSettings)qrsttings[0], typeof(AppSettings));
                        if (b == 1) { return retvalue = 1; }
                    }
                    return retvalue = 0;
                }
                catch (Exception)
                {
                    return retvalue = (int)ExecutionResult.SQLExecutionError;
                }
                finally
                {
                    if (conn != null)
                    {
                        await conn.CloseAsync();
                    }
                }


            }
            catch (Exception)
            {

            }
            return -1;
        }
    }
}
