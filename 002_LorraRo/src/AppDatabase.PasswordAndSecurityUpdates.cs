/*
 * Writes single values into the first AppSettings row: PhotoDirectory (with a UTC time in
 * PurchaseMadeOn), UpdateLink, StatusQueryOne, StatusAnswerOne and StatusAnswerTwo. Each of the
 * five methods opens its own connection through OpenDataBaseAsync, reads all APPSETTINGS rows,
 * changes one property on the first, writes that object back, then closes the connection in
 * finally. All of them share one result scheme: -1 when no connection is obtained, -3 when an
 * exception is thrown, otherwise the row count from UpdateAsync, which stays 0 when the table is
 * empty.
 */
using LorraRo.Models;
using SQLite;

namespace LorraRo;

public partial class AppDatabase
{
    /// <summary>
    /// Stores the argument in PhotoDirectory and stamps PurchaseMadeOn in the same update, so both
    /// columns change in one write.
    /// </summary>
    public async Task<int> UpdatePasswordAsync(string AppPassword)
    {
        // Declared outside try so that finally can still close the connection after the -3 return.
        SQLiteAsyncConnection? db = null;
        // Stays 0 when APPSETTINGS has no rows, so an empty table yields 0 rather than an error
        // code.
        int rows = 0;
        try
        {
            db = await OpenDataBaseAsync();
            if (db == null)
            {
                return -1;
            }
            // Loads every row although only items[0] is used; with no ORDER BY, the first row is
            // whichever one SQLite returns first.
            List<AppSettings> items = await db.QueryAsync<AppSettings>($"SELECT * FROM APPSETTINGS");
            if (items.Count >= 1)
            {
                items[0].PhotoDirectory = AppPassword;
                // DateTime.Now.ToUniversalTime() gives the current instant expressed as UTC.
                items[0].PurchaseMadeOn = DateTime.Now.ToUniversalTime();
                // UpdateAsync writes the whole object back, matched by its primary key, so the
                // other columns are rewritten with the values just read.
                rows = await db.UpdateAsync(items[0], typeof(AppSettings));
            }
        }
        catch
        {
            // Any failure in opening, querying or updating maps to -3; the finally block still
            // runs before this value reaches the caller.
            return -3;
        }
        finally
        {
            if (db != null)
            {
                await db.CloseAsync();
            }
        }

        return rows;
    }

    public async Task<int> UpdateAppLanguageAsync(string UserSelectedAppLanguage)
    {
        SQLiteAsyncConnection? db = null;
        int rows = 0;
        try
        {
            db = await OpenDataBaseAsync();
            if (db == null)
            {
                return -1;
            }
            List<AppSettings> items = await db.QueryAsync<AppSettings>($"SELECT * FROM APPSETTINGS");
            if (items.Count >= 1)
            {
                // The chosen language goes into UpdateLink; unlike the first method, no timestamp
                // is changed.
                items[0].UpdateLink = UserSelectedAppLanguage;
                rows = await db.UpdateAsync(items[0], typeof(AppSettings));
            }
        }
        catch
        {
            return -3;
        }
        finally
        {
            if (db != null)
            {
                await db.CloseAsync();
            }
        }

        return rows;
    }


    public async Task<int> UpdateSecurityQuestion1Async(string SecurityQuestion1)
    {
        SQLiteAsyncConnection? db = null;
        int rows = 0;
        try
        {
            db = await OpenDataBaseAsync();
            if (db == null)
            {
                return -1;
            }
            List<AppSettings> items = await db.QueryAsync<AppSettings>($"SELECT * FROM APPSETTINGS");
            if (items.Count >= 1)
            {
                // Only StatusQueryOne is replaced; the answer columns keep their stored values.
                items[0].StatusQueryOne = SecurityQuestion1;
                rows = await db.UpdateAsync(items[0], typeof(AppSettings));
            }
        }
        catch
        {
            return -3;
        }
        finally
        {
            if (db != null)
            {
                await db.CloseAsync();
            }
        }

        return rows;
    }


    public async Task<int> UpdateSecurityAnswer1Async(string SecurityAnswer1)
    {
        SQLiteAsyncConnection? db = null;
        int rows = 0;
        try
        {
            db = await OpenDataBaseAsync();
            if (db == null)
            {
                return -1;
            }
            List<AppSettings> items = await db.QueryAsync<AppSettings>($"SELECT * FROM APPSETTINGS");
            if (items.Count >= 1)
            {
                // StatusAnswerOne is written as given, with no change to the string before
                // storing.
                items[0].StatusAnswerOne = SecurityAnswer1;
                rows = await db.UpdateAsync(items[0], typeof(AppSettings));
            }
        }
        catch
        {
            return -3;
        }
        finally
        {
            if (db != null)
            {
                await db.CloseAsync();
            }
        }

        return rows;
    }


    public async Task<int> UpdateSecurityAnswer2Async(string SecurityAnswer2)
    {
        SQLiteAsyncConnection? db = null;
        int rows = 0;
        try
        {
            db = await OpenDataBaseAsync();
            if (db == null)
            {
                return -1;
            }
            List<AppSettings> items = await db.QueryAsync<AppSettings>($"SELECT * FROM APPSETTINGS");
            if (items.Count >= 1)
            {
                items[0].StatusAnswerTwo = SecurityAnswer2;

                rows = await db.UpdateAsync(items[0], typeof(AppSettings));
            }
        }
        catch
        {
            return -3;
        }
        finally
        {
            if (db != null)
            {
                await db.CloseAsync();
            }
        }

        return rows;
    }
}
