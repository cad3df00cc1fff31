/*
 * Creates outgoing sync tasks, records incoming tasks and drives their transmission, storing
 * everything as SysSendingTask and SysReceivingTask rows in the Main and Sync local databases
 * reached through LocalDatabaseSwitch. Outgoing work enters through CreateSendingTask, which
 * usually defers to a TaskBackgroundSwitch queue. CreateSendingTaskInternal then routes system
 * subtypes to CreateSendingTaskInternalSystem and data subtypes to CreateSendingTaskInternalData,
 * which writes to Main explicitly. Incoming server messages arrive through CreateReceivingTask,
 * which uses TaskProcessingCheck to avoid queuing the same entry twice and then inserts or merges
 * a receiving row, or through TechnicalUpdateSendingTask, which applies a server reply to an
 * existing sending row. SendTasks collects sending rows in Status 1, sends each over TcpConnection
 * and pushes its ResendAfter forward, so a row is sent again on a later pass until some reply
 * moves its Status away from 1.
 */
using System;
using System.Text;
using System.Linq;
using System.Threading;
using System.Collections.Generic;
using TCPIPSocketCommunication;

using static LannoVex.TaskManagement.Helper.TaskHelperObjects;
using static LannoVex.TaskManagement.Helper.TaskHelperObjects.TaskSubType;
using static LannoVex.SQLite.DatabaseType;
using static LannoVex.TaskManagement.Helper.TaskHelperObjects.TaskStatus;

using LannoVex.Version_Management;
using LannoVex.BL;
using LannoVex.TaskManagement.Helper;
using LannoVex.SQLite;
using LannoVex.RemoteManager;
using LannoVex.RemoteManager.HttpConnector;
using LannoVex.Extensions;
using LannoVex.FileManager;
using LannoVex.TaskManagement.Sub_Processes;
using LannoVex.TaskManagement.BackgroundProcessingQueue;
using LannoVex.DL;
using LannoVex.internalTable;

using Newtonsoft.Json.Linq;
using Brararia.AppTranslation;

namespace LannoVex.TaskManagement
{
    /// <summary>
    /// Holds only static members and no fields, so any state shared between calls lives in the
    /// databases and in TaskProcessingCheck, and the methods can run inside any background queue
    /// job.
    /// </summary>
    class TaskManager
    {
        /// <summary>
        /// Its single member has the same integer value as TaskHelperObjects.TaskType.Data, so
        /// casting between the two enums keeps the number.
        /// </summary>
        internal enum TaskType
        {
            SendingTask = (int)TaskHelperObjects.TaskType.Data
        }

        /// <summary>
        /// Note: do not use internally!
        /// </summary>
        public static void CreateSendingTask(TaskHelperObjects.TaskSubType taskSubType, object val = null,
                                string setProcessId = null, Action<int> finalAction = null,
                                PqMsgPriority priority = PqMsgPriority.None, bool withQueue = true,
                                TempSyncBehaviorParameter tempSyncBehaviorParameter = null)
        {
            // Main is the default queue, and only the subtypes listed below move to the Sync
            // queue. For example, ACK is queued on Sync while SYNCREQ stays on Main. RECONNECT is
            // not listed, so it runs on the Main queue even though CreateSendingTaskInternal
            // handles it on the system path.
            DatabaseType databaseType = DatabaseType.Main;
            // With the queue, the method returns before the task exists, so the caller gets no
            // result and learns of failures only through the debug log. Without the queue, the
            // same work runs on the caller's thread.
            if(withQueue)
            {
                switch (taskSubType)
                {
                    case DELSRVFL:      //excluded: not necessary and making problems with taskbackgroundswitch within browserform
                    case DOAS:
                    case ONLINEFIELDUPDATE:     //excluded
                    case TaskHelperObjects.TaskSubType.ACK:
                    case PROCESSED:
                    case TaskHelperObjects.TaskSubType.REQ_TENTRY_D:
                    case ProcessError:
                        databaseType = DatabaseType.Sync;
                        break;
                    default:
                        break;
                }

                // The lambda captures every argument and runs later on the TaskBackgroundSwitch
                // instance for the chosen database, with the caller's priority.
                TaskBackgroundSwitch.GetInstance(databaseType).SaveProcessInQueue(() =>
                {
                    try
                    {
                        // A false result is logged with the subtype, value and process id, and it
                        // is not retried.
                        if (!CreateSendingTaskInternal(taskSubType, val, setProcessId, finalAction, tempSyncBehaviorParameter))
                        {
                            Debugger.WriteLine("could not create sending task for:{0}; {1}; {2}", taskSubType.ToString(), val, setProcessId);
                        }
                    }
                    catch (Exception ex)
                    {
                        Debugger.WriteLine("createSendingTask Exception:{0} Stack:{1}:", ex.Message, ex.StackTrace);
                    }
                }, priority);
            }
            else
            {
                // All exceptions are swallowed here too, so neither path ever throws to the
                // caller, including the exceptions that CreateSendingTaskInternalData raises on
                // purpose.
                try
                {
                    if (!CreateSendingTaskInternal(taskSubType, val, setProcessId, finalAction, tempSyncBehaviorParameter))
                    {
                        Debugger.WriteLine("could not create sending task for:{0}; {1}; {2}", taskSubType.ToString(), val, setProcessId);
                    }
                }
                catch (Exception ex)
                {
                    Debugger.WriteLine("createSendingTask Exception:{0} Stack:{1}", ex.Message, ex.StackTrace);
                }
            }
        }

        /// <summary>
        /// Brings the user setup's receivedLastDataEntryNo in line with the Sync database, using
        /// the largest EntryNo returned by the Type 1 and Status 8 query. It then raises every
        /// older Type 1 receiving task still below Status 8 to 8. For example, if the max is 120, a
        /// task with EntryNo 118 and Status 3 becomes 8, while 120 and 121 are left alone because
        /// the comparison is strict. It runs before SYNCREQ and RESETREQ sending tasks are created.
        /// </summary>
        private static void TryToCorrectReceivingTasks()
        {
            Debugger.WriteLine("TryToCorrectReceivingTasks");
            try
            {
                // Only the first SysUserSetup row is used, and a missing row throws into the catch
                // below, so the correction is skipped and only logged.
                SysUserSetup currentUserSetup = LocalDatabaseSwitch.GetInstance(Main).GetItemsSysUserSetup<SysUserSetup>().FirstOrDefault();

                if (currentUserSetup == null) 
                    throw new Exception("could not load User Setup for TryToCorrectReceivingTasks");

                // The arguments 1 and 8 are the task type and status threshold that the query
                // method's name refers to.
                int maxEntryNoProcessed = LocalDatabaseSwitch.GetInstance(Sync).GetItemsReceivingTasksPer_Type_GreaterEqualStatus_MAX_EntryNo(1, 8);

                // The stored value is written only when it differs, and it can move down as well
                // as up, because it simply copies whatever the Sync query returns.
                if (maxEntryNoProcessed != currentUserSetup.receivedLastDataEntryNo)
                {
                    currentUserSetup.receivedLastDataEntryNo = maxEntryNoProcessed;
                    LocalDatabaseSwitch.GetInstance(Main).UpdateItem(currentUserSetup);
                }

                // The filter reads the value that was just corrected. ToArray materialises the
                // rows before the loop so that the updates inside the loop do not run against the
                // live query.
                foreach (SysReceivingTask taskLine in LocalDatabaseSwitch.GetInstance(Sync).GetItemsTasks<SysReceivingTask>().
                                                      Where(x => x.Type == 1 && x.EntryNo < currentUserSetup.receivedLastDataEntryNo && x.Status < 8).ToArray())
                {
                    taskLine.Status = 8;
                    LocalDatabaseSwitch.GetInstance(Sync).UpdateItem(taskLine);
                }
            }
            catch (Exception hmm)
            {
                // Any failure, such as a missing user setup, is only logged, so the caller carries
                // on and creates its sending task anyway.
                Debugger.WriteLine(LoggingType.General, hmm.Message);
            }
        }

