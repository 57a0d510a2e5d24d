using LorraRo;

namespace MyNoteBook
{
    /// <summary>
    /// The app-wide state of MyNoteBook: its database, the main list page and the flags the
    /// pages share.
    /// </summary>
    internal static class MyGlobal
    {
        public static DATABASE MyDatabase { get; } = new DATABASE();
        public static AppMainPage MyAppMainPage { get; set; }
        public static InitialisationStatus AppInitialisationStatus { get; set; }
        public static bool IsLorraRoAccountLogged { get; set; }
        public static bool ShowClosebutton { get; set; }
        public static bool InitiallyPageReadOnly { get; set; }
        public static int CountofpagesMigrated { get; set; }
        public static int CountofremindersMigrated { get; set; }
    }
}
