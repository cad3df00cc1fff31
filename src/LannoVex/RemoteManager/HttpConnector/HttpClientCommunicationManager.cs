/*
 * Moves files between the device and an HTTP server, using tracking records stored in the local
 * sync database. MainProcess works under a static lock. It picks records for one direction, marks
 * them Processing and starts GetFile or PutFile on a thread-pool task. Each completion callback is
 * pushed onto the background processing queue at High priority. There it sets the record to
 * Success, or to ProcessingError with a retry time, updates linked tasks and queues MainProcess
 * again so the next record is picked. ResetAllInProgressMessages sets stuck records back to New,
 * and PutFileDirect uploads a file with no tracking record.
 */
#region Includes

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using LannoVex.BL;
using LannoVex.DL;
using LannoVex.FileManager;
using LannoVex.Helper;
using LannoVex.internalTable;
using LannoVex.SQLite;
using LannoVex.TaskManagement;
using LannoVex.TaskManagement.BackgroundProcessingQueue;
using LannoVex.TaskManagement.Helper;
using LannoVex.TaskManagement.Sub_Processes;
using LannoVex.Version_Management;
using TaskSubType = LannoVex.TaskManagement.Helper.TaskHelperObjects.TaskSubType;

#endregion
namespace LannoVex.RemoteManager.HttpConnector
{
    /// <summary>
    /// Holds no instance state, so completion callbacks create new instances freely to run
    /// MainProcess again.
    /// </summary>
    class HttpClientCommunicationManager
    {

        /// <summary>
        /// Static so every instance, including those created inside completion callbacks, shares
        /// one lock. Two MainProcess calls therefore never select records at the same time.
        /// </summary>
        private static readonly object Locker = new object();
        /// <summary>
        /// Halved in MainProcess: floor(2 / 2.0) = 1 slot for the called direction, before records
        /// already Processing are subtracted.
        /// </summary>
        private const int MaxParallelTransferProcesses = 2;

        #region ResetTransferTask

        /// <summary>
        /// Method resetTransferTask resets the processing backlog when principal starts
        /// </summary>
        internal void ResetAllInProgressMessages()
        {
            // Both Processing and ProcessingError records return to New here, while their
            // ProcessErrorCounter and RetryAfter values are left as they are.
            var inProgressTransfers = LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).GetSysTransferTrackingForStatusOrStatus<SysTransferTracking>(TransferState.Processing, TransferState.ProcessingError);
            foreach (SysTransferTracking transfer in inProgressTransfers)
            {
                // No action required at all - reset and retry later
                transfer.Status = TransferState.New;
                // The record is saved before the linked task is touched, so it is reset even when
                // no group task is found.
                LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).UpdateItem(transfer);

