/*
 * Stores sync and version stamps in the app's settings table. Every method follows the same cycle:
 * open a connection, read all APPSETTINGS rows, change fields on the first row only, write that
 * row back, and close the connection in finally. Each returns -1 if no connection opens, -3 on any
 * exception, 0 when the table is empty, and otherwise the count that UpdateAsync reports.
 */
using System;
using System.Linq;
using SQLite;
using System.Threading.Tasks;
using System.Net.Http;

using LorraRo.Models;

namespace LorraRo
{
    public partial class AppDatabase
    {
		/// <summary>
		/// Stamps LastAccessUpdateOn with the current time converted to UTC, so the stored value
		/// doesn't depend on the device's time zone.
		/// </summary>
		public async Task<int> Upd_appsetting_LAUO(DateTime? LastDataSyncedOn_UniversalTime)        
		{
			int returnvalue = 0;
			SQLiteAsyncConnection Database = null;

			try
			{
				Database = await OpenDataBaseAsync();
				// Returning here still runs finally, but Database is null, so no close is
				// attempted.
				if (Database == null) { return -1; }

				var jobs = await Database.QueryAsync<AppSettings>("SELECT * FROM APPSETTINGS");
				// With no settings row there is nothing to update, and returnvalue stays 0.
				if (jobs.Count() >= 1)
				{
					jobs[0].LastAccessUpdateOn = DateTime.Now.ToUniversalTime();
					returnvalue = await Database.UpdateAsync(jobs[0], typeof(AppSettings));
				}
			}
			catch(Exception)
			{
				returnvalue = -3;            
			}
			finally
			{
				if (Database != null)
				{
					await Database.CloseAsync();
				}
			}

			return returnvalue; 			
		}

		public async Task<int> UpdateLastSyncedOn(DateTime LastDataSyncedOn_UniversalTime)
		{
			int returnvalue = 0;
			SQLiteAsyncConnection Database = null;

			try
			{
				Database = await OpenDataBaseAsync();
				if (Database == null) { return -1; }

				var jobs = await Database.QueryAsync<AppSettings>("SELECT * FROM APPSETTINGS");
				if (jobs.Count() >= 1)
				{
					// The caller's value is stored as given; no UTC conversion is applied here.
					jobs[0].SyncedOn = LastDataSyncedOn_UniversalTime;
					returnvalue = await Database.UpdateAsync(jobs[0], typeof(AppSettings));
				}
			}
			catch (Exception)
			{
				returnvalue = -3;
			}
			finally
			{
				if (Database != null)
				{
					await Database.CloseAsync();
				}
			}

			return returnvalue;
		}

		public async Task<int> UpdateLastSyncedDay(DateTime LastDataSyncedUpto_UniversalTime)
		{
			int returnvalue = 0;
			SQLiteAsyncConnection Database = null;

			try
			{
				Database = await OpenDataBaseAsync();
				if (Database == null) { return -1; }

				var jobs = await Database.QueryAsync<AppSettings>("SELECT * FROM APPSETTINGS");
				if (jobs.Count() >= 1)
				{
					// The passed value goes into SubscriptionUntil, not SyncedOn.
					jobs[0].SubscriptionUntil = LastDataSyncedUpto_UniversalTime;
					returnvalue = await Database.UpdateAsync(jobs[0], typeof(AppSettings));
				}
			}
			catch (Exception)
			{
				returnvalue = -3;
			}
			finally
			{
				if (Database != null)
				{
					await Database.CloseAsync();
				}
			}

			return returnvalue;
		}

		public async Task<int> UpdateNewVersionAvailableSettingAsync(string LatestVersion, bool IsNewVerAvailable)
		{
			int returnvalue = 0;
			SQLiteAsyncConnection Database = null;

			try
			{
				Database = await OpenDataBaseAsync();
				if (Database == null) { return -1; }

				var jobs = await Database.QueryAsync<AppSettings>("SELECT * FROM APPSETTINGS");
				if (jobs.Count() >= 1)
				{
					jobs[0].LastVersionName = LatestVersion;
					// Both fields change before the single UpdateAsync call, so they are written
					// together.
					jobs[0].INVA = IsNewVerAvailable;

					returnvalue = await Database.UpdateAsync(jobs[0], typeof(AppSettings));
				}
			}
			catch (Exception)
			{
				// Any failure, including one inside UpdateAsync, is reported only as -3; the
				// exception itself is discarded.
				returnvalue = -3;
			}
			finally
			{
				if (Database != null)
				{
					await Database.CloseAsync();
				}
			}

			return returnvalue;
		}
    }
}
