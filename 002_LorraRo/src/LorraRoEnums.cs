/*
 * Declares the enumerations that the rest of the program shares; the file holds no logic, so each
 * list means only what its member numbers mean. Most lists number their members implicitly from 0
 * upward, so the first member is also the default value, and inserting a member in the middle
 * renumbers every member after it. A few lists fix their numbers instead: result codes use 1 for
 * success and negatives for failures, and the file type and accessing medium lists set their own
 * values or starting point. Comments mark the pairs that must stay in step by position.
 */
namespace LorraRo
{
    public enum AdDisplayType
    {
        Normal,
        Horizontal,
        Vertical,
        VideoHorizontal
    }

    /// <summary>
    /// Members count up from Default = 0, so UserAdvertisement ends up as 28.
    /// </summary>
    public enum AdProductType
    {
        Default,
        Computer,
        Mobile,
        Electronics,
        MenFashion,
        WomenFashion,
        HealthOrPersonalCare,
        Sports,
        Beauty,
        Toys,
        BabyProducts,
        Books,
        MoviesOrMusic,
        Gifts,
        KitchenAppliances,
        HomeAppliances,
        KindleDevicesOReBooks,
        ApparelOrShoes,
        Software,
        Watches,
        FireTVStick,
        LuggageOrBags,
        MusicalInstruments,
        OfficeAndStationery,
        Games,
        Grocery,
        LorraRoCategory,
        HighPriorityCategory,
        UserAdvertisement,
        /// <summary>
        /// Takes the value of UserAdvertisement (28) rather than a number of its own, so once
        /// stored as a number the two cannot be told apart and a switch can have a case for only
        /// one of them. Bank carries on at 29, straight after.
        /// </summary>
        UserHighPriorityAdvertisement = UserAdvertisement,
        Bank,
        Finance
    }

    public enum AppPathType
    {
        DefaultRoot,
        System,
        Data,
        Icons,
        TEMP,
        Messages,
        Editor,
        Flags,
        Cache,
    }

    /// <summary>
    /// Success is the only positive code, and the failures run from -1 down to -32 with no gaps. No
    /// member is 0, so an unset ExecutionResult field matches none of them and Enum.IsDefined
    /// returns false for it.
    /// </summary>
    public enum ExecutionResult
    {
        Success = 1,
        UnauthorisedAccess = -1,
        LessArgumentPassed = -2,
        ServerProcessingError = -3,
        PrimaryIdNull = -4,
        SQLExecutionError = -5,
        SQLUpdateSyntaxError = -6,
        SQLInsertSynatxError = -7,
        NewRecordNotInserted = -8,
        RecordNotUpdated = -9,
        UnKnownError = -10,
        ServerAPIAccessError = -11,
        RequiredArgumentNull = -12,
        DatabaseAlreadyOpened = -13,
        NoRecordFound = -14,
        ServiceServerPingFailed = -15,
        UploadStreamError = -16,
        ServiceServerFileDeletionError = -17,
        ServiceServerFileNotFound = -18,
        UnableToRetrieveClientLocation = -19,
        UnableToRetrieveClientIPAddress = -20,
        InCompleteFileDownloaded = -21,
        InCorrectPasswordForLogin = -22,
        UserEmailAddressNotVerified = -23,
        userMobileNoNotVerified = -24,
        CaptachaMisMatched = -25,
        EmailAddressAlreadyRegistered = -26,
        MobileNoAlreadyRegistered = -27,
        InCorrectInstructionToProcess = -28,
        OTPVerificationMisMatched = -29,
        Disabled = -30,
        SessionExpired = -31,
        NoInternetConnectivity = -32
    }

    /// <summary>
    /// Has no access modifier, so the type is internal to its assembly; its members are 0 through
    /// 5.
    /// </summary>
    enum ExternalIPAddressRetrievalServers
    {
        LorraRo,
        Amazon,
        IPInfo,
        IPify,
        iCanhazip,
        WtfisMyIP
    }

    public enum FeedType
    {
        RSS,
        RDF,
        Atom
    }

    /// <summary>
    /// UNKNOWN is 0, so an image format that was never set reads as UNKNOWN.
    /// </summary>
    public enum ImageFormat
    {
        UNKNOWN,
        PNG,
        JPEG,
        WEBP,
        GIF,
        BMP,
        TIFF
    }

