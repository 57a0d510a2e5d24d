/*
 * Writes single values into the first row of the APPSETTINGS table in the local SQLite database.
 * Each method opens a connection through OpenDataBaseAsync, reads every settings row, changes
 * fields on the first row only, saves that row with UpdateAsync, and closes the connection in its
 * finally block. The result is the updated-row count from UpdateAsync, or a zero or negative code
 * for a failure, so callers must check the value before treating it as a count.
 */
using SQLite;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace LorraRo
{
    public partial class AppDatabase
    {
        /// <summary>
        /// Stores SecurityQuestion2 in StatusQueryTwo. Returns -1 when no connection opens, 0 when
        /// the table is empty, -3 on any exception, and otherwise the row count from UpdateAsync.
        /// </summary>
        public async Task<int> UpdateSecurityQuestion2(string SecurityQuestion2)
        {
            // Declared outside the try so that finally can close it; it stays null if opening
            // returns null or throws.
            SQLiteAsyncConnection database = null;
            

            try 
			{
                database = await OpenDataBaseAsync();
                if (database == null)
                    return -1;

                var AppSetting = await database.QueryAsync<Models.AppSettings>("SELECT * FROM APPSETTINGS");
                // With an empty table Count() is 0, so the method returns 0, the same value
                // UpdateAsync gives when no row matched; finally still closes the connection.
                if (AppSetting.Count() < 1)
                    return 0;

                // Only the first row returned is changed; any further rows are left as they are.
                AppSetting[0].StatusQueryTwo = SecurityQuestion2;
                // UpdateAsync matches the row by its primary key and returns how many rows it
                // changed.
                int count = await database.UpdateAsync(AppSetting[0], typeof(Models.AppSettings));

                return count;
            }
			catch 
			{
                // Any failure in opening, querying or updating is swallowed and reported as -3.
                return -3;
            }
			finally 
			{
                // Runs on every return path, including the early -1 and 0 returns.
                if (database != null)
                    await database.CloseAsync();
            }

        }

        /// <summary>
        /// Follows the same steps and return codes as UpdateSecurityQuestion2, but writes
        /// ServiceServerCode into StartingStarCount.
        /// </summary>
        public async Task<int> UpdateServiceServerCode(int ServiceServerCode)
        {
            SQLiteAsyncConnection database = null;


            try
            {
                database = await OpenDataBaseAsync();
                if (database == null)
                    return -1;

                var AppSetting = await database.QueryAsync<Models.AppSettings>("SELECT * FROM APPSETTINGS");
                if (AppSetting.Count() < 1)
                    return 0;

                AppSetting[0].StartingStarCount = ServiceServerCode;
                int count = await database.UpdateAsync(AppSetting[0], typeof(Models.AppSettings));

                return count;
            }
            catch
            {
                return -3;
            }
            finally
            {
                if (database != null)
                    await database.CloseAsync();
            }

        }

        /// <summary>
        /// Follows the same steps and return codes, but writes WebSiteCode into WeeklyStarCount.
        /// </summary>
        public async Task<int> UpdateWebSiteCode(int WebSiteCode)
        {
            SQLiteAsyncConnection database = null;


            try
            {
                database = await OpenDataBaseAsync();
                if (database == null)
                    return -1;

                var AppSetting = await database.QueryAsync<Models.AppSettings>("SELECT * FROM APPSETTINGS");
                if (AppSetting.Count() < 1)
                    return 0;

                AppSetting[0].WeeklyStarCount = WebSiteCode;
                int count = await database.UpdateAsync(AppSetting[0], typeof(Models.AppSettings));

                return count;
            }
            catch
            {
                return -3;
            }
            finally
            {
                if (database != null)
                    await database.CloseAsync();
            }

        }

        /// <summary>
        /// Sets four fields on one row and saves them with a single UpdateAsync call, so all four
        /// reach the database in one statement.
        /// </summary>
        public async Task<int> UpdateAdvertisementSettings(bool displayLorraRoAds, bool displayGoogleAds, DateTime DisplayGoogleAdsFromUTC, bool displayAmazonAds)
        {
            SQLiteAsyncConnection database = null;


            try
            {
                database = await OpenDataBaseAsync();
                if (database == null)
                    return -1;

                var AppSetting = await database.QueryAsync<Models.AppSettings>("SELECT * FROM APPSETTINGS");
                if (AppSetting.Count() < 1)
                    return 0;

                AppSetting[0].PlayEnabled = displayLorraRoAds;
                AppSetting[0].GameEnabled = displayGoogleAds;
                // DisplayGoogleAdsFromUTC is stored as given; no conversion to UTC happens here.
                AppSetting[0].GrantFromDate = DisplayGoogleAdsFromUTC;
                AppSetting[0].AudioEnabled = displayAmazonAds;
                int count = await database.UpdateAsync(AppSetting[0], typeof(Models.AppSettings));

                return count;
            }
            catch (Exception)
            {
                return -3;
            }
            finally
            {
                if (database != null)
                    await database.CloseAsync();
            }

        }

        /// <summary>
        /// Unlike the other updates, both "cannot open" and "no settings row" return
        /// ExecutionResult.SQLExecutionError here, so callers cannot tell them apart; a thrown exception still
        /// gives -3.
        /// </summary>
        public async Task<int> UpdateAppSettingsProductExpiryDate(DateTime? ProductExpiryDate_UniversalTime)
        {
            SQLiteAsyncConnection database = null;

            try
            {
                database = await this.OpenDataBaseAsync();
                if (database == null)
                    return (int)ExecutionResult.SQLExecutionError;

                var AppSetting = await database.QueryAsync<Models.AppSettings>("SELECT * FROM APPSETTINGS");
                if (AppSetting.Count() < 1)
                    return (int)ExecutionResult.SQLExecutionError;

                // A null argument clears ExpiryDate on the stored row.
                AppSetting[0].ExpiryDate = ProductExpiryDate_UniversalTime;
                int count = await database.UpdateAsync(AppSetting[0], typeof(Models.AppSettings));
                return count;
            }
            catch
            {
                return (int)-3;
            }
            finally
            {
                if (database != null)
                    await database.CloseAsync();
            }
        }
    }
}
