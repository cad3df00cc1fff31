/*
 * Holds a script protocol identifier, which is always stored in upper case.
 */
using System;

namespace Brararia.AndroidApp.PlatformRequests.Bluetooth.Helper
{
    class AccessoryToExternalExecuteScriptIdentifier
    {

        private string _scriptProtocolId;
        public string ScriptProtocolId
        {
            get
            {
                return _scriptProtocolId;
            }
            set
            {
                // A null value stays null. For example, "apcrfid" is stored as "APCRFID".
                _scriptProtocolId = value?.ToUpper();
            }
        }
    }
}
