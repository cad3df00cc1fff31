/*
 * Exposes UI texts as static properties whose getters pass their own code to
 * TranslateTextConstantCode on every read, so nothing is cached here and a language switch shows
 * on the next access. TranslateTextConstantCode first looks the code up in the "ACF Text Constant"
 * table for the session language. It does this only when the database is open and the session is
 * initialized. Otherwise, or on a miss, it falls back to the XML-backed cache in
 * LocalXmlTranslationHelper, and then to a "not found" text. GetIconSetTextConstant reads one
 * special row from the same table without language filtering.
 */
using System;
using Newtonsoft.Json;
using LannoVex;
using LannoVex.BL;
using LannoVex.DL;
using LannoVex.UI;
using LannoVex.UserManagement;
using EldeNo;

namespace Brararia.AppTranslation
{
    /// <summary>
    /// Every getter here runs a table query or a cache lookup, so reading a property in a loop
    /// repeats that work each time.
    /// </summary>
    public static class DataBaseTextConstant
    {
        public static string EMERGENCYDATAEXPORT { get { return "EMERGENCYDATAEXPORT".TranslateTextConstantCode(); } }
        public static string EMERGENCYDATAEXPORT_BODY { get { return "EMERGENCYDATAEXPORT_BODY".TranslateTextConstantCode(); } }
        public static string CLOSE { get { return "CLOSE".TranslateTextConstantCode(); } }
        public static string NO { get { return "NO".TranslateTextConstantCode(); } }
        public static string WINDOWCANCELBUTTON { get { return "WINDOWCANCELBUTTON".TranslateTextConstantCode(); } }
        public static string WINDOWCLEARBUTTON { get { return "WINDOWCLEARBUTTON".TranslateTextConstantCode(); } }
        public static string WINDOWOKBUTTON { get { return "WINDOWOKBUTTON".TranslateTextConstantCode(); } }
        public static string YES { get { return "YES".TranslateTextConstantCode(); } }
        public static string FIELDVALUENODATEORTIME { get { return "FIELDVALUENODATEORTIME".TranslateTextConstantCode(); } }
        #region No additional Constants
        
        //Constants
        public static string LOGOUT { get { return "LOGOUT".TranslateTextConstantCode(); } }
        public static string CHANGEPASSWORD { get { return "CHANGEPASSWORD".TranslateTextConstantCode(); } }
        public static string RESET { get { return "RESET".TranslateTextConstantCode(); } }
        public static string CHOOSECOMPANY { get { return "CHOOSECOMPANY".TranslateTextConstantCode(); } }
        public static string CHANGELANGUAGE { get { return "CHANGELANGUAGE".TranslateTextConstantCode(); } }
        public static string LOGOUTQEST { get { return "LOGOUTQEST".TranslateTextConstantCode(); } }
        public static string PASSWORDINVALID { get { return "PASSWORDINVALID".TranslateTextConstantCode(); } }
        public static string PASSWORD { get { return "PASSWORD".TranslateTextConstantCode(); } }
        public static string NEWPASSWORD { get { return "NEWPASSWORD".TranslateTextConstantCode(); } }
        public static string PASSWORDCANNOTBEEMTPY { get { return "PASSWORDCANNOTBEEMTPY".TranslateTextConstantCode(); } }
        public static string PASSWORDCANNOTBETHESAME { get { return "PASSWORDCANNOTBETHESAME".TranslateTextConstantCode(); } }
        public static string PASSWORDREQUIREMENTS { get { return "PASSWORDREQUIREMENTS".TranslateTextConstantCode(); } }
        public static string REPEATNEWPASSWORD { get { return "REPEATNEWPASSWORD".TranslateTextConstantCode(); } }
        public static string PASSWORDSDONOTMATCH { get { return "PASSWORDSDONOTMATCH".TranslateTextConstantCode(); } }

        public static string EMERGENCYDATAEXPORT_NODATA { get { return "EMERGENCYDATAEXPORT_NODATA".TranslateTextConstantCode(); } }
        public static string SYNCSTATUS { get { return "SYNCSTATUS".TranslateTextConstantCode(); } }
        public static string RESETQUEST { get { return "RESETQUEST".TranslateTextConstantCode(); } }
        public static string IMPORT { get { return "IMPORT".TranslateTextConstantCode(); } }
        public static string PHOTO { get { return "PHOTO".TranslateTextConstantCode(); } }
        public static string DOCUMENT { get { return "DOCUMENT".TranslateTextConstantCode(); } }
        public static string ADDRESSNOTFOUND { get { return "ADDRESSNOTFOUND".TranslateTextConstantCode(); } }
        public static string CONFIRMSAVEIMAGE { get { return "CONFIRMSAVEIMAGE".TranslateTextConstantCode(); } }
        public static string SYNCHRONIZE { get { return "SYNCHRONIZE".TranslateTextConstantCode(); } }
        public static string GO_OFFLINE { get { return "GO_OFFLINE".TranslateTextConstantCode(); } }
        public static string ONLINE { get { return "ONLINE".TranslateTextConstantCode(); } }
        public static string OFFLINE { get { return "OFFLINE".TranslateTextConstantCode(); } }
        public static string MESSAGES { get { return "MESSAGES".TranslateTextConstantCode(); } }
        public static string CANCELING { get { return "CANCELING".TranslateTextConstantCode(); } }

        #region RemoteStates
        //Remote States

