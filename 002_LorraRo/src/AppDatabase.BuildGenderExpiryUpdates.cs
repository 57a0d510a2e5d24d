/*
 * Each method opens its own connection, reads the APPSETTINGS rows, changes one field on the first
 * row only and writes that row back. They share one return scheme: -1 when OpenDataBaseAsync gives
 * null, -3 when any exception is thrown, 0 when the table has no rows, otherwise the count
 * UpdateAsync returns for the one row. The finally block closes the connection on every path,
 * including the early returns.
 */
using SQLite;
using LorraRo.Models;
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Maui.ApplicationModel;

namespace LorraRo
{
    public partial class AppDatabase
    {
        public async Task<int> UpdateGCMID(string appCtr)
        {
            // Declared outside the try so that finally can still reach it and close it after a
            // throw or an early return.
            SQLiteAsyncConnection db = null;
            try
            {
                db = await OpenDataBaseAsync();
                if (db != null)
                {
                    var úpdateDB = await db.QueryAsync<AppSettings>("SELECT * FROM APPSETTINGS");
                    // Parsed before the row count is checked, so a non-numeric build string throws
                    // FormatException and yields -3 even when the table is empty. For example, a
                    // build string of "42" stores 42.
                    var convertedInt = Convert.ToInt32(AppInfo.Current.BuildString);
                    // When there are no rows, nothing is inserted and control falls through to
                    // return 0.
                    if (úpdateDB.Count() >= 1)
                    {  
                        úpdateDB[0].InitialVersion = convertedInt;                     
                        // Only the first row is changed; any further rows keep their old values.
                        return await db.UpdateAsync(úpdateDB[0], typeof(AppSettings)); // Update one row                      
                    }
                }
                else
                {
                    // The finally block still runs here, but db is null, so there is nothing to
                    // close.
                    return -1;
                }
            }
            catch (Exception)
            {
                return -3;
            }
            finally
            {
                if (db != null)
                    await db.CloseAsync();
            }

            return 0;
        }
        public async Task<int> UpdateGenderPref(bool IsMale)
        {
            SQLiteAsyncConnection db = null;
            try
            {
                db = await OpenDataBaseAsync();
                if (db != null)
                {
                    var úpdateDB = await db.QueryAsync<AppSettings>("SELECT * FROM APPSETTINGS");
                    if (úpdateDB.Count() >= 1)
                    {
                        // The bool passed in is stored in IsMuted.
                        úpdateDB[0].IsMuted = IsMale;

                        return await db.UpdateAsync(úpdateDB[0], typeof(AppSettings)); // Update one row                      
                    }
                }
                else
                {
                    return -1;
                }
            }
            catch
            {
                return -3;
            }
            finally
            {
                if (db != null)
                    await db.CloseAsync();
            }

            return 0;
        }

        public async Task<int> UpdateProductExpiryDate(DateTime? ProductExpiryDate_UniversalTime)
        {
            SQLiteAsyncConnection db = null;
            try
            {
                db = await OpenDataBaseAsync();
                if (db != null)
                {
                    var úpdateDB = await db.QueryAsync<AppSettings>("SELECT * FROM APPSETTINGS");
                    if (úpdateDB.Count() >= 1)
                    {
                        // A null argument is stored as null, which clears any earlier date.
                        úpdateDB[0].ExpiryDate = ProductExpiryDate_UniversalTime;

                        return await db.UpdateAsync(úpdateDB[0], typeof(AppSettings)); // Update one row                      
                    }
                }
                else
                {
                    return -1;
                }
            }
            catch (Exception)
            {
                return -3;
            }
            finally
            {
                if (db != null)
                    await db.CloseAsync();
            }

            return 0;
        }

        public async Task<int> UpdateLALOADR(string _LAONLO)
        {
            SQLiteAsyncConnection db = null;
            try
            {
                db = await OpenDataBaseAsync();
                if (db != null)
                {
                    var úpdateDB = await db.QueryAsync<AppSettings>("SELECT * FROM APPSETTINGS");
                    if (úpdateDB.Count() >= 1)
                    {                        
                        // The stored value is the current time converted to UTC, not the string
                        // argument.
                        úpdateDB[0].LALO = DateTime.Now.ToUniversalTime();                      
                        return await db.UpdateAsync(úpdateDB[0], typeof(AppSettings)); // Update one row                      
                    }
                }
                else
                {
                    return -1;
                }
            }
            catch
            {
                return -3;
            }
            finally
            {
                if (db != null)
                    await db.CloseAsync();
            }

            // Reached only when the table is empty.
            return 0;
        }
    }
}
