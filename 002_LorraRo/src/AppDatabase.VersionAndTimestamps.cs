/*
 * Reads single values from the APPSETTINGS table: one string, one integer and three nullable
 * timestamps. Each method opens its own connection through OpenDataBaseAsync, queries every row,
 * takes one column from the first row and closes the connection in a finally block. No connection
 * is kept between calls, so the methods can be called in any order. A missing connection, an empty
 * table and any exception all produce the same fallback value (empty string, 0 or null), so
 * callers cannot tell a failure from an unset value.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using SQLite;
using LorraRo.Models;
using System.IO.Compression;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Web;

namespace LorraRo

{
    public partial class AppDatabase
    {
        public async Task<string> GetAdMobInterstitial2IdSettingAsync()
        {
            // Declared before the try so that the finally block can still see it and close it.
            SQLiteAsyncConnection conn = null;
            try
            {
                conn = await OpenDataBaseAsync();
                if (conn != null)
                {
                    // Only the first row is used later, and a SELECT with no ORDER BY does not fix
                    // row order, so the table is expected to hold one settings row.
                    var result = await conn.QueryAsync<AppSettings>
                        ("SELECT * FROM APPSETTINGS");
                    // An empty table returns the empty string instead of indexing into result[0],
                    // which would throw.
                    if (result.Count() == 0)
                    {
                       return "";
                    }
                    else
                    {
                        // Returns AdImageTwo as stored, so a null column value comes back as null
                        // rather than the empty-string fallback.
                        string sLALO = result[0].AdImageTwo;
                        return sLALO;
                    }
                }
                else
                {
                    return "";
                }
            }
            catch (Exception ex)
            {
                // Every exception, from opening or querying, is swallowed and mapped to the empty
                // string.
                return "";
            }
            finally
            {
                // Runs after the return value has been chosen, so the connection is closed on
                // every path where it was opened.
                if (conn != null)
                    await conn.CloseAsync();
            }
        }

        /// <summary>
        /// Returns the InitialVersion column; a stored 0 looks the same as the fallback for no
        /// connection, no row or an error.
        /// </summary>
        public async Task<int> GetPTBRAsync()
        {
            SQLiteAsyncConnection conn = null;

            try
            {
                conn = await OpenDataBaseAsync();
                if (conn != null)
                {
                    var result = await conn.QueryAsync<AppSettings>
                        ("SELECT * FROM APPSETTINGS");
                    if (result.Count() == 0)
                    {
                        return 0;
                    }
                    else
                    {
                        int sLALO = result[0].InitialVersion;
                        return sLALO;
                    }
                }
                else
                {
                    return 0;
                }
            }
            catch (Exception ex)
            {
                return 0;
            }
            finally
            {
                if (conn != null)
                    await conn.CloseAsync();
            }
        }
        /// <summary>
        /// 得到當時的LALO
        /// </summary>
        public async Task<DateTime?> GetLALOAsync()
        {
            // Same pattern as the methods above, but the fallback is null, which matches a null
            // LALO column.
            SQLiteAsyncConnection conn = null;
            try
            {
                conn = await OpenDataBaseAsync();
                if (conn != null)
                {
                    var result = await conn.QueryAsync<AppSettings>
                        ("SELECT * FROM APPSETTINGS");
                    if (result.Count() == 0)
                    {
                        return null;
                    }
                    else
                    {
                        // The column is already nullable, so an unset LALO passes through as null.
                        DateTime? sLALO = result[0].LALO;
                        return sLALO;
                    }
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                return null;
            }
            finally
            {
                if (conn != null)
                    await conn.CloseAsync();
            }
        }

        /// <summary>
        /// 得到當時的LAUO
        /// </summary>
        public async Task<DateTime?> GetLAUOAsync()
        {
            SQLiteAsyncConnection conn = null;
            try
            {
                conn = await OpenDataBaseAsync();
                if (conn != null)
                {
                    var result = await conn.QueryAsync<AppSettings>
                        ("SELECT * FROM APPSETTINGS");
                    if (result.Count() == 0)
                    {
                        return null;
                    }
                    else
                    {
                        // Reads LastAccessUpdateOn even though the local variable is named sLALO.
                        DateTime? sLALO = result[0].LastAccessUpdateOn;
                        return sLALO;
                    }
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                return null;
            }
            finally
            {
                if (conn != null)
                    await conn.CloseAsync();
            }
        }


        /// <summary>
        /// 得到當時的LAFO
        /// </summary>
        public async Task<DateTime?> GetLAFOAsync()
        {
            SQLiteAsyncConnection conn = null;
            try
            {
                conn = await OpenDataBaseAsync();
                if (conn != null)
                {
                    var result = await conn.QueryAsync<AppSettings>
                        ("SELECT * FROM APPSETTINGS");
                    if (result.Count() == 0)
                    {
                        return null;
                    }
                    else
                    {
                        // Reads the LAFO column of the first row.
                        DateTime? sLALO = result[0].LAFO;
                        return sLALO;
                    }
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                // Any failure returns null, the same value as a missing row or an unset column.
                return null;
            }
            finally
            {
                // Closes only a connection that was actually opened; conn stays null if opening
                // threw or returned null.
                if (conn != null)
                    await conn.CloseAsync();
            }
        }
    }
}
