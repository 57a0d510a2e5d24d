/*
 * Stores the setup-completed flag on the first saved AppSettings row and returns the updated row
 * count, -1 when no connection opens, -3 on any exception, or 0 when no settings row exists.
 */
using LorraRo.Models;
using SQLite;

namespace LorraRo
{
    public partial class AppDatabase
    {
        public async Task<int> SetUpDate(bool UserSetUpCompleted)
        {
            SQLiteAsyncConnection db = null;
            try
            {
                db = await OpenDataBaseAsync();
                if (db != null)
                {
                    List<AppSettings> existingrecords = await db.QueryAsync<AppSettings>($"SELECT * FROM APPSETTINGS");

                    // Only the first row is changed; with no rows nothing is inserted and control
                    // falls through to return 0.
                    if (existingrecords.Count() >= 1)
                    {
                        existingrecords[0].UserSettingsChanged = UserSetUpCompleted;
                        int rows = await db.UpdateAsync(existingrecords[0], typeof(AppSettings));
                        return rows;
                    }
                }
                else
                {
                    return -1;
                }
            }
            catch
            {
                return -3;
            }
            finally
            {
                // Runs after the early returns and the catch too, so every opened connection gets
                // closed.
                if (db != null)
                    await db.CloseAsync();
            }
            return 0;
        }

    }
}
