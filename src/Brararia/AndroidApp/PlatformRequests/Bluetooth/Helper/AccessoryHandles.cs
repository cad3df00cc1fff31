/*
 * Pairs an accessory handle with its protocol name and inherits the upper-cased ScriptProtocolId.
 */
namespace Brararia.AndroidApp.PlatformRequests.Bluetooth.Helper
{
    class AccessoryHandles : AccessoryToExternalExecuteScriptIdentifier
    {
        public IAccessoryHandle AccessoryHandle { get; set; }

        public string Protocol { get; set; }
    }
}
