/*
 * Defines the row shapes for notebook data. NoteBookPage is the current page table, keyed by a
 * string of at most 100 characters. REMINDERS and PAGES mirror tables of the old notebook.db3
 * file, which OldDatabase reads with select * queries. sqlite-net maps columns to properties by
 * name, so these property names must match the old tables' column names.
 */
using LorraRo;
using SQLite;

namespace MyNoteBook.Models
{
    internal class NoteBookPage
    {
        [PrimaryKey, MaxLength(100)]
        public string Id { get; set; }

        [MaxLength(200)]
        public string PageTitle { get; set; }
        public string PageContents { get; set; }
        public DateTime CreatedTime { get; set; }
        public DateTime ModifiedTime { get; set; }
        public bool IsDeleted { get; set; }
        public int PageTheme { get; set; }
        public int PageNO { get; set; }

        [MaxLength(100)]
        public string BACKIMAGE { get; set; }
        public DateTime TARGETDT { get; set; }
        public DateTime FINALDT { get; set; }
        public int REMTYPE { get; set; }
    }
    /// <summary>
    /// Deriving from Java.Lang.Object makes each instance also a Java peer object on Android.
    /// </summary>
    public class REMINDERS : Java.Lang.Object
    {
        [PrimaryKey]
        public string Id { get; set; }

        public string Title { get; set; }
        public string Contents { get; set; }
        public DateTime CreatedOn { get; set; }
        public DateTime ModifiedOn { get; set; }
        public DateTime TargetTime { get; set; }
        public DateTime FinishTime { get; set; }
        public int remtype { get; set; }
        /// <summary>
        /// IsDeleted is an int flag in this shape, while NoteBookPage keeps it as a bool.
        /// </summary>
        public int IsDeleted { get; set; }

    }
    /// <summary>
    /// A page row of the old notebook.db3 PAGES table, read once to migrate it.
    /// </summary>
    public class PAGES
    {
        [PrimaryKey]
        public string Id { get; set; }

        public string Title { get; set; }
        public string Body { get; set; }
        public DateTime CreatedOn { get; set; }
        public DateTime ModifiedOn { get; set; }
        public int IsDeleted { get; set; }
    }


}
