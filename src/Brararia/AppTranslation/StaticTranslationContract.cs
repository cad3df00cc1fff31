#region dependencies

using LannoVex;

using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

#endregion[dependencies]

namespace Brararia.AppTranslation
{
    /// <summary>
    /// Contains static texts that stay the same across all Brararia Apps. 
    /// Customers are not abled to override or add those texts.
    /// </summary>
    public static class StaticTranslationContract
    {
        /// <summary>
        /// In this enum all constants are Listed, which are not able to be overriden. 
        /// Also all table id based translations (objects) are defined here.
        /// </summary>
        public enum ProtectedConstants
        {
            /// <summary>
            /// Dynamic ConstantName for store demo account
            /// </summary>
            ACCOUNT_STORE_DEMO,

            /// <summary>
            /// Dynamic ConstantName for store demo account 1
            /// </summary>
            ACCOUNT_STORE_DEMO1,
            /// <summary>
            /// Dynamic ConstantName for store demo account 1 credentials
            /// </summary>
            ACCOUNT_STORE_DEMO1_CREDENTIALS,
            /// <summary>
            /// Dynamic ConstantName for store demo account 2
            /// </summary>
            ACCOUNT_STORE_DEMO2,
            /// <summary>
            /// Dynamic ConstantName for store demo account 2 credentials
            /// </summary>
            ACCOUNT_STORE_DEMO2_CREDENTIALS,
            /// <summary>
            /// Dynamic ConstantName for store demo account 3
            /// </summary>
            ACCOUNT_STORE_DEMO3,
            /// <summary>
            /// Dynamic ConstantName for store demo account 3 credentials
            /// </summary>
            ACCOUNT_STORE_DEMO3_CREDENTIALS,
            /// <summary>
            /// Dynamic ConstantName for store demo account 4
            /// </summary>
            ACCOUNT_STORE_DEMO4,
            /// <summary>
            /// Dynamic ConstantName for store demo account 4 credentials
            /// </summary>
            ACCOUNT_STORE_DEMO4_CREDENTIALS,
            /// <summary>
            /// Dynamic ConstantName for store demo account 5
            /// </summary>
            ACCOUNT_STORE_DEMO5,
            /// <summary>
            /// Dynamic ConstantName for store demo account 5 credentials
            /// </summary>
            ACCOUNT_STORE_DEMO5_CREDENTIALS,
            /// <summary>
            /// Dynamic ConstantName for store demo account 6
            /// </summary>
            ACCOUNT_STORE_DEMO6,
            /// <summary>
            /// Dynamic ConstantName for store demo account 6 credentials
            /// </summary>
            ACCOUNT_STORE_DEMO6_CREDENTIALS,
            /// <summary>
            /// Dynamic ConstantName for brararia feedback section
            /// </summary>
            BRARARIA_FEEDBACK,
            /// <summary>
            /// Dynamic ConstantName for brararia feedback url without protocol prefix (https)
            /// </summary>
            BRARARIA_FEEDBACK_URL,
            /// <summary>
            /// Dynamic ConstantName for brararia learn more section
            /// </summary>
            BRARARIA_LEARNMORE,
            /// <summary>
            /// Dynamic ConstantName for brararia learn more url without protocol prefix (https)
            /// </summary>
            BRARARIA_LEARNMORE_URL,
            /// <summary>
            /// Default Email value
            /// </summary>
            DEFAULT_LOG_EMAIL,
        }
        /// <summary>
        /// Contains all overridable constants.
        /// The value given are be added to local translation xml for all standard translations.
        /// They are "Overridable" which means that user can override inside the apps settings.
        /// By array values customers can customize the collection of built in languages to their needs.
        /// </summary>
        [SuppressMessage("IMPORTANT", "SP002:ALL items/names should to be present for non sortable enums", Justification = "No sorting due to sync errors")]
        public enum OverridableConstants
        {
            /// <summary>
            /// "About"
            /// </summary>
            ABOUT,

            /// <summary>
            /// "Exit app automatically when pressing the back key"
            /// </summary>
            BACK_CLOSES_APP,

