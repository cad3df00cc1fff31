/*
 * Handles RESET receiving tasks and the tasks they supersede. An open RESET task (status below 8)
 * closes every task returned by the lower-entry-number query for its type. It also closes their
 * linked type-0 tasks and direction-20 transfer tracking rows, giving each status 100 and the same
 * text. The RESET itself is then closed, its entry number is stored in the Main user setup, and
 * events and a PROCESSED state are sent. Any other task is checked against a RESET of the same
 * type and, when one is found, may be closed the same way.
 */
using System;
using System.Linq;
using LannoVex.internalTable;
using LannoVex.DL;
using LannoVex.SQLite;
using LannoVex.TaskManagement.Helper;

namespace LannoVex.TaskManagement.Sub_Processes
{
    class ResetTask
    {

        /// <summary>
        /// This method will check if the received data message for RESET task subtype is valid or not
        /// This task will not be processed sequentially.It will be processed by checking the task entry number against the last receiving RESET task that is not yet completed. 
        /// </summary>
        /// <returns>true|false</returns>
        internal static bool ResetTaskCheck2(SysReceivingTask singleTask)
        {
            // Holds the governing RESET task: singleTask itself in the first branch, or the task
            // returned by the lookup in the second.
            SysReceivingTask LastReceivingTask = null;
            // A RESET with status 8 or above falls to the else branch and is treated like any
            // other task.
            if (singleTask.SubType == "RESET" && singleTask.Status < 8)
            {
                LastReceivingTask = singleTask;

                // The list is fetched into an array before the loop, so the updates made inside
                // the loop do not change the set being iterated.
                var dataToCheckForReset = LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).GetItemsTasksFor_lessEntryNo_Type<SysReceivingTask>(LastReceivingTask.EntryNo, LastReceivingTask.Type).ToArray();
                for (int i = 0; i < dataToCheckForReset.Length; i++)
                {
                    SysReceivingTask dataTaskToReset = dataToCheckForReset[i];

                    // The status is read before it is overwritten with 100, because only tasks
                    // that were still below 8 get the "only get out" event.
                    bool notProcessedYet = dataTaskToReset.Status < 8;

                    dataTaskToReset.Status = 100;
                    dataTaskToReset.Processed = DateTime.Now;
                    dataTaskToReset.Description1 = "Reset by NAV for new DB init";
                    LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).UpdateItem<SysReceivingTask>(dataTaskToReset);

                    if (notProcessedYet)
                        TCPIPSocketCommunication.CommunicationController.Instance.FireMessageProcessEvent(new TCPIPSocketCommunication.TcpProcessMessageEventArgs(dataTaskToReset.EntryNo, dataTaskToReset.Type, "only get out", dataTaskToReset.ProcessID, false, true));

                    // This updates every type-0 task whose LinkedTaskType and LinkedTaskEntryNo
                    // point at the closed task. The first argument is a count of those rows, taken
                    // from a full task load. The IsWhere entries are the filter columns and the
                    // rest are the values written.
                    LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).SimpleBulkUpdate(typeof(SysReceivingTask), LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).GetItemsTasks<SysReceivingTask>().Count(x => x.LinkedTaskType == dataTaskToReset.Type && x.LinkedTaskEntryNo == dataTaskToReset.EntryNo && x.Type == 0)
                        , new System.Collections.Generic.List<BulkUpdateObjValues>()
                        {
                            new BulkUpdateObjValues(){IsWhere=true,Name="Type",Value="0"},
                            new BulkUpdateObjValues(){IsWhere=true,Name="LinkedTaskType",Value=dataTaskToReset.Type},
                            new BulkUpdateObjValues(){IsWhere=true,Name="LinkedTaskEntryNo",Value=dataTaskToReset.EntryNo},
                            new BulkUpdateObjValues(){Name="Description1",Value="Reset by NAV for new DB init"},
                            new BulkUpdateObjValues(){Name="Processed",Value=DateTime.Now},
                            new BulkUpdateObjValues(){Name="Status",Value=100}
                        },true);