        /// <summary>
        /// not ment for external usage, anyway happens in database background job.
        /// </summary>
        internal static bool CreateSendingTaskInternal(TaskSubType taskSubType, object val = null,
                                        string setProcessId = null, Action<int> finalAction = null, TempSyncBehaviorParameter tempSyncBehaviorParameter = null)
        {
            // Routes by subtype. The system list matches the Sync-queue list in CreateSendingTask
            // plus RECONNECT. INITREQ, SYNCREQ and RESETREQ take the data path. Any other subtype
            // also goes to the data path, which returns false if it has no case for it, and the
            // caller then logs the failure.
            switch (taskSubType)
            {
                case DELSRVFL:
                case DOAS:
                case ONLINEFIELDUPDATE:
                case TaskHelperObjects.TaskSubType.ACK:
                case PROCESSED:
                case TaskHelperObjects.TaskSubType.REQ_TENTRY_D:
                case TaskHelperObjects.TaskSubType.RECONNECT:
                case ProcessError:
                    return CreateSendingTaskInternalSystem(taskSubType, val);
                case INITREQ:
                case SYNCREQ:
                case RESETREQ:
                    {
                        bool result = CreateSendingTaskInternalData(taskSubType, val, setProcessId, finalAction, tempSyncBehaviorParameter);
                        // Only a successfully created SYNCREQ raises SaveInDbMessageReceivedEvent.
                        // INITREQ and RESETREQ share this block but never fire it.
                        if (result && taskSubType == SYNCREQ)
                        {
                            CommunicationController.Instance.FireSaveInDbMessageReceivedEvent(EventArgs.Empty);
                        }
                        return result;
                    }
                default:
                    return CreateSendingTaskInternalData(taskSubType, val, setProcessId, finalAction, tempSyncBehaviorParameter);
            }
        }

        /// <summary>
        /// Builds one SysSendingTask per system subtype. Most use Type 0; DELSRVFL uses Type
        /// 10000000 and ONLINEFIELDUPDATE uses Type 10, which GetMessageContract maps to their own
        /// contracts. SendingTask.Create gets no status or database argument here, unlike the data
        /// path. For DOAS, ACK, PROCESSED, REQ_TENTRY_D and the non-JObject ProcessError case, val
        /// must be a RequestObject: any other type fails the cast, and null fails on the first
        /// property read. Either exception is caught by CreateSendingTask's wrapper.
        /// </summary>
        private static bool CreateSendingTaskInternalSystem(TaskSubType taskSubType, object val = null)
        {
            Debugger.WriteLine("CreateSendingTaskInternal in SyncDb: {0}", taskSubType.ToString());

            switch (taskSubType)
            {
                case DELSRVFL:
                    // Type 10000000 is what ProcessDeleteServerFileResponse matches on later,
                    // together with the EntryNo. A null val gives an empty FileName.
                    return Sub_Processes.SendingTask.Create(new SysSendingTask()
                    {
                        SubType = taskSubType.ToString(),
                        FileName = val != null ? val.ToString() : "",
                        Type = 10000000
                    });
                case DOAS:
                    // DOAS carries no payload and only points at another task through
                    // LinkedTaskEntryNo and LinkedTaskType plus a file name.
                    // TechnicalUpdateSendingTask follows that link when the DOAS is acknowledged.
                    RequestObject doasObject = (RequestObject)val;
                    return Sub_Processes.SendingTask.Create(new SysSendingTask()
                    {
                        ProcessID = doasObject.ProcessId,
                        Data = null,
                        SubType = taskSubType.ToString(),
                        Type = 0,
                        LinkedTaskEntryNo = doasObject.LinkedTaskEntryNo,
                        LinkedTaskType = doasObject.LinkedTaskType,
                        FileName = doasObject.FileName
                    });
                case TaskHelperObjects.TaskSubType.ACK:
                    RequestObject ackObject = (RequestObject)val;
                    // Throttles ACKs for one linked task: it counts existing type 0 ACK rows for
                    // the same link in status 1 or 5, and creates a new one only while that count
                    // is at most 5. For example, 5 existing rows allow a sixth, while 6 existing
                    // rows skip creation.
                    if (LocalDatabaseSwitch.GetInstance(Sync).GetItemsSendingTaskCountFor_SubType_Type_LinkedTaskEntryNo_LinkedTaskType_Status_Or_Status<SysSendingTask>(
                        0, taskSubType.ToString(), ackObject.LinkedTaskType, ackObject.LinkedTaskEntryNo, 1, 5) <= 5)
                    {
                        return Sub_Processes.SendingTask.Create(new SysSendingTask()
                        {
                            ProcessID = ackObject.ProcessId,
                            SubType = taskSubType.ToString(),
                            Type = 0,
                            LinkedTaskEntryNo = ackObject.LinkedTaskEntryNo,
                            LinkedTaskType = ackObject.LinkedTaskType
                        });
                    }
                    else
                    {
                        Debugger.WriteLine(LoggingType.TaskManager, $"Create ACK task ignored for LinkedTaskEntryNo:{ackObject.LinkedTaskEntryNo}, LinkedTaskType:{ackObject.LinkedTaskType}");
                        // A skipped ACK returns true, so the caller treats it as done and logs
                        // nothing at the failure level.
                        return true;
                    }
                case PROCESSED:
                    // PROCESSED echoes the process id and linked task of the request, with no
                    // payload.
                    RequestObject processedObject = (RequestObject)val;
                    return Sub_Processes.SendingTask.Create(new SysSendingTask()
                    {
                        Type = 0,
                        ProcessID = processedObject.ProcessId,
                        SubType = taskSubType.ToString(),
                        LinkedTaskType = processedObject.LinkedTaskType,
                        LinkedTaskEntryNo = processedObject.LinkedTaskEntryNo
                    });
                case ProcessError:
                    // Server responses arrive as a JObject, and only the first element of dataObj
                    // is read. "Msg" is checked after "message", so it wins when both are present:
                    // with {"message":"a","Msg":"b"} the payload is "b", and with neither it is
                    // empty. processID and linkedTaskEntryNo must be present, and Int32.Parse
                    // throws on a non-numeric entry number. This branch sets no LinkedTaskType,
                    // and the stored SubType is ERROR, not ProcessError.
                    if (val is JObject)
                    {
                        JObject responseObject = (JObject)val;
                        string responseMsg = "";
                        if (!(responseObject["dataObj"][0].SelectToken("message") is null))
                        {
                            responseMsg = responseObject["dataObj"][0].SelectToken("message").ToString();
                        }
                        if (!(responseObject["dataObj"][0].SelectToken("Msg") is null))
                        {
                            responseMsg = responseObject["dataObj"][0].SelectToken("Msg").ToString();
                        }
                        return Sub_Processes.SendingTask.Create(new SysSendingTask()
                        {
                            ProcessID = responseObject["dataObj"][0]["processID"].ToString(),
                            SubType = TaskHelperObjects.TaskSubType.ERROR.ToString(),
                            Type = 0,
                            LinkedTaskEntryNo = Int32.Parse(responseObject["dataObj"][0]["linkedTaskEntryNo"].ToString()),
                            Data = Encoding.UTF8.GetBytes(responseMsg)
                        });
                    }
                    // Otherwise val must be a RequestObject whose Message is not null. A message
                    // shorter than 250 characters is kept whole; a longer one is cut to its first
                    // 249 characters, so 300 characters become 249.
                    RequestObject errorObject = (RequestObject)val;
                    return Sub_Processes.SendingTask.Create(new SysSendingTask()
                    {
                        Type = 0,
                        ProcessID = errorObject.ProcessId,
                        SubType = TaskHelperObjects.TaskSubType.ERROR.ToString(),
                        LinkedTaskType = errorObject.LinkedTaskType,
                        LinkedTaskEntryNo = errorObject.LinkedTaskEntryNo,
                        Data = errorObject.Data,
                        Description1 = errorObject.Message.Length < 250 ? errorObject.Message : errorObject.Message.Substring(0, 249)
                    });
                // Uses an empty process id; only the linked task identifies the request.
                case TaskHelperObjects.TaskSubType.REQ_TENTRY_D:
                    RequestObject tEntryObject = (RequestObject)val;
                    return Sub_Processes.SendingTask.Create(new SysSendingTask()
                    {
                        ProcessID = "",
                        Type = 0,
                        SubType = taskSubType.ToString(),
                        LinkedTaskType = tEntryObject.LinkedTaskType,
                        LinkedTaskEntryNo = tEntryObject.LinkedTaskEntryNo
                    });
                // Each call gets a fresh random process id, and TechnicalUpdateSendingTask
                // compares that id with the acknowledged pID to ignore replies for older values.
                // The helper's name says it creates or updates a single row, so repeated field
                // updates may reuse one pending row. A null val creates nothing and returns false.
                case ONLINEFIELDUPDATE:
                    if (val != null)
                    {
                        return Sub_Processes.SendingTask.CreateOrUpdateSingleSendingTask(new SysSendingTask()
                        {
                            ProcessID = TaskHelperObjects.BuildRandomProcessId(18, false),
                            SubType = "ONLINEFIELDUPDATE",
                            Type = 10,
                            Data = Encoding.UTF8.GetBytes(val.ToString())
                        }, Released);
                    }
                    return false;
                // When the server acknowledges RECONNECT, TechnicalUpdateSendingTask queues a
                // Progress_WaitForDataTxt status event on the Main queue.
                case RECONNECT:
                    return Sub_Processes.SendingTask.Create(new SysSendingTask()
                    {
                        ProcessID = "",
                        SubType = TaskHelperObjects.TaskSubType.RECONNECT.ToString(),
                        Type = 0,
                        Description1 = "App Reconnect"
                    });
                default:
                    return false;
            }

        }

