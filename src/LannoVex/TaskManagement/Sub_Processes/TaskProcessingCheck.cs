/*
 * Decides whether a received data task may be processed yet, and asks the remote side for missing
 * entries when it may not. Both check methods return true to hold processing back and false to let
 * it go ahead. Each first stores an empty TCP payload as not ready and defers to
 * ResetTask.ResetTaskCheck2. It then compares EntryNo values against receivedLastDataEntryNo from
 * the Main database's user setup and against the Sync database's receiving and sending tables.
 * Missing numbers become REQ_TENTRY_D sending tasks through CreateRequestTask, and a static locked
 * list of entry number and type pairs lets callers skip numbers already queued.
 */
using LannoVex.BL;
using LannoVex.DL;
using LannoVex.RemoteManager.HttpConnector;
using LannoVex.SQLite;
using LannoVex.TaskManagement.Helper;
using LannoVex.internalTable;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TaskSubType = LannoVex.TaskManagement.Helper.TaskHelperObjects.TaskSubType;
using TaskSubTypeIncoming = LannoVex.TaskManagement.Helper.TaskHelperObjects.TaskSubTypeIncoming;
using TaskChannel = LannoVex.TaskManagement.Helper.TaskHelperObjects.TaskChannel;
using TaskProgressingStatus = LannoVex.TaskManagement.Helper.TaskHelperObjects.ReceivingTaskProcessingStatus;

namespace LannoVex.TaskManagement.Sub_Processes
{
    /// <summary>
    /// Every member is static, so the queue list below is shared by all callers in the process, and
    /// the methods may run on several threads at once.
    /// </summary>
    class TaskProcessingCheck
    {
        /// <summary>
        /// Receiving task status as these checks name it: notReady = data still on the server,
        /// processingSuccess = processed with errors, success = processed.
        /// </summary>
        private static class TaskStatus
        {
            /// <summary>
            /// Comparisons such as Status &lt; notReady, Status &lt;= notReady and Status &gt;=
            /// processingSuccess in this file depend on the numeric order of these
            /// TaskProcessingStatus values, not only on equality.
            /// </summary>
            internal const int notReady = TaskProcessingStatus.Processing, downloaded = TaskProcessingStatus.Downloaded,
                processingSuccess = TaskProcessingStatus.HasErrorsInProcessing, success = TaskProcessingStatus.Processed;
        }

        /// <summary>
        /// Pending entry number and type pairs, used to avoid requesting the same data entry twice.
        /// Every access locks on the list object itself, so the lock object changes whenever the
        /// field is replaced with a new list.
        /// </summary>
        private static volatile List<QueueingTasks> _queueTasks = new List<QueueingTasks>();
        internal static void ResetTaskQueue()
        {
            // Clearing makes CheckTaskIsInQueue return false for every pair, so the check methods
            // may create requests again for any missing number.
            lock (_queueTasks)
            {
                _queueTasks.Clear();
            }
        }
        internal static bool CheckTaskIsInQueue(int entryNo, int type)
        {
            lock (_queueTasks)
            {
                // A pair matches only when both fields are equal, so a lookup with type 0 finds
                // only entries that were added with type 0.
                bool bo = _queueTasks.Exists(x => x.EntryNo == entryNo && x.Type == type);
                Debugger.WriteLine("TaskProcessingCheck->CheckTaskIsInQueue:{0} {1}:{2}", entryNo, type, bo);
                return bo;
            }
        }
        internal static void AddTask(int entryNo, int type)
        {
            // No duplicate check is made, so adding the same pair twice needs two RemoveTask calls
            // before CheckTaskIsInQueue returns false for it.
            Debugger.WriteLine("TaskProcessingCheck->AddTask:{0} {1}:", entryNo, type);
            lock (_queueTasks)
            {
                if (_queueTasks == null)
                {
                    _queueTasks = new List<QueueingTasks> { new QueueingTasks { EntryNo = entryNo, Type = type } };
                    return;
                }
                else
                {
                    _queueTasks.Add(new QueueingTasks { EntryNo = entryNo, Type = type });
                }
            }
        }
        internal static void RemoveTask(int entryNo, int type)
        {
            lock (_queueTasks)
            {
                Debugger.WriteLine("TaskProcessingCheck->RemoveTask current Task Count:{0}", _queueTasks.Count);
                if (_queueTasks == null)
                {
                    _queueTasks = new List<QueueingTasks>();
                    return;
                }
                // Find returns the first match, so only one entry is removed even if the pair was
                // added more than once.
                _queueTasks.Remove(_queueTasks.Find(x => x.EntryNo == entryNo && x.Type == type));
            }
        }
        /// <summary>
        /// Sends a REQ_TENTRY_D request for one Data entry number unless a recent one exists. It
        /// takes the last matching sending request from the query, so the query's own ordering
        /// decides which earlier request counts. With no earlier request, one is created at once.
        /// If one exists but HeaderReceived is still DateTime.MinValue, nothing is sent. If the
        /// header arrived more than 60 seconds ago, a new request is created. Example: header at t
        /// and call at t+45s, so t+60s &lt; t+45s is false and the method only waits; a call at
        /// t+65s creates a new request.
        /// </summary>
        internal static void CreateRequestTask(int singleMissingNo)
        {
            //double check the Sending Request Status already, if false change to true
            SysSendingTask missingrequestSendingtask = LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).GetItemsTasksFor_SubType_LinkedTaskEntryNo_LinkedTaskType<SysSendingTask>(singleMissingNo, (int)TaskType.Data, TaskSubType.REQ_TENTRY_D.ToString()).LastOrDefault();
            if (missingrequestSendingtask != null)
            {
                Debugger.WriteLine("TaskProcessingCheck->CreateRequestTask, found existing entry in db");
                if (missingrequestSendingtask.HeaderReceived == DateTime.MinValue)
                {
                    // This return means a request whose header never arrived is not repeated by
                    // this method however much time has passed.
                    Debugger.WriteLine("TaskProcessingCheck->CreateRequestTask, break because HeaderReceived is MinValue, means not received in remote system");
                    return;
                }
                if (missingrequestSendingtask.HeaderReceived.AddSeconds(60) < DateTime.Now)
                {
                    TaskManagement.TaskManager.CreateSendingTaskInternal(TaskSubType.REQ_TENTRY_D, new RequestObject { LinkedTaskType = (int)TaskType.Data, LinkedTaskEntryNo = singleMissingNo });
                    return;
                }
                Debugger.WriteLine($"TaskProcessingCheck->CreateRequestTask, wait for create new entry, HeaderReceived: ({missingrequestSendingtask.HeaderReceived.AddSeconds(60)} < {DateTime.Now})");
                return;
            }
            Debugger.WriteLine("TaskProcessingCheck->CreateRequestTask, create new entry, because there is no existing entry in db");
            TaskManagement.TaskManager.CreateSendingTaskInternal(TaskSubType.REQ_TENTRY_D, new RequestObject { LinkedTaskType = (int)TaskType.Data, LinkedTaskEntryNo = singleMissingNo });
        }

