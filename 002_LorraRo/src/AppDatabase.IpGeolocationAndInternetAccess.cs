/*
 * Reads or updates the single application settings row in the local SQLite database. Two methods
 * send an IP address to a public geolocation service, deserialize the JSON reply, encrypt the
 * upper-cased place names and write them back into the first AppSettings row. Two more methods
 * read that row to change the internet-access flag or to count whole days since a stored
 * timestamp. Each method opens its own connection through OpenDataBaseAsync and closes it in a
 * finally block, and each reports its outcome as an integer code rather than throwing.
 */
using SQLite;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;
using Microsoft.Maui.Storage;
using Newtonsoft.Json;
using LorraRo.Models;

namespace LorraRo
{
    public partial class AppDatabase
    {
        /// <summary>
        /// Returns 1 when exactly one row was updated, 0 when there is no connection, no settings
        /// row or no single-row update, -3 for any failure once the database step starts, and -1
        /// for failures before it, such as the web call or deserialization.
        /// </summary>
        public async Task<int> UpdateSettingsLocationFromIpGeolocationApiAsync(String ipaddress)
        {
            try
            {
                UserLocation_IpGeoLocation userlocation = new UserLocation_IpGeoLocation();

                String json_result = "";
                ClientLorraRo client = new ClientLorraRo();
                json_result = await client.ReadWebResponseStringAsync((@"https://api.ipgeolocationapi.com/geolocate/" + ipaddress), LorraRo_FileTypes.XML);

                // A reply of three characters or fewer is not parsed, so the freshly constructed
                // object is kept and must then pass the name check below.
                if (json_result.Length > 3)
                {
                    userlocation = JsonConvert.DeserializeObject<UserLocation_IpGeoLocation>(json_result);
                }

                if (userlocation == null) { return (int)ExecutionResult.UnableToRetrieveClientLocation; }
                // An empty city name is treated as a failed lookup, and the database is never
                // opened.
                if (String.IsNullOrEmpty(userlocation.name)) { return (int)ExecutionResult.UnableToRetrieveClientLocation; }

                SQLiteAsyncConnection dbconn = null;
                try
                {
                    dbconn = await OpenDataBaseAsync();
                    if (dbconn == null) { return 0; }
                    List<AppSettings> appsettinglist = await dbconn.QueryAsync<AppSettings>("SELECT * FROM APPSETTINGS");

                    // Only the first row returned is ever read or written; other rows are ignored.
                    if (appsettinglist.Count() < 1) { return 0; }

                    // Names are upper-cased before encryption; an empty region leaves the stored
                    // value as it was.
                    appsettinglist[0].CityName = !String.IsNullOrEmpty(userlocation.name) ? TextEncryption.Encrypt(userlocation.name.ToUpper(), AppGlobal.GetPassword) : appsettinglist[0].CityName;
                    appsettinglist[0].RegionName = !String.IsNullOrEmpty(userlocation.region) ? TextEncryption.Encrypt(userlocation.region.ToUpper(), AppGlobal.GetPassword) : appsettinglist[0].RegionName;
                    // Stored as latitude, comma, longitude, for example 44.43 and 26.1 become
                    // "44.43,26.1". A null geo object throws here and is reported as -3.
                    appsettinglist[0].Locale = (userlocation.geo.latitude + ",").ToString() + (userlocation.geo.longitude).ToString();

                    return (await dbconn.UpdateAsync(appsettinglist[0], typeof(AppSettings))) == 1 ? 1 : 0;
                }
                catch (Exception)
                {
                    return -3;
                }
                finally
                {
                    if (dbconn != null)
                    {
                        // The return value is already computed when this runs, so closing the
                        // connection cannot change the code the caller gets.
                        await dbconn.CloseAsync();
                    }
                }
            }
            catch (Exception)
            {
                return -1;
            }
        }
        /// <summary>
        /// Same return codes as UpdateSettingsLocationFromIpGeolocationApiAsync, except -19 means the lookup gave no country.
        /// </summary>
        public async Task<int> UpdateSettingsLocationFromIpLocateAsync(String ipaddress)
        {
            // The outer catch covers only the web request, the JSON parsing and the null checks,
            // because every exception inside the inner try is caught there first.
            try
            {
                UserLocation_IpLocate userlocation = new UserLocation_IpLocate();

                String json_result = "";
                ClientLorraRo client = new ClientLorraRo();
                json_result = await client.ReadWebResponseStringAsync((@"https://www.iplocate.io/api/lookup/" + ipaddress), LorraRo_FileTypes.XML);

                if (json_result.Length > 3)
                {
                    userlocation = JsonConvert.DeserializeObject<UserLocation_IpLocate>(json_result);
                }

                if (userlocation == null) { return (int)ExecutionResult.UnableToRetrieveClientLocation; }
                if (String.IsNullOrEmpty(userlocation.country)) { return (int)ExecutionResult.UnableToRetrieveClientLocation; }

                SQLiteAsyncConnection dbconn = null;
                try
                {
                    dbconn = await OpenDataBaseAsync();
                    if (dbconn == null) { return 0; }
                    List<AppSettings> appsettinglist = await dbconn.QueryAsync<AppSettings>("SELECT * FROM APPSETTINGS");

                    if (appsettinglist.Count() < 1) { return 0; }

                    // Each field falls back to its stored value when the service returns an empty
                    // string for it.
                    appsettinglist[0].CityName = !String.IsNullOrEmpty(userlocation.country) ? TextEncryption.Encrypt(userlocation.country.ToUpper(), AppGlobal.GetPassword) : appsettinglist[0].CityName;
                    appsettinglist[0].RegionName = !String.IsNullOrEmpty(userlocation.subdivision) ? TextEncryption.Encrypt(userlocation.subdivision.ToUpper(), AppGlobal.GetPassword) : appsettinglist[0].RegionName;
                    appsettinglist[0].CountryName = !String.IsNullOrEmpty(userlocation.city) ? TextEncryption.Encrypt(userlocation.city.ToUpper(), AppGlobal.GetPassword) : appsettinglist[0].CountryName;
                    // The postal code is copied without encryption and without an emptiness check,
                    // so an empty value replaces any stored one.
                    appsettinglist[0].ZipCode = userlocation.postal_code;
                    appsettinglist[0].Locale = (userlocation.latitude + ",").ToString() + (userlocation.longitude).ToString();

                    return (await dbconn.UpdateAsync(appsettinglist[0], typeof(AppSettings))) == 1 ? 1 : 0;
                }
                catch (Exception)
                {
                    return -3;
                }
                finally
                {
                    if (dbconn != null)
                    {
                        await dbconn.CloseAsync();
                    }
                }
            }
            catch (Exception)
            {
                return -1;
            }
        }

