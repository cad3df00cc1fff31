/*
 * Exposes the local user setup, login instances, branding and feature flags to the UI, and runs
 * the cancel and logout sequences for background work. Setup reads and writes go through the first
 * SysUserSetup row of the main local database, and the company and language setters write each new
 * value to both that row and the current Session. The cancel and logout methods switch the TCP
 * connection offline, stop new background entries or clear the sync priority queue, then poll
 * every 250 ms until that queue drains before closing the session and calling back. PrepareLogout
 * also saves branding and translation data before the session closes.
 */
using Brararia.AppTranslation;
using LannoVex.BL;
using static LannoVex.BL.LoginMainProcess;
using LannoVex.DL;
using LannoVex.FileManager;
using LannoVex.RemoteManager;
using LannoVex.SQLite;
using LannoVex.TaskManagement;
using LannoVex.TaskManagement.BackgroundProcessingQueue;
using LannoVex.TaskManagement.Sub_Processes;
using LannoVex.UserManagement;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace LannoVex.UI
{
    /// <summary>
    /// Holds no state of its own; every call reads the local database, the Session singleton,
    /// UserManager or the sync task queue afresh.
    /// </summary>
    public class UIUserManagement
    {
        /// <summary>
        /// Uses only the first SysUserSetup row and throws when there is none, so every caller
        /// below fails with an exception rather than getting null when the setup is missing.
        /// </summary>
        private internalTable.SysUserSetup GetSetup()
        {
            var setup = DL.LocalDatabaseSwitch.GetInstance(SQLite.DatabaseType.Main).GetItemsSysUserSetup<internalTable.SysUserSetup>().FirstOrDefault();
            if (setup == null)
            {
                throw new Exception("could not load user setup");
            }
            return setup;
        }

        /// <summary>
        /// Unlike GetSetup this does not throw: with no setup row it returns DateTime.MinValue.
        /// </summary>
        internal System.DateTime LastInitSyncCompleteMessageDateTime()
        {
            return DL.LocalDatabaseSwitch.GetInstance(SQLite.DatabaseType.Main).GetItemsSysUserSetup<internalTable.SysUserSetup>().FirstOrDefault()?.Last_InitSyncComp_Message ?? System.DateTime.MinValue;
        }

        /// <summary>
        /// Checks that the database is open first and returns DateTime.MinValue when it is closed,
        /// so the UI can bind to this at any time.
        /// </summary>
        public System.DateTime LastInitSyncCompleteMessageDT => UIDataBase.CheckDBIsOpen() ? LastInitSyncCompleteMessageDateTime() : System.DateTime.MinValue;

        /// <summary>
        /// Returns an empty string when the database is closed, and otherwise the timestamp
        /// formatted with DateTime.ToString and the current culture.
        /// </summary>
        public string LastInitSyncCompleteMessageStrg => UIDataBase.CheckDBIsOpen() ? LastInitSyncCompleteMessageDateTime().ToString() : "";

        /// <summary>
        /// Parses the stored companies JSON and reads its "obj" array. Each "company" value is
        /// Base64 of UTF-8 text and is decoded here, while "tname" is kept as stored;
        /// SetNewCompanyAndSaveUserSetup applies the reverse encoding.
        /// </summary>
        public List<SingleCompany> GetAvailableCompanies()
        {
            return JObject.Parse(GetSetup().companies)["obj"].Select(item => new SingleCompany
            {
                VirtualName = Encoding.UTF8.GetString(Convert.FromBase64String(item["company"].ToString())),
                TechnicalCompanySuffix = item["tname"].ToString()
            }).ToList();
        }
        /// <summary>
        /// Reads the "obj" array of the stored languages JSON; int.Parse throws if any "langID" is
        /// not a whole number.
        /// </summary>
        public List<SingleLanguage> GetAvailableLanguages()
        {
            return JObject.Parse(GetSetup().languages)["obj"].Select(item => new SingleLanguage
            {
                Code = item["langCode"].ToString(),
                LanguageName = item["langName"].ToString(),
                Id = int.Parse(item["langID"].ToString())
            }).ToList();
        }

        /// <summary>
        /// Both fields must be non-empty or this throws before anything is written.
        /// </summary>
        public bool SetNewCompanyAndSaveUserSetup(SingleCompany comp)
        {
            if (string.IsNullOrEmpty(comp.VirtualName) || string.IsNullOrEmpty(comp.TechnicalCompanySuffix))
            {
                throw new Exception("Set new company require both vars");
            }
            var setup = GetSetup();
            // The chained assignment stores the same Base64 form of the name in the Session and in
            // the setup row, matching how GetAvailableCompanies decodes it.
            setup.company = Session.GetInstance().companyName = Convert.ToBase64String(Encoding.UTF8.GetBytes(comp.VirtualName));
            setup.companyTechnicalSuffix = Session.GetInstance().currentCompanyTechnicalSuffix = comp.TechnicalCompanySuffix;
            // Succeeds only when UpdateItem reports exactly one affected row.
            return DL.LocalDatabaseSwitch.GetInstance(SQLite.DatabaseType.Main).UpdateItem(setup) == 1;
        }
        /// <summary>
        /// Changes only the online flag on the setup row; the Session is not touched.
        /// </summary>
        public bool UpdateOnlineState(bool newVal)
        {
            var setup = GetSetup();
            setup.useOnlineConnection = newVal;
            return DL.LocalDatabaseSwitch.GetInstance(SQLite.DatabaseType.Main).UpdateItem(setup) == 1;
        }

        /// <summary>
        /// A language Id of 0 counts as unset and is rejected together with an empty code.
        /// </summary>
        public bool SetNewLanguageAndSaveUserSetup(SingleLanguage lang)
        {
            if (string.IsNullOrEmpty(lang.Code) || lang.Id == 0)
            {
                throw new Exception("Set new language require both vars");
            }
            var setup = GetSetup();
            // As with the company, the Session and the setup row get identical values, so the
            // running session and the next load agree.
            setup.langID = Session.GetInstance().langID = lang.Id;
            setup.langCode = Session.GetInstance().langCode = lang.Code;
            return DL.LocalDatabaseSwitch.GetInstance(SQLite.DatabaseType.Main).UpdateItem(setup) == 1;
        }
        /// <summary>
        /// Returns null when no instance is flagged as the last active one.
        /// </summary>
        public LocalUserXmlInfo GetLastActiveInstance()
        {
            var list = UserManager.GetInstances();
            return list.FirstOrDefault(x => x.LastActiveInstance);
        }
        public List<LocalUserXmlInfo> GetAllInstances()
        {
            return UserManager.GetInstances();
        }
        public bool DeleteSelectedDb(string dbName)
        {
            return UserManager.DeleteDb(dbName);
        }
        /// <summary>
        /// Deletes every instance database first and only then the user config XML, since the
        /// instance list is read from that config.
        /// </summary>
        public void DeleteUserConfigXML()
        {
            // ToList forces the lazy Select to run, so DeleteDb is actually called for each
            // instance; the results are discarded.
            GetAllInstances().Select(x => UserManager.DeleteDb(x.DbName)).ToList();
            UserManager.DeleteUserConfigXml();
        }


        /// <summary>
        /// Blocks the calling thread until the sync priority queue is empty, with no upper limit on
        /// the wait.
        /// </summary>
        public void CancelSyncProcess(Action onCancelFinish)
        {
            Session.GetInstance().SessionExtension = new SessionTCPExtension();
            TcpConnection.SetConnectionMode(TcpGeneralConnectionMode.Offline, true, true);
            Session.GetInstance().SessionExtension = new SessionTCPExtension();

            int processCancellationTimeout = 0;
            bool clearQueueCmdAdded = false;
            while (!TaskBackgroundSwitch.GetInstance(DatabaseType.Sync).CheckPriorityQueueIsEmpty)
            {
                // The clear command is queued only once, at high priority, so later passes just
                // wait for it to take effect.
                if(!clearQueueCmdAdded)
                {
                    TaskBackgroundSwitch.GetInstance(DatabaseType.Sync).SaveProcessInQueue(TaskBackgroundSwitch.GetInstance(DatabaseType.Sync).ClearPriorityQueue, PqMsgPriority.High);
                    clearQueueCmdAdded = true;
                }
                Thread.Sleep(250);
                // The counter reaches 2 every second pass, so a "canceling in progress" message
                // goes out about every 500 ms.
                if(++processCancellationTimeout == 2)
                {
                    GUITaskStatusProcessor.SendCancelingInProgress();
                    processCancellationTimeout = 0;
                }                
            }
            GUITaskStatusProcessor.SendCancelingIsFinished();
            onCancelFinish?.Invoke();
            // The synchronisation status is reset only after the callback has run.
            Session.GetInstance().Status.Synchronisation.SetNewCurrentGeneralType(SessionStatus.RemoteProgressGeneralTyp.Undefined);
        }

        /// <summary>
        /// Checks run locally before anything is sent: "abcd" fails the length rule, and the old
        /// password must equal the one held in the Session by ordinal string comparison.
        /// </summary>
        public void PasswordChangeRequest(string oldPassword, string newPassword)
        {
            if (newPassword.Length < 5)
            {
                throw new Exception("new password must have at least 5 characters!");
            }
            if (Session.GetInstance().PW != oldPassword)
            {
                throw new Exception("current password must match with your old password!");
            }
            // Only queues the change request message; nothing is returned.
            RemotingTasks.CreatePwChangeRequestMessage(newPassword);
        }

        /// <summary>
        /// Runs entirely on a new thread and returns at once; completion, progress and errors are
        /// reported only through the callbacks.
        /// </summary>
        public void PrepareLogout(Action onFinish, Action<float> onProgress, Action<System.Exception> onException = null)
        {
            new Thread(() =>
            {
                try
                {
                    //Try to save brandings from caption file/ user control (it does not matter, which one file or control exist)
                    TryToExtractBrandingInformation(Session.GetInstance().dbName);

                    //Try to save all translations to a local file and create one ouf user control file by external sources  
                    LocalXmlTranslationHelper.TryToExtractLocalTranslationTextConstantToConfigFile();
                    // Branding and translations are saved first, while the session and main
                    // database are still open.
                    LocalXmlTranslationHelper.ProcessLocalStandardLanguageFile();

                    // Progress is reported only when more than 10 entries are queued at the start;
                    // with 10 or fewer, divider stays 0 and onProgress is never called.
                    float divider = 0;
                    float queueCount = TaskBackgroundSwitch.GetInstance(DatabaseType.Sync).QueueCount;
                    if (queueCount > 10.0f)
                    {
                        divider = queueCount / 100;
                    }
                    // Remote actions are deactivated, the connection goes offline and new
                    // background entries are blocked before waiting, so the queue can only shrink
                    // from here.
                    RemotingBGHelper.DeactivateAllActions(string.Empty);
                    TcpConnection.SetConnectionMode(TcpGeneralConnectionMode.Offline, true, false);
                    Session.GetInstance().DoNotQueueNewBackgroundEntries = true;

                    bool clearQueueCmdAdded = false;
                    // At most 200 passes of 250 ms, about 50 seconds. If the queue has not drained
                    // by then, the loop ends without closing the session or calling onFinish.
                    for (int i = 0; i < 200; i++)
                    {
                        if (!clearQueueCmdAdded)
                        {
                            TaskBackgroundSwitch.GetInstance(DatabaseType.Sync).SaveProcessInQueue(TaskBackgroundSwitch.GetInstance(DatabaseType.Sync).ClearPriorityQueue, PqMsgPriority.High);
                            clearQueueCmdAdded = true;
                        }
                        // Waits until the queue is empty and no entry is still being processed, so
                        // the session is not closed under a running task.
                        if (TaskBackgroundSwitch.GetInstance(DatabaseType.Sync).CheckPriorityQueueIsEmpty && !TaskBackgroundSwitch.GetInstance(DatabaseType.Sync).CheckPriorityQueueIsInProgress)
                        {
                            Debugger.WriteLine("running Queue is finish");
                            Session.CloseSession();
                            onFinish?.Invoke();
                            break;
                        }
                        float count = TaskBackgroundSwitch.GetInstance(DatabaseType.Sync).QueueCount;
                        if (divider != 0)
                        {
                            // The value reported is the percentage of entries already processed.
                            // With 400 entries at the start and 200 left, that is 100 - 200 / 4 = 50.
                            // A count of 0 here gives 100.
                            count = 100 - count / divider;
                            onProgress(count);
                        }
                        Thread.Sleep(250);
                        Debugger.WriteLine("wait for running Queue is finish");
                    }
                }
                catch (Exception ex)
                {
                    // When onException is null the error is only logged and neither onFinish nor
                    // onProgress is called.
                    Debugger.WriteLine("PrepareLogout Exception:{0}", ex.Message);
                    onException?.Invoke(ex);
                }
            }).Start();
        }

        /// <summary>
        /// Runs synchronously on the calling thread, for up to 200 passes of 250 ms.
        /// </summary>
        public void CancelInitDbProcesses(Action onCancelFinish)
        {
            try
            {
                GUITaskStatusProcessor.SetCancelingWasCalled();
                TcpConnection.SetConnectionMode(TcpGeneralConnectionMode.Offline, true, false);
                // Sets the cancel flag as well as the block on new entries, so already queued
                // processes can also stop, unlike PrepareLogout which only blocks new ones.
                Session.GetInstance().DoNotQueueNewBackgroundEntries = Session.GetInstance().ChancelAllQueuedProcess = true;
                for (int i = 0; i < 200; i++)
                {
                    if (TaskBackgroundSwitch.GetInstance(DatabaseType.Sync).CheckPriorityQueueIsEmpty && !TaskBackgroundSwitch.GetInstance(DatabaseType.Sync).CheckPriorityQueueIsInProgress)
                    {
                        TcpConnection.SetConnectionMode(TcpGeneralConnectionMode.Offline, true, false);
                        Debugger.WriteLine("running Queue is finish");
                        // The database name is read before CloseSession, while the session is
                        // still open.
                        var currentDBName = Session.GetInstance().dbName;

                        Session.CloseSession();
                        try
                        {
                            // A failed delete is only logged, so the caller is still notified
                            // below.
                            UserManager.DeleteDb(currentDBName);
                        }
                        catch (Exception ex)
                        {
                            Debugger.WriteLine("delete canceled init instance exception:{0}",ex.Message);
                        }

                        onCancelFinish?.Invoke();
                        break;
                    }
                    Thread.Sleep(250);
                    GUITaskStatusProcessor.SendCancelingInProgress();
                    Debugger.WriteLine("wait for running Queue is finish");
                }
            }
            catch (Exception ex)
            {
                Debugger.WriteLine("Chancel All INIT DbProcesses Exception:{0}", ex.Message);
                // The callback also runs after an unexpected error; only a queue that stays busy
                // for all 200 passes ends without calling it.
                onCancelFinish?.Invoke();
            }
        }

        /// <summary>
        /// Returns silently when the main database is closed, the branding columns do not exist or
        /// the "ACF Menu" table has no record. Only the first record is used, and any error is
        /// logged and swallowed.
        /// </summary>
        private static void TryToExtractBrandingInformation(string currentDbName)
        {
            try
            {
                if (!LocalDatabaseSwitch.MainDbIsOpen)
                {
                    return;
                }
                using UITable uiTable = new("ACF Menu");
                if (!uiTable.CheckColumnExist("Startmenu Top Background Color"))
                {
                    return; //Required Branding fields not ready
                }
                if (!uiTable.FINDFIRST())
                {
                    return; //There is no branding information
                }

                //Determine logo
                object logoInformations = uiTable.GETVALUE("Startmenu Logo");
                string logoBase64 = "";
                var logoSize = new SimpleSize();
                // Any value that is not a non-empty byte array leaves the logo as an empty string
                // with a size of 0 by 0.
                if (logoInformations is byte[] && logoInformations != null)
                {
                    var logoBytes = logoInformations as byte[];
                    if (logoBytes.Length > 0)
                    {
                        logoBase64 = Convert.ToBase64String(logoBytes);
                        logoSize = TryToGetLogoSize(currentDbName, logoBytes);
                    }
                }

                //Store branding informationen on user_config
                UserManager.UpdateUserConfigWithBrandingInformation(new Branding
                {
                    DbName = currentDbName,
                    Startmenu_top_bg_color = uiTable.GETVALUE_STRING("Startmenu Top Background Color"),
                    Startmenu_bottom_bg_color = uiTable.GETVALUE_STRING("Startmenu Bottom Backgr. Color"),
                    Startmenu_text_color = uiTable.GETVALUE_STRING("Startmenu Text Color"),
                    Startmenu_field_color = uiTable.GETVALUE_STRING("Startmenu Field Color"),
                    Startmenu_field_bg_color = uiTable.GETVALUE_STRING("Startmenu Field Backgr. Color"),
                    Startmenu_btn_press_bg_color = uiTable.GETVALUE_STRING("Startmenu Btn. Press Backgr."),
                    Startmenu_btn_press_text_color = uiTable.GETVALUE_STRING("Startmenu Btn. Press Text Col."),
                    Startmenu_btn_hover_bg_color = uiTable.GETVALUE_STRING("Startmenu Btn. Hover Backgr."),
                    Startmenu_btn_hover_text_color = uiTable.GETVALUE_STRING("Startmenu Btn. Hover Text Col."),
                    Startmenu_logo = logoBase64,
                    Startmenu_logo_width = logoSize.Width.ToString(),
                    Startmenu_logo_height = logoSize.Height.ToString()
                });
            }
            catch (Exception ex)
            {
                Debugger.WriteLine(LoggingType.General, "UIUserManagement->TryToExtractBrandingInformations, exception:{0}", ex.Message);
            }
        }

        /// <summary>
        /// Writes the logo to a temporary file named after the database in the "TaskDocumentCache"
        /// temp path, then reads its first 32 bytes back.
        /// </summary>
        private static SimpleSize TryToGetLogoSize(string dbNme, byte[] logoSource)
        {
            var resultSize = new SimpleSize();
            try
            {
                //Save logo as File
                var tempFileName = System.IO.Path.Combine(new FileManagement().GetTempFilePath("TaskDocumentCache"), dbNme + ".png");
                File.WriteAllBytes(tempFileName, logoSource);

                //Read first 32 bytes from File
                byte[] header = new byte[32];
                using (FileStream sr = File.OpenRead(tempFileName))
                {
                    sr.Read(header, 0, 32);
                }

                //Extract size information
                resultSize.Width = BitConverter.ToInt32(new byte[] { header[19], header[18], header[17], header[16] }, 0);
                resultSize.Height = BitConverter.ToInt32(new byte[] { header[23], header[22], header[21], header[20] }, 0);

                //Delete temporary file
                File.Delete(tempFileName);

                return resultSize;
            }
            catch (Exception ex)
            {
                Debugger.WriteLine(LoggingType.General, "UIUserManagement->TryToGetLogoSize, exception:{0}", ex.Message);
                // On any error the size is returned as it stands, usually still 0 by 0.
                return resultSize;
            }
        }

        public static Branding GetDbBrandingInformation(string dbName)
        {
            return UserManager.TryToGetBrandingInformation(dbName);
        }

        /// <summary>
        /// Builds flags from the first record of "ACF Brararia User" and returns an empty
        /// dictionary when there is no record.
        /// </summary>
        public Dictionary<string, object> GetActivateFeatureList()
        {
            Dictionary<string, object> result = new Dictionary<string, object>();
            string process = "";
            try
            {
                //Get all possible list
                using UITable uiTable = new("ACF Brararia User");
                if (uiTable.FINDFIRST())
                {
                    // The process text records the current step, so a logged exception names where
                    // it failed. Entries added before the failure stay in the returned dictionary.
                    process = "Check column exist: Disallow Password Changes / Password Requirements";
                    // Password settings are exposed only when both columns exist, the user is not
                    // an Active Directory user and per-database password encryption is in use.
                    if (uiTable.CheckColumnExist("Disallow Password Changes") &&
                        uiTable.CheckColumnExist("Password Requirements") &&
                        !Session.GetInstance().IdentifyUserNameIsActiveDirectoryUser &&
                        Session.GetInstance().UseDbPasswordPerEncryption
                        )
                    {
                        process = "GetValue: Disallow Password Changes";
                        // The direct cast throws if the stored value is not a bool; that exception
                        // is caught and logged below.
                        var blockPasswordChanges = (bool)uiTable.GETVALUE("Disallow Password Changes");
                        result.Add("DisallowPasswordChanges", blockPasswordChanges);

                        process = "GetValue: Password Requirements";
                        var passwordRequirements = uiTable.GETVALUE_STRING("Password Requirements");
                        result.Add("PasswordRequirements", passwordRequirements);
                    }

                    process = "Check column exist: OnSync Action Code";
                    if (uiTable.CheckColumnExist("OnSync Action Code"))
                    {
                        process = "GetValue: OnSync Action Code";
                        var onSyncActionCode = (string)uiTable.GETVALUE("OnSync Action Code");
                        // An empty or null action code is left out, so callers can test for the
                        // key alone.
                        if (!string.IsNullOrEmpty(onSyncActionCode))
                        {
                            result.Add("OnSyncActionCode", onSyncActionCode);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Debugger.WriteLine(LoggingType.General, "GetActivateFeatureList exception:{0} for: {1}", ex.Message,process);
            }
            return result;
        }

        /// <summary>
        /// As a struct its default is 0 by 0, which is the size reported whenever the logo is
        /// missing or cannot be read.
        /// </summary>
        private struct SimpleSize
        {
            public int Width {  get; set; }

            public int Height { get; set; }
        }
    }
}
