/*
 * Holds one locally stored user: user and full names, instance and instance name, database name,
 * bundle version, and flags for last active instance, local existence and biometric login.
 */
namespace LannoVex
{
    public class LocalUserXmlInfo
    {
        public string UserName { get; set; }
        public string FullName { get; set; }
        public string Instance { get; set; }
        public bool LastActiveInstance { get; set; }
        public bool ExistLocal { get; set; }
        public int BundleVersion { get; set; }
        public string DbName { get; set; }
        public bool BiometricLoginActivated { get; set; }
        public string InstanceName { get; set; }
    }
}
