using System;
using LannoVex.Version_Management;
using LannoVex.SQLite;
using System.Security.Cryptography.X509Certificates;

namespace LannoVex
{
    /// <summary>
    /// Collects input, results and server details during one login attempt. The Local and Remote
    /// success flags are set separately.
    /// </summary>
    public class LoginParameter
    {
        public string UserName { get; set; }
        public string Password { get; set; }
        public string DbName { get; set; }
        public string Fullname { get; set; }
        public string PwCrypt { get; set; }
        public bool LocalUserExistsInXml { get; set; }
        public bool LocalAuthCheckSuccess { get; set; }
        public bool RemoteAuthCheckSuccess { get; set; }
        public AuthenticateMethod AuthenticateMethod { get; set; }
        public string ErrorMessage { get; set; }
        internal User UserProperties { get; set; }
        public string JsonUserProperties { get; set; }

        public string ServerName { get; set; }
        /// <summary>
        /// Keeps the server name in the form that is written to the local users XML, separate from
        /// ServerName.
        /// </summary>
        public string ServerNameOrgForUserXml { get; set; }
        public int ServerPort { get; set; }

        public Int32 BundleVersion { get; set; }
        public DeviceVersionInformation DeviceVersionInfos { get; set; }
        internal string EncryptDbPasswordData { get; set; }
        public bool IsResetRequestProcess { get; set; }

        public string DeviceId { get; set; }

        public string InstanceName { get; set; }

        public OAuthValues OAuthVal { get; set; }

    }
}
