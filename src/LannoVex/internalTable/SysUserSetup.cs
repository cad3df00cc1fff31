/*
 * Holds one setup row per string ID for the user and device. It covers language, company, server
 * connection and timeout, certificate acceptance settings and thumbprints, last received entry
 * numbers, protocol version and OAuth data.
 */
using LannoVex.DL;
using LannoVex.SQLite;
using System;

namespace LannoVex.internalTable
{
    internal class SysUserSetup : SysUserSetupBusinessEntityBase
    {
        /// <summary>
        /// Every new row records the current user database version.
        /// </summary>
        public SysUserSetup()
        {
            DBVersion = UpgradeDb.CurrentUserDbVersion;
        }

        public string fullname { get; set; }

        public int langID { get; set; }

        public string langCode { get; set; }

        public string company { get; set; }
        public string companyTechnicalSuffix { get; set; }
        public string companies { get; set; }
        public string languages { get; set; }

        public string BrarariaUserDeviceID { get; set; }
        public string deviceID { get; set; }

        public string serverName { get; set; }

        public int serverPort { get; set; }

        public int httpServerPort { get; set; }

        public int serverTimeout { get; set; }

        public bool useOnlineConnection { get; set; }

        /// <summary>
        /// The last received entry number is kept in three separate counters, for the system, data
        /// and notify entries.
        /// </summary>
        public int receivedLastSystemEntryNo { get; set; }

        public int receivedLastDataEntryNo { get; set; }
        public int receivedLastNotifyEntryNo { get; set; }

        public bool hasSslPolicyErrors { get; set; }

        /// <summary>
        /// Both acceptance settings are stored as ints, not bools, unlike hasSslPolicyErrors.
        /// </summary>
        public int acceptRemoteCertificateNameMismatch { get; set; }

        public int acceptUntrustedRoot { get; set; }

        public string rootName { get; set; }

        public string CertificateIssuer { get; set; }

        public string CertificateStringThumbprintParts { get; set; }

        public string CertificateIntThumbprintParts { get; set; }

        public bool isNotInitProcess { get; set; }

        public bool UserConfirmedIssues { get; set; }

        public DateTime Last_InitSyncComp_Message { get; set; }

        public int EPRProtocolVersion { get; set; }

        public int DBVersion { get; set; }

        public string BrarariaInternalUser { get; set; }

        public string TenantId { get; set; }

        public string ServerInstanceName { get; set; }
        public string InstanceName { get; set; }

        /// <summary>
        /// OAuth values are kept as raw bytes; this class does not define their layout.
        /// </summary>
        public byte[] OAuthValues { get; set; }
    }

    internal abstract class SysUserSetupBusinessEntityBase : ISysUserSetupIBusinessEntity
    {
        /// <summary>
        /// The single string key identifies the setup row.
        /// </summary>
        [PrimaryKey]
        public string ID { get; set; }
    }
}
