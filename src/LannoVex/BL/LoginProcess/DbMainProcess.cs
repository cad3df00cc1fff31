/*
 * Loads and prepares the local SQLite databases and keeps the single user setup row in step with
 * the running Session. InitLocalDb restarts the database layer and sets the user database version.
 * StoreCurrentSessionVars then writes one complete SysUserSetup row from Session.
 * UpdateSynchronizationValues and UpdateOAuthValues later load the first such row, change a few
 * fields and write it back. SetCurrentDbUserVersion stamps one schema version into both the Main
 * and the Sync database. Each write that does not affect exactly one row raises an exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using LannoVex.DL;
using LannoVex.internalTable;
using LannoVex.RemoteManager;
using LannoVex.SQLite;
using Newtonsoft.Json;

namespace LannoVex.BL.LoginProcess
{
    internal class DbMainProcess
    {
        /// <summary>
        /// On a remote init call the version is taken as UpgradeDb.MaxCurrentUserDbVersion instead
        /// of being read from the Main database. Returns the SQLite version string of the Main
        /// database. Returns null when any step throws; the exception is only logged.
        /// </summary>
        internal static string InitLocalDb(bool isRemoteInitCall)
        {
            try
            {
                //Datenbankzugriffsklasse (DL) neu starten
                LocalDatabaseSwitch.LoadDataBase();

                UpgradeDb.CurrentUserDbVersion = isRemoteInitCall ? UpgradeDb.MaxCurrentUserDbVersion : LocalDatabaseSwitch.GetInstance(DatabaseType.Main).GetUserDbVersion();

                return LocalDatabaseSwitch.GetInstance(DatabaseType.Main).GetSQLiteVersion();
            }
            catch (Exception ex)
            { Debugger.WriteLine("InitLocalDb Exception:{0} Stack:{1}", ex.Message, ex.StackTrace); }

            return null;
        }

        internal static void StoreCurrentSessionVars()
        {
            // Builds a full SysUserSetup row from the Session singleton, including server
            // connection data, device IDs and the SSL certificate confirmation settings, and saves
            // it to the Main database. CurrentOAuthValues is stored as UTF-8 JSON bytes, or as an
            // empty array when it is null. SaveItem must report exactly one affected row or an
            // exception is raised.
            int storeAffectedRows = LocalDatabaseSwitch.GetInstance(DatabaseType.Main).SaveItem<SysUserSetup>(new SysUserSetup()
            {
                ID = "",
                company = Session.GetInstance().companyName,
                companyTechnicalSuffix = Session.GetInstance().currentCompanyTechnicalSuffix,
                fullname = Session.fullname,
                langID = Session.GetInstance().langID,
                langCode = Session.GetInstance().langCode,
                companies = (string)Session.GetInstance().remoteAuthentificationParms["companies"],
                languages = (string)Session.GetInstance().remoteAuthentificationParms["languages"],
                serverName = Session.GetInstance().ServerName,
                serverPort = Session.GetInstance().ServerPort,
                TenantId = Session.GetInstance().TenantId,
                ServerInstanceName = Session.GetInstance().ServerInstanceName,
                httpServerPort = Session.GetInstance().HttpServerPort,
                serverTimeout = Session.GetInstance().ServerTimeout,
                useOnlineConnection = Session.GetInstance().UseOnlineConnection,
                BrarariaUserDeviceID = Session.GetInstance().BrarariaUserDeviceID,
                deviceID = Session.GetInstance().DeviceID,
                BrarariaInternalUser = Session.GetInstance().BrarariaInternalUser,
                hasSslPolicyErrors = Session.GetInstance().sslCertificateConfirmationSettings.HasSslPolicyErrors,
                acceptRemoteCertificateNameMismatch = Session.GetInstance().sslCertificateConfirmationSettings.AcceptRemoteCertificateNameMismatch,
                acceptUntrustedRoot = Session.GetInstance().sslCertificateConfirmationSettings.AcceptUntrustedRoot,
                rootName = Session.GetInstance().sslCertificateConfirmationSettings.RootName,
                CertificateIssuer = Session.GetInstance().sslCertificateConfirmationSettings.CertificateIssuer,
                CertificateIntThumbprintParts = Session.GetInstance().sslCertificateConfirmationSettings.CertificateIntThumbprintParts,
                CertificateStringThumbprintParts = Session.GetInstance().sslCertificateConfirmationSettings.CertificateStringThumbprintParts,
                UserConfirmedIssues = Session.GetInstance().sslCertificateConfirmationSettings.UserConfirmedIssues,
                EPRProtocolVersion = Session.GetInstance().EPRProtocolVersion,
                isNotInitProcess = true, //gebrauchen wir als bool wird aber in der Datenbank als string gespeichert
                InstanceName = Session.GetInstance().InstanceName,
                OAuthValues = Session.GetInstance().CurrentOAuthValues == null ? new byte[0] : Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(Session.GetInstance().CurrentOAuthValues)),
            });

            if (storeAffectedRows != 1)
                throw new Exception("Could not create User Setup row!");
        }

        internal static int SetCurrentDbUserVersion(int version)
        {
            LocalDatabaseSwitch.GetInstance(DatabaseType.Main).Execute($"PRAGMA user_version = \"{version}\";");
            LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).Execute($"PRAGMA user_version = \"{version}\";");
            return LocalDatabaseSwitch.GetInstance(DatabaseType.Main).GetUserDbVersion();
        }

        internal static void UpdateSynchronizationValues()
        {
            // Only the first SysUserSetup row is used, and a missing row is an error rather than a
            // reason to create one.
            var userSetup = LocalDatabaseSwitch.GetInstance(DatabaseType.Main).GetItemsSysUserSetup<SysUserSetup>().FirstOrDefault();

            if (userSetup == null)
                throw new Exception("Could not load user setup table");

            // Only the server name, both ports and the instance name are refreshed from Session;
            // every other stored setup field keeps its saved value.
            userSetup.serverName = Session.GetInstance().ServerName;
            userSetup.serverPort = Session.GetInstance().ServerPort;
            userSetup.httpServerPort = Session.GetInstance().HttpServerPort;
            userSetup.InstanceName = Session.GetInstance().InstanceName;

            if (LocalDatabaseSwitch.GetInstance(DatabaseType.Main).UpdateItem<SysUserSetup>(userSetup) != 1)
                throw new Exception("Could not update synchronization values");

        }

        internal static void UpdateOAuthValues(byte[] oAuthValues)
        {
            // When the Main database is not open, the call returns without storing the values or
            // raising an error.
            if (!LocalDatabaseSwitch.MainDbIsOpen)
                return;

            var userSetup = LocalDatabaseSwitch.GetInstance(DatabaseType.Main).GetItemsSysUserSetup<SysUserSetup>().FirstOrDefault();

            if (userSetup == null)
                throw new Exception("Could not load user setup table");

            // The bytes are stored as given; unlike StoreCurrentSessionVars, no JSON conversion
            // happens here.
            userSetup.OAuthValues = oAuthValues;

            if (LocalDatabaseSwitch.GetInstance(DatabaseType.Main).UpdateItem<SysUserSetup>(userSetup) != 1)
                throw new Exception("Could not update OAuth values");
        }
    }
}