        /// <summary>
        /// Unlike the location methods, this returns the raw UpdateAsync row count, and it returns
        /// -1 rather than 0 when no connection is opened.
        /// </summary>
        public async Task<int> UpdateInternetAccess(bool status)
        {
            SQLiteAsyncConnection dbconn = null;
            try
            {
                dbconn = await OpenDataBaseAsync();
                if (dbconn == null) { return -1; }
                List<AppSettings> appsettinglist = await dbconn.QueryAsync<AppSettings>("SELECT * FROM APPSETTINGS");

                if (appsettinglist.Count() < 1) { return 0; }

                appsettinglist[0].IsAutoEnabled = status;

                return await dbconn.UpdateAsync(appsettinglist[0], typeof(AppSettings));
            }
            catch (Exception)
            {
                return -3;
            }
            finally
            {
                if (dbconn != null)
                {
                    await dbconn.CloseAsync();
                }
            }
        }
        /// <summary>
        /// Only reads the settings row and writes nothing. It returns whole days elapsed since
        /// LSCO, or -2 for no connection, -1 for no row and -3 on error.
        /// </summary>
        public async Task<int> UpdateLastSevereWeatherCheckOut()
        {
            SQLiteAsyncConnection dbconn = null;
            try
            {
                dbconn = await OpenDataBaseAsync();
                if (dbconn == null) { return -2; }
                List<AppSettings> appsettinglist = await dbconn.QueryAsync<AppSettings>("SELECT * FROM APPSETTINGS");

                if (appsettinglist.Count() == 0) { return -1; }

                // ToLocalTime leaves a Local value as it is and treats an Unspecified value as UTC
                // before converting it.
                DateTime Dt1 = DateTime.Now; DateTime Dt2 = (appsettinglist[0].LSCO).ToLocalTime();
                TimeSpan t = Dt1 - Dt2;
                double DaysCheck = t.TotalDays;

                // The cast truncates toward zero, so 2.9 days gives 2 and 0.5 days gives 0.
                return (int)DaysCheck; 
            }
            catch (Exception)
            {
                return -3;
            }
            finally
            {
                if (dbconn != null)
                {
                    await dbconn.CloseAsync();
                }
            }
        }
    }
}