        /// <summary>
        /// Picks a rule from the newest Data sending request (INITREQ, RESETREQ or SYNCREQ) and
        /// applies it to the received task. Returning true means wait; returning false means the
        /// task may be processed now. Setting deactivateSendReceiveOnlyParameterCheck skips both
        /// SENDRECVONLY branches. It throws when the user setup is missing, when no Data sending
        /// request exists, or when the request's SubType is not one of the three start types.
        /// </summary>
        internal static bool CheckDataMessageForProcessingV2(SysReceivingTask dataSingleTask, bool deactivateSendReceiveOnlyParameterCheck = false)
        {

            // Data must not be null here, because Encoding.GetString throws on a null array. An
            // empty TCP payload only raises the status to notReady, never lowers it. The row is
            // saved either way and the task is held back.
            if (dataSingleTask.Channel == (int)TaskChannel.TCP && string.IsNullOrEmpty(Encoding.UTF8.GetString(dataSingleTask.Data)))
            {
                if (dataSingleTask.Status < (int)TaskStatus.notReady)
                {
                    dataSingleTask.Status = (int)TaskStatus.notReady;
                }
                LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).UpdateItem(dataSingleTask);
                return true;
            }

            #region Reset Task Check
            // A true result from the reset check stops all further checks for this call.
            if (ResetTask.ResetTaskCheck2(dataSingleTask))
            {
                return true;
            }
            #endregion
            SysSendingTask lastsendingRequest = GetLastSendingRequest();

