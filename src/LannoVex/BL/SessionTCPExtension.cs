namespace LannoVex.BL
{
    /// <summary>
    /// Reconnect policy of the current synchronisation; a fresh instance holds no connection.
    /// </summary>
    public class SessionTCPExtension
    {
        public bool HoldTcpConnection { get; set; }
        public bool IsSendOnly { get; set; }
        public int CurrentErrorCount { get; set; }
        public int MaxErrorCount { get; set; }
        public string Parameter { get; set; }
        public string SyncBehaviorParameter { get; set; }
    }

    /// <summary>
    /// Options of one SYNCREQ ("SENDONLY", "SENDRECVONLY" in SyncBehaviorParameter).
    /// </summary>
    public class TempSyncBehaviorParameter
    {
        public bool IsSendOnly { get; set; }
        public bool GoDirectOnline { get; set; }
        public string SyncBehaviorParameter { get; set; }
        public string Parameter { get; set; }
    }

    /// <summary>
    /// The user's decisions on the server certificate, mirrored in SysUserSetup.
    /// Accept values: 0 = ask, 1000 = accepted, 2000 = refused.
    /// </summary>
    public class CertificateSettings
    {
        public int AcceptRemoteCertificateNameMismatch { get; set; }
        public int AcceptUntrustedRoot { get; set; }
        public string CertificateIssuer { get; set; }
        public string CertificateIntThumbprintParts { get; set; }
        public string CertificateStringThumbprintParts { get; set; }
        public string RootName { get; set; }
        public bool HasSslPolicyErrors { get; set; }
        public bool UserConfirmedIssues { get; set; }
    }

    public class SslPolicyErrorsObj
    {
        public bool CheckRemoteCertificateNameMismatch { get; set; }
        public bool CheckRemoteCertificateChainErrors { get; set; }
    }
}
