/*
 * Keeps a per-device list of known logins in a serialized User.xml file in the private device
 * folder, and answers login, instance and database questions from it. Most operations follow the
 * same path: check that the file exists, load the whole Users document, find entries by DbName or
 * by an Instance key of the form user:server:port, change fields in memory, then write the whole
 * document back. Loads and saves each run under one shared lock. A load that fails replaces the
 * file with an empty document, after first trying to copy the old file to a timestamped backup.
 * Some methods also read or write the Session singleton and the main local database. The last two
 * methods keep text constants in a separate JSON file.
 */
namespace LannoVex.UserManagement
{
    using Brararia.AppTranslation;
    using LannoVex.BL;
    using LannoVex.FileManager;
    using LannoVex.internalTable;
    using LannoVex.SQLite;
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    /// <summary>
    /// All state is the static path and lock, so creating an instance adds nothing except setting
    /// the path again.
    /// </summary>
    internal class UserManager
    {
        /// <summary>
        /// Shared by SaveToXml and LoadUserConfigDocument so that only one file read or write runs
        /// at a time. Each load and each save takes the lock on its own, so a caller's load, change
        /// and save sequence is not one locked unit. Monitor locks are re-entrant, which lets the
        /// failed-load path call SaveToXml while it still holds the lock.
        /// </summary>
        private static readonly object Locker = new object();

        /// <summary>
        /// Chosen from the stored entry: an entry with no DbInfo is handled as V1, which compares a
        /// stored password hash, and one with DbInfo is handled as V2.
        /// </summary>
        private enum LocalLoginType
        {
            V1,
            V2,
        }

        /// <summary>
        /// Full path of the user config file; set once by the static initializer and again by the
        /// constructor to the same result.
        /// </summary>
        private static string UserXmlPath { get; set; } = FileManagement.GetPrivateDeviceFolder("User.xml");

        public UserManager()
        {
            UserXmlPath = FileManagement.GetPrivateDeviceFolder("User.xml");
        }

        /// <summary>
        /// Reports whether a stored entry matches the login, without checking the password or
        /// changing the file.
        /// </summary>
        public static bool CheckUserLoginDataExistsInConfigXml(LoginParameter loginParameter)
        {
            Debugger.WriteLine(LoggingType.UserManagement, "Called CheckUserLoginDataExistsInConfigXML");


            if (!CheckUserConfigXmlExists())
            {
                return false;
            }

            Users users = LoadUserConfigDocument();

            if (string.IsNullOrEmpty(loginParameter.InstanceName))
            {
                // Compares the full key in lower case, so user admin on Host.Example port 443
                // matches a stored "Admin:host.example:443".
                return users.User.Any(x => x.Instance.ToLower() == $"{loginParameter.UserName.ToLower()}:{loginParameter.ServerName.ToLower()}:{loginParameter.ServerPort}");
            }
            else
            {
                // With an instance name, the name must match exactly and case-sensitively, and
                // only the user part of Instance is compared, so server and port may differ.
                // Entries without an InstanceName are skipped.
                return users.User.Where(x => x.InstanceName != null).Any(x => x.InstanceName.Equals(loginParameter.InstanceName) && x.Instance.ToLower().StartsWith(loginParameter.UserName.ToLower() + ":"));
            }
        }

