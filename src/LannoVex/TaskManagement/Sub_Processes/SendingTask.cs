/*
 * Saves outgoing tasks with a forced status and triggers sending of open tasks when that status is
 * past Open. Init, sync and reset requests go into the Main database and are moved into the Sync
 * database instead of being saved directly. CreateOrUpdateSingleSendingTask keeps one row per
 * subtype and refreshes it in place.
 */
using LannoVex.BL;
using LannoVex.DL;
using LannoVex.internalTable;
using LannoVex.RemoteManager.HttpConnector;
using LannoVex.SQLite;
using LannoVex.TaskManagement.BackgroundProcessingQueue;
using LannoVex.TaskManagement.Helper;
using System;
using System.Linq;
using static LannoVex.TaskManagement.Helper.TaskHelperObjects;

namespace LannoVex.TaskManagement.Sub_Processes
{
    class SendingTask
    {
        internal static bool Create(SysSendingTask sendObj)
        {
            return Create(sendObj, TaskStatus.Released, DatabaseType.Sync);
        }

        /// <summary>
        /// Enum.TryParse accepts names and numeric strings, so "INITREQ" and "10000" both select
        /// INITREQ; anything else throws. The three request subtypes require targetDb Main and
        /// always return true.
        /// </summary>
        internal static bool Create(SysSendingTask sendObj, TaskStatus overrideStatus, DatabaseType targetDb)
        {
            sendObj.Status = (int)overrideStatus;

            if (string.IsNullOrEmpty(sendObj.ProcessID)) {
                sendObj.ProcessID = "";
            }
            TaskSubType subType;
            if (!Enum.TryParse(sendObj.SubType, out subType)) {
                throw new Exception("SendingTask->Create, could not parse TaskSubType:" + sendObj.SubType);
            }
            switch (subType) {
                case TaskSubType.INITREQ:
                case TaskSubType.SYNCREQ:
                case TaskSubType.RESETREQ:
                    if (targetDb != DatabaseType.Main) {
                        throw new Exception("wrong target db");
                    }
                    LocalDatabaseSwitch.GetInstance(DatabaseType.Main).TransferIntoSyncDb(sendObj);
                    if (sendObj.Status > (int)TaskStatus.Open) {
                           TaskManager.SendOpenTasks();
                    }
                    return true; //skip tracking....
            }

            // A failed save is logged and returned as false, but open tasks are still sent when
            // the status is past Open.
            var res0 = LocalDatabaseSwitch.GetInstance(targetDb).SaveItem(sendObj) == 1 ? true : false;
            if (!res0) {
                Debugger.WriteLine("Could not save SysSendingTask in DB");
            }
            if (sendObj.Status > (int)TaskStatus.Open) {
                TaskManager.SendOpenTasks();
            }
            return res0;
        }

        /// <summary>
        /// Stamps Parameters with the current UTC tick count on both paths, replacing any caller
        /// value. If a Sync row with the same SubType exists, sendObj takes its EntryNo and is
        /// written over that row; otherwise it is inserted.
        /// </summary>
        internal static bool CreateOrUpdateSingleSendingTask(SysSendingTask sendObj, TaskStatus overrideStatus = TaskStatus.Released)
        {
            sendObj.Status = (int)overrideStatus;

            if (string.IsNullOrEmpty(sendObj.ProcessID)) {
                sendObj.ProcessID = "";
            }
            bool res0 = false;

            var existingRow = LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).GetItemsTasksFor_SubType<SysSendingTask>(sendObj.SubType).FirstOrDefault();
            if (existingRow != null) {
                sendObj.EntryNo = existingRow.EntryNo;
                sendObj.Parameters = DateTime.UtcNow.Ticks.ToString();
                existingRow = sendObj;
                res0 = LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).UpdateItem(existingRow) == 1 ? true : false;
            }
            else {
                sendObj.Parameters = DateTime.UtcNow.Ticks.ToString();
                res0 = LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).SaveItem(sendObj) == 1 ? true : false;
                if (!res0) {
                    Debugger.WriteLine("Could not save SysSendingTask in DB");
                }
            
            }
            if (sendObj.Status > (int)TaskStatus.Open) {
                TaskManager.SendOpenTasks();
            }
            return res0;
        }
    }
}
