/*
 * Defines the row shape for a sqlite-net table of application settings. Each public property with
 * a getter and setter becomes a column, and the class holds no logic of its own. Rows are keyed by
 * the string code, so the table keeps at most one row per code value. Properties declared as
 * nullable dates can stay empty. The plain ints, bools, doubles and the one non-nullable date
 * always hold a value, which is zero, false or the minimum date when unset.
 */
using System;
using SQLite;

namespace LorraRo.Models
{
    public class AppSettings
    {
        /// <summary>
        /// sqlite-net finds the stored row by this key on update and delete, so changing code on a
        /// loaded object makes a later update target a different row.
        /// </summary>
        [PrimaryKey]
        [MaxLength(200)]
        public string code { get; set; }

        public int StartingStarCount { get; set; }

        public int WeeklyStarCount { get; set; }

        public bool IsFirstRun { get; set; }

        /// <summary>
        /// MaxLength only sets the declared column size when sqlite-net creates the table. SQLite
        /// does not reject a longer string on write, so limits such as 100 are advisory.
        /// </summary>
        [MaxLength(100)]
        public string AccountCode { get; set; }

        public int InitialVersion { get; set; }

        [MaxLength(100)]
        public string PrimaryAddress { get; set; }

        [MaxLength(100)]
        public string CityName { get; set; }

        [MaxLength(100)]
        public string RegionName { get; set; }

        [MaxLength(100)]
        public string CountryName { get; set; }

        [MaxLength(50)]
        public string ZipCode { get; set; }

        /// <summary>
        /// With no MaxLength, this string column is declared without a size.
        /// </summary>
        public string LastVersionName { get; set; }

        public bool INVA { get; set; }

        public bool PlayEnabled { get; set; }

        public bool GameEnabled { get; set; }

        public bool AudioEnabled { get; set; }

        /// <summary>
        /// Being nullable, this date is stored as null when never set, which keeps "not yet
        /// granted" apart from any real date.
        /// </summary>
        public DateTime? GrantFromDate { get; set; }

        [MaxLength(100)]
        public string AccountName { get; set; }

        [MaxLength(200)]
        public string PhotoDirectory { get; set; }

        public DateTime? PurchaseMadeOn { get; set; }

        public DateTime? APMO { get; set; }

        public DateTime? LALO { get; set; }

        public DateTime? LastAccessUpdateOn { get; set; }

        public DateTime? LAFO { get; set; }

        /// <summary>
        /// A new instance starts this count at 0.
        /// </summary>
        public int TotalLoadFailureCount { get; set; }

        [MaxLength(100)]
        public string UserIdentifier { get; set; }

        [MaxLength(100)]
        public string UserName { get; set; }

        [MaxLength(100)]
        public string Password { get; set; }

        public bool IsMuted { get; set; }

        [MaxLength(100)]
        public string SessionSecret { get; set; }

        public DateTime? ExpiryDate { get; set; }

        public DateTime? SubscriptionUntil { get; set; }

        public DateTime? SyncedOn { get; set; }

        [MaxLength(100)]
        public string Locale { get; set; }

        /// <summary>
        /// Both coordinates are plain doubles, so an unset location reads as 0, 0 rather than as
        /// missing and cannot be told apart from a real point at that position.
        /// </summary>
        public double GameLatitude { get; set; }

        public double GameLongitude { get; set; }

        /// <summary>
        /// Unlike the other dates this one is not nullable, so an unset value is stored as
        /// DateTime.MinValue. A "never set" check must compare against that value, not null.
        /// </summary>
        public DateTime LSCO { get; set; }

        public int SearchFilterType { get; set; }

        public DateTime? LastChecked { get; set; }

        [MaxLength(200)]
        public string ADMID { get; set; }

        [MaxLength(200)]
        public string AddressBlockOne { get; set; }

        [MaxLength(200)]
        public string AddressBlockTwo { get; set; }

        [MaxLength(200)]
        public string AddressBlockThree { get; set; }

        [MaxLength(200)]
        public string AdImageOne { get; set; }

        [MaxLength(200)]
        public string AdImageTwo { get; set; }

        [MaxLength(200)]
        public string AdVideoOne { get; set; }

        public bool IsFeatureEnabled { get; set; }

        [MaxLength(500)]
        public string StatusQueryOne { get; set; }

        [MaxLength(300)]
        public string StatusAnswerOne { get; set; }

        [MaxLength(500)]
        public string StatusQueryTwo { get; set; }

        [MaxLength(300)]
        public string StatusAnswerTwo { get; set; }

        public bool SyncDataChanged { get; set; }

        public bool UserSettingsChanged { get; set; }

        [MaxLength(200)]
        public string PurchaseInfoMessage { get; set; }

        [MaxLength(200)]
        public string LimitMessage { get; set; }

        public double PlayerInteractionOffset { get; set; }

        [MaxLength(100)]
        public string ChannelLabel { get; set; }

        [MaxLength(100)]
        public string PlatformName { get; set; }

        public bool IsAutoEnabled { get; set; }

        [MaxLength(100)]
        public string ApplicationMarketUrl { get; set; }
        [MaxLength(100)]
        public string UpdateLink { get; set; }

        /// <summary>
        /// The daily sub-account counter GetDb_SubaccountsCreatedTodayAsync reads.
        /// </summary>
        public int DSSA { get; set; }
    }
}