        /// <summary>
        /// Checks if the user already exists in the local user config, if yes we provide info about userDB
        /// </summary>
        /// <param name="loginParameter"></param>
        /// <returns></returns>
        public static LoginParameter CheckUserExistsInConfigXml(LoginParameter loginParameter)
        {
            // Finds the stored entry for the login and runs the local check. The outcome is
            // reported through LocalUserExistsInXml and LocalAuthCheckSuccess on the same object
            // that is returned.
            Debugger.WriteLine(LoggingType.UserManagement, "Called CheckUserExistsInConfigXML");

            if (!CheckUserConfigXmlExists())
            {
                return loginParameter;
            }

            Users users = LoadUserConfigDocument();

            // The reset check runs after the load, so by this point an unreadable file has already
            // been replaced by LoadUserConfigDocument.
            if (loginParameter.IsResetRequestProcess)
            {
                return loginParameter;
            }

            // Without a DbName, the entry is first found by instance using the same two key rules
            // as CheckUserLoginDataExistsInConfigXml, and its DbName is copied in; the lookup that
            // follows is by DbName.
            if (string.IsNullOrEmpty(loginParameter.DbName))
            {
                var userByInstance = !string.IsNullOrEmpty(loginParameter.InstanceName) ?
                    users.User.Where(x => x.InstanceName != null).FirstOrDefault(x => x.InstanceName.Equals(loginParameter.InstanceName) && x.Instance.ToLower().StartsWith(loginParameter.UserName.ToLower() + ":")) :
                    users.User.FirstOrDefault(x => x.Instance.ToLower() == $"{loginParameter.UserName.ToLower()}:{loginParameter.ServerName.ToLower()}:{loginParameter.ServerPort}");

                if (userByInstance != null)
                {
                    loginParameter.DbName = userByInstance.DbName;
                }
            }

            var user = users.User.FirstOrDefault(x => x.DbName == loginParameter.DbName);

            if (user != null)
            {
                // A null DbInfo casts 0 to V1; any other value casts 1 to V2.
                switch ((LocalLoginType)(user.DbInfo == null ? 0 : 1))
                {
                    case LocalLoginType.V1:
                        // Sets PwCrypt to the SHA-1 value of the entered password with an empty
                        // second argument, then compares it exactly to the stored UserPassword
                        // string.
                        loginParameter = GetSha1HashValues(loginParameter);

                        if (user.UserPassword == loginParameter.PwCrypt)
                        {
                            loginParameter.LocalUserExistsInXml = true;
                            loginParameter.LocalAuthCheckSuccess = true;
                            loginParameter.BundleVersion = user.BundleVersion;
                            loginParameter.UserProperties = user;

                            // Marks this entry as the last active one and clears the flag on every
                            // entry with a different DbName.
                            user.LastActiveInstance = true;
                            foreach (var item in users.User.Where(x => x.DbName != loginParameter.DbName))
                            {
                                item.LastActiveInstance = false;
                            }
                            SaveToXml(users);

                            return loginParameter;
                        }
                        else
                        {
                            // A wrong password still reports the entry as existing, so callers can
                            // tell an unknown login from a failed one; nothing is saved.
                            loginParameter.LocalUserExistsInXml = true;
                            loginParameter.LocalAuthCheckSuccess = false;
                            return loginParameter;
                        }
                    // This branch sets success without a password comparison in this method and
                    // only tracks whether the active flags change.
                    case LocalLoginType.V2:
                        try
                        {
                            bool saveNeeded = false;

                            loginParameter.LocalUserExistsInXml = true;
                            loginParameter.LocalAuthCheckSuccess = true;
                            loginParameter.BundleVersion = user.BundleVersion;
                            loginParameter.UserProperties = user;
                            if (!user.LastActiveInstance)
                            {
                                saveNeeded = true;
                            }

                            user.LastActiveInstance = true;
                            foreach (var item in users.User.Where(x => x.DbName != loginParameter.DbName))
                            {
                                if (!saveNeeded && item.LastActiveInstance)
                                {
                                    saveNeeded = true;
                                }

                                item.LastActiveInstance = false;
                            }

                            // Writes only when a flag actually changed. For example, with three
                            // entries where this one is already active and the other two are
                            // inactive, saveNeeded stays false and the file is not touched.
                            if (saveNeeded)
                            {
                                SaveToXml(users);
                            }

                            return loginParameter;

                        }
                        catch (Exception e)
                        {
                            Debugger.WriteLine(LoggingType.UserManagementException, "Called CheckUserExistsInConfigXML exception:{0}", e.Message);

                            // On any exception the entry is still reported as existing, but the
                            // local check as failed.
                            loginParameter.LocalUserExistsInXml = true;
                            loginParameter.LocalAuthCheckSuccess = false;
                            return loginParameter;
                        }
                    default:
                        break;
                }
            }

            // Reached when no entry has the resolved DbName: every entry loses LastActiveInstance
            // and the file is rewritten, so no stored login stays marked active.
            foreach (var item in users.User)
            {
                item.LastActiveInstance = false;
            }
            SaveToXml(users);

            return loginParameter;
        }

