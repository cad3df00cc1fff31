/*
 * Records a transfer-tracking row in the Sync database for a received or sent task, then queues
 * the HTTP send and receive passes that act on those rows. A row is matched by direction, process
 * ID and entry number. An existing row is replaced only after repeated processing errors and is
 * otherwise left as is. Both passes are queued at high priority on the worker for the Sync type.
 */
using System.Linq;
using LannoVex.DL;
using LannoVex.Helper;
using LannoVex.internalTable;
using LannoVex.RemoteManager.HttpConnector;
using LannoVex.SQLite;
using LannoVex.TaskManagement.BackgroundProcessingQueue;
using LannoVex.TaskManagement.Helper;
using static LannoVex.TaskManagement.Helper.TaskHelperObjects;

namespace LannoVex.TaskManagement.Sub_Processes
{
    class DataMessageDocumentBodyProcess
    {
        /// <summary>
        /// Any T other than the two task classes creates no row but still queues both passes.
        /// Existing rows are rebuilt only when in ProcessingError with ProcessErrorCounter above 5:
        /// a counter of 5 keeps the row, while 6 deletes it and inserts a fresh one.
        /// </summary>
        internal void CreateEntry<T>(T dataSingleTask)
        {
            if (dataSingleTask is SysReceivingTask) {
                var task = dataSingleTask as SysReceivingTask;
                var existingRow = LocalDatabaseSwitch.GetInstance(SQLite.DatabaseType.Sync).GetSysTransferTracking<SysTransferTracking>().FirstOrDefault(x =>
                  x.Dicrection == (int)TransferDirection.Receive && x.LinkedTaskEntryNo == task.EntryNo && x.ProcessID == task.ProcessID && x.SourceEntryNo == task.EntryNo);
                if (existingRow != null) {
                    if (existingRow.Status == (int)TransferState.ProcessingError && existingRow.ProcessErrorCounter > 5) {
                        LocalDatabaseSwitch.GetInstance(SQLite.DatabaseType.Sync).DeleteItem(existingRow);
                        CreateTransferFromReceivingTask(task);
                    }
                }
                else {
                    CreateTransferFromReceivingTask(task);
                }     
            }
            else if (dataSingleTask is SysSendingTask) {
                var task = dataSingleTask as SysSendingTask;
                var existingRow = LocalDatabaseSwitch.GetInstance(SQLite.DatabaseType.Sync).GetSysTransferTracking<SysTransferTracking>().FirstOrDefault(x =>
                    x.Dicrection == (int)TransferDirection.Send && x.LinkedTaskEntryNo == task.EntryNo && x.ProcessID == task.ProcessID && x.SourceEntryNo == task.EntryNo);
                if (existingRow != null) {
                    if (existingRow.Status == (int)TransferState.ProcessingError && existingRow.ProcessErrorCounter > 5) {
                        LocalDatabaseSwitch.GetInstance(SQLite.DatabaseType.Sync).DeleteItem(existingRow);
                        CreateTransferFromSendingTask(task);
                    }
                }
                else {
                    CreateTransferFromSendingTask(task);
                }               
            }

            // Send is queued before receive at the same priority. Same-priority items leave their
            // sub-queue in arrival order, so on this one worker the send pass runs first.
            TaskBackgroundSwitch.GetInstance(DatabaseType.Sync).SaveProcessInQueue(
                () => {
                    new HttpClientCommunicationManager().MainProcess((int)TransferDirection.Send);
                }, PqMsgPriority.High);
            TaskBackgroundSwitch.GetInstance(DatabaseType.Sync).SaveProcessInQueue(
                () => {
                    new HttpClientCommunicationManager().MainProcess((int)TransferDirection.Receive);
                }, PqMsgPriority.High);
        }
        /// <summary>
        /// A null or empty FileName is stored as an empty string. A SaveItem result of 0 throws, so
        /// CreateEntry stops before queuing the passes.
        /// </summary>
        private static void CreateTransferFromReceivingTask(SysReceivingTask task)
        {
            var newStt = new SysTransferTracking() {
                LinkedTaskEntryNo = task.EntryNo,
                ProcessID = task.ProcessID,
                FileName =  string.IsNullOrEmpty(task.FileName) ? "" : task.FileName,
                Dicrection = (int)TransferDirection.Receive,
                SourceEntryNo = task.EntryNo
            };
            if (LocalDatabaseSwitch.GetInstance(SQLite.DatabaseType.Sync).SaveItem(newStt) == 0) {
                throw new System.Exception("could not create SysTransferTracking Entry");
            }
        }
        /// <summary>
        /// Stores the task data compressed in Raw; unlike the receiving case, FileName is copied as
        /// is. A save result of 0 throws.
        /// </summary>
        private static void CreateTransferFromSendingTask(SysSendingTask task)
        {
            var newStt = new SysTransferTracking() {
                LinkedTaskEntryNo = task.EntryNo,
                Raw = ByteArrayHelper.CompressByteArrayToByteArray(task.Data),
                ProcessID = task.ProcessID,
                FileName = task.FileName,
                Dicrection = (int)TransferDirection.Send,
                SourceEntryNo = task.EntryNo
            };
            if (LocalDatabaseSwitch.GetInstance(SQLite.DatabaseType.Sync).SaveItem(newStt) == 0) {
                throw new System.Exception("could not create SysTransferTracking Entry");
            }
        }

     
    }
}