                // Only outgoing transfers reopen a linked task: the first task with subtype
                // GROUPTASK for LinkedTaskEntryNo is set back to Open.
                if (transfer.Dicrection == TransferDirection.Send)
                {   var gtask = LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).GetItemsTasksFor_EntryNo_Type_SubType<SysSendingTask>((int)transfer.LinkedTaskEntryNo,TaskType.ReceivingTask, "GROUPTASK").FirstOrDefault();
                    // A missing group task is tolerated, and nothing else is changed for that
                    // transfer.
                    if(gtask !=null) 
                        {
                    gtask.Status = TaskState.Open;
                    LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).UpdateItem(gtask);
                   }
                }
                }
        }

        #endregion

        /// <summary>
        /// direction is a TransferDirection value: it picks which records are loaded and whether
        /// PutFile or GetFile is started. Error records whose retry time has passed go first. A New
        /// record is started only when no retry was started, and then only one.
        /// </summary>
        internal void MainProcess(int direction)
        {
            // Returns without logging when the online connection is off or the session is not
            // authenticated, so records wait for a later call.
            if (!Session.GetInstance().UseOnlineConnection || !Session.GetInstance().IsAuthentificated) return;
            Debugger.WriteLine(LoggingType.HttpMainTaskProcessor, "MainProcess start direction:{0}", direction);
            var newtaskStarted = false;
            lock (Locker)
            {
                // Reading, marking and saving all happen under the lock, so concurrent MainProcess
                // calls don't pick the same record.
                var allTransferTasks =( LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).GetSysTransferTrackingForDirection_NotFileName_NotStatus<SysTransferTracking>(direction)).Select(x => x);
                var allTransferTasksList = allTransferTasks as List<SysTransferTracking> ?? allTransferTasks.ToList();
                // Example: with one record already Processing, 1 - 1 = 0 and the method ends; with
                // none Processing, one slot is free.
                var freeTasks = Convert.ToInt32(Math.Floor(MaxParallelTransferProcesses / 2.0)) - allTransferTasksList.Count(x => x.Status == TransferState.Processing);
                if (freeTasks == 0)
                {
                    Debugger.WriteLine(LoggingType.HttpMainTaskProcessor, "MainProcess no process free, end");
                    return;
                }
                // Every error record is logged, including ones not yet due for retry.
                var allErrorTransferTask1 = allTransferTasksList.Where(x => x.Status == TransferState.ProcessingError).Select(x => x);
                foreach (var errorEntry in (allErrorTransferTask1 as List<SysTransferTracking> ?? allErrorTransferTask1.ToList()))
                    Debugger.WriteLine(LoggingType.HttpMainTaskProcessor, "MainProcess found error task direction:{0}, filename:{1}, linkedTaskEntryNo:{2}", errorEntry.Dicrection, errorEntry.FileName, errorEntry.LinkedTaskEntryNo);


                // Retry rule: fewer than 6 errors so far and RetryAfter already passed. After a
                // third failure, for example, RetryAfter is 3 × 15 = 45 s after that failure.
                foreach (var errorEntry in (allErrorTransferTask1 as List<SysTransferTracking> ?? allErrorTransferTask1.ToList()).Where(x =>
                    x.Status ==TransferState.ProcessingError && x.ProcessErrorCounter < 6 && x.RetryAfter < DateTime.Now)
                    .Select(x => x).ToArray().Where(errorEntry => errorEntry != null))
                {
                    freeTasks--;

                    // Saved as Processing before the task starts, so the next MainProcess call
                    // counts it against the free slots.
                    errorEntry.Status = TransferState.Processing;
                    errorEntry.ProgressStart = DateTime.Now;

                    LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).UpdateItem(errorEntry);
                    // entry is declared inside the loop body, so each started task captures its
                    // own record.
                    SysTransferTracking entry;
                    if (direction == TransferDirection.Send)
                    {
                        entry = errorEntry;
                        Debugger.WriteLine(LoggingType.HttpMainTaskProcessor, "MainProcess start new upload process for error fileName:{0}", entry.FileName);
                        Task.Factory.StartNew(() => PutFile(entry));
                        newtaskStarted = true;
                    }
                    else
                    {
                        entry = errorEntry;
                        Debugger.WriteLine(LoggingType.HttpMainTaskProcessor, "MainProcess start new download process for error fileName:{0}", entry.FileName);
                        Task.Factory.StartNew(() => GetFile(entry));
                        newtaskStarted = true;
                    }

                    
                            // Stops when the free slots are used up.
                            if (freeTasks == 0) break;
                }
                if (freeTasks == 0)
                {
                    Debugger.WriteLine(LoggingType.HttpMainTaskProcessor, "MainProcess no process free, end");
                    return;
                }
                // After any retry was started, New records wait for the next call, which the
                // finished transfer queues from its callback.
                if (newtaskStarted)
                {
                    Debugger.WriteLine(LoggingType.HttpMainTaskProcessor, "MainProcess force Start Over");
                    return;
                }

                // New records are taken in the order the query returned them, and only the first
                // is started.
                var allOpenTransferTasks = allTransferTasksList.Where(x => x.Status == TransferState.New).Select(x => x);
                foreach (var openEntry in (allOpenTransferTasks as List<SysTransferTracking> ?? allOpenTransferTasks.ToList()).Where(x =>
                    x.Status ==TransferState.New)
                    .Select(x => x).ToArray().Where(openEntry => openEntry != null))
                {
                    freeTasks--;

                    openEntry.Status = TransferState.Processing;
                    openEntry.ProgressStart = DateTime.Now;

                    LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).UpdateItem(openEntry);
                    SysTransferTracking entry;
                    if (direction == TransferDirection.Send)
                    {
                        entry = openEntry;
                        Debugger.WriteLine(LoggingType.HttpMainTaskProcessor, "MainProcess start new upload process for fileName:{0}", entry.FileName);
                        Task.Factory.StartNew(() => PutFile(entry));
                        // Returns right after the first start, so each call starts one New record.
                        return;
                    }
                    else
                    {
                        entry = openEntry;
                        Debugger.WriteLine(LoggingType.HttpMainTaskProcessor, "MainProcess start new download process for fileName:{0}", entry.FileName);
                        Task.Factory.StartNew(() => GetFile(entry));
                    }

                    return;
                }
                return;
            }
        }

        #region dataTransfer

        /// <summary>
        /// Downloads the file for a receive record. The completion callback is re-queued at High
        /// priority, and its outcome sets the record status, the linked receiving task's state and
        /// the next MainProcess run.
        /// </summary>
        private static void GetFile(SysTransferTracking transfer)
        {

            Debugger.WriteLine(LoggingType.HttpClientGet, "DownloadProgress start:{0}->{1}", DateTime.Now, transfer.FileName);
            var connector = new HttpClientConnector();
            connector.GetRemoteFile(transfer, HttpClientConnector.MsgType.File, (httpState, eventArgs, ex, sender) =>
            {
                //Finalaction must be in datatask queue(parallel problem)

                TaskManagement.BackgroundProcessingQueue.TaskBackgroundSwitch.GetInstance(DatabaseType.Sync).SaveProcessInQueue(() =>
                {
                    // ResetClient ends the callback without changing the record, which stays
                    // Processing in the database.
                    if (httpState == HttpClientConnector.HttpState.ResetClient) return;
                    try
                    {
                        // A 404 in the error message is taken as the file not being on the server (a failed
                        // download reports its error in ex, eventArgs is then null).
                        var serverError = (eventArgs?.Error ?? ex)?.Message.Contains("404") == true;
                        // Success needs non-null event args, no error on them and a Success state.
                        // Any other mix is handled as a failed download.
                        if (eventArgs?.Error == null && httpState == HttpClientConnector.HttpState.Success &&
                            eventArgs != null)
                        {
                            //download was successful
                            transfer.Status = TransferState.Success;
                            transfer.ProgressEnd = DateTime.Now;
                            // The downloaded bytes are decompressed into the private folder as
                            // FileName + ".xml"; if this throws, the catch block records the
                            // failure.
                            eventArgs.Result.DecompressByteArrayToFile(FileManagement.BuildPathAndFileExtensionInPrivateFolder(transfer.FileName + ".xml"));
                            GC.Collect();
                        }
                        else
                        {
                            //Get was not successful
                            transfer.Status = TransferState.ProcessingError;
                            transfer.ProcessErrorCounter++;
                            // Prefers the error from the event args, otherwise the exception
                            // passed to the callback.
                            transfer.ProcessError = eventArgs != null
                                ? eventArgs.Error != null ? eventArgs.Error.Message : ex.Message
                                : ex.Message;
                            // Setting the counter to 5 makes the ProcessErrorCounter == 5 check
                            // below send the error report on this same pass.
                            if (serverError)
                                transfer.ProcessErrorCounter = 5;// dont retry on server error
                            // The wait grows by 15 s per failure: a second failure waits 30 s, and
                            // a server error (counter 5) waits 75 s.
                            transfer.RetryAfter = DateTime.Now.AddSeconds(
                                transfer.ProcessErrorCounter * 15);
                            transfer.Raw = null;
                        }
                        sender?.Dispose();
                        transfer.ProgressEnd = DateTime.Now;
                        // The record is saved before the linked task is loaded, so later steps
                        // work with its final status.
                        LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).UpdateItem(transfer);
                        // The receiving task is found by the record's LinkedTaskEntryNo; if none
                        // exists, only a log line is written.
                        var dataTask = LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).GetItemsTasksFor_EntryNo_Type<SysReceivingTask>(transfer.LinkedTaskEntryNo, TaskType.ReceivingTask).FirstOrDefault();
                        if (dataTask != null)
                        {
                            if (transfer.Status == TransferState.Success)
                            {
                                Debugger.WriteLine(LoggingType.HttpClientGet, "DownloadProgress success fileName:{0} end: {1} ", transfer.FileName, transfer.ProgressEnd);
                                // Only tasks still below ReadyToProcess are advanced and the UI
                                // notified. A task already at or past it keeps its status and gets
                                // a note of that status in Data.
                                if (dataTask.Status < TaskState.ReadyToProcess)
                                {
                                    //Save the data as byte array
                                    dataTask.Data = Encoding.UTF8.GetBytes("Content");
                                    dataTask.DataReceived = DateTime.Now;
                                    dataTask.Status = TaskState.ReadyToProcess;
                                    LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).UpdateItem(dataTask);
                                    GUITaskStatusProcessor.SendUiTaskDownload();
                                }
                                else
                                {
                                    dataTask.Data = Encoding.UTF8.GetBytes($"current Status is:{dataTask.Status}");
                                    LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).UpdateItem(dataTask);
                                    transfer.Raw = null;
                                    LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).UpdateItem(transfer);
                                }

                                // With protocol version 3 active, every DOAS receiving task linked
                                // to this task is reported as PROCESSED.
                                if (VersionManager.CheckForFeatureActivatingWithProtocolVersion(3))
                                {
                                    foreach (SysReceivingTask opstaskEntry in LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).GetItemsTasksFor_LinkedTaskEntryNo_LinkedTaskType_SubType<SysReceivingTask>((int)dataTask.EntryNo, dataTask.Type, "DOAS"))
                                        ProcessReceivingTask.SendMessageState(TaskSubType.PROCESSED, opstaskEntry);
                                }
                                // A DELSRVFL sending task with the task's file name is queued
                                // after each successful download.
                                TaskManager.CreateSendingTask(TaskSubType.DELSRVFL, dataTask.FileName, null, null,PqMsgPriority.None);
                            }
                            else
                            {
                                Debugger.WriteLine(LoggingType.HttpClientGet, "DownloadProgress error: fileName:{0}, count: {1}, message: {2} , retry after:{3}", transfer.FileName, transfer.ProcessErrorCounter, transfer.ProcessError, transfer.RetryAfter);
                                // On a server error, a REQ_TENTRY_D request is created only while
                                // fewer than 5 such requests are linked to the task, which caps
                                // them at 5.
                                if (serverError)
                                    if (LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).GetItemsTasksFor_LinkedTaskEntryNo_LinkedTaskType_SubType<SysSendingTask>((int)dataTask.EntryNo, dataTask.Type, TaskSubType.REQ_TENTRY_D.ToString()).Count() < 5)
                                    TaskManager.CreateSendingTaskInternal(TaskSubType.REQ_TENTRY_D, new RequestObject { LinkedTaskType = dataTask.Type, LinkedTaskEntryNo = dataTask.EntryNo });

                                // Fires when the counter is exactly 5, either after a fifth
                                // ordinary failure or at once on a server error. In the
                                // server-error case the text leaves out "after 5 tries".
                                if (transfer.ProcessErrorCounter == 5)
                                {
                                    var errorParameters = new Dictionary<string, object>
                                    {
                                        { "processID", dataTask.ProcessID },
                                        { "linkedTaskEntryNo", transfer.LinkedTaskEntryNo },
                                        { "linkedTaskType", TaskType.ReceivingTask },
                                        { "message", $"<errorMessage><![CDATA[download was not successful{(serverError ? "" : "after 5 tries")}. Exception:{transfer.ProcessError}]]></errorMessage>" }
                                    };

                                    // The error parameters go out as a one-element array under
                                    // dataObj in a ProcessError sending task.
                                    TaskManager.CreateSendingTask(TaskSubType.ProcessError, new Newtonsoft.Json.Linq.JObject { ["dataObj"] = Newtonsoft.Json.Linq.JArray.FromObject(new[] { errorParameters }) }, null, null, PqMsgPriority.None);
                                }
                            }
                        }
                        else
                            Debugger.WriteLine(LoggingType.HttpClientGet, "DownloadProgress finalAction could not find the org DataTask for fileName:{0}!!", transfer.FileName);

                        // Receiving tasks are processed at Medium priority; MainProcess for
                        // Receive is queued next.
                        TaskManagement.BackgroundProcessingQueue.TaskBackgroundSwitch.GetInstance(DatabaseType.Sync).SaveProcessInQueue(() =>
                        {
                            ProcessReceivingTask.ProcessOpenTaskEntries();
                        }, PqMsgPriority.Medium);
                        // MainProcess is queued at Low while the lookup still returns receive
                        // records, and at Medium otherwise.
                        TaskManagement.BackgroundProcessingQueue.TaskBackgroundSwitch.GetInstance(DatabaseType.Sync).SaveProcessInQueue(() =>
                        {
                            var httpMain = new HttpClientCommunicationManager();
                            httpMain.MainProcess(TransferDirection.Receive);
                        }, LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).GetSysTransferTrackingFor_Direction_notFileName_notStatus<SysTransferTracking>(TransferDirection.Receive).Any() ? PqMsgPriority.Low : PqMsgPriority.Medium);
                    }
                    catch (Exception exception)
                    {
                        // Any exception in the final action marks the record as an error with the
                        // same 15 s-per-failure wait. MainProcess is then queued at Low so the
                        // transfers go on.
                        Debugger.WriteLine(LoggingType.HttpClientGet, "HttpClientCommunicationManager -> DownloadProgress exception, stack:{0}; message:{1}", exception.StackTrace, exception.Message);
                        transfer.Status = TransferState.ProcessingError;
                        transfer.ProcessErrorCounter++;
                        transfer.ProcessError = exception.Message;
                        transfer.RetryAfter = DateTime.Now.AddSeconds(transfer.ProcessErrorCounter * 15);
                        LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).UpdateItem(transfer);
                        TaskManagement.BackgroundProcessingQueue.TaskBackgroundSwitch.GetInstance(DatabaseType.Sync).SaveProcessInQueue(() =>
                        {
                            new HttpClientCommunicationManager().MainProcess(TransferDirection.Receive);
                        }, PqMsgPriority.Low);
                    }


                }, PqMsgPriority.High);
            });
        }

        /// <summary>
        /// Uploads a send record. On success a DOAS sending task must be created, or the record
        /// goes to ProcessingError with a retry wait. Either way the record is saved and
        /// MainProcess(Send) is queued again.
        /// </summary>
        private static void PutFile(SysTransferTracking transfer)
        {
            Debugger.WriteLine(LoggingType.HttpClientPut, "UploadProgress start:{0}", DateTime.Now);
            var connector = new HttpClientConnector();
            connector.PutRemoteData(transfer, HttpClientConnector.MsgType.File, (st, ex, sender) =>
            {
                TaskManagement.BackgroundProcessingQueue.TaskBackgroundSwitch.GetInstance(DatabaseType.Sync).SaveProcessInQueue(() =>
                {
                    // ResetClient leaves the record unchanged and queues nothing further.
                    if (st == HttpClientConnector.HttpState.ResetClient) return;
                    if (ex == null && st == HttpClientConnector.HttpState.Success)
                    {
                        transfer.Status = TransferState.Success;
                        // Raw is dropped once the upload has succeeded.
                        transfer.Raw = null;
                        transfer.ProgressEnd = DateTime.Now;


                        var requestObject = new RequestObject() { ProcessId = transfer.ProcessID, LinkedTaskType = TaskType.ReceivingTask, LinkedTaskEntryNo = transfer.LinkedTaskEntryNo, FileName = transfer.FileName };
                        // If the DOAS task cannot be created, the transfer is marked as an error
                        // for retry instead of being saved as Success.
                        try
                        {
                            // A false result is turned into an exception so the catch below takes
                            // the error path.
                            if (
                                !TaskManager.CreateSendingTaskInternal(TaskSubType.DOAS, requestObject, transfer.ProcessID)
                            )
                                throw new Exception($"could not create sending task for:{transfer.LinkedTaskEntryNo}; upload DOAS TASK; {transfer.ProcessID}");

                            Debugger.WriteLine(LoggingType.HttpClientPut, "UploadProgress success: fileName:{0} end: {1} ", transfer.FileName, transfer.ProgressEnd);
                        }
                        catch (Exception exception)
                        {
                            transfer.Status = TransferState.ProcessingError;
                            transfer.ProcessErrorCounter++;
                            transfer.ProcessError = exception.Message;
                            transfer.RetryAfter = DateTime.Now.AddSeconds(
                                transfer.ProcessErrorCounter * 15);
                            Debugger.WriteLine(LoggingType.HttpClientPut, "UploadProgress error: fileName:{0}, count: {1}, message: {2} , retry after:{3}", transfer.FileName, transfer.ProcessErrorCounter, transfer.ProcessError, transfer.RetryAfter);
                        }

                    }
                    else
                    {
                        // set to file error for retry
                        transfer.Status = TransferState.ProcessingError;
                        transfer.ProcessErrorCounter++;
                        // With no exception the error text is empty, for example when only the
                        // state was not Success.
                        transfer.ProcessError = ex != null ? ex.Message : "";
                        transfer.RetryAfter = DateTime.Now.AddSeconds(
                            transfer.ProcessErrorCounter * 15);

                        transfer.ProgressEnd = DateTime.Now;
                        Debugger.WriteLine(LoggingType.HttpClientPut, "UploadProgress error: fileName:{0}, count: {1}, message: {2} , retry after:{3}", transfer.FileName, transfer.ProcessErrorCounter, transfer.ProcessError, transfer.RetryAfter);

                    }
                    // The connector is disposed before the record is saved.
                    sender?.Dispose();
                    LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).UpdateItem(transfer);
                    // MainProcess is queued at Low while the lookup still returns send records,
                    // and at Medium otherwise.
                    TaskManagement.BackgroundProcessingQueue.TaskBackgroundSwitch.GetInstance(DatabaseType.Sync).SaveProcessInQueue(() =>
                    {
                        var httpMain = new HttpClientCommunicationManager();
                        httpMain.MainProcess(TransferDirection.Send);
                    }, LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).GetSysTransferTrackingFor_Direction_notFileName_notStatus<SysTransferTracking>(TransferDirection.Send).Any() ? PqMsgPriority.Low : PqMsgPriority.Medium);

                }, PqMsgPriority.High);
            });
        }
        #endregion

        #region direct put without queue (used for export dll, Sending)
        /// <summary>
        /// Uploads a file right away without a tracking entry; the server file name gets the
        /// session user after "BrarariaMobileAppExport".
        /// </summary>
        internal void PutFileDirect(string filePathName, Action<string> success, Action<string> failure)
        {
            // Example: BrarariaMobileAppExport.zip for user u1 becomes
            // BrarariaMobileAppExport_u1.zip; a name without that text is sent unchanged.
            string serverFileName = (new FileInfo(filePathName)).Name.Replace("BrarariaMobileAppExport", "BrarariaMobileAppExport_" + Session.GetInstance().UN);

            var connector = new HttpClientConnector();
            connector.PutRemoteData(filePathName, serverFileName, HttpClientConnector.MsgType.File, (st, ex, sender) =>
            {
                // An exception thrown by the success callback is caught and reported through
                // failure.
                try
                {
                    if (ex == null && st == HttpClientConnector.HttpState.Success)
                    {
                        success?.Invoke(serverFileName);
                    }
                    else
                    {
                        failure?.Invoke(ex != null ? ex.Message : "unknown error");
                    }
                }
                catch (Exception exception)
                {
                    failure?.Invoke(ex != null ? exception.Message : "unknown error");
                }
                // The connector is disposed after success or failure has been invoked.
                sender?.Dispose();
            });
        }
        #endregion
    }
    /// <summary>
    /// Error and Exception are separate settable properties; GetFile reads Error, and Result from
    /// the derived type.
    /// </summary>
    public class AsyncCompletedEventArgs : EventArgs
    {
        public bool Cancelled { get; set; }

        public Exception Error { get; set; }

        public Exception Exception { get; set; }

        public AsyncCompletedEventArgs(Exception error, bool cancelled)
        {
        }

    }

    class DownloadDataCompletedEventArgs : AsyncCompletedEventArgs
    {
        /// <summary>
        /// Compressed bytes of the downloaded file, which GetFile decompresses to disk.
        /// </summary>
        public byte[] Result { get; }
        /// <summary>
        /// The error is stored in both Error and Exception.
        /// </summary>
        public DownloadDataCompletedEventArgs(byte[] result, Exception exception, bool cancelled) : base(exception, cancelled)
        {
            Result = result;
            Error = exception;
            Exception = exception;
            Cancelled = cancelled;
        }




    }

}