        /// <summary>
        /// Delete db
        /// </summary>
        /// <param name="dbName"></param>
        /// <returns></returns>
        public static bool DeleteDb(string dbName)
        {
            // Removes the config entry for dbName and deletes its files; a null or empty dbName,
            // or no match, returns false without changes.
            Debugger.WriteLine(LoggingType.UserManagement, "Called DeleteDb");


            if (!CheckUserConfigXmlExists())
            {
                return false;
            }

            Users users = LoadUserConfigDocument();

            if (!users.User.Any())
            {
                return false;
            }

            // Copied to an array so the list can be changed inside the loop.
            var usersByDb = users.User.Where(x => x.DbName == dbName).ToArray();
            foreach (var userByDb in usersByDb)
            {
                if (!string.IsNullOrEmpty(dbName))
                {
                    // File and cache deletion run on a started Task that is not awaited, so the
                    // config can be saved and the method can return before the files are gone.
                    new System.Threading.Tasks.Task(() =>
                    {
                        DeleteDbFiles(DatabasePathBuilding.DatabaseFilePath, dbName);
                        Debugger.WriteLine(LoggingType.UserManagement, "Called DeleteDb -> fileToDelete:{0}", dbName);
                        //  Cache Löschen
                        FileManagement.DeleteDbCacheFolder(dbName);
                    }).Start();

                    users.User.Remove(userByDb);

                    // Returns the save result right after the first matching entry, so any further
                    // entries with the same DbName stay in the file.
                    return SaveToXml(users);
                }
            }
            return false;
        }

        /// <summary>
        /// Deletes db's, where the Complete State is set to false.
        /// This removes db's, that are incompletly downloaded or created in an erroneous way.
        /// </summary>
        internal static void DeleteUnfinishedDbs()
        {
            // Exceptions from loading, deleting or saving are logged and not rethrown.
            try
            {
                Debugger.WriteLine(LoggingType.UserManagement, "Called DeleteUnfinishedDbs");


                if (!CheckUserConfigXmlExists())
                {
                    return;
                }

                Users users = LoadUserConfigDocument();

                if (!users.User.Any())
                {
                    return;
                }

                bool saveNeeded = false;
                // Entries with InitComplete false are the ones AddNewUserToUserConfigXml creates
                // that UpdateInitComplete has not yet marked.
                var usersByUnfinishedDbs = users.User.Where(x => !x.InitComplete).ToArray();
                foreach (var user in usersByUnfinishedDbs)
                {
                    // Files are deleted synchronously here; an entry with an empty DbName is still
                    // removed from the config.
                    if (!string.IsNullOrEmpty(user.DbName))
                    {
                        DeleteDbFiles(DatabasePathBuilding.DatabaseFilePath, user.DbName);
                        Debugger.WriteLine(LoggingType.UserManagement, "Called DeleteUnfinishedDbs -> fileToDelete:{0}", user.DbName);
                    }

                    users.User.Remove(user);
                    saveNeeded = true;

                }
                if (saveNeeded)
                {
                    SaveToXml(users);
                }
            }
            catch (Exception e)
            {
                Debugger.WriteLine(LoggingType.UserManagement, "Called DeleteUnfinishedDbs exception:{0}", e.Message);
            }
        }