        public static string REMOTE_STATE_1 { get { return "REMOTE_STATE_1".TranslateTextConstantCode(); } }
        public static string REMOTE_STATE_2 { get { return "REMOTE_STATE_2".TranslateTextConstantCode(); } }
        public static string REMOTE_STATE_3 { get { return "REMOTE_STATE_3".TranslateTextConstantCode(); } }
        public static string REMOTE_STATE_4 { get { return "REMOTE_STATE_4".TranslateTextConstantCode(); } }
        public static string CONNECT_FAILED { get { return "CONNECT_FAILED".TranslateTextConstantCode(); } }
        public static string REMOTE_CERTIFICATE_NOT_ALLOWED { get { return "REMOTE_CERTIFICATE_NOT_ALLOWED".TranslateTextConstantCode(); } }
        
        public static string LASTSYNC { get { return "LASTSYNC".TranslateTextConstantCode(); } }
        public static string PASSWORDCHANGEDREENTER { get { return "PASSWORDCHANGEDREENTER".TranslateTextConstantCode(); } }
        public static string USERDEVICEDELETED { get { return "USERDEVICEDELETED".TranslateTextConstantCode(); } }

        #endregion //remoteStates

        public static string NO_DATA_AVAILABLE { get { return "NO_DATA_AVAILABLE".TranslateTextConstantCode(); } }
        public static string LISTSORTASCTEXT { get { return "LISTSORTASCTEXT".TranslateTextConstantCode(); } }
        public static string LISTSORTDESCTEXT { get { return "LISTSORTDESCTEXT".TranslateTextConstantCode(); } }

        public static string BIOMETRICACTIVATELOGIN { get { return "BIOMETRICACTIVATELOGIN".TranslateTextConstantCode(); } }
        public static string BIOMETRICDEACTIVATELOGIN { get { return "BIOMETRICDEACTIVATELOGIN".TranslateTextConstantCode(); } }
        public static string BIOMETRICDEACTIVATELOGINREQ { get { return "BIOMETRICDEACTIVATELOGINREQ".TranslateTextConstantCode(); } }
        
        public static string REMOTE_DLSWAITFORRESULT { get { return "REMOTE_DLSWAITFORRESULT".TranslateTextConstantCode(); } }
        /// <summary>
        /// Unlike the other properties, this one returns a fixed English literal and never goes
        /// through translation.
        /// </summary>
        public static string NO_DEFINITION_FROUND { get { return "No definition found"; } }

        #endregion

        /// <summary>
        /// Because args is a params array, a call without arguments passes an empty array rather
        /// than null, so a found text still goes through string.Format. A text with unbalanced
        /// braces then throws, lands in the catch, and the code itself is returned.
        /// </summary>
        public static string TranslateTextConstantCode(this string constantCode, params object[] args)
        {
            try
            {             
                // The database path needs an initialized session because the Language range comes
                // from the session's langCode; without it the lookup goes straight to the XML
                // cache.
                if (UIDataBase.CheckDBIsOpen() && Session.GetInstance().IsInitialized())
                {
                    using (UITable table = new UITable("ACF Text Constant"))
                    {                        
                        // The three ranges narrow the search to General rows for the session
                        // language and this code; if several rows match, FINDFIRST takes the
                        // first.
                        table.SETRANGE("Language", Session.GetInstance().langCode);
                        table.SETRANGE("Type", ACFText_TextConstantType.General);
                        table.SETRANGE("Code", constantCode);
                        // A miss falls through to the XML path instead of returning, so database
                        // rows override XML texts only for codes and languages they actually
                        // contain.
                        if (table.FINDFIRST())
                            return args != null
                                ? string.Format(table.GETVALUE_STRING("Value"), args)
                                : table.GETVALUE_STRING("Value");
                    }
                }
                // XML names are stored upper-cased by LoadAllDefaultTextConstant and compared
                // case-sensitively, so the code is upper-cased here, while the database lookup
                // above used it as given. Example: with the database closed, "yes" becomes "YES"
                // and matches the cached entry, and an unknown "foo" yields 'FOO' constant not
                // found.
                constantCode = constantCode.ToUpper();
                return LocalXmlTranslationHelper.TranslateXmlTextConstantExist(constantCode)
                    ? LocalXmlTranslationHelper.TranslateXmlTextConstant(constantCode, args)
                    : $"\'{constantCode}\' constant not found";
            }
            catch (Exception)
            {
            }

            // Reached only after a caught exception, for instance when the XML cache was never
            // loaded; the code comes back upper-cased if the failure happened after that step.
            return constantCode;
        }

        /// <summary>
        /// Returns the upper-cased Value of the first row with Code "ICONSET", filtered by neither
        /// language nor type. It returns null when that Value is null, and an empty string when the
        /// database is closed, no row matches, or the query throws.
        /// </summary>
        public static string GetIconSetTextConstant()
        {
            try
            {
                if (UIDataBase.CheckDBIsOpen())
                {
                    using (UITable table = new UITable("ACF Text Constant"))
                    {
                        table.SETRANGE("Code", "ICONSET");
                        if (table.FINDFIRST())
                            return table.GETVALUE_STRING("Value")?.ToUpper();
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is logged instead of rethrown, so callers receive the empty-string
                // result below.
                DebugUtil.LogError(
                    $"DataBaseTextConstant->GetIconSetTextConstant, exception:{ex.Message}, stack:{ex.StackTrace}");
            }

            return "";
        }
    }
}
