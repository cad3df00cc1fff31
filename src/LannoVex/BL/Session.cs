using System;
using System.Collections.Generic;
using System.Text;
using LannoVex.DL;
using LannoVex.RemoteManager;
using LannoVex.UI;
using LannoVex.Version_Management;

namespace LannoVex.BL
{
    /// <summary>
    /// State of the logged-in user, device and server for one local database. A closed session is
    /// dropped, so the next GetInstance starts a new one with a new SessionProcessID.
    /// </summary>
    public class Session
    {
        private static readonly object Locker = new object();
        private static Session _instance;

        public static string fullname { get; set; }

        public static Session GetInstance()
        {
            lock (Locker)
            {
                return _instance ??= new Session();
            }
        }

        public static bool CheckSessionInstanceIsNull()
        {
            return _instance == null;
        }

        /// <summary>
        /// Stops the background actions, closes both databases and drops the session.
        /// </summary>
        public static void CloseSession()
        {
            Debugger.WriteLine("Session->CloseSession");
            RemotingBGHelper.DeactivateAllActions(string.Empty);
            LocalDatabaseSwitch.CloseDataBase();
            lock (Locker)
            {
                _instance = null;
                fullname = null;
            }
        }

        /// <summary>
        /// Form of a password the server receives in a password-change request: Base64 of its UTF-8 bytes.
        /// </summary>
        public static string EncodeUserPassword(string password)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(password ?? string.Empty));
        }

        private Session()
        {
            SessionProcessID = Guid.NewGuid().ToString("N");
            Status = new SessionStatus();
            CoreSynchronisation = new UISynchronisation.CoreSynchronisation();
        }

        /// <summary>
        /// True once the account's database is completely initialised (INITCOMP received), so its
        /// app definition (texts, menus) can be read.
        /// </summary>
        public bool IsInitialized()
        {
            return InitComplete;
        }

        public bool CheckPasswordIsValid(string password)
        {
            return !string.IsNullOrEmpty(password) && password == pw;
        }

        public string SessionProcessID { get; }
        public SessionStatus Status { get; }
        public UISynchronisation.CoreSynchronisation CoreSynchronisation { get; }
        public SessionTCPExtension SessionExtension { get; set; } = new SessionTCPExtension();
        public TcpGeneralConnectionMode GeneralConnectionMode { get; set; } = TcpGeneralConnectionMode.Offline;
        public CertificateSettings sslCertificateConfirmationSettings { get; set; } = new CertificateSettings();
        public OAuthValues CurrentOAuthValues { get; set; } = new OAuthValues();
        public CredentialUpdateAfterSuccessfulRemoteLogin CredentialsUpdateAfterSuccessfulRemoteLogin { get; set; }
        public DeviceVersionInformation DeviceVersionInformation { get; set; }
        public Dictionary<string, object> remoteAuthentificationParms { get; set; } = new Dictionary<string, object>();
        public List<LoginMainProcess.SingleCompany> CompanyList { get; set; }

        /// <summary>user name and password as sent to the server</summary>
        public string UN { get; set; }
        public string PW { get; set; }
        /// <summary>password the local account (User.xml, database key) is sealed with</summary>
        public string pw { get; set; }
        public string DbPassword { get; set; }
        public bool UseDbPasswordPerEncryption { get; set; }
        public bool IdentifyUserNameIsActiveDirectoryUser { get; set; }

        public string DeviceID { get; set; }
        public string BrarariaUserDeviceID { get; set; }
        public string BrarariaInternalUser { get; set; }
        public string dbName { get; set; }
        public string InstanceName { get; set; }
        public string ServerName { get; set; }
        public string ServerInstanceName { get; set; }
        public string TenantId { get; set; }
        public int ServerPort { get; set; }
        public int HttpServerPort { get; set; }
        public int ServerTimeout { get; set; }
        public int EPRProtocolVersion { get; set; }

        public int langID { get; set; }
        public string langCode { get; set; }
        public string companyName { get; set; }
        public string currentCompanyTechnicalSuffix { get; set; }
        public DateTime WORKDATE { get; set; } = DateTime.Today;
        public int AllOpenTaskMax100Counter { get; set; }

        public bool UseOnlineConnection { get; set; }
        public bool IsAuthentificated { get; set; }
        public bool IsInitProcess { get; set; }
        public bool InitComplete { get; set; }
        public bool DoNotQueueNewBackgroundEntries { get; set; }
        public bool ChancelAllQueuedProcess { get; set; }
    }
}
