/*
 * Holds the app's local preference flags as one SQLite row keyed by Id, and lists the repeat
 * intervals a reminder can have.
 */
using LorraRo;
using SQLite;


namespace MyNoteBook.Models
{
    internal class LocalSettings
    {
        [PrimaryKey]
        public int Id { get; set; }

        public bool autosync { get; set; } = false;
        public bool taskalert { get; set; } = true;
        public bool closebutton { get; set; } = true;
        public bool autoclear { get; set; } = false;
        public bool PagePreview { get; set; } = true;
    }

    /// <summary>
    /// Explicit numbers keep each member's stored int value stable even if members are reordered or
    /// added.
    /// </summary>
    public enum ReminderType
    {
        None = 0,
        OneTime = 1,
        Daily = 2,
        Weekly = 3,
        Fortnightly = 4,
        Monthly = 5,
        BiMonthly = 6,
        HalfYearly = 7,
        Yearly = 8

    }
}