        /// <summary>
        /// Encapsulated method to handle all db file deletion physically (db, config, journal etc.)
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="fileName"></param>
        private static void DeleteDbFiles(string filePath, string fileName)
        {
            // Deletes up to five files per database name: for db1 these are db1.db3,
            // db1.db3-journal, db1_sync.db3, db1_sync.db3-journal and db1.config. Missing files
            // are skipped; an error from File.Delete reaches the caller.
            var fileToDelete1 = Path.Combine(filePath, fileName + ".db3");
            if (File.Exists(fileToDelete1))
            {
                File.Delete(fileToDelete1);
            }
            var fileToDelete2 = Path.Combine(filePath, fileName + ".db3-journal");
            if (File.Exists(fileToDelete2))
            {
                File.Delete(fileToDelete2);
            }
            var fileToDelete3 = Path.Combine(filePath, fileName + "_sync.db3");
            if (File.Exists(fileToDelete3))
            {
                File.Delete(fileToDelete3);
            }
            var fileToDelete4 = Path.Combine(filePath, fileName + "_sync.db3-journal");
            if (File.Exists(fileToDelete4))
            {
                File.Delete(fileToDelete4);
            }
            var fileToDelete5 = Path.Combine(filePath, fileName + ".config");
            if (File.Exists(fileToDelete5))
            {
                File.Delete(fileToDelete5);
            }
        }

        internal static void UpdateInitComplete(string dbName)
        {
            // Loads without the existence check, so a missing or unreadable file is first replaced
            // with a new empty document by LoadUserConfigDocument.
            Users users = LoadUserConfigDocument();
            if (!users.User.Any())
            {
                return;
            }
            Debugger.WriteLine(LoggingType.UserManagement, "Called UpdateInitComplete");
            var user = users.User.FirstOrDefault(x => x.DbName == dbName);
            if (user == null)
            {
                return;
            }
            user.InitComplete = true;
            SaveToXml(users);
            // Keeps the session flag in step with the file when the finished database is the
            // session's own, so CheckDbIsCompleteInitialized can answer from the session.
            if (dbName == Session.GetInstance().dbName)
                Session.GetInstance().InitComplete = true;
        }

        /// <summary>
        /// Rebuilds the Instance key of the entry that matches both instance name and DbName from
        /// the session UN and the new server and port; server host2 and port 8443 give
        /// &lt;UN&gt;:host2:8443.
        /// </summary>
        internal static void UpdateInstance(string dbName, string instanceName, string server, int tcpPort)
        {
            Users users = LoadUserConfigDocument();
            if (!users.User.Any())
            {
                return;
            }
            Debugger.WriteLine(LoggingType.UserManagement, "Called UpdateInitComplete");
            var user = users.User.FirstOrDefault(x => x.InstanceName == instanceName && x.DbName == dbName);
            if (user == null)
            {
                return;
            }
            user.Instance = $"{Session.GetInstance().UN}:{server}:{tcpPort}";
            SaveToXml(users);
        }

        internal static bool CheckDbIsCompleteInitialized(string dbName)
        {
            // A true session flag is used without reading the file; a false one is refreshed from
            // the entry with this DbName. Without such an entry the flag stays false and false is
            // returned.
            if (Session.GetInstance().InitComplete)
            {
                return true;
            }
            Debugger.WriteLine(LoggingType.UserManagement, "Called CheckDbIsCompleteInitialized");
            Users users = LoadUserConfigDocument();
            if (!users.User.Any())
            {
                return false;
            }

            var user = users.User.FirstOrDefault(x => x.DbName == dbName);
            if (user != null)
            {
                Session.GetInstance().InitComplete = user.InitComplete;
            }

            return Session.GetInstance().InitComplete;
        }

        /// <summary>
        /// Gets all available instances stored in UserConfig
        /// </summary>
        /// <returns></returns>
        public static List<LocalUserXmlInfo> GetInstances()
        {
            Debugger.WriteLine(LoggingType.UserManagement, "Called GetInstances");


            // Unlike the other readers, this creates the missing file as an empty document, so
            // later calls find a file.
            if (!CheckUserConfigXmlExists())
            {
                var newEmptyUsers = new Users();
                SaveToXml(newEmptyUsers);
                return new List<LocalUserXmlInfo>();
            }

            Users users = LoadUserConfigDocument();

            if (!users.User.Any())
            {
                return new List<LocalUserXmlInfo>();
            }

            // Lists only entries with InitComplete, so logins whose first setup did not finish
            // stay hidden; ExistLocal is set to true because every result comes from this file.
            return users.User.Where(x => x.InitComplete).Select(x => new LocalUserXmlInfo
            {
                UserName = x.UserName,
                LastActiveInstance = x.LastActiveInstance,
                FullName = x.Fullname,
                Instance = x.Instance,
                BundleVersion = x.BundleVersion,
                DbName = x.DbName,
                ExistLocal = true,
                BiometricLoginActivated = x.BiometricLoginActivated,
                InstanceName = x.InstanceName
            }).ToList();
        }

