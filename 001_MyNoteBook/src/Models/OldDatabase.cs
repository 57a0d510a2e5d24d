/*
 * Reads the legacy notebook.db3 file from the app's internal data root. Each reader opens its own
 * connection through OpenDataBaseAsync, runs one query and closes the connection in finally, so
 * the readers need no calling order. Failures, including a connection that cannot be built, come
 * back as null instead of exceptions. IsOldDatabaseExists and DeleteOldDataBase act on the same
 * path.
 */
using LorraRo;
using SQLite;

namespace MyNoteBook.Models
{
    /// <summary>
    /// Row shape for the old SETTINGS table; of its columns, GetAppPassword reads only PASS.
    /// </summary>
    public class OldSettings : Java.Lang.Object
    {
        public string PASS { get; set; }
        public DateTime FinishTime { get; set; }
        public DateTime SYNCDATE { get; set; }
        public string SUSERID { get; set; }
        public string SPASS { get; set; }
        public DateTime pexpiry { get; set; }
        public DateTime lastsyncdate { get; set; }
        public double lat { get; set; }
        public double lng { get; set; }
        public DateTime lastservercomdate { get; set; }
        public DateTime lastcoordchked { get; set; }
        public int mute { get; set; } = 0;
        public DateTime mutefrom { get; set; }
        public DateTime muteto { get; set; }
        public int autosync { get; set; }

    }

    internal class OldDatabase
    {
        public bool IsOldDatabaseExists()
        {
            return File.Exists(AppGlobal.GetAppInternalDataPath(AppPathType.DefaultRoot, "notebook.db3"));
        }
        public void DeleteOldDataBase()
        {
            File.Delete(AppGlobal.GetAppInternalDataPath(AppPathType.DefaultRoot, "notebook.db3"));
        }

        /// <summary>
        /// Returns null instead of throwing when the connection cannot be built; the caller owns
        /// the result and closes it. The final true argument makes sqlite-net store DateTime values
        /// as ticks.
        /// </summary>
        protected async Task<SQLiteAsyncConnection> OpenDataBaseAsync()
        {

            SQLiteAsyncConnection mycon = null;

            try
            {
                mycon = new SQLiteAsyncConnection(AppGlobal.GetAppInternalDataPath(AppPathType.DefaultRoot, "notebook.db3"),
            SQLite.SQLiteOpenFlags.ReadWrite | SQLite.SQLiteOpenFlags.Create | SQLite.SQLiteOpenFlags.ProtectionComplete, true);
            }
            catch
            {
                mycon = null;
            }

            return mycon;
        }

        public async Task<List<PAGES>> GetAllPages()
        {
            SQLiteAsyncConnection mycon = null;

            try
            {
                mycon = await OpenDataBaseAsync();

                // A null connection is passed on as the failure value, the same as a caught
                // exception.
                if (mycon == null) return null;

                return await mycon.QueryAsync<PAGES>("select * from PAGES");

            }
            catch (Exception ex)
            {
                return null;
            }
            finally
            {
                // The close runs only for an opened connection, after the query's result or the
                // null has been produced.
                if (mycon != null)
                    await mycon.CloseAsync();
            }
        }


        public async Task<List<REMINDERS>> GetAllReminders()
        {
            SQLiteAsyncConnection mycon = null;

            try
            {
                mycon = await OpenDataBaseAsync();

                if (mycon == null) return null;

                return await mycon.QueryAsync<REMINDERS>("select * from REMINDERS");

            }
            catch (Exception ex)
            {
                return null;
            }
            finally
            {
                if (mycon != null)
                    await mycon.CloseAsync();
            }


        }

        public async Task<string> GetAppPassword()
        {
            SQLiteAsyncConnection mycon = null;

            try
            {
                mycon = await OpenDataBaseAsync();

                if (mycon == null) return null;


                List<OldSettings> li = await mycon.QueryAsync<OldSettings>("select * from SETTINGS");

                // Only the first SETTINGS row counts; with two rows whose PASS values are "a" and
                // "b", the result is "a".
                if (li != null && li.Count() > 0)
                {
                    return li[0].PASS;
                }

                // An empty table yields an empty string, so callers can tell "no password row"
                // apart from the null that signals a failed read.
                return "";

            }
            catch (Exception ex)
            {
                return null;
            }
            finally
            {
                if (mycon != null)
                    await mycon.CloseAsync();
            }
        }
    }
}
