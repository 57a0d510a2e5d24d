/*
 * Refreshes this installation's record with the licensing server and applies the settings the
 * server sends back. It first finds the public IP address through a chain of lookup services, then
 * uses that address to fill in the stored user location. Next it builds a fixed-order parameter
 * list from device, user and app data and sends it through AppComSecuredAsync. A reply whose first
 * entry is "1" is unpacked position by position into the local database and the shared AppGlobal
 * state, covering expiry, version, ads, internet access, background images, server codes and
 * logos. The method returns 1 on success, -1 when the server does not answer "1", -19 from one
 * path of the location chain, and -20 when any exception escapes.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;

namespace LorraRo
{
    public static partial class AppGlobal
    {
        /// <summary>
        /// Runs the whole refresh in order: IP lookup, location update, server call, then applying
        /// the reply. Later steps read values such as the stored latitude and city that the earlier
        /// location steps wrote, so the steps cannot be reordered.
        /// </summary>
        public static async Task<int> UpdateInstanceAsync()
        {
            // The outer catch turns any failure, including parsing errors in the reply, into the
            // return code -20.
            try
            {
                AppDatabase appDatabase = new AppDatabase();
                ClientLorraRo clientLorraRo = new ClientLorraRo();
                string WanIPAddress = "";
                WanIPAddress = await clientLorraRo.GetClientIPAddressAsync();
                if(!String.IsNullOrEmpty(WanIPAddress))
                {
                    // An answer with no dot is cleared so it counts as missing and the fallback
                    // services below are asked instead.
                    if(WanIPAddress.IndexOf(".") == -1)
                    {
                        WanIPAddress = "";
                    }
                }
                // Any result shorter than 5 characters, such as an empty string, is treated as no
                // address, so each service is tried only until one returns a longer value.
                if (WanIPAddress.Length < 5) { WanIPAddress = await clientLorraRo.GetExternalIPAddressAsync(ClientLorraRo.ExternalIPAddressRetrievalServers.IPInfo); }
                if (WanIPAddress.Length < 5) { WanIPAddress = await clientLorraRo.GetExternalIPAddressAsync(ClientLorraRo.ExternalIPAddressRetrievalServers.Amazon); }
                if (WanIPAddress.Length < 5) { WanIPAddress = await clientLorraRo.GetExternalIPAddressAsync(ClientLorraRo.ExternalIPAddressRetrievalServers.IPify); }
                if (WanIPAddress.Length < 5) { WanIPAddress = await clientLorraRo.GetExternalIPAddressAsync(ClientLorraRo.ExternalIPAddressRetrievalServers.iCanhazip); }
                if (WanIPAddress.Length < 5) { WanIPAddress = await clientLorraRo.GetExternalIPAddressAsync(ClientLorraRo.ExternalIPAddressRetrievalServers.WtfisMyIP); }
                // Each location service is tried only when the previous one did not return 0 (found), so
                // at most one successful lookup writes the location.
                if (await appDatabase.UpdateUserLocationFromIPAPI(WanIPAddress) != 0)
                {
                    if (await appDatabase.UpdateUserLocationFromIpWhoIs(WanIPAddress) != 0)
                    {
                        if (await appDatabase.UpdateUserLocationFromIpGeoLocation(WanIPAddress) != 0)
                        {
                            if((await appDatabase.UpdateUserLocationFromIpLocate(WanIPAddress)) != 0)
                            {
                                if(await appDatabase.UpdateUserLocationFromExtremeIpLookUp(WanIPAddress) != 0)
                                {
                                    // Runs only when every earlier location service returned a
                                    // non-zero code, so this is the last attempt to fill in the
                                    // location. Its return code is not checked.
                                    var CurrentLocationAddressReturnCode = await appDatabase.UpdateLocationAddress(WanIPAddress);
                                }
                                else
                                {
                                    return(-19);
                                }
                            }
                        }
                    }
                }

                // Request layout by index: 0 encrypted device ID, 1 email or phone, 2 product ID,
                // 3 build, 4 latitude, 5 longitude, 6 access medium, 7 encrypted model and maker,
                // 8 null, 9 to 12 country, region, city and zip, 13 server code, 14 website code,
                // 15 OS code. The server reads by position, so the order must stay fixed.
                List<string> ReqParams = new List<string>();
                var deviceId = "";
                // When DeviceServices is not set, an empty device ID is encrypted and sent in its
                // place.
                if (AppGlobal.DeviceServices != null)
                {
                    deviceId = AppGlobal.DeviceServices.GetDeviceID();
                }
                ReqParams.Add(TextEncryption.Encrypt(deviceId, AppGlobal.GetPassword));
                var userContact = await appDatabase.GetUserEmailAddress();
                // The email address is preferred. The phone number is used only when no email is
                // stored, and null is sent when neither exists.
                if (String.IsNullOrEmpty(userContact))
                {
                    userContact = await appDatabase.GetUserPhoneNumber();
                }
                ReqParams.Add(String.IsNullOrEmpty(userContact) ? null : userContact);
                // Falls back to the app package name when no product ID is set.
                ReqParams.Add(String.IsNullOrEmpty(AppGlobal.GetProductID()) ? AppInfo.Current.PackageName : AppGlobal.GetProductID());
                ReqParams.Add(AppInfo.Current.BuildString);
                ReqParams.Add((await appDatabase.GetUserLatitude()).ToString());
                ReqParams.Add((await appDatabase.GetUserLongitude()).ToString());
                ReqParams.Add((AppGlobal.GetUserDeviceAccessMedium()).ToString());
                ReqParams.Add(TextEncryption.Encrypt(DeviceInfo.Model + " (" + DeviceInfo.Manufacturer + ")",AppGlobal.GetPassword));
                // Keeps index 8 as an empty slot so the location fields that follow stay at their
                // expected positions.
                ReqParams.Add(null);
                ReqParams.Add(await appDatabase.GetUserCountryName());
                ReqParams.Add(await appDatabase.GetUserRegionName());
                ReqParams.Add(await appDatabase.GetUserCityName());
                ReqParams.Add(await appDatabase.GetUserZipCode());
                ReqParams.Add(((int)AppGlobal.ActiveServiceServerCode).ToString());
                ReqParams.Add(((int)AppGlobal.ActiveWebSiteCode).ToString());
                ReqParams.Add(((int)AppGlobal.GetUserOS).ToString());

                // The reply replaces the request list. Index 0 holds the status code, and the
                // later indices carry the settings read below.
                ReqParams = await clientLorraRo.AppComSecuredAsync(ReqParams);
                // A "-11" status triggers one switch to the next available service server and one
                // more call. There is no further retry after that.
                if (ReqParams[0] == "-11")
                {
                    if(await clientLorraRo.ChangeToNextAvailableServiceServer()) { ReqParams = await clientLorraRo.AppComSecuredAsync(ReqParams); }
                }
                if (ReqParams[0] == "1")
                {
                    // Records a successful contact. Each later block checks the reply length
                    // before reading its indices, so a shorter reply from the server leaves those
                    // settings unchanged.
                    var result = await appDatabase.UpdateServerCommunicated();
                    if (ReqParams.Count >= 2)
                    {
                        // An empty index 1 stores a null expiry date. Otherwise the text is parsed
                        // as a date.
                        if (String.IsNullOrEmpty(ReqParams[1]))
                        {
                            result = await appDatabase.UpdateProductExpiryDate(null);
                        }
                        else
                        {
                            result = await appDatabase.UpdateProductExpiryDate(Convert.ToDateTime(ReqParams[1]));
                        }
                    }
                    if (ReqParams.Count >= 4)
                    {
                        // Index 2 is the latest version name and index 3 is a 0/1 flag, which is
                        // converted to an int and then to a bool.
                        if (String.IsNullOrEmpty(ReqParams[2])==false && String.IsNullOrEmpty(ReqParams[3]) == false)
                        {
                            result = await appDatabase.UpdateLatestVersionName(ReqParams[2], Convert.ToBoolean(Convert.ToInt32(ReqParams[3])));
                        }
                    }

                    if (ReqParams.Count >= 8 && String.IsNullOrEmpty(ReqParams[4])==false && String.IsNullOrEmpty(ReqParams[5]) == false
                        && String.IsNullOrEmpty(ReqParams[6]) == false && String.IsNullOrEmpty(ReqParams[7]) == false)
                    {
                        // Indices 4 to 7 are the ad settings. Note that they are passed in the
                        // order 7, 5, 6, 4, not in index order.
                        result = await appDatabase.UpdateAdvertisementSettings(Convert.ToBoolean(Convert.ToInt32(ReqParams[7])), Convert.ToBoolean(Convert.ToInt32(ReqParams[5])),
                            Convert.ToDateTime(ReqParams[6]), Convert.ToBoolean(Convert.ToInt32(ReqParams[4])));
                    }

                    // Ads are on only when the index 5 flag is non-zero and the index 6 date,
                    // converted to local time, is already in the past. For example, a start date
                    // one hour ago gives TotalHours of about 1, so ads turn on, while a future
                    // date gives a negative value and keeps them off.
                    if (Convert.ToBoolean(Convert.ToInt32(ReqParams[5])))
                    {
                        if((DateTime.Now - Convert.ToDateTime(ReqParams[6]).ToLocalTime()).TotalHours > 0)
                        {
                            AppGlobal.GoogleADEnabled = true;
                        }
                        else
                        {
                            AppGlobal.GoogleADEnabled = false;
                        }
                    }
                    else
                    {
                        AppGlobal.GoogleADEnabled = false;
                    }

                    if (ReqParams.Count >= 9 && String.IsNullOrEmpty(ReqParams[8])==false)
                    {
                        // Index 8 stores whether internet access is allowed. The same value
                        // decides the app quit further down.
                        result = await appDatabase.UpdateInternetAccess(Convert.ToBoolean(Convert.ToInt32(ReqParams[8])));
                    }

                    if (ReqParams.Count >= 6 && String.IsNullOrEmpty(ReqParams[5]) == false)
                    {
                        // Ad unit IDs are fetched only when ads are flagged on, enabled by date,
                        // and no banner ID is stored yet. This avoids asking again once IDs are
                        // saved.
                        if (ReqParams[5] == "1" && AppGlobal.GoogleADEnabled
                            && String.IsNullOrEmpty(await appDatabase.GetGoogleAdMobIntBanner1ID()))
                        {
                            List<string> AdsParams = new List<string>();
                            AdsParams.Add(TextEncryption.Encrypt(AppGlobal.GetDeviceID(), AppGlobal.GetPassword));
                            AdsParams.Add(AppGlobal.GetProductID());
                            AdsParams.Add((AppGlobal.GetUserDeviceAccessMedium()).ToString());
                            AdsParams = await clientLorraRo.GetGoogleAdsIDsAsync(AdsParams);
                            // The five IDs are saved only from a reply of at least 6 entries whose
                            // status is "1". Any other reply stores five empty strings.
                            if (AdsParams.Count >= 6 && AdsParams[0] == "1")
                            {
                                result = await appDatabase.SaveGoogleAdsID(AdsParams[1], AdsParams[2], AdsParams[3],AdsParams[4],AdsParams[5]);
                            }
                            else
                            {
                                result = await appDatabase.SaveGoogleAdsID("", "", "", "", "");
                            }
                            AdsParams.Clear();
                        }
                        else
                        {
                            // When ads are disabled, any stored ad IDs are cleared.
                            if (AppGlobal.GoogleADEnabled == false)
                            {
                                result = await appDatabase.SaveGoogleAdsID("", "", "", "", "");
                            }
                        }
                    }
                    // The store link is fetched only while AppStoreURL is empty. Once a value
                    // longer than 5 characters is found, it is saved encrypted and kept in memory,
                    // so later calls skip the request.
                    if (String.IsNullOrEmpty(AppGlobal.AppStoreURL))
                    {
                        var appStoreUrl = await clientLorraRo.GetAppStoreURL(AppGlobal.GetProductID());
                        if (appStoreUrl.Length > 5)
                        {
                            result = await appDatabase.UpdateSettingsWithAppStoreURL(TextEncryption.Encrypt(appStoreUrl, AppGlobal.GetPassword));
                            AppGlobal.AppStoreURL = appStoreUrl;
                        }
                    }

                    if (ReqParams.Count >= 11)
                    {
                        // Skips the background update when the version flag at index 3 is set and
                        // a portrait image already exists, or when either encrypted name at index
                        // 9 or 10 is empty.
                        if ((Convert.ToBoolean(Convert.ToInt32(ReqParams[3])) == true && String.IsNullOrEmpty(AppGlobal.PageBackGroundPortraitImageFileName) == false)
                            || String.IsNullOrEmpty(ReqParams[9]) || String.IsNullOrEmpty(ReqParams[10])) { }
                        else
                        {
                            var fileName = "";
                            int SetValue = 0;
                            // Index 9 is the encrypted portrait image name. SetValue starts at 1
                            // so a file already on disk counts as ready without downloading it.
                            fileName = TextEncryption.Decrypt(ReqParams[9], AppGlobal.GetPassword);
                            SetValue = 1;
                            if (String.Equals(fileName, AppGlobal.PageBackGroundPortraitImageFileName) == false)
                            {
                                if (System.IO.File.Exists(AppGlobal.GetAppInternalDataPath(AppPathType.System, fileName)) == false)
                                {
                                    // Only a download result of 1 lets the new name be stored. Any
                                    // other result keeps the old image.
                                    SetValue = await DownloadSystemFile(fileName, AppGlobal.GetAppInternalDataPath(AppPathType.System, fileName), true);
                                }
                                if (SetValue == 1)
                                {
                                    // The encrypted form from the reply is stored in the database,
                                    // while the decrypted name goes to AppGlobal.
                                    var result1 = await appDatabase.UpdateLorraRoLogoFile(ReqParams[9]);
                                    AppGlobal.PageBackGroundPortraitImageFileName = fileName;
                                    // A redraw is flagged only when the changed image matches the
                                    // current orientation; here that means height greater than
                                    // width.
                                    if (AppGlobal.ScreenDisplayHeight > AppGlobal.ScreenDisplayWidth)
                                    {
                                        AppGlobal.IsBackImageChanged = true;
                                    }
                                }
                            }
                            
                            // Index 10 is the landscape image name and goes through the same steps
                            // as the portrait image, with the opposite orientation test.
                            fileName = TextEncryption.Decrypt(ReqParams[10], AppGlobal.GetPassword);
                            SetValue = 1;
                            if(String.Equals(fileName, AppGlobal.PageBackGroundLandscapeImageFileName) == false)
                            {
                                if (System.IO.File.Exists(AppGlobal.GetAppInternalDataPath(AppPathType.System, fileName)) == false)
                                {
                                    SetValue = await DownloadSystemFile(fileName, AppGlobal.GetAppInternalDataPath(AppPathType.System, fileName), true);
                                }
                                if (SetValue == 1)
                                {
                                    var result1 = await appDatabase.UpdateLorraRoLogoLocal(ReqParams[10]);
                                    AppGlobal.PageBackGroundLandscapeImageFileName = fileName;
                                    if (AppGlobal.ScreenDisplayHeight < AppGlobal.ScreenDisplayWidth)
                                    {
                                        AppGlobal.IsBackImageChanged = true;
                                    }
                                }
                            }
                            fileName = "";
                        }
                    }

                    if (ReqParams.Count >= 12)
                    {
                        // Index 11 switches the active service server for later calls, both in
                        // storage and in memory.
                        var result1 = await appDatabase.UpdateServiceServerCode(Convert.ToInt32(ReqParams[11]));
                        AppGlobal.ActiveServiceServerCode = (ServiceServers)Convert.ToInt32(ReqParams[11]);
                    }

                    if(ReqParams.Count >= 13)
                    {
                        var result1 = await appDatabase.UpdateWebSiteCode(Convert.ToInt32(ReqParams[12]));
                        // Index 12 sets the active website code in the same way.
                        AppGlobal.ActiveWebSiteCode = (LorraRoWebSite)Convert.ToInt32(ReqParams[12]);
                    }

                    if(ReqParams.Count >= 14 && String.IsNullOrEmpty(ReqParams[13])==false)
                    {
                        var result1 = await appDatabase.UpdateLorraRoLogoServerFile(ReqParams[13]);
                        var fileName = TextEncryption.Decrypt(ReqParams[13],AppGlobal.GetPassword);
                        // A decrypted logo name of 5 characters or fewer keeps the current
                        // CompanyLogoFileName.
                        AppGlobal.CompanyLogoFileName = fileName.Length > 5 ? fileName : AppGlobal.CompanyLogoFileName;
                    }
                    if (ReqParams.Count >= 15 && String.IsNullOrEmpty(ReqParams[14]) == false)
                    {
                        var result1 = await appDatabase.UpdateProductlogo(ReqParams[14]);
                        var fileName = TextEncryption.Decrypt(ReqParams[14],AppGlobal.GetPassword);
                        // The product logo follows the same rule: names of 5 characters or fewer
                        // are ignored.
                        AppGlobal.ProductLogoFileName = fileName.Length > 5 ? fileName : AppGlobal.ProductLogoFileName;
                    }

                    // Image failures are caught here so they cannot change the method's return
                    // value of 1.
                    try
                    {
                        if (AppGlobal.IsBackImageChanged)
                        {
                            var PhotoFile = "";
                            byte[] imageData;
                            int displayWidth;
                            int displayHeight;
                            if (String.IsNullOrEmpty(AppGlobal.PageBackGroundPortraitImageFileName) == false)
                            {
                                PhotoFile = AppGlobal.GetAppInternalDataPath(AppPathType.System, AppGlobal.PageBackGroundPortraitImageFileName); 
                                imageData = null;
                                if (System.IO.File.Exists(PhotoFile))
                                {
                                    imageData = System.IO.File.ReadAllBytes(PhotoFile);
                                    if (imageData != null)
                                    {
                                        displayHeight = AppGlobal.ScreenDisplayHeight;
                                        displayWidth = AppGlobal.ScreenDisplayWidth;
                                        // displayWidth ends up holding the long screen side in
                                        // density-independent units, and displayHeight holds the
                                        // short side. For example, 1080 wide by 2400 high at
                                        // density 3 gives 2400/3 = 800, then 800 × 1080/2400 =
                                        // 360.
                                        displayWidth = Convert.ToInt32(Math.Max(displayHeight, displayWidth) / AppGlobal.ScreenDisplayDensity);
                                        if (AppGlobal.ScreenDisplayHeight > AppGlobal.ScreenDisplayWidth)
                                        {
                                            displayHeight = Convert.ToInt32(displayWidth * ((float)AppGlobal.ScreenDisplayWidth / AppGlobal.ScreenDisplayHeight));
                                        }
                                        else
                                        {
                                            displayHeight = Convert.ToInt32(displayWidth * ((float)AppGlobal.ScreenDisplayHeight / AppGlobal.ScreenDisplayWidth));
                                        }
                                        if (displayHeight > 0 && displayWidth > 0 
                                            && AppGlobal.GraphicsServices != null)
                                        {
                                            var size = await AppGlobal.GraphicsServices.GetImageSizeAsync(imageData);
                                            // For the portrait image, the short side (360 in the
                                            // example) is compared with the image width and passed
                                            // first, and the long side (800) with the height, so
                                            // the image is sized to the upright screen.
                                            if (size.Width > displayHeight || size.Height > displayWidth)
                                            {
                                                imageData = await AppGlobal.GraphicsServices.ResizeImageAsync(imageData, displayHeight,
                                                    displayWidth);
                                            }
                                            // The original file is deleted before SaveImageAsync
                                            // writes the resized JPEG at quality 100 to the same
                                            // path.
                                            System.IO.File.Delete(PhotoFile);
                                            var returnsize = await AppGlobal.GraphicsServices.SaveImageAsync(imageData,
                                                PhotoFile, ImageFormat.JPEG, displayHeight, displayWidth, 100);
                                        }
                                    }
                                }
                                imageData = null;
                            }

                            if (String.IsNullOrEmpty(AppGlobal.PageBackGroundLandscapeImageFileName) == false)
                            {
                                PhotoFile = AppGlobal.GetAppInternalDataPath(AppPathType.System, AppGlobal.PageBackGroundLandscapeImageFileName); 
                                imageData = null;
                                if (System.IO.File.Exists(PhotoFile))
                                {
                                    imageData = System.IO.File.ReadAllBytes(PhotoFile);
                                    if (imageData != null)
                                    {
                                        displayHeight = AppGlobal.ScreenDisplayHeight;
                                        displayWidth = AppGlobal.ScreenDisplayWidth;
                                        displayWidth = Convert.ToInt32(Math.Max(displayHeight, displayWidth) / AppGlobal.ScreenDisplayDensity);
                                        if (AppGlobal.ScreenDisplayHeight > AppGlobal.ScreenDisplayWidth)
                                        {
                                            displayHeight = Convert.ToInt32(displayWidth * ((float)AppGlobal.ScreenDisplayWidth / AppGlobal.ScreenDisplayHeight));
                                        }
                                        else
                                        {
                                            displayHeight = Convert.ToInt32(displayWidth * ((float)AppGlobal.ScreenDisplayHeight / AppGlobal.ScreenDisplayWidth));
                                        }
                                        if (displayHeight > 0 && displayWidth > 0
                                            && AppGlobal.GraphicsServices != null)
                                        {
                                            var size = await AppGlobal.GraphicsServices.GetImageSizeAsync(imageData);
                                            // For the landscape image, the long side is the width
                                            // and the short side is the height, which is the
                                            // reverse of the portrait block.
                                            if (size.Width > displayWidth || size.Height > displayHeight)
                                            {
                                                imageData = await AppGlobal.GraphicsServices.ResizeImageAsync(imageData, displayWidth,
                                                    displayHeight);
                                            }
                                            System.IO.File.Delete(PhotoFile);
                                            var returnsize = await AppGlobal.GraphicsServices.SaveImageAsync(imageData, PhotoFile, 
                                                ImageFormat.JPEG,displayWidth,displayHeight, 100);
                                        }
                                    }
                                }
                                imageData = null;
                            }
                            // The change event is raised on the main thread, after both images are
                            // processed, so subscribers can update the UI.
                            await MainThread.InvokeOnMainThreadAsync(() =>
                            {
                                AppGlobal.BackgroundImageChanged?.Invoke();
                            });
                        }
                    }
                    catch(Exception ex) { }


                    // An index 8 value of 0 (internet access not allowed) queues an app quit on
                    // the main thread. The method does not wait for it and still goes on to return
                    // 1.
                    if (Convert.ToBoolean(Convert.ToInt32(ReqParams[8])) == false)
                    {
                        Task quitTask = MainThread.InvokeOnMainThreadAsync(() =>
                        {
                            Microsoft.Maui.Controls.Application.Current.Quit();
                        });
                    }
                    
                    // Recomputes the start-up status from the settings just stored.
                    AppGlobal.ini_status = AppGlobal.GetStartUpStatus();
                    return(1);
                }
                else
                {
                    // Any status other than "1", including "-11" after a failed retry, records a
                    // failure and returns -1.
                    var result = await appDatabase.UpdateSettingFailuresAsync();
                    return (-1);
                }
            }
            catch(Exception ex)
            {
                // Covers IP lookup, database and parsing failures alike.
                return (-20);
            }
        }
    }
}
