/*
 * Each public method here writes one string into one column of the first AppSettings row and
 * reports the outcome as an integer. All five follow the same steps: open a connection through
 * OpenDataBaseAsync, read every row of APPSETTINGS, change a single property on the first row,
 * write it back with UpdateAsync, and close the connection in a finally block. The codes are -1
 * when no connection is returned, -3 on any exception, -4 on null or empty input (only for the
 * last three methods), 0 when the table has no rows, and otherwise the value UpdateAsync returns.
 */
using System.Linq;
using System.Threading.Tasks;
using LorraRo.Models;
using SQLite;

namespace LorraRo
{
    public partial class AppDatabase
    {
        /// <summary>
        /// Puts its argument into PlatformName; unlike the last three methods it does not reject a
        /// null or empty argument first.
        /// </summary>
        public async Task<int> UpdateProductlogo(string ProductlogoFileName)
        {
            SQLiteAsyncConnection conn = null;
            try
            {
                conn = await OpenDataBaseAsync();

                if (conn is null)
                    return -1;

                // Every row is loaded, but only the first one returned is changed, so any later
                // rows keep their old values.
                var existing = await conn.QueryAsync<AppSettings>("SELECT * FROM APPSETTINGS");

                // With an empty table nothing is inserted; control reaches the final return 0
                // after the connection is closed.
                if(existing.Count() >= 1)
                {
                    existing[0].PlatformName = ProductlogoFileName;
                    // UpdateAsync matches the row by its primary key and returns the number of
                    // rows updated, normally 1.
                    return await conn.UpdateAsync(existing[0], typeof(AppSettings));

                }
            }
            catch
            {
                // Any failure, including one thrown while opening, becomes -3; the finally block
                // still runs afterwards.
                return -3;
            }
            finally
            {
                // Runs on every exit; when opening returned null or threw, conn is still null and
                // there is nothing to close.
                if (conn is not null)
                    await conn.CloseAsync();
            }

            return 0;
        }


        /// <summary>
        /// Same steps as above, but the value goes into ChannelLabel.
        /// </summary>
        public async Task<int> UpdateLorraRoLogoServerFile(string LorraRoLogoServerFileName)
        {
            SQLiteAsyncConnection conn = null;
            try
            {
                conn = await OpenDataBaseAsync();

                if (conn is null)
                    return -1;

                var existing = await conn.QueryAsync<AppSettings>("SELECT * FROM APPSETTINGS");

                if (existing.Count() >= 1)
                {
                    existing[0].ChannelLabel = LorraRoLogoServerFileName;
                    return await conn.UpdateAsync(existing[0], typeof(AppSettings));

                }
            }
            catch
            {
                return -3;
            }
            finally
            {
                if (conn is not null)
                    await conn.CloseAsync();
            }

            return 0;
        }


        public async Task<int> UpdateLorraRoLogoLocal(string filename)
        {
            // Rejected with -4 before any connection is opened, so nothing needs closing.
            if (string.IsNullOrEmpty(filename))
                return -4;

            SQLiteAsyncConnection conn = null;
            try
            {
                conn = await OpenDataBaseAsync();

                if (conn is null)
                    return -1;

                var existing = await conn.QueryAsync<AppSettings>("SELECT * FROM APPSETTINGS");

                if (existing.Count() >= 1)
                {
                    // The filename is stored in LimitMessage.
                    existing[0].LimitMessage = filename;
                    return await conn.UpdateAsync(existing[0], typeof(AppSettings));

                }
            }
            catch
            {
                return -3;
            }
            finally
            {
                if (conn is not null)
                    await conn.CloseAsync();
            }

            return 0;
        }


        /// <summary>
        /// Same checks and codes as UpdateLorraRoLogoLocal; the value goes into
        /// PurchaseInfoMessage.
        /// </summary>
        public async Task<int> UpdateLorraRoLogoFile(string filename)
        {
            if (string.IsNullOrEmpty(filename))
                return -4;

            SQLiteAsyncConnection conn = null;
            try
            {
                conn = await OpenDataBaseAsync();

                if (conn is null)
                    return -1;

                var existing = await conn.QueryAsync<AppSettings>("SELECT * FROM APPSETTINGS");

                if (existing.Count() >= 1)
                {
                    existing[0].PurchaseInfoMessage = filename;
                    return await conn.UpdateAsync(existing[0], typeof(AppSettings));

                }
            }
            catch
            {
                return -3;
            }
            finally
            {
                if (conn is not null)
                    await conn.CloseAsync();
            }

            return 0;
        }



        public async Task<int> UpdateEmailAddress(string emailaddress)
        {
            if (string.IsNullOrEmpty(emailaddress))
                return -4;

            SQLiteAsyncConnection conn = null;
            try
            {
                conn = await OpenDataBaseAsync();

                if (conn is null)
                    return -1;

                var existing = await conn.QueryAsync<AppSettings>("SELECT * FROM APPSETTINGS");

                if (existing.Count() >= 1)
                {
                    // The address is stored in UserName.
                    existing[0].UserName = emailaddress;
                    return await conn.UpdateAsync(existing[0], typeof(AppSettings));

                }
            }
            catch
            {
                return -3;
            }
            finally
            {
                if (conn is not null)
                    await conn.CloseAsync();
            }

            return 0;
        }
    }
}
