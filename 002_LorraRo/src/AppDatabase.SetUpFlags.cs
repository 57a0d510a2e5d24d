using LorraRo.Models;


using Microsoft.Maui.Graphics;

using Microsoft.Maui;
using Microsoft.Maui.Controls.Shapes;

namespace LorraRo
{
    public partial class AppDatabase
    {
        /// <summary>
        /// Reads GrantFromDate from the first AppSettings row. It returns
        /// LorraRoApp.ApplicationDeafaultMinDate instead when no connection opens, the table is
        /// empty, the field is null, or any exception is thrown.
        /// </summary>
        public async Task<DateTime?> GetDisplayGoogleAdsFromUtcSettingAsync()
        {
            // Declared outside the try block so the finally block can close whatever connection
            // was opened, whether the method returns early or an exception is caught.
            SQLite.SQLiteAsyncConnection db = null;

            try
            {
                db = await OpenDataBaseAsync();
                if (db == null) return LorraRoApp.ApplicationDeafaultMinDate;

                var tables = await db.QueryAsync<AppSettings>("SELECT * FROM APPSETTINGS");
                // Only row 0 is read, so every getter here ignores any further rows in
                // APPSETTINGS.
                if (tables.Count() == 0) return LorraRoApp.ApplicationDeafaultMinDate;
                if (tables[0].GrantFromDate == null) return LorraRoApp.ApplicationDeafaultMinDate;

                return tables[0].GrantFromDate;

            }
            catch (Exception ex)
            {
                return LorraRoApp.ApplicationDeafaultMinDate;
            }
            finally
            {
                // Runs after each return in the try and catch blocks, so each opened connection is
                // closed before the caller gets its value.
                if (db != null) await db.CloseAsync();
            }


        }

            /// <summary>
            /// Reads IsAutoEnabled from the first AppSettings row and writes nothing. It returns
            /// false when no connection opens, the table is empty, or an exception is thrown.
            /// </summary>
            public async Task<bool> CheckAndMigrateTablesAsync()
            {
                SQLite.SQLiteAsyncConnection db = null;

                try
                {
                    db = await OpenDataBaseAsync();
                    if (db == null) return false;

                    var tables = await db.QueryAsync<AppSettings>("SELECT * FROM APPSETTINGS");
                    if (tables.Count() == 0) return false;

                    return tables[0].IsAutoEnabled;
                }
                catch
                {
                    return false;
                }
                finally
                {
                    if (db != null) await db.CloseAsync();
                }

            }

            /// <summary>
            /// Returns UserSettingsChanged from the first row. A stored false, an empty table and a
            /// failed query all yield false, so a caller cannot tell them apart.
            /// </summary>
            public async Task<bool> GetUESPreviousActive()
            {
                SQLite.SQLiteAsyncConnection db = null;

                try
                {
                    db = await OpenDataBaseAsync();
                    if (db == null) return false;

                    var tables = await db.QueryAsync<AppSettings>("SELECT * FROM APPSETTINGS");
                    if (tables.Count() == 0) return false;

                    return tables[0].UserSettingsChanged;
                }
                catch (Exception ex)
                {
                    return false;
                }
                finally
                {
                    if (db != null) await db.CloseAsync();
                }

            }

            /// <summary>
            /// Returns SyncDataChanged from the first row, falling back to false on a missing
            /// connection, no rows, or any exception.
            /// </summary>
            public async Task<bool> GetSDTrainerPreviousActive()
            {
                SQLite.SQLiteAsyncConnection db = null;

                try
                {
                    db = await OpenDataBaseAsync();
                    if (db == null) return false;

                    var tables = await db.QueryAsync<AppSettings>("SELECT * FROM APPSETTINGS");
                    if (tables.Count() == 0) return false;

                    return tables[0].SyncDataChanged;
                }
                catch (Exception ex)
                {
                    return false;
                }
                finally
                {

                    if (db != null) await db.CloseAsync();
                }


        }

        /// <summary>
        /// Returns WeeklyStarCount from the first row as an int. It falls back to 0 when no
        /// connection opens, the table is empty, or the query fails, so a stored 0 looks the same
        /// as those cases.
        /// </summary>
        public async Task<int> GetWebSiteCodeSettingAsync()
        {
            SQLite.SQLiteAsyncConnection db = null;

            try
            {
                db = await OpenDataBaseAsync();
                if (db == null) return 0;

                var tables = await db.QueryAsync<AppSettings>("SELECT * FROM APPSETTINGS");
                if (tables.Count() == 0) return 0;

                return tables[0].WeeklyStarCount;
            }
            catch (Exception ex)
            {
                return 0;
            }
            finally
            {
                if (db != null) await db.CloseAsync();
            }


        }
               
        }

    }
