namespace LorraRo
{
    /// <summary>
    /// The local access database AppGlobal.Initialise opened, for what logs to it afterwards
    /// (AppGlobal.UpdateAccessTableRow).
    /// </summary>
    public static class SQLiteOfflineDatabase
    {
        public static AppDatabase SQLiteOfflineDb;
    }
}
