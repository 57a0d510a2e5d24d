/*
 * Reads or changes single fields of the first APPSETTINGS row. Each method opens its own
 * connection, queries every row, uses only the first row, and closes the connection in a finally
 * block, so it is released on success, early return or exception. No state is kept between calls.
 * The readers turn failures into an empty string or null, while the writer returns distinct
 * integer codes.
 */
using LorraRo.Models;
using SQLite;
using System.Linq;

namespace LorraRo;

public partial class AppDatabase
{
    #region Account settings

    /// <summary>
    /// Returns UpdateAsync's count of updated rows; -1 means no connection, -3 an exception and 0
    /// an empty table.
    /// </summary>
    public async Task<int> DisableGoogleAdsSettingAsync()
    {
        SQLiteAsyncConnection conn = null;

        try
        {
            conn = await OpenDataBaseAsync();
            if (conn is null) return -1;
            var item = await conn.QueryAsync<AppSettings>("SELECT * FROM APPSETTINGS");
            if (item.Count() >= 1)
            {
                item[0].GameEnabled = false;
                return await conn.UpdateAsync(item[0], typeof(AppSettings));
            }
        }
        catch
        {
            return -3;
        }
        finally
        {
            if (conn is not null) await conn.CloseAsync();
        }

        return 0;
    }

    public async Task<string> GetAppSelectedCountryNameAsync()
    {
        string fAuthKeyAlpha;
        SQLiteAsyncConnection conn = null;

        try
        {
            conn = await OpenDataBaseAsync();
            if (conn is null) return "";
            var item = await conn.QueryAsync<AppSettings>("SELECT * FROM APPSETTINGS");
            if (item.Count() == 0) return "";
            // A null AccountCode is turned into an empty string here, so this method never returns
            // null.
            if (string.IsNullOrEmpty(item[0].AccountCode)) return "";
            fAuthKeyAlpha = item[0].AccountCode;
            return fAuthKeyAlpha;
        }
        catch (Exception)
        {
            return "";
        }
        finally
        {
            if (conn is not null) await conn.CloseAsync();
        }
    }

    /// <summary>
    /// Returns the first row's AccountName; unlike the method above, a null value is passed through
    /// unchanged.
    /// </summary>
    public async Task<string> GetAppPinSettingAsync()
    {
        string fAuthKeyBravo;
        SQLiteAsyncConnection conn = null;

        try
        {
            conn = await OpenDataBaseAsync();
            if (conn is null) return "";
            var item = await conn.QueryAsync<AppSettings>("SELECT * FROM APPSETTINGS");
            if (item.Count() == 0) return "";
            fAuthKeyBravo = item[0].AccountName;
            return fAuthKeyBravo;
        }
        catch (Exception)
        {
            return "";
        }
        finally
        {
            if (conn is not null) await conn.CloseAsync();
        }
    }

    /// <summary>
    /// Returns null for no connection, no row or an exception, so callers get the same null for a
    /// failure as for an unset PurchaseMadeOn.
    /// </summary>
    public async Task<DateTime?> GetPurchaseMadeOnAsync()
    {
        DateTime? purchaseMadeOn;
        SQLiteAsyncConnection conn = null;

        try
        {
            conn = await OpenDataBaseAsync();
            if (conn is null) return default;
            var item = await conn.QueryAsync<AppSettings>("SELECT * FROM APPSETTINGS");
            if (item.Count() == 0) return default;
            purchaseMadeOn = item[0].PurchaseMadeOn;
            return purchaseMadeOn;
        }
        catch (Exception)
        {
            return default;
        }
        finally
        {
            if (conn is not null) await conn.CloseAsync();
        }
    }

    /// <summary>
    /// Returns the first row's PhotoDirectory, passing null through, with the same empty-string
    /// fallbacks as the other string readers.
    /// </summary>
    public async Task<string> GetAppPasswordSettingAsync()
    {
        string fAuthKeyDelta;
        SQLiteAsyncConnection conn = null;

        try
        {
            conn = await OpenDataBaseAsync();
            if (conn is null) return "";
            var item = await conn.QueryAsync<AppSettings>("SELECT * FROM APPSETTINGS");
            if (item.Count() == 0) return "";
            fAuthKeyDelta = item[0].PhotoDirectory;
            return fAuthKeyDelta;
        }
        catch (Exception)
        {
            return "";
        }
        finally
        {
            if (conn is not null) await conn.CloseAsync();
        }
    }

    #endregion Account settings
}
