/*
 * Pairs a protocol id with an action code; the setter uppercases the id, and null stays null.
 */
namespace EldeNo.CrossPlatformManagers.Helper
{
	public class AccessoryToExternalExecuteScriptIdentifier
	{
		private string _scriptProtocolId;

		public string ScriptProtocolId
		{
			get { return _scriptProtocolId; }
			set { _scriptProtocolId = value?.ToUpper(); }
		}

		public string ExecuteExternalActionWithCode { get; set; }
	}
}
