/*
 * Collects device and protocol version data. A DeviceVersionInformation registers itself when
 * constructed as the object UIAppSupport returns for the current device. VersionManager packs the
 * session's device data and the two protocol constants into Base64 XML and checks features against
 * the session's ERP protocol version. When an incoming message carries a different protocol
 * version, it stores that version in the local database and the session.
 */
using System;
using System.Text;
using System.Xml.Linq;
using LannoVex.SQLite;
using LannoVex.DL;
using System.Linq;
using LannoVex.UI;
using LannoVex.TaskManagement.Helper;
using Newtonsoft.Json.Linq;
using static LannoVex.UI.UIAppSupport;

namespace LannoVex.Version_Management
{
    public class DeviceVersionInformation
    {
        public DeviceVersionInformation()
        {
            // Registers a delegate that returns this instance.
            UIAppSupport.SetInternalDelegateForGetCurrentDeviceVersionInformation(() =>
            {
                return this;
            });
        }

        public string OSVersion { get; set; }
        public string Model { get; set; }
        public string Screen { get; set; }
        public int BrarariaBuild { get; set; }
        public string BrarariaVersion { get; set; }
        public string DeviceNotificationToken { get; set; }
        public string OS { get; set; }
        /// <summary>
        /// Always reports VersionManager.LannoVex, currently 2, and cannot be set.
        /// </summary>
        public int LannoVexVersion => VersionManager.LannoVex;
        public string DeviceName { get; set; }
        public string DeviceManufacturer { get; set; }
        public string DeviceId { get; set; }
        public string DeviceType { get; set; }
        public string BrarariaUserDeviceId { get; set; }
    }
    class VersionManager
    {
        internal const int LannoVex = 2;
        internal const int BrarariaProtocol = 6;

        internal static string BuildVersionInfos()
        {
            try
            {
                // An empty OS is sent as "Unknown"; other null values become empty elements. If
                // reading the session throws, the error is logged and "" is returned.
                return Convert.ToBase64String(Encoding.UTF8.GetBytes(new XElement("VersionInfos",
                    new XElement("OS", string.IsNullOrEmpty(BL.Session.GetInstance().DeviceVersionInformation.OS) ? "Unknown" : BL.Session.GetInstance().DeviceVersionInformation.OS),
                    new XElement("OSVersion", BL.Session.GetInstance().DeviceVersionInformation.OSVersion),
                    new XElement("Model", BL.Session.GetInstance().DeviceVersionInformation.Model),
                    new XElement("Screen", BL.Session.GetInstance().DeviceVersionInformation.Screen),
                    new XElement("BrarariaProtocol", BrarariaProtocol),
                    new XElement("LannoVex", LannoVex),
                    new XElement("BrarariaBuild", BL.Session.GetInstance().DeviceVersionInformation.BrarariaBuild),
                    new XElement("BrarariaVersion", BL.Session.GetInstance().DeviceVersionInformation.BrarariaVersion),
                    new XElement("DeviceNotificationToken", BL.Session.GetInstance().DeviceVersionInformation.DeviceNotificationToken)
                        ).ToString()));
            }
            catch (Exception ex)
            {
                Debugger.WriteLine("BuildVersionInfos Exception:{0}, Stack:{1}", ex.Message, ex.StackTrace);
            }

            return "";
        }

        internal static bool CheckForFeatureActivatingWithProtocolVersion(int requiredErpProtocolVersion)
        {
            // For example, a session version of 7 with 6 required returns true.
            return BL.Session.GetInstance().EPRProtocolVersion >= requiredErpProtocolVersion;
        }

        internal static void CheckErpProtocolVersionForLocalUpdate(TaskHelperObjects.MessageObject.DataObject dataObject)
        {
            try
            {
                if (string.IsNullOrEmpty(dataObject.Msg))
                    return;

                // Msg holds Base64 UTF-8 JSON; protocolVersion is read from the first element of
                // its dataObj array, and if it is missing nothing changes.
                var protocolVersion = JObject.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(dataObject.Msg)))["dataObj"][0].SelectToken("protocolVersion");
                if (protocolVersion == null)
                    return;

                // A non-integer value makes int.Parse throw, which the catch below logs. An equal
                // value skips the database write.
                if (BL.Session.GetInstance().EPRProtocolVersion == int.Parse(protocolVersion.ToString()))
                    return;

                // Only the first SysUserSetup row is updated; with none, the session keeps its old
                // version too.
                var userSetup = LocalDatabaseSwitch.GetInstance(DatabaseType.Main).GetItemsSysUserSetup<internalTable.SysUserSetup>().FirstOrDefault();
                if (userSetup == null)
                    return;

                // The database is written before the session, so if the update throws, the session
                // keeps the previous version.
                userSetup.EPRProtocolVersion = int.Parse(protocolVersion.ToString());
                LocalDatabaseSwitch.GetInstance(DatabaseType.Main).UpdateItem(userSetup);
                BL.Session.GetInstance().EPRProtocolVersion = int.Parse(protocolVersion.ToString());
            }
            catch (Exception ex)
            {
                Debugger.WriteLine("could not update ERP Protocol Version:{0} Stack:{1}", ex.Message, ex.StackTrace);
            }

        }
    }
}