        public static void AddNewUserToUserConfigXml(LoginParameter loginParameter)
        {
            Debugger.WriteLine(LoggingType.UserManagement, "Called AddNewUserToUserConfigXML");

            // Creates the file if it is missing and throws if that fails; CreateNewUserConfig
            // first tries to back up any existing file.
            if (!CheckUserConfigXmlExists() && !CreateNewUserConfig())
            {
                throw new Exception("####100010####");
            }

            Users users = LoadUserConfigDocument();

            // GetSha1HashValues changes and returns the same LoginParameter, so
            // passwordSeal.DbName and Fullname are the values already on loginParameter.
            var passwordSeal = GetSha1HashValues(loginParameter);

            if (users.User == null)
            {
                users.User = new List<User>();
            }

            // The new entry starts with InitComplete false, which keeps it out of GetInstances and
            // lets DeleteUnfinishedDbs remove it until UpdateInitComplete marks it. Instance keeps
            // the entered casing, which the lower-case lookups allow for. Whether DbInfo is null
            // decides V1 or V2 in CheckUserExistsInConfigXml.
            users.User.Add(new User()
            {
                UserName = loginParameter.UserName,
                LastActiveInstance = true,
                InitComplete = false,
                DbName = passwordSeal.DbName,
                Fullname = passwordSeal.Fullname,
                Instance = $"{loginParameter.UserName}:{loginParameter.ServerName}:{loginParameter.ServerPort}",
                BundleVersion = loginParameter.BundleVersion,
                DbInfo = loginParameter.EncryptDbPasswordData,
                InstanceName = loginParameter.InstanceName
            });

            if (users.User != null)
            {
                SaveToXml(users);
            }

            // Checks again after saving and throws if the file still does not exist.
            if (!CheckUserConfigXmlExists())
            {
                throw new Exception("####100011####");
            }
        }

        internal static void UpdateUserConfigWithBrandingInformation(Branding brandingInfos)
        {
            Debugger.WriteLine(LoggingType.UserManagement, "Called UpdateUserConfigWithBrandingInformation");

            try
            {
                // A null branding and a missing file both leave the config untouched; any
                // exception produces a crash report instead of propagating.
                if (brandingInfos == null)
                {
                    return;
                }

                bool saveNeeded = false;

                if (!CheckUserConfigXmlExists())
                {
                    return;
                }

                Users users = LoadUserConfigDocument();

                User user = users.User.FirstOrDefault(x => x.DbName == brandingInfos.DbName);
                // Only an entry that already has branding is updated. The file is written only
                // when one of the compared start-menu fields differs; otherwise the replacement
                // stays in memory and is discarded with the loaded document.
                if (user?.Branding != null)
                {
                    saveNeeded = user.Branding.Startmenu_top_bg_color != brandingInfos.Startmenu_top_bg_color ||
                        user.Branding.Startmenu_bottom_bg_color != brandingInfos.Startmenu_bottom_bg_color ||
                        user.Branding.Startmenu_field_color != brandingInfos.Startmenu_field_color ||
                        user.Branding.Startmenu_field_bg_color != brandingInfos.Startmenu_field_bg_color ||
                        user.Branding.Startmenu_btn_press_bg_color != brandingInfos.Startmenu_btn_press_bg_color ||
                        user.Branding.Startmenu_btn_press_text_color != brandingInfos.Startmenu_btn_press_text_color ||
                        user.Branding.Startmenu_btn_hover_bg_color != brandingInfos.Startmenu_btn_hover_bg_color ||
                        user.Branding.Startmenu_btn_hover_text_color != brandingInfos.Startmenu_btn_hover_text_color ||
                        user.Branding.Startmenu_logo != brandingInfos.Startmenu_logo || user.Branding.Startmenu_logo_width != brandingInfos.Startmenu_logo_width ||
                        user.Branding.Startmenu_logo_height != brandingInfos.Startmenu_logo_height;


                    user.Branding = brandingInfos;
                }

                if (saveNeeded)
                {
                    SaveToXml(users);
                }
            }
            catch (Exception e)
            {
                Debugger.CreateDirectCrashReportFile(e, LoggingType.UserManagementException + ":UpdateUserConfigWithBrandingInformation");
            }
        }

