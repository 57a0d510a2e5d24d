/*
 * Keeps one application-settings row in a local SQLite file and changes chosen fields of it. Each
 * update method gets a fresh connection from OpenDataBaseAsync, reads every AppSettings row, edits
 * the first one, writes it back with UpdateAsync and then starts closing the connection.
 * OpenDataBaseAsync creates the folder, the file and the table when they are absent, and inserts a
 * default row into an empty table, so the update methods normally find a row to change. The update
 * methods share one result scheme: the count from UpdateAsync on success, 0 when no connection or
 * row was found, -3 when an exception was caught and -4 when a required string is null or empty.
 */
using System;
using System.Security.Cryptography;
using System.Collections.Generic;
using Newtonsoft.Json;
using SQLite;
using SQLitePCL;
using System.Linq;
using System.Threading.Tasks;
using LorraRo.Models;

namespace LorraRo
{
    public partial class AppDatabase
    {

        /// <summary>
        /// Writes the given value into AccountCode of the settings row; a null or empty argument
        /// returns -4 without opening the database.
        /// </summary>
        public async Task<int> UpdateSettingsWithCountry(string userSelectedApp_CountryName)
        {
            // Stays 0 unless the update runs or an error code is set, so a null connection from
            // OpenDataBaseAsync yields 0 rather than an error code.
            int Result = 0;
            if (!String.IsNullOrEmpty(userSelectedApp_CountryName))
            {
                SQLiteAsyncConnection SQLData = await OpenDataBaseAsync();
                try
                {
                    if (SQLData != null)
                    {
                        List<LorraRo.Models.AppSettings> Settings = await SQLData.QueryAsync<LorraRo.Models.AppSettings>("SELECT * FROM APPSETTINGS");
                        // Only the first row returned is changed; with the seeding in
                        // OpenDataBaseAsync the table normally holds one row, and an empty result
                        // leaves Result at 0.
                        if (Settings.Count() >= 1)
                        {
                            Settings[0].AccountCode = userSelectedApp_CountryName;
                            Result = await SQLData.UpdateAsync(Settings[0], typeof(LorraRo.Models.AppSettings));

                        }
                    }
                }
                catch (Exception)
                {
                    // Any exception from the query or the update is reduced to -3 and is not
                    // rethrown.
                    Result = -3;
                }
                finally
                {
                    if (SQLData != null)
                    {
                        // The close is started but not awaited, so the method can return while the
                        // connection is still closing.
                        _ = SQLData.CloseAsync();
                    }
                }
            }
            else { Result = -4; }

            return Result;
        }

        /// <summary>
        /// Stores the given text in ApplicationMarketUrl through the same open, read,
        /// edit-first-row, update and close sequence as the country update, with the same -3 and -4
        /// codes.
        /// </summary>
        public async Task<int> UpdateSettingsWithAppStoreURL(string AppStoreURL)
        {
            int Result = 0;
            if (!String.IsNullOrEmpty(AppStoreURL))
            {
                SQLiteAsyncConnection SQLData = await OpenDataBaseAsync();
                try
                {
                    if (SQLData != null)
                    {
                        List<LorraRo.Models.AppSettings> Settings = await SQLData.QueryAsync<LorraRo.Models.AppSettings>("SELECT * FROM APPSETTINGS");
                        if (Settings.Count() >= 1)
                        {
                             Settings[0].ApplicationMarketUrl = AppStoreURL;
                            Result = await SQLData.UpdateAsync(Settings[0], typeof(LorraRo.Models.AppSettings));

                        }
                    }
                }
                catch
                {
                    Result = -3;
                }
                finally
                {
                    if (SQLData != null)
                    {
                        _ = SQLData.CloseAsync();
                    }
                }
            }
            else { Result = -4; }

            return Result;
        }


        /// <summary>
        /// Writes both coordinates into GameLatitude and GameLongitude in a single update; there is
        /// no input check, so this method never returns -4.
        /// </summary>
        public async Task<int> UpdateSettings_GPSLocation(double GPS_Latitude, double GPS_Longitude)
        {
            int Result = 0;
                SQLiteAsyncConnection SQLData = await OpenDataBaseAsync();
                try
                {
                    if (SQLData != null)
                    {
                        List<LorraRo.Models.AppSettings> Settings = await SQLData.QueryAsync<LorraRo.Models.AppSettings>("SELECT * FROM APPSETTINGS");
                        if (Settings.Count() >= 1)
                        {
                            Settings[0].GameLatitude = GPS_Latitude;
                            Settings[0].GameLongitude = GPS_Longitude;
                            Result = await SQLData.UpdateAsync(Settings[0], typeof(LorraRo.Models.AppSettings));

                        }
                    }
                }
                catch (Exception)
                {
                    Result = -3;
                }
                finally
                {
                    if (SQLData != null)
                    {
                        _ = SQLData.CloseAsync();
                    }
                }
       
            return Result;
        }