        /// <summary>
        /// Every task built here is written to Main with an explicit Released or Open status. Types
        /// are 1, plus 10000001 for the second PWCHANGEREQ row. SendTasks picks up only Type 1 rows
        /// in Status 1 among these, so the Type 10000001 row is never sent by that loop.
        /// </summary>
        private static bool CreateSendingTaskInternalData(TaskSubType taskSubType, object val = null,
                                        string setProcessID = null, Action<int> finalAction = null, TempSyncBehaviorParameter tempSyncBehaviorParameter = null)
        {
            Debugger.WriteLine("CreateSendingTaskInternal in MainDb: {0}", taskSubType.ToString());

            switch (taskSubType)
            {
                // val must be an object[]. Element 0 goes into a released Type 1 task and element
                // 1 into an open Type 10000001 task. Both share one random process id, which is
                // what links the pair, and the second row is written only if the first was
                // created.
                case PWCHANGEREQ:
                    if (!(val is object[]))
                        throw new Exception("required Input value should be object[] in createSendingTaskInternal for PWCHANGEREQ");

                    object[] pwObj = (object[])val;
                    string processId = TaskHelperObjects.BuildRandomProcessId(18, false);
                    if (Sub_Processes.SendingTask.Create(new SysSendingTask()
                    {
                        SubType = taskSubType.ToString(),
                        Type = 1,
                        Data = Encoding.UTF8.GetBytes(pwObj[0].ToString()),
                        ProcessID = processId,
                    }, Released, Main))
                    {
                        return Sub_Processes.SendingTask.Create(new SysSendingTask()
                        {
                            SubType = taskSubType.ToString(),
                            Type = 10000001,
                            Data = Encoding.UTF8.GetBytes(pwObj[1].ToString()),
                            ProcessID = processId,
                        }, Open, Main);
                    }
                    return false;
                case SYNCREQ:      //RXY1.03.11 Sync Management
                    // Runs the receiving-task correction before the request is queued, so the
                    // server sees an up-to-date receivedLastDataEntryNo.
                    TryToCorrectReceivingTasks();
                    // When UpgradeDb reports that Sync-database processing cannot be activated, a
                    // SENDRECVONLY parameter is replaced with an empty string. This changes the
                    // caller's object itself, not a copy.
                    if (!UpgradeDb.CanActivateProcessingWithSynchronisationDb &&
                        tempSyncBehaviorParameter != null &&
                        !String.IsNullOrEmpty(tempSyncBehaviorParameter.SyncBehaviorParameter))
                    {
                        if (tempSyncBehaviorParameter.SyncBehaviorParameter == SENDRECVONLY.ToString())
                        { tempSyncBehaviorParameter.SyncBehaviorParameter = ""; } //Cloud Migration backward compatibility only send data
                    }
                    // Without a behaviour parameter object, both Parameters and Parameters2 are
                    // sent as empty strings.
                    return Sub_Processes.SendingTask.Create(new SysSendingTask()
                    {
                        SubType = taskSubType.ToString(),
                        Type = 1,
                        Description1 = "Data Update",
                        Parameters = tempSyncBehaviorParameter != null ?
                                     tempSyncBehaviorParameter.SyncBehaviorParameter : "",
                        Parameters2 = tempSyncBehaviorParameter != null ?
                                      tempSyncBehaviorParameter.Parameter : ""
                    }, Released, Main);
                case INITREQ:       //RXY1.03.12 Offline Setup
                    // INITREQ passes val's text as Parameters, and a null val gives an empty
                    // string.
                    return Sub_Processes.SendingTask.Create(new SysSendingTask()
                    {
                        SubType = taskSubType.ToString(),
                        Type = 1,
                        Parameters = val != null ? val.ToString() : "",
                        Description1 = "Init request"
                    }, Released, Main);
                case RESETREQ:
                    // Like SYNCREQ, it corrects receiving tasks first and then copies the
                    // RequestObject's fields one to one into a released Type 1 task. A null val
                    // fails on the first property read.
                    TryToCorrectReceivingTasks();
                    RequestObject rR = (RequestObject)val;
                    return Sub_Processes.SendingTask.Create(new SysSendingTask()
                    {
                        Type = 1,
                        ProcessID = rR.ProcessId,
                        SubType = taskSubType.ToString(),
                        LinkedTaskType = rR.LinkedTaskType,
                        LinkedTaskEntryNo = rR.LinkedTaskEntryNo,
                        Data = rR.Data,
                        Description1 = rR.Description1,
                        Parameters = rR.Parameters,
                        Parameters2 = rR.Parameters2,
                        Parameters3 = rR.Parameters3
                    }, Released, Main);
                case GROUPTASK:     //RXY1.04.09 Bluetooth
                    // Created Open with Channel 1, so SendSingleMessage also runs the HTTP
                    // communication step for it. FileName and ProcessID are two independent random
                    // ids, and GroupTaskId is set only when val is a string.
                    return Sub_Processes.SendingTask.Create(new SysSendingTask()
                    {
                        Status = 0,
                        SubType = taskSubType.ToString(),
                        Type = 1,
                        Channel = 1,
                        FileName = TaskHelperObjects.BuildRandomProcessId(30, true),
                        ProcessID = TaskHelperObjects.BuildRandomProcessId(18, false),
                        Parameters = "OPEN",
                        Description1 = "Data update",
                        GroupTaskId = val is string ? val.ToString() : ""
                    }, Open, Main);
                case SYNCDATA:
                    // val must be a SyncDataObjectValues, and anything else throws, which
                    // CreateSendingTask then logs.
                    if (!(val is SyncDataObjectValues))
                        throw new Exception("required Input value should be SyncDataObjectValues in createSendingTaskInternal for SYNCDATA");

                    SyncDataObjectValues syncObject = (SyncDataObjectValues)val;
                    int length = 0;
                    // DataLength is the UTF-8 byte count of the package, not its character count,
                    // and an empty package gives 0.
                    if (!String.IsNullOrEmpty(syncObject.PackageValue))
                        length = Encoding.UTF8.GetBytes(syncObject.PackageValue).Length;

                    // The package itself is written to a file under a random name, and the row
                    // stores only that file name plus a fixed literal in Data. Packages longer
                    // than 30000 bytes use Channel 1: 40000 bytes gives Channel 1, while 1000
                    // bytes gives Channel 0. Parameters is "G" only when the protocol version
                    // check enables the feature.
                    if (Sub_Processes.SendingTask.Create(new SysSendingTask()
                    {
                        ProcessID = setProcessID,
                        Data = Encoding.UTF8.GetBytes("#?#?10000?#?#"),
                        DataLength = length,
                        SubType = taskSubType.ToString(),
                        FileName = FileManagement.WriteSyncDataToFile(TaskHelperObjects.BuildRandomProcessId(30, true), Encoding.UTF8.GetBytes(syncObject.PackageValue)),
                        Description1 = syncObject.Description,
                        Description2 = syncObject.Description2,
                        Type = 1,
                        Channel = (length > 30000) ? 1 : 0,
                        Company = syncObject.Company,
                        Parameters = VersionManager.CheckForFeatureActivatingWithProtocolVersion(ProtocolVersionType.prot_1_0_9_18) ? "G" : "",
                        GroupTaskId = syncObject.GroupTaskId
                    }, Open, Main))
                    {
                        // The EntryNo is assigned on insert, so the row is read back by Type 1 and
                        // the caller's process id to hand that number to finalAction. The process
                        // id should therefore be unique among Type 1 tasks, or another row may be
                        // returned.
                        SysSendingTask syncTask = LocalDatabaseSwitch.GetInstance(Main).
                            GetItemsTasksPer_Type_ProcessID<SysSendingTask>(1, setProcessID).
                            FirstOrDefault();
                        // A missing row or a failed create throws instead of returning false. When
                        // called through CreateSendingTask, that exception is caught and logged,
                        // and finalAction is never invoked.
                        if (syncTask == null)
                            throw new Exception("could not find created SYNCDATA Task");
                        finalAction?.Invoke(syncTask.EntryNo);
                        return true;
                    }
                    else
                        throw new ScriptException("could not create sending Task");

                default:
                    return false;
            }
        }