        internal static Branding TryToGetBrandingInformation(string dbName)
        {
            Debugger.WriteLine(LoggingType.UserManagement, "Called TryToGetBrandingInformation");

            // Returns null when the file is missing, no entry matches dbName, the entry has no
            // branding, or loading throws.
            if (!CheckUserConfigXmlExists())
            {
                return null;
            }

            try
            {
                Users users = LoadUserConfigDocument();

                User user = users.User.FirstOrDefault(x => x.DbName == dbName);
                if (user?.Branding != null)
                {
                    return user.Branding;
                }
            }
            catch (Exception e)
            {
                Debugger.WriteLine(LoggingType.UserManagementException, "TryToGetBrandingInformation, exception:{0}", e.Message);
            }

            return null;
        }

        /// <summary>
        /// Returns false when the file or entry is missing, and true once the flag has been set and
        /// SaveToXml has been called; SaveToXml reports its own errors through a crash report.
        /// </summary>
        internal static bool UpdateConfigWithBiometricLoginPassword(string dbName, bool activated)
        {
            if (!CheckUserConfigXmlExists())
            {
                return false;
            }

            Users users = LoadUserConfigDocument();

            User user = users.User.FirstOrDefault(x => x.DbName == dbName);
            if (user == null)
            {
                return false;
            }

            try
            {
                user.BiometricLoginActivated = activated;

                SaveToXml(users);

                return true;
            }
            catch (Exception e)
            {
                Debugger.CreateDirectCrashReportFile(e, LoggingType.UserManagementException + ":UpdateConfigWithBiometricLoginPassword");
            }

            return false;
        }

        /// <summary>
        /// Reads the flag from the entry with this DbName; a missing file or entry counts as not
        /// activated.
        /// </summary>
        internal static bool CheckConfigWithBiometricLoginPasswordIsActivated(string dbName)
        {
            if (!CheckUserConfigXmlExists())
            {
                return false;
            }

            Users users = LoadUserConfigDocument();

            User user = users.User.FirstOrDefault(x => x.DbName == dbName);
            if (user == null)
            {
                return false;
            }

            try
            {
                return user.BiometricLoginActivated;
            }
            catch (Exception e)
            {
                Debugger.CreateDirectCrashReportFile(e, LoggingType.UserManagementException + ":UpdateConfigWithBiometricLoginPassword");
            }

            return false;
        }

        /// <summary>
        /// Removes only User.xml; database files and timestamped backups stay on disk.
        /// </summary>
        public static void DeleteUserConfigXml()
        {
            Debugger.WriteLine(LoggingType.UserManagement, "Called DeleteUserConfig");

            if (File.Exists(UserXmlPath))
            {
                File.Delete(UserXmlPath);
            }
        }

        private static bool CreateNewUserConfig()
        {
            // Used both for a missing file and for an unreadable one; the backup runs first, so an
            // existing file is copied before SaveToXml overwrites it.
            TryToCreateUserXmlFileBackup();

            Debugger.WriteLine(LoggingType.UserManagement, "Called CreateNewUserConfig");


            return SaveToXml(new Users());
        }

