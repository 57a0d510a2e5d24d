using LorraRo.Models;
using SQLite;
namespace LorraRo
{
    public partial class AppDatabase
    {
        public async Task<int> ChangeAppSettingsUserEmail(string emailaddress)
        {

            SQLiteAsyncConnection ThatDataBase = null;
            int TheReturn = -0;
            try
            {

                ThatDataBase = await OpenDataBaseAsync();
                if (ThatDataBase != null)
                {
                    var TAppSettings = await ThatDataBase.QueryAsync<AppSettings>("SELECT * FROM APPSETTINGS");
                    if (TAppSettings.Count() >= 1)
                    {
                        TAppSettings[0].UserName = emailaddress;
                        TheReturn = await ThatDataBase.UpdateAsync(TAppSettings[0], typeof(AppSettings));
                    }
                    else
                    {
                        TheReturn = 0;
                    }

                }
                else
                {
                    TheReturn = -1;
                }


            }
            catch (Exception ex)
            {
                TheReturn = -3;
            }
            finally
            {
                if (ThatDataBase != null)
                    await ThatDataBase.CloseAsync();
            }
            return TheReturn;
        }
        public async Task<int> ChangeAppSettingsUserID(string UserID)
        {

            SQLiteAsyncConnection ThatDataBase = null;
            int TheReturn = -0;
            try
            {

                ThatDataBase = await OpenDataBaseAsync();
                if (ThatDataBase != null)
                {
                    var TAppSettings = await ThatDataBase.QueryAsync<AppSettings>("SELECT * FROM APPSETTINGS");
                    if (TAppSettings.Count() >= 1)
                    {
                        TAppSettings[0].UserIdentifier = UserID;
                        TheReturn = await ThatDataBase.UpdateAsync(TAppSettings[0], typeof(AppSettings));
                    }
                    else
                    {
                        TheReturn = 0;
                    }

                }
                else
                {
                    TheReturn = -1;
                }


            }
            catch (Exception ex)
            {
                TheReturn = -3;
            }
            finally
            {
                if (ThatDataBase != null)
                    await ThatDataBase.CloseAsync();
            }
            return TheReturn;
        }
        public async Task<int> ChangeAppSettingsLorraRoLoginPassword(string LorraRoLoginPassword)
        {

            SQLiteAsyncConnection ThatDataBase = null;
            int TheReturn = -0;
            try
            {

                ThatDataBase = await OpenDataBaseAsync();
                if (ThatDataBase != null)
                {
                    var TAppSettings = await ThatDataBase.QueryAsync<AppSettings>("SELECT * FROM APPSETTINGS");
                    if (TAppSettings.Count() >= 1)
                    {
                        TAppSettings[0].SessionSecret = LorraRoLoginPassword;
                        TheReturn = await ThatDataBase.UpdateAsync(TAppSettings[0], typeof(AppSettings));
                    }
                    else
                    {
                        TheReturn = 0;
                    }

                }
                else
                {
                    TheReturn = -1;
                }


            }
            catch (Exception ex)
            {
                TheReturn = -3;
            }
            finally
            {
                if (ThatDataBase != null)
                    await ThatDataBase.CloseAsync();
            }
            return TheReturn;
        }
        public async Task<int> ChangeAppSettingsAppPIN(string AppPIN)
        {

            SQLiteAsyncConnection ThatDataBase = null;
            int TheReturn = -0;
            try
            {

                ThatDataBase = await OpenDataBaseAsync();
                if (ThatDataBase != null)
                {
                    var TAppSettings = await ThatDataBase.QueryAsync<AppSettings>("SELECT * FROM APPSETTINGS");
                    if (TAppSettings.Count() >= 1)
                    {
                        TAppSettings[0].AccountName = AppPIN;
                        TAppSettings[0].APMO = DateTime.Now.ToUniversalTime();
                        TheReturn = await ThatDataBase.UpdateAsync(TAppSettings[0], typeof(AppSettings));
                    }
                    else
                    {
                        TheReturn = 0;
                    }

                }
                else
                {
                    TheReturn = -1;
                }


            }
            catch (Exception ex)
            {
                TheReturn = -3;
            }
            finally
            {
                if (ThatDataBase != null)
                    await ThatDataBase.CloseAsync();
            }
            return TheReturn;
        }
        public async Task<int> ChangeAppSettingsAppPassword(string AppPassword)
        {

            SQLiteAsyncConnection ThatDataBase = null;
            int TheReturn = -0;
            try
            {

                ThatDataBase = await OpenDataBaseAsync();
                if (ThatDataBase != null)
                {
                    var TAppSettings = await ThatDataBase.QueryAsync<AppSettings>("SELECT * FROM APPSETTINGS");
                    if (TAppSettings.Count() >= 1)
                    {
                        TAppSettings[0].PhotoDirectory = AppPassword;
                        TheReturn = await ThatDataBase.UpdateAsync(TAppSettings[0], typeof(AppSettings));
                    }
                    else
                    {
                        TheReturn = -2;
                    }

                }
                else
                {
                    TheReturn = -1;
                }


            }
            catch (Exception ex)
            {
                TheReturn = -3;
            }
            finally
            {
                if (ThatDataBase != null)
                    await ThatDataBase.CloseAsync();
            }
            return TheReturn;
        }
    }
}
