/*
 * Maps one row of a sqlite-net table: each public property becomes a column, and the [MaxLength]
 * strings get a declared length.
 */
using System;
using SQLite;

namespace LorraRo.Models
{
	/// <summary>
	/// The single page-settings row (ID 1) that AppDatabase.PageSettings.cs reads and writes; it sits in
	/// SYSDATA.db3 beside the APPSETTINGS row.
	/// </summary>
	public class PageSettings
	{
		/// <summary>
		/// [PrimaryKey] without AutoIncrement: the ID is whatever the caller sets, so a second
		/// Insert with the same ID fails instead of adding a row.
		/// </summary>
		[PrimaryKey]
		public int ID { get; set; }

		/// <summary>
		/// sqlite-net turns MaxLength into the column's declared type varchar(200), but SQLite
		/// itself neither cuts nor rejects longer text.
		/// </summary>
		[MaxLength(200)]
		public string Portrait_Image_FileName { get; set; }

		[MaxLength(200)]
		public string Landscape_Image_FileName { get; set; }

		[MaxLength(200)]
		public string AppStoreURL { get; set; }

		public bool SystemSetUpDownloadCompleted { get; set; }

		public bool UserSetUpCompleted { get; set; }

		public int ServiceServerCode { get; set; }

		public int WebSiteCode { get; set; }

		[MaxLength(200)]
		public string AppPIN { get; set; }

		[MaxLength(200)]
		public string AppPassword { get; set; }

		[MaxLength(200)]
		public string ProductlogoFileName { get; set; }

		[MaxLength(200)]
		public string LorraRoLogoServerFileName { get; set; }

		public DateTime AppPWModifiedOnUTC { get; set; }

		public DateTime AppPinModifiedOnUTC { get; set; }

		public DateTime LastLoggedUTC { get; set; }

		public DateTime LastUsedOnUTC { get; set; }

		public DateTime Last_LoginFailedOnUTC { get; set; }

		public int Total_LoginFailedCounts { get; set; }

		public bool IsFingerPrintEnabled { get; set; }

		[MaxLength(100)]
		public string UserSelectedAppLanguage { get; set; }

		public DateTime DataSyncedUpTo { get; set; }

		public DateTime LastDataSyncOn { get; set; }
	}
}