            /// <summary>
            /// "Cancel"
            /// </summary>
            CANCEL,
            /// <summary>
            /// "Cancel desktop window"
            /// </summary>
            WINDOWCANCELBUTTON,
            /// <summary>
            /// "Please wait..."
            /// </summary>
            PLEASE_WAIT,
            /// <summary>
            /// "Get data"
            /// </summary>
            INITREQ,
            /// <summary>
            /// "Wait for data!"
            /// </summary>
            REMOTE_PROGRESS_WAITFORDATA,
            /// <summary>
            /// "Sending data"
            /// </summary>
            REMOTE_PROGRESS_SENDING,
            /// <summary>
            /// "Receiving data"
            /// </summary>
            REMOTE_PROGRESS_DOWNLOADING,
            /// <summary>
            /// "Processing…"
            /// </summary>
            REMOTE_PROGRESS_PROCESSING,
            /// <summary>
            /// "Cancel request"
            /// </summary>
            REMOTE_PROGRESS_OFFERCANCEL,
            /// <summary>
            /// "Sending data"
            /// </summary>
            REMOTE_STATE_1,
            /// <summary>
            /// "Receiving data"
            /// </summary>
            REMOTE_STATE_2,
            /// <summary>
            /// "Processing…"
            /// </summary>
            REMOTE_STATE_3,
            /// <summary>
            /// "Canceling…"
            /// </summary>
            REMOTE_STATE_4,
            /// <summary>
            /// "Could not connect!"
            /// </summary>
            CONNECT_FAILED,
            /// <summary>
            /// "Canceling…"
            /// </summary>
            CANCELING,

            /// <summary>
            /// "Messages"
            /// </summary>
            MESSAGES,
            /// <summary>
            /// "Online"
            /// </summary>
            ONLINE,
            /// <summary>
            /// "Offline"
            /// </summary>
            OFFLINE,
            /// <summary>
            /// "Go offline"
            /// </summary>
            GO_OFFLINE,
            /// <summary>
            /// "Synchronize"
            /// </summary>
            SYNCHRONIZE,
            /// <summary>
            /// "Close"
            /// </summary>
            CLOSE,
            /// <summary>
            /// "Last sync"
            /// </summary>
            LASTSYNC,
            /// <summary>
            /// "Password"
            /// </summary>
            PASSWORD,
            /// <summary>
            /// "The password has been changed. Please retype your password."
            /// </summary>
            PASSWORDCHANGEDREENTER,
            /// <summary>
            /// "Yes"
            /// </summary>
            YES,
            /// <summary>
            /// "No"
            /// </summary>
            NO,
            /// <summary>
            /// "OK"
            /// </summary>
            OK,
            /// <summary>
            /// "OK Desktop Window"
            /// </summary>
            WINDOWOKBUTTON,
            /// <summary>
            /// "New Account"
            /// </summary>
            NEW_ACCOUNT,
            /// <summary>
            /// "Manage Accounts"
            /// </summary>
            MANAGE_ACCOUNTS,
            /// <summary>
            /// "Logout required to proceed with changes."
            /// </summary>
            LOGOUT_REQUIRED,

