/*
 * Reads single values from the first row of the APPSETTINGS table, using partial methods of
 * AppDatabase. Every method follows the same pattern: it opens a fresh connection through
 * OpenDataBaseAsync, selects all rows, reads only the first row and closes the connection in a
 * finally block. Callers need no setup order, because each call opens and closes its own
 * connection. Any exception is swallowed and turned into a default value, 0 or an empty string.
 * That default is the same one returned when the table is empty, so callers cannot tell a failure
 * from an unset value.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using LorraRo.Models;
using SQLite;
using System.Security.Cryptography;

namespace LorraRo
{
    public partial class AppDatabase
    {
        /// <summary>
        /// Returns DSSA from the first row. A missing connection, an empty table, a stored 0 and an
        /// exception all end up as 0.
        /// </summary>
        public async Task<int> GetDb_SubaccountsCreatedTodayAsync()
        {
            // Declared outside the try so the finally block can see whether a connection was
            // actually opened before closing it.
            SQLiteAsyncConnection conn = null;
            try
            {
                conn = await OpenDataBaseAsync();
                if (conn != null)
                {
                    // The whole table is read, but only index 0 is used, so any further rows are
                    // ignored.
                    var result = await conn.QueryAsync<AppSettings>("SELECT * FROM APPSETTINGS");
                    if (result.Count() > 0)
                    {
                        if (result[0].DSSA != 0)
                        {
                            return result[0].DSSA;
                        }
                    }
                }
                return 0;
            }
            catch (Exception)
            {
                return 0;
            }
            finally
            {
                // Closing in finally releases the connection on every return path, including those
                // that come from the catch block.
                if (conn != null) await conn.CloseAsync();
            }
        }

        /// <summary>
        /// Returns the Password column of the first row unchanged. A stored null is passed through
        /// as null, while a missing row or an error gives an empty string.
        /// </summary>
        public async Task<string> Get_GDSubaccountIDAsync()
        {
            SQLiteAsyncConnection conn = null;
            try
            {
                conn = await OpenDataBaseAsync();
                if (conn != null)
                {
                    var result = await conn.QueryAsync<AppSettings>("SELECT * FROM APPSETTINGS");
                    if (result.Count() > 0)
                    {
                        return result[0].Password;
                    }
                }
                return "";
            }
            catch (Exception)
            {
                return "";
            }
            finally
            {
                if (conn != null)
                {
                    await conn.CloseAsync();
                }
            }
        }

        /// <summary>
        /// A nonzero GameLongitude wins. Otherwise the text after the first comma in Locale is
        /// parsed with the current culture. For example, "12.5,34.25" yields 34.25 under a culture
        /// that uses a dot. If Locale has no comma, IndexOf gives -1, the substring starts at 0,
        /// and the whole string is parsed.
        /// </summary>
        public async Task<double> GetStoredLongitudeAsync()
        {
            SQLiteAsyncConnection conn = null;
            try
            {
                conn = await OpenDataBaseAsync();
                if (conn != null)
                {
                    var result = await conn.QueryAsync<AppSettings>("SELECT * FROM APPSETTINGS");
                    if (result.Count() > 0)
                    {

                        //if bigger than 0 use the variable
                        if (result[0].GameLongitude != 0)
                        {
                            return result[0].GameLongitude;
                        }

                        //else calculate it
                        if (!string.IsNullOrEmpty(result[0].Locale))
                        {
                            // Split the string at the comma and convert the latter part to double
                            double value = Convert.ToDouble(result[0].Locale.Substring(result[0].Locale.IndexOf(",") + 1));
                            return value;
                        }
                        // Reached when GameLongitude is 0 and Locale is null or empty.
                        return 0;
                    }
                }
                return 0;
            }
            catch (Exception)
            {
                return 0;
            }
            finally
            {
                if (conn != null)
                {
                    await conn.CloseAsync();
                }
            }
        }

        /// <summary>
        /// Returns the SessionSecret column of the first row as stored. A null value is passed
        /// through rather than mapped to an empty string.
        /// </summary>
        public async Task<string> GetLorraRoLoginPasswordSettingAsync()
        {
            SQLiteAsyncConnection conn = null;
            try
            {
                conn = await OpenDataBaseAsync();
                if (conn != null)
                {
                    var result = await conn.QueryAsync<AppSettings>("SELECT * FROM APPSETTINGS");
                    if (result.Count() > 0)
                    {

                        return result[0].SessionSecret;
                    }
                }
                return "";
            }
            catch (Exception)
            {
                return "";
            }
            finally
            {
                if (conn != null)
                {
                    await conn.CloseAsync();
                }
            }
        }

        /// <summary>
        /// Returns the region name kept in RegionName, decrypted with the app password when Decrypt is
        /// true. Null or empty values yield an empty string.
        /// </summary>
        public async Task<string> GetUserRegionNameSettingAsync(bool Decrypt)
        {
            SQLiteAsyncConnection conn = null;
            try
            {
                conn = await OpenDataBaseAsync();
                if (conn != null)
                {
                    var result = await conn.QueryAsync<AppSettings>("SELECT * FROM APPSETTINGS");
                    if (result.Count() > 0)
                    {
                        if (!string.IsNullOrEmpty(result[0].RegionName))
                        {
                            if (Decrypt)
                            {
                                // The stored value is decrypted with AppGlobal.GetPassword. Any
                                // exception raised while decrypting is caught below and becomes an
                                // empty string.
                                return TextEncryption.Decrypt(result[0].RegionName, AppGlobal.GetPassword);
                            }
                            return result[0].RegionName;
                        }
                    }
                }
                return "";
            }
            catch (Exception)
            {
                return "";
            }
            finally
            {
                if (conn != null)
                {
                    await conn.CloseAsync();
                }
            }
        }

        /// <summary>
        /// Returns ZipCode as stored. Null, empty, a missing row or an error all give an empty
        /// string.
        /// </summary>
        public async Task<string> GetZipCodeSettingAsync()
        {
            SQLiteAsyncConnection conn = null;
            try
            {
                conn = await OpenDataBaseAsync();
                if (conn != null)
                {
                    var result = await conn.QueryAsync<AppSettings>("SELECT * FROM APPSETTINGS");
                    if (result.Count() > 0)
                    {
                        if (!string.IsNullOrEmpty(result[0].ZipCode))
                        {
                            return result[0].ZipCode;
                        }
                    }
                }
                return "";
            }
            catch (Exception)
            {
                return "";
            }
            finally
            {
                if (conn != null)
                {
                    await conn.CloseAsync();
                }
            }
        }
    }
}
