/*
 * Keeps the app's settings in the local SYSDATA.db3 SQLite file, in two tables: PageSettings and
 * AppSettings. Every PageSettings method works on the row whose ID is 1. Each setter either
 * updates that row or inserts it carrying only the one field. The AppSettings methods read the
 * first AppSettings row through GetAppSettingsData and write it back, but they never insert one.
 * All of them share the lazily opened Database connection; GetAppSettingsTableData is the
 * exception, opening its own short-lived synchronous connection. Failures usually come back as a
 * neutral value (0, "", false or null) rather than as exceptions.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;
using App.Utilities;
using LorraRo.Models;
using SQLite;

namespace LorraRo
{
	public partial class AppDatabase
	{
		/// <summary>
		/// Backing field for Database; stays null until the first access succeeds, and is then
		/// reused for the life of this instance.
		/// </summary>
		SQLiteAsyncConnection _database;

		/// <summary>
		/// SYSDATA.db3, where GetAppSettingsTableData reads the APPSETTINGS row too; opened, with the
		/// PageSettings and APPSETTINGS tables created, on first use. PrivateCache keeps it apart in
		/// sqlite-net's pool, so the CloseAsync of OpenDataBaseAsync's callers does not close it.
		/// </summary>
		SQLiteAsyncConnection Database
		{
			get
			{
				// No lock guards this check, so the first access does the open and table creation.
				if (_database == null)
				{
					string path = AppGlobal.GetAppInternalDataPath(AppPathType.System, "SYSDATA.db3");
					// Creates the folder before opening, because the Create flag only creates the
					// file, not missing directories.
					Directory.CreateDirectory(Path.GetDirectoryName(path));
					// The trailing true stores DateTime columns as ticks; GetAppSettingsTableData
					// opens the same file with the same setting, so both read dates the same way.
					var conn = new SQLiteAsyncConnection(path, SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create | SQLiteOpenFlags.FullMutex | SQLiteOpenFlags.PrivateCache, true);
					// Blocks the caller until both tables exist, so the first query on the
					// returned connection cannot hit a missing table.
					conn.CreateTablesAsync<PageSettings, AppSettings>().Wait();
					// Assigned only after table creation succeeds, so if Wait throws, _database
					// stays null and the next access tries again.
					_database = conn;
				}
				return _database;
			}
		}

		/// <summary>
		/// Returns the portrait image name from row 1, or "" when the row does not exist yet; no
		/// try/catch, so database errors reach the caller.
		/// </summary>
		public async Task<string> GetPageBackGroundPortraitImageFilename()
		{
			// FirstOrDefaultAsync yields null rather than throwing when no row has ID 1.
			var ItemSettings = await Database.Table<PageSettings>().Where(x => x.ID == 1).FirstOrDefaultAsync();

			if (ItemSettings is null)
				return "";
			else
				return ItemSettings.Portrait_Image_FileName;
		}

		/// <summary>
		/// Same as the portrait getter, but returns the landscape image name.
		/// </summary>
		public async Task<string> GetPageBackGroundLandscapeImageFilename()
		{
			var ItemSettings = await Database.Table<PageSettings>().Where(x => x.ID == 1).FirstOrDefaultAsync();

			if (ItemSettings is null)
				return "";
			else
				return ItemSettings.Landscape_Image_FileName;
		}

		/// <summary>
		/// Returns the stored store URL, or "" when row 1 does not exist; exceptions propagate.
		/// </summary>
		public async Task<string> GetAppStoreURL()
		{

			var ItemSettings = await Database.Table<PageSettings>().Where(x => x.ID == 1).FirstOrDefaultAsync();

			if (ItemSettings is null)
			{

				return "";
			}
			else
			{
				string _AppStoreURL = ItemSettings.AppStoreURL;

				return _AppStoreURL;

			}

		}

		/// <summary>
		/// Upserts the store URL into row 1 and returns the count of affected rows; 0 means no
		/// write happened or an exception was caught.
		/// </summary>
		public async Task<int> SaveAppStoreURL(string AppStoreURL)
		{

			try
			{

				// Reloads the whole row so the update writes back every other column unchanged.
				PageSettings Pss = await Database.Table<PageSettings>().Where(ps => ps.ID == 1).FirstOrDefaultAsync();


				// With no row yet, the else branch creates ID 1 holding only this field; the other
				// columns keep their defaults until their own setters run.
				if (Pss != null)
				{
					Pss.AppStoreURL = AppStoreURL;

					return await Database.UpdateAsync(Pss);
				}
				else
				{
					PageSettings PsSettings = new PageSettings
					{
						ID = 1,
						AppStoreURL = AppStoreURL
					};

					return await Database.InsertAsync(PsSettings);
				}

			}
			catch (Exception Ex)
			{
				// Any failure, including the first-use open in Database, is reported as 0 rather
				// than thrown.
				return await Task.FromResult(0);
			}
		}

		/// <summary>
		/// Upserts the system-setup-download flag into row 1 with the same update-or-insert
		/// pattern, returning the affected-row count or 0 on error.
		/// </summary>
		public async Task<int> Update_SystemSetUpDownloadCompletedStatus(bool SystemSetUpDownloadCompletedStatus)
		{

			try
			{

				PageSettings Pss = await Database.Table<PageSettings>().Where(ps => ps.ID == 1).FirstOrDefaultAsync();


				if (Pss != null)
				{
					Pss.SystemSetUpDownloadCompleted = SystemSetUpDownloadCompletedStatus;

					return await Database.UpdateAsync(Pss);
				}
				else
				{
					PageSettings PsSettings = new PageSettings
					{
						ID = 1,
						SystemSetUpDownloadCompleted = SystemSetUpDownloadCompletedStatus
					};

					return await Database.InsertAsync(PsSettings);
				}

			}
			catch (Exception Ex)
			{
				return await Task.FromResult(0);
			}
		}

		/// <summary>
		/// Returns false both when row 1 is missing and when the flag is stored false; exceptions
		/// propagate.
		/// </summary>
		public async Task<bool> Get_SystemSetUpDownloadCompletedStatus()
		{
			bool _SystemSetUpDownloadCompletedStatus = false;

			var ItemSettings = await Database.Table<PageSettings>().Where(x => x.ID == 1).FirstOrDefaultAsync();

			if (ItemSettings is null)
				return false;
			else
				_SystemSetUpDownloadCompletedStatus = ItemSettings.SystemSetUpDownloadCompleted;

			return _SystemSetUpDownloadCompletedStatus;
		}

		/// <summary>
		/// Upserts the user-setup-completed flag into row 1; returns the affected rows, or 0 on
		/// error.
		/// </summary>
		public async Task<int> Update_UserSetUpCompletedStatus(bool UserSetUpCompleted)
		{

			try
			{

				PageSettings Pss = await Database.Table<PageSettings>().Where(ps => ps.ID == 1).FirstOrDefaultAsync();


				if (Pss != null)
				{
					Pss.UserSetUpCompleted = UserSetUpCompleted;

					return await Database.UpdateAsync(Pss);
				}
				else
				{
					PageSettings PsSettings = new PageSettings
					{
						ID = 1,
						UserSetUpCompleted = UserSetUpCompleted
					};

					return await Database.InsertAsync(PsSettings);
				}

			}
			catch (Exception Ex)
			{
				return await Task.FromResult(0);
			}
		}

		/// <summary>
		/// Returns false if row 1 does not exist; otherwise returns the stored flag.
		/// </summary>
		public async Task<bool> Get_UserSetUpCompletedStatus()
		{
			bool _UserSetUpCompleted = false;

			var ItemSettings = await Database.Table<PageSettings>().Where(x => x.ID == 1).FirstOrDefaultAsync();

			if (ItemSettings is null)
				return false;
			else
				_UserSetUpCompleted = ItemSettings.UserSetUpCompleted;

			return _UserSetUpCompleted;
		}


		/// <summary>
		/// Upserts ServiceServerCode into row 1; returns the affected-row count, or 0 on error.
		/// </summary>
		public async Task<int> SetServiceServerCode(int ServiceServerCode)
		{

			try
			{

				PageSettings Pss = await Database.Table<PageSettings>().Where(ps => ps.ID == 1).FirstOrDefaultAsync();


				if (Pss != null)
				{
					Pss.ServiceServerCode = ServiceServerCode;

					return await Database.UpdateAsync(Pss);
				}
				else
				{
					PageSettings PsSettings = new PageSettings
					{
						ID = 1,
						ServiceServerCode = ServiceServerCode
					};

					return await Database.InsertAsync(PsSettings);
				}

			}
			catch (Exception Ex)
			{
				return await Task.FromResult(0);
			}
		}

		/// <summary>
		/// Returns 0 when row 1 is missing, which cannot be told apart from a stored code of 0.
		/// </summary>
		public async Task<int> GetWebSiteCode()
		{

			var ItemSettings = await Database.Table<PageSettings>().Where(x => x.ID == 1).FirstOrDefaultAsync();

			if (ItemSettings is null)
			{

				return 0;
			}
			else
			{
				int _WebSiteCode = ItemSettings.WebSiteCode;

				return _WebSiteCode;

			}
		}

		/// <summary>
		/// Upserts WebSiteCode into row 1; returns the affected rows, or 0 on error.
		/// </summary>
		public async Task<int> SetWebSiteCode(int WebSiteCode)
		{

			try
			{

				PageSettings Pss = await Database.Table<PageSettings>().Where(ps => ps.ID == 1).FirstOrDefaultAsync();


				if (Pss != null)
				{
					Pss.WebSiteCode = WebSiteCode;

					return await Database.UpdateAsync(Pss);
				}
				else
				{
					PageSettings PsSettings = new PageSettings
					{
						ID = 1,
						WebSiteCode = WebSiteCode
					};

					return await Database.InsertAsync(PsSettings);
				}

			}
			catch (Exception Ex)
			{
				return await Task.FromResult(0);
			}
		}

		/// <summary>
		/// Returns AppPIN exactly as stored in row 1; both a missing row and an exception give "".
		/// </summary>
		public async Task<string> GetAppPIN()
		{
			try
			{
				var Componentsettings = await Database.Table<PageSettings>().Where(x => x.ID == 1).FirstOrDefaultAsync();

				if (Componentsettings is null)
				{

					return "";
				}
				else
				{
					string _ActualPin = Componentsettings.AppPIN;


					return _ActualPin;

				}
			}
			catch (Exception Ex)
			{
				return await Task.FromResult("");
			}
		}

		/// <summary>
		/// Upserts AppPIN into row 1 as given; this method does not touch AppPinModifiedOnUTC.
		/// </summary>
		public async Task<int> SetAppPIN(string AppPIN)
		{

			try
			{

				PageSettings Pss = await Database.Table<PageSettings>().Where(ps => ps.ID == 1).FirstOrDefaultAsync();


				if (Pss != null)
				{
					Pss.AppPIN = AppPIN;

					return await Database.UpdateAsync(Pss);
				}
				else
				{
					PageSettings PsSettings = new PageSettings
					{
						ID = 1,
						AppPIN = AppPIN
					};

					return await Database.InsertAsync(PsSettings);
				}

			}
			catch (Exception Ex)
			{
				return await Task.FromResult(0);
			}
		}

		/// <summary>
		/// Upserts the logo server file name into row 1; returns the affected rows, or 0 on error.
		/// </summary>
		public async Task<int> SaveLorraRologoFileName(string LorraRoLogoServerFileName)
		{

			try
			{

				PageSettings PSS = await Database.Table<PageSettings>().Where(ps => ps.ID == 1).FirstOrDefaultAsync();


				if (PSS != null)
				{
					PSS.LorraRoLogoServerFileName = LorraRoLogoServerFileName;

					return await Database.UpdateAsync(PSS);
				}
				else
				{
					PageSettings PsSettings = new PageSettings
					{
						ID = 1,
						LorraRoLogoServerFileName = LorraRoLogoServerFileName
					};

					return await Database.InsertAsync(PsSettings);
				}

			}
			catch (Exception Ex)
			{
				return await Task.FromResult(0);
			}
		}



		/// <summary>
		/// Upserts the product logo file name into row 1; returns the affected rows, or 0 on error.
		/// </summary>
		public async Task<int> SaveProductlogoFileName(string ProductlogoFileName)
		{

			try
			{

				PageSettings Pss = await Database.Table<PageSettings>().Where(ps => ps.ID == 1).FirstOrDefaultAsync();


				if (Pss != null)
				{
					Pss.ProductlogoFileName = ProductlogoFileName;

					return await Database.UpdateAsync(Pss);
				}
				else
				{
					PageSettings PsSettings = new PageSettings
					{
						ID = 1,
						ProductlogoFileName = ProductlogoFileName
					};

					return await Database.InsertAsync(PsSettings);
				}

			}
			catch (Exception Ex)
			{
				return await Task.FromResult(0);
			}
		}


		/// <summary>
		/// Returns the product logo file name, or "" without row 1; exceptions propagate.
		/// </summary>
		public async Task<string> GetProductLogoServerFileName()
		{

			var Componentsettings = await Database.Table<PageSettings>().Where(x => x.ID == 1).FirstOrDefaultAsync();

			if (Componentsettings is null)
			{
				return "";
			}
			else
			{
				string _ProductlogoFileName = Componentsettings.ProductlogoFileName;

				return _ProductlogoFileName;
			}
		}

		/// <summary>
		/// Returns the logo server file name, or "" without row 1; exceptions propagate.
		/// </summary>
		public async Task<string> GetLorraRoLogoServerFileName()
		{

			var Componentsettings = await Database.Table<PageSettings>().Where(x => x.ID == 1).FirstOrDefaultAsync();

			if (Componentsettings is null)
			{
				return "";
			}
			else
			{
				return Componentsettings.LorraRoLogoServerFileName;
			}
		}

		/// <summary>
		/// Returns AppPassword exactly as stored; both a missing row and an exception give "".
		/// </summary>
		public async Task<string> GetAppPassword()
		{
			try
			{
				var Componentsettings = await Database.Table<PageSettings>().Where(x => x.ID == 1).FirstOrDefaultAsync();

				if (Componentsettings is null)
				{

					return "";
				}
				else
				{
					string _ActualPassword = Componentsettings.AppPassword;

					return _ActualPassword;

				}
			}
			catch (Exception Ex)
			{
				return await Task.FromResult("");
			}
		}

		/// <summary>
		/// Upserts AppPassword into row 1; this method does not touch AppPWModifiedOnUTC.
		/// </summary>
		public async Task<int> SetAppPassword(string AppPassword)
		{

			try
			{

				PageSettings Pss = await Database.Table<PageSettings>().Where(ps => ps.ID == 1).FirstOrDefaultAsync();


				if (Pss != null)
				{
					Pss.AppPassword = AppPassword;

					return await Database.UpdateAsync(Pss);
				}
				else
				{
					PageSettings PsSettings = new PageSettings
					{
						ID = 1,
						AppPassword = AppPassword
					};

					return await Database.InsertAsync(PsSettings);
				}

			}
			catch (Exception Ex)
			{
				return await Task.FromResult(0);
			}
		}

		/// <summary>
		/// Returns null when row 1 is missing or reading fails; otherwise returns the stored
		/// timestamp.
		/// </summary>
		public async Task<DateTime?> GetAppPassWordModifiedOnUTC()
		{
			try
			{
				var Componentsettings = await Database.Table<PageSettings>().Where(x => x.ID == 1).FirstOrDefaultAsync();

				if (Componentsettings is null)
				{

					return null;
				}
				else
				{
					// The value read here is whatever the row holds, even if no code ever set this
					// column.
					DateTime _AppPWModifiedOnUTC = Componentsettings.AppPWModifiedOnUTC;

					return _AppPWModifiedOnUTC;

				}
			}
			catch (Exception Ex)
			{
				return await Task.FromResult<DateTime?>(null);
			}
		}

		/// <summary>
		/// Same null-on-missing-or-error contract as GetAppPassWordModifiedOnUTC, for the PIN
		/// timestamp.
		/// </summary>
		public async Task<DateTime?> GetAppPinModifiedOnUTC()
		{
			try
			{
				var Componentsettings = await Database.Table<PageSettings>().Where(x => x.ID == 1).FirstOrDefaultAsync();

				if (Componentsettings is null)
				{

					return null;
				}
				else
				{
					DateTime _AppPinModifiedOnUTC = Componentsettings.AppPinModifiedOnUTC;

					return _AppPinModifiedOnUTC;

				}
			}
			catch (Exception Ex)
			{
				return await Task.FromResult<DateTime?>(null);
			}
		}

		/// <summary>
		/// Returns LastLoggedUTC from row 1, or null when the row is missing or reading fails.
		/// </summary>
		public async Task<DateTime?> GetLastAppLoggedUTC()
		{
			try
			{
				var Componentsettings = await Database.Table<PageSettings>().Where(x => x.ID == 1).FirstOrDefaultAsync();

				if (Componentsettings is null)
				{

					return null;
				}
				else
				{
					DateTime _LastLoggedUTC = Componentsettings.LastLoggedUTC;

					return _LastLoggedUTC;

				}
			}
			catch (Exception Ex)
			{
				return await Task.FromResult<DateTime?>(null);
			}
		}

		/// <summary>
		/// Stamps LastLoggedUTC with the current UTC time.
		/// </summary>
		public async Task<int> UpdateLastAppLogged()
		{

			try
			{

				PageSettings PSs = await Database.Table<PageSettings>().Where(ps => ps.ID == 1).FirstOrDefaultAsync();


				if (PSs != null)
				{
					PSs.LastLoggedUTC = DateTime.UtcNow;

					return await Database.UpdateAsync(PSs);
				}
				else
				{
					// Unlike the setters above, this does not create row 1; with no row it writes
					// nothing and returns 0.
					return await Task.FromResult(0);
				}

			}
			catch (Exception Ex)
			{
				return await Task.FromResult(0);
			}
		}

		/// <summary>
		/// Returns LastUsedOnUTC, or null when row 1 is missing or reading fails.
		/// </summary>
		public async Task<DateTime?> GetLastAppUsedOnUTC()
		{
			try
			{
				var Componentsettings = await Database.Table<PageSettings>().Where(x => x.ID == 1).FirstOrDefaultAsync();

				if (Componentsettings is null)
				{

					return null;
				}
				else
				{
					DateTime _LastUsedOnUTC = Componentsettings.LastUsedOnUTC;

					return _LastUsedOnUTC;

				}
			}
			catch (Exception Ex)
			{
				return await Task.FromResult<DateTime?>(null);
			}
		}

		/// <summary>
		/// Stamps LastUsedOnUTC with UtcNow, but only if row 1 already exists; otherwise returns 0.
		/// </summary>
		public async Task<int> UpdateLastAppUsed()
		{

			try
			{

				PageSettings PSs = await Database.Table<PageSettings>().Where(ps => ps.ID == 1).FirstOrDefaultAsync();

				if (PSs != null)
				{
					PSs.LastUsedOnUTC = DateTime.UtcNow;

					return await Database.UpdateAsync(PSs);
				}
				else
				{
					return await Task.FromResult(0);
				}

			}
			catch (Exception Ex)
			{
				return await Task.FromResult(0);
			}
		}

		/// <summary>
		/// Returns the time of the last recorded failed login, or null when row 1 is missing or
		/// reading fails.
		/// </summary>
		public async Task<DateTime?> GetLastApploginFailedOnUTC()
		{
			try
			{
				var Componentsettings = await Database.Table<PageSettings>().Where(x => x.ID == 1).FirstOrDefaultAsync();

				if (Componentsettings is null)
				{

					return null;
				}
				else
				{
					DateTime _Last_LoginFailedOnUTC = Componentsettings.Last_LoginFailedOnUTC;

					return _Last_LoginFailedOnUTC;

				}
			}
			catch (Exception Ex)
			{
				return await Task.FromResult<DateTime?>(null);
			}
		}

		/// <summary>
		/// Returns the running failed-login count, or 0 when row 1 is missing or reading fails.
		/// </summary>
		public async Task<int> GetTotalLoginFailedCounts()
		{
			try
			{
				var Componentsettings = await Database.Table<PageSettings>().Where(x => x.ID == 1).FirstOrDefaultAsync();

				if (Componentsettings is null)
				{

					return 0;
				}
				else
				{
					int _Total_LoginFailedCounts = Componentsettings.Total_LoginFailedCounts;

					return _Total_LoginFailedCounts;

				}
			}
			catch (Exception Ex)
			{
				return await Task.FromResult<int>(0);
			}
		}

		/// <summary>
		/// Records one failed login: the time is set to UtcNow and the counter goes up by one, both
		/// in a single update of row 1; with no row it writes nothing and returns 0.
		/// </summary>
		public async Task<int> UpdateLoginfailed()
		{

			try
			{

				PageSettings PSs = await Database.Table<PageSettings>().Where(ps => ps.ID == 1).FirstOrDefaultAsync();

				if (PSs != null)
				{
					PSs.Last_LoginFailedOnUTC = DateTime.UtcNow;
					// The read and the write are separate awaits; for example, a stored count of 2
					// becomes 3 here.
					PSs.Total_LoginFailedCounts = PSs.Total_LoginFailedCounts + 1;

					return await Database.UpdateAsync(PSs);
				}
				else
				{
					return await Task.FromResult(0);
				}

			}
			catch (Exception Ex)
			{
				return await Task.FromResult(0);
			}
		}

		/// <summary>
		/// Sets the fingerprint flag only when row 1 exists; it never inserts the row.
		/// </summary>
		public async Task<int> Update_IsFingerPrintEnabled(bool IsFingerPrintEnabled)
		{

			try
			{

				PageSettings Pss = await Database.Table<PageSettings>().Where(ps => ps.ID == 1).FirstOrDefaultAsync();

				if (Pss != null)
				{
					Pss.IsFingerPrintEnabled = IsFingerPrintEnabled;

					return await Database.UpdateAsync(Pss);
				}
				else
				{
					// Because of this branch, calling this before any inserting setter has created
					// row 1 leaves the flag unsaved and returns 0.
					return await Task.FromResult(0);
				}

			}
			catch (Exception Ex)
			{
				return await Task.FromResult(0);
			}
		}

		/// <summary>
		/// Returns the stored fingerprint flag, or false without row 1; exceptions propagate.
		/// </summary>
		public async Task<bool> GetFingerPrintAvailabilityStatus()
		{

			var Componentsettings = await Database.Table<PageSettings>().Where(x => x.ID == 1).FirstOrDefaultAsync();

			if (Componentsettings is null)
			{
				return false;
			}
			else
			{
				return Componentsettings.IsFingerPrintEnabled;
			}
		}

		/// <summary>
		/// Returns the stored language value, or "" without row 1; exceptions propagate.
		/// </summary>
		public async Task<string> GetAppUserLanguage()
		{

			var ItemSettings = await Database.Table<PageSettings>().Where(x => x.ID == 1).FirstOrDefaultAsync();

			if (ItemSettings is null)
			{

				return "";
			}
			else
			{
				string _UserSelectedAppLanguage = ItemSettings.UserSelectedAppLanguage;

				return _UserSelectedAppLanguage;

			}
		}

		/// <summary>
		/// Upserts the language value into row 1; returns the affected rows, or 0 on error.
		/// </summary>
		public async Task<int> SetAppUserLanguage(string UserSelectedAppLanguage)
		{

			try
			{

				PageSettings Pss = await Database.Table<PageSettings>().Where(ps => ps.ID == 1).FirstOrDefaultAsync();


				if (Pss != null)
				{
					Pss.UserSelectedAppLanguage = UserSelectedAppLanguage;


					return await Database.UpdateAsync(Pss);
				}
				else
				{
					PageSettings PsSettings = new PageSettings
					{
						ID = 1,
						UserSelectedAppLanguage = UserSelectedAppLanguage
					};

					return await Database.InsertAsync(PsSettings);
				}

			}
			catch (Exception Ex)
			{
				return await Task.FromResult(0);
			}
		}

		/// <summary>
		/// Checks only that row 1 exists; no field of the row is consulted. Errors also give false.
		/// </summary>
		public async Task<bool> IsAppEnabled()
		{
			try
			{
				var Restsettings = await Database.Table<PageSettings>().Where(x => x.ID == 1).FirstOrDefaultAsync();

				if (Restsettings is null)
				{
					return false;
				}
				else
				{
					return true;
				}
			}
			catch (Exception Ex)
			{
				return await Task.FromResult(false);
			}
		}

		/// <summary>
		/// Returns DataSyncedUpTo from row 1, or null when the row is missing or reading fails;
		/// nothing in this class writes this column.
		/// </summary>
		public async Task<DateTime?> GetLastDATASyncedUpto()
		{
			try
			{
				var Componentsettings = await Database.Table<PageSettings>().Where(x => x.ID == 1).FirstOrDefaultAsync();

				if (Componentsettings is null)
				{

					return null;
				}
				else
				{
					DateTime _DataSyncedUpTo = Componentsettings.DataSyncedUpTo;

					return _DataSyncedUpTo;

				}
			}
			catch (Exception Ex)
			{
				return await Task.FromResult<DateTime?>(null);
			}
		}

		/// <summary>
		/// Returns LastDataSyncOn from row 1, or null when the row is missing or reading fails.
		/// </summary>
		public async Task<DateTime?> GetLastDATASyncedOn()
		{
			try
			{
				var Componentsettings = await Database.Table<PageSettings>().Where(x => x.ID == 1).FirstOrDefaultAsync();

				if (Componentsettings is null)
				{

					return null;
				}
				else
				{
					DateTime _DataSyncedOndt = Componentsettings.LastDataSyncOn;

					return _DataSyncedOndt;

				}
			}
			catch (Exception Ex)
			{
				return await Task.FromResult<DateTime?>(null);
			}
		}

		/// <summary>
		/// Synchronous counterpart of GetAppSettingsData, for code that cannot await; it opens its
		/// own connection instead of using Database.
		/// </summary>
		internal AppSettings GetAppSettingsTableData()
		{

			try
			{
				// This connection does not create the tables; if APPSETTINGS does not exist, the
				// query throws and the catch returns the fallback.
				using (SQLiteConnection sqlcon = new SQLiteConnection(AppGlobal.GetAppInternalDataPath(AppPathType.System, "SYSDATA.db3"), true))
				{


					if (sqlcon == null)
					{
						return (AppSettingsHolder.Settings);
					}
					else
					{

						// Reads every APPSETTINGS row with raw SQL, but only the first is used.
						List<AppSettings> stList = sqlcon.Query<AppSettings>("SELECT * FROM APPSETTINGS");

						// An empty table falls back to AppSettingsHolder.Settings rather than
						// returning null, unlike GetAppSettingsData.
						if (stList.Count() >= 1)
						{
							return stList[0];
						}
						else
							return (AppSettingsHolder.Settings);
					}
				}
			}
			catch
			{
				// Any exception, including a missing file folder or table, returns the in-memory
				// AppSettingsHolder.Settings.
				return (AppSettingsHolder.Settings);
			}
		}

		/// <summary>
		/// Returns the first AppSettings row, which every AppSettings getter and setter below reads
		/// and writes back.
		/// </summary>
		public async Task<AppSettings> GetAppSettingsData()
		{
			try
			{
				if (Database != null)
				{
					// Yields null, not the fallback, when the table exists but has no rows;
					// callers treat that null as "no settings".
					return await Database.Table<AppSettings>().FirstOrDefaultAsync();
				}
				else
				{
					return (AppSettingsHolder.Settings);
				}
			}
			catch (Exception ex)
			{
				return (AppSettingsHolder.Settings);
			}
		}

		/// <summary>
		/// Returns UserIdentifier from the first AppSettings row, or "" when there is no row.
		/// </summary>
		public async Task<string> GetUserID()
		{

			try
			{

				AppSettings ASs = await this.GetAppSettingsData();

				if (ASs != null)
				{
					return ASs.UserIdentifier;
				}
				else
				{

					return "";
				}
			}
			catch (Exception ex)
			{
				return string.Empty;
			}
		}

		/// <summary>
		/// Writes UserIdentifier only if an AppSettings row exists and the ID has at least 3
		/// characters; otherwise returns 0.
		/// </summary>
		public async Task<int> SaveUserID(string UserID)
		{

			try
			{
				AppSettings ASs = await this.GetAppSettingsData();

				// Short-circuit order matters: when ASs is null, UserID is never dereferenced. For
				// example, "ab" returns 0 and "abc" updates the row.
				if (ASs != null && UserID.Length > 2)
				{

					ASs.UserIdentifier = UserID;


					return await Database.UpdateAsync(ASs);
				}
				else
					return await Task.FromResult(0);
			}
			catch (Exception ex)
			{
				return await Task.FromResult(0);
			}
		}

		/// <summary>
		/// Reads the IsMuted column of the first AppSettings row. A missing row yields true, but a
		/// thrown exception yields false.
		/// </summary>
		public async Task<bool> IsMale()
		{

			try
			{
				AppSettings ASs = await this.GetAppSettingsData();

				if (ASs != null)
				{
					return ASs.IsMuted;
				}
				else
				{

					return true;
				}
			}
			catch (Exception ex)
			{
				return await Task.FromResult(false);
			}
		}

		/// <summary>
		/// Stores the argument in the IsMuted column; with no AppSettings row, nothing is written
		/// and 0 is returned.
		/// </summary>
		public async Task<int> UpdateGender_IsMale(bool IsMale)
		{

			try
			{
				AppSettings ASs = await this.GetAppSettingsData();

				if (ASs != null)
				{

					ASs.IsMuted = IsMale;

					return await Database.UpdateAsync(ASs);
				}
				else
					return await Task.FromResult(0);
			}
			catch (Exception ex)
			{
				return await Task.FromResult(0);
			}
		}

		/// <summary>
		/// Question and answer columns are stored encrypted through AppEncryptDecrypt, so each
		/// getter decrypts what the matching setter encrypted.
		/// </summary>
		public async Task<string> GetSecurityQuestion1()
		{

			try
			{
				AppSettings ASs = await this.GetAppSettingsData();

				if (ASs != null)
				{
					// If decryption throws, the catch below turns it into "".
					return AppEncryptDecrypt.SimpleDecrypt(ASs.StatusQueryOne);
				}
				else
				{

					return "";
				}
			}
			catch (Exception ex)
			{
				return await Task.FromResult("");
			}
		}

		/// <summary>
		/// Encrypts the text before storing it in StatusQueryOne; no row is inserted when none
		/// exists.
		/// </summary>
		public async Task<int> SetSecurityQuestion1(string SecurityQuestion1)
		{

			try
			{
				AppSettings ASs = await this.GetAppSettingsData();

				if (ASs != null)
				{

					// The stored value is the SimpleEncrypt output, not the plain question, so
					// other code reading this column directly sees encrypted text.
					ASs.StatusQueryOne = AppEncryptDecrypt.SimpleEncrypt(SecurityQuestion1);

					return await Database.UpdateAsync(ASs);
				}
				else
					return await Task.FromResult(0);
			}
			catch (Exception ex)
			{
				return await Task.FromResult(0);
			}
		}

		/// <summary>
		/// Decrypts StatusQueryTwo; a missing row or any error gives "".
		/// </summary>
		public async Task<string> GetSecurityQuestion2()
		{

			try
			{
				AppSettings ASs = await this.GetAppSettingsData();

				if (ASs != null)
				{
					return AppEncryptDecrypt.SimpleDecrypt(ASs.StatusQueryTwo);
				}
				else
				{

					return "";
				}
			}
			catch (Exception ex)
			{
				return await Task.FromResult("");
			}
		}

		/// <summary>
		/// Encrypts and stores the second question; returns 0 when no AppSettings row exists or an
		/// error occurs.
		/// </summary>
		public async Task<int> SetSecurityQuestion2(string SecurityQuestion2)
		{

			try
			{
				AppSettings ASs = await this.GetAppSettingsData();

				if (ASs != null)
				{

					ASs.StatusQueryTwo = AppEncryptDecrypt.SimpleEncrypt(SecurityQuestion2);

					return await Database.UpdateAsync(ASs);
				}
				else
					return await Task.FromResult(0);
			}
			catch (Exception ex)
			{
				return await Task.FromResult(0);
			}
		}

		/// <summary>
		/// Decrypts StatusAnswerOne; a missing row or any error gives "".
		/// </summary>
		public async Task<string> GetSecurityAnswer1()
		{

			try
			{
				AppSettings ASs = await this.GetAppSettingsData();

				if (ASs != null)
				{
					return AppEncryptDecrypt.SimpleDecrypt(ASs.StatusAnswerOne);
				}
				else
				{

					return "";
				}
			}
			catch (Exception ex)
			{
				return await Task.FromResult("");
			}
		}

		/// <summary>
		/// Encrypts and stores the first answer; returns the affected-row count, or 0 without a row
		/// or on error.
		/// </summary>
		public async Task<int> SetSecurityAnswer1(string SecurityAnswer1)
		{

			try
			{
				AppSettings ASs = await this.GetAppSettingsData();

				if (ASs != null)
				{

					ASs.StatusAnswerOne = AppEncryptDecrypt.SimpleEncrypt(SecurityAnswer1);


					return await Database.UpdateAsync(ASs);
				}
				else
					return await Task.FromResult(0);
			}
			catch (Exception ex)
			{
				return await Task.FromResult(0);
			}
		}

		/// <summary>
		/// Decrypts StatusAnswerTwo; a missing row or any error gives "".
		/// </summary>
		public async Task<string> GetSecurityAnswer2()
		{

			try
			{
				AppSettings ASs = await this.GetAppSettingsData();

				if (ASs != null)
				{
					return AppEncryptDecrypt.SimpleDecrypt(ASs.StatusAnswerTwo);
				}
				else
				{

					return "";
				}
			}
			catch (Exception ex)
			{
				return await Task.FromResult("");
			}
		}

		/// <summary>
		/// Encrypts and stores the second answer in StatusAnswerTwo, using the same pattern as the
		/// other setters.
		/// </summary>
		public async Task<int> SetSecurityAnswer2(string SecurityAnswer2)
		{

			try
			{
				AppSettings ASs = await this.GetAppSettingsData();

				if (ASs != null)
				{

					ASs.StatusAnswerTwo = AppEncryptDecrypt.SimpleEncrypt(SecurityAnswer2);


					return await Database.UpdateAsync(ASs);
				}
				else
					return await Task.FromResult(0);
			}
			catch (Exception ex)
			{
				return await Task.FromResult(0);
			}
		}
	}
}
