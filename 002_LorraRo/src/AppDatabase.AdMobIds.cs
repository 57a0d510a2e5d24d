/*
 * Reads single values from the APPSETTINGS table: one flag and four identifier strings. Each
 * method opens its own connection through OpenDataBaseAsync, selects every row, uses only the
 * first row, and closes the connection in a finally block before returning. No state is shared
 * between calls and no call order is needed. When the table is empty or any step throws, callers
 * get false or an empty string instead of an exception.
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
        /// Returns IsFeatureEnabled of the first APPSETTINGS row. An empty table or a failed open
        /// both yield false, so a caller cannot tell a missing row from a disabled flag.
        /// </summary>
        public async Task<bool> IsFingerPrintEnabledSettingAsync()
        {
            bool _status;
            // Starts as null so the finally block can tell whether opening succeeded; if
            // OpenDataBaseAsync throws, there is no connection to close.
            SQLiteAsyncConnection database = null;
            try
            {
                database = await OpenDataBaseAsync();
                // The query has no ORDER BY, so if the table holds more than one row, the row
                // taken at index 0 below is not tied to any particular one.
                List<AppSettings> _AppSetting = await database.QueryAsync<AppSettings>("SELECT * FROM APPSETTINGS");
                if (_AppSetting.Count() == 0)
                {
                    _status = false;
                }
                else
                {
                    _status = _AppSetting[0].IsFeatureEnabled;
                }
            }
            catch (Exception e)
            {
                // Any exception from opening or querying is caught here and mapped to false.
                _status = false;
            }
            finally
            {
                // Runs on both success and failure, so every connection that was opened is closed
                // before the value is returned.
                if (database != null)
                    await database.CloseAsync();
            }
            return _status;
        }
        
        /// <summary>
        /// Returns ADMID from the first APPSETTINGS row, or an empty string when there are no rows
        /// or any step throws. A null ADMID stored in that row is passed through as null.
        /// </summary>
        public async Task<string> GetAdMobIdSettingAsync()
        {
            string _price;
            SQLiteAsyncConnection database = null;
            try
            {
                database = await OpenDataBaseAsync();
                List<AppSettings> _AppSetting = await database.QueryAsync<AppSettings>("SELECT * FROM APPSETTINGS");
                if (_AppSetting.Count() == 0)
                {
                    _price = "";
                }
                else
                {
                    _price = _AppSetting[0].ADMID;
                }
            }
            catch (Exception e)
            {
                _price = "";
            }
            finally
            {
                if (database != null)
                    await database.CloseAsync();
            }
            return _price;
        }

        /// <summary>
        /// Same pattern as GetAdMobIdSettingAsync, returning AddressBlockOne.
        /// </summary>
        public async Task<string> GetAdMobBanner1IdSettingAsync()
        {
            string _price;
            SQLiteAsyncConnection database = null;
            try
            {
                database = await OpenDataBaseAsync();
                List<AppSettings> _AppSetting = await database.QueryAsync<AppSettings>("SELECT * FROM APPSETTINGS");
                if (_AppSetting.Count() == 0)
                {
                    _price = "";
                }
                else
                {
                    // An empty string from this method means either no row or a failed read, the
                    // same as for ADMID.
                    _price = _AppSetting[0].AddressBlockOne;
                }
            }
            catch (Exception e)
            {
                _price = "";
            }
            finally
            {
                if (database != null)
                    await database.CloseAsync();
            }
            return _price;
        }

        /// <summary>
        /// Same pattern as GetAdMobIdSettingAsync, returning AddressBlockTwo.
        /// </summary>
        public async Task<string> GetAdMobBanner2IdSettingAsync()
        {
            string _price;
            SQLiteAsyncConnection database = null;
            try
            {
                database = await OpenDataBaseAsync();
                List<AppSettings> _AppSetting = await database.QueryAsync<AppSettings>("SELECT * FROM APPSETTINGS");
                if (_AppSetting.Count() == 0)
                {
                    _price = "";
                }
                else
                {
                    // Only the first row's AddressBlockTwo is read; any other rows are ignored.
                    _price = _AppSetting[0].AddressBlockTwo;
                }
            }
            catch (Exception e)
            {
                _price = "";
            }
            finally
            {
                if (database != null)
                    await database.CloseAsync();
            }
            return _price;
        }

        /// <summary>
        /// Same pattern as GetAdMobIdSettingAsync, returning AdImageOne.
        /// </summary>
        public async Task<string> GetAdMobInterstitial1IdSettingAsync()
        {
            string _price;
            SQLiteAsyncConnection database = null;
            try
            {
                database = await OpenDataBaseAsync();
                List<AppSettings> _AppSetting = await database.QueryAsync<AppSettings>("SELECT * FROM APPSETTINGS");
                if (_AppSetting.Count() == 0)
                {
                    _price = "";
                }
                else
                {
                    // This interstitial lookup returns AdImageOne, with the same empty-string
                    // fallback as the methods above.
                    _price = _AppSetting[0].AdImageOne;
                }
            }
            catch (Exception e)
            {
                _price = "";
            }
            finally
            {
                // The close is awaited before returning, so the connection is closed by the time
                // the caller receives the value.
                if (database != null)
                    await database.CloseAsync();
            }
            return _price;
        }
        
    }
}
