/*
 * Chooses the app's opening page from the startup status that AppGlobal reports, initialises the
 * LorraRo library with that page and the injected graphics and device services, and then makes
 * that page the main page. Before that, the constructor makes the native background of every Entry
 * transparent and sets the logo file and product identifiers on AppGlobal. The three set-up
 * branches share one list of feature descriptions and one list of extra files. They differ in the
 * flag and icon passed to InitialSetUp and in the page reached after set-up. NoteBookPageViewData
 * extends the notebook page model with per-item display state.
 */
using LorraRo;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Platform;
using Plugin.Fingerprint.Abstractions;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.Maui.Handlers;
using Microsoft.Maui.Media;

namespace MyNoteBook
{
    public partial class App : Application
    {
        public App(IGraphicsServices g, IDeviceServices d , IFingerprint fp)
        {
            // InitializeComponent loads the App's XAML before any handler mapping is changed or
            // any page is created below.
            InitializeComponent();

            // The mapping is appended globally, so it applies to every Entry handler created
            // afterwards, including those on pages built later in this constructor. It changes
            // only the native background and leaves the rest of the default Entry mapping in
            // place.
            Microsoft.Maui.Handlers.EntryHandler.Mapper.AppendToMapping("Entry", (handler, view) => {
                handler.PlatformView.SetBackgroundColor(Colors.Transparent.ToPlatform());
            });

            // These AppGlobal values are set before GetStartUpStatus and InitialiseLorraRo are
            // called, so those calls see them already in place.
            AppGlobal.ProductLogoFileName = "s317e71422cc50fbd7.pss";
            AppGlobal.ProductID_Android = "YOUR_ANDROID_PRODUCT_ID";
            AppGlobal.ProductID_WinUI = "YOUR_WINUI_PRODUCT_ID";
            AppGlobal.ProductID_iOS = "";
            AppGlobal.ProductID_macOS = "";

            // All three set-up branches use these same feature descriptions, while the expired,
            // disabled and default branches never use them.
            string[] InitialInfo = { "Personalised notebook to record personal information & manage all your tasks", "Highly secured & safe", "Schedule all your personal and important tasks for timely completion",
                                    "Set one time or repetitive task reminders", "Get date wise ordered task list to focus on the tasks with higher priorities",
                                    "Never forget the important dates for payments within due dates, renewals within due dates, etc.",
                                    "Secured cloud storage to access your data from anywhere or from any device",
                                    "All data transmission is done with a high level of end to end data encryption & security", };


            // Every branch below assigns the startup page; any status not listed falls to the plain
            // login page.
            MyGlobal.AppInitialisationStatus = AppGlobal.GetStartUpStatus();
            switch (MyGlobal.AppInitialisationStatus)
            {
                case InitialisationStatus.FirstRun:
                    {
                        // FirstRun passes an empty icon name to InitialSetUp, while the
                        // not-completed and updated branches pass "producticon.png"; after set-up
                        // the user lands on Settings.
                        InitialSetUpInstructions initialSetUpInstructions = new InitialSetUpInstructions(InitialInfo, true, false, true);
                        initialSetUpInstructions.TargetPage = new Settings();
                        // The same four extra files are listed in each of the three set-up
                        // branches, so a change to this list has to be repeated in the other two.
                        initialSetUpInstructions.AdditionalFilesToDownload = new string[] { "1357e51331419a57cb2.pss", "s11a7e5151103d04365a.pss", "s317e7142322fdad9dc.pss", "s317e71423182250b2d0.pss" };
                        InitialSetUp initialsetup = new InitialSetUp(false, "", "", null, initialSetUpInstructions);

                        // Each branch calls InitialiseLorraRo with the page it is about to show
                        // and only then makes that page the main page.
                        AppGlobal.InitialiseLorraRo(initialsetup, g, d,true);
                        Microsoft.Maui.Controls.Application.Current.MainPage = initialsetup;
                        break;
                    }
                // Both not-completed states share this branch, and only these states run the
                // migration and set-up completion steps.
                case InitialisationStatus.SystemSetUpNotCompleted:
                case InitialisationStatus.UserSettingNotCompleted:
                    {
                        InitialSetUpInstructions initialSetUpInstructions = new InitialSetUpInstructions(InitialInfo, true, false, true);
                        initialSetUpInstructions.TargetPage = new Settings();
                        initialSetUpInstructions.AdditionalFilesToDownload = new string[] { "1357e51331419a57cb2.pss", "s11a7e5151103d04365a.pss", "s317e7142322fdad9dc.pss", "s317e71423182250b2d0.pss" };
                        InitialSetUp initialsetup = new InitialSetUp(false, "producticon.png", "", null, initialSetUpInstructions);
                        
                        AppGlobal.InitialiseLorraRo(initialsetup, g, d,true);

                        Microsoft.Maui.Controls.Application.Current.MainPage = initialsetup;
                        // This work runs on a background thread and is not awaited, so the
                        // constructor returns and the set-up page is shown while migration
                        // proceeds.
                        Task.Run(async () => {
                            int ts = await MyGlobal.MyDatabase.MigrateTables();
                            // The old database is deleted only when MigrateTables returns 1; for
                            // any other result it stays in place and the two later steps still
                            // run.
                            if (ts == 1)
                            {
                                new MyNoteBook.Models.OldDatabase().DeleteOldDataBase();
                            }

                            // Each step is awaited in turn, so task alerts are switched on and
                            // user set-up is marked complete only after migration and any deletion
                            // have finished.
                            await MyGlobal.MyDatabase.SetTaskAlertStatus(true);
                            await new AppDatabase().UserSetUpCompleted(true);
                            
                        });

                        break;
                    }
                case InitialisationStatus.AppUpdated:
                    {

                        InitialSetUpInstructions initialSetUpInstructions = new InitialSetUpInstructions(InitialInfo, true, false, true);
                        // After setup, an updated app goes to the login page instead of the
                        // settings page.
                        initialSetUpInstructions.TargetPage = new Login(fp);
                        initialSetUpInstructions.AdditionalFilesToDownload = new string[] { "1357e51331419a57cb2.pss", "s11a7e5151103d04365a.pss", "s317e7142322fdad9dc.pss", "s317e71423182250b2d0.pss" };
                        // The first argument is true only for an updated app; the other setup
                        // branches pass false.
                        InitialSetUp initialsetup = new InitialSetUp(true, "producticon.png", "", null, initialSetUpInstructions);
                        AppGlobal.InitialiseLorraRo(initialsetup, g, d, true);
                        Microsoft.Maui.Controls.Application.Current.MainPage = initialsetup;
                        break;
                    }
                case InitialisationStatus.AppExpired:
                    {
                        // The expired and disabled states skip the set-up screens; each one gets a
                        // login page as the page that follows its status page.
                        AppVersionExpired initialsetup = new AppVersionExpired(null, new Login(fp));
                        AppGlobal.InitialiseLorraRo(initialsetup, g, d,true);
                        Microsoft.Maui.Controls.Application.Current.MainPage = initialsetup;

                        break;
                    }
                case InitialisationStatus.AppDisabled:
                    {
                        AppDisabled initialsetup = new AppDisabled(null, new Login(fp));
                        AppGlobal.InitialiseLorraRo(initialsetup, g, d,true);
                        Microsoft.Maui.Controls.Application.Current.MainPage = initialsetup;
                        break;
                    }
                default:
                    {
                        // Unlike the other branches, this one sets MainPage on this instance
                        // directly rather than through Application.Current, and no set-up page
                        // comes first.
                        Login login = new Login(fp);
                        AppGlobal.InitialiseLorraRo(login, g, d,true);
                        MainPage = login;
                        break;
                    }
            }
        }



    }

    /// <summary>
    /// Adds per-item display state to the notebook page model and inherits all of the model's own
    /// members unchanged.
    /// </summary>
    internal class NoteBookPageViewData : MyNoteBook.Models.NoteBookPage
    {
        public int index { get; set; } = 0;
        public bool isAdsitem { get; set; }

        /// <summary>
        /// Both flags start false and change only when a caller assigns them.
        /// </summary>
        public bool emptydragitem { get; set; } = false;
        public bool isfutureReminder  { get; set; } = false;

        /// <summary>
        /// Stays null until a caller assigns a command.
        /// </summary>
        public ICommand Clicked { get; set; }
    

        /// <summary>
        /// Has no default value, so it stays null until a caller sets it.
        /// </summary>
        public string targetdateformat { get; set; }
       
    }
}