        /// <summary>
        /// Overwrites five fields in one update: ADMID, AddressBlockOne, AddressBlockTwo,
        /// AdImageOne and AdImageTwo receive the arguments in that order. No argument is checked,
        /// so null or empty values are written as they are.
        /// </summary>
        public async Task<int> UpdateSettings_AdMob(string AdMobID ,string ADMOBBANNER1, string ADMOBBANNER2, string ADMOBInterstitial1, string ADMOBInterstitial2)
        {
            int Result = 0;

            SQLiteAsyncConnection SQLData = await OpenDataBaseAsync();
            try
            {
                if (SQLData != null)
                {
                    List<LorraRo.Models.AppSettings> Settings = await SQLData.QueryAsync<LorraRo.Models.AppSettings>("SELECT * FROM APPSETTINGS");
                    if (Settings.Count() >= 1)
                    {
                        Settings[0].ADMID = AdMobID;
                        Settings[0].AddressBlockOne = ADMOBBANNER1;
                        Settings[0].AddressBlockTwo = ADMOBBANNER2;
                        Settings[0].AdImageOne = ADMOBInterstitial1;
                        Settings[0].AdImageTwo = ADMOBInterstitial2;

                        Result = await SQLData.UpdateAsync(Settings[0], typeof(LorraRo.Models.AppSettings));

                    }
                }
            }
            catch
            {
                Result = -3;
            }
            finally
            {
                if (SQLData != null)
                {
                    _ = SQLData.CloseAsync();
                }
            }

            return Result;
        }

       
        #region "Init Database"

        /// <summary>
        /// Returns an open connection to SYSDATA.db3 in the app's system data path, with the
        /// AppSettings table present and holding at least one row, or null on any failure; the
        /// caller owns the connection and must close it.
        /// </summary>
        public async Task<SQLiteAsyncConnection> OpenDataBaseAsync()
        {
            SQLiteAsyncConnection SQLData = null;
            try
            {
                // SQLite creates the file but not its folder.
                Directory.CreateDirectory(AppGlobal.GetAppInternalDataPath(AppPathType.System, ""));
                // FullMutex opens the connection in serialized mode, and the final true makes
                // sqlite-net store DateTime values as ticks.
                SQLData = new SQLiteAsyncConnection(AppGlobal.GetAppInternalDataPath(AppPathType.System, "SYSDATA.db3"), SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create | SQLiteOpenFlags.FullMutex, true);
                if (SQLData != null)
                {
                    // Runs on every open, so the table exists before its row count is read below.
                    await SQLData.CreateTableAsync<LorraRo.Models.AppSettings>();

                  
                    int RC = await SQLData.ExecuteScalarAsync<int>("SELECT COUNT(*) FROM APPSETTINGS"); 
                    // Only an empty table gets a default row; later opens find a count above 0 and
                    // insert nothing, which keeps a single row for the update methods to edit.
                    if (RC == 0)
                    {
                        string deviceID = AppGlobal.GetDeviceID();
                        // The code field holds the device ID encrypted with TextEncryption.Encrypt
                        // and AppGlobal.GetPassword, or "1" when no device ID is available; the
                        // row starts as a first run with star counts at 0 and no expiry date.
                        LorraRo.Models.AppSettings newAppSettings = new LorraRo.Models.AppSettings
                        {
                            code = (!String.IsNullOrEmpty(deviceID)) ? TextEncryption.Encrypt(deviceID, AppGlobal.GetPassword) : "1",
                            IsFirstRun = true,
                            SyncDataChanged = false,
                            UserSettingsChanged = false,
                            StartingStarCount = 0,
                            WeeklyStarCount = 0,
                            IsAutoEnabled = true,
                            ExpiryDate = null,
                        };
                        // The insert count is kept in Rt and is not checked.
                        int Rt = await SQLData.InsertAsync(newAppSettings);
                    }
                }
                return SQLData;
            }
            catch
            {
                // Every failure, including a failure to create or seed the table, is reported only
                // as null, and the exception is discarded; a connection already made is closed.
                if (SQLData != null) await SQLData.CloseAsync();
                return null;
            }

        }
     
        #endregion
    }
}
