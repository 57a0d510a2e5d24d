/*
 * Reads single values from the first row of the APPSETTINGS table in a local SQLite database. Each
 * method opens its own connection with OpenDataBaseAsync, queries every settings row and uses only
 * row zero. It closes the connection after the try/catch, so the connection is released even when
 * a step throws. A missing connection, an empty table, an empty field or any exception gives a
 * fallback of an empty string or 0 instead of an error. The string readers can decrypt on request,
 * and the coordinate readers prefer stored game coordinates before parsing a comma-separated
 * Locale string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SQLite;

namespace LorraRo
{
    public partial class AppDatabase
    {
        #region Get User City Name

        /// <summary>
        /// Returns the CountryName field of the first settings row, decrypted when Decrypt is true.
        /// It returns an empty string when the table is empty, the field is null or empty, or
        /// anything throws.
        /// </summary>
        public async Task<string> GetUserCityNameSettingAsync(bool Decrypt)
        {
            // Declared outside the try so the close after the catch can reach it; it stays null if
            // opening fails.
            SQLiteAsyncConnection dbcon = null;
            string key;

            try
            {
                dbcon = await OpenDataBaseAsync();

                if (dbcon != null)
                {
                    List<Models.AppSettings> LoctblAppSettings = await dbcon.QueryAsync<Models.AppSettings>(@"SELECT * FROM APPSETTINGS");
                    if (LoctblAppSettings.Count() == 0)
                        key = "";
                    else
                    {
                        // Empty and null both count as unset, so in this method decryption is
                        // never attempted on them.
                        if ((LoctblAppSettings[0].CountryName != "" && (LoctblAppSettings[0].CountryName != null)))
                        {
                            if (Decrypt == true)
                                key = TextEncryption.Decrypt(LoctblAppSettings[0].CountryName, AppGlobal.GetPassword);
                            else
                                key = LoctblAppSettings[0].CountryName;
                        }
                        else
                            key = "";
                    }
                }
                else
                    key = "";

              
            } 
            catch (Exception ex)
            {
                // Failures from opening, querying or decryption are swallowed here, so callers
                // cannot tell an error from an unset value.
                key = "";
            }

            // Runs after the catch, so the connection is closed on both the success and the
            // failure path.
            if (dbcon != null)
                await dbcon.CloseAsync();

            return key;
        }
        #endregion Get User City Name

        #region Get User Email
        /// <summary>
        /// Returns the UserName field of the first settings row as stored, with no decryption and
        /// no empty check, so a null field comes back as null. An empty table or an error gives an
        /// empty string.
        /// </summary>
        public async Task<string> GetUserEmailSettingAsync()
        {
            SQLiteAsyncConnection dbcon = null;
            string FirebaseFolder;

            try
            {
                dbcon = await OpenDataBaseAsync();

                if (dbcon != null)
                {
                    List<Models.AppSettings> LoctblAppSettings = await dbcon.QueryAsync<Models.AppSettings>(@"SELECT * FROM APPSETTINGS");
                    if (LoctblAppSettings.Count() == 0)
                        FirebaseFolder = "";
                    else
                    {
                        
                            FirebaseFolder = LoctblAppSettings[0].UserName;
                    }
                }
                else
                    FirebaseFolder = "";


            }
            catch (Exception ex)
            {
                FirebaseFolder = "";
            }

            if (dbcon != null)
                await dbcon.CloseAsync();

            return FirebaseFolder;
        }
        #endregion Get User Email

        #region Get User Country Name
        /// <summary>
        /// Works like the reader above but over the CityName field: decrypted on request, with an
        /// empty string for an empty table, an unset field or an error.
        /// </summary>
        public async Task<string> GetUserCountryNameSettingAsync(bool Decrypt)
        {
            SQLiteAsyncConnection dbcon = null;
            string key;

            try
            {
                dbcon = await OpenDataBaseAsync();

                if (dbcon != null)
                {
                    List<Models.AppSettings> LoctblAppSettings = await dbcon.QueryAsync<Models.AppSettings>(@"SELECT * FROM APPSETTINGS");
                    if (LoctblAppSettings.Count() == 0)
                        key = "";
                    else
                    {
                        if ((LoctblAppSettings[0].CityName != "" && (LoctblAppSettings[0].CityName != null)))
                        {
                            if (Decrypt == true)
                                key = TextEncryption.Decrypt(LoctblAppSettings[0].CityName, AppGlobal.GetPassword);
                            else
                                key = LoctblAppSettings[0].CityName;
                        }
                        else
                            key = "";
                    }
                }
                else
                    key = "";


            }
            catch (Exception ex)
            {
                key = "";
            }

            if (dbcon != null)
                await dbcon.CloseAsync();

            return key;
        }
        #endregion Get User Country Name

        #region Get Latitude
        /// <summary>
        /// Returns GameLatitude when it is nonzero. Otherwise it parses the text before the first
        /// comma of Locale, so a Locale of "45.5,-73.6" yields 45.5. Missing rows, an empty Locale
        /// or errors give 0.
        /// </summary>
        public async Task<double> GetLatitudeAsync()
        {
            SQLiteAsyncConnection dbcon = null;
            double latitude;

            try
            {
                dbcon = await OpenDataBaseAsync();

                if (dbcon != null)
                {
                    List<Models.AppSettings> LoctblAppSettings = await dbcon.QueryAsync<Models.AppSettings>(@"SELECT * FROM APPSETTINGS");
                    if (LoctblAppSettings.Count() == 0)
                        latitude = 0;
                    else
                    {
                        // A stored value of exactly 0 counts as unset and triggers the Locale
                        // fallback.
                        if (LoctblAppSettings[0].GameLatitude != 0)
                            latitude = LoctblAppSettings[0].GameLatitude;
                        else
                            if ((LoctblAppSettings[0].Locale != "" && (LoctblAppSettings[0].Locale != null)))
                                latitude = Convert.ToDouble(LoctblAppSettings[0].Locale.Substring(0, LoctblAppSettings[0].Locale.IndexOf(",")));
                            else
                                latitude = 0;
                    }
                }
                else
                    latitude = 0;


            }
            catch (Exception ex)
            {
                latitude = 0;
            }

            if (dbcon != null)
                await dbcon.CloseAsync();

            return latitude;
        }
        #endregion Get Latitude

        #region Get Longitude
        /// <summary>
        /// Returns GameLongitude when it is nonzero. Otherwise it parses the text after the first
        /// comma of Locale, so "45.5,-73.6" yields -73.6. Without a comma, IndexOf gives -1, the
        /// start becomes 0 and the whole Locale string is parsed.
        /// </summary>
        public async Task<double> GetLongitudeAsync()
        {
            SQLiteAsyncConnection dbcon = null;
            double longitude;

            try
            {
                dbcon = await OpenDataBaseAsync();

                if (dbcon != null)
                {
                    List<Models.AppSettings> LoctblAppSettings = await dbcon.QueryAsync<Models.AppSettings>(@"SELECT * FROM APPSETTINGS");
                    if (LoctblAppSettings.Count() == 0)
                        longitude = 0;
                    else
                    {
                        // As with latitude, exactly 0 is treated as unset.
                        if (LoctblAppSettings[0].GameLongitude != 0)
                            longitude = LoctblAppSettings[0].GameLongitude;
                        else
                            if ((LoctblAppSettings[0].Locale != "" && (LoctblAppSettings[0].Locale != null)))
                            longitude = Convert.ToDouble(LoctblAppSettings[0].Locale.Substring(LoctblAppSettings[0].Locale.IndexOf(",")+1));
                        else
                            longitude = 0;
                    }
                }
                else
                    longitude = 0;


            }
            catch (Exception ex)
            {
                // Unparsable Locale text or any database error returns 0, the same as an empty
                // table.
                longitude = 0;
            }

            if (dbcon != null)
                await dbcon.CloseAsync();

            return longitude;
        }
        #endregion Get Longitude

        #region Get User Identifier
        /// <summary>
        /// Returns the UserIdentifier field of the first settings row unchanged and turns null into
        /// an empty string. An empty table or an error also gives an empty string.
        /// </summary>
        public async Task<string> GetUserIdentifierAsync()
        {
            SQLiteAsyncConnection dbcon = null;
            string UonlineID;

            try
            {
                dbcon = await OpenDataBaseAsync();

                if (dbcon != null)
                {
                    List<Models.AppSettings> LoctblAppSettings = await dbcon.QueryAsync<Models.AppSettings>(@"SELECT * FROM APPSETTINGS");
                    if (LoctblAppSettings.Count() == 0)
                        UonlineID = "";
                    else
                    {
                        if ((LoctblAppSettings[0].UserIdentifier != "" && (LoctblAppSettings[0].UserIdentifier != null)))
                            UonlineID = LoctblAppSettings[0].UserIdentifier;
                        else
                            UonlineID = "";
                    }
                }
                else
                    UonlineID = "";


            }
            catch (Exception ex)
            {
                UonlineID = "";
            }

            // Closed here after the catch, as in the other readers, so the connection is released
            // whether or not the query threw.
            if (dbcon != null)
                await dbcon.CloseAsync();

            return UonlineID;
        }
        #endregion Get User Identifier
    }

}
