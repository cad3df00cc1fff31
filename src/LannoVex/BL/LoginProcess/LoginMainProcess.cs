/*
 * Runs a login: fills the singleton Session from the login parameters, lets CheckUser
 * authenticate, then handles the result on the Sync background queue. A local account is opened
 * from its existing database, upgraded, restored from SysUserSetup, and INITCOMP is raised on a
 * separate task. A remote login creates a new encrypted database, stores the session and the
 * User.xml entry, then sends the init request. The steps read and write the shared Session in
 * order, so each value must be set before the call that stores or reads it. Any exception ends in
 * one failed login event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using LannoVex.BL.LoginProcess;
using LannoVex.BL.LoginProcess.Sub_Processes;
using LannoVex.DL;
using LannoVex.internalTable;
using LannoVex.RemoteManager;
using LannoVex.SQLite;
using LannoVex.TaskManagement.BackgroundProcessingQueue;
using LannoVex.UI;
using LannoVex.UserManagement;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TCPIPSocketCommunication;

namespace LannoVex.BL
{
    /// <summary>
    /// Login orchestrator. A known account is opened locally (User.xml, database upgrade, session from
    /// SysUserSetup) and reported as INITCOMP; a new account (or a reset) logs in on the server, gets
    /// its databases and User.xml entry and sends INITREQ; the server's INITCOMP then completes it.
    /// Failures are reported through CommunicationController.TcpLoginResultEvent.
    /// </summary>
    public class LoginMainProcess
    {
        public class SingleCompany
        {
            public string VirtualName { get; set; }
            public string TechnicalCompanySuffix { get; set; }
        }

        public class SingleLanguage
        {
            public string Code { get; set; }
            public string LanguageName { get; set; }
            public int Id { get; set; }
        }

        public static void RunLoginProcess(LoginParameter loginParameter)
        {
            UserManager.DeleteUnfinishedDbs();
            // Messages and receiving-task markers that an earlier session left behind do not reach this one.
            TcpConnectionManager.ClearTCP_Connection_Manager();

            var session = Session.GetInstance();
            session.UN = loginParameter.UserName;
            session.PW = session.pw = loginParameter.Password;
            session.DeviceID = loginParameter.DeviceId;
            session.DeviceVersionInformation = loginParameter.DeviceVersionInfos;
            session.ServerName = loginParameter.ServerName;
            session.ServerPort = loginParameter.ServerPort;
            session.InstanceName = loginParameter.InstanceName;
            // Default for a login; OpenLocalAccount sets it again from the stored account, and
            // CreateNewAccount sets it to true.
            session.UseDbPasswordPerEncryption = true;
            // Without OAuth values the session keeps its current ones, which are fresh defaults in
            // a new session.
            if (loginParameter.OAuthVal != null)
                session.CurrentOAuthValues = loginParameter.OAuthVal;

            // The callback does not handle the result on the thread that calls it; it queues
            // ProcessAuthenticationResult at medium priority on the Sync queue.
            CheckUser.CheckUserLogin(loginParameter, result =>
                TaskBackgroundSwitch.GetInstance(DatabaseType.Sync).SaveProcessInQueue(() => ProcessAuthenticationResult(result), PqMsgPriority.Medium));
        }

        private static void ProcessAuthenticationResult(LoginParameter loginParameter)
        {
            var isDbUpgrade = false;
            try
            {
                // A failed remote check with a null ErrorMessage still throws, with an empty
                // message.
                if (!string.IsNullOrEmpty(loginParameter.ErrorMessage) || (loginParameter.AuthenticateMethod == AuthenticateMethod.Remote && !loginParameter.RemoteAuthCheckSuccess))
                    throw new Exception(loginParameter.ErrorMessage ?? string.Empty);

                if (loginParameter.AuthenticateMethod == AuthenticateMethod.Local)
                {
                    OpenLocalAccount(loginParameter);
                    // The flag is true only while UpgradeDb.MainProcess runs, so the catch can
                    // tell an upgrade failure from any other.
                    isDbUpgrade = true;
                    UpgradeDb.MainProcess();
                    isDbUpgrade = false;
                    RestoreSessionFromUserSetup();
                    // the runtime tables (mappings of the received definitions, per company) exist only once built in this process
                    LocalDatabaseSwitch.GetInstance(DatabaseType.Main).InitRemoteTablesFromObjectTable(false);
                    // not from inside this queue: a reset login started by the page's handler first waits for the queue to drain
                    System.Threading.Tasks.Task.Run(() => CommunicationController.Instance.FireMessageProcessEvent(new TcpProcessMessageEventArgs(0, 1, "INITCOMP", string.Empty, false, true)));
                }
                else
                {
                    CreateNewAccount(loginParameter);
                }
            }
            catch (Exception ex)
            {
                Debugger.WriteLine(LoggingType.UserManagement, "LoginMainProcess, exception:{0}, stack:{1}", ex.Message, ex.StackTrace);
                // After an upgrade failure the session stays in init mode, the connection mode is
                // left as it is and the database stays open; other failures go offline and close
                // the main database when it is open.
                if (!isDbUpgrade)
                {
                    Session.GetInstance().IsInitProcess = false;
                    TcpConnection.SetConnectionMode(TcpGeneralConnectionMode.Offline, false);
                    if (LocalDatabaseSwitch.MainDbIsOpen)
                        UIDataBase.CloseDB();
                }
                // isDbUpgrade is passed on, and the exception goes with the event, so the handler
                // receives both.
                CommunicationController.Instance.FireTcpLoginEvent(new TcpLoginEventArgs(false, ex.Message, isDbUpgrade) { LoginException = ex });
            }
        }

        private static void OpenLocalAccount(LoginParameter loginParameter)
        {
            var session = Session.GetInstance();
            var user = loginParameter.UserProperties;
            session.dbName = loginParameter.DbName;
            Session.fullname = user.Fullname;
            // Taken from the stored account, so Session.IsInitialized is true only for an account
            // whose init had already completed.
            session.InitComplete = user.InitComplete;
            // V2 accounts keep the database key sealed with the password: a wrong password fails here (####10004####).
            session.UseDbPasswordPerEncryption = user.DbInfo != null;
            // Without DbInfo the account keeps no sealed key, so no DbPassword is derived and
            // encryption per password is switched off.
            if (session.UseDbPasswordPerEncryption)
                session.DbPassword = Cryptor.GetDbPassword(user.DbInfo, loginParameter.Password);

            // false opens an existing database; a null result becomes an exception that the catch
            // handles as a non-upgrade failure.
            if (DbMainProcess.InitLocalDb(false) == null)
                throw new Exception("Could not open the local database");
        }

        private static void RestoreSessionFromUserSetup()
        {
            // Only the first SysUserSetup row is read; an empty table fails the login.
            var setup = LocalDatabaseSwitch.GetInstance(DatabaseType.Main).GetItemsSysUserSetup<SysUserSetup>().FirstOrDefault()
                        ?? throw new Exception("Could not load user setup table");
            var session = Session.GetInstance();

            Session.fullname = setup.fullname;
            session.langID = setup.langID;
            session.langCode = setup.langCode;
            session.companyName = setup.company;
            session.currentCompanyTechnicalSuffix = setup.companyTechnicalSuffix;
            // Companies and languages come back as the stored text, in the same form
            // CreateNewAccount puts into this dictionary.
            session.remoteAuthentificationParms = new Dictionary<string, object> { { "companies", setup.companies }, { "languages", setup.languages } };
            session.ServerName = setup.serverName;
            session.ServerPort = setup.serverPort;
            session.HttpServerPort = setup.httpServerPort;
            session.ServerTimeout = setup.serverTimeout;
            session.TenantId = setup.TenantId;
            session.ServerInstanceName = setup.ServerInstanceName;
            session.InstanceName = setup.InstanceName;
            session.UseOnlineConnection = setup.useOnlineConnection;
            session.BrarariaUserDeviceID = setup.BrarariaUserDeviceID;
            session.BrarariaInternalUser = setup.BrarariaInternalUser;
            // An empty stored device id keeps the one set from the login parameters.
            if (!string.IsNullOrEmpty(setup.deviceID))
                session.DeviceID = setup.deviceID;
            session.EPRProtocolVersion = setup.EPRProtocolVersion;
            session.sslCertificateConfirmationSettings = new CertificateSettings
            {
                HasSslPolicyErrors = setup.hasSslPolicyErrors,
                AcceptRemoteCertificateNameMismatch = setup.acceptRemoteCertificateNameMismatch,
                AcceptUntrustedRoot = setup.acceptUntrustedRoot,
                RootName = setup.rootName,
                CertificateIssuer = setup.CertificateIssuer,
                CertificateIntThumbprintParts = setup.CertificateIntThumbprintParts,
                CertificateStringThumbprintParts = setup.CertificateStringThumbprintParts,
                UserConfirmedIssues = setup.UserConfirmedIssues
            };
            // The OAuth values are stored as UTF-8 JSON bytes; a null or empty value keeps the
            // current session values, and JSON that reads as null gives fresh defaults.
            if (setup.OAuthValues != null && setup.OAuthValues.Length > 0)
                session.CurrentOAuthValues = JsonConvert.DeserializeObject<OAuthValues>(Encoding.UTF8.GetString(setup.OAuthValues)) ?? new OAuthValues();
        }

        /// <summary>
        /// First login: the login reply (dataObj[0]: fullname, protocolVersion, companies, languages, optional
        /// langID, bundleVersion, httpServerPort) fills the session; databases, SysUserSetup and the User.xml
        /// entry are created and INITREQ is sent.
        /// </summary>
        private static void CreateNewAccount(LoginParameter loginParameter)
        {
            var session = Session.GetInstance();
            // Only the first element of dataObj is read.
            var reply = JObject.Parse(loginParameter.JsonUserProperties)["dataObj"][0];

            loginParameter.Fullname = Session.fullname = reply["fullname"]?.ToString();
            // A missing protocolVersion or bundleVersion becomes 0.
            session.EPRProtocolVersion = reply["protocolVersion"]?.ToObject<int>() ?? 0;
            loginParameter.BundleVersion = reply["bundleVersion"]?.ToObject<int>() ?? 0;
            // Without httpServerPort in the reply the session keeps its current value, since
            // RunLoginProcess does not set it.
            if (reply["httpServerPort"] != null)
                session.HttpServerPort = reply["httpServerPort"].ToObject<int>();

            var companies = JsonText(reply["companies"]);
            var languages = JsonText(reply["languages"]);
            session.remoteAuthentificationParms = new Dictionary<string, object> { { "companies", companies }, { "languages", languages } };

            // The flag key differs in case between companies ("isDefault") and languages
            // ("IsDefault"); only the flag value is compared without case.
            var company = DefaultEntry(companies, "isDefault") ?? throw new Exception("####100001####");
            session.companyName = company["company"].ToString();
            session.currentCompanyTechnicalSuffix = company["tname"].ToString();

            var language = DefaultEntry(languages, "IsDefault");
            // Order: the reply's langID, then the default language's langID, then 0. Example: no
            // langID in the reply and languages obj [{langID:1, langCode:"de", IsDefault:"true"},
            // {langID:2, langCode:"en"}] gives langID 1.
            session.langID = reply["langID"]?.ToObject<int>() ?? language?["langID"]?.ToObject<int>() ?? 0;
            // The code is taken from the entry matching langID, else from the default language.
            // Example: reply langID 2 with the list above gives "en"; a null languages text parses
            // as "{}" and falls back to the default entry's code.
            session.langCode = JObject.Parse(languages ?? "{}")["obj"]?.FirstOrDefault(x => x["langID"]?.ToObject<int>() == session.langID)?["langCode"]?.ToString()
                               ?? language?["langCode"]?.ToString();

            // Each new account gets its own database named by a new GUID in "N" form (32 hex
            // digits).
            loginParameter.DbName = session.dbName = Guid.NewGuid().ToString("N");
            // The key is made from the entered password; its encrypted form goes into
            // loginParameter, so the User.xml entry can carry it.
            var dbKey = Cryptor.CreateNewDbKey(loginParameter.Password);
            session.DbPassword = dbKey.DbPassword;
            loginParameter.EncryptDbPasswordData = dbKey.EncryptDbPasswordData;
            session.UseDbPasswordPerEncryption = true;
            session.UseOnlineConnection = true;
            // the account's name on the server, sent with grouped uploads and given to scripts
            session.BrarariaInternalUser = session.UN;

            if (DbMainProcess.InitLocalDb(true) == null)
                throw new Exception("Could not create the local database");
            // The new database is marked with the highest user database version.
            DbMainProcess.SetCurrentDbUserVersion(UpgradeDb.MaxCurrentUserDbVersion);
            // Stores the session values set above, so every session field must be filled before
            // this call.
            DbMainProcess.StoreCurrentSessionVars();

            // The account is written with the server that was really connected (an instance name is resolved by then).
            loginParameter.ServerName = string.IsNullOrEmpty(loginParameter.InstanceName) ? loginParameter.ServerNameOrgForUserXml ?? loginParameter.ServerName : session.ServerName;
            loginParameter.ServerPort = session.ServerPort;
            // Receives loginParameter with DbName, Fullname, BundleVersion, EncryptDbPasswordData,
            // ServerName and ServerPort as set in this method.
            UserManager.AddNewUserToUserConfigXml(loginParameter);

            // Sent last, once the database, the stored session and the User.xml entry exist; the
            // reset flag goes with the request.
            RemotingTasks.CreateInitRequestMessage(loginParameter.IsResetRequestProcess);
        }

        private static string JsonText(JToken token)
        {
            // A string token is returned as its raw text and any other token as compact JSON, so
            // the server may send the list either embedded as a string or as an object.
            return token == null ? null : token.Type == JTokenType.String ? token.ToString() : token.ToString(Formatting.None);
        }

        private static JToken DefaultEntry(string json, string defaultFlag)
        {
            // Null or empty text, or text without "obj", gives null.
            var entries = string.IsNullOrEmpty(json) ? null : JObject.Parse(json)["obj"];
            // Takes the first entry whose flag reads "true" in any case, else the first entry.
            // Example: [{isDefault:"false"}, {isDefault:"True"}] gives the second; with no flag
            // set it gives the first.
            return entries?.FirstOrDefault(x => string.Equals(x[defaultFlag]?.ToString(), "true", StringComparison.OrdinalIgnoreCase)) ?? entries?.FirstOrDefault();
        }
    }
}