                    // Transfer tracking rows are matched on direction 20 and LinkedTaskEntryNo
                    // only, not on task type.
                    foreach (var item in LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).GetSysTransferTracking<SysTransferTracking>().Where(x => x.Dicrection == 20 && x.LinkedTaskEntryNo == dataTaskToReset.EntryNo).ToArray())
                    {
                        item.Status = 100;
                        item.ProcessError = "Reset by NAV for new DB init";
                        LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).UpdateItem<SysTransferTracking>(item);
                    }
                }
                // The RESET is closed with the same status and text only after every earlier task
                // has been handled.
                LastReceivingTask.Status = 100;
                LastReceivingTask.Processed = DateTime.Now;
                LastReceivingTask.Description1 = "Reset by NAV for new DB init";
                LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).UpdateItem<SysReceivingTask>(LastReceivingTask);

                // If no setup row exists, this throws after all the Sync updates above have
                // already been written.
                SysUserSetup setup = LocalDatabaseSwitch.GetInstance(DatabaseType.Main).GetItemsSysUserSetup<SysUserSetup>().FirstOrDefault();
                if (setup == null)
                    throw new Exception("could not load User Setup for CheckDataMessageForProcessing");

                // The received marker moves to the RESET's entry number; for example, a RESET at
                // entry 50 sets receivedLastDataEntryNo to 50.
                setup.receivedLastDataEntryNo = LastReceivingTask.EntryNo;
                LocalDatabaseSwitch.GetInstance(DatabaseType.Main).UpdateItem(setup);

                // Unlike the per-task events in the loop, this event carries the real subtype
                // rather than "only get out".
                TCPIPSocketCommunication.CommunicationController.Instance.FireMessageProcessEvent(new TCPIPSocketCommunication.TcpProcessMessageEventArgs(LastReceivingTask.EntryNo, LastReceivingTask.Type, LastReceivingTask.SubType, LastReceivingTask.ProcessID, false, true));
                ProcessReceivingTask.SendMessageState(TaskHelperObjects.TaskSubType.PROCESSED, LastReceivingTask);
                return true;
            }
            else
            {
                // FirstOrDefault takes whichever RESET the query lists first, if any.
                LastReceivingTask = LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).GetItemsTasksFor_GreaterEntryNo_Type_SubType<SysReceivingTask>(singleTask.EntryNo, singleTask.Type, "RESET").FirstOrDefault();
                if (LastReceivingTask != null)
                {
                    // For example, a task at entry 40 with a RESET found at 50 is closed.
                    // Otherwise nothing is written, but the method still returns true.
                    if (singleTask.EntryNo < LastReceivingTask.EntryNo)
                    {
                        singleTask.Status = 100;
                        singleTask.Processed = DateTime.Now;
                        singleTask.Description1 = "Reset by NAV for new DB init";
                        LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).UpdateItem<SysReceivingTask>(singleTask);
                        TCPIPSocketCommunication.CommunicationController.Instance.FireMessageProcessEvent(new TCPIPSocketCommunication.TcpProcessMessageEventArgs(singleTask.EntryNo, singleTask.Type, "only get out", singleTask.ProcessID, false, true));

                        LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).SimpleBulkUpdate(typeof(SysReceivingTask), LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).GetItemsTasks<SysReceivingTask>().Count(x => x.LinkedTaskType == singleTask.Type && x.LinkedTaskEntryNo == singleTask.EntryNo && x.Type == 0)
                        , new System.Collections.Generic.List<BulkUpdateObjValues>()
                        {
                            new BulkUpdateObjValues(){IsWhere=true,Name="Type",Value="0"},
                            new BulkUpdateObjValues(){IsWhere=true,Name="LinkedTaskType",Value=singleTask.Type},
                            new BulkUpdateObjValues(){IsWhere=true,Name="LinkedTaskEntryNo",Value=singleTask.EntryNo},
                            new BulkUpdateObjValues(){Name="Description1",Value="Reset by NAV for new DB init"},
                            new BulkUpdateObjValues(){Name="Processed",Value=DateTime.Now},
                            new BulkUpdateObjValues(){Name="Status",Value=100}
                        },true);
                        // Each task closed here gets its own PROCESSED state, whereas in the first
                        // branch only the RESET does.
                        ProcessReceivingTask.SendMessageState(TaskHelperObjects.TaskSubType.PROCESSED, singleTask);

                        foreach (var item in LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).GetSysTransferTracking<SysTransferTracking>().Where(x => x.Dicrection == 20 && x.LinkedTaskEntryNo == singleTask.EntryNo).ToArray())
                        {
                            item.Status = 100;
                            item.ProcessError = "Reset by NAV for new DB init";
                            LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).UpdateItem<SysTransferTracking>(item);
                        }
                    }
                    // Returns true whenever a RESET was found, whether or not this task was
                    // closed.
                    return true;
                }
            }
            // Reached when the task is not an open RESET and no RESET was found for its type; no
            // record has been changed.
            return false;
        }
    }
}