        /// <summary>
        /// Runs on the Sync queue. It finds the DELSRVFL row of Type 10000000 whose EntryNo equals
        /// the response's eN and sets it to Status 5, so SendTasks stops resending it. Exceptions
        /// are only logged.
        /// </summary>
        internal static void ProcessDeleteServerFileResponse(TaskHelperObjects.DeleteServerFileResponseObject responseObject)
        {
            TaskBackgroundSwitch.GetInstance(Sync).SaveProcessInQueue(() =>
            {
                try
                {
                    SysSendingTask deleteTask = LocalDatabaseSwitch.GetInstance(Sync).GetItemsTasks<SysSendingTask>().
                            FirstOrDefault(x => x.SubType == TaskHelperObjects.TaskSubType.DELSRVFL.ToString() &&
                                           x.EntryNo == responseObject.eN && x.Type == 10000000);
                    if (deleteTask != null)
                    {
                        deleteTask.Status = 5;
                    }
                    LocalDatabaseSwitch.GetInstance(Sync).UpdateItem(deleteTask);
                }
                catch (Exception hmm)
                {
                    Debugger.WriteLine("TaskManager->ProcessDeleteServerFileResponse, exception:" + hmm.Message + ", stack:" + hmm.StackTrace);
                }
            }, PqMsgPriority.Medium);
        }