        private static void TryToCreateUserXmlFileBackup()
        {
            if (!CheckUserConfigXmlExists())
            {
                return;
            }

            try
            {
                Debugger.WriteLine(LoggingType.UserManagement, "Called TryToCreateUserXmlFileBackup");


                // The backup name puts the local time, down to milliseconds, in front of
                // _User.xml, so each copy sits beside the live file. A failed copy is logged, and
                // the caller still goes on to overwrite the file.
                File.Copy(UserXmlPath, FileManagement.GetPrivateDeviceFolder($"{DateTime.Now.ToString("yyyyMMdd-HHmmssfff")}_User.xml"));
            }
            catch (Exception e)
            {
                Debugger.CreateDirectCrashReportFile(e, LoggingType.UserManagementException + ":TryToCreateUserXmlFileBackup");
            }
        }

        /// <summary>
        /// Update username, this function is needed if the person attribute
        /// fullname has changed
        /// </summary>
        /// <param name="newUserName"></param>
        internal static void UpdateUsername(string newUserName)
        {
            // Updates the current session entry's display name in three places, in order: the
            // config file, the first SysUserSetup row of the main local database, and
            // Session.fullname. If the database step throws, the file is already saved and the
            // session value stays unchanged.
            Debugger.WriteLine(LoggingType.UserManagement, "Called UpdateUsername");


            if (!CheckUserConfigXmlExists())
            {
                return;
            }

            Users users = LoadUserConfigDocument();
            User user = users.User.FirstOrDefault(x => x.DbName == Session.GetInstance().dbName);

            if (user == null)
            {
                return;
            }
            try
            {

                user.Fullname = newUserName;
                SaveToXml(users);

                var userSetup = DL.LocalDatabaseSwitch.GetInstance(DatabaseType.Main).GetItemsSysUserSetup<SysUserSetup>().FirstOrDefault();
                if (userSetup != null)
                {
                    userSetup.fullname = newUserName;
                    DL.LocalDatabaseSwitch.GetInstance(DatabaseType.Main).UpdateItem(userSetup);
                }

                Session.fullname = newUserName;
            }
            catch (Exception e)
            {
                Debugger.CreateDirectCrashReportFile(e, LoggingType.UserManagementException + ":UpdateUsername");
            }
        }

        /// <summary>
        /// Checks if updated login credentials are existing that needs to be updated also in the user config xml file.
        /// </summary>
        internal static void CheckNeedsUpdateUserCredentialsInXmlConfig()
        {
            // Runs only when the session has pending credential changes. In encryption mode it
            // writes the new session user name into the Instance key, re-encrypts the stored
            // DbInfo from the old password to the new one, and puts the resulting database
            // password into the session.
            Debugger.WriteLine(LoggingType.UserManagement, "Called CheckNeedsUpdateUserCredentialsInXmlConfig");

            if (!Session.GetInstance().CredentialsUpdateAfterSuccessfulRemoteLogin.NeedUpdateCredentials)
            {
                return;
            }

            if (!CheckUserConfigXmlExists())
            {
                return;
            }

            Users users = LoadUserConfigDocument();
            User user = users.User.FirstOrDefault(x => x.DbName == Session.GetInstance().dbName);

            if (user == null)
            {
                return;
            }
            else
            {
                try
                {
                    if (Session.GetInstance().UseDbPasswordPerEncryption)
                    {
                        if (user.Instance != null)
                        {
                            // Keeps server and port and replaces only the user part, so
                            // old:srv:443 becomes <UN>:srv:443; a key with fewer than three parts
                            // throws and ends in the catch.
                            var tokens = user.Instance.Split(':');
                            user.Instance = Session.GetInstance().UN + ":" + tokens[1] + ":" + tokens[2];
                        }

                        var cryptResult = Cryptor.SetNewEncryptDbKeyDataPassword(user.DbInfo, Session.GetInstance().CredentialsUpdateAfterSuccessfulRemoteLogin.OldPassword, Session.GetInstance().pw);
                        Session.GetInstance().DbPassword = cryptResult.DbPassword;
                        user.DbInfo = cryptResult.EncryptDbPasswordData;

                        SaveToXml(users);
                    }
                }
                catch (Exception e)
                {
                    Debugger.WriteLine(LoggingType.UserManagementException, "CheckNeedsUpdateUserCredentialsInXmlConfig, exception:{0}", e.Message);
                }
            }

            // The pending update is cleared even after a logged exception, but not when the method
            // returned early for a missing file or entry.
            Session.GetInstance().CredentialsUpdateAfterSuccessfulRemoteLogin = null;
        }

