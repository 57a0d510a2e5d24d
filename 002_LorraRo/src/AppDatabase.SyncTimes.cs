/*
 * Reads single values from the first row of the APPSETTINGS table for the partial AppDatabase
 * class. Each method opens its own connection through OpenDataBaseAsync, queries every row, takes
 * one column of row 0, and closes the connection in a finally block. If the table is empty or the
 * query throws, the method returns a fallback instead of an error: an empty string for text, null
 * for nullable dates, and 1 January 2001 for GetLastSyncDateTime. Rows after the first are
 * ignored, and no method here writes to the table.
 */
using LorraRo.Models;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace LorraRo
{
    public partial class AppDatabase
    {
        /// <summary>
        /// Returns the LimitMessage column of the first row, turning a null or empty value into an
        /// empty string.
        /// </summary>
        public async Task<string> GetPageBackgroundLandscapeImageSettingAsync()
        {
            // The connection is opened outside the try, so a failure here reaches the caller
            // instead of producing the fallback.
            var db = await OpenDataBaseAsync();

            string _User = "";
            try
            {
                // The whole table is loaded although only row 0 is read. The SELECT has no ORDER
                // BY, so row 0 is whichever row SQLite returns first.
                List<AppSettings> Prof = await db.QueryAsync<AppSettings>("SELECT * FROM APPSETTINGS");

                if (Prof.Count() > 0)
                {
                    if (!string.IsNullOrEmpty(Prof[0].LimitMessage))
                    {
                        _User = Prof[0].LimitMessage;
                    }
                    else _User = "";
                }
                else _User = "";
            }
            catch (Exception)
            {
                _User = "";
            }
            finally
            {
                if (db != null)
                {
                    // This runs both on success and after a caught exception, so every call closes
                    // its connection before returning.
                    await db.CloseAsync();
                }
            }

            return _User;
        }

        /// <summary>
        /// Returns LastVersionName of the first row. Unlike GetPageBackgroundLandscapeImageSettingAsync, a null column
        /// value is passed through as null rather than mapped to an empty string.
        /// </summary>
        public async Task<string> GetLatestVersionNameSettingAsync()
        {
            var db = await OpenDataBaseAsync();

            string _User = "";
            try
            {
                List<AppSettings> Prof = await db.QueryAsync<AppSettings>("SELECT * FROM APPSETTINGS");

                if (Prof.Count() > 0)
                {
                    _User = Prof[0].LastVersionName;
                }
                else _User = "";
            }
            catch (Exception)
            {
                _User = "";
            }
            finally
            {
                if (db != null)
                {
                    await db.CloseAsync();
                }
            }

            return _User;
        }

        /// <summary>
        /// Returns the SyncedOn column of the first row. Callers cannot tell whether null means no
        /// row, a failed query or a stored null.
        /// </summary>
        public async Task<DateTime?> GetLastSyncedOn()
        {
            var db = await OpenDataBaseAsync();

            DateTime? _User = null;
            try
            {
                List<AppSettings> Prof = await db.QueryAsync<AppSettings>("SELECT * FROM APPSETTINGS");

                if (Prof.Count() > 0)
                {
                    DateTime? LastSyncDt = Prof[0].SyncedOn;
                    _User = LastSyncDt;
                }
                else _User = null;
            }
            catch (Exception)
            {
                _User = null;
            }
            finally
            {
                if (db != null)
                {
                    await db.CloseAsync();
                }
            }

            return _User;
        }

        public async Task<DateTime> GetLastSyncDateTime()
        {
            var db = await OpenDataBaseAsync();

            // This fixed date is the fallback when there is no row or the query fails, so the
            // result is never null.
            DateTime _User = new DateTime(2001, 1, 1);
            try
            {
                List<AppSettings> Prof = await db.QueryAsync<AppSettings>("SELECT * FROM APPSETTINGS");

                if (Prof.Count() > 0)
                {
                    // LSCO is assigned to a non-nullable DateTime, so any stored row yields a
                    // concrete date.
                    DateTime LastSyncDt = Prof[0].LSCO;
                    _User = LastSyncDt;
                }
                else _User = new DateTime(2001, 1, 1);
            }
            catch (Exception)
            {
                _User = new DateTime(2001, 1, 1);
            }
            finally
            {
                if (db != null)
                {
                    await db.CloseAsync();
                }
            }

            return _User;
        }

        /// <summary>
        /// Returns the SubscriptionUntil column of the first row and falls back to null in the same
        /// cases as GetLastSyncedOn.
        /// </summary>
        public async Task<DateTime?> GetLastSyncedDay()
        {
            var db = await OpenDataBaseAsync();

            DateTime? _User = null;
            try
            {
                List<AppSettings> Prof = await db.QueryAsync<AppSettings>("SELECT * FROM APPSETTINGS");

                if (Prof.Count() > 0)
                {
                    _User = Prof[0].SubscriptionUntil;
                }
                else _User = null;
            }
            catch (Exception)
            {
                _User = null;
            }
            finally
            {
                if (db != null)
                {
                    await db.CloseAsync();
                }
            }

            return _User;
        }
    }
}
