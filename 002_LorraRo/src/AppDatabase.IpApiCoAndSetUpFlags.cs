/*
 * Keeps the first row of the APPSETTINGS table up to date. One method fills that row's location
 * fields from an ipapi.co lookup and encrypts each value before storing it; the others set
 * setup-completion and feature flags. Each method opens its own connection through
 * OpenDataBaseAsync, reads all settings rows, changes only the first, writes it back with
 * UpdateAsync and closes the connection in a finally block. Results are integer codes: the row
 * count from UpdateAsync, 0 when the table is empty, and -3 when a database step throws.
 */
using SQLite;
using LorraRo.Models;
using Newtonsoft.Json;
using Microsoft.Maui.ApplicationModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace LorraRo;
public partial class AppDatabase
{
    /// <summary>
    /// Returns 1 when the first settings row is updated. Returns the UnableToRetrieveClientLocation
    /// code when the lookup yields no parsable location or no country. Returns 0 when there is no
    /// row, no connection, or the update changes no row. Returns -3 when a database step throws,
    /// and -1 when anything before that throws, such as the web request or JSON parsing.
    /// </summary>
    public async Task<int> UpdateSettingsLocationFromIpApiCoAsync(string ipaddress)
    {
        try
        {
            string getResponse = "";
            UserLocation_IPAPI? Location = null;

            ClientLorraRo Client = new();

            // An empty address asks ipapi.co about the caller's own public address; any other
            // value is put into the URL path to look up that address instead.
            if (ipaddress == "")
            {
                getResponse = await Client.ReadWebResponseStringAsync("https://ipapi.co/json", LorraRo_FileTypes.XML);
            }
            else
            {
                getResponse = new System.Net.WebClient().DownloadString(Platform.RestUrl("https://ipapi.co/" + ipaddress + "/json"));
            }


            // Responses of three characters or fewer are not parsed, which leaves Location null so
            // the method returns the location-failure code.
            if (getResponse.Length > 3)
            {
                Location = JsonConvert.DeserializeObject<LorraRo.Models.UserLocation_IPAPI>(getResponse);
            }

            if (Location == null)
            {
                return (int)ExecutionResult.UnableToRetrieveClientLocation;
            }
            // A location without a country code counts as a failure even when its other fields are
            // filled.
            if (string.IsNullOrEmpty(Location.country))
            {
                return (int)ExecutionResult.UnableToRetrieveClientLocation;
            }


            SQLiteAsyncConnection? cnn = null;

            int result = 0;

            try
            {
                cnn = await OpenDataBaseAsync();

                if (cnn != null)
                {
                    List<AppSettings> info = await cnn.QueryAsync<AppSettings>("SELECT * FROM APPSETTINGS");


                    if (info.Count() > 0)
                    {
                        // Each field keeps its stored value when the lookup left it empty.
                        // Otherwise the text is encrypted with the app password and stored; all
                        // fields except the postal code are upper-cased first.
                        info[0].CityName = string.IsNullOrEmpty(Location.country_name) ? info[0].CityName : TextEncryption.Encrypt(Location.country_name.ToUpper(), AppGlobal.GetPassword);
                        info[0].RegionName = string.IsNullOrEmpty(Location.region) ? info[0].RegionName : TextEncryption.Encrypt(Location.region.ToUpper(), AppGlobal.GetPassword);
                        info[0].CountryName = string.IsNullOrEmpty(Location.city) ? info[0].CountryName : TextEncryption.Encrypt(Location.city.ToUpper(), AppGlobal.GetPassword);
                        info[0].ZipCode = string.IsNullOrEmpty(Location.postal) ? info[0].ZipCode : TextEncryption.Encrypt(Location.postal!, AppGlobal.GetPassword);


                        // Only an update that reports exactly one changed row yields 1; any other
                        // count leaves result at 0.
                        if (await cnn.UpdateAsync(info[0], typeof(AppSettings)) == 1)
                        {
                            result = 1;
                        }
                    }
                    else
                    {
                        result = 0;
                    }

                }
            }
            catch (Exception e)
            {
                result = -3;
            }
            finally
            {
                if (cnn != null)
                {
                    await cnn.CloseAsync();
                }
            }

            return result;
        }
        catch
        {
            return -1;
        }
    }
    /// <summary>
    /// Runs the lookup on a thread-pool thread; Task.Run unwraps the inner task, so the caller
    /// awaits the same integer code.
    /// </summary>
    public async Task<int> UpdateSettingsLocationFromIpApiCoInBackgroundAsync(string ipaddress)
    {
        return await Task.Run(() =>
        {
            return UpdateSettingsLocationFromIpApiCoAsync(ipaddress);
        });
    }
    public async Task<int> SystemSetUpDownloadCompleted(bool SystemSetUpDownloadCompletedStatus)
    {
        SQLiteAsyncConnection? cnn = null;
        // Starts at -1, so an open that returns no connection is reported as -1 rather than 0.
        int result = -1;

        try
        {
            cnn = await OpenDataBaseAsync();

            if (cnn != null)
            {
                List<AppSettings> info = await cnn.QueryAsync<AppSettings>("SELECT * FROM APPSETTINGS");

                if (info.Count() > 0)
                {
                    info[0].SyncDataChanged = SystemSetUpDownloadCompletedStatus;
                    // Only a completed download clears IsFirstRun and records the build number.
                    // The build string must parse as an integer, otherwise Convert.ToInt32 throws
                    // and the method returns -3.
                    if (SystemSetUpDownloadCompletedStatus == true)
                    {
                        info[0].IsFirstRun = !SystemSetUpDownloadCompletedStatus;
                        info[0].InitialVersion = Convert.ToInt32(AppInfo.Current.BuildString);
                    }

                    result = await cnn.UpdateAsync(info[0], typeof(AppSettings));
                }
                else
                {
                    result = 0;
                }
            }
        }
        catch
        {
            result = -3;
        }
        finally
        {
            if (cnn != null)
            {
                await cnn.CloseAsync();
            }
        }

        return result;
    }
    public async Task<int> UserSetUpCompleted(bool UserSetUpCompleted)
    {
        SQLiteAsyncConnection? cnn = null;
        // Unlike the other two setters, this starts at 0, so a missing connection is reported the
        // same way as an empty table.
        int result = 0;

        try
        {
            cnn = await OpenDataBaseAsync();

            if (cnn != null)
            {
                List<AppSettings> info = await cnn.QueryAsync<AppSettings>("SELECT * FROM APPSETTINGS");

                if (info.Count() > 0)
                {

                    info[0].UserSettingsChanged = UserSetUpCompleted;

                    result = await cnn.UpdateAsync(info[0], typeof(AppSettings));
                }
                else
                {
                    result = 0;
                }
            }
        }
        catch
        {
            result = -3;
        }
        finally
        {
            if (cnn != null)
            {
                await cnn.CloseAsync();
            }
        }

        return result;
    }
    public async Task<int> SetIsFingerPrintEnabled(bool IsFingerPrintEnabled)
    {
        SQLiteAsyncConnection? cnn = null;
        int result = -1;


        try
        {
            cnn = await OpenDataBaseAsync();

            if (cnn != null)
            {
                List<AppSettings> info = await cnn.QueryAsync<AppSettings>("SELECT * FROM APPSETTINGS");

                if (info.Count() > 0)
                {
                    // The fingerprint choice is stored in the IsFeatureEnabled column of the first
                    // settings row.
                    info[0].IsFeatureEnabled = IsFingerPrintEnabled;

                    result = await cnn.UpdateAsync(info[0], typeof(AppSettings));
                }
                else
                {
                    result = 0;
                }
            }
        }
        catch
        {
            result = -3;
        }
        finally
        {
            if (cnn != null)
            {
                await cnn.CloseAsync();
            }
        }

        return result;
    }
}