    /// <summary>
    /// None is 0 and is the default. Ok through UserSettingNotCompleted take 1 to 7, and the
    /// start-up stages run from Starting = 8 to No_client_defined = 14.
    /// </summary>
    public enum InitialisationStatus
    {
        None,
        Ok,
        AppDisabled,
        AppExpired,
        FirstRun,
        AppUpdated,
        SystemSetUpNotCompleted,
        UserSettingNotCompleted,
        // The stages of AppGlobal.Initialise (the local access database start-up).
        Starting,
        No_local_db_file,
        No_open_local_db,
        No_regions_defined,
        No_initial_list_string,
        No_initial_list,
        No_client_defined
    }
    public enum LorraRoButtonOrientation
    {
        LeftImage,
        TopImage,
        RightImage,
        BottomImage,
    }

    /// <summary>
    /// The member names are lower case, so ToString on a value returns the name exactly as written,
    /// for example support.
    /// </summary>
    public enum LorraRoEmailTypes
    {
        support,
        feedback,
        query,
        sales,
        alert,
        noreply,
        info,
        complain,
        greetings,
        careers,
        offers
    }

    /// <summary>
    /// This list matches LorraRoTheme name for name and position for position; a cast by number
    /// between the two only holds while both lists stay in the same order.
    /// </summary>
    public enum LorraRoPopUpTheme
    {
        Brown,
        Blue,
        Green,
        Red,
        Black,
        Khaki,
        Orange,
        Gray
    }

    /// <summary>
    /// Each member lines up by position with the matching site in LorraRoWebSite; keep both lists
    /// in the same order.
    /// </summary>
    public enum ServiceServers
    {
        services_lorraro_com,
        services_lorraro_in,
        services_lorraro_us,
        services_lorraro_ca,
        services_lorraro_uk,
        services_lorraro_jp,
        services_lorraro_au,
        /// <summary>
        /// lorraro_online is 7, one past lorraro_au = 6, the last LorraRoWebSite member, so a cast
        /// of it by number to LorraRoWebSite gives a value that no site member names.
        /// </summary>
        lorraro_online
    }

    /// <summary>
    /// Both theme lists run from Brown = 0 to Gray = 7, so a value such as Red = 3 cast by number
    /// lands on the member of the same name in the other list.
    /// </summary>
    public enum LorraRoTheme
    {
        Brown,
        Blue,
        Green,
        Red,
        Black,
        Khaki,
        Orange,
        Gray
    }

    public enum LorraRoWebSite
    {
        lorraro_com,
        lorraro_in,
        lorraro_us,
        lorraro_ca,
        lorraro_uk,
        lorraro_jp,
        lorraro_au
    }

    /// <summary>
    /// None is fixed at 0 and the rest follow in order, from Ok = 1 to SupportUs = 33; inserting a
    /// command shifts every later number.
    /// </summary>
    public enum LorraRo_BroadCastMessageCommandType
    { 
        None=0,
        Ok,
        Open,
        Update,
        Visit,
        Share,
        Reply,
        Email,
        Connect,
        Cancel,
        Retry,
        Send,
        Buy,
        Sale,
        Close,
        Save,
        Show,
        Launch,
        Shop,
        Browse,
        Install,
        System,
        Feedback,
        Play,
        Subscribe,
        Like,
        Follow,
        Page,
        Download,
        Upload,
        LorraRo,
        Suggest,
        RateUs,
        SupportUs
    }

    /// <summary>
    /// The alert style a broadcast notice arrives with (reply slot 2, as a number).
    /// </summary>
    public enum LorraRo_BroadCastMessageAlert
    {
        /// <summary>
        /// The only member, with value 0; any other number cast to this type gives a value that no
        /// member names.
        /// </summary>
        StripBottom
    }

    /// <summary>
    /// Download and upload results; the numbers are those the code and the server use (1 done,
    /// -11 server or unknown error, -32 offline, -33 the same file is already there).
    /// </summary>
    public enum LorraRo_FileTransferResultCode
    {
        /// <summary>
        /// UnknownError (-11) and NoInternet (-32) use the same numbers as
        /// ExecutionResult.ServerAPIAccessError and NoInternetConnectivity, while -33 is below
        /// every ExecutionResult code.
        /// </summary>
        Successful = 1,
        UnknownError = -11,
        NoInternet = -32,
        FileAlreadyExistSizeIdentical = -33
    }

    public enum LorraRoMediaClipPlayerSource
    {
        LocalFile
    }

