/*
 * Reads and writes a local SQLite notebook through sqlite-net, keeping notebook pages in the
 * NoteBookPage table and app options in one LocalSettings row with Id 1. Each public method opens
 * its own connection with OpenDataBaseAsync, or OpenDataBase in DeleteAllPages; the opener creates
 * the data folder and both tables if they are missing. The method then runs its query and closes
 * the connection in a finally block, so no connection or state is shared between calls. Failures
 * are caught and reported as null, false, 0 or an empty string rather than thrown. Edits load the
 * full row, change fields, stamp ModifiedTime with the current UTC time and write the row back;
 * GetModifiedPagesList and SyncPageToLocal use those times and page numbers to exchange pages with
 * another copy, and MigrateTables copies an older database in before the new file exists.
 */
#nullable disable
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Threading.Tasks;
using LorraRo;
using SQLite;

namespace MyNoteBook;
/// <summary>
/// Holds no fields, so any instance can be used and methods can be called in any order. The one
/// exception is MigrateTables: it only acts before the first call that opens the database, because
/// opening creates the data file whose absence it checks for.
/// </summary>
internal class DATABASE
{
    /// Constructor for the class
    public DATABASE()
    {            
    }

    #region Migrate Old Database
    /// <summary>
    /// Migrate all tables from old database to new table
    /// </summary>   
    /// <returns>Successfully migrated or not</returns>
    public async Task<Int32> MigrateTables()
    {
        // Counts every failed step. The method returns 1 only when this is still 0 after pages,
        // reminders and the password have all been handled. It returns 0 in every other case,
        // including when no migration was needed at all.
        Int32 errors = 0;

        Models.OldDatabase oldDatabase = new Models.OldDatabase();

        // One page-number counter is shared by both loops. Pages take numbers first and reminders
        // continue where pages stopped: with 10 pages and 4 reminders, the pages get 1 to 10 and
        // the reminders 11 to 14.
        Int32 pageno = 1;
        SQLiteAsyncConnection mycon = null;
        try
        {
            // Migration runs only when the old database exists and the new data file does not.
            // OpenDataBaseAsync below creates that file, so after any method has opened the
            // database this branch is skipped from then on, even if the copy had errors.
            if (oldDatabase.IsOldDatabaseExists() && !File.Exists(AppGlobal.GetAppInternalDataPath(AppPathType.Data, "APPDATA.db3")))
            {
                try
                {
                    // Opening here creates APPDATA.db3 and both tables. If opening fails, the
                    // finally block has nothing to close and the method returns 0 without touching
                    // the password.
                    mycon = await OpenDataBaseAsync();
                    if (mycon == null)
                    {
                        return 0;
                    }

                    // Every row the old database returns is copied, and each keeps its old Id in
                    // the new table.
                    List<Models.PAGES> pagelist = await oldDatabase.GetAllPages();
                    foreach (Models.PAGES page in pagelist)
                    {
                        // Each old page becomes one new row. Its deleted flag is carried over, so
                        // deleted pages arrive as deleted rows rather than being skipped.
                        Models.NoteBookPage npage = new Models.NoteBookPage();
                        npage.Id = page.Id;
                        npage.PageNO = pageno++;
                        // A timestamp earlier than the fixed cutoff built here gives a negative
                        // hour difference and is replaced by the current UTC time. For example, a
                        // value three hours before the cutoff gives TotalHours of -3, so the
                        // current time is stored; a value after the cutoff is copied unchanged.
                        // Every date copied below follows the same rule.
                        npage.CreatedTime = ((page.CreatedOn - new DateTime(2016, 1, 1)).TotalHours < 0) ? DateTime.Now.ToUniversalTime() : page.CreatedOn;
                        npage.ModifiedTime = ((page.ModifiedOn - new DateTime(2016, 1, 1)).TotalHours < 0) ? DateTime.Now.ToUniversalTime() : page.ModifiedOn;
                        // The old flag is an integer, and only the value 1 becomes deleted. Any
                        // other value, such as 2, becomes not deleted.
                        npage.IsDeleted = page.IsDeleted == 1;
                        npage.PageTitle = page.Title;                       
                        // Plain pages carry no reminder type; reminder rows below keep their own.
                        npage.REMTYPE = (int)Models.ReminderType.None; // no alert
                        npage.PageContents = page.Body;
                        //-------------------------------                       
                        try
                        {
                            // A failed insert, such as one that clashes on Id, is counted and the
                            // loop goes on, so one bad row does not stop the rest. The page number
                            // was already taken by the increment above, which leaves a gap in the
                            // numbering.
                            await mycon.InsertAsync(npage, typeof(Models.NoteBookPage));
                        }
                        catch (Exception)
                        {
                            errors++;
                        }
                    }
                    // The counter has already moved one past the last page, hence the minus one.
                    // The count includes pages whose insert failed.
                    MyGlobal.CountofpagesMigrated = pageno - 1;

                    List<Models.REMINDERS> reminderlist = await oldDatabase.GetAllReminders();
                    // Reminders become ordinary rows in the same page table. They differ from
                    // plain pages only by the REMTYPE copied from the old row and the two dates
                    // set below.
                    foreach (Models.REMINDERS reminder in reminderlist)
                    {
                        // user do not need reminderid - use pageid which will help advanced - app code remains same 
                        // only change pageid with reminderid, same features image etc, no code changes required in other code
                        Models.NoteBookPage npage = new Models.NoteBookPage();
                        // Each reminder's Id is reused as the page Id. An old reminder Id equal to
                        // an old page Id would make this insert throw, which counts one error and
                        // leaves that row in the old database, which is then kept.
                        npage.Id = reminder.Id;
                        npage.PageNO = pageno++;
                        npage.CreatedTime = ((reminder.CreatedOn - new DateTime(2016, 1, 1)).TotalHours < 0) ? DateTime.Now.ToUniversalTime() : reminder.CreatedOn;
                        npage.ModifiedTime = ((reminder.ModifiedOn - new DateTime(2016, 1, 1)).TotalHours < 0) ? DateTime.Now.ToUniversalTime() : reminder.ModifiedOn;
                        npage.IsDeleted = reminder.IsDeleted == 1;
                        npage.PageTitle = reminder.Title;                       
                        // The reminder's own type is copied as it stands, unlike plain pages,
                        // which are all set to no reminder.
                        npage.REMTYPE = reminder.remtype; 
                        npage.PageContents = reminder.Contents;
                        //-------------------------------                        
                        npage.FINALDT = ((reminder.FinishTime - new DateTime(2016, 1, 1)).TotalHours < 0) ? DateTime.Now.ToUniversalTime() : reminder.FinishTime;
                        npage.TARGETDT = ((reminder.TargetTime - new DateTime(2016, 1, 1)).TotalHours < 0) ? DateTime.Now.ToUniversalTime() : reminder.TargetTime;
                        //-------------------------------                       
                        try
                        {
                            await mycon.InsertAsync(npage, typeof(Models.NoteBookPage));
                        }
                        catch (Exception)
                        {
                            errors++;
                        }
                    }
                    // Subtracting the page count and one more gives the number of reminders
                    // handled. With 10 pages and 4 reminders the counter ends at 15, so 15 - 10 -
                    // 1 = 4. Like the page count, this includes rows whose insert failed.
                    MyGlobal.CountofremindersMigrated = (pageno - MyGlobal.CountofpagesMigrated) - 1;
                }
                catch (Exception)
                {
                    // A failure in either loop outside an insert stops the copy. Rows already
                    // inserted stay in the new database, and the method still goes on to migrate
                    // the password.
                    errors++;
                }
                finally
                {
                    // Closes the connection whether the copy finished or stopped early, before the
                    // password step runs.
                    if (mycon != null)
                    {
                        await mycon.CloseAsync();
                    }
                }

                // now change pin/password
                String pass = await oldDatabase.GetAppPassword();
                // An empty or missing old password is counted as an error. The method then returns
                // 0 even when every row was copied.
                if (!String.IsNullOrEmpty(pass))
                {
                    // Waits two seconds after the connection is closed before writing the
                    // password.
                    await Task.Delay(2000);
                    AppDatabase app = new AppDatabase();
                    String password = TextEncryption.Decrypt(pass, AppGlobal.GetPassword);
                    // When Decrypt gives anything other than "-1", the plain text is encrypted
                    // again with the same key. An all-digit value such as "4821" is stored through
                    // SetAppPIN; anything else, such as "abc1", goes through SetAppPassword. When
                    // Decrypt gives "-1", the old stored value is used instead.
                    if (password != "-1")
                    {
                        if (AppGlobal.IsAllDigits(password))
                        {
                            await app.SetAppPIN(TextEncryption.Encrypt(password, AppGlobal.GetPassword));
                        }
                        else
                        {
                            await app.SetAppPassword(TextEncryption.Encrypt(password, AppGlobal.GetPassword));
                        }
                    }
                    else
                    {
                        // The encrypted text read from the old database is passed on as it is,
                        // without being decrypted and encrypted again.
                        await app.SetAppPassword(pass);
                    }
                }
                else
                {
                    errors++;
                }

                // all done
                if (errors == 0)
                {
                    // Reached only when pages, reminders and password were all handled without a
                    // counted error.
                    return 1;
                }
            }
        }
        catch
        {
            // Any failure outside the inner handlers, such as reading the old password, ends the
            // method with 0.
            return 0;
        }       

        return 0;
    }
    #endregion

