/*
 * Reads single values from the APPSETTINGS table of a local SQLite database. Every method follows
 * the same path: it opens a connection with OpenDataBaseAsync, selects all rows, reads only the
 * first row, and closes the connection in a finally block. A failed open, an empty table, an empty
 * field and any exception all give the same fallback, which is string.Empty for text and null
 * otherwise. Callers therefore cannot tell a missing value from an error.
 */
using Microsoft.VisualBasic;
using LorraRo.Models;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using static System.Net.Mime.MediaTypeNames;

namespace LorraRo;

public partial class AppDatabase
{
    // 使用 async Task<> Method() 方式會等指定資料處理完後，才會往下繼
    public async Task<string> GetApplicationMarketUrlAsync()
    {
        // The connection is declared outside the try block so that finally can close it even when
        // the query throws. If opening fails, it stays null and finally skips the close.
        SQLiteAsyncConnection? db = null;

        try
        {
            db = await OpenDataBaseAsync();

            if (db == null)
            {
                return string.Empty;
            }

            // Every row is read but only the first is used, so the table is treated as holding one
            // settings row.
            List<AppSettings> APS = await db.QueryAsync<AppSettings>("SELECT * FROM APPSETTINGS");

            if (APS.Count() == 0)
            {
                return string.Empty;
            }

            // A null URL and an empty URL both become string.Empty.
            if (!string.IsNullOrEmpty(APS[0].ApplicationMarketUrl))
            {
                return APS[0].ApplicationMarketUrl;
            }
            else
            {
                return string.Empty;
            }

        }
        catch (Exception ex)
        {
            // Any exception is swallowed here and reported the same way as "no data". This
            // includes a failure inside OpenDataBaseAsync.
            return string.Empty;
        }
        finally
        {
            if (db != null)
            {
                // Closing in finally releases the connection on every exit path, including the
                // early returns inside try.
                await db.CloseAsync();
            }
        }
    }

    // 使用 async Task<> Method() 方式會等指定資料處理完後，才會往下繼
    public async Task<string> GetAppLanguageSettingAsync()
    {
        SQLiteAsyncConnection? db = null;

        try
        {
            db = await OpenDataBaseAsync();

            if (db == null)
            {
                return string.Empty;
            }

            List<AppSettings> APS = await db.QueryAsync<AppSettings>("SELECT * FROM APPSETTINGS");

            if (APS.Count() == 0)
            {
                return string.Empty;
            }

            // The value returned is the UpdateLink column. As above, a null or empty value becomes
            // string.Empty.
            if (!string.IsNullOrEmpty(APS[0].UpdateLink))
            {
                return APS[0].UpdateLink;
            }
            else
            {
                return string.Empty;
            }

        }
        catch (Exception ex)
        {
            return string.Empty;
        }
        finally
        {
            if (db != null)
            {
                await db.CloseAsync();
            }
        }
    }
    // 使用 async Task<> Method() 方式會等指定資料處理完後，才會往下繼
    public async Task<DateTime?> GetAppPinModifiedOnAsync()
    {
        SQLiteAsyncConnection? db = null;

        try
        {
            db = await OpenDataBaseAsync();

            if (db == null)
            {
                return null;
            }

            List<AppSettings> APS = await db.QueryAsync<AppSettings>("SELECT * FROM APPSETTINGS");

            if (APS.Count() == 0)
            {
                return null;
            }

            // APMO is returned exactly as stored. A null result therefore means there is no row,
            // no value in the column, or an error occurred.
            return APS[0].APMO; 
        }
        catch (Exception ex)
        {
            return null;
        }
        finally
        {
            if (db != null)
            {
                await db.CloseAsync();
            }
        }
    }

    // 使用 async Task<> Method() 方式會等指定資料處理完後，才會往下繼
    public async Task<DateTime?> GetED()
    {
        SQLiteAsyncConnection? db = null;

        try
        {
            db = await OpenDataBaseAsync();

            if (db == null)
            {
                return null;
            }

            List<AppSettings> APS = await db.QueryAsync<AppSettings>("SELECT * FROM APPSETTINGS");

            if (APS.Count() == 0)
            {
                return null;
            }

            // This check gives the same result as returning ExpiryDate directly, because null
            // stays null either way.
            if (APS[0].ExpiryDate.HasValue)
            {
                return APS[0].ExpiryDate;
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
            if (db != null)
            {
                await db.CloseAsync();
            }
        }
    }

    // 使用 async Task<> Method() 方式會等指定資料處理完後，才會往下繼
    public async Task<AppSettings?> GetAppSettings()
    {
        SQLiteAsyncConnection? db = null;

        try
        {
            db = await OpenDataBaseAsync();

            if (db == null)
            {
                return null;
            }

            List<AppSettings> AppSettingss = await db.QueryAsync<AppSettings>("SELECT * FROM APPSETTINGS");

            // A count below one is the empty-table case. Otherwise the whole first row is
            // returned, so a caller gets every column from a single query.
            if (AppSettingss.Count() < 1)
            {
                return null;
            }

            return AppSettingss[0];

        }
        catch (Exception ex)
        {
            return null;
        }
        finally
        {
            if (db != null)
            {
                await db.CloseAsync();
            }
        }
    }
}