            /// <summary>
            /// "Do you want to reset the cached data of this app?"
            /// </summary>
            RESETQUEST,
            /// <summary>
            /// "Reset"
            /// </summary>
            RESET,
            /// <summary>
            /// "Are you sure you want to remove the account?"
            /// </summary>
            REMOVE_ACCOUNT_MESSAGE,
            /// <summary>
            /// "The certificate could not be verified.\nPlease contact the administrator to clarify the issue.\n\nFollowing certificates are not allowed with master servers:\n%1"
            /// </summary>
            REMOTE_CERTIFICATE_NOT_ALLOWED,
            /// <summary>
            /// "Name of server %1 and the name received by the server %2 doesn't match.\n\nPlease contact the administrator to clarify the issue."
            /// </summary>
            REMOTE_CERT_NAME_MISMATCH,
            /// <summary>
            /// "Received certificate isn't marked as trusted. Chain of authetication ends in root %1.\n\nPlease contact the administrator to clarify the issue."
            /// </summary>
            REMOTE_CERT_UNTRUSTED_ROOT,
            /// <summary>
            /// "Do you want to delete all cached tasks?"
            /// </summary>
            RESET_OPENTASKS,
            /// <summary>
            /// "Wrong message type received. Process aborted."
            /// </summary>
            REMOTE_WRONG_MESSAGE_TYPE,
            /// <summary>
            /// "Not authenticated. Please login"
            /// </summary>
            REMOTE_NOT_AUTHENTICATED,
            /// <summary>
            /// "Can't find user on server '%1'. Please check the username and password and try again"
            /// </summary>
            REMOTE_CAN_NOT_FIND_USER,
            /// <summary>
            /// "Wrong user or password. Please check the username and password and try again"
            /// </summary>
            REMOTE_WRONG_USER_OR_PASSWORD,
            /// <summary>
            /// "%2 has been denied by the server due to the following reason:\n\n%1\n\nPlease contact the administrator to clarify the issue."
            /// </summary>
            REMOTE_HAS_BEEN_DENIED_BY_NAV,
            /// <summary>
            /// "Database is not ready to connect. \nMaybe it is currently in backup mode or restored into another database name. \nPlease check that the specified database name exists and it is ready to operate."
            /// </summary>
            REMOTE_DATABASE_NOT_READY,
            /// <summary>
            /// "The server didn't supply any available company. \nPlease check if the server is properly configured or if the specified database and credentials are correct."
            /// </summary>
            REMOTE_NO_COMPANIES_AVAILABLE,
            /// <summary>
            /// «The number of failed login attempts has exceeded the Maximum failed logins parameter set in the General section of Base setup page. Please contact your system administrator for assistance.»
            /// </summary>
            REMOTE_MAX_FAILED_LOGINS,
            /// <summary>
            /// «Wrong password. Please check the provided password and retry.»
            /// </summary>
            REMOTE_WRONG_PASSWORD,
            /// <summary>
            /// «The service connection is not online.»
            /// </summary>
            REMOTE_DEVICE_IS_NOT_ONLINE,
            /// <summary>
            /// «The Conf. file cannot be created.»
            /// </summary>
            REMOTE_CREATE_USER_CONF_ERROR,
            /// <summary>
            /// «The employee could not be saved in the Conf. file.»
            /// </summary>
            REMOTE_SAVE_USER_IN_CONF_ERROR,
            /// <summary>
            /// "Log send mail"
            /// </summary>
            UNHANDLED_LOG_SEND_MAIL,
            /// <summary>
            /// "Send Log on crashes automatically"
            /// </summary>
            LOG_SEND_AUTO,
            /// <summary>
            /// "Send Log once next time"
            /// </summary>
            LOG_SEND_ONCE,
            /// <summary>
            /// "Collect some information about this crash to avoid this in the future.\nE.g. where it occurred and what actions may have triggered it.\n\nYou can also send this information to our customer support team."
            /// </summary>
            UNHANDLED_CONTACT_INFO_HEADER,
            /// <summary>
            /// "Company"
            /// </summary>
            UNHANDLED_CONTACT_INFO_COMPANY,
            /// <summary>
            /// "Email"
            /// </summary>
            UNHANDLED_CONTACT_INFO_EMAIL,
            /// <summary>
            /// "Name"
            /// </summary>
            UNHANDLED_CONTACT_INFO_NAME,
            /// <summary>
            /// "Phone"
            /// </summary>
            UNHANDLED_CONTACT_INFO_PHONE,
            /// <summary>
            /// "Save data once to help customer service"
            /// </summary>
            UNHANDLED_CONTACT_INFO_ONCE,
            /// <summary>
            /// "Always save data automatically to help customer service"
            /// </summary>
            UNHANDLED_CONTACT_INFO_ALWAYS,
            /// <summary>
            /// "Do not send"
            /// </summary>
            UNHANDLED_CONTACT_INFO_NEVER,
            /// <summary>
            /// "Contact me"
            /// </summary>
            UNHANDLED_CONTACT_ME,
            /// <summary>
            /// "Sorry, there is no data available"
            /// </summary>
            NO_DATA_AVAILABLE,
            /// <summary>
            /// "Do you want to delete the account? You can either also reset/delete all data only in your app"
            /// </summary>
            ACCOUNT_DELETE,
            /// <summary>
            /// "Do you want to reset/delete all data only in your app?"
            /// </summary>
            ACCOUNT_RESET,
            /// <summary>
            /// "Server:"
            /// </summary>
            SERVER,
            /// <summary>
            /// "Port:"
            /// </summary>
            PORT,
            /// <summary>
            /// "User: "
            /// </summary>
            USER,
            /// <summary>
            /// "Login "
            /// </summary>
            LOGIN,
            /// <summary>
            /// "Delete all"
            /// </summary>
            DELETE_ALL,
            /// <summary>
            /// "Entire Content"
            /// </summary>
            NO_FILTER,
            /// <summary>
            /// "Synchronization"
            /// </summary>
            SYNCHRONIZATION,
            /// <summary>
            /// "Messages for this account"
            /// </summary>
            OPEN_MESSAGES,
            /// <summary>
            /// "App Settings:"
            /// </summary>
            APP_SETTINGS,
            /// <summary>
            /// "Version"
            /// </summary>
            VERSION,
            /// <summary>
            /// "Log Send Settings:"
            /// </summary>
            LOG_SEND_SETTINGS,
            /// <summary>
            /// "Downloads"
            /// </summary>
            DOWNLOADS,
            /// <summary>
            /// "Recently Updated:"
            /// </summary>
            RECENTLY_UPDATED,
            /// <summary>
            /// "day"
            /// </summary>
            UPDATE_DAY,
            /// <summary>
            /// "days"
            /// </summary>
            UPDATE_DAYS,
            /// <summary>
            /// "hour"
            /// </summary>
            UPDATE_HOUR,
            /// <summary>
            /// "hours"
            /// </summary>
            UPDATE_HOURS,
            /// <summary>
            /// "minute"
            /// </summary>
            UPDATE_MIN,
            /// <summary>
            /// "minutes"
            /// </summary>
            UPDATE_MINS,
            /// <summary>
            /// "month"
            /// </summary>
            UPDATE_MONTH,
            /// <summary>
            /// "months"
            /// </summary>
            UPDATE_MONTHS,
            /// <summary>
            /// "week"
            /// </summary>
            UPDATE_WEEK,
            /// <summary>
            /// "weeks"
            /// </summary>
            UPDATE_WEEKS,
            /// <summary>
            /// «The job queue service is not available. Please contact System Administrator» 
            /// </summary>
            REMOTE_DLSNOTAVAILABE,
            /// <summary>
            /// «Wait for result»
            /// </summary>
            REMOTE_DLSWAITFORRESULT,
            /// <summary>
            /// "(Instance or Server URL)"
            /// </summary>
            INSTANCEORSERVERNAME,
        }

