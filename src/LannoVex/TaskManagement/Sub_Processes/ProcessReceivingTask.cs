/*
 * Processes tasks from the remote side stored in the sync database: data messages that install
 * table definitions or load rows from downloaded XML files, and system messages that update,
 * resend or report on linked sending tasks. ProcessOpenTaskEntries, serialized by a static lock,
 * selects open receiving tasks, and ProcessData routes each one to ProcessSystemMessages or
 * ProcessDataMessages. A checked data message is processed either alone in its own transaction or
 * with the rest of its retrieval in one transaction under both database locks. On failure the work
 * is rolled back, the tasks get an error status, and ProcessError and RESETREQ sending tasks are
 * created.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using LannoVex.BL;
using LannoVex.internalTable;
using LannoVex.SQLite;
using LannoVex.DL;
using LannoVex.TaskManagement.Helper;
using LannoVex.THC;
using System.Xml;
using System.Xml.Linq;
using System.IO;
using LannoVex.FileManager;
using LannoVex.UserManagement;
using LannoVex.TaskManagement;
using LannoVex.Package_Management;
using LannoVex.RemoteManager;
using LannoVex.Extensions;
using TCPIPSocketCommunication;
using LannoVex.TaskManagement.BackgroundProcessingQueue;
using LannoVex.Version_Management;

namespace LannoVex.TaskManagement.Sub_Processes
{
    /// <summary>
    /// Holds only static members; the one shared field is Locker.
    /// </summary>
    class ProcessReceivingTask
    {
        /// <summary>
        /// Held for the whole of ProcessOpenTaskEntries, so two scans through it never overlap;
        /// callers that reach ProcessDataMessages or ProcessSystemMessages directly do not take it.
        /// </summary>
        static readonly object Locker = new object();

        /// <summary>
        /// Entry point for one data message. It reloads the task by EntryNo and Type instead of
        /// using a caller's copy, runs the readiness check for the current protocol, and stops when
        /// the check returns true. deactivateSendReceiveOnlyParameterCheck is passed only to the
        /// newer check. An exception thrown by either check is logged, and processing then
        /// continues as if the check had returned false.
        /// </summary>
        internal static void ProcessDataMessages(int entryNo, int taskType, bool deactivateSendReceiveOnlyParameterCheck = false)
        {
            // Takes the first task with this EntryNo and Type whose status is below 8; a task at
            // or above that status yields null, and the method returns without doing anything.
            SysReceivingTask dataSingleTask = LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).GetItemsTasksFor_EntryNo_Type_lessStatus<SysReceivingTask>(entryNo, taskType, 8).FirstOrDefault();
            if (dataSingleTask == null) return;
            Debugger.WriteLine("try to start processDataMessage for EntryNo:{0}, Type:{1}, Status:{2}", dataSingleTask.EntryNo, dataSingleTask.Type, dataSingleTask.Status);
            try
            {
                // With the bundling protocol feature active, CheckDataMessageForProcessingV2
                // decides; otherwise the older check is used. In both cases true means the message
                // must not be processed now.
                if (VersionManager.CheckForFeatureActivatingWithProtocolVersion((int)FeatureActivationWithProtocolVersion.BundlingPackagesWithLittleSize))
                {
                    if (TaskProcessingCheck.CheckDataMessageForProcessingV2(dataSingleTask, deactivateSendReceiveOnlyParameterCheck)) return;
                }
                else
                {
                    if (TaskProcessingCheck.CheckDataMessageForProcessing(dataSingleTask)) return;
                }
            }
            catch (Exception ex)
            {
                Debugger.WriteLine("CheckDataMessageForProcessing Exception:{0}", ex.Message);
            }
            // Reached after a check returned false or threw.
            ProcessCheckedDataMessages(dataSingleTask);
        }

        /// <summary>
        /// Processes a checked data message in one of two modes. takeEntryProcessID selects the
        /// single path, which commits this task alone, or the batch path, which processes the tasks
        /// of the current retrieval in one transaction so they succeed or fail together. The user
        /// setup record is loaded once, and its receivedLastDataEntryNo is advanced for each
        /// processed task.
        /// </summary>
        private static void ProcessCheckedDataMessages(SysReceivingTask dataSingleTask)
        {
            if (dataSingleTask == null) return;
            List<SysObjectHelper> confData = new List<SysObjectHelper>();
            SysUserSetup currentUserSetup = LocalDatabaseSwitch.GetInstance(DatabaseType.Main).GetItemsSysUserSetup<SysUserSetup>().FirstOrDefault();
            // Thrown before any transaction starts; when the call came through ProcessData, that
            // method's catch turns it into a ProcessError and an error status for the task.
            if (currentUserSetup == null) throw new Exception("could not load User Setup for CheckDataMessageForProcessing");
            bool takeEntryProcessID;
            SysSendingTask SYNCREQTask = null;

            // Without the bundling feature (the else branch), a task with an empty ProcessID takes
            // the single path and any other task takes the batch path.
            if (VersionManager.CheckForFeatureActivatingWithProtocolVersion((int)FeatureActivationWithProtocolVersion.BundlingPackagesWithLittleSize))
            {
                // Under the bundling feature, the mode depends on the newest request sent, which
                // is the highest EntryNo among INITREQ, RESETREQ and SYNCREQ sending tasks. Only
                // an INITREQ leads to the single path; a missing request, a SYNCREQ or a RESETREQ
                // leads to the batch path. Example: sending tasks INITREQ 12 and SYNCREQ 30 give
                // 30, a SYNCREQ, so takeEntryProcessID is false.
                int syncReqEntryNo = LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).GetItemsSendingTasksPer_Type_SubType_MAX_ExtryNo((int)TaskMessageType.Sending, TaskHelperObjects.TaskSubType.INITREQ.ToString(), TaskHelperObjects.TaskSubType.RESETREQ.ToString(), TaskHelperObjects.TaskSubType.SYNCREQ.ToString());
                SYNCREQTask = LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).GetItemsTasksFor_EntryNo_Type<SysSendingTask>(syncReqEntryNo, 1).FirstOrDefault();
                takeEntryProcessID = SYNCREQTask != null ? SYNCREQTask.SubType == TaskHelperObjects.TaskSubType.INITREQ.ToString() : false;
            }
            else
                takeEntryProcessID = string.IsNullOrEmpty(dataSingleTask.ProcessID);

            // On the single path, the database writes for the task's processing, its Processed
            // status, the setup update and the PROCESSED reply share one transaction. A failure
            // therefore leaves none of them committed.
            if (takeEntryProcessID == true) // --> normal downloading
            {
                #region Normal Download with own Transaction

                try
                {
                    // The transaction opens before the TCP and UI notifications. Those are wrapped
                    // in empty catches, so a notification failure cannot roll back the data.
                    SetBeginTransaction();
                    #region send tcp message begin

                    try
                    {
                        CheckSubTypeBeforeSendTcpProcessMessage(dataSingleTask, true);
                    }
                    catch
                    {
                    }

                    #endregion

                    #region Update Ui

                    try
                    {
                        // The UI is given 0 as the count here; the batch path passes its running
                        // counter instead.
                        GUITaskStatusProcessor.SendUiTaskProcess(0, true, false);
                    }
                    catch
                    {
                    }

                    #endregion

                    ProcessSingleDataMessages(dataSingleTask, ref confData);
                    // The status is set to Processed and saved after the handler returns. This
                    // save also stores the cleared Data field of TABLEINIT, TABLEUPDATE and
                    // SYNCDATA messages.
                    dataSingleTask.Status = (int)TaskProcessingStatus.Processed;
                    LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).UpdateItem<SysReceivingTask>(dataSingleTask);
                    // UpdateSetup throws unless exactly one setup row is updated, which sends this
                    // task into the error branch below.
                    UpdateSetup(dataSingleTask, currentUserSetup);

                    #region send tcp message end

                    try
                    {
                        CheckSubTypeBeforeSendTcpProcessMessage(dataSingleTask, false);
                    }
                    catch
                    {
                    }

                    #endregion

                    #region Update Ui

                    try
                    {
                        GUITaskStatusProcessor.SendUiTaskProcess(0, false, false);
                    }
                    catch
                    {
                    }

                    #endregion

                    // The PROCESSED sending task echoes this task's ProcessID, Type and EntryNo
                    // back and is created before the transaction is committed.
                    SendMessageState(TaskHelperObjects.TaskSubType.PROCESSED, dataSingleTask);

                    SetEndTransaction();
                }
                catch (Exception ex)
                {
                    // The message is captured before the rollback, so the same text goes into the
                    // task record, the ProcessError payload and the RESETREQ payload.
                    string exMsg = ex.Message;
                    Debugger.WriteLine("ProcessReceivingTask processDataMessages SingleProcess Error for EntryNo:{0},Type:{1} with exception:{2} stack:{3}", dataSingleTask.EntryNo, dataSingleTask.Type, ex.Message, ex.StackTrace);
                    // The failed work is rolled back first. A fresh transaction then records the
                    // error state, so the error entries are committed even though the data changes
                    // are not.
                    SetRollbackTransaction();
                    try
                    {
                        SetBeginTransaction();
                        dataSingleTask.Status = (int)TaskProcessingStatus.HasErrorsInProcessing;
                        dataSingleTask.ExceptionMessage = exMsg;
                        dataSingleTask.ExceptionDT = DateTime.Now;
                        LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).UpdateItem<SysReceivingTask>(dataSingleTask);
                        //Task was not processed and gets status ERROR/ERROR. In order to determine this a message is created to be shown in ERROR TAB                            
                        try
                        {
                            // The ProcessError sending task carries the failed task's ProcessID
                            // and links back to it by EntryNo and Type, so the error can be
                            // matched to this message.
                            TaskManager.CreateSendingTask(TaskHelperObjects.TaskSubType.ProcessError, new RequestObject() { ProcessId = dataSingleTask.ProcessID, LinkedTaskEntryNo = dataSingleTask.EntryNo, LinkedTaskType = dataSingleTask.Type, Data = Encoding.UTF8.GetBytes(@"<errorMessage><![CDATA[" + exMsg + "]]></errorMessage>"), Message = exMsg });
                        }
                        catch (Exception exNb)
                        {
                            Debugger.WriteLine("ProcessReceivingTask processDataMessages SingleProcess in !catch! Create ProcessError sending task for NAV exception for EntryNo:{0},Type:{1} with exception:{2} stack:{3}", dataSingleTask.EntryNo, dataSingleTask.Type, exNb.Message, exNb.StackTrace);
                        }
                        //Create a RESETREQ Message in order to delete all data         
                        try
                        {
                            // Listeners are told that processing of this task ended, with the
                            // subtype and the exception text as the message.
                            TCPIPSocketCommunication.CommunicationController.Instance.FireMessageProcessEvent(new TCPIPSocketCommunication.TcpProcessMessageEventArgs(dataSingleTask.EntryNo, dataSingleTask.Type, dataSingleTask.SubType, dataSingleTask.ProcessID, false, true, true, dataSingleTask.SubType + ", " + exMsg));
                        }
                        catch
                        {
                        }
                        try
                        {
                            // The RESETREQ gets a newly generated ProcessID rather than the failed
                            // task's, and is linked to the failed task by EntryNo and Type.
                            TaskManager.CreateSendingTask(TaskHelperObjects.TaskSubType.RESETREQ, new RequestObject() { ProcessId = TaskHelperObjects.BuildRandomProcessId(), LinkedTaskEntryNo = dataSingleTask.EntryNo, LinkedTaskType = dataSingleTask.Type, Data = Encoding.UTF8.GetBytes(@"<errorMessage><![CDATA[" + exMsg + "]]></errorMessage>"), Description1 = "Reload Data" });
                        }
                        catch (Exception exNr)
                        {
                            Debugger.WriteLine("ProcessReceivingTask processDataMessages SingleProcess in !catch! Create RESETREQ sending task for NAV exception for EntryNo:{0},Type:{1} with exception:{2} stack:{3}", dataSingleTask.EntryNo, dataSingleTask.Type, exNr.Message, exNr.StackTrace);
                        }

                        // The setup still moves receivedLastDataEntryNo to this entry in the error
                        // case.
                        UpdateSetup(dataSingleTask, currentUserSetup);

                        SetEndTransaction();
                    }
                    catch (Exception exRl)
                    {
                        // If recording the error fails, that transaction is rolled back and the
                        // exception is only logged; nothing is rethrown to the caller.
                        SetRollbackTransaction();
                        Debugger.WriteLine("ProcessReceivingTask processDataMessages SingleProcess in !catch catch! for Rollback for EntryNo:{0},Type:{1} with exception:{2} stack:{3}", dataSingleTask.EntryNo, dataSingleTask.Type, exRl.Message, exRl.StackTrace);
                    }
                }

                #endregion
            }
            else // --> DOAS download
            {
                // On the batch path, the main and sync database locks are held for the whole
                // batch, main first and then sync. Code elsewhere that takes both locks must use
                // the same order, or two threads can deadlock.
                lock (MainDatabase.DbLocker)
                {
                    lock (SyncDatabase.DbLocker)
                    {
                        // Declared before the try so the catch can mark exactly the tasks that
                        // were selected. confData is reset, so the catch sees only tables from a
                        // TABLEUPDATE in this batch.
                        List<SysReceivingTask> tasksInCurrentRetrieval = new List<SysReceivingTask>();
                        confData = new List<SysObjectHelper>();
                        try
                        {
                            // Without bundling (the else branch), the batch is the receiving tasks
                            // that share this task's LinkedTaskEntryNo and LinkedTaskType.
                            if (VersionManager.CheckForFeatureActivatingWithProtocolVersion((int)FeatureActivationWithProtocolVersion.BundlingPackagesWithLittleSize))
                            {
                                // With bundling, the batch is bounded by the SYNCCOMP receiving
                                // task linked to the newest request. If that SYNCCOMP has not
                                // arrived, the method returns without processing anything, and the
                                // outer finally still fires the sending-update event. Otherwise
                                // the open, non-error receiving tasks up to that SYNCCOMP's
                                // EntryNo are taken. Example: a SYNCCOMP at 57 with open tasks 50
                                // to 57 gives a batch of eight.
                                SysReceivingTask maxIncomingSyncCompEntryNo = LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).GetItemsTasksFor_LinkedTaskEntryNo_LinkedTaskType_SubType<SysReceivingTask>(SYNCREQTask.EntryNo, (int)TaskMessageType.Sending, TaskHelperObjects.TaskSubTypeIncoming.SYNCCOMP.ToString()).FirstOrDefault();
                                if (maxIncomingSyncCompEntryNo != null)
                                    tasksInCurrentRetrieval = LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).GetItemsTasksFor_Type_less_equal_EntryNo_lessStatus_AndNotStatus<SysReceivingTask>((int)TaskMessageType.Receiving, maxIncomingSyncCompEntryNo.EntryNo, (int)TaskProcessingStatus.Processed, (int)TaskProcessingStatus.HasErrorsInProcessing).ToList();
                                else
                                    return;
                            }
                            else
                                tasksInCurrentRetrieval = LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).GetItemsTasksFor_LinkedTaskEntryNo_LinkedTaskType_Type<SysReceivingTask>(dataSingleTask.LinkedTaskEntryNo, dataSingleTask.LinkedTaskType, (int)TaskMessageType.Receiving).ToList();

                            // One transaction covers the whole batch, so a failure in any task
                            // undoes the processing of all of them.
                            SetBeginTransaction();

                            // Progress counter for the UI. The call before processing reports how
                            // many tasks are finished so far, and the call after processing
                            // reports the count including this task.
                            int counter = 0;
                            foreach (SysReceivingTask singleTask in tasksInCurrentRetrieval)
                            {
                                #region send tcp message begin

                                try
                                {
                                    CheckSubTypeBeforeSendTcpProcessMessage(singleTask, true);
                                }
                                catch
                                {
                                }

                                #endregion

                                #region Update Ui before processing

                                try
                                {
                                    GUITaskStatusProcessor.SendUiTaskProcess(counter, true, true);
                                }
                                catch
                                {
                                }

                                #endregion

                                ProcessSingleDataMessages(singleTask, ref confData);
                                singleTask.Status = (int)TaskProcessingStatus.Processed;
                                LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).UpdateItem<SysReceivingTask>(singleTask);
                                // A SYNCCOMP closes its request: when the linked sending task is a
                                // SYNCREQ or RESETREQ, it gets ReceivingTaskProcessingStatus 2. An
                                // update that does not touch exactly one row, or a missing linked
                                // task, throws and rolls back the whole batch.
                                if (singleTask.SubType == TaskHelperObjects.TaskSubTypeIncoming.SYNCCOMP.ToString())
                                {
                                    SysSendingTask syncReqTask = LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).GetItemsTasksFor_EntryNo_Type<SysSendingTask>(singleTask.LinkedTaskEntryNo, singleTask.LinkedTaskType).FirstOrDefault();
                                    if (syncReqTask != null)
                                    {
                                        if (syncReqTask.SubType == TaskHelperObjects.TaskSubType.SYNCREQ.ToString())
                                        {
                                            syncReqTask.ReceivingTaskProcessingStatus = 2;
                                            if (LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).UpdateItem<SysSendingTask>(syncReqTask) != 1)
                                                throw new Exception("could not update SYNCREQ message");
                                        }
                                        if (syncReqTask.SubType == TaskHelperObjects.TaskSubType.RESETREQ.ToString())
                                        {
                                            syncReqTask.ReceivingTaskProcessingStatus = 2;
                                            if (LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).UpdateItem<SysSendingTask>(syncReqTask) != 1)
                                                throw new Exception("could not update RESETREQ message");
                                        }
                                    }
                                    else
                                        throw new Exception(string.Format("could not find send request message for entryNo:{0}, type:{1}", singleTask.LinkedTaskEntryNo, singleTask.LinkedTaskType));
                                }

                                // Called for each task, so at commit receivedLastDataEntryNo holds
                                // the EntryNo of the last task in list order.
                                UpdateSetup(singleTask, currentUserSetup);

                                #region Update Ui after processing

                                try
                                {
                                    counter++;
                                    GUITaskStatusProcessor.SendUiTaskProcess(counter, false, true);
                                }
                                catch
                                {
                                }

                                #endregion

                                #region send tcp message end

                                try
                                {
                                    CheckSubTypeBeforeSendTcpProcessMessage(singleTask, false);
                                }
                                catch
                                {
                                }

                                #endregion
                            }

                            #region send tcp process message processed

                            // One PROCESSED reply is sent per batch, for the task with the highest
                            // EntryNo. Example: a batch of tasks 50, 51 and 57 produces a single
                            // PROCESSED linked to 57.
                            SysReceivingTask lastTask = tasksInCurrentRetrieval.OrderBy(x => x.EntryNo).LastOrDefault();
                            if (lastTask != null)
                                ProcessReceivingTask.SendMessageState(TaskHelperObjects.TaskSubType.PROCESSED, lastTask);
                            else
                            {
                                foreach (SysReceivingTask singleTask in tasksInCurrentRetrieval)
                                    ProcessReceivingTask.SendMessageState(TaskHelperObjects.TaskSubType.PROCESSED, singleTask);
                            }

                            #endregion

                            SetEndTransaction();
                        }
                        catch (Exception ex)
                        {
                            // The whole batch is rolled back. sendResetAfter starts false and is
                            // set only at the end of the RESETREQ step, so an earlier failure
                            // leaves it false.
                            Debugger.WriteLine("Error \"All In One Transaction\" with exception:{0} stack:{1}", ex.Message, ex.StackTrace);
                            string exMsg = ex.Message;
                            SetRollbackTransaction();
                            bool sendResetAfter = false;
                            try
                            {
                                try
                                {
                                    //One or more tasks has been processed wrong. So all tasks were not processed and gets status ERROR/ERROR. In order to determine this the messages are created to be shown on ERROR TAB                              
                                    SetBeginTransaction();
                                    // Every task of the batch gets HasErrorsInProcessing, a
                                    // ProcessError and a TCP notification, not only the task that
                                    // failed.
                                    foreach (SysReceivingTask singleTask in tasksInCurrentRetrieval)
                                    {
                                        singleTask.Status = (int)TaskProcessingStatus.HasErrorsInProcessing;
                                        LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).UpdateItem<SysReceivingTask>(singleTask);
                                        try
                                        {
                                            TaskManager.CreateSendingTask(TaskHelperObjects.TaskSubType.ProcessError, new RequestObject() { ProcessId = singleTask.ProcessID, LinkedTaskEntryNo = singleTask.EntryNo, LinkedTaskType = singleTask.Type, Data = Encoding.UTF8.GetBytes(@"<errorMessage><![CDATA[" + exMsg + "]]></errorMessage>"), Message = exMsg });
                                        }
                                        catch (Exception exNb)
                                        {
                                            Debugger.WriteLine("processReceivingTask processDataMessages \"All In One Transaction\" !catch! case. Create ProcessError sending task for NAV exception:{0} stack:{1}", exNb.Message, exNb.StackTrace);
                                        }
                                        try
                                        {
                                            TCPIPSocketCommunication.CommunicationController.Instance.FireMessageProcessEvent(new TCPIPSocketCommunication.TcpProcessMessageEventArgs(singleTask.EntryNo, singleTask.Type, singleTask.SubType, singleTask.ProcessID, false, true, true, exMsg));
                                        }
                                        catch
                                        {
                                        }
                                    }
                                    //Create a RESETREQ Message in order to delete all data

                                    try
                                    {
                                        // One RESETREQ covers the batch. It is linked to the first
                                        // task in list order and takes Parameters from the sending
                                        // task that the last task links to, or an empty string
                                        // when that task is missing. With an empty batch, First
                                        // throws and the inner catch only logs it.
                                        SysReceivingTask firstTask = tasksInCurrentRetrieval.First();
                                        SysReceivingTask lastTask = tasksInCurrentRetrieval.Last();
                                        SysSendingTask executedSendingTask = LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).GetItemsTasksFor_EntryNo_Type<SysSendingTask>(lastTask.LinkedTaskEntryNo, lastTask.LinkedTaskType).FirstOrDefault();
                                        TaskManager.CreateSendingTask(TaskHelperObjects.TaskSubType.RESETREQ, new RequestObject() { ProcessId = TaskHelperObjects.BuildRandomProcessId(), LinkedTaskEntryNo = firstTask.EntryNo, LinkedTaskType = firstTask.Type, Data = Encoding.UTF8.GetBytes(@"<errorMessage><![CDATA[" + exMsg + "]]></errorMessage>"), Description1 = "Reload Data", Parameters = executedSendingTask != null ? executedSendingTask.Parameters : "" });

                                        #region set subType SYNCREQ to receivingTaskProcessingStatus = 2 in order to remove the message from UI

                                        // Each distinct sending task linked from the batch gets
                                        // ReceivingTaskProcessingStatus 2, which the region marks
                                        // as removing it from the UI. Example: tasks linked to
                                        // sending tasks 40, 40 and 41 lead to two lookups and two
                                        // updates.
                                        foreach (IGrouping<int, SysReceivingTask> syncReqGroup in tasksInCurrentRetrieval.Where(x => x.LinkedTaskType == (int)TaskMessageType.Sending).GroupBy(x => x.LinkedTaskEntryNo))
                                        {
                                            SysSendingTask updateSendingTask = LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).GetItemsTasksFor_EntryNo_Type<SysSendingTask>(syncReqGroup.Key, 1).FirstOrDefault();
                                            if (updateSendingTask != null)
                                            {
                                                updateSendingTask.ReceivingTaskProcessingStatus = 2;
                                                LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).UpdateItem<SysSendingTask>(updateSendingTask);
                                            }
                                            else
                                                Debugger.WriteLine("could not find updateSendingTask in order to set ReceivingTaskProcessingStatus = AlreadyProcessed");
                                        }

                                        #endregion

                                        // A send-only run is detected when the linked sending
                                        // task's Parameters equals SENDRECVONLY; the finally below
                                        // passes this flag on.
                                        sendResetAfter = (executedSendingTask != null ? executedSendingTask.Parameters == TaskHelperObjects.TaskSubType.SENDRECVONLY.ToString() : false);
                                    }
                                    catch (Exception exNr)
                                    {
                                        Debugger.WriteLine("ProcessReceivingTask processDataMessages \"All In One Transaction\" !catch! case. Create RESETREQ sending task for NAV exception:{0} stack:{1}", exNr.Message, exNr.StackTrace);
                                    }

                                    // If any task in the batch is a TABLEUPDATE, the tables named
                                    // in confData are removed from the main database's in-memory
                                    // cache, one call per distinct name. The remote table list is
                                    // then re-read from the object table.
                                    if (tasksInCurrentRetrieval.Any(x => x.SubType == TaskHelperObjects.TaskSubTypeIncoming.TABLEUPDATE.ToString()))
                                    {
                                        if (confData != null)
                                        {
                                            foreach (var grp in confData.GroupBy(x => x.name))
                                                LocalDatabaseSwitch.GetInstance(DatabaseType.Main).DeleteTableFromMemory(grp.Select(x => x.name).FirstOrDefault());
                                        }
                                        LocalDatabaseSwitch.GetInstance(DatabaseType.Main).InitRemoteTablesFromObjectTable(false);
                                    }

                                    // The setup is advanced to the last task of the failed batch
                                    // inside the error transaction.
                                    UpdateSetup(tasksInCurrentRetrieval.Last(), currentUserSetup);
                                    SetEndTransaction();
                                }
                                catch (Exception ex2)
                                {
                                    // A failure anywhere in the error handling also rolls back the
                                    // error records and is logged; nothing is rethrown.
                                    SetRollbackTransaction();
                                    Debugger.WriteLine("ProcessReceivingTask processDataMessages \"All In One Transaction\" !catch catch! case in Rollback  exception:{0} stack:{1}", ex2.Message, ex2.StackTrace);
                                }
                            }
                            finally
                            {
                                // Runs on the error path only, after the error transaction has
                                // been committed or rolled back. It is skipped when there is no
                                // session or no task status object.
                                Session.GetInstance()?.CoreSynchronisation.TaskStatus?.HandleSendResetRequest(sendResetAfter);
                            }
                        }
                        finally
                        {
                            // Runs on every exit from the batch path, including success, the early
                            // return and an error.
                            UiPackageManagerAccess.FireSendingUpdateTaskCreatedEvent();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The main database transaction always begins; the sync database joins only when
        /// UpgradeDb.CanActivateProcessingWithSynchronisationDb is true. SetEndTransaction and
        /// SetRollbackTransaction check the same flag, so it must not change between begin and end,
        /// or the sync database is left with an unmatched transaction.
        /// </summary>
        private static void SetBeginTransaction()
        {
            LocalDatabaseSwitch.GetInstance(DatabaseType.Main).TransactionBegin();
            if (UpgradeDb.CanActivateProcessingWithSynchronisationDb)
                LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).TransactionBegin();
        }

        private static void SetEndTransaction()
        {
            LocalDatabaseSwitch.GetInstance(DatabaseType.Main).TransactionEnd();
            if (UpgradeDb.CanActivateProcessingWithSynchronisationDb)
                LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).TransactionEnd();
        }

        private static void SetRollbackTransaction()
        {
            LocalDatabaseSwitch.GetInstance(DatabaseType.Main).TransactionRollback();
            if (UpgradeDb.CanActivateProcessingWithSynchronisationDb)
                LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).TransactionRollback();
            
        }
        /// <summary>
        /// Stores the task's EntryNo as receivedLastDataEntryNo and, for SYNCCOMP or INITCOMP, the
        /// current time as Last_InitSyncComp_Message. The update must change exactly one row, or
        /// the exception makes the caller roll back.
        /// </summary>
        private static void UpdateSetup(SysReceivingTask dataSingleTask, SysUserSetup currentUserSetup)
        {
            currentUserSetup.receivedLastDataEntryNo = dataSingleTask.EntryNo;
            if (dataSingleTask.SubType == TaskHelperObjects.TaskSubTypeIncoming.SYNCCOMP.ToString() || dataSingleTask.SubType == TaskHelperObjects.TaskSubTypeIncoming.INITCOMP.ToString())
                currentUserSetup.Last_InitSyncComp_Message = DateTime.Now;
            if (LocalDatabaseSwitch.GetInstance(DatabaseType.Main).UpdateItem<SysUserSetup>(currentUserSetup) != 1)
                throw new Exception(string.Format("could not update Setup with last receiving task entry no:{0}", dataSingleTask.EntryNo));
        }

        /// <summary>
        /// Runs the handler for one data message, chosen by subtype; it opens no transaction, and
        /// its callers wrap it in one. TABLEUPDATE replaces confData through the ref parameter, so
        /// a batch error handler can see the affected tables. After the switch, it may queue a new
        /// scan of open tasks and, after a SYNCCOMP, purge system tables.
        /// </summary>
        private static void ProcessSingleDataMessages(SysReceivingTask dataSingleTask, ref List<SysObjectHelper> confData)
        {
            Debugger.WriteLine("real Begin type:{0}, EntryNo:{1} at:{2}", dataSingleTask.SubType, dataSingleTask.EntryNo, DateTime.Now);
            //we know this is a singe processing, so further no check on ProcessID is necessary
            TaskHelperObjects.TaskSubTypeIncoming incomingTask;
            // Enum.TryParse also accepts numeric strings; a value that parses but matches none of
            // the cases ends in the default exception.
            if (!Enum.TryParse(dataSingleTask.SubType, out incomingTask))
                throw new Exception("ProcessReceivingTask->ProcessSingleDataMessages, could not parse incoming TaskSubType:" + dataSingleTask.SubType);
            switch (incomingTask)
            {
                // RESET, SYNCCOMP and INITCOMP carry no payload here; they are marked Processed
                // and saved straight away.
                case TaskHelperObjects.TaskSubTypeIncoming.RESET:
                    dataSingleTask.Status = (int)TaskProcessingStatus.Processed;
                    dataSingleTask.Processed = DateTime.Now;
                    LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).UpdateItem<SysReceivingTask>(dataSingleTask);
                    break;
                case TaskHelperObjects.TaskSubTypeIncoming.SYNCCOMP:
                case TaskHelperObjects.TaskSubTypeIncoming.INITCOMP:
                    dataSingleTask.Status = (int)TaskProcessingStatus.Processed;
                    dataSingleTask.Processed = DateTime.Now;
                    LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).UpdateItem<SysReceivingTask>(dataSingleTask);
                    if (dataSingleTask.SubType == TaskHelperObjects.TaskSubTypeIncoming.INITCOMP.ToString())
                    {
                        // Init completion is recorded for the session's database only when the
                        // menu table check passes; otherwise the INITCOMP is still marked
                        // Processed.
                        if (AppConsistency.CheckAcfMenuTableExistsAndHasEntries(false))
                            UserManager.UpdateInitComplete(Session.GetInstance().dbName);
                    }
                    break;
                case TaskHelperObjects.TaskSubTypeIncoming.TABLEINIT:
                    // A TABLEINIT whose file is not yet Downloaded returns at once, skipping the
                    // work below and the re-queue and purge steps after the switch.
                    if (dataSingleTask.Status < (int)TaskProcessingStatus.Downloaded) return;
                    XDocument doc = GetDownloadedRawXmlDoc(dataSingleTask.EntryNo, dataSingleTask.ProcessID);
                    XElement objectsElement;

                    objectsElement = doc?.Root?.Element("Objects");
                    if (objectsElement == null) throw new Exception("processDataMessages:no Data found!");
                    if (objectsElement.Document == null) throw new Exception("processDataMessages:no Data found!");
                    // Some Tables element must carry a ct attribute holding the expected table
                    // count; the ct of the first Tables element is the one read.
                    if (objectsElement.Document.Descendants("Tables").Attributes().All(x => x.Name != "ct")) throw new Exception("Declaration Tables -> missing Tag: ct in Objects");

                    string countTablesText = objectsElement.Document.Descendants("Tables").Select(tbl => tbl.Attribute("ct")?.Value).FirstOrDefault();
                    if (countTablesText == null) throw new Exception("Declaration Tables -> Tag: ct in Objects cannot be empty");
                    // int.Parse throws on a non-numeric count. The count must equal the number of
                    // objects SaveAppObjectInDb stored: ct="5" with four stored throws, and the
                    // transaction is rolled back.
                    int tableCount = int.Parse(countTablesText);
                    if (tableCount != AppObjectParser.SaveAppObjectInDb(ref objectsElement))
                        throw new Exception("could not save all objects in Object Table");

                    //update version to indicate complete receipt of tables
                    LocalDatabaseSwitch.GetInstance(DatabaseType.Main).SimpleBulkUpdate(typeof(SysObject), tableCount,
                        new List<BulkUpdateObjValues> { new BulkUpdateObjValues() { IsWhere = true, Name = "Version", Value = (int)SysObjectVersion.New }, new BulkUpdateObjValues() { Name = "Version", Value = (int)SysObjectVersion.Installed } });

                    //create tables according to configuration
                    TableHelperCls thc = new TableHelperCls();
                    // By this point the saved objects have been switched from Version New to
                    // Installed, with tableCount passed as the count. CreateTables then builds the
                    // database tables from that configuration.
                    thc.CreateTables(false);

                    // Data is cleared so the caller's save does not keep the payload in the task
                    // record; the XML stays in the downloaded file.
                    dataSingleTask.Status = (int)TaskProcessingStatus.Processed;
                    dataSingleTask.Processed = DateTime.Now;
                    dataSingleTask.Data = null;
                    objectsElement = null;
                    break;
                case TaskHelperObjects.TaskSubTypeIncoming.TABLEUPDATE:
                    // TABLEUPDATE has no Downloaded check. GetDownloadedRawXmlDoc throws if the
                    // transfer record or the file is missing.
                    doc = GetDownloadedRawXmlDoc(dataSingleTask.EntryNo, dataSingleTask.ProcessID);
                    if (doc.Root == null) throw new Exception("processDataMessages:no Data found!");

                    objectsElement = doc.Root.Element("Objects");
                    if (objectsElement == null) throw new Exception("processDataMessages:no Data found!");
                    if (objectsElement.Document == null) throw new Exception("processDataMessages:no Data found!");
                    if (objectsElement.Document.Descendants("Tables").Attributes().All(x => x.Name != "ct")) throw new Exception("Declaration Tables -> missing Tag: ct in Objects");

                    countTablesText = objectsElement.Document.Descendants("Tables").Select(tbl => tbl.Attribute("ct")?.Value).FirstOrDefault();
                    if (countTablesText == null) throw new Exception("Declaration Tables -> Tag: ct in Objects cannot be empty");

                    confData = objectsElement.Document.Descendants("Tables").Descendants("Table").Select(tbl => new SysObjectHelper()
                    {
                        Type = (int)DB_ObjectType.TABLE,
                        name = (string)tbl.Attribute("name"),
                        ObjectName = (string)tbl.Attribute("tableName"),
                        Version = (int)tbl.Attribute("version"),
                        ToDo = (int)tbl.Attribute("todo"),
                        isDataPerCompany = bool.Parse((string)tbl.Attribute("dataPerCompany"))
                    }).ToList();

                    //save the object structure in sys_object table
                    if (AppObjectParser.SaveAppObjectInDb(ref objectsElement) != confData.Count(x => x.ToDo != (int)SYS_OBJECT_TODO.DELETE))
                        throw new Exception("could not save all objects in Object Table");

                    //delete tables for Object.ToDO = Delete (= SYS_OBJECT_TODO.DELETE)
                    List<SysObjectHelper> toDelete = confData.Where(AppObjectParser.ExistsAppObjectInDb).ToList();
                    if (AppObjectParser.DeleteAppObjectInDb(toDelete) != toDelete.Count)
                        throw new Exception("delete old tables");
                    // Constructors are built only for tables that are not being deleted, so a
                    // deleted table has no entry in allTables.
                    TableObject[] allTables = new TableHelperCls().CreateTableConstructors(confData.Where(x => x.ToDo != (int)SYS_OBJECT_TODO.DELETE)).ToArray();

                    // For each distinct table name, the target database comes from its
                    // constructor, with Main as the fallback for a name without one, such as a
                    // deleted table. Its technical indices are dropped before its technical
                    // tables, and its cached definition is removed from memory. The new tables are
                    // then created from allTables.
                    foreach (IGrouping<string, SysObjectHelper> grp in confData.GroupBy(x => x.name))
                    {
                        string name = grp.Select(x => x.name).FirstOrDefault();
                        DatabaseType conntype = DatabaseType.Main;
                        TableObject table = allTables.FirstOrDefault(x => x.Name.Equals(name));
                        if (table != null)
                            conntype = table.DatabaseTarget;

                        // The isDataPerCompany flag of the first entry with this name decides
                        // which per-company technical names are looked up.
                        foreach (var item in LocalDatabaseSwitch.GetInstance(conntype).GetAllTechnicalIndizesNames(name, grp.Select(x => x.isDataPerCompany).FirstOrDefault()))
                            LocalDatabaseSwitch.GetInstance(conntype).DropDbObject(true, item);

                        foreach (var item in LocalDatabaseSwitch.GetInstance(conntype).GetAllTechnicalTableNames(name, grp.Select(x => x.isDataPerCompany).FirstOrDefault()))
                            LocalDatabaseSwitch.GetInstance(conntype).DropDbObject(false, item);

                        LocalDatabaseSwitch.GetInstance(conntype).DeleteTableFromMemory(name);
                    }

                    //create the new tables & indices in db
                    foreach (TableObject tblObj in allTables)
                        LocalDatabaseSwitch.GetInstance(tblObj.DatabaseTarget).CreateTable(tblObj);

                    //update version to indicate complete receipt of tables
                    LocalDatabaseSwitch.GetInstance(DatabaseType.Main).SimpleBulkUpdate(typeof(SysObject),
                        confData.Count(x => x.ToDo != (int)SYS_OBJECT_TODO.DELETE),
                        new List<BulkUpdateObjValues> { new BulkUpdateObjValues() { IsWhere = true, Name = "Version", Value = (int)SysObjectVersion.New }, new BulkUpdateObjValues() { Name = "Version", Value = (int)SysObjectVersion.Installed } });

                    // The version switch just before this counts only non-DELETE objects, matching
                    // the save check above.
                    dataSingleTask.Status = (int)TaskProcessingStatus.Processed;
                    dataSingleTask.Processed = DateTime.Now;
                    dataSingleTask.Data = null;
                    objectsElement = null;
                    allTables = null;
                    break;
                // SYNCDATA is read with a streaming XmlReader, one Data element at a time, instead
                // of loading the whole file as the table cases do.
                case TaskHelperObjects.TaskSubTypeIncoming.SYNCDATA:
                    try
                    {
                        #region data deserialiaztion in memory efficient manner

                        // Resolves the downloaded file's full path and throws when the transfer
                        // record or the file is missing. CloseInput makes the reader close the
                        // file when it is disposed.
                        string filename = CheckDownloadedRawXmlDocument(dataSingleTask.EntryNo, dataSingleTask.ProcessID);
                        XmlReaderSettings settings = new XmlReaderSettings() { CloseInput = true };
                        using (XmlReader xmlStreamReader = XmlReader.Create(filename, settings))
                        {
                            foreach (XElement element in xmlStreamReader.ElementsNamed("Data"))
                            {
                                // Each Data element must carry ct, the count passed to
                                // DeserializeData; the error names the table from the t attribute
                                // when present. protocolVersion is optional and defaults to 0.
                                if (element.Attributes().All(x => x.Name != "ct")) throw new Exception("DeserializeData -> missing Tag: ct for " + (element.Attributes().Count(x => x.Name == "t") > 0 ? element.Attribute("t").Value : "unknown Table"));
                                StringBuilder sb = new StringBuilder(element.Value);
                                TableHelperCls.DeserializeData(ref sb, int.Parse(element.Attribute("ct").Value), element.Attributes().Any(x => x.Name == "protocolVersion") ? int.Parse(element.Attribute("protocolVersion").Value) : 0);
                                // The builder is cleared after each element to release its text
                                // before the next element is read.
                                sb?.Clear();
                            }
                        }
                        #endregion
                    }
                    finally
                    {
                        // A full garbage collection runs after the stream, also when
                        // deserialization throws.
                        GC.Collect();
                    }

                    dataSingleTask.Status = (int)TaskProcessingStatus.Processed;
                    dataSingleTask.Processed = DateTime.Now;
                    dataSingleTask.Data = null;
                    break;
                // Subtypes that parse but have no case here, such as the system subtypes, throw.
                default:
                    throw new Exception("Unknown incoming message subtype");
            }

            //without the following line tcp closed notification will be not sent, as long as there are open tasks in sync.db
            if (LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).GetItemsTasksFor_Type_lessStatus<SysReceivingTask>((int)TaskMessageType.Receiving, (int)TaskProcessingStatus.HasErrorsInProcessing).Any())
            {
                // If any receiving task is still below HasErrorsInProcessing, a full scan through
                // ProcessOpenTaskEntries(null) is queued on the sync background queue at Medium
                // priority.
                TaskBackgroundSwitch.GetInstance(DatabaseType.Sync).SaveProcessInQueue(() => ProcessOpenTaskEntries(null), PqMsgPriority.Medium);
            }
            Debugger.WriteLine("Real end type:{0}, EntryNo:{1} at:{2}", dataSingleTask.SubType, dataSingleTask.EntryNo, DateTime.Now);

            #region purge db

            // CheckIsLastRequestMessage returns true when a newer SYNCREQ or RESETREQ exists, so
            // the purge runs only when this SYNCCOMP answers the newest request.
            if (dataSingleTask.SubType == TaskHelperObjects.TaskSubTypeIncoming.SYNCCOMP.ToString() && !CheckIsLastRequestMessage(dataSingleTask))
                new PurgeDb().PurgeSysTablesAfterSyncComp();

            #endregion
        }

        /// <summary>
        /// Applies an online field update sent as base64 XML. A Data element is deserialized only
        /// when ct, protocolVersion and tableName are all present; otherwise it is skipped. The
        /// base64 tableName is decoded and matched against TableNameWithCompany of the registered
        /// OnlineFieldRequest instances, whose failure count is reset on success and raised on
        /// failure. Errors outside that inner block raise the global online field error count and
        /// are rethrown.
        /// </summary>
        internal static void ProcessOnlineFieldDataUpdate(string xmlBase64Sting)
        {
            try
            {                
                // The string is base64-decoded to UTF-8 XML; invalid base64 throws into the outer
                // catch.
                StringReader stRead = new StringReader(Encoding.UTF8.GetString(Convert.FromBase64String(xmlBase64Sting)));
                XmlReaderSettings settings = new XmlReaderSettings() { CloseInput = true };
                using (XmlReader xmlStreamReader = XmlReader.Create(stRead, settings))
                {
                    foreach (XElement element in xmlStreamReader.ElementsNamed("Data"))
                    {
                        // A Data element without ct aborts the whole update through the outer
                        // catch. A missing protocolVersion or tableName only skips that element.
                        if (element.Attributes().All(x => x.Name != "ct")) throw new Exception("DeserializeData -> missing Tag: ct for " + (element.Attributes().Count(x => x.Name == "t") > 0 ? element.Attribute("t")?.Value : "unknown Table"));
                        StringBuilder sb = new StringBuilder(element.Value);                                                
                        if(element.Attribute("ct")?.Value != null)
                        {
                            if(element.Attribute("protocolVersion")?.Value != null)
                            {
                                if(element.Attribute("tableName")?.Value != null)
                                {
                                    string tableName = element.Attribute("tableName")?.Value;
                                    try
                                    {
                                        // A deserialization failure is caught here and does not
                                        // stop later Data elements.
                                        TableHelperCls.DeserializeData(ref sb, int.Parse(element.Attribute("ct").Value), element.Attributes().Any(x => x.Name == "protocolVersion") ? int.Parse(element.Attribute("protocolVersion").Value) : 0);
                                        if (!string.IsNullOrEmpty(tableName))
                                        {
                                            // The shared request list is locked while it is read;
                                            // code that changes it must lock the same list object.
                                            lock (TableDataManager.OnlineFieldRequestInstances)
                                            {
                                                foreach (OnlineFieldRequest onlineFieldRequest in TableDataManager.OnlineFieldRequestInstances.Where(x => x.TableNameWithCompany == TCPMessageManager.DecodeFromBase64(tableName)))
                                                {
                                                    onlineFieldRequest.ResetDataUpdateProcessCurrentFailureCount();
                                                }
                                            }
                                        }
                                    }
                                    catch(Exception ex)
                                    {
                                        Debugger.WriteLine(LoggingType.OnlineFieldRequest, "ProcessOnlineFieldDataUpdate, exception:{0}, stack:{1}", ex.Message, ex.StackTrace);
                                        if (!string.IsNullOrEmpty(tableName))
                                        {
                                            lock (TableDataManager.OnlineFieldRequestInstances)
                                            {
                                                foreach (OnlineFieldRequest onlineFieldRequest in TableDataManager.OnlineFieldRequestInstances.Where(x => x.TableNameWithCompany == TCPMessageManager.DecodeFromBase64(tableName)))
                                                {
                                                    onlineFieldRequest.SetDataUpdateProcessCurrentFailureCount();
                                                }
                                            }
                                        }
                                    }
                                }                                
                            }
                        }
                        sb?.Clear();
                        // Reset after every Data element that gets this far, including skipped
                        // elements and those whose deserialization failed in the inner catch.
                        RemotingBGHelper.ResetOnlineFieldErrorCount();
                    }
                }
            }
            catch(Exception ex)
            {
                // Counts the failure globally and rethrows, so the caller sees the original
                // exception.
                Debugger.WriteLine(LoggingType.OnlineFieldRequest, "ProcessOnlineFieldDataUpdate, exception:{0}, stack:{1}", ex.Message, ex.StackTrace);
                RemotingBGHelper.IncreaseOnlineFieldErrorCount();
                throw;
            }

        }

        /// <summary>
        /// Finds the download transfer record linked to this entry that has the same ProcessID, and
        /// returns the full path of its FileName plus .xml. It throws when either the record or the
        /// file is missing. Only the path is returned, and SYNCDATA streams from it.
        /// </summary>
        private static string CheckDownloadedRawXmlDocument(int entryNo, string processId)
        {
            SysTransferTracking transferTask = LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).GetSysTransferTrackingForLinkedTaskEntryNo_Direction<SysTransferTracking>(entryNo, (int)TransferDirection.Download).FirstOrDefault(x => x.ProcessID == processId);
            if (transferTask == null)
                throw new Exception(string.Format("could not find transfer task for SYNCDATA, EntryNo:{0}, ProcessID:{1}", entryNo, processId));
            FileManagement.CheckFileResult chckFileRslt = FileManagement.CheckFileExist(transferTask.FileName + ".xml");
            if (!chckFileRslt.Exist)
                throw new Exception(string.Format("could not find downloaded XML for SYNCDATA with:{0},{1}", entryNo, processId));
            return chckFileRslt.CompleteFilePath;
        }

        /// <summary>
        /// Does the same lookup as CheckDownloadedRawXmlDocument but loads the whole file into an
        /// XDocument; TABLEINIT and TABLEUPDATE use it.
        /// </summary>
        private static XDocument GetDownloadedRawXmlDoc(int entryNo, string processId)
        {
            SysTransferTracking transferTask = LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).GetSysTransferTrackingForLinkedTaskEntryNo_Direction<SysTransferTracking>(entryNo, (int)TransferDirection.Download).FirstOrDefault(x => x.ProcessID == processId);
            if (transferTask == null)
                throw new Exception(string.Format("could not load downloaded transfer task for :{0},{1}", entryNo, processId));
            FileManagement.CheckFileResult chckFileRslt = FileManagement.CheckFileExist(transferTask.FileName + ".xml");
            if (chckFileRslt.Exist)
                return XDocument.Load(chckFileRslt.CompleteFilePath);
            throw new Exception(string.Format("could not find downloaded XML for :{0},{1}", entryNo, processId));
        }

        /// <summary>
        /// Creates a sending task of the given subtype that carries the received task's ProcessID
        /// and links to it by Type and EntryNo.
        /// </summary>
        internal static void SendMessageState(TaskHelperObjects.TaskSubType taskSubType, SysReceivingTask dataSingleTask)
        {
            TaskManager.CreateSendingTask(taskSubType, new RequestObject() { ProcessId = dataSingleTask.ProcessID, LinkedTaskType = dataSingleTask.Type, LinkedTaskEntryNo = dataSingleTask.EntryNo });
        }

        /// <summary>
        /// Returns true when a type 1 SYNCREQ or RESETREQ sending task exists with an EntryNo
        /// greater than the task's LinkedTaskEntryNo, that is, when the linked request is not the
        /// newest. Example: linked to 50 with a SYNCREQ at 52 gives true; with no request after 50
        /// it gives false.
        /// </summary>
        private static bool CheckIsLastRequestMessage(SysReceivingTask dataSingleTask)
        {
            if (LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).GetItemsTasksFor_GreaterEntryNo_Type_SubType<SysSendingTask>(dataSingleTask.LinkedTaskEntryNo, 1, TaskHelperObjects.TaskSubType.SYNCREQ.ToString()).Any())
                return true;
            if (LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).GetItemsTasksFor_GreaterEntryNo_Type_SubType<SysSendingTask>(dataSingleTask.LinkedTaskEntryNo, 1, TaskHelperObjects.TaskSubType.RESETREQ.ToString()).Any())
                return true;
            return false;
        }

        /// <summary>
        /// Sends the start or end notification for a task to TCP listeners and sets the session's
        /// synchronisation state; a SYNCCOMP answering an older request sends nothing. At the end
        /// of a SYNCCOMP or INITCOMP, a new SessionTCPExtension replaces the session's, the UI
        /// tasks are completed and the state becomes Undefined. In other cases the state becomes
        /// IsInRemoteProcess after the event. All exceptions are caught and logged here.
        /// </summary>
        private static void CheckSubTypeBeforeSendTcpProcessMessage(SysReceivingTask dataSingleTask, bool isStart)
        {
            try
            {
                if (dataSingleTask.SubType == TaskHelperObjects.TaskSubTypeIncoming.SYNCCOMP.ToString())
                {
                    if (CheckIsLastRequestMessage(dataSingleTask)) //if the last process is opened on mobile device the mobile device task manager will interfer the complete procedure if there is an open session with comp synch at ned of the synch. So we have to exclude this here.
                        return;
                }
                bool isProcessRemotely = true;

                if (dataSingleTask.SubType == TaskHelperObjects.TaskSubTypeIncoming.SYNCCOMP.ToString() || dataSingleTask.SubType == TaskHelperObjects.TaskSubTypeIncoming.INITCOMP.ToString())
                {
                    if (!isStart)
                    {
                        Session.GetInstance().SessionExtension = new SessionTCPExtension();
                        GUITaskStatusProcessor.CompleteTasksSuccessfulProcessed();
                        isProcessRemotely = false; //set it because we do sync locally afterwards
                        Session.GetInstance().Status.Synchronisation.SetNewCurrentGeneralType(SessionStatus.RemoteProgressGeneralTyp.Undefined);
                    }
                }
                CommunicationController.Instance.FireMessageProcessEvent(new TCPIPSocketCommunication.TcpProcessMessageEventArgs(dataSingleTask.EntryNo, dataSingleTask.Type, dataSingleTask.SubType, dataSingleTask.ProcessID, isStart, true, false,""));
                if (isProcessRemotely)
                {
                    Session.GetInstance().Status.Synchronisation.SetNewCurrentGeneralType(SessionStatus.RemoteProgressGeneralTyp.IsInRemoteProcess);
                }
            }
            catch (Exception ex)
            {
                Debugger.WriteLine("ProcessReceivingTask->CheckSubTypeBeforeSendTcpProcessMessage, exception:{0}", ex.Message);
            }
        }

        /// <summary>        
        /// System Messages must - where ever possible - contain the EntryNo of the message they refer to
        /// </summary>
        internal static void ProcessSystemMessages(SysReceivingTask systemSingleTask)
        {
            // Handles one system message. An exception is turned into a ProcessError sending task
            // by the catch at the end and is not rethrown, so ProcessData does not mark the task
            // as failed. The REQ_TENTRY and UNGROUPTASKS branches save the task's status before
            // they throw.
            try
            {
                SysUserSetup currentUserSetup = LocalDatabaseSwitch.GetInstance(DatabaseType.Main).GetItemsSysUserSetup<SysUserSetup>().FirstOrDefault();
                // A linked sending task that is already past this status makes the message
                // redundant, so it is closed without further action. A DOAS links to a receiving
                // task, so the check does not apply to it.
                if (systemSingleTask.SubType != TaskHelperObjects.TaskSubType.DOAS.ToString() && LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).GetItemsTasksFor_EntryNo_Type_GreaterStatus<SysSendingTask>(systemSingleTask.LinkedTaskEntryNo, systemSingleTask.LinkedTaskType, systemSingleTask.Status).Any())
                {
                    systemSingleTask.Status = (int)TaskProcessingStatus.Processed;
                    systemSingleTask.Processed = DateTime.Now;
                    LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).UpdateItem<SysReceivingTask>(systemSingleTask);
                    return;
                }

                // While a RESET receiving task below status 8 is open, the message is left
                // unchanged and unprocessed, and the setup is not touched.
                if (CheckForUnprocessedResetTask())
                    return;

                // receivedLastSystemEntryNo advances before the subtype is parsed, so an
                // unparseable subtype still moves it.
                currentUserSetup.receivedLastSystemEntryNo = systemSingleTask.EntryNo;
                LocalDatabaseSwitch.GetInstance(DatabaseType.Main).UpdateItem<SysUserSetup>(currentUserSetup);
                TaskHelperObjects.TaskSubTypeIncoming incomingTask;
                // An unparseable subtype is only logged, and the task keeps its status.
                if (!Enum.TryParse(systemSingleTask.SubType, out incomingTask))
                {
                    Debugger.WriteLine(LoggingType.General, "ProcessReceivingTask->ProcessSystemMessages, could not parse TaskSubTypeIncoming:{0}", systemSingleTask.SubType);
                    return;
                }
                switch (incomingTask)
                {
                    case TaskHelperObjects.TaskSubTypeIncoming.TASKCOMMAND:
                        // Data holds UTF-8 base64 text of a UTF-8 JSON object, so it is decoded
                        // twice. The object needs TC, and for TASKRESET also from, until and
                        // taskType; a missing key throws and ends in the catch.
                        JObject taskCommand = JObject.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(Encoding.UTF8.GetString(systemSingleTask.Data))));
                        if (taskCommand["TC"].ToString() == "TASKRESET")
                        {
                            IEnumerable<SysReceivingTask> tasks;
                            // An until value greater than 0 selects an inclusive EntryNo range;
                            // otherwise everything from 'from' upward is selected, and both are
                            // restricted to taskType. Example: from 100 and until 120 reset
                            // entries 100 to 120, while until 0 resets 100 and every higher entry.
                            // The JSON values are re-parsed for each row tested.
                            if (int.Parse(taskCommand["until"].ToString()) > 0)
                            {
                                tasks = LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).GetItemsTasks<SysReceivingTask>().Where
                                        (x => x.EntryNo >= int.Parse(taskCommand["from"].ToString()) && x.EntryNo <= int.Parse(taskCommand["until"].ToString()) &&
                                        x.Type == int.Parse(taskCommand["taskType"].ToString())); //entryNo to     
                            }
                            else
                            {
                                tasks = LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).GetItemsTasks<SysReceivingTask>().Where
                                       (x => x.EntryNo >= int.Parse(taskCommand["from"].ToString()) &&
                                       x.Type == int.Parse(taskCommand["taskType"].ToString())); //entry no from
                            }
                            if (tasks != null)
                            {
                                foreach (SysReceivingTask taskRef in tasks)
                                {
                                    // Each selected task has its first download transfer record
                                    // deleted and is set back to ReadyForSend. Its Data is
                                    // emptied, its timestamps are set to DateTime.MinValue and its
                                    // exception text is cleared.
                                    SysTransferTracking transTask = LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).GetSysTransferTrackingForLinkedTaskEntryNo_Direction<SysTransferTracking>(taskRef.EntryNo, (int)TransferDirection.Download).FirstOrDefault();
                                    if (transTask != null)
                                        LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).DeleteItem<SysTransferTracking>(transTask);
                                    taskRef.Status = (int)TaskProcessingStatus.ReadyForSend;
                                    taskRef.Data = Encoding.UTF8.GetBytes("");
                                    taskRef.DataReceived = taskRef.Processed = taskRef.ExceptionDT =
                                        taskRef.HeaderSent = taskRef.HeaderReceived = DateTime.MinValue;
                                    taskRef.ExceptionMessage = "";
                                    LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).UpdateItem<SysReceivingTask>(taskRef);
                                }
                            }
                        }
                        break;
                    // ERROR closes itself first: the task is saved as Processed, with the current
                    // time as both Processed and ExceptionDT.
                    case TaskHelperObjects.TaskSubTypeIncoming.ERROR:
                        #region copy receiving task

                        //save current date/time as the date/time that indicates when processing has finished as at this point everything we do to the message concludes this message's processing
                        systemSingleTask.Status = (int)TaskProcessingStatus.Processed;
                        systemSingleTask.Processed = systemSingleTask.ExceptionDT = DateTime.Now;
                        LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).UpdateItem<SysReceivingTask>(systemSingleTask);

                        //save a copy of the "broken" message to Main.db for error|error TAB to function in the future even if the user clicks to remove the message from Sync.db  
                        if (!LocalDatabaseSwitch.GetInstance(DatabaseType.Main).GetItemsTasks<SysReceivingErrorTaskMirror>().Any(x => x.Type == systemSingleTask.Type && x.EntryNo == systemSingleTask.EntryNo))
                        {
                            // A copy goes to the main database, keyed by Type and EntryNo, so a
                            // repeated ERROR is not mirrored twice. Data is stored as UTF-8 text,
                            // or an empty string when null.
                            LocalDatabaseSwitch.GetInstance(DatabaseType.Main).SaveItem<SysReceivingErrorTaskMirror>(new SysReceivingErrorTaskMirror()
                            {
                                Type = systemSingleTask.Type,
                                EntryNo = systemSingleTask.EntryNo,
                                ProcessID = systemSingleTask.ProcessID,
                                SubType = systemSingleTask.SubType,
                                Status = systemSingleTask.Status,
                                HeaderSent = systemSingleTask.HeaderSent,
                                DataOnBrarariaServer = systemSingleTask.DataOnBrarariaServer,
                                DataReceived = systemSingleTask.DataReceived,
                                Processed = systemSingleTask.Processed,
                                LinkedTaskEntryNo = systemSingleTask.LinkedTaskEntryNo,
                                LinkedTaskType = systemSingleTask.LinkedTaskType,
                                ExceptionMessage = systemSingleTask.ExceptionMessage,
                                ExceptionDT = systemSingleTask.ExceptionDT,
                                Data = systemSingleTask.Data != null ? Encoding.UTF8.GetString(systemSingleTask.Data) : "",
                                Description1 = systemSingleTask.Description1,
                                Description2 = systemSingleTask.Description2,
                                FileName = systemSingleTask.FileName,
                                Parameters = systemSingleTask.Parameters,
                                Channel = systemSingleTask.Channel,
                                Parameters2 = systemSingleTask.Parameters2,
                                Parameters3 = systemSingleTask.Parameters3,
                                Company = systemSingleTask.Company
                            });
                        }

                        #endregion
                        // A deleted device sets the session state to DeviceDeleted. If a type 1
                        // GROUPTASK is waiting in ReadyForSend, every type 1 sending task from the
                        // lowest such EntryNo upward is set to ReadyForSend. Example: waiting
                        // GROUPTASKs at 30 and 35 reset 30 and all later type 1 tasks.
                        if (systemSingleTask.Parameters == "#DEVICEDELETED#")
                        {
                            Session.GetInstance().Status.Synchronisation.SetNewCurrentGeneralType(SessionStatus.RemoteProgressGeneralTyp.DeviceDeleted);

                            #region cancel sending or processed task

                            if (LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).GetItemsTasks<SysSendingTask>().Any(x => x.SubType == TaskHelperObjects.TaskSubType.GROUPTASK.ToString() && x.Status == (int)TaskProcessingStatus.ReadyForSend && x.Type == 1))
                            {
                                int? minEntryNo = LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).GetItemsTasks<SysSendingTask>().Where(x => x.SubType == TaskHelperObjects.TaskSubType.GROUPTASK.ToString() && x.Status == (int)TaskProcessingStatus.ReadyForSend && x.Type == 1).Min(x => x.EntryNo);
                                foreach (SysSendingTask singleTask in LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).GetItemsTasks<SysSendingTask>().Where(x => x.Type == 1 && x.EntryNo >= minEntryNo).OrderBy(x => x.EntryNo))
                                {
                                    singleTask.Status = (int)TaskProcessingStatus.ReadyForSend;
                                    LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).UpdateItem<SysSendingTask>(singleTask);
                                }
                            }
                            #endregion

                            // The event uses the linked EntryNo for a DOAS subtype and the task's
                            // own EntryNo otherwise.
                            CommunicationController.Instance.FireMessageProcessEvent(new TCPIPSocketCommunication.TcpProcessMessageEventArgs(systemSingleTask.SubType == TaskHelperObjects.TaskSubType.DOAS.ToString() ? systemSingleTask.LinkedTaskEntryNo : systemSingleTask.EntryNo, systemSingleTask.Type, systemSingleTask.SubType, systemSingleTask.ProcessID, false, true, true, "", true));
                        }
                        else if(systemSingleTask.Parameters == "VW5jaGVja2VkIEVycm9y")
                        {
                            // For the fixed Parameters value compared above, the event is fired
                            // directly with no message text.
                            CommunicationController.Instance.FireMessageProcessEvent(new TCPIPSocketCommunication.TcpProcessMessageEventArgs(systemSingleTask.EntryNo, systemSingleTask.Type, systemSingleTask.SubType, systemSingleTask.ProcessID, false, true, true, "", true));                           
                        }
                        else
                        {
                            // cancelSync is true when the linked sending task is a SYNCREQ. The
                            // event is queued on the main background queue instead of being fired
                            // here. Description1 must be base64; it is decoded only when the
                            // queued work runs, and the listener receives the #ERRORFORSYNCREQ#
                            // marker.
                            bool cancelSync = LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).GetItemsTasks<SysSendingTask>().Any(x => x.Type == systemSingleTask.LinkedTaskType && x.SubType == TaskHelperObjects.TaskSubType.SYNCREQ.ToString() && x.EntryNo == systemSingleTask.LinkedTaskEntryNo);
                            TaskBackgroundSwitch.GetInstance(DatabaseType.Main).SaveProcessInQueue(() =>
                            {
                                CommunicationController.Instance.FireMessageProcessEvent(new TCPIPSocketCommunication.TcpProcessMessageEventArgs(systemSingleTask.EntryNo, systemSingleTask.Type, systemSingleTask.SubType, systemSingleTask.ProcessID, false, true, true, Encoding.UTF8.GetString(Convert.FromBase64String(systemSingleTask.Description1)), cancelSync) { ExtendedParameter = "#ERRORFORSYNCREQ#" });
                            }, PqMsgPriority.Medium);
                        }
                        break;
                    // DOAS attaches a file to its linked data task. The DOAS is marked Processed
                    // in memory but is saved only when the linked task exists; an empty FileName
                    // throws before any save.
                    case TaskHelperObjects.TaskSubTypeIncoming.DOAS:
                        systemSingleTask.Status = (int)TaskProcessingStatus.Processed;
                        systemSingleTask.Processed = DateTime.Now;
                        Debugger.WriteLine("Start DOAS for: linked entry no:{0}, filename:{1}", systemSingleTask.LinkedTaskEntryNo, systemSingleTask.FileName);
                        if (string.IsNullOrEmpty(systemSingleTask.FileName))
                            throw new Exception("filename cannot be empty");

                        SysReceivingTask dataTask = LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).GetItemsTasksFor_EntryNo_Type<SysReceivingTask>(systemSingleTask.LinkedTaskEntryNo, systemSingleTask.LinkedTaskType).FirstOrDefault();
                        if (dataTask != null)
                        {
                            LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).UpdateItem<SysReceivingTask>(systemSingleTask);
                            // A linked task at or below Processing is set to Processing with the
                            // file name and handed to DataMessageDocumentBodyProcess.CreateEntry;
                            // a task already past Processing is left alone.
                            if (dataTask.Status <= (int)TaskProcessingStatus.Processing)
                            {
                                dataTask.Status = (int)TaskProcessingStatus.Processing;
                                dataTask.FileName = systemSingleTask.FileName;
                                LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).UpdateItem<SysReceivingTask>(dataTask);
                                new DataMessageDocumentBodyProcess().CreateEntry(dataTask);
                            }
                        }
                        else
                        {
                            // When the linked task is missing and the setup's
                            // receivedLastDataEntryNo is already past it, the DOAS is marked as
                            // failed. Otherwise the missing task is requested unless it is already
                            // queued, and the DOAS is not saved here.
                            if (currentUserSetup.receivedLastDataEntryNo > systemSingleTask.LinkedTaskEntryNo) //means for testing purpose that the last DOAS task has been deleted so there Mobile exists no packet
                            {
                                systemSingleTask.Status = (int)TaskProcessingStatus.HasErrorsInProcessing;
                                systemSingleTask.Processed = DateTime.Now;
                                LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).UpdateItem<SysReceivingTask>(systemSingleTask);
                                return;
                            }
                            if (!TaskProcessingCheck.CheckTaskIsInQueue(systemSingleTask.LinkedTaskEntryNo, systemSingleTask.LinkedTaskType))
                            {
                                TaskProcessingCheck.CreateRequestTask(systemSingleTask.LinkedTaskEntryNo);
                            }
                            Debugger.WriteLine("could not find linked task for SubType:{0} LinkedTaskEntryNo:{1}", TaskHelperObjects.TaskSubType.DOAS, systemSingleTask.LinkedTaskEntryNo);
                        }
                        break;
                    // REQ_TENTRY_D looks for the linked task among Sending tasks, and REQ_TENTRY_N
                    // among SendingForceNotificationKeepOpen tasks. A missing task marks the
                    // request as failed and throws.
                    case TaskHelperObjects.TaskSubTypeIncoming.REQ_TENTRY_D:
                    case TaskHelperObjects.TaskSubTypeIncoming.REQ_TENTRY_N:
                        #region get sending task
                        SysSendingTask task = LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).GetItemsTasksFor_EntryNo_Type<SysSendingTask>(systemSingleTask.LinkedTaskEntryNo, systemSingleTask.SubType == "REQ_TENTRY_D" ? (int)TaskMessageType.Sending : (int)TaskMessageType.SendingForceNotificationKeepOpen).FirstOrDefault();
                        if (task == null)
                        {
                            systemSingleTask.Status = (int)TaskProcessingStatus.HasErrorsInProcessing;
                            systemSingleTask.Processed = DateTime.Now;
                            LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).UpdateItem<SysReceivingTask>(systemSingleTask);
                            //System problem such as abort or TCP communication problem; just leave 
                            throw new Exception(string.Format("cannot find requested Task with Type:{0}, and EntryNo:{1}", systemSingleTask.LinkedTaskType, systemSingleTask.LinkedTaskEntryNo));
                        }

                        //and put it back in the queue to be resent to adhere to message order
                        //only in case where previous task == OFFLINE_REQUEST and loss of connection has occurred
                        if (task.SubType == TaskHelperObjects.TaskSubType.GROUPTASK.ToString() && task.Status == 0)
                        {
                            // A GROUPTASK still at status 0 is not touched; only the request is
                            // marked as failed.
                            systemSingleTask.Status = (int)TaskProcessingStatus.HasErrorsInProcessing;
                            systemSingleTask.Processed = DateTime.Now;
                            LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).UpdateItem<SysReceivingTask>(systemSingleTask);
                        }
                        else
                        {
                            if (task.SubType == TaskHelperObjects.TaskSubType.GROUPTASK.ToString())
                            {
                                // For any other GROUPTASK without a linked DOAS sending task, the
                                // request is closed as Processed and ignored. With a linked DOAS,
                                // the upload transfer record for the task's file gets its error
                                // counter and status set to 0 and its RetryAfter cleared. When no
                                // such record exists, a new body entry is created instead.
                                bool isDOAS = LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).GetItemsTasksFor_LinkedTaskEntryNo_LinkedTaskType_Type_SubType<SysSendingTask>(systemSingleTask.LinkedTaskEntryNo, (int)TaskMessageType.Sending, 0, TaskHelperObjects.TaskSubType.DOAS.ToString()).Any();
                                if (!isDOAS)
                                {
                                    //IGNORE NO Message anymore
                                    systemSingleTask.Status = (int)TaskProcessingStatus.Processed;
                                    systemSingleTask.Processed = DateTime.Now;
                                    systemSingleTask.Description1 = "ignored, because it will be in uploading process???";
                                    LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).UpdateItem<SysReceivingTask>(systemSingleTask);
                                    return;
                                }
                                else
                                {
                                    SysTransferTracking singleTransferTracking = LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).GetSysTransferTrackingFor_Direction_FileNames<SysTransferTracking>((int)TransferDirection.Upload, task.FileName).FirstOrDefault();
                                    if (singleTransferTracking != null)
                                    {
                                        singleTransferTracking.ProcessErrorCounter = singleTransferTracking.Status = 0;
                                        singleTransferTracking.RetryAfter = DateTime.MinValue;
                                        LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).UpdateItem<SysTransferTracking>(singleTransferTracking);
                                    }
                                    else
                                        new DataMessageDocumentBodyProcess().CreateEntry(task);
                                }

                            }

                            #endregion
                            #region handle different message types to ReadyToSend

                            // For a SYNCDATA with an upload transfer record, that record is
                            // replaced by a new body entry; without a record nothing is recreated.
                            if (task.SubType == TaskHelperObjects.TaskSubType.SYNCDATA.ToString())
                            {
                                SysTransferTracking singleTransferTracking = LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).GetSysTransferTrackingFor_Direction_FileNames<SysTransferTracking>((int)TransferDirection.Upload, task.FileName).FirstOrDefault();
                                if (singleTransferTracking != null)
                                {
                                    LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).DeleteItem<SysTransferTracking>(singleTransferTracking);
                                    new DataMessageDocumentBodyProcess().CreateEntry(task);
                                }
                            }
                            // The requested task goes back to ReadyForSend, and the request is
                            // closed as Processed.
                            task.Status = (int)TaskProcessingStatus.ReadyForSend; //DEEP-518
                            LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).UpdateItem<SysSendingTask>(task); //DEEP-518
                            systemSingleTask.Status = (int)TaskProcessingStatus.Processed;
                            systemSingleTask.Processed = DateTime.Now;
                            LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).UpdateItem<SysReceivingTask>(systemSingleTask);

                            #endregion
                        }
                        break;
                    // PROCESSING changes nothing on the linked sending task before it is saved
                    // again. PROCESSED stamps it ProcessedOK with the current time and flags the
                    // package transactions linked to the same data task as remoteProcessed,
                    // passing their count to the bulk update. A missing sending task throws.
                    case TaskHelperObjects.TaskSubTypeIncoming.PROCESSING:
                    case TaskHelperObjects.TaskSubTypeIncoming.PROCESSED:
                        #region get sending task and save "Processing" or "Processed"
                        task = LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).GetItemsTasksFor_EntryNo_Type_ProcessID<SysSendingTask>(systemSingleTask.LinkedTaskEntryNo, systemSingleTask.LinkedTaskType, systemSingleTask.ProcessID).FirstOrDefault(); //without ProcessID it is possible that we fail on duplicate primary key constraint 
                        if (task != null)
                        {
                            if (systemSingleTask.SubType == TaskHelperObjects.TaskSubTypeIncoming.PROCESSING.ToString())
                            {

                            }
                            else if (systemSingleTask.SubType == TaskHelperObjects.TaskSubTypeIncoming.PROCESSED.ToString())
                            {
                                task.Processed = DateTime.Now;
                                task.Status = (int)TaskHelperObjects.TaskStatus.ProcessedOK;
                                LocalDatabaseSwitch.GetInstance(DatabaseType.Main).SimpleBulkUpdate(typeof(SysPackageTransactions), LocalDatabaseSwitch.GetInstance(DatabaseType.Main).GetSysPackageTransactions<SysPackageTransactions>().Count(x => x.LinkedDataTaskEntryNo == systemSingleTask.LinkedTaskEntryNo), new List<BulkUpdateObjValues>() { new BulkUpdateObjValues() { IsWhere = true, Name = "LinkedDataTaskEntryNo", Value = systemSingleTask.LinkedTaskEntryNo }, new BulkUpdateObjValues() { Name = "remoteProcessed", Value = true } });
                            }
                            LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).UpdateItem<SysSendingTask>(task);
                            systemSingleTask.Status = (int)TaskProcessingStatus.Processed;
                            systemSingleTask.Processed = DateTime.Now;
                            LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).UpdateItem<SysReceivingTask>(systemSingleTask);
                            // a grouped SYNCDATA is done only now (not on an ack): the sending progress, and a send-only run, end here
                            GUITaskStatusProcessor.CheckSendingTasks();
                        }
                        else
                            throw new Exception(string.Format("could not find sending Task for status update:{0} with EntryNo:{1}, SubType:{2}, ProcessID:{3}", systemSingleTask.SubType, systemSingleTask.EntryNo, systemSingleTask.SubType, systemSingleTask.ProcessID));
                        #endregion
                        break;
                    // Unpacks a GROUPTASK, which is looked up by the linked EntryNo and Type.
                    case TaskHelperObjects.TaskSubTypeIncoming.UNGROUPTASKS:
                        #region unpack grouped sending tasks

                        SysSendingTask GROUPTASK = LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).GetItemsTasks<SysSendingTask>().Where(x => x.EntryNo == systemSingleTask.LinkedTaskEntryNo && x.Type == systemSingleTask.LinkedTaskType).Select(x => x).FirstOrDefault();
                        if (GROUPTASK == null)
                        {
                            //IF the resend algorithmn resends unpack message due to lost linked task, the unpack message would not be updated to status PROCESSED because original sendertask does not exist anymore
                            systemSingleTask.Status = (int)TaskProcessingStatus.Processed;
                            systemSingleTask.Processed = DateTime.Now;
                            LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).UpdateItem<SysReceivingTask>(systemSingleTask);
                            throw new Exception("could not find GROUPTASK");
                        }
                        // The sending tasks after the GROUPTASK, up to the EntryNo stored in its
                        // Parameters2, are set to ReadyForSend in order. Example: GROUPTASK 40
                        // with Parameters2 "45" releases 41 to 45. Parameters2 is parsed for each
                        // row and must be numeric.
                        foreach (SysSendingTask singleTask in LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).GetItemsTasks<SysSendingTask>().Where(x => x.EntryNo > GROUPTASK.EntryNo && x.EntryNo <= int.Parse(GROUPTASK.Parameters2) && x.Type == (int)TaskMessageType.Sending).OrderBy(x => x.EntryNo).Select(x => x))
                        {
                            singleTask.Status = (int)TaskProcessingStatus.ReadyForSend;
                            LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).UpdateItem<SysSendingTask>(singleTask);
                        }
                        systemSingleTask.Status = (int)TaskProcessingStatus.Processed;
                        systemSingleTask.Processed = DateTime.Now;
                        LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).UpdateItem<SysReceivingTask>(systemSingleTask);
                        // The UI's sending counter is reset after the release.
                        GUITaskStatusProcessor.ResetSendingCounter();
                        break;

                        #endregion
                    default:
                        throw new Exception("unknown incoming Message Subtype");
                }
            }
            catch (Exception ex)
            {
                // Creates a ProcessError prefixed with processSystemMessages and linked to the
                // system task. The task's own status is not changed here, and the exception is not
                // rethrown.
                TaskManager.CreateSendingTask(TaskHelperObjects.TaskSubType.ProcessError, new RequestObject() { ProcessId = systemSingleTask.ProcessID, LinkedTaskType = systemSingleTask.Type, LinkedTaskEntryNo = systemSingleTask.EntryNo, Data = Encoding.UTF8.GetBytes(@"<errorMessage><![CDATA[" + string.Format("processSystemMessages:{0}", ex.Message) + "]]></errorMessage>"), Message = string.Format("processSystemMessages:{0}", ex.Message) });
            }
        }

        /// <summary>
        /// Runs open receiving tasks under Locker, in one of three modes. With no properties and
        /// processOnly Undefined, it handles System tasks in status ReadyForSend, 3 or
        /// ProcessedInBackground, then the first Receiving task in ProcessedInBackground. With
        /// processOnly, it handles tasks of that type: Data tasks in ProcessedInBackground and
        /// others in ReadyForSend. With properties, it handles the tasks matching their status,
        /// type and ProcessId from their EntryNo onward.
        /// </summary>
        internal static void ProcessOpenTaskEntries(OnDemandProcessTaskEntryProperties taskEntryProp = null, TaskHelperObjects.TaskType processOnly = TaskHelperObjects.TaskType.Undefined)
        {
            lock (Locker)
            {
                if (taskEntryProp == null)
                {
                    if (processOnly == TaskHelperObjects.TaskType.Undefined)
                    {
                        foreach (SysReceivingTask singleProcessTask in LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).GetItemsTasksFor_StatusOrStatusOrStatus_Type<SysReceivingTask>((int)TaskProcessingStatus.ReadyForSend, 3, (int)TaskProcessingStatus.ProcessedInBackground, (int)TaskMessageType.System))
                        {
                            ProcessData(singleProcessTask);
                        }
                        //in the case the last task is type data and not processed TASKEND  
                        SysReceivingTask lastTask = LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).GetItemsTasksFor_Type_Status<SysReceivingTask>((int)TaskMessageType.Receiving, (int)TaskProcessingStatus.ProcessedInBackground).FirstOrDefault();
                        if (lastTask != null)
                        {
                            ProcessData(lastTask);
                        }
                    }
                    else // for processing only system or data tasks out of the column in NormalProcessingQueueForFirstReceivingTasks.cs
                    {
                        foreach (SysReceivingTask singleProcessTask in LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).GetItemsTasksFor_Type_Status<SysReceivingTask>((int)processOnly, processOnly == TaskHelperObjects.TaskType.Data ? (int)TaskProcessingStatus.ProcessedInBackground : (int)TaskProcessingStatus.ReadyForSend))
                        {
                            ProcessData(singleProcessTask);

                        }
                        //here we have no lastTask consideration        
                    }
                }
                else
                {
                    foreach (SysReceivingTask singleProcessTask in LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).GetItemsTasksFor_Status_Type_EntryGreaterEqual_ProcessId<SysReceivingTask>(taskEntryProp.Status, taskEntryProp.Type, taskEntryProp.EntryNo, taskEntryProp.ProcessId).Select(x => x))
                    {
                        // Skips tasks whose status is already Processed or later.
                        if (singleProcessTask.Status < (int)TaskProcessingStatus.Processed)
                            ProcessData(singleProcessTask);
                    }
                }
            }

        }

        /// <summary>
        /// Dispatches one task by Type. Receiving tasks are skipped while the session extension is
        /// send-only, and SendingForceNotificationKeepOpen and any other type do nothing. An
        /// exception marks the task HasErrorsInProcessing, creates a ProcessError with the full
        /// text in its data, and fires a TCP end notification.
        /// </summary>
        private static void ProcessData(SysReceivingTask singleProcessTask)
        {
            try
            {
                switch (singleProcessTask.Type)
                {
                    case (int)TaskMessageType.System:
                        ProcessSystemMessages(singleProcessTask);
                        break;
                    case (int)TaskMessageType.Receiving:
                        if (Session.GetInstance().SessionExtension != null && Session.GetInstance().SessionExtension.IsSendOnly)
                        {
                            Debugger.WriteLine("cannot process incoming message because last request was with send only property");
                            return;
                        }
                        // Only EntryNo and Type are passed; ProcessDataMessages reloads the task
                        // itself.
                        ProcessDataMessages(singleProcessTask.EntryNo, singleProcessTask.Type);
                        break;
                    case (int)TaskMessageType.SendingForceNotificationKeepOpen:
                        break;
                }
            }
            catch (Exception ex)
            {
                Debugger.WriteLine("Exception process open ReceivingTask-> Type:{0}, SubType:{1}, ExceptionMessage:{2}", singleProcessTask.Type, singleProcessTask.SubType, ex.Message);
                // The ProcessError message and the stored ExceptionMessage are cut to the first 30
                // characters: a 45-character message keeps 30, and a 12-character one stays whole.
                TaskManager.CreateSendingTask(TaskHelperObjects.TaskSubType.ProcessError, new RequestObject() { ProcessId = singleProcessTask.ProcessID, LinkedTaskEntryNo = singleProcessTask.EntryNo, LinkedTaskType = singleProcessTask.Type, Data = Encoding.UTF8.GetBytes(@"<errorMessage><![CDATA[" + ex.Message + "]]></errorMessage>"), Message = ex.Message.Substring(0, ex.Message.Length > 30 ? 30 : ex.Message.Length) });
                singleProcessTask.Status = (int)TaskProcessingStatus.HasErrorsInProcessing;
                singleProcessTask.ExceptionDT = DateTime.Now;
                singleProcessTask.ExceptionMessage = ex.Message.Substring(0, ex.Message.Length > 30 ? 30 : ex.Message.Length);
                LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).UpdateItem<SysReceivingTask>(singleProcessTask);
                CommunicationController.Instance.FireMessageProcessEvent(new TCPIPSocketCommunication.TcpProcessMessageEventArgs(singleProcessTask.EntryNo, singleProcessTask.Type, singleProcessTask.SubType, singleProcessTask.ProcessID,false,true,false,""));
            }
        }

        /// <summary>
        /// True while any RESET receiving task is below status 8; ProcessSystemMessages leaves its
        /// message open while this holds.
        /// </summary>
        private static bool CheckForUnprocessedResetTask()
        {
            return LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).GetItemsTasksFor_lessStatus_SubType<SysReceivingTask>(8, TaskHelperObjects.TaskSubTypeIncoming.RESET.ToString()).Any();
        }

    }
}
