/*
 * Holds the action codes of built-in system commands. BrarariaMenuUtil imports them statically and
 * puts them on application menu items, so whatever handles those actions receives these exact
 * strings.
 */
namespace EldeNo.ImportedCode
{
	internal class BrarariaScriptConstants
	{

		public const string SYSTEM_SCRIPT_CODE_SYNCSTATUS = "SyncStatus";
		public const string SYSTEM_SCRIPT_CODE_LOGOUT = "Logout";
		public const string SYSTEM_SCRIPT_CODE_RESET = "Reset";
		public const string SYSTEM_SCRIPT_CODE_CHOOSECOMPANY = "ChooseCompany";
		public const string SYSTEM_SCRIPT_CODE_CHANGELANGUAGE = "ChangeLanguage";
		public const string SYSTEM_SCRIPT_CODE_OPENLINE_MENU = "OPENLINEMENU()";
		public const string SYSTEM_SCRIPT_CODE_EMERGENCY_EXTRACTION = "EmergencyExtraction";
		public const string SYSTEM_SCRIPT_CODE_CHANGEPASSWORD = "ChangePassword";

		public const string SYSTEM_SCRIPT_LOCAL_FILE_LOGREPORT_ACTIVATION = "LocalFileLogReportActivation";
		public const string SYSTEM_SCRIPT_SHOW_LOCAL_FILE_LOGREPORT = "ShowLocalFileLogReport";
		public const string SYSTEM_SCRIPT_DELETE_LOCAL_FILE_LOGREPORT = "DeleteLocalFileLogReport";
		public const string SYSTEM_SCRIPT_Email_LOCAL_FILE_LOGREPORT = "EmailLocalFileLogReport";
		public const string SYSTEM_SCRIPT_SHOW_LOCALLOGREPORT = "ShowLogReport";

		/// <summary>
		/// BrarariaMenuUtil picks the activate or the deactivate code depending on whether
		/// biometric login is already configured.
		/// </summary>
		public const string SYSTEM_BIOMETRICACTIVATELOGIN = "BIOMETRICACTIVATELOGIN";
		public const string SYSTEM_BIOMETRICDEACTIVATELOGIN = "BIOMETRICDEACTIVATELOGIN";

	}
}
