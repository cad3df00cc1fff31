namespace LannoVex.TL
{
    /*
     Brararia defined part in anveoscript: "brararia.page"
     */

    /// <summary>
    /// Sriptengine knows this commands.
    /// </summary>
    public enum PageScriptCallParameter
    {
        /// <summary>
        /// APP_GET script-method
        /// </summary>
        APP_GET = 0,

        /// <summary>
        /// SIGN script-method
        /// </summary>
        SIGN,

        /// <summary>
        /// CAMERA script-method
        /// </summary>
        CAMERA,

        /// <summary>
        /// BARCODE script-method
        /// </summary>
        BARCODE,

        /// <summary>
        /// IMPORTFILE script-method
        /// </summary>
        IMPORTFILE,

        /// <summary>
        /// EXPORTFILE script-method
        /// </summary>
        EXPORTFILE,

        /// <summary>
        /// OPENFILE script-method
        /// </summary>
        OPENFILE,

        /// <summary>
        /// EDITIMAGE script-method
        /// </summary>
        EDITIMAGE,

        /// <summary>
        /// CLOSE script-method
        /// </summary>
        CLOSE,

        /// <summary>
        /// PAGE_CLOSE script-method
        /// </summary>
        PAGE_CLOSE,

        /// <summary>
        /// MAPS script-method
        /// </summary>
        MAPS,

        /// <summary>
        /// URI script-method
        /// </summary>
        URI,

        /// <summary>
        /// URL script-method
        /// </summary>
        URL,

        /// <summary>
        /// TELEPHONE script-method
        /// </summary>
        TELEPHONE,

        /// <summary>
        /// EMAIL script-method
        /// </summary>
        EMAIL,

        /// <summary>
        /// EMAIL_EXTENDED script-method
        /// </summary>
        EMAIL_EXTENDED,

        /// <summary>
        /// NAVIGATE script-method
        /// </summary>
        NAVIGATE,

        /// <summary>
        /// PLUGIN script-method
        /// </summary>
        PLUGIN,

        /// <summary>
        /// EXTERNALAPP script-method
        /// </summary>
        EXTERNALAPP,

        /// <summary>
        /// SFA script-method
        /// </summary>
        SFA,

        /// <summary>
        /// RELOAD script-method
        /// </summary>
        RELOAD,

        /// <summary>
        /// OPEN script-method
        /// </summary>
        OPEN,

        /// <summary>
        /// GETDEVICEINFO script-method
        /// </summary>
        GETDEVICEINFO,

        /// <summary>
        /// GOTOREC script-method
        /// </summary>
        GOTOREC,

        /// <summary>
        /// GOHOME script-method
        /// </summary>
        GOHOME,

        /// <summary>
        /// LOCKPAGE script-method
        /// </summary>
        LOCKPAGE,

        /// <summary>
        /// LOCKPAGESTATUS script-method
        /// </summary>
        LOCKPAGESTATUS,

        /// <summary>
        /// ISCARD script-method
        /// </summary>
        ISCARD,

        /// <summary>
        /// ISLIST script-method
        /// </summary>
        ISLIST,

        /// <summary>
        /// GETPAGECODE script-method
        /// </summary>
        GETPAGECODE,

        /// <summary>
        /// EDITMODE script-method
        /// </summary>
        EDITMODE,

        /// <summary>
        /// SYNC_PROCESS script-method
        /// </summary>
        SYNC_PROCESS,

        /// <summary>
        /// UNLOCKPAGE script-method
        /// </summary>
        UNLOCKPAGE,

        /// <summary>
        /// PDF_NEW script-method
        /// </summary>
        PDF_NEW,

        /// <summary>
        /// PDF_GET script-method
        /// </summary>
        PDF_GET,

        /// <summary>
        /// PDF_SET script-method
        /// </summary>
        PDF_SET,

        /// <summary>
        /// PDF_RUN script-method
        /// </summary>
        PDF_RUN,

        /// <summary>
        /// GPS_ON script-method
        /// </summary>
        GPS_ON,

        /// <summary>
        /// GPS_OFF script-method
        /// </summary>
        GPS_OFF,

        /// <summary>
        /// GPS_GET script-method
        /// </summary>
        GPS_GET,

        /// <summary>
        /// IS_MIN_NETWORK script-method
        /// </summary>
        IS_MIN_NETWORK,

        /// <summary>
        /// GET_NETWORK script-method
        /// </summary>
        GET_NETWORK,

        /// <summary>
        /// GET_IMEI script-method
        /// </summary>
        GET_IMEI,

        /// <summary>
        /// SETLANGUAGE script-method
        /// </summary>
        SETLANGUAGE,

        /// <summary>
        /// GOTOFIELD script-method
        /// </summary>
        GOTOFIELD,

        /// <summary>
        /// Passes the parameter-content to the
        /// RuntimeScript.
        /// </summary>
        CORE_RUNTIMERSCRIPT,

        /// <summary>
        /// Start the Sync Process of Database
        /// </summary>
        SYNC_DB,

        /// <summary>
        /// Sets the data for the WebView.
        /// </summary>
        SETWEBVIEWDATA,

        /// <summary>
        /// Only APP_GET has an explicit value (0); each later member is one more than the one
        /// before, so this is 48 and PLAY ends at 59. Inserting a member above renumbers everything
        /// below it.
        /// </summary>
        INTERNALEXECUTEPENDINGPAGECOMMANDS,

        /// <summary>
        /// Value 49.
        /// </summary>
        INTERNALCLEARPENDINGPAGECOMMANDS,

        /// <summary>
        /// External document Access.
        /// </summary>
        EXTERNAL,

        /// <summary>
        /// Value 51.
        /// </summary>
        REMEMBERLOGINPASSWORD,

        TIMER,

        ONLINETIMER,

        /// <summary>
        /// Value 54.
        /// </summary>
        SYNC_READYTOPROCESSCOUNT,

        SYNC_READYTOPROCESS,

        SYNC_ACTIVE,

        /// <summary>
        /// Set the theme by script
        /// </summary>
        THEME,

        /// <summary>
        /// Value 58.
        /// </summary>
        REFRESHTHEMES,

        /// <summary>
        /// Play a sound.
        /// </summary>
        PLAY,
    }
}