            if (lastsendingRequest != null)
            {
                if (!deactivateSendReceiveOnlyParameterCheck)
                {
                    // ReadyForProcessing is the value the SENDRECVONLY block further down writes
                    // to the linked sending tasks. Once it is set, later calls stop here with true
                    // unless the caller sets the flag.
                    if (lastsendingRequest.Parameters == TaskSubType.SENDRECVONLY.ToString() && lastsendingRequest.ReceivingTaskProcessingStatus == (int)TaskProgressingStatus.ReadyForProcessing)
                    {
                        return true;
                    }
                }
                // The first user setup row supplies receivedLastDataEntryNo, and every expected
                // number below is counted from that value plus one.
                SysUserSetup currentUserSetup = LocalDatabaseSwitch.GetInstance(DatabaseType.Main).GetItemsSysUserSetup<SysUserSetup>().FirstOrDefault();
                if (currentUserSetup == null)
                {
                    throw new Exception("could not load User Setup for CheckDataMessageForProcessing");
                }
                // The SubType string is parsed by enum name. An unknown name throws here, and a
                // known name other than the three handled cases reaches the default branch and
                // throws there.
                if (!Enum.TryParse(lastsendingRequest.SubType, out TaskSubType subtype))
                {
                    throw new Exception("TaskProcessingCheck->CheckDataMessageForProcessingV2, could not parse TaskSubType:" + lastsendingRequest.SubType);
                }
                switch (subtype)
                {

                    case TaskSubType.INITREQ:
                        // After INITREQ only the entry directly after the last received one may
                        // proceed. Example: receivedLastDataEntryNo 22 and task 23 returns false.
                        // For task 25, entry 23 is requested only if it is neither queued nor
                        // present in the receiving table, and the method returns true.
                        if (currentUserSetup.receivedLastDataEntryNo + 1 != dataSingleTask.EntryNo)
                        {
                            if (!CheckTaskIsInQueue(currentUserSetup.receivedLastDataEntryNo + 1, (int)TaskType.Data) && LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).GetItemsTasksFor_EntryNo_Type<SysReceivingTask>(currentUserSetup.receivedLastDataEntryNo + 1, (int)TaskType.Data).Any() == false)
                            {
                                CreateRequestTask(currentUserSetup.receivedLastDataEntryNo + 1);
                            }
                            return true;
                        }
                        return false;

                    case TaskSubType.RESETREQ:
                    case TaskSubType.SYNCREQ:
                        // A SYNCCOMP receiving task linked to this request's EntryNo means the
                        // remote side has finished sending this sync. Without one, every path
                        // below returns true, so no data task is released before the SYNCCOMP
                        // arrives. That branch only looks for gaps to request.
                        SysReceivingTask lastSyncCompTask = LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).GetItemsTasksFor_LinkedTaskEntryNo_LinkedTaskType_SubType<SysReceivingTask>(lastsendingRequest.EntryNo, (int)TaskType.Data, TaskSubTypeIncoming.SYNCCOMP.ToString()).FirstOrDefault();
                        if (lastSyncCompTask == null)
                        {
                            IEnumerable<SysReceivingTask> allDataTasks = LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).GetItemsTasksFor_Type_lessStatus<SysReceivingTask>((int)TaskType.Data, (int)TaskStatus.success);
                            if (allDataTasks != null)
                            {
                                // The highest EntryNo among Data tasks still below success status.
                                // A task at or above it needs no gap search and simply waits.
                                int lastreceivedNo = allDataTasks.Max(x => x.EntryNo);
                                if (dataSingleTask.EntryNo >= lastreceivedNo)
                                {
                                    return true;
                                }
                                else
                                {
                                    // EntryNo is not last task received
                                    // Check for missing Numbers
                                    List<int> expectedNumbers = new List<int>();

                                    // Liste mit zu erwartenden EntryNos -> 22(current userSetup), 24(aktuelle) -> 22,23,24
                                    for (int i = currentUserSetup.receivedLastDataEntryNo + 1; i < lastreceivedNo + 1; i++)
                                    {
                                        // Example: receivedLastDataEntryNo 21 and lastreceivedNo
                                        // 24 give 22, 23 and 24, with the upper bound included.
                                        expectedNumbers.Add(i);
                                    }
                                    // Only numbers with no receiving row at all count as missing.
                                    // CreateRequestTask may still skip one under its own header
                                    // rule.
                                    foreach (int missingTask in expectedNumbers.Where(missingTaskEntryNo => !LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).GetItemsTasksFor_EntryNo_Type<SysReceivingTask>(missingTaskEntryNo, (int)TaskType.Data).Any()))
                                    {
                                        /*task missing sent download request for task*/
                                        Debugger.WriteLine($"missing task detected EntryNo:{missingTask}");
                                        if (!CheckTaskIsInQueue(missingTask, (int)TaskType.Data))
                                        {
                                            Debugger.WriteLine($"missing task requested EntryNo:{missingTask}");
                                            CreateRequestTask(missingTask);
                                        }
                                    }
                                    return true;
                                }
                            }
                            return true;
                        }
                        else
                        {
                            // found sync completed
                            // check earlier received EntryNumbers is continues up to sync completed number

                            if (lastSyncCompTask.Status >= (int)TaskStatus.processingSuccess)
                            {
                                return true;
                            }
                            else
                            {

                                // Loads the open Data tasks up to the SYNCCOMP entry number, with
                                // the success and processingSuccess values passed as the query's
                                // status filters.
                                IEnumerable<SysReceivingTask> allDataTasks = LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).GetItemsTasksFor_Type_less_equal_EntryNo_lessStatus_AndNotStatus<SysReceivingTask>((int)TaskType.Data, lastSyncCompTask.EntryNo, (int)TaskStatus.success, (int)TaskStatus.processingSuccess);

                                int firstExpectedNumber = currentUserSetup.receivedLastDataEntryNo + 1;
                                int lastExpectedNumber = lastSyncCompTask.EntryNo;
                                List<int> expectedNumbers = new List<int>();

                                // Liste mit zu erwartenden EntryNos -> 22(current userSetup), 24(aktuelle) -> 22,23,24
                                for (int i = firstExpectedNumber; i < lastExpectedNumber + 1; i++)
                                {
                                    // The range runs from receivedLastDataEntryNo + 1 up to and
                                    // including the SYNCCOMP number. Example: 21 and 25 give 22 to
                                    // 25. If the SYNCCOMP number is not above
                                    // receivedLastDataEntryNo, the list stays empty and no gap can
                                    // be found.
                                    expectedNumbers.Add(i);
                                }

                                // Materialises the query once, so the checks and loops below do
                                // not run it against the database again.
                                SysReceivingTask[] dataTasks = allDataTasks as SysReceivingTask[] ?? allDataTasks.ToArray();
                                int[] opentasks = dataTasks.Select(x => x.EntryNo).ToArray();
                                List<int> missingNumbers = new List<int>();

                                foreach (int expectedNumber in expectedNumbers)
                                {
                                    // A number is missing when no loaded open task carries it. A
                                    // number whose task is no longer open is also counted here,
                                    // and the filter further down drops any number that still has
                                    // a receiving row.
                                    if (opentasks.All(x => x != expectedNumber))
                                    {
                                        missingNumbers.Add(expectedNumber);
                                        Debugger.WriteLine($"missing expectedNumber:{expectedNumber} in open Tasks");
                                    }
                                    else
                                    {
                                        Debugger.WriteLine($"found expectedNumber:{expectedNumber} in open Tasks");
                                    }
                                }

                                if (missingNumbers.Any()) // check if expected Numbers are missing
                                {
                                    // The first filter skips numbers that exist in the receiving
                                    // table in any status. The second skips numbers already
                                    // queued. The method returns true after this even when every
                                    // number was filtered out.
                                    foreach (int missingTask in missingNumbers
                                        .Where(missingTaskEntryNo => !LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).GetItemsTasksFor_EntryNo_Type<SysReceivingTask>(missingTaskEntryNo, (int)TaskType.Data).Any())
                                        .Where(missingTaskEntryNo => !CheckTaskIsInQueue(missingTaskEntryNo, (int)TaskType.Data)))
                                    {
                                        /*task missing sent download request for task*/

                                        CreateRequestTask(missingTask);

                                    }

                                    return true;
                                }

                                // Set once any open task is not yet in downloaded status. It then
                                // triggers a receive pass and a true result for this call.
                                bool butdownloadOpen = false;
                                // check if there are any missing downloads 
                                if (dataTasks.Any(x => x.Status != (int)TaskStatus.downloaded))
                                {
                                    foreach (var singleT in dataTasks.Where(x => x.Status != (int)TaskStatus.downloaded))
                                    {
                                        butdownloadOpen = true;
                                        //double check download request is successfull
                                        //if not send and add queue
                                        //if yes set probably to success, to prevent deadlock

                                        SysTransferTracking downloadDataReceived = LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).GetSysTransferTracking<SysTransferTracking>().FirstOrDefault(x => x.Dicrection == (int)TransferDirection.receiving && x.LinkedTaskEntryNo == singleT.EntryNo && x.SourceEntryNo == singleT.EntryNo);


                                        // Looks for a receiving transfer-tracking row whose linked
                                        // and source entry numbers both equal this task's EntryNo.
                                        // With no such row, the entry is requested again unless it
                                        // is already queued.
                                        if (downloadDataReceived == null)
                                        {
                                            if (!CheckTaskIsInQueue(singleT.EntryNo, (int)TaskType.Data))
                                            {
                                                CreateRequestTask(singleT.EntryNo);
                                            }
                                            // no information found, ev. restart inbetwean

                                            Debugger.WriteLine($"missing download for EntryNo:{singleT.EntryNo} SubType:{singleT.SubType}");

                                        }
                                        else
                                        {
                                            // there is already info.
                                            if (downloadDataReceived.Status == TransferState.ProcessingError && downloadDataReceived.ProcessErrorCounter >= 5)
                                            {
                                                // tried for 5 times
                                                if (!CheckTaskIsInQueue(singleT.EntryNo, (int)TaskType.Data))
                                                {
                                                    // Reached only after the transfer failed in
                                                    // processing and ProcessErrorCounter is 5 or more.
                                                    // Fewer failures leave the entry alone for this
                                                    // call.
                                                    CreateRequestTask(singleT.EntryNo);
                                                }
                                            }
                                            else if (downloadDataReceived.Status == TransferState.Success)
                                            {
                                                // Matches on ProcessID, Type and SubType only, and
                                                // takes the first such row. The older check further
                                                // down also matches EntryNo.
                                                SysReceivingTask taskHelper = LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).GetItemsTasks<SysReceivingTask>().FirstOrDefault(x => x.ProcessID == singleT.ProcessID && x.Type == singleT.Type && x.SubType == singleT.SubType);
                                                if (taskHelper != null)
                                                {
                                                    /*just in case to prevend deadlocks set status downloaded */
                                                    Debugger.WriteLine($"CheckDataMessageForProcessingV2 found success download for EntryNo:{singleT.EntryNo} SubType{singleT.SubType}, try to change status current:{singleT.Status}");
                                                    // Only statuses at or below notReady are raised to
                                                    // downloaded, so a task that is already further
                                                    // along keeps its status.
                                                    if (taskHelper.Status <= (int)TaskStatus.notReady)
                                                    {
                                                        taskHelper.Status = (int)TaskStatus.downloaded;
                                                        LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).UpdateItem(taskHelper);
                                                    }

                                                }
                                            }
                                            // no else -> do nothing
                                        }
                                    }

                                    if (butdownloadOpen)
                                    {
                                        try
                                        {
                                            // Starts a receiving pass directly so that the open
                                            // downloads can progress. Any exception from it is
                                            // discarded, and the method still returns true.
                                            new HttpClientCommunicationManager().MainProcess((int)TransferDirection.receiving);
                                        }
                                        catch (Exception)
                                        {
                                        }
                                    }
                                    return true;
                                }
                                // Walks the open tasks in EntryNo order from the lowest and needs
                                // consecutive numbers. Example: 22, 23 and 25 fail at 25, where 24
                                // was expected, and the method returns true.
                                var tasklist = dataTasks.OrderBy(x => x.EntryNo);
                                int shouldBeNumberHlp = -1;
                                foreach (SysReceivingTask singleTask in tasklist)
                                {
                                    if (shouldBeNumberHlp < 0)
                                    {
                                        shouldBeNumberHlp = singleTask.EntryNo;
                                    }
                                    else
                                    {
                                        shouldBeNumberHlp++;
                                        if (singleTask.EntryNo != shouldBeNumberHlp)
                                        {
                                            Debugger.WriteLine("last check before start processing discover missing no....");
                                            return true;
                                        }
                                    }
                                }
                                foreach (SysReceivingTask singleTask in dataTasks)
                                {
                                    Debugger.WriteLine($"ReadyForProcessing:{singleTask.EntryNo} {singleTask.SubType} {singleTask.Type}");
                                }


                                // With SENDRECVONLY, the tasks are not released for processing
                                // here. Instead the linked sending tasks are marked
                                // ReadyForProcessing, which the early check near the top then uses
                                // to hold later calls.
                                if (!deactivateSendReceiveOnlyParameterCheck)
                                {
                                    //Take care of SENDRECVONLY Situation
                                    if (lastsendingRequest.Parameters == TaskSubType.SENDRECVONLY.ToString())
                                    {
                                        // Groups the Data-linked open tasks by LinkedTaskEntryNo,
                                        // so each linked sending task is looked up and updated
                                        // once.
                                        foreach (var temp in dataTasks.Where(x => x.LinkedTaskType == (int)TaskType.Data).GroupBy(x => x.LinkedTaskEntryNo))
                                        {
                                            // just in case of dead lock
                                            SysSendingTask ast = LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).GetItemsTasksFor_EntryNo_Type<SysSendingTask>(temp.Key, (int)TaskType.Data).FirstOrDefault();
                                            if (ast != null)
                                            {
                                                ast.ReceivingTaskProcessingStatus = (int)TaskProgressingStatus.ReadyForProcessing;
                                                LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).UpdateItem(ast);
                                            }
                                            else
                                            {
                                                Debugger.WriteLine($"TaskProcessingCheck->CheckDataMessageForProcessingV, could not find updateSendingTask for entryNo:{temp.Key}, type: Data");
                                            }

                                        }
                                        // The event is raised with SYNCCOMP as its subtype. The
                                        // GUI completion, the sending-update event and the reset
                                        // of the general type follow in this order before the
                                        // method returns true.
                                        Session.GetInstance()?.CoreSynchronisation.TcpMessageStatus.Instance_TcpProcessMessageEvent(null, new TCPIPSocketCommunication.TcpProcessMessageEventArgs(0, 0, TaskSubTypeIncoming.SYNCCOMP.ToString(), "", false, true, false, "", false));
                                        GUITaskStatusProcessor.CompleteTasksSuccessfulProcessed();
                                        LannoVex.Package_Management.UiPackageManagerAccess.FireSendingUpdateTaskCreatedEvent();
                                        Session.GetInstance().Status.Synchronisation.SetNewCurrentGeneralType(SessionStatus.RemoteProgressGeneralTyp.Undefined);

                                        return true;
                                    }
                                }
                                // The normal release path reports how many tasks are ready to the
                                // GUI and returns false, so processing may start.
                                GUITaskStatusProcessor.SendUiTaskCompleteDownloadedReadyForProcessing(dataTasks.Count());
                                return false;

                            }
                        }
                    // Reached for parsed subtypes other than INITREQ, RESETREQ and SYNCREQ.
                    default:
                        // wrong init command received
                        throw new Exception("something is wrong");
                }
            }
            // Reached only when GetLastSendingRequest found no Data sending task.
            throw new Exception("could not find start remoting Task(\"INITREQ\",\"RESETREQ\",\"SYNCREQ\") in Sending Table");

        }
        /// <summary>
        /// Gets the highest EntryNo among Data sending tasks and then loads that row.
        /// FirstOrDefault yields null when no row has that number, and the caller above then
        /// throws.
        /// </summary>
        internal static SysSendingTask GetLastSendingRequest()
        {
            int requestEntryNo = LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).GetItemsSendingTasksPer_Type_MAX_EntryNo((int)TaskType.Data);
            return LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).GetItemsTasksFor_EntryNo_Type<SysSendingTask>(requestEntryNo, (int)TaskType.Data).FirstOrDefault();

        }
        /// <summary>
        /// The older rule set does not look at the sending request. It releases tasks strictly in
        /// EntryNo order and, for sync tasks, waits for a gap-free run ending in SYNCCOMP. True
        /// means wait. Any exception is rethrown as a plain Exception whose message holds only the
        /// stack trace, without the original message or an inner exception.
        /// </summary>
        internal static bool CheckDataMessageForProcessing(SysReceivingTask dataSingleTask)
        {
            try
            {
                if (dataSingleTask.Channel == (int)TaskChannel.TCP && string.IsNullOrEmpty(Encoding.UTF8.GetString(dataSingleTask.Data)))
                {
                    if (dataSingleTask.Status < (int)TaskStatus.notReady)
                    {
                        dataSingleTask.Status = (int)TaskStatus.notReady;
                    }
                    LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).UpdateItem(dataSingleTask);
                    return true;
                }

                #region Reset Task Check
                if (ResetTask.ResetTaskCheck2(dataSingleTask))
                {
                    return true;
                }
                #endregion

                // check if missing task is found , request from remote
                if (LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).GetItemsTasksFor_Type_lessEntryNo_lessStatus<SysReceivingTask>((int)TaskType.Data, dataSingleTask.EntryNo, (int)TaskStatus.success).Any())
                {
                    // not ready, last entry still not received or processing status still not success.
                    return true;
                }
                // Reached only when no Data task with a smaller EntryNo is still below success
                // status, so an earlier unfinished task always holds this one.
                SysUserSetup currentUserSetup = LocalDatabaseSwitch.GetInstance(DatabaseType.Main).GetItemsSysUserSetup<SysUserSetup>().FirstOrDefault();
                if (currentUserSetup == null)
                {
                    throw new Exception("could not load User Setup for CheckDataMessageForProcessing");
                }
                #region check if missing any not receiving tasks ->status si notReady,downloaded,receiving
                //  missing task detected -> also send 
                // EntryNo higher -> request next Task as Dataupdate
                // gibt es wo tasks:  receivedLastDataEntryNo ... current Entry No
                // receivedLastDataEntryNo immer gerechnet von teilweise 00? 7 or 8 , processing started for receivedLastDataEntryNo + 1,+2 ...
                //Check gaps of Task Array

                var allSDataTasks = LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).GetItemsTasks<SysReceivingTask>().Where(x => x.Type == (int)TaskType.Data && x.EntryNo > currentUserSetup.receivedLastDataEntryNo).OrderBy(x => x.EntryNo).ToArray();

                // test if any up top currentUserSetup.receivedLastDataEntryNo , then request Task currentUserSetup.receivedLastDataEntryNo+1 once
                int shouldBeNumber = currentUserSetup.receivedLastDataEntryNo + 1;

                // Checks one expected number per loaded task, starting at receivedLastDataEntryNo
                // + 1. Example: last 21 with tasks 22, 23 and 26 checks 22, 23 and 24, finds 24
                // missing, requests it and returns true.
                foreach (SysReceivingTask st in allSDataTasks)
                {
                    if (allSDataTasks.All(x => x.EntryNo != shouldBeNumber))
                    {
                        if (!CheckTaskIsInQueue(shouldBeNumber, (int)TaskType.Data))
                        {
                            CreateRequestTask(shouldBeNumber);
                        }
                        return true;
                    }
                    shouldBeNumber++;
                }




                //Last received SysReceivingTask where EntryNo is down below the last number is the yongest task
                SysReceivingTask lastsgChecked = LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).GetItemsTasks<SysReceivingTask>().OrderBy(x => x.EntryNo).Where(x => x.Type == (int)TaskType.Data && x.EntryNo > currentUserSetup.receivedLastDataEntryNo).FirstOrDefault();
                // The query sorts ascending before taking the first row, so this is the lowest
                // pending number above receivedLastDataEntryNo. The task waits unless it is that
                // entry or the direct successor, and the direct successor is requested if it is
                // not queued.
                if (lastsgChecked != null)
                {
                    if (lastsgChecked.EntryNo != dataSingleTask.EntryNo && currentUserSetup.receivedLastDataEntryNo + 1 != dataSingleTask.EntryNo)
                    {
                        if (!CheckTaskIsInQueue(currentUserSetup.receivedLastDataEntryNo + 1, (int)TaskType.Data))
                        {
                            CreateRequestTask(currentUserSetup.receivedLastDataEntryNo + 1);
                        }
                        return true;
                    }
                }

                #endregion
                #region put additional Checks if the sync is completed (SYNCCOMP is received)
                // A task without ProcessID proceeds only when it directly follows the last
                // received entry. Example: last 40 and task 41 return false. Task 43 requests 41
                // and returns true.
                if (string.IsNullOrEmpty(dataSingleTask.ProcessID))
                {
                    // Kein Problem sind nur SYNC Task die empfangen wurden den Rest kann man angehen
                    if (currentUserSetup.receivedLastDataEntryNo + 1 != dataSingleTask.EntryNo)
                    {
                        if (!CheckTaskIsInQueue(currentUserSetup.receivedLastDataEntryNo + 1, (int)TaskType.Data))
                        {
                            CreateRequestTask(currentUserSetup.receivedLastDataEntryNo + 1);
                        }
                        return true;
                    }

                    return false;
                }
                // If the next entry exists with an empty ProcessID, this task is released at once
                // and the sync checks below are skipped.
                if (LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).GetItemsTasks<SysReceivingTask>().Any(x => x.Type == (int)TaskType.Data && x.EntryNo == dataSingleTask.EntryNo + 1 && x.ProcessID == ""))
                {


                    // Fast next task available return no fututher check needed
                    return false;
                }

                // filter last SYNCCOMP or SYNCDATA if SYNCCOMP available take 
                SysReceivingTask[] filterProcessedTasks = LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).GetItemsTasks<SysReceivingTask>().Where(x => x.Type == (int)TaskType.Data && x.LinkedTaskEntryNo == dataSingleTask.LinkedTaskEntryNo && x.Status < (int)TaskStatus.success &&
                (x.SubType == TaskSubTypeIncoming.SYNCCOMP.ToString() ||
                        x.SubType == TaskSubType.SYNCDATA.ToString() ||
                        x.SubType == TaskSubTypeIncoming.TABLEUPDATE.ToString())
                            ).OrderBy(x => x.EntryNo).ToArray();


                // The filtered set holds the unfinished SYNCCOMP, SYNCDATA and TABLEUPDATE tasks
                // that share this task's LinkedTaskEntryNo, sorted by EntryNo. If it is empty, the
                // method falls through to the final true.
                if (filterProcessedTasks.Any())
                {
                    int firstTaskNumber = filterProcessedTasks.First().EntryNo;
                    int lastTaskNumber = filterProcessedTasks.Last().EntryNo;
                    List<int> expectedNumbers = new List<int>();

                    // Liste mit zu erwartenden EntryNos -> 22(current userSetup), 24(aktuelle) -> 22,23,24
                    for (int i = firstTaskNumber; i < lastTaskNumber + 1; i++)
                    {
                        // Covers every number from the first to the last filtered entry, both
                        // included.
                        expectedNumbers.Add(i);
                    }

                    // Liste aller vorhandenen EntryNos -> 22,24,25
                    List<int> tasks = filterProcessedTasks.Select(x => x.EntryNo).ToList();

                    // FIND missing entries like 24->23
                    List<int> missingNumbers = tasks.Except(expectedNumbers).ToList();

                    if (missingNumbers.Any() == false)
                    {
                        // Gives the gaps inside the filtered run. Example: entries 30, 31 and 34
                        // give 32 and 33.
                        missingNumbers = expectedNumbers.Except(tasks).ToList();
                        //zum beispiel fehlen received 2,  expectd 3-8 -> request 2
                    }



                    if (missingNumbers.Any()) // Missing Entries bekannt -> send REQ
                    {
                        // falls missingNumbers bekannt, wenn man schon über der höchsten Expected zahl ist
                        //http requests to remote if something missing
                        foreach (int missingTask in missingNumbers.Where(missingTaskEntryNo => LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).GetItemsTasks<SysSendingTask>().Any(x => x.ProcessID == dataSingleTask.ProcessID && x.LinkedTaskEntryNo == missingTaskEntryNo && x.LinkedTaskType == (int)TaskType.Data && x.SubType == TaskSubType.REQ_TENTRY_D.ToString()) == false))
                        {
                            // A gap is requested only if no REQ_TENTRY_D sending task already
                            // exists for it under this ProcessID and it is not queued. The method
                            // returns true either way.
                            if (!CheckTaskIsInQueue(missingTask, (int)TaskType.Data))
                            {
                                CreateRequestTask(missingTask);
                            }
                        }


                        return true;
                    }
                    else
                    {
                        // task groesser als das erste was wir haben
                        // alle versch auf SYNCDATA oder SYNCCOMP stehen
                        // Es gibt keine missinenNumbers bekannt
                        if ((currentUserSetup.receivedLastDataEntryNo + 1) != firstTaskNumber)
                        {

                            // The run has no gaps but does not start directly after the last
                            // received entry, so that next entry is requested and the task waits.
                            if (!CheckTaskIsInQueue(currentUserSetup.receivedLastDataEntryNo + 1, (int)TaskType.Data))
                            {
                                CreateRequestTask(currentUserSetup.receivedLastDataEntryNo + 1);
                            }
                            return true;
                        }

                        // The sync run counts as complete only when its highest entry is the
                        // SYNCCOMP. Until then the task waits.
                        if (filterProcessedTasks.Last().SubType != TaskSubTypeIncoming.SYNCCOMP.ToString())
                        {
                            return true;
                        }

                        if (filterProcessedTasks.Any(x => x.Status != (int)TaskStatus.downloaded))
                        {
                            // This repeats the download repair of CheckDataMessageForProcessingV2,
                            // but the tracking lookup also matches ProcessID and the queue checks
                            // use type 0. No receive pass is started here.
                            foreach (var singleT in filterProcessedTasks.Where(x => x.Status != (int)TaskStatus.downloaded))
                            {
                                //double check download request is successfull
                                //if not send and add queue
                                //if yes set probably to success, to prevent deadlock

                                SysTransferTracking downloadDataReceived = LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).GetSysTransferTracking<SysTransferTracking>().FirstOrDefault(x => x.Dicrection == (int)TransferDirection.receiving && x.LinkedTaskEntryNo == singleT.EntryNo && x.ProcessID == singleT.ProcessID && x.SourceEntryNo == singleT.EntryNo);


                                if (downloadDataReceived == null)
                                {
                                    if (!CheckTaskIsInQueue(singleT.EntryNo, 0))
                                    {
                                        CreateRequestTask(singleT.EntryNo);
                                    }
                                    // no information found, ev. restart inbetwean
                                }
                                else
                                {
                                    // there is already info.
                                    if (downloadDataReceived.Status == 20)
                                    {
                                        // A tracking status of 20 leads to a new request without
                                        // looking at ProcessErrorCounter.
                                        if (!CheckTaskIsInQueue(singleT.EntryNo, 0))
                                        {
                                            CreateRequestTask(singleT.EntryNo);
                                        }
                                    }
                                    else if (downloadDataReceived.Status == TransferState.Success)
                                    {
                                        SysReceivingTask taskHelper = LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).GetItemsTasks<SysReceivingTask>().FirstOrDefault(x => x.ProcessID == singleT.ProcessID && x.Type == singleT.Type && x.SubType == singleT.SubType && x.EntryNo == singleT.EntryNo);
                                        // Only a task at or below notReady is moved to downloaded,
                                        // and the lookup also matches EntryNo, so singleT's own
                                        // row is changed.
                                        if (taskHelper != null && taskHelper.Status <= (int)TaskStatus.notReady)
                                        {
                                            /*just in case to prevend deadlocks set status downloaded */
                                            taskHelper.Status = (int)TaskStatus.downloaded;
                                            LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).UpdateItem(taskHelper);
                                        }
                                    }

                                }
                            }
                            return true;
                        }
                        else
                        {
                            // check if all needed tasks are there device is up 2 date
                            if (LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).GetItemsTasks<SysReceivingTask>().Any(x => x.Type == (int)TaskType.Data && x.EntryNo > expectedNumbers.Last() && x.Status < (int)TaskStatus.success && (x.ProcessID == "" || x.ProcessID != dataSingleTask.ProcessID)) == false)
                            {
                                // Releases the task when no unfinished Data task lies above the
                                // run and belongs to another process or has no ProcessID.
                                // Otherwise the task waits.
                                return false;
                            }
                            else
                            {
                                return true;
                            }
                        }

                    }
                }
                // Reached when no unfinished sync task shares this task's link, so the task waits.
                return true;

                #endregion
            }
            catch (Exception ex)
            {
                // Wrapping keeps only the stack trace text, so callers cannot catch the original
                // exception type.
                throw new Exception("check received tasks for process was not successful:" + ex.StackTrace);
            }
        }
    }

}
