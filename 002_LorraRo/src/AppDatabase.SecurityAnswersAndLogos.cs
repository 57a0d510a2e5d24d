using SQLite;
using LorraRo.Models;

namespace LorraRo;

public partial class AppDatabase
{
    /// <summary>
    /// Gets the first stored status answer from the app settings asynchronously.
    /// </summary>
    /// <returns>A Task that represents the asynchronous operation. The task result contains the first status answer, or an empty string.</returns>
    public async Task<string> GetSecurityAnswer1SettingAsync()
    {
        // Declared outside the try so the finally block can still see and close a connection that
        // was opened before a later step failed.
        SQLiteAsyncConnection? database = null;
        try
        {
            database = await OpenDataBaseAsync();
            List<AppSettings> appsettings = new();

            // A null connection is treated like a missing settings row and yields an empty string.
            if (database != null) appsettings = await database.QueryAsync<AppSettings>("SELECT * FROM APPSETTINGS");
            else return "";

            // Only the first row is read, and extra rows are ignored. A null or empty
            // StatusAnswerOne comes back as "", so callers only ever see text or "".
            return appsettings.Count == 0 ? "" : !string.IsNullOrEmpty(appsettings[0].StatusAnswerOne) ? appsettings[0].StatusAnswerOne : "";
        }
        catch (Exception)
        {
            // Every failure, such as an open error or a failed query, is mapped to "". Callers
            // therefore cannot tell a failure apart from an unset value.
            return "";
        }
        finally
        {
            // Runs on every exit path, including the early empty return and a caught exception, so
            // each call never leaves its own connection open.
            if (database != null) await database.CloseAsync();
        }
    }

    /// <summary>
    /// Gets the second stored status answer from the app settings asynchronously.
    /// </summary>
    /// <returns>The second status answer as a string, or an empty string.</returns>
    public async Task<string> GetSecurityAnswer2SettingAsync()
    {
        SQLiteAsyncConnection? database = null;
        try
        {
            database = await OpenDataBaseAsync();
            List<AppSettings> appsettings = new();

            if (database != null) appsettings = await database.QueryAsync<AppSettings>("SELECT * FROM APPSETTINGS");
            else return "";

            // Uses the same first-row rule for StatusAnswerTwo, with null or empty mapped to "".
            return appsettings.Count == 0 ? "" : !string.IsNullOrEmpty(appsettings[0].StatusAnswerTwo) ? appsettings[0].StatusAnswerTwo : "";
        }
        catch (Exception)
        {
            return "";
        }
        finally
        {
            if (database != null) await database.CloseAsync();
        }
    }

    /// <summary>
    /// Gets the channel label from the AppSettings table in the database.
    /// </summary>
    /// <returns>The channel label.</returns>
    public async Task<string> GetLorraRoLogoServerFileSettingAsync()
    {
        SQLiteAsyncConnection? database = null;
        try
        {
            database = await OpenDataBaseAsync();
            List<AppSettings> appsettings = new();

            if (database != null) appsettings = await database.QueryAsync<AppSettings>("SELECT * FROM APPSETTINGS");
            else return "";

            // Unlike the other readers, this one returns ChannelLabel exactly as stored, with no
            // empty check.
            return appsettings.Count == 0 ? "" : appsettings[0].ChannelLabel;
        }
        catch (Exception)
        {
            return "";
        }
        finally
        {
            if (database != null) await database.CloseAsync();
        }
    }

    /// <summary>
    /// Gets the platform name from the database.
    /// </summary>
    /// <returns>A Task representing the asynchronous operation. The task result contains the platform name.</returns>
    public async Task<string> GetProductLogoSettingAsync()
    {
        SQLiteAsyncConnection? database = null;
        try
        {
            database = await OpenDataBaseAsync();
            List<AppSettings> appsettings = new();

            if (database != null) appsettings = await database.QueryAsync<AppSettings>("SELECT * FROM APPSETTINGS");
            else return "";

            // Returns PlatformName exactly as stored, with no empty check.
            return appsettings.Count == 0 ? "" : appsettings[0].PlatformName;
        }
        catch (Exception)
        {
            return "";
        }
        finally
        {
            if (database != null) await database.CloseAsync();
        }
    }
    /// <summary>
    /// Gets the purchase info message from the database.
    /// </summary>
    /// <returns>A Task representing the asynchronous operation. The task result contains the purchase info message, or an empty string.</returns>
    public async Task<string> GetPageBackgroundPortraitImageSettingAsync()
    {
        SQLiteAsyncConnection? database = null;
        try
        {
            database = await OpenDataBaseAsync();
            List<AppSettings> appsettings = new();

            if (database != null) appsettings = await database.QueryAsync<AppSettings>("SELECT * FROM APPSETTINGS");
            else return "";

            // Uses the same first-row rule for PurchaseInfoMessage, with null or empty mapped to
            // "".
            return appsettings.Count == 0 ? "" : !string.IsNullOrEmpty(appsettings[0].PurchaseInfoMessage) ? appsettings[0].PurchaseInfoMessage : "";
        }
        catch (Exception)
        {
            return "";
        }
        finally
        {
            if (database != null) await database.CloseAsync();
        }
    }
}
