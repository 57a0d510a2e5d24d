/*
 * Each method overwrites one column of the first row returned from the APPSETTINGS table and
 * reports the outcome as an integer code. All five follow the same pattern: open a connection with
 * OpenDataBaseAsync, read every row, change a single property on the first one, write it back with
 * UpdateAsync, and close the connection in a finally block. Every call opens and closes its own
 * connection, so no connection state is shared between calls. A positive result is the number of
 * rows UpdateAsync reports as updated. -1 means no connection was obtained, and -3 means an
 * exception was caught.
 */
using LorraRo.Models;
using SQLite;
namespace LorraRo
{
    public partial class AppDatabase
    {
        /// <summary>
        /// Stores emailaddress in UserName. The result is 0 when the table has no rows, so no row
        /// is ever inserted.
        /// </summary>
        public async Task<int> ChangeAppSettingsUserEmail(string emailaddress)
        {

            SQLiteAsyncConnection db = null;
            int result = 0;
            try
            {

                // Opening inside the try means a failure while opening is also reported as -3
                // rather than thrown to the caller.
                db = await OpenDataBaseAsync();
                if (db != null)
                {
                    var TAppSettings = await db.QueryAsync<AppSettings>("SELECT * FROM APPSETTINGS");
                    // Only element 0 is edited; any further rows stay unchanged. Because
                    // UpdateAsync locates the row by the mapped primary key, that row must already
                    // exist.
                    if (TAppSettings.Count() >= 1)
                    {
                        TAppSettings[0].UserName = emailaddress;
                        // The result counts the rows changed by the update, which is normally 1
                        // for a single existing row.
                        result = await db.UpdateAsync(TAppSettings[0], typeof(AppSettings));
                    }
                    else
                    {
                        result = 0;
                    }

                }
                else
                {
                    // A null connection skips the query entirely, and the finally block then has
                    // nothing to close.
                    result = -1;
                }


            }
            catch (Exception ex)
            {
                // Any exception from opening, querying or updating lands here. Its details are
                // dropped, and only the code -3 is returned.
                result = -3;
            }
            finally
            {
                // Closing in finally releases the connection on success, on an empty table and
                // after a caught exception alike.
                if (db != null)
                    await db.CloseAsync();
            }
            return result;
        }
        /// <summary>
        /// Writes UserID into UserIdentifier. The return codes match the other methods: 0 for an
        /// empty table, -1 for no connection, and -3 for an exception.
        /// </summary>
        public async Task<int> ChangeAppSettingsUserID(string UserID)
        {

            SQLiteAsyncConnection db = null;
            int result = 0;
            try
            {

                db = await OpenDataBaseAsync();
                if (db != null)
                {
                    var TAppSettings = await db.QueryAsync<AppSettings>("SELECT * FROM APPSETTINGS");
                    if (TAppSettings.Count() >= 1)
                    {
                        TAppSettings[0].UserIdentifier = UserID;
                        result = await db.UpdateAsync(TAppSettings[0], typeof(AppSettings));
                    }
                    else
                    {
                        result = 0;
                    }

                }
                else
                {
                    result = -1;
                }


            }
            catch (Exception ex)
            {
                result = -3;
            }
            finally
            {
                if (db != null)
                    await db.CloseAsync();
            }
            return result;
        }
        /// <summary>
        /// The value passed as LorraRoLoginPassword is stored in the SessionSecret column.
        /// </summary>
        public async Task<int> ChangeAppSettingsLorraRoLoginPassword(string LorraRoLoginPassword)
        {

            SQLiteAsyncConnection db = null;
            int result = 0;
            try
            {

                db = await OpenDataBaseAsync();
                if (db != null)
                {
                    var TAppSettings = await db.QueryAsync<AppSettings>("SELECT * FROM APPSETTINGS");
                    if (TAppSettings.Count() >= 1)
                    {
                        TAppSettings[0].SessionSecret = LorraRoLoginPassword;
                        result = await db.UpdateAsync(TAppSettings[0], typeof(AppSettings));
                    }
                    else
                    {
                        result = 0;
                    }

                }
                else
                {
                    result = -1;
                }


            }
            catch (Exception ex)
            {
                result = -3;
            }
            finally
            {
                if (db != null)
                    await db.CloseAsync();
            }
            return result;
        }
        /// <summary>
        /// The value passed as AppPIN is written to AccountName, not to a column with a PIN-like
        /// name.
        /// </summary>
        public async Task<int> ChangeAppSettingsAppPIN(string AppPIN)
        {

            SQLiteAsyncConnection db = null;
            int result = 0;
            try
            {

                db = await OpenDataBaseAsync();
                if (db != null)
                {
                    var TAppSettings = await db.QueryAsync<AppSettings>("SELECT * FROM APPSETTINGS");
                    if (TAppSettings.Count() >= 1)
                    {
                        TAppSettings[0].AccountName = AppPIN;
                        // APMO receives the current time converted to UTC in the same update, so
                        // both columns change together or not at all.
                        TAppSettings[0].APMO = DateTime.Now.ToUniversalTime();
                        result = await db.UpdateAsync(TAppSettings[0], typeof(AppSettings));
                    }
                    else
                    {
                        result = 0;
                    }

                }
                else
                {
                    result = -1;
                }


            }
            catch (Exception ex)
            {
                result = -3;
            }
            finally
            {
                if (db != null)
                    await db.CloseAsync();
            }
            return result;
        }
        /// <summary>
        /// The value passed as AppPassword is stored in PhotoDirectory.
        /// </summary>
        public async Task<int> ChangeAppSettingsAppPassword(string AppPassword)
        {

            SQLiteAsyncConnection db = null;
            int result = 0;
            try
            {

                db = await OpenDataBaseAsync();
                if (db != null)
                {
                    var TAppSettings = await db.QueryAsync<AppSettings>("SELECT * FROM APPSETTINGS");
                    if (TAppSettings.Count() >= 1)
                    {
                        TAppSettings[0].PhotoDirectory = AppPassword;
                        result = await db.UpdateAsync(TAppSettings[0], typeof(AppSettings));
                    }
                    else
                    {
                        // This method alone returns -2 for an empty table, where the other four
                        // return 0.
                        result = -2;
                    }

                }
                else
                {
                    result = -1;
                }


            }
            catch (Exception ex)
            {
                result = -3;
            }
            finally
            {
                if (db != null)
                    await db.CloseAsync();
            }
            return result;
        }
    }
}