        /// <summary>
        /// Reads eN and T first, and a bad data object returns early here before anything is
        /// queued. The Channel 1 lookup only writes a log line and changes nothing that follows.
        /// </summary>
        public static void CreateReceivingTask(int dataContract, TaskHelperObjects.MessageObject.DataObject setTaskDataObject)
        {
            Debugger.WriteLine("createReceivingTask");
            int entryNo = 0, type = 0;
            try
            {
                entryNo = setTaskDataObject.eN;
                type = setTaskDataObject.T;

                if (setTaskDataObject.c == 1 &&
                    LocalDatabaseSwitch.GetInstance(Sync).GetItemsTasksFor_LinkedTaskEntryNo_LinkedTaskType<SysReceivingTask>(entryNo, type).Any())
                {
                    Debugger.WriteLine("DOAS exists for {0},{1}", entryNo, type);
                }
            }
            catch (Exception ex)
            {
                Debugger.WriteLine("createReceivingTask Exception:{0} Stack:{1}", ex.Message, ex.StackTrace);
                return;
            }

            // An entry/type pair already registered in TaskProcessingCheck is dropped, so a
            // message repeated before its queued job has run is not processed twice.
            if (TaskProcessingCheck.CheckTaskIsInQueue(entryNo, type))
                return;

            // The pair is registered only when Sync holds no receiving row for it yet, but the job
            // is queued either way, and RemoveTask runs after a successful save in both cases.
            if (!LocalDatabaseSwitch.GetInstance(Sync).GetItemsTasksCount_For_EntryNo_Type<SysReceivingTask>(type, entryNo).Any())
            {
                TaskProcessingCheck.AddTask(entryNo, type);
            }

            TaskBackgroundSwitch.GetInstance(Sync).SaveProcessInQueue(() =>
            {
                try
                {
                    // Status is forced to 5 for Channel 0 messages and taken from the server's s
                    // otherwise. Then 9 is mapped to 1. For example, c=0 with s=2 gives 5, c=1
                    // with s=9 gives 1, and c=1 with s=3 gives 3.
                    OnDemandProcessTaskEntryProperties processingLine = new OnDemandProcessTaskEntryProperties
                    {
                        EntryNo = entryNo,
                        Type = type,
                        ProcessId = setTaskDataObject.pID,
                        Status = setTaskDataObject.c == 0 ? 5 : setTaskDataObject.s,
                        LinkedTaskEntryNo = setTaskDataObject.lTEN,
                        LinkedTaskType = setTaskDataObject.lTT,
                        SubType = setTaskDataObject.sT,
                        Channel = setTaskDataObject.c,
                        FileName = setTaskDataObject.fN,
                        Parameters = setTaskDataObject.Pm,
                        Parameters2 = setTaskDataObject.Pm2,
                        Parameters3 = setTaskDataObject.Pm3,
                        Company = setTaskDataObject.COMP,
                        Description1 = setTaskDataObject.D1,
                        Description2 = setTaskDataObject.D2,
                        Data = setTaskDataObject.Msg
                    };

                    if (processingLine.Status == 9)
                        processingLine.Status = 1;

                    // An existing row counts as the same task only when all six keys match: entry,
                    // type, linked entry, linked type, subtype and process id.
                    SysReceivingTask currentExistingTask = LocalDatabaseSwitch.GetInstance(Sync).GetItemsTasksFor_EntryNo_Type_LinkedTaskEntryNo_LinkedTaskType_SubType_ProcessID<SysReceivingTask>
                        (processingLine.EntryNo, processingLine.Type, processingLine.LinkedTaskEntryNo, processingLine.LinkedTaskType, processingLine.SubType, processingLine.ProcessId).FirstOrDefault();

                    bool taskRes;
                    if (currentExistingTask == null)
                    {
                        // A new row is stamped with the local receive time, and the message text
                        // is stored as UTF-8 bytes.
                        taskRes = ReceivingTask.Create(new SysReceivingTask
                        {
                            ProcessID = processingLine.ProcessId,
                            HeaderReceived = DateTime.Now,
                            LinkedTaskEntryNo = processingLine.LinkedTaskEntryNo,
                            LinkedTaskType = processingLine.LinkedTaskType,
                            Status = processingLine.Status,
                            SubType = processingLine.SubType,
                            Type = processingLine.Type,
                            EntryNo = processingLine.EntryNo,
                            Data = Encoding.UTF8.GetBytes(processingLine.Data),
                            Channel = processingLine.Channel,
                            FileName = processingLine.FileName,
                            Parameters = processingLine.Parameters,
                            Parameters2 = processingLine.Parameters2,
                            Parameters3 = processingLine.Parameters3,
                            Company = processingLine.Company,
                            Description1 = processingLine.Description1,
                            Description2 = processingLine.Description2
                        });

                        // Only the subtypes listed in CheckIsFromInterestForUi notify the UI about
                        // the new row.
                        if (CheckIsFromInterestForUi(processingLine.SubType))
                        {
                            CommunicationController.Instance.FireSaveInDbMessageReceivedEvent(EventArgs.Empty);
                        }
                    }
                    else
                    {
                        int updateCount = 0;
                        // An existing row's Status only ever rises. For example, a stored 3 with
                        // an incoming 5 becomes 5, while an incoming 1 leaves it at 3. A non-empty
                        // message replaces the stored data.
                        if (currentExistingTask.Status < processingLine.Status)
                        {
                            currentExistingTask.Status = processingLine.Status;
                            updateCount += 1;
                        }
                        if (processingLine.Data.Length > 0)
                        {
                            currentExistingTask.Data = Encoding.UTF8.GetBytes(processingLine.Data);
                            updateCount += 1;
                        }
                        // A save counts as successful only when UpdateItem reports exactly one
                        // affected row.
                        if (updateCount > 0)
                            taskRes = LocalDatabaseSwitch.GetInstance(Sync).UpdateItem(currentExistingTask) == 1;
                        else
                        {
                            // Nothing changed, so the message is treated as a repeat. The linked
                            // sending task is reopened so that it gets resent, and that step's
                            // errors are logged without failing this job.
                            taskRes = true;
                            try
                            {
                                OpenExistingTaskSending(currentExistingTask);
                            }
                            catch (Exception hmm)
                            {
                                Debugger.WriteLine("send NAV the max Task Subtype Status Exception:{0}", hmm.Message);
                            }
                        }
                    }

                    // This exception is caught by the handler at the end of the job and logged.
                    if (!taskRes)
                        throw new ScriptException("could not create receiving task");

                    TaskProcessingCheck.RemoveTask(entryNo, type);

                    //Server seems not to take into account processing queue order, try to process open tasks again
                    if (dataContract == 30002)
                    {
                        TaskBackgroundSwitch.GetInstance(Sync).SaveProcessInQueue(() =>
                        {
                            ProcessReceivingTask.ProcessOpenTaskEntries(null, TaskHelperObjects.TaskType.Undefined);
                        }, PqMsgPriority.Medium);
                    }
                }
                catch (Exception hmm)
                {
                    Debugger.WriteLine("createQueueReceivingTask:Exception" + hmm.Message + ", stack:" + hmm.StackTrace);
                }
            }, PqMsgPriority.Medium);
        }

