using System;
using LannoVex.BL;
using LannoVex.DL;
using LannoVex.Extensions;
using LannoVex.RemoteManager;
using LannoVex.UI;

namespace LannoVex.TL.LuaCore
{
    /// <summary>
    /// Session, language and synchronisation functions of the scripts.
    /// </summary>
    class NativeDb
    {
        public static string BrarariaUserId()
        {
            return Session.GetInstance().BrarariaInternalUser;
        }

        public static string DeviceId()
        {
            return Session.GetInstance().DeviceID;
        }

        public static string BrarariaUserDeviceId()
        {
            return Session.GetInstance().BrarariaUserDeviceID;
        }

        public static int GlobalLanguage()
        {
            return Session.GetInstance().langID;
        }

        /// <summary>
        /// Changes the session language id (not the stored user setup) and returns it.
        /// </summary>
        public static int SetGlobalLanguage(int langId)
        {
            return Session.GetInstance().langID = langId;
        }

        public static string GetGlobalLanguageCode()
        {
            return Session.GetInstance().langCode;
        }

        public static string SetGlobalLanguageCode(string langCode)
        {
            return Session.GetInstance().langCode = langCode;
        }

        /// <summary>
        /// The session holds the company name Base64-encoded (protocol 2 on); scripts get it plain.
        /// </summary>
        public static string CompanyName()
        {
            return UpgradeDbHelper.GetCompanyNameFromBase64(Session.GetInstance().companyName);
        }

        public static string GetPlatformName()
        {
            return Session.GetInstance().DeviceVersionInformation?.OS ?? "";
        }

        /// <summary>
        /// The times are written as DateTime.Now and come back from the database without a kind;
        /// scripts get them as local times (so they can go into DateTime fields).
        /// </summary>
        public static DateTime GetLastSuccessSync()
        {
            return DateTime.SpecifyKind(new UIUserManagement().LastInitSyncCompleteMessageDT, DateTimeKind.Local);
        }

        public static DateTime GetLastSyncCompleteDateTime()
        {
            return DateTime.SpecifyKind(UISystemTableAccess.GetLastReceivedSyncCompDateTime(), DateTimeKind.Local);
        }

        public static bool CheckTableExist(string tableName)
        {
            return UITable.CheckTableExists(tableName);
        }

        /// <summary>
        /// SYNC_DB(successActionCode, failureActionCode, syncBehavior, additionCommand, silent):
        /// asks the UI for a synchronisation; the UI runs the action code of the outcome with the
        /// tables of the current run. silent "1"/"true" shows no status window.
        /// </summary>
        public static void SyncDb(string successScriptCode, string failureScriptCode, string syncBehavior, string additionCommand, string silent)
        {
            var isSilentCall = silent == "1" || string.Equals(silent, "true", StringComparison.OrdinalIgnoreCase);
            var args = new RemotingEventArgs("SYNC_DB", successScriptCode ?? "", failureScriptCode ?? "",
                UiScriptAction.GetCurrentRuntimeObjectTableAndKeepInMemory(0),
                UiScriptAction.GetCurrentRuntimeObjectTableAndKeepInMemory(1),
                UiScriptAction.GetCurrentRuntimeObjectTableAndKeepInMemory(2),
                null, isSilentCall, syncBehavior ?? "", additionCommand ?? "");

            // Without a UI listener the core synchronisation is started directly.
            if (LSGUIControllerBridge.Instance.GUIRemotingEventIsBounded)
                LSGUIControllerBridge.Instance.SendRemotingRequest(args.Command, args.SuccessScriptCode, args.FailureScriptCode, args.CurrentTbl,
                    args.CurrentSelectedRecTbl, args.SrcTblId, args.Context, args.IsSilentCall, args.SyncBehavior, args.AdditionCommand);
            else
                Session.GetInstance().CoreSynchronisation.StartSynchronisationRequest(args);
        }

        /// <summary>
        /// AUTOSEND(enabled, seconds, parameter): background send-only synchronisation every
        /// seconds (at least 10).
        /// </summary>
        public static void AutoSend(bool enabled, int durationSeconds, string parameter)
        {
            RemotingBGHelper.SetSendOnlyProcessingTimer(enabled, durationSeconds, parameter ?? "");
        }

        /// <summary>
        /// RESET_DB(reason, details): requests a reset of the local data from the server.
        /// </summary>
        public static void ResetDb(string reason, string details)
        {
            var message = string.IsNullOrEmpty(details) ? reason : $"{reason}: {details}";
            RemotingTasks.CreateRESTEREQMessage(string.IsNullOrEmpty(message) ? "Script requested" : message);
            TcpConnection.SetConnectionMode(TcpGeneralConnectionMode.Online, true, false);
        }

        public static void GO_OFFLINE()
        {
            TcpConnection.SetConnectionMode(TcpGeneralConnectionMode.Offline, true, false);
        }

        public static int GetOpenSendingTasksCount()
        {
            return UISystemTableAccess.CalcOpenSendingTasksCount(true);
        }
    }

    class SQlitePerformance
    {
        public static void ActivateSqLitePerformanceLogging()
        {
            UISystemTableAccess.ActivateSQLitePerformanceLogging();
        }

        public static void DeactivateSqLitePerformanceLogging()
        {
            UISystemTableAccess.DeactivateSQLitePerformanceLogging();
        }
    }

    /// <summary>
    /// ADL_*: the background download of file contents (AsyncDownloadManagement).
    /// </summary>
    class AsyncDownloadHelper
    {
        public static void StartAsyncDownload()
        {
            AsyncDownloadManagement.StartDownloadTasks();
        }

        public static void StopAsyncDownload()
        {
            AsyncDownloadManagement.StopDownloadTasks();
        }

        public static bool ResetAllDownloads()
        {
            return AsyncDownloadManagement.ResetAllTasks();
        }

        public static int GetOpenDownloadCount()
        {
            return AsyncDownloadManagement.GetOpenDownloadCount();
        }

        public static int GetFailureDownloadCount()
        {
            return AsyncDownloadManagement.GetFailureDownloadCount();
        }
    }
}
