/*
 * Reads single flags from the first row of the APPSETTINGS table and decides whether the app
 * counts as updated. Each method opens its own connection through OpenDataBaseAsync, loads every
 * row, uses only the first, and closes the connection in finally. Callers get a plain bool and
 * never see errors, because each failure is turned into a default. The defaults differ: an empty
 * table or an exception gives false except in IsMaleSettingAsync, and a null connection gives
 * false except in IsAppUpdated.
 */
using LorraRo.Models;
using SQLite;
using System.Xml.Serialization;

namespace LorraRo
{
    public partial class AppDatabase
    {

        /// <summary>
        /// Returns the first settings row's GameEnabled flag; an empty table, a null connection or
        /// any exception yields false.
        /// </summary>
        public async Task<bool> IsGoogleAdsEnabled()
        {
            SQLiteAsyncConnection? conn = null;
            try
            {
                conn = await OpenDataBaseAsync();
                if (conn != null)
                {
                    List<AppSettings> nb = await conn!.QueryAsync<AppSettings>("SELECT * FROM APPSETTINGS");
                    if (nb.Count == 0)
                    {
                        return false;
                    }
                    if (nb[0].GameEnabled) return true;
                    else return false;
                }
            }
            catch (Exception) { return false; }
            finally
            {
                // Closing in finally releases the connection on every path, including the early
                // returns inside try.
                if (conn != null) await conn.CloseAsync();
            }
            return false;
        }

        /// <summary>
        /// Returns the first row's IsMuted flag. Unlike the other readers, an empty table or an
        /// exception yields true, while a null connection still falls through to false.
        /// </summary>
        public async Task<bool> IsMaleSettingAsync()
        {
            SQLiteAsyncConnection? conn = null;
            try
            {
                conn = await OpenDataBaseAsync();
                if (conn != null)
                {
                    List<AppSettings> nb = await conn!.QueryAsync<AppSettings>("SELECT * FROM APPSETTINGS");
                    if (nb.Count == 0)
                    {
                        return true;
                    }
                    if (nb[0].IsMuted) return true;
                    else return false;
                }
            }
            catch (Exception) { return true; }
            finally
            {
                if (conn != null) await conn.CloseAsync();
            }
            return false;
        }

        /// <summary>
        /// Returns the first row's INVA flag, defaulting to false.
        /// </summary>
        public async Task<bool> IsNewVersionAvailableSettingAsync()
        {
            SQLiteAsyncConnection? conn = null;
            try
            {
                conn = await OpenDataBaseAsync();
                if (conn != null)
                {
                    List<AppSettings> nb = await conn!.QueryAsync<AppSettings>("SELECT * FROM APPSETTINGS");
                    if (nb.Count == 0)
                    {
                        return false;
                    }
                    if (nb[0].INVA) return true;
                    else return false;
                }
            }
            catch (Exception) { return false; }
            finally
            {
                if (conn != null) await conn.CloseAsync();
            }
            return false;
        }

        /// <summary>
        /// Returns the first row's PlayEnabled flag, defaulting to false.
        /// </summary>
        public async Task<bool> IsLorraRoAdsEnabledSettingAsync()
        {
            SQLiteAsyncConnection? conn = null;
            try
            {
                conn = await OpenDataBaseAsync();
                if (conn != null)
                {
                    List<AppSettings> nb = await conn!.QueryAsync<AppSettings>("SELECT * FROM APPSETTINGS");
                    if (nb.Count == 0)
                    {
                        return false;
                    }
                    if (nb[0].PlayEnabled) return true;
                    else return false;
                }
            }
            catch (Exception) { return false; }
            finally
            {
                if (conn != null) await conn.CloseAsync();
            }
            return false;
        }


        public async Task<bool> IsAppUpdated()
        {
            SQLiteAsyncConnection conn = null;

            try
            {
                conn = await OpenDataBaseAsync();
                if (conn != null)
                {

                    List<AppSettings> nb = await conn!.QueryAsync<AppSettings>("SELECT * FROM APPSETTINGS");

                    // Convert.ToInt32 throws on a non-numeric build string, and the catch below
                    // turns that into false.
                    int installedBuildString = Convert.ToInt32(AppInfo.Current.BuildString);
                    // A settings row still on its first run counts as updated; otherwise the builds
                    // are compared below.
                    if (nb.Count() > 0 && nb[0].IsFirstRun) return true;

                    // Example: app build 42 against a stored version of 41 returns true; equal
                    // values return false.
                    int buildString = await GetInstalledVersion();
                    if (installedBuildString != buildString) return true;

                    return false;
                }

            }
            catch (Exception) { return false; }
            finally
            {
                if (conn != null) await conn.CloseAsync();
            }

            // Reached only when no connection was opened, so a missing database counts as updated.
            return true;
        }

    }
}