        /// <summary>
        /// Serializes the whole document and overwrites the file; on any error it writes a crash
        /// report and returns false.
        /// </summary>
        private static bool SaveToXml(Users def)
        {
            Debugger.WriteLine(LoggingType.UserManagement, "Called SaveXML");

            lock (Locker)
            {
                try
                {
                    File.WriteAllText(UserXmlPath, Serializer.Serialize(def));
                    return true;
                }
                catch (Exception e)
                {
                    Debugger.CreateDirectCrashReportFile(e, LoggingType.UserManagementException + ":SaveToXml");
                }

                return false;
            }
        }

        /// <summary>
        /// On a read or parse failure it writes a crash report, replaces the file with an empty
        /// document after a backup attempt, and reads that back; an error on this second read is
        /// not caught here.
        /// </summary>
        private static Users LoadUserConfigDocument()
        {
            Debugger.WriteLine(LoggingType.UserManagement, "Called LoadUserConfigDocument");

            lock (Locker)
            {
                try
                {
                    return Serializer.Deserialize<Users>(File.ReadAllText(UserXmlPath));
                }
                catch (Exception e)
                {
                    Debugger.CreateDirectCrashReportFile(e, LoggingType.UserManagementException + ":LoadUserConfigDocument");
                }

                CreateNewUserConfig();
                return Serializer.Deserialize<Users>(File.ReadAllText(UserXmlPath));
            }
        }

        /// <summary>
        /// Checks only that the file is present, not that its content can be read.
        /// </summary>
        private static bool CheckUserConfigXmlExists()
        {
            var result = File.Exists(UserXmlPath);
            Debugger.WriteLine(LoggingType.UserManagement, "Called CheckUserConfigXMLExists, result:{0}", result);

            return result;
        }

        /// <summary>
        /// Changes the given object by setting PwCrypt and returns that same object.
        /// </summary>
        private static LoginParameter GetSha1HashValues(LoginParameter userInput)
        {
            userInput.PwCrypt = Cryptor.GetSHA1HashValue(userInput.Password, string.Empty);

            return userInput;
        }

        /// <summary>
        /// Stores the constants as JSON in TextConstant.json in the private device folder; a null
        /// argument writes nothing, and errors are only logged.
        /// </summary>
        internal static void WriteLocalTextConstantConfig(TextConstant extractConstants)
        {
            try
            {
                string fileLocation = FileManagement.GetPrivateDeviceFolder("TextConstant.json");

                if (extractConstants != null)
                {
                    FileManagement.WriteTextToFile(fileLocation, Newtonsoft.Json.JsonConvert.SerializeObject(extractConstants));
                }
            }
            catch (Exception e)
            {
                Debugger.WriteLine("UserManager->WriteLocalTextConstantConfig, exception:" + e.Message + ", stack:" + e.StackTrace);
            }
        }

        /// <summary>
        /// Returns null both when the file does not exist and when reading or parsing fails, so
        /// callers cannot tell the two apart.
        /// </summary>
        internal static TextConstant LoadLocalTextConstantConfig()
        {
            string fileLocation = FileManagement.GetPrivateDeviceFolder("TextConstant.json");

            try
            {
                if (FileManagement.CheckFileExist(fileLocation).Exist)
                {
                    return JsonConvert.DeserializeObject<TextConstant>(FileManagement.ReadAllTextFromFile(fileLocation));
                }
                return null;
            }
            catch (Exception e)
            {
                Debugger.WriteLine("UserManager->LoadLocalTextConstantConfig, exception:" + e.Message + ", stack:" + e.StackTrace);
                return null;
            }
        }
    }
}
