/*
 * Partial AppDatabase methods that each open the SQLite database, read the APPSETTINGS rows,
 * change fields on the first row only, write it back and close the connection in a finally block.
 * They share one return convention: -1 when no connection is returned, 0 when the table has no
 * row, -3 when a database step throws, and otherwise the result of UpdateAsync.
 * UpdateLocationAsync first fetches a lookup for the given address from ip-api.com, wraps the text
 * in a root element so it can be loaded as XML, then stores encrypted values from it.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using SQLite;
using LorraRo.Models;

namespace LorraRo
{
    public partial class AppDatabase
    {
        /// <summary>
        /// Adds one to the stored load-failure count and stamps LAFO with the current UTC time; a
        /// count of 2 becomes 3.
        /// </summary>
        public async Task<int> UpdateActivationAttemptsAsync()
        {
            SQLiteAsyncConnection conn = null!;
            try
            {
                conn = await OpenDataBaseAsync();
                if (conn == null)
                    return -1;
                var settings = await conn.QueryAsync<AppSettings>("SELECT * FROM APPSETTINGS");

                // Only the first returned row is changed; an empty table returns 0 without
                // writing.
                if (settings.Count() >= 1)
                {
                    settings[0].TotalLoadFailureCount += 1;
                    settings[0].LAFO = DateTime.Now.ToUniversalTime();
                    return await conn.UpdateAsync(settings[0]);
                }
                else
                    return 0;
            }
            catch
            {
                // Any exception from opening, querying or updating becomes -3 instead of
                // propagating, and the finally block still runs.
                return -3;
            }
            finally
            {
                // conn stays null when OpenDataBaseAsync throws, so the close is done only once it
                // was assigned.
                if (conn != null)
                    await conn.CloseAsync();
            }
        }

        /// <summary>
        /// Stamps LSCO with the current UTC time and resets SearchFilterType to 0, the same field
        /// UpdateSettingFailuresAsync counts upward.
        /// </summary>
        public async Task<int> UpdateAppCSAsync()
        {
            SQLiteAsyncConnection conn = null!;
            try
            {
                conn = await OpenDataBaseAsync();
                if (conn == null)
                    return -1;
                var settings = await conn.QueryAsync<AppSettings>("SELECT * FROM APPSETTINGS");

                if (settings.Count() >= 1)
                {
                    settings[0].LSCO = DateTime.Now.ToUniversalTime();
                    settings[0].SearchFilterType = 0;
                    return await conn.UpdateAsync(settings[0]);
                }
                else
                    return 0;
            }
            catch (Exception)
            {
                return -3;
            }
            finally
            {
                if (conn != null)
                    await conn.CloseAsync();
            }
        }

        public async Task<int> UpdateSettingFailuresAsync()
        {
            SQLiteAsyncConnection conn = null!;
            try
            {
                conn = await OpenDataBaseAsync();
                if (conn == null)
                    return -1;
                var settings = await conn.QueryAsync<AppSettings>("SELECT * FROM APPSETTINGS");

                if (settings.Count() >= 1)
                {

                    // Each call adds one, so after a reset by UpdateAppCSAsync three calls leave
                    // the value at 3.
                    settings[0].SearchFilterType += 1;
                    return await conn.UpdateAsync(settings[0]);
                }
                else
                    return 0;
            }
            catch (Exception)
            {
                return -3;
            }
            finally
            {
                if (conn != null)
                    await conn.CloseAsync();
            }
        }


        public async Task<int> UpdateLocationAsync(string ipaddress)
        {
            var xml = new System.Xml.XmlDocument();
            // Assigned by the local function below, which the method reads after the fetch
            // completes; it stays empty if the fetch fails.
            string xmlstring = "";


            try
            {
                //https://ip-api.com/docs/api:xml

                //No need to run this in Task.Run since we wait for the Task to complete
                Task<bool> FetchXmlAsync()
                {
                    try
                    {
                        var url = new Uri($"http://ip-api.com/line/{ipaddress}?fields=82847"
                            + "&lang=en");
                        // Blocks on Result of the web read; any exception here is caught and
                        // turned into a false result.
                        xmlstring = new ClientLorraRo().ReadWebResponseStringAsync(url.ToString(), LorraRo_FileTypes.TXT).Result;
                        if (string.IsNullOrEmpty(xmlstring))
                            return Task.FromResult(false);

                        // Wrapping the text in one root element gives LoadXml a single document
                        // element to parse.
                        xmlstring = "<root>" + xmlstring + "</root>";
                        return Task.FromResult(true);
                    }
                    catch
                    {
                        return Task.FromResult(false);
                    }
                }

                // The returned bool is not checked; Wait blocks until the delegate has run, and
                // the local function finishes its work before returning an already completed task.
                Task.Factory.StartNew(FetchXmlAsync).Wait();

                // An empty string throws here, and the outer catch then returns -1.
                xml.LoadXml(xmlstring);

                //Get call data and save it to database!
                SQLiteAsyncConnection conn = null!;

                try
                {

                    conn = await OpenDataBaseAsync();
                    if (conn == null)
                        return -1;
                    var settings = await conn.QueryAsync<AppSettings>("SELECT * FROM APPSETTINGS");

                    if (settings.Count() >= 1)
                    {

                        // Each field keeps its stored value when the element text is empty;
                        // otherwise the upper-cased text is encrypted with AppGlobal.GetPassword.
                        // If an element is absent, nl[0] is null and the inner catch returns -3.
                        var nl = xml.GetElementsByTagName("country");
                        settings[0].CityName = (!string.IsNullOrEmpty(nl[0]!.InnerText) ?
                            TextEncryption.Encrypt(nl[0]!.InnerText.ToUpper(), AppGlobal.GetPassword) : settings[0].CityName)!;
                        nl = xml.GetElementsByTagName("regionName");
                        settings[0].RegionName = (!string.IsNullOrEmpty(nl[0]!.InnerText) ?
                            TextEncryption.Encrypt(nl[0]!.InnerText.ToUpper(), AppGlobal.GetPassword) : settings[0].RegionName)!;
                        nl = xml.GetElementsByTagName("city");
                        settings[0].CountryName = (!string.IsNullOrEmpty(nl[0]!.InnerText) ?
                            TextEncryption.Encrypt(nl[0]!.InnerText.ToUpper(), AppGlobal.GetPassword) : settings[0].CountryName)!;
                        nl = xml.GetElementsByTagName("zip");
                        // Unlike the other three fields, the zip value is encrypted without
                        // upper-casing.
                        settings[0].ZipCode = (!string.IsNullOrEmpty(nl[0]!.InnerText) ?
                            TextEncryption.Encrypt(nl[0]!.InnerText, AppGlobal.GetPassword) : settings[0].ZipCode)!;

                        // Success is reported only when exactly one row was updated; any other
                        // count falls through to return 0.
                        if (await conn.UpdateAsync(settings[0]) == 1)
                            return 1;

                    }
                    else
                        return 0;

                }
                catch (Exception)
                {
                    return -3;
                }
                finally
                {
                    if (conn != null)
                        await conn.CloseAsync();
                }


                return 0;

            }
            catch (Exception)
            {
                // Covers failures before the database step, such as the XML load.
                return -1;
            }
        }
    }
}