        /// <summary>
        /// Takes the first Sync sending task linked to this receiving task's EntryNo and Type, and
        /// reopens it. With ResendAfter at DateTime.MinValue the next non-forced SendTasks pass
        /// sends it straight away, and ResendCount 1 restarts the backoff in SendSingleMessage.
        /// Nothing happens if no linked sending task exists.
        /// </summary>
        private static void OpenExistingTaskSending(SysReceivingTask currentExistingTask)
        {
            Debugger.WriteLine("OpenExistingTaskSending EntryNo:{0},{1},{2}", currentExistingTask.EntryNo, currentExistingTask.SubType, currentExistingTask.Type);
            SysSendingTask currentTask = LocalDatabaseSwitch.GetInstance(Sync).GetItemsTasksFor_LinkedTaskEntryNo_LinkedTaskType<SysSendingTask>
                (currentExistingTask.EntryNo, currentExistingTask.Type).FirstOrDefault();

            if (currentTask != null)
            {
                currentTask.Status = 1;
                currentTask.ResendAfter = DateTime.MinValue;
                currentTask.ResendCount = 1;
                LocalDatabaseSwitch.GetInstance(Sync).UpdateItem(currentTask);
            }
        }

        /// <summary>
        /// Exact, case-sensitive match against fixed subtype strings. Any other value, including
        /// null, falls through to false.
        /// </summary>
        private static bool CheckIsFromInterestForUi(string subtype)
        {
            switch (subtype)
            {
                case "DOAS":
                case "RESET":
                case "TABLEINIT":
                case "TABLEUPDATE":
                case "INITCOMP":
                case "SYNCCOMP":
                case "SYNCDATA":
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Applies a server reply to the sending row found by eN and T in Sync. When su is set, the
        /// branch depends on isAsyncAckTaskMessage. When su is not set, a device-deleted check runs
        /// first; otherwise the row is reopened with a 30-second delay. Every path that does not
        /// return early ends with the resend nudge at the bottom.
        /// </summary>
        public static void TechnicalUpdateSendingTask(TaskHelperObjects.MessageObject.DataObject dataObject, bool isAsyncAckTaskMessage)
        {
            SysSendingTask currentTask = LocalDatabaseSwitch.GetInstance(Sync).
                GetItemsTasksFor_EntryNo_Type<SysSendingTask>(dataObject.eN, dataObject.T).FirstOrDefault();

            // An unknown row is only logged and also skips the final resend nudge.
            if (currentTask == null)
            {
                Debugger.WriteLine("could not find task line for update");
                return;
            }

            if (dataObject.su)
            {
                //check ACK acknowledge message only for those that are not decided directly server-client communication channel
                //Because of the parallelization, that message (that arrives sometimes) is redundant anyway and could lead to exceptions
                if (isAsyncAckTaskMessage)
                {
                    // Clearing ResendAfter here does not trigger a resend, because SendTasks only
                    // picks up Status 1 and the status set just below is 3 or 5.
                    currentTask.HeaderSent = DateTime.Now;
                    currentTask.ResendAfter = DateTime.MinValue;

                    // A Channel 0 task goes straight to 5. Other channels go to 3 unless they are
                    // already 5, so a status of 5 is never lowered.
                    if (currentTask.Channel == 0)
                    {
                        currentTask.HeaderReceived = DateTime.Now;
                        currentTask.Status = 5;
                    }
                    else if (currentTask.Status != 5)
                    {
                        currentTask.Status = 3;
                    }

                    // A DOAS acknowledgement marks its linked sending task as 5 and fires the
                    // process event for that task. If the linked row is missing, the DOAS row is
                    // saved and the method returns, skipping every later step, including the
                    // resend nudge.
                    if (currentTask.SubType == DOAS.ToString())
                    {
                        SysSendingTask relatedSendingTask = LocalDatabaseSwitch.GetInstance(Sync).GetItemsTasksFor_EntryNo_Type<SysSendingTask>
                            (currentTask.LinkedTaskEntryNo, currentTask.LinkedTaskType).FirstOrDefault();
                        if (relatedSendingTask == null)
                        {
                            LocalDatabaseSwitch.GetInstance(Sync).UpdateItem(currentTask);
                            return;
                        }
                        else
                        {
                            relatedSendingTask.Status = 5;
                            LocalDatabaseSwitch.GetInstance(Sync).UpdateItem(relatedSendingTask);

                            CommunicationController.Instance.FireMessageProcessEvent(new TcpProcessMessageEventArgs(relatedSendingTask.EntryNo, relatedSendingTask.Type,
                                                   relatedSendingTask.SubType, relatedSendingTask.ProcessID, false, false));
                        }
                    }

                    // Only Channel 0 SYNCDATA packages are purged at this point, keyed by the
                    // task's EntryNo.
                    if (currentTask.SubType == SYNCDATA.ToString() && currentTask.Channel == 0)
                    {
                        new PurgeDb().PurgePackage(currentTask.EntryNo);
                    }

                    // Returning here leaves the in-memory changes above unsaved.
                    if (currentTask.SubType == TaskHelperObjects.TaskSubType.ONLINEFIELDUPDATE.ToString() && currentTask.ProcessID != dataObject.pID)
                    {
                        return; //another process for the same field occured already, only last line should be updated
                    }

                    LocalDatabaseSwitch.GetInstance(Sync).UpdateItem(currentTask);

                    //problems could occure with PWCHANGEREQ
                    if (currentTask.Type == 1 && currentTask.Channel == 0)
                    {
                        if (currentTask.SubType != TaskHelperObjects.TaskSubType.DOAS.ToString())
                            CommunicationController.Instance.FireMessageProcessEvent(new TcpProcessMessageEventArgs(currentTask.EntryNo, currentTask.Type,
                                                                   currentTask.SubType, currentTask.ProcessID, false, false));
                    }

                    //inform redrawing process bar
                    if (currentTask.SubType == SYNCDATA.ToString())
                    {
                        GUITaskStatusProcessor.CheckSendingTasks();
                        Thread.Sleep(20);
                    }

                    if (currentTask.SubType == RECONNECT.ToString())
                    {
                        // The status event is queued on the Main background queue rather than
                        // raised on this thread.
                        TaskBackgroundSwitch.GetInstance(Main).SaveProcessInQueue(() =>
                        {
                            CommunicationController.Instance.FireRemotingTaskStatusEvent(new RemotingTaskStatusEventArgs()
                            {
                                Issue = RemotingTaskStatusEventArgs.Issuer.Progress_WaitForDataTxt
                            });
                        }, PqMsgPriority.Medium);
                    }
                }
                else
                {
                    // Without the async flag, only a row still at Status 1 or below is touched. It
                    // is set to 1 with a 30-second resend delay, so a row already at 3 or 5 is
                    // left as it is.
                    if (currentTask.Status <= 1)
                    {
                        currentTask.HeaderSent = DateTime.Now;
                        currentTask.ResendAfter = DateTime.Now.AddSeconds(30);
                        currentTask.Status = 1;
                        LocalDatabaseSwitch.GetInstance(Sync).UpdateItem(currentTask);
                    }
                }
            }
            else
            {
                // A device-deleted reply is handled completely by the helper and skips both the
                // reopen and the resend nudge.
                if (DeviceDeletedExceptionHandling(dataObject))
                    return;

                // Any other failure reopens the row and waits at least 30 seconds before SendTasks
                // sends it again.
                currentTask.ResendAfter = DateTime.Now.AddSeconds(30);
                currentTask.Status = 1;
                LocalDatabaseSwitch.GetInstance(Sync).UpdateItem(currentTask);
            }

            //task should be resended within next cycle
            if ((currentTask.Type == 0 && currentTask.SubType == DOAS.ToString()) ||
                 currentTask.Type == 1)
            {
                GUITaskStatusProcessor.CheckSendingTasks();
                Thread.Sleep(50);
            }
        }

        /// <summary>
        /// Returns true only when Msg decodes from Base64 to the "#DEVICEDELETED#" marker, and in
        /// that case it always sets the session's general type to DeviceDeleted. If Sync already
        /// holds a device-deleted receiving task, that task is mirrored once into Main and a
        /// process event is fired for it. Otherwise a new ERROR receiving task is created and
        /// processed at once.
        /// </summary>
        private static bool DeviceDeletedExceptionHandling(TaskHelperObjects.MessageObject.DataObject dataObject)
        {
            Debugger.WriteLine("DeviceDeletedExceptionHandling");

            if (!String.IsNullOrEmpty(dataObject.Msg) &&
                TCPMessageManager.DecodeFromBase64(dataObject.Msg) == "#DEVICEDELETED#")
            {
                Session.GetInstance().Status.Synchronisation.SetNewCurrentGeneralType(SessionStatus.RemoteProgressGeneralTyp.DeviceDeleted);

                // The null-conditional operator tolerates the query itself returning null, not
                // just an empty result.
                SysReceivingTask deviceDeletedTask = LocalDatabaseSwitch.GetInstance(Sync).GetItemsTasksFor_DeviceDeleted<SysReceivingTask>()?.FirstOrDefault();
                if (deviceDeletedTask != null)
                {
                    // The mirror row is written only if Main has no row with the same Type and
                    // EntryNo, so repeated replies do not duplicate it. Data is turned from bytes
                    // back into text, and ExceptionDT is taken in UTC.
                    if (!LocalDatabaseSwitch.GetInstance(Main).GetItemsTasks<SysReceivingErrorTaskMirror>().Any(x => x.Type == deviceDeletedTask.Type && x.EntryNo == deviceDeletedTask.EntryNo))
                    {
                        LocalDatabaseSwitch.GetInstance(Main).SaveItem(new SysReceivingErrorTaskMirror()
                        {
                            Type = deviceDeletedTask.Type,
                            EntryNo = deviceDeletedTask.EntryNo,
                            ProcessID = deviceDeletedTask.ProcessID,
                            SubType = deviceDeletedTask.SubType,
                            Status = deviceDeletedTask.Status,
                            HeaderSent = deviceDeletedTask.HeaderSent,
                            DataOnBrarariaServer = deviceDeletedTask.DataOnBrarariaServer,
                            DataReceived = deviceDeletedTask.DataReceived,
                            Processed = deviceDeletedTask.Processed,
                            LinkedTaskEntryNo = deviceDeletedTask.LinkedTaskEntryNo,
                            LinkedTaskType = deviceDeletedTask.LinkedTaskType,
                            ExceptionMessage = deviceDeletedTask.ExceptionMessage,
                            ExceptionDT = DateTime.UtcNow,
                            Data = deviceDeletedTask.Data != null ? Encoding.UTF8.GetString(deviceDeletedTask.Data) : null,
                            Description1 = deviceDeletedTask.Description1,
                            Description2 = deviceDeletedTask.Description2,
                            FileName = deviceDeletedTask.FileName,
                            Parameters = deviceDeletedTask.Parameters,
                            Channel = deviceDeletedTask.Channel,
                            Parameters2 = deviceDeletedTask.Parameters2,
                            Parameters3 = deviceDeletedTask.Parameters3,
                            Company = deviceDeletedTask.Company
                        });
                    }
                    CommunicationController.Instance.FireMessageProcessEvent(new TcpProcessMessageEventArgs(deviceDeletedTask.EntryNo, deviceDeletedTask.Type,
                                               deviceDeletedTask.SubType, deviceDeletedTask.ProcessID, false, true, true, "", true));

                    return true;
                }
                else
                {
                    // The new ERROR task takes the next EntryNo for type 0: if the largest
                    // existing one is 41, it gets 42.
                    int newEntryNo = LocalDatabaseSwitch.GetInstance(Sync).GetSysReceivingTaskMaxEntryNoForType(0) + 1;

                    ReceivingTask.Create(new SysReceivingTask
                    {
                        ProcessID = "",
                        LinkedTaskEntryNo = 0,
                        LinkedTaskType = 0,
                        Status = 3,
                        SubType = TaskHelperObjects.TaskSubType.ERROR.ToString(),
                        Type = 0,
                        EntryNo = newEntryNo,
                        Parameters = "#DEVICEDELETED#",
                        Description1 = DataBaseTextConstant.USERDEVICEDELETED
                    });

                    // The new entry is processed immediately with the same status and marker
                    // parameter it was stored with, instead of waiting for a later processing
                    // pass.
                    ProcessReceivingTask.ProcessOpenTaskEntries(new OnDemandProcessTaskEntryProperties
                    {
                        ProcessId = "",
                        EntryNo = newEntryNo,
                        Status = 3,
                        Type = 0,
                        Parameters = "#DEVICEDELETED#"
                    }, TaskHelperObjects.TaskType.Undefined);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Does nothing unless the session is both authenticated and online. Otherwise it queues a
        /// non-forced SendTasks on the Sync queue at Medium priority, so only rows whose
        /// ResendAfter has passed are sent.
        /// </summary>
        public static void SendOpenTasks()
        {
            Debugger.WriteLine("sendOpenTasks");
            //send all open tasks, connected before and during sending!
            if (Session.GetInstance().IsAuthentificated && Session.GetInstance().UseOnlineConnection)
            {
                TaskBackgroundSwitch.GetInstance(Sync).SaveProcessInQueue(() =>
                {
                    try
                    {
                        SendTasks(false);
                    }
                    catch (Exception hmm)
                    {
                        Debugger.WriteLine("sendOpenTasks Exception:{0}", hmm.Message);
                    }
                }, PqMsgPriority.Medium);
            }
        }

        /// <summary>
        /// send Brararia Cloud all open tasks, limited queue size
        /// </summary>
        /// <param name="forceSendAllOpenMessages">send all, without checking ResendAfter</param>
        internal static void SendTasks(bool forceSendAllOpenMessages = false)
        {
            Debugger.WriteLine("sendTasks");

            foreach (SysSendingTask singleTask in LocalDatabaseSwitch.GetInstance(Sync).GetItemsTasksFor_Type_Status<SysSendingTask>(1, 1).ToArray())
            {
                if (forceSendAllOpenMessages)
                {
                    SendSingleMessage(singleTask, true);
                }
                else
                {
                    if (singleTask.ResendAfter < DateTime.Now)
                    {
                        SendSingleMessage(singleTask, false);
                    }
                }
            }

            foreach (SysSendingTask singleTask in LocalDatabaseSwitch.GetInstance(Sync).GetItemsTasksFor_Type_Status<SysSendingTask>(0, 1).ToArray())
            {
                if (forceSendAllOpenMessages)
                {
                    SendSingleMessage(singleTask, true);
                }
                else
                {
                    if (singleTask.ResendAfter < DateTime.Now)
                    {
                        SendSingleMessage(singleTask, false);
                    }
                }
            }

            foreach (SysSendingTask singleTask in LocalDatabaseSwitch.GetInstance(Sync).GetItemsTasksFor_Type_Status<SysSendingTask>(10000000, 1).ToArray())
            {
                if (forceSendAllOpenMessages)
                {
                    SendSingleMessage(singleTask, true);
                }
                else
                {
                    if (singleTask.ResendAfter < DateTime.Now)
                    {
                        SendSingleMessage(singleTask, false);
                    }
                }
            }

            //RXY1.03.07 needs Online processing capacities, can not be sent in Backgournd operation
            if (RemotingBGHelper.OnlineFieldRequestEnabled)
            {
                foreach (SysSendingTask singleTask in LocalDatabaseSwitch.GetInstance(Sync).GetItemsTasksFor_Type_Status<SysSendingTask>(10, 1).ToArray())
                {
                    if (forceSendAllOpenMessages)
                    {
                        SendSingleMessage(singleTask, true);
                    }
                    else
                    {
                        if (singleTask.ResendAfter < DateTime.Now)
                        {
                            SendSingleMessage(singleTask, false);
                        }
                    }
                }
            }
        }

        /// <summary>
        ///send sending queue tasks, limited  queue size
        /// </summary>
        /// <param name="forceSendAllOpenMessages">send all, without checking ResendAfter</param>
        private static void SendSingleMessage(SysSendingTask singleTask, bool forceSendAllOpenMessages)
        {
            // Paces sends by blocking the queue thread before every message.
            Thread.Sleep(150);
            Debugger.WriteLine(String.Format(@"SendSingleMessage EntryNo:{0},Type:{1}, SubType:{2}", singleTask.EntryNo, singleTask.Type, singleTask.SubType));

            //Note Old Direct Http Connection communication method
            if (singleTask.Channel == 1)
            {
                // Channel 1 rows first run the HTTP communication step and are then still sent
                // over TCP below.
                new HttpClientCommunicationManager().MainProcess(10);
            }

            TcpTransferParameter ttp = new TcpTransferParameter
            {
                Type = singleTask.Type,
                SubType = singleTask.SubType,
                Data = singleTask.Data == null ? "" : Encoding.UTF8.GetString(singleTask.Data),
                ProcessId = singleTask.ProcessID,
                EntryNo = singleTask.EntryNo,
                LinkedTaskEntryNo = singleTask.LinkedTaskEntryNo,
                LinkedTaskType = singleTask.LinkedTaskType,
                Channel = singleTask.Channel,
                FileName = singleTask.FileName,
                Parameters = singleTask.Parameters,
                Description1 = singleTask.Description1,
                Description2 = singleTask.Description2,
                Parameters2 = singleTask.Parameters2,
                Parameters3 = singleTask.Parameters3,
                Company = singleTask.Company,
                DBVersion = singleTask.DBVersion
            };

            // Before an ACK goes out, other buffered ACKs for the same link are marked 5 in the
            // database.
            if (ttp.SubType == TaskHelperObjects.TaskSubType.ACK.ToString())
                CheckForAckMessages(ttp);

            // The contract depends only on the task type; see GetMessageContract.
            TcpConnection.SendMessage(GetMessageContract(singleTask.Type), ttp);

            // A forced send clears the delay and resets the count, so the row is eligible again on
            // the next pass. Otherwise the delay grows linearly with no upper limit: 45 +
            // 5·ResendCount seconds, giving 50, 55 and 60 s for counts 1, 2 and 3.
            if (forceSendAllOpenMessages)
            {
                singleTask.ResendAfter = DateTime.MinValue;
                singleTask.ResendCount = 1;
            }
            else
            {
                singleTask.ResendAfter = DateTime.Now.AddSeconds(45 + singleTask.ResendCount * 5);
                singleTask.ResendCount += 1;
            }
            // The new schedule is saved whether or not the TCP send actually delivered anything.
            LocalDatabaseSwitch.GetInstance(Sync).UpdateItem(singleTask);
        }

        /// <summary>
        /// data contract definitions
        /// see TcpTransferParameter
        /// </summary>
        private static TCPMessageManager.DataContract GetMessageContract(int taskType)
        {
            // 10 maps to OnlineFieldRequest and 10000000 to Server. Every other type, including 0
            // and 1, uses the SendingTask contract.
            switch (taskType)
            {
                case 10:
                    return TCPMessageManager.DataContract.OnlineFieldRequest;
                case 10000000:
                    return TCPMessageManager.DataContract.Server;
                default:
                    return TCPMessageManager.DataContract.SendingTask;
            }
        }

        /// <summary>
        /// Before an ACK message is sent, other buffered ACK messages with the same
        /// subtype, type, linked task and status are marked as done and ignored.
        /// </summary>
        private static void CheckForAckMessages(TcpTransferParameter parameter)
        {
            // Entries flagged IsWhere form the filter and the rest are the assignments. The
            // EntryNo entry uses the "!=" operator, so the ACK being sent keeps its own row while
            // matching siblings get Status 5 and Description1 "ignored".
            int tasksUpdated = LocalDatabaseSwitch.GetInstance(Sync).SimpleBulkUpdate(typeof(SysSendingTask), 0,
                new List<BulkUpdateObjValues>()
                {
                    new BulkUpdateObjValues(){IsWhere=true, Name="SubType", Value=parameter.SubType},
                    new BulkUpdateObjValues(){IsWhere=true, Name="Type", Value=parameter.Type},
                    new BulkUpdateObjValues(){IsWhere=true, Name="LinkedTaskEntryNo", Value=parameter.LinkedTaskEntryNo},
                    new BulkUpdateObjValues(){IsWhere=true, Name="LinkedTaskType", Value=parameter.LinkedTaskType},
                    new BulkUpdateObjValues(){IsWhere=true, Name="Status", Value=parameter.Status},
                    new BulkUpdateObjValues(){IsWhere=true, Name="EntryNo", Value=parameter.EntryNo, Operator="!="},
                    new BulkUpdateObjValues(){Name="Status", Value=5},
                    new BulkUpdateObjValues(){Name="Description1", Value="ignored"}
            }, false);

            // Logs only when at least one sibling row was changed.
            if (tasksUpdated != 0)
                Debugger.WriteLine(LoggingType.TaskManager, $"Modified {tasksUpdated} open ACK messages for LinkedTaskType:{parameter.LinkedTaskType}, LinkedTaskEntryNo:{parameter.LinkedTaskEntryNo}, set status: DataReceived");
        }
    }
}