        /// <summary>
        /// Matches the given name against the ProtectedConstants member names with an ordinal,
        /// case-sensitive comparison, so "account_store_demo" is not treated as protected while
        /// "ACCOUNT_STORE_DEMO" is. A null name returns false, since string.Equals with a null
        /// argument is false. The check covers only ProtectedConstants; any OverridableConstants
        /// name returns false, which is what lets callers tell which texts users may override.
        /// </summary>
        public static bool CheckIsProtected(string name) => Enum.GetNames(typeof(ProtectedConstants)).Any(f => f.Equals(name));
        /// <summary>
        /// Looks up a constant by name in whichever enum T is and translates it without format
        /// arguments. T is not constrained to an enum, so passing a non-enum type makes
        /// Enum.GetNames throw, and the catch below turns that into the fallback text.
        /// </summary>
        public static string GetDynamicTranslation<T>(string name)
        {
            try
            {
                // The name is upper-cased before comparing, so "about" finds ABOUT, but the enum
                // names themselves are compared exactly. ToUpper uses the current culture, so
                // under a culture with special casing rules a lower-case name may not map to its
                // upper-case member. A null name throws here and also ends in the fallback text.
                var constantName = Enum.GetNames(typeof(T)).FirstOrDefault(s => s == name.ToUpper());
                // An unknown name returns the literal "constant not found" rather than null or an
                // exception, so callers always get a displayable string. Callers cannot tell that
                // text apart from a real translation with that same wording.
                return constantName != null ? LocalXmlTranslationHelper.TranslateXmlTextConstant(constantName) : "constant not found";
            }
            catch (Exception ex)
            {
                // Failures are only written to the debug log and never rethrown, so the method
                // always returns a string; the full message and stack are kept to find the cause
                // afterwards.
                Debugger.WriteLine($"StaticTranslationContract->GetDynamicTranslation, exception:{ex.Message}, stack:{ex.StackTrace}");
            }
            // Reached only when an exception was caught; it is the same fallback as for an unknown
            // name.
            return "constant not found";
        }

        /// <summary>
        /// Contains static text formatted string constants.
        /// A subset of constants that can be translated in multi-language dynamic.
        /// </summary>
        public static class StaticTextConstants
        {
            /// <summary>
            /// Used in base app for server login hints.
            /// </summary>
            public const string BrarariaAddLoginHelpUrl = "https://help.example/addaccount";
        }

        /// <summary>
        /// get constant value by enum name.
        /// </summary>
        /// <param name="constantName">enum constant to translate</param>
        /// <returns>translated value</returns>
        public static string GetStaticTranslation(this Enum constantName, params object[] args)
        {
            try
            {
                // The enum value is turned into its member name, for example
                // OverridableConstants.CANCEL becomes "CANCEL", and that name is the key for the
                // lookup, so renaming a member changes which stored text is found. The args fill
                // numbered placeholders in the text, such as %1 and %2 in
                // REMOTE_CERT_NAME_MISMATCH, where the server name goes in %1 and the received
                // name in %2. Any enum type is accepted here, not only the two defined in this
                // class.
                return LocalXmlTranslationHelper.TranslateXmlTextConstant($"{constantName}", args);
            }
            catch (Exception ex)
            {
                // Errors from the lookup or from formatting are logged and swallowed, so a missing
                // key or a wrong argument count shows the fallback text instead of crashing the
                // screen.
                Debugger.WriteLine($"StaticTranslationContract->GetStaticTranslation, exception:{ex.Message}, stack:{ex.StackTrace}");
            }
            // Reached only after a caught exception; it matches the text returned by
            // GetDynamicTranslation, so both methods report a failure the same way.
            return "constant not found";
        }
    }
}