    #region Open Data Base
    /// <summary>
    /// open a Data Base 
    /// </summary>    
    protected async Task<SQLiteAsyncConnection> OpenDataBaseAsync()
    {
        // Used by almost every method. Each call builds a fresh connection that the caller must
        // close. The method returns null instead of throwing if the folder, file or tables cannot
        // be set up.
        try
        {
            #region Check if folders exists
            // The data folder is made first because SQLite's Create flag creates a missing file
            // but not its missing parent folders.
            if (Directory.Exists(AppGlobal.GetAppInternalDataPath(AppPathType.Data, "")) == false)
            {
                Directory.CreateDirectory(AppGlobal.GetAppInternalDataPath(AppPathType.Data, ""));
            }
            if (Directory.Exists(AppGlobal.GetAppInternalDataPath(AppPathType.Data, "")) == false)
            {
                Directory.CreateDirectory(AppGlobal.GetAppInternalDataPath(AppPathType.Data, ""));
            }
            #endregion

            // ReadWrite with Create makes the file on first use, and FullMutex opens SQLite in
            // serialized mode. storeDateTimeAsTicks stores DateTime values as tick counts, so date
            // comparisons in queries, such as the one in GetModifiedPagesList, compare those
            // numbers.
            SQLiteAsyncConnection mycon = new SQLiteAsyncConnection(AppGlobal.GetAppInternalDataPath(AppPathType.Data, "APPDATA.db3"), SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create | SQLiteOpenFlags.FullMutex, storeDateTimeAsTicks: true);
            if (mycon == null)
            {
                return null;
            }

            // create tables if not exists
            await mycon.CreateTableAsync<Models.LocalSettings>();
            // Both tables are ensured on every open, so whichever method runs first, even on a
            // brand-new file, finds the schema in place before its query.
            await mycon.CreateTableAsync<Models.NoteBookPage>();           
           
            return mycon;
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>
    /// open a Data Base 
    /// </summary>    
    protected SQLiteConnection OpenDataBase()
    {
        try
        {
            // Synchronous counterpart of OpenDataBaseAsync, with the same file, flags and tick
            // storage, used by DeleteAllPages. Unlike the async version, it does not create the
            // data folder first.
            SQLiteConnection mycon = new SQLiteConnection(AppGlobal.GetAppInternalDataPath(AppPathType.Data, "APPDATA.db3"), SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create | SQLiteOpenFlags.FullMutex, storeDateTimeAsTicks: true);
            if (mycon == null)
            {
                return null;
            }

            // in case database is newly created - create tables
            mycon.CreateTable<Models.LocalSettings>();          
            // Creates the same two tables as the async opener, so either one leaves the same
            // schema.
            mycon.CreateTable<Models.NoteBookPage>();            
           
            return mycon;

        }
        catch (Exception)
        {
            return null;
        }
    }
    #endregion

    #region Get NoteBook Page
    /// <summary>
    /// Get Page List
    /// </summary>
    /// <param name="includepageContent"></param>
    public async Task<Models.NoteBookPage[]> GetNoteBookPageList(Boolean includepageContent = false)
    {
        SQLiteAsyncConnection mycon = null;
        try
        {
            mycon = await OpenDataBaseAsync();
            if (mycon == null)
            {
                return null;
            }
            
            List<Models.NoteBookPage> mylist = null;
            // With includepageContent true, every row is returned with all columns, including
            // deleted pages. With false, only rows whose IsDeleted is 0 are returned, and
            // unselected columns such as PageContents and IsDeleted keep their default values in
            // the objects. Both queries sort by PageNO and then CreatedTime, so pages sharing a
            // number come out oldest first.
            if (includepageContent)
            {               
                mylist = await mycon.QueryAsync<Models.NoteBookPage>("SELECT * FROM NoteBookPage order by PageNO, CreatedTime");
            }
            else
            {
                mylist = await mycon.QueryAsync<Models.NoteBookPage>("SELECT Id, PageTitle, CreatedTime, ModifiedTime, PageTheme, PageNO, BACKIMAGE, TARGETDT, FINALDT, REMTYPE  FROM NoteBookPage where IsDeleted = 0 order by PageNO, CreatedTime");
            }
           
            // An empty result gives null rather than an empty array, so callers see the same null
            // for "no pages" and for a failure.
            if (mylist.Count() > 0)
            {
                return mylist.ToArray();
            }

            return null;
        }
        catch (Exception)
        {
            return null;
        }
        finally
        {
            if (mycon != null)
            {
                await mycon.CloseAsync();
            }
        }
    }


    /// <summary>
    /// Get a NoteBook Page
    /// </summary>
    /// <param name="pageid">pageid</param> 
    public async Task<Models.NoteBookPage> GetNoteBookPage(String pageid)
    {
        SQLiteAsyncConnection mycon = null;
        try
        {
            mycon = await OpenDataBaseAsync();
            if (mycon == null)
            {
                return null;
            }

                          
            List<Models.NoteBookPage> mylist = null;
            // The Id is bound as a query parameter. Deleted pages are returned too, since there is
            // no IsDeleted filter. Only the first match is used, and null means either no such
            // page or a failure.
            mylist = await mycon.QueryAsync<Models.NoteBookPage>("SELECT * FROM NoteBookPage where Id = ? ", pageid); 
            if (mylist != null)
            {
                if (mylist.Count >= 1)
                {
                    return mylist[0];
                }

                return null;
            }

            return null;
        }
        catch (Exception)
        {
            return null;
        }
        finally
        {
            if (mycon != null)
            {
                await mycon.CloseAsync();
            }
        }
    }

    /// <summary>
    /// Get reminder type of a page
    /// </summary>   
    /// <param name="pageid">pageid</param>
    public async Task<Int32> GetReminderType(String pageid)
    {
        SQLiteAsyncConnection mycon = null;
        try
        {
            mycon = await OpenDataBaseAsync();
            if (mycon == null)
            {
                return 0;
            }


            List<Models.NoteBookPage> mylist = null;
            // Only REMTYPE is selected, so the other fields of the returned object stay at their
            // defaults. A missing page and a failure both give 0, the same value as a page whose
            // REMTYPE is 0.
            mylist = await mycon.QueryAsync<Models.NoteBookPage>("SELECT REMTYPE FROM NoteBookPage where Id = ? ", pageid);
            if (mylist != null)
            {
                if (mylist.Count >= 1)
                {
                    return mylist[0].REMTYPE;
                }

                return 0;
            }
            return 0;
        }
        catch (Exception)
        {
            return 0;
        }
        finally
        {
            if (mycon != null)
            {
                await mycon.CloseAsync();
            }
        }
    }

    /// <summary>
    /// Get date for targetdate
    /// </summary>  
    /// <param name="pageid">pageid</param>
    public async Task<DateTime?> GetTargetDate(String pageid)
    {
        SQLiteAsyncConnection mycon = null;
        try
        {
            mycon = await OpenDataBaseAsync();
            if (mycon == null)
            {
                return null;
            }


            // Only TARGETDT is read. Null stands for a missing page as well as for any failure.
            List<Models.NoteBookPage> mylist = await mycon.QueryAsync<Models.NoteBookPage>("SELECT TARGETDT FROM NoteBookPage where Id = ? ", pageid);
            if (mylist != null)
            {
                if (mylist.Count >= 1)
                {
                    return mylist[0].TARGETDT;
                }

                return null;
            }
            return null;
        }
        catch (Exception)
        {
            return null;
        }
        finally
        {
            if (mycon != null)
            {
                await mycon.CloseAsync();
            }
        }
    }

    /// <summary>
    /// Get final date
    /// </summary>   
    /// <param name="pageid">pageid</param>
    public async Task<DateTime?> GetFinalDate(String pageid)
    {
        SQLiteAsyncConnection mycon = null;
        try
        {
            mycon = await OpenDataBaseAsync();
            if (mycon == null)
            {
                return null;
            }


            // Same pattern as GetTargetDate, reading FINALDT instead.
            List<Models.NoteBookPage> mylist = await mycon.QueryAsync<Models.NoteBookPage>("SELECT FINALDT FROM NoteBookPage where Id = ? ", pageid);
            if (mylist != null)
            {
                if (mylist.Count >= 1)
                {
                    return mylist[0].FINALDT;
                }

                return null;
            }
            return null;
        }
        catch (Exception)
        {
            return null;
        }
        finally
        {
            if (mycon != null)
            {
                await mycon.CloseAsync();
            }
        }
    }
    #endregion

    #region Active, Not Deleted Page Title
    /// <summary>
    /// Get First Created Page title
    /// </summary>    
    public async Task<String?> GetActiveCreatedFirstPageTitle()
    {
        SQLiteAsyncConnection mycon = null;
        try
        {
            mycon = await OpenDataBaseAsync();
            if (mycon == null)
            {
                return null;
            }


            List<Models.NoteBookPage> mylist = null;
            // Picks the active page with the oldest CreatedTime. A NULL IsDeleted also counts as
            // active here, unlike GetNoteBookPageList, which only tests IsDeleted = 0.
            mylist = await mycon.QueryAsync<Models.NoteBookPage>("SELECT PageTitle FROM NoteBookPage where IsDeleted is null or IsDeleted = 0 order by CreatedTime limit 1 ");
            if (mylist != null)
            {
                if (mylist.Count >= 1)
                {
                    return mylist[0].PageTitle;
                }

                return null;
            }
            return null;
        }
        catch (Exception)
        {
            return null;
        }
        finally
        {
            if (mycon != null)
            {
                await mycon.CloseAsync();
            }
        }
    }

    /// <summary>
    /// Get Last Created Page title
    /// </summary>    
    public async Task<String?> GetActiveCreatedLastPageTitle()
    {
        SQLiteAsyncConnection mycon = null;
        try
        {
            mycon = await OpenDataBaseAsync();
            if (mycon == null)
            {
                return null;
            }


            // Same filter as the first-title query but sorted newest first, so it gives the most
            // recently created active page.
            List<Models.NoteBookPage> mylist = await mycon.QueryAsync<Models.NoteBookPage>("SELECT PageTitle FROM NoteBookPage where IsDeleted is null or IsDeleted = 0 order by CreatedTime desc limit 1 ");
            if (mylist != null)
            {
                if (mylist.Count >= 1)
                {
                    return mylist[0].PageTitle;
                }

                return null;
            }
            return null;
        }
        catch (Exception)
        {
            return null;
        }
        finally
        {
            if (mycon != null)
            {
                await mycon.CloseAsync();
            }
        }
    }

    /// <summary>
    /// Get Ordered Normal Top Page title
    /// </summary>    
    public async Task<String?> GetActiveOrderedNormalTopPageTitle()
    {
        SQLiteAsyncConnection mycon = null;
        try
        {
            mycon = await OpenDataBaseAsync();
            if (mycon == null)
            {
                return null;
            }


            // Considers only active pages whose REMTYPE is 0, which leaves out pages with any
            // other reminder type. The lowest PageNO wins; among pages with the same number, the
            // row is whichever SQLite returns first.
            List<Models.NoteBookPage> mylist = await mycon.QueryAsync<Models.NoteBookPage>("SELECT PageTitle FROM NoteBookPage where (IsDeleted is null or IsDeleted = 0) and REMTYPE = 0 order by PageNO limit 1 ");
            if (mylist != null)
            {
                if (mylist.Count >= 1)
                {
                    return mylist[0].PageTitle;
                }

                return null;
            }
            return null;
        }
        catch (Exception)
        {
            return null;
        }
        finally
        {
            if (mycon != null)
            {
                await mycon.CloseAsync();
            }
        }
    }

    /// <summary>
    /// Get Ordered Normal Last Page title
    /// </summary>    
    public async Task<String?> GetActiveOrderedNormalLastPageTitle()
    {
        SQLiteAsyncConnection mycon = null;
        try
        {
            mycon = await OpenDataBaseAsync();
            if (mycon == null)
            {
                return null;
            }


            // Same as the top-title query with PageNO sorted descending, so it gives the
            // highest-numbered active page with REMTYPE 0.
            List<Models.NoteBookPage> mylist = await mycon.QueryAsync<Models.NoteBookPage>("SELECT PageTitle FROM NoteBookPage where (IsDeleted is null or IsDeleted = 0) and REMTYPE = 0 order by PageNO desc limit 1 ");
            if (mylist != null)
            {
                if (mylist.Count >= 1)
                {
                    return mylist[0].PageTitle;
                }

                return null;
            }
            return null;
        }
        catch (Exception)
        {
            return null;
        }
        finally
        {
            if (mycon != null)
            {
                await mycon.CloseAsync();
            }
        }
    }
    #endregion

    #region Save and Modify Page
    /// <summary>
    /// Save a NoteBook Page
    /// </summary>    
    public async Task<Boolean> SaveNoteBookPage(String pageid, String content)
    {
        SQLiteAsyncConnection mycon = null;
        try
        {
            mycon = await OpenDataBaseAsync();
            if (mycon == null)
            {
                return false;
            }

            // The whole row is loaded first because UpdateAsync writes every mapped column by
            // primary key. Updating an object filled from a partial select would overwrite the
            // unselected columns with defaults.
            List<Models.NoteBookPage> mylist = await mycon.QueryAsync<Models.NoteBookPage>("SELECT * FROM NoteBookPage where Id = ? ", pageid);
            if (mylist != null)
            {
                if (mylist.Count >= 1)
                {
                    Models.NoteBookPage page = mylist[0];
                    page.PageContents = content;                    
                    // The new UTC modified time is what makes GetModifiedPagesList return this
                    // page afterwards.
                    page.ModifiedTime = DateTime.Now.ToUniversalTime();
                   
                    // UpdateAsync returns the number of rows changed; only exactly one counts as
                    // success.
                    if (await mycon.UpdateAsync(page) == 1)
                    {                       
                        return true;
                    }

                    return false;
                }

                return false;
            }

            return false;
        }
        catch (Exception)
        {
            return false;
        }
        finally
        {
            if (mycon != null)
            {
                await mycon.CloseAsync();
            }
        }
    }

    /// <summary>
    /// Set reminders
    /// </summary> 
    public async Task<Boolean> SetReminder(String pageid, Int32 reminderType, DateTime targetdate, DateTime finaldate)
    {
        SQLiteAsyncConnection mycon = null;
        try
        {
            mycon = await OpenDataBaseAsync();
            if (mycon == null)
            {
                return false;
            }

            // The type and both dates are written as given; this method does not enforce any
            // relation between them. The lookup does not filter on IsDeleted, so a deleted page
            // can also receive a reminder.
            List<Models.NoteBookPage> mylist = await mycon.QueryAsync<Models.NoteBookPage>("SELECT * FROM NoteBookPage where Id = ? ", pageid);
            if (mylist != null)
            {
                if (mylist.Count >= 1)
                {
                    Models.NoteBookPage page = mylist[0];
                    page.REMTYPE = reminderType;
                    page.TARGETDT = targetdate;
                    page.FINALDT = finaldate;
                    page.ModifiedTime = DateTime.Now.ToUniversalTime();

                    if (await mycon.UpdateAsync(page) == 1)
                    {
                        return true;
                    }

                    return false;
                }

                return false;
            }

            return false;
        }
        catch (Exception)
        {
            return false;
        }
        finally
        {
            if (mycon != null)
            {
                await mycon.CloseAsync();
            }
        }
    }

    /// <summary>
    /// Change NoteBookPage Title
    /// </summary>    
    public async Task<Boolean> ChangeNoteBookPageTitle(String pageid, String Title)
    {
        SQLiteAsyncConnection mycon = null;
        try
        {
            mycon = await OpenDataBaseAsync();
            if (mycon == null)
            {
                return false;
            }

            List<Models.NoteBookPage> mylist = await mycon.QueryAsync<Models.NoteBookPage>("SELECT * FROM NoteBookPage where Id = ? ", pageid);
            if (mylist != null)
            {
                if (mylist.Count >= 1)
                {
                    Models.NoteBookPage page = mylist[0];
                    // The title is stored as given, and deleted pages can be retitled as well,
                    // since the lookup ignores IsDeleted.
                    page.PageTitle = Title;                    
                    page.ModifiedTime = DateTime.Now.ToUniversalTime();

                    if (await mycon.UpdateAsync(page) == 1)
                    {                        
                        return true;
                    }

                    return false;
                }

                return false;
            }

            return false;
        }
        catch (Exception)
        {
            return false;
        }
        finally
        {
            if (mycon != null)
            {
                await mycon.CloseAsync();
            }
        }
    }


    /// <summary>
    /// Change NoteBookPage NO
    /// </summary>    
    public async Task<Boolean> SetNoteBookPageNo(String pageid, Int32 pageno)
    {
        SQLiteAsyncConnection mycon = null;
        try
        {
            mycon = await OpenDataBaseAsync();
            if (mycon == null)
            {
                return false;
            }

            List<Models.NoteBookPage> mylist = await mycon.QueryAsync<Models.NoteBookPage>("SELECT * FROM NoteBookPage where Id = ? ", pageid);
            if (mylist != null)
            {
                if (mylist.Count >= 1)
                {
                    Models.NoteBookPage page = mylist[0];
                    // Only this page's number changes and no other page is shifted. Two pages can
                    // therefore share a number, and the list queries then order them by
                    // CreatedTime.
                    page.PageNO = pageno;                   
                    page.ModifiedTime = DateTime.Now.ToUniversalTime();

                    if (await mycon.UpdateAsync(page) == 1)
                    {                        
                        return true;
                    }

                    return false;
                }

                return false;
            }

            return false;
        }
        catch (Exception)
        {
            return false;
        }
        finally
        {
            if (mycon != null)
            {
                await mycon.CloseAsync();
            }
        }
    }
    #endregion

    #region Delete Page(s)
    /// <summary>
    /// Delete A NoteBook Page
    /// </summary>    
    public async Task<Boolean> DeleteNoteBookPage(String pageid)
    {
        SQLiteAsyncConnection mycon = null;
        try
        {
            mycon = await OpenDataBaseAsync();
            if (mycon == null)
            {
                return false;
            }

            List<Models.NoteBookPage> mylist = await mycon.QueryAsync<Models.NoteBookPage>("SELECT * FROM NoteBookPage where Id = ? ", pageid);
            if (mylist != null)
            {
                if (mylist.Count >= 1)
                {
                    // Soft delete: the row stays, with its Id and PageNO, and its title and
                    // contents become empty strings. MAX(PageNO) in CreateNewPage still counts it,
                    // and the new ModifiedTime lets GetModifiedPagesList report the deletion.
                    Models.NoteBookPage page = mylist[0];
                    page.PageContents = "";
                    page.PageTitle = "";
                    page.ModifiedTime = DateTime.Now.ToUniversalTime();
                    page.IsDeleted = true;
                    if (await mycon.UpdateAsync(page) == 1)
                    {                    
                        return true;
                    }

                    return false;
                }

                return false;
            }

            return false;
        }
        catch (Exception)
        {
            return false;
        }
        finally
        {
            if (mycon != null)
            {
                await mycon.CloseAsync();
            }
        }
    }

    /// <summary>
    /// Delete all NoteBook Pages
    /// </summary>    
    public async Task<Boolean> DeleteAllPages()
    {
        SQLiteConnection mycon = null;
        try
        {
            // Uses the synchronous connection, so although the method returns a Task, the whole
            // update runs on the caller's thread before the method returns.
            mycon = OpenDataBase();
            if (mycon == null)
            {
                return false;
            }
            
            SQLiteCommand cmd = new SQLiteCommand(mycon);
            // Marks every row deleted in one statement, including rows that are already deleted.
            // Title and contents are set to NULL rather than the empty strings DeleteNoteBookPage
            // uses, and all rows get one shared UTC time bound to the placeholder.
            cmd.CommandText = "update NoteBookPage set PageContents=null, PageTitle=null, IsDeleted = 1, ModifiedTime = ?";
            cmd.Bind(DateTime.Now.ToUniversalTime());
            // ExecuteNonQuery returns the number of rows changed, so an empty table gives false
            // even though nothing failed.
            if (cmd.ExecuteNonQuery() > 0)
            {
                return true;
            }           
            return false;
        }
        catch (Exception)
        {
            return false;
        }
        finally
        {
            if (mycon != null)
            {
                mycon.Close();
            }
        }
    }

    #endregion

    #region Create New Page
    /// <summary>
    /// Save a new NoteBook Page
    /// </summary>   
    /// <param name="Title">Title of the page</param>
    public async Task<String> CreateNewPage(String Title)
    {
        SQLiteAsyncConnection mycon = null;
        try
        {
            mycon = await OpenDataBaseAsync();
            if (mycon == null)
            {
                return "";
            }

            // The page Id is the encrypted form of GetUniqueID's value, and this same string is
            // what the method returns on success.
            String ID = TextEncryption.Encrypt(AppGlobal.GetUniqueID(), AppGlobal.GetPassword);
            // MAX runs over all rows, deleted ones included, so numbers of deleted pages are not
            // handed out again.
            Int32? pageno = await mycon.ExecuteScalarAsync<Int32?>("SELECT MAX(PageNO) FROM NoteBookPage");
            // An empty table makes MAX return NULL, which becomes 1, and a maximum of 0 also
            // becomes 1. Otherwise the next number follows: a maximum of 7 gives 8.
            if (pageno == null)
            {
                pageno = 1;
            }
            else if (pageno == 0)
            {
                pageno = 1;
            }
            else
            {
                pageno = pageno + 1;
            }

            Models.NoteBookPage page = new Models.NoteBookPage();
            page.Id = ID;
            page.PageNO = (Int32)pageno;
            page.CreatedTime = DateTime.Now.ToUniversalTime();
            page.ModifiedTime = DateTime.Now.ToUniversalTime();
            page.IsDeleted = false;
            page.PageTitle = Title;
            page.REMTYPE = (int)Models.ReminderType.None;
            page.PageTheme = 0;
            page.BACKIMAGE = "";
            // Both reminder dates start at the creation time while REMTYPE says no reminder;
            // SetReminder replaces them later.
            page.FINALDT = DateTime.Now.ToUniversalTime();
            page.TARGETDT = DateTime.Now.ToUniversalTime();

            // Returns the new Id on success and "0" when the insert reports no row added. If
            // opening or any step throws, it returns "", so callers can tell the three outcomes
            // apart.
            if (await mycon.InsertAsync(page, typeof(Models.NoteBookPage)) == 1)
            {                                
                return ID;
            }

            return "0";
        }
        catch (Exception)
        {
            return "";
        }
        finally
        {
            if (mycon != null)
            {
                await mycon.CloseAsync();
            }
        }
    }
    #endregion

    #region Pages Sync
    /// <summary>
    /// Get modified pages list
    /// </summary>   
    /// <param name="modifiedafter">Date after which pages to get</param>
    public async Task<List<Models.NoteBookPage>> GetModifiedPagesList(DateTime modifiedafter)
    {
        SQLiteAsyncConnection mycon = null;
        try
        {
            mycon = await OpenDataBaseAsync();
            if (mycon == null)
            {
                return null;
            }

            List<Models.NoteBookPage> mylist = null;
            // Fills only Id and ModifiedTime. The comparison is inclusive, so a page modified
            // exactly at modifiedafter is included. Deleted pages are included too, since there is
            // no IsDeleted filter.
            mylist = await mycon.QueryAsync<Models.NoteBookPage>("SELECT Id, ModifiedTime FROM NoteBookPage where ModifiedTime >= ? ", modifiedafter);
            // No matches gives null rather than an empty list, the same value a failure gives.
            if (mylist.Count() > 0)
            {
                return mylist;
            }

            return null;
        }
        catch (Exception)
        {
            return null;
        }
        finally
        {
            if (mycon != null)
            {
                await mycon.CloseAsync();
            }
        }
    }

    /// <summary>
    /// Sync a record from server which is newly created, latest modified
    /// </summary>   
    /// <param name="page">NoteBookPage Object with a newly created page</param>
    public async Task<Boolean> SyncPageToLocal(Models.NoteBookPage page)
    {
        SQLiteAsyncConnection mycon = null;
        try
        {
            mycon = await OpenDataBaseAsync();
            if (mycon == null)
            {
                return false;
            }

            // if same page id exists, update local page
            List<Models.NoteBookPage> mylist = await mycon.QueryAsync<Models.NoteBookPage>("SELECT * FROM NoteBookPage where Id = ? ", page.Id);
            if (mylist != null)
            {
                if (mylist.Count >= 1)
                {
                    // If the number is unchanged, the row keeps it and goes straight to the
                    // update.
                    if (mylist[0].PageNO != page.PageNO)
                    {
                        // page number differs, check if the new page number is already taken by another page
                        mylist = await mycon.QueryAsync<Models.NoteBookPage>("SELECT * FROM NoteBookPage where PageNO = " + page.PageNO + " ");
                        if (mylist != null)
                        {
                            if (mylist.Count >= 1)
                            {
                                // page number already taken, move the page to the end
                                Int32? pageno = await mycon.ExecuteScalarAsync<Int32?>("SELECT MAX(PageNO) FROM NoteBookPage");
                                if (pageno == null)
                                {
                                    pageno = 1;
                                }
                                else if (pageno == 0)
                                {
                                    pageno = 1;
                                }
                                else
                                {
                                    pageno = pageno + 1;
                                }
                                page.PageNO = (Int32)pageno;
                                page.ModifiedTime = DateTime.Now.ToUniversalTime();                                
                            }
                        }
                    }

                    // UpdateAsync matches on the primary key and writes every column from the
                    // incoming object. If it does not report one row changed, control falls
                    // through to the insert path below instead of returning false.
                    if (await mycon.UpdateAsync(page) == 1)
                    {                        
                        return true;
                    }
                }
            }

            // check if the page number is already taken by another page
            mylist = await mycon.QueryAsync<Models.NoteBookPage>("SELECT * FROM NoteBookPage where PageNO = " + page.PageNO + " ");
            if (mylist != null)
            {
                if (mylist.Count >= 1)
                {
                    // page number already taken, move the page to the end
                    Int32? pageno = await mycon.ExecuteScalarAsync<Int32?>("SELECT MAX(PageNO) FROM NoteBookPage");
                    if (pageno == null)
                    {
                        pageno = 1;
                    }
                    else if (pageno == 0)
                    {
                        pageno = 1;
                    }
                    else
                    {
                        pageno = pageno + 1;
                    }
                    page.PageNO = (Int32)pageno;
                    page.ModifiedTime = DateTime.Now.ToUniversalTime();                   
                }
            }

            // insert new record in local db            
            if (await mycon.InsertAsync(page, typeof(Models.NoteBookPage)) == 1)
            {              
                return true;
            }

            // False when the insert reports anything other than one row added.
            return false;
        }
        catch (Exception)
        {
            return false;
        }
        finally
        {
            if (mycon != null)
            {
                await mycon.CloseAsync();
            }
        }
    }

    /// <summary>
    /// Get auto sync status
    /// </summary>   
    public async Task<Boolean> IsAutoSyncEnabled()
    {
        SQLiteAsyncConnection mycon = null;
        try
        {
            mycon = await OpenDataBaseAsync();
            if (mycon == null)
            {
                return false;
            }

            // Settings live in a single row with Id 1. If that row is missing, this returns false,
            // the same as a stored false or a failure.
            List<Models.LocalSettings> mylist = await mycon.QueryAsync<Models.LocalSettings>("SELECT * FROM LocalSettings where Id = 1 ");
            if (mylist != null)
            {
                if (mylist.Count >= 1)
                {
                    return mylist[0].autosync;
                }
            }

            return false;
        }
        catch (Exception)
        {
            return false;
        }
        finally
        {
            if (mycon != null)
            {
                await mycon.CloseAsync();
            }
        }
    }

    /// <summary>
    /// Set auto sync option
    /// </summary>    
    public async Task<Boolean> SetAutoSyncOption(Boolean autosync)
    {
        SQLiteAsyncConnection mycon = null;
        try
        {
            mycon = await OpenDataBaseAsync();
            if (mycon == null)
            {
                return false;
            }

            // Updates the single settings row if it exists and otherwise inserts it with Id 1. A
            // newly inserted row takes only autosync from this call; its other options keep
            // whatever a new LocalSettings object holds.
            List<Models.LocalSettings> mylist = await mycon.QueryAsync<Models.LocalSettings>("SELECT * FROM LocalSettings where Id = 1  ");
            if (mylist != null)
            {
                if (mylist.Count >= 1)
                {
                    mylist[0].autosync = autosync;
                    // An update reporting anything other than one row falls through to return
                    // false.
                    if (await mycon.UpdateAsync(mylist[0]) == 1)
                    {
                        return true;
                    }
                }
                else
                {
                    // make sure singleton row is created
                    Models.LocalSettings setting = new Models.LocalSettings();
                    setting.autosync = autosync;
                    // Id is set explicitly so that the "Id = 1" lookup in every getter finds this
                    // row.
                    setting.Id = 1;

                    if (await mycon.InsertAsync(setting, typeof(Models.LocalSettings)) == 1)
                    {
                        return true;
                    }
                }
            }
            else
            {
                // maybe it is first row instert - make sure singleton row is created
                Models.LocalSettings setting = new Models.LocalSettings();
                // Same insert as the branch above, used when the query result is null.
                setting.autosync = autosync;
                setting.Id = 1;

                if (await mycon.InsertAsync(setting, typeof(Models.LocalSettings)) == 1)
                {
                    return true;
                }
            }


            return false;
        }
        catch (Exception)
        {
            return false;
        }
        finally
        {
            if (mycon != null)
            {
                await mycon.CloseAsync();
            }
        }
    }
    #endregion

    #region Task Alert
    /// <summary>
    /// Get IsTaskAlertEnabled
    /// </summary>   
    public async Task<Boolean> IsTaskAlertEnabled()
    {
        SQLiteAsyncConnection mycon = null;
        try
        {
            mycon = await OpenDataBaseAsync();
            if (mycon == null)
            {
                return false;
            }

            // Same single-row lookup as IsAutoSyncEnabled, returning taskalert. A missing row or a
            // failure reads as disabled.
            List<Models.LocalSettings> mylist = await mycon.QueryAsync<Models.LocalSettings>("SELECT * FROM LocalSettings where Id = 1 ");
            if (mylist != null)
            {
                if (mylist.Count >= 1)
                {
                    return mylist[0].taskalert;
                }
            }

            return false;
        }
        catch (Exception)
        {
            return false;
        }
        finally
        {
            if (mycon != null)
            {
                await mycon.CloseAsync();
            }
        }
    }

    /// <summary>
    /// Set IsTaskAlertEnabled
    /// </summary>    
    public async Task<Boolean> SetTaskAlertStatus(Boolean enabled)
    {
        SQLiteAsyncConnection mycon = null;
        try
        {
            mycon = await OpenDataBaseAsync();
            if (mycon == null)
            {
                return false;
            }

            // Same update-or-insert pattern as SetAutoSyncOption, applied to taskalert. An insert
            // here creates the row with only this option taken from the call.
            List<Models.LocalSettings> mylist = await mycon.QueryAsync<Models.LocalSettings>("SELECT * FROM LocalSettings where Id = 1  ");
            if (mylist != null)
            {
                if (mylist.Count >= 1)
                {
                    mylist[0].taskalert = enabled;
                    if (await mycon.UpdateAsync(mylist[0]) == 1)
                    {                       
                        return true;
                    }
                }
                else
                {               
                    Models.LocalSettings setting = new Models.LocalSettings();
                    setting.taskalert = enabled;
                    setting.Id = 1;

                    if (await mycon.InsertAsync(setting, typeof(Models.LocalSettings)) == 1)
                    {                       
                        return true;
                    }
                }
            }
            else
            {              
                Models.LocalSettings setting = new Models.LocalSettings();
                setting.taskalert = enabled;
                setting.Id = 1;

                if (await mycon.InsertAsync(setting, typeof(Models.LocalSettings)) == 1)
                {                    
                    return true;
                }
            }


            return false;
        }
        catch (Exception)
        {
            return false;
        }
        finally
        {
            if (mycon != null)
            {
                await mycon.CloseAsync();
            }
        }
    }

    /// <summary>
    /// Get IsAutoClearAlertEnabled
    /// </summary>   
    public async Task<Boolean> IsAutoClearAlertEnabled()
    {
        SQLiteAsyncConnection mycon = null;
        try
        {
            mycon = await OpenDataBaseAsync();
            if (mycon == null)
            {
                return false;
            }

            // Same single-row lookup, returning autoclear. A missing row or a failure reads as
            // disabled.
            List<Models.LocalSettings> mylist = await mycon.QueryAsync<Models.LocalSettings>("SELECT * FROM LocalSettings where Id = 1 ");
            if (mylist != null)
            {
                if (mylist.Count >= 1)
                {
                    return mylist[0].autoclear;
                }
            }

            return false;
        }
        catch (Exception)
        {
            return false;
        }
        finally
        {
            if (mycon != null)
            {
                await mycon.CloseAsync();
            }
        }
    }

    /// <summary>
    /// Set IsAutoClearAlertEnabled
    /// </summary>    
    public async Task<Boolean> SetAutoClearAlertStatus(Boolean enabled)
    {
        SQLiteAsyncConnection mycon = null;
        try
        {
            mycon = await OpenDataBaseAsync();
            if (mycon == null)
            {
                return false;
            }

            List<Models.LocalSettings> mylist = await mycon.QueryAsync<Models.LocalSettings>("SELECT * FROM LocalSettings where Id = 1  ");
            if (mylist != null)
            {
                if (mylist.Count >= 1)
                {
                    mylist[0].autoclear = enabled;
                    // Passes the type to UpdateAsync explicitly; the row is still matched by its
                    // primary key, Id 1.
                    if (await mycon.UpdateAsync(mylist[0], typeof(Models.LocalSettings)) == 1)
                    {                        
                        return true;
                    }
                }
                else
                {                   
                    Models.LocalSettings setting = new Models.LocalSettings();
                    // Inserted only when no settings row exists yet, so options not set here keep
                    // whatever a new LocalSettings object holds.
                    setting.autoclear = enabled;
                    setting.Id = 1;

                    if (await mycon.InsertAsync(setting, typeof(Models.LocalSettings)) == 1)
                    {                       
                        return true;
                    }
                }
            }
            else
            {                
                Models.LocalSettings setting = new Models.LocalSettings();
                setting.autoclear = enabled;
                setting.Id = 1;

                if (await mycon.InsertAsync(setting, typeof(Models.LocalSettings)) == 1)
                {                    
                    return true;
                }
            }


            return false;
        }
        catch (Exception)
        {
            return false;
        }
        finally
        {
            if (mycon != null)
            {
                await mycon.CloseAsync();
            }
        }
    }

    /// <summary>
    /// Get IsCloseButtonEnabled
    /// </summary>   
    public async Task<Boolean> IsCloseButtonEnabled()
    {
        SQLiteAsyncConnection mycon = null;
        try
        {
            mycon = await OpenDataBaseAsync();
            if (mycon == null)
            {
                return false;
            }

            // Same single-row lookup, returning closebutton, with false for a missing row or a
            // failure.
            List<Models.LocalSettings> mylist = await mycon.QueryAsync<Models.LocalSettings>("SELECT * FROM LocalSettings where Id = 1 ");
            if (mylist != null)
            {
                if (mylist.Count >= 1)
                {
                    return mylist[0].closebutton;
                }
            }

            return false;
        }
        catch (Exception)
        {
            return false;
        }
        finally
        {
            if (mycon != null)
            {
                await mycon.CloseAsync();
            }
        }
    }

    /// <summary>
    /// Set CloseButton
    /// </summary>    
    public async Task<Boolean> SetCloseButtonStatus(Boolean enabled)
    {
        SQLiteAsyncConnection mycon = null;
        try
        {
            mycon = await OpenDataBaseAsync();
            if (mycon == null)
            {
                return false;
            }

            // Same update-or-insert pattern as the other setters, applied to closebutton.
            List<Models.LocalSettings> mylist = await mycon.QueryAsync<Models.LocalSettings>("SELECT * FROM LocalSettings where Id = 1  ");
            if (mylist != null)
            {
                if (mylist.Count >= 1)
                {
                    mylist[0].closebutton = enabled;
                    if (await mycon.UpdateAsync(mylist[0], typeof(Models.LocalSettings)) == 1)
                    {                        
                        return true;
                    }
                }
                else
                {                   
                    Models.LocalSettings setting = new Models.LocalSettings();
                    setting.closebutton = enabled;
                    setting.Id = 1;

                    if (await mycon.InsertAsync(setting, typeof(Models.LocalSettings)) == 1)
                    {                        
                        return true;
                    }
                }
            }
            else
            {
                Models.LocalSettings setting = new Models.LocalSettings();
                setting.closebutton = enabled;
                setting.Id = 1;

                if (await mycon.InsertAsync(setting, typeof(Models.LocalSettings)) == 1)
                {                   
                    return true;
                }
            }


            return false;
        }
        catch (Exception)
        {
            return false;
        }
        finally
        {
            if (mycon != null)
            {
                await mycon.CloseAsync();
            }
        }
    }
    #endregion

    #region Page Preview
    /// <summary>
    /// Get IsPagePreviewEnabled
    /// </summary>   
    public async Task<Boolean> IsPagePreviewEnabled()
    {
        SQLiteAsyncConnection mycon = null;
        try
        {
            mycon = await OpenDataBaseAsync();
            if (mycon == null)
            {
                return false;
            }

            // Same single-row lookup, returning PagePreview, with false for a missing row or a
            // failure.
            List<Models.LocalSettings> mylist = await mycon.QueryAsync<Models.LocalSettings>("SELECT * FROM LocalSettings where Id = 1 ");
            if (mylist != null)
            {
                if (mylist.Count >= 1)
                {
                    return mylist[0].PagePreview;
                }
            }

            return false;
        }
        catch (Exception)
        {
            return false;
        }
        finally
        {
            if (mycon != null)
            {
                await mycon.CloseAsync();
            }
        }
    }

    /// <summary>
    /// Set IsPagePreviewEnabled
    /// </summary>    
    public async Task<Boolean> SetPagePreviewOption(Boolean enabled)
    {
        SQLiteAsyncConnection mycon = null;
        try
        {
            mycon = await OpenDataBaseAsync();
            if (mycon == null)
            {
                return false;
            }

            // Same update-or-insert pattern as the other setters, applied to PagePreview. Each
            // setter changes only its own option on an existing row.
            List<Models.LocalSettings> mylist = await mycon.QueryAsync<Models.LocalSettings>("SELECT * FROM LocalSettings where Id = 1  ");
            if (mylist != null)
            {
                if (mylist.Count >= 1)
                {
                    mylist[0].PagePreview = enabled;
                    if (await mycon.UpdateAsync(mylist[0], typeof(Models.LocalSettings)) == 1)
                    {                      
                        return true;
                    }
                }
                else
                {
                    // maybe it is first row instert - make sure singleton row is created
                    Models.LocalSettings setting = new Models.LocalSettings();
                    setting.PagePreview = enabled;
                    setting.Id = 1;

                    if (await mycon.InsertAsync(setting, typeof(Models.LocalSettings)) == 1)
                    {                        
                        return true;
                    }
                }
            }
            else
            {
                // maybe it is first row instert - make sure singleton row is created
                Models.LocalSettings setting = new Models.LocalSettings();
                setting.PagePreview = enabled;
                setting.Id = 1;

                if (await mycon.InsertAsync(setting, typeof(Models.LocalSettings)) == 1)
                {                    
                    return true;
                }
            }


            return false;
        }
        catch (Exception)
        {
            return false;
        }
        finally
        {
            if (mycon != null)
            {
                await mycon.CloseAsync();
            }
        }
    }
    #endregion
}