    /// <summary>
    /// What the app is handing over to the store or a browser; None when nothing is in progress.
    /// </summary>
    public enum WriteWebComState
    {
        None,
        request_market,
        request_uri,
        request_update_app,
        request_update_app_uri
    }

    /// <summary>
    /// What the key loader at start-up found: the key file read, or no key file.
    /// </summary>
    public enum ZalnoFenApps
    {
        KeyFileMissing,
        KeyLoaded
    }

    /// <summary>
    /// Every number is explicit, and 38 is skipped between JAR = 37 and JPG = 39, so Enum.IsDefined
    /// returns false for 38. Names such as _3GP and _7z start with an underscore because a C#
    /// identifier cannot start with a digit.
    /// </summary>
    public enum LorraRo_FileTypes
    {
        None = 0,
        MP4 = 1,
        MOV = 2,
        MKV = 3,
        AVI = 4,
        WAV = 5,
        MP3 = 6,
        WMA = 7,
        /// <summary>
        /// mp4v = 8 and MP4V = 88 are separate members that differ only in case, so only a
        /// case-sensitive parse tells the two spellings apart.
        /// </summary>
        mp4v = 8,
        AAC = 9,
        PSS = 10,
        DOC = 11,
        DOCX = 12,
        PDF = 13,
        XLS = 14,
        XLSX = 15,
        TXT = 16,
        HTML = 17,
        EXE = 18,
        RAR = 19,
        ZIP = 20,
        JPEG = 21,
        PNG = 22,
        BMP = 23,
        GIF = 24,
        DATA = 25,
        XML = 26,
        _3GP = 27,
        _3GPP = 28,
        _7z = 29,
        AU = 30,
        DVI = 31,
        DV = 32,
        FLAC = 33,
        FLV = 34,
        HTM = 35,
        IVF = 36,
        JAR = 37,
        JPG = 39,
        jpe = 40,
        JS = 41,
        JSON = 42,
        JSX = 43,
        MHT = 44,
        MHTML = 45,
        MID = 46,
        MIDI = 47,
        MP2 = 48,
        MP2V = 49,
        MPA = 50,
        MPE = 51,
        MPEG = 52,
        MOVIE = 53,
        MOD = 54,
        PNZ = 55,
        Z = 56,
        XPS = 57,
        XPM = 58,
        XLSB = 59,
        XHTML = 60,
        XHT = 61,
        WVX = 62,
        WMX = 63,
        WMV = 64,
        WMP = 65,
        WM = 66,
        WEBP = 67,
        WEBM = 68,
        WEBARCHIVE = 69,
        WDP = 70,
        WAVE = 71,
        TIF = 72,
        TIFF = 73,
        SWF = 74,
        QTIF = 75,
        QTI = 76,
        QT = 77,
        RA = 78,
        RAM = 79,
        PIC = 80,
        PICT = 81,
        PCT = 82,
        OGA = 83,
        OGG = 84,
        OGV = 85,
        MPG = 86,
        MPV2 = 87,
        MP4V = 88
    }

    /// <summary>
    /// UnKnownFile is 0, so an unset category reads as UnKnownFile.
    /// </summary>
    public enum LorraRo_ServerFileCategory
    {
        UnKnownFile,
        SystemFile,
        UserFiles,
        ProfileImage,
        ProductFiles
    }

    /// <summary>
    /// None is -1, which makes Universal_AnyDevice 0, and so an unset field holds
    /// Universal_AnyDevice rather than None; the list ends at KindleFire = 25.
    /// </summary>
    public enum UserAccessingMedium
    {
        None=-1,
        Universal_AnyDevice,
        MobilePhone,
        Tablet,
        AndroidPhone,
        iPhonePhone,
        WindowsPhone,
        BlackBerryPhone,
        AndroidTablet,
        AppleiPad,
        WindowsTablet,
        AndroidWatch,
        AppleWatch,
        WindowsWatch,
        AndroidTV,
        AppleTV,
        WindowsTV,
        macOS,
        AndroidOS,
        iOS,
        WindowsOS,
        DeskTopLaptop,
        CalmeRioystem,
        BrowserAccess,
        MobileApp,
        OtherDevice,
        KindleFire
    }

    /// <summary>
    /// UnKnown is 0, so an unset field reads as UnKnown.
    /// </summary>
    public enum UserOS
    {
        UnKnown,
        Android,
        IOS,
        Windows,
        macOS,
        watchOS,
        Tizen,
        tvOS,
        Unix,
        Linux
    }
}
