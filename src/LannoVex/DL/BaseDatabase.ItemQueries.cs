/*
 * Wraps reads of the task, transfer-tracking and package tables of this SQLite connection behind
 * named filter methods. Most public methods pass a LINQ predicate to one of four private helpers
 * (Tasks, Transfers, Packages, PackageTransactions), or an SQL count to Scalar. Each helper takes
 * the shared Locker, runs the query inside it and returns an in-memory result, so callers
 * enumerate without holding the lock. The task and package helpers then sort by entry number,
 * while Transfers keeps SQLite's order. Some public names are aliases that forward to another
 * method with the same filter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using LannoVex.SQLite;
using LannoVex.internalTable;
using LannoVex.TaskManagement.Helper;

namespace LannoVex.DL
{
    /// <summary>
    /// Queries of the task, transfer and package tables. Each name spells its WHERE clause
    /// (e.g. _Type_lessStatus = Type == type AND Status &lt; status); rows come in EntryNo order.
    /// </summary>
    partial class BaseDatabase : SQLiteConnection
    {
        // ToList runs the query while the lock is held; the sort runs on the in-memory list.
        private IEnumerable<T> Tasks<T>(Expression<Func<T, bool>> where) where T : ITaskIBusinessEntity, new()
        {
            // Locker is the same object that the other helpers, GetMappingPerTechnicalName and
            // DeleteDirect take, so these operations on the connection run one at a time.
            lock (Locker)
            {
                // OrderBy is deferred, so the sort runs each time the result is enumerated, not
                // here. It is stable, so rows that share an EntryNo keep the order ToList read
                // them in: rows read as 7, 3, 7' enumerate as 3, 7, 7'.
                return Table<T>().Where(where).ToList().OrderBy(x => x.EntryNo);
            }
        }

        /// <summary>
        /// This is the same locked read as Tasks, but the list comes back unsorted, so transfer
        /// rows arrive in whatever order SQLite yields them and callers cannot rely on an EntryNo
        /// order.
        /// </summary>
        private List<T> Transfers<T>(Expression<Func<T, bool>> where) where T : ISysTransTIBusinessEntity, new()
        {
            lock (Locker)
            {
                return Table<T>().Where(where).ToList();
            }
        }

        /// <summary>
        /// The values in args bind to the ? placeholders by position, so their order must follow
        /// the SQL text. For example, "Type" = ? AND "Status" &lt; ? with (3, 5) counts type-3 rows
        /// below status 5.
        /// </summary>
        private int Scalar(string sql, params object[] args)
        {
            lock (Locker)
            {
                // ExecuteScalar<int> reads the first column of the first row. Each SQL passed in
                // here is a COUNT or IFNULL(MAX) without GROUP BY, so exactly one row comes back.
                return CreateCommand(sql, args).ExecuteScalar<int>();
            }
        }

        /// <summary>
        /// GetItemsTasks and GetTasks on the next line are the same query: the whole table of T
        /// sorted by EntryNo, empty when the table has no rows.
        /// </summary>
        public IEnumerable<T> GetItemsTasks<T>() where T : ITaskIBusinessEntity, new() => Tasks<T>(i => true);
        public IEnumerable<T> GetTasks<T>() where T : ITaskIBusinessEntity, new() => Tasks<T>(i => true);
        public IEnumerable<T> GetItemsTasksFor_Type<T>(int type) where T : ITaskIBusinessEntity, new() => Tasks<T>(i => i.Type == type);
        public IEnumerable<T> GetItemsTasksFor_Status<T>(int status) where T : ITaskIBusinessEntity, new() => Tasks<T>(i => i.Status == status);
        public IEnumerable<T> GetItemsTasksFor_SubType<T>(string subType) where T : ITaskIBusinessEntity, new() => Tasks<T>(i => i.SubType == subType);
        public IEnumerable<T> GetItemsTasksFor_EntryNo_Type<T>(int entryNo, int type) where T : ITaskIBusinessEntity, new() => Tasks<T>(i => i.EntryNo == entryNo && i.Type == type);
        /// <summary>
        /// Returns the rows, not a number. It takes (type, entryNo), the reverse order of
        /// GetItemsTasksFor_EntryNo_Type above, with the same filter, so callers must pass
        /// arguments in this order.
        /// </summary>
        public IEnumerable<T> GetItemsTasksCount_For_EntryNo_Type<T>(int type, int entryNo) where T : ITaskIBusinessEntity, new() => Tasks<T>(i => i.EntryNo == entryNo && i.Type == type);
        /// <summary>
        /// Matches strictly lower entry numbers of one type: with entryNo 10, rows 1 to 9 of that
        /// type match and row 10 does not.
        /// </summary>
        public IEnumerable<T> GetItemsTasksFor_lessEntryNo_Type<T>(int entryNo, int type) where T : ITaskIBusinessEntity, new() => Tasks<T>(i => i.EntryNo < entryNo && i.Type == type);
        public IEnumerable<T> GetItemsTasksFor_EntryNo_Type_GreaterStatus<T>(int entryNo, int type, int status) where T : ITaskIBusinessEntity, new() => Tasks<T>(i => i.EntryNo == entryNo && i.Type == type && i.Status > status);
        public IEnumerable<T> GetItemsTasksFor_EntryNo_Type_lessStatus<T>(int entryNo, int type, int status) where T : ITaskIBusinessEntity, new() => Tasks<T>(i => i.EntryNo == entryNo && i.Type == type && i.Status < status);
        public IEnumerable<T> GetItemsTasksFor_EntryNo_Type_ProcessID<T>(int entryNo, int type, string processId) where T : ITaskIBusinessEntity, new() => Tasks<T>(i => i.EntryNo == entryNo && i.Type == type && i.ProcessID == processId);
        public IEnumerable<T> GetItemsTasksFor_EntryNo_Type_SubType<T>(int entryNo, int type, string subType) where T : ITaskIBusinessEntity, new() => Tasks<T>(i => i.EntryNo == entryNo && i.Type == type && i.SubType == subType);
        public IEnumerable<T> GetItemsTasksFor_GreaterEntryNo_Type_SubType<T>(int entryNo, int type, string subType) where T : ITaskIBusinessEntity, new() => Tasks<T>(i => i.EntryNo > entryNo && i.Type == type && i.SubType == subType);
        public IEnumerable<T> GetItemsTasksFor_EntryNo_Type_LinkedTaskEntryNo_LinkedTaskType_SubType_ProcessID<T>(int entryNo, int type, int linkedTaskEntryNo, int linkedTaskType, string subType, string processId) where T : ITaskIBusinessEntity, new()
            => Tasks<T>(i => i.EntryNo == entryNo && i.Type == type && i.LinkedTaskEntryNo == linkedTaskEntryNo && i.LinkedTaskType == linkedTaskType && i.SubType == subType && i.ProcessID == processId);
        public IEnumerable<T> GetItemsTasksFor_Type_Status<T>(int type, int status) where T : ITaskIBusinessEntity, new() => Tasks<T>(i => i.Type == type && i.Status == status);
        /// <summary>
        /// Tasks already returns ascending order; OrderByDescending sorts the in-memory result
        /// again so the newest entry comes first. For example, entries 3, 7, 9 come back as 9, 7,
        /// 3.
        /// </summary>
        public IEnumerable<T> GetItemsTasksFor_Type_StatusDescending<T>(int type, int status) where T : ITaskIBusinessEntity, new() => Tasks<T>(i => i.Type == type && i.Status == status).OrderByDescending(x => x.EntryNo);
        /// <summary>
        /// lessStatus is strict and lessEqualStatus on the next line is not: with status 5, a task
        /// at status 5 is left out here and included there.
        /// </summary>
        public IEnumerable<T> GetItemsTasksFor_Type_lessStatus<T>(int type, int status) where T : ITaskIBusinessEntity, new() => Tasks<T>(i => i.Type == type && i.Status < status);
        public IEnumerable<T> GetItemsTasksFor_Type_lessEqualStatus<T>(int type, int status) where T : ITaskIBusinessEntity, new() => Tasks<T>(i => i.Type == type && i.Status <= status);
        public IEnumerable<T> GetItemsTasksFor_Type_lessEntryNo_lessStatus<T>(int type, int entryNo, int status) where T : ITaskIBusinessEntity, new() => Tasks<T>(i => i.Type == type && i.EntryNo < entryNo && i.Status < status);
        public IEnumerable<T> GetItemsTasksFor_lessStatus_SubType<T>(int status, string subType) where T : ITaskIBusinessEntity, new() => Tasks<T>(i => i.Status < status && i.SubType == subType);
        public IEnumerable<T> GetItemsTasksFor_lessEqualStatus_SubType<T>(int status, string subType) where T : ITaskIBusinessEntity, new() => Tasks<T>(i => i.Status <= status && i.SubType == subType);
        /// <summary>
        /// Matches any of three statuses within one type. Passing the same value twice just narrows
        /// the match to fewer distinct statuses.
        /// </summary>
        public IEnumerable<T> GetItemsTasksFor_StatusOrStatusOrStatus_Type<T>(int status1, int status2, int status3, int type) where T : ITaskIBusinessEntity, new() => Tasks<T>(i => (i.Status == status1 || i.Status == status2 || i.Status == status3) && i.Type == type);
        /// <summary>
        /// EntryGreaterEqual includes the given entry number itself, so entryNo 4 matches 4, 5, 6
        /// and so on.
        /// </summary>
        public IEnumerable<T> GetItemsTasksFor_Status_Type_EntryGreaterEqual_ProcessId<T>(int status, int type, int entryNo, string processId) where T : ITaskIBusinessEntity, new() => Tasks<T>(i => i.Status == status && i.Type == type && i.EntryNo >= entryNo && i.ProcessID == processId);
        public IEnumerable<T> GetItemsTasksFor_LinkedTaskEntryNo_LinkedTaskType<T>(int linkedTaskEntryNo, int linkedTaskType) where T : ITaskIBusinessEntity, new() => Tasks<T>(i => i.LinkedTaskEntryNo == linkedTaskEntryNo && i.LinkedTaskType == linkedTaskType);
        public IEnumerable<T> GetItemsTasksFor_LinkedTaskEntryNo_LinkedTaskType_SubType<T>(int linkedTaskEntryNo, int linkedTaskType, string subType) where T : ITaskIBusinessEntity, new() => Tasks<T>(i => i.LinkedTaskEntryNo == linkedTaskEntryNo && i.LinkedTaskType == linkedTaskType && i.SubType == subType);
        /// <summary>
        /// Only the name's field order differs: the parameters arrive as (linkedTaskEntryNo,
        /// linkedTaskType, subType) and are forwarded unchanged to the method above.
        /// </summary>
        public IEnumerable<T> GetItemsTasksFor_SubType_LinkedTaskEntryNo_LinkedTaskType<T>(int linkedTaskEntryNo, int linkedTaskType, string subType) where T : ITaskIBusinessEntity, new() => GetItemsTasksFor_LinkedTaskEntryNo_LinkedTaskType_SubType<T>(linkedTaskEntryNo, linkedTaskType, subType);
        public IEnumerable<T> GetItemsTasksFor_LinkedTaskEntryNo_LinkedTaskType_Type<T>(int linkedTaskEntryNo, int linkedTaskType, int type) where T : ITaskIBusinessEntity, new() => Tasks<T>(i => i.LinkedTaskEntryNo == linkedTaskEntryNo && i.LinkedTaskType == linkedTaskType && i.Type == type);
        public IEnumerable<T> GetItemsTasksFor_LinkedTaskEntryNo_LinkedTaskType_Type_SubType<T>(int linkedTaskEntryNo, int linkedTaskType, int type, string subType) where T : ITaskIBusinessEntity, new() => Tasks<T>(i => i.LinkedTaskEntryNo == linkedTaskEntryNo && i.LinkedTaskType == linkedTaskType && i.Type == type && i.SubType == subType);
        /// <summary>
        /// The whole matching set is loaded and sorted under the lock before Any tests it for at
        /// least one row.
        /// </summary>
        public bool HasItemsTasksFor_Type_SubType<T>(int type, string subType) where T : ITaskIBusinessEntity, new() => Tasks<T>(i => i.Type == type && i.SubType == subType).Any();

        // The order of the arguments is the callers' (TaskManager sends an ACK: 0, "ACK", linked type, linked entry, 1, 5).
        public int GetItemsSendingTaskCountFor_SubType_Type_LinkedTaskEntryNo_LinkedTaskType_Status_Or_Status<T>(int type, string subType, int linkedTaskType, int linkedTaskEntryNo, int status, int orStatus) where T : ITaskIBusinessEntity, new()
            => Tasks<T>(i => i.SubType == subType && i.Type == type && i.LinkedTaskEntryNo == linkedTaskEntryNo && i.LinkedTaskType == linkedTaskType && (i.Status == status || i.Status == orStatus)).Count();
        /// <summary>
        /// Returns the count of rows that GetItemsTasksPer_Type_SubType_Status_Parameters yields
        /// for the same four arguments, so that method's filter decides the result.
        /// </summary>
        public int GetItemsSendingTaskCountFor_Type_SubType_Status_Parameters<T>(int type, string subType, int status, string parameters) where T : ITaskIBusinessEntity, new() => GetItemsTasksPer_Type_SubType_Status_Parameters<T>(type, subType, status, parameters).Count();

        /// <summary>
        /// The SysSendingTask counts run in SQL instead of loading rows. Table and column names are
        /// quoted identifiers, and values are bound parameters.
        /// </summary>
        public int GetSysSendingTaskCountFor_Type(int type) => Scalar("SELECT COUNT(*) FROM \"SysSendingTask\" WHERE \"Type\" = ?", type);
        public int GetSysSendingTaskTasksCountFor_Type_lessStatus(int type, int status) => Scalar("SELECT COUNT(*) FROM \"SysSendingTask\" WHERE \"Type\" = ? AND \"Status\" < ?", type, status);
        /// <summary>
        /// A row whose SubType is NULL makes both &lt;&gt; tests NULL rather than true in SQL, so
        /// such rows are never counted here.
        /// </summary>
        public int GetSysSendingTaskTasksCountFor_Type_lessStatus_NotSubType_NotSubType(int type, int status, string subType1, string subType2)
            => Scalar("SELECT COUNT(*) FROM \"SysSendingTask\" WHERE \"Type\" = ? AND \"Status\" < ? AND \"SubType\" <> ? AND \"SubType\" <> ?", type, status, subType1, subType2);
        public int GetSysSendingTasksCountFor_SubType_Status(string subType, int status) => Scalar("SELECT COUNT(*) FROM \"SysSendingTask\" WHERE \"SubType\" = ? AND \"Status\" = ?", subType, status);
        // Open = not yet finished (status 5 = data received by the server).
        public int GetSysSendingSyncDataOpenEntryCount() => Scalar("SELECT COUNT(*) FROM \"SysSendingTask\" WHERE \"SubType\" = ? AND \"Status\" < ?", TaskHelperObjects.TaskSubType.SYNCDATA.ToString(), (int)TaskHelperObjects.TaskStatus.DataReceived);
        public int GetSysReceivingTaskReadyForProcessingCount() => Scalar("SELECT COUNT(*) FROM \"SysReceivingTask\" WHERE \"Status\" = ?", TaskState.ReadyToProcess);
        public int GetSysSendingTasksMaxEntryNoFor_Type(int type) => GetItemsSendingTasksPer_Type_MAX_EntryNo(type);
        /// <summary>
        /// MAX over no rows is NULL, which IFNULL turns into 0 so the int conversion gets a number.
        /// With entries 4 and 9 of the type the result is 9; with none it is 0.
        /// </summary>
        public int GetSysReceivingTaskMaxEntryNoForType(int type) => Scalar("SELECT IFNULL(MAX(EntryNo), 0) FROM \"SysReceivingTask\" WHERE \"Type\" = ?", type);
        /// <summary>
        /// Uses the same IFNULL pattern over the whole package table, so an empty table gives 0.
        /// </summary>
        public int GetSysPackageMaxEntryNo() => Scalar("SELECT IFNULL(MAX(EntryNo), 0) FROM \"SysPackage\"");

        /// <summary>
        /// Time the newest processed SYNCCOMP (end of a manual or automatic sync) was received; MinValue when there is none.
        /// </summary>
        public DateTime GetLastReceivedSyncCompDateTime()
            => Tasks<SysReceivingTask>(i => i.SubType == "SYNCCOMP" && i.Status == (int)TaskHelperObjects.TaskStatus.ProcessedOK).LastOrDefault()?.HeaderReceived ?? DateTime.MinValue;

        public IEnumerable<T> GetSysTransferTracking<T>() where T : ISysTransTIBusinessEntity, new() => Transfers<T>(i => true);
        public IEnumerable<T> GetSysTransferTrackingForLinkedTaskEntryNo_Direction<T>(int linkedTaskEntryNo, int direction) where T : ISysTransTIBusinessEntity, new() => Transfers<T>(i => i.LinkedTaskEntryNo == linkedTaskEntryNo && i.Dicrection == direction);
        public IEnumerable<T> GetSysTransferTrackingFor_Direction_FileNames<T>(int direction, string fileName) where T : ISysTransTIBusinessEntity, new() => Transfers<T>(i => i.Dicrection == direction && i.FileName == fileName);
        /// <summary>
        /// A row matches when either status fits. GetSysTransferTrackingFor_Status_orStatus on the
        /// next line forwards here with the same two values.
        /// </summary>
        public IEnumerable<T> GetSysTransferTrackingForStatusOrStatus<T>(int status1, int status2) where T : ISysTransTIBusinessEntity, new() => Transfers<T>(i => i.Status == status1 || i.Status == status2);
        public IEnumerable<T> GetSysTransferTrackingFor_Status_orStatus<T>(int status1, int status2) where T : ISysTransTIBusinessEntity, new() => GetSysTransferTrackingForStatusOrStatus<T>(status1, status2);
        // Transfers of one direction that have a file and are not finished yet.
        public IEnumerable<T> GetSysTransferTrackingForDirection_NotFileName_NotStatus<T>(int direction) where T : ISysTransTIBusinessEntity, new() => Transfers<T>(i => i.Dicrection == direction && i.FileName != "" && i.Status != TransferState.Success);
        public IEnumerable<T> GetSysTransferTrackingFor_Direction_notFileName_notStatus<T>(int direction) where T : ISysTransTIBusinessEntity, new() => GetSysTransferTrackingForDirection_NotFileName_NotStatus<T>(direction);

        private IEnumerable<T> Packages<T>(Expression<Func<T, bool>> where) where T : SPIBusinessEntityBase, new()
        {
            lock (Locker)
            {
                return Table<T>().Where(where).ToList().OrderBy(x => x.EntryNo);
            }
        }

        /// <summary>
        /// Package transactions sort by the lower-case entryNo member of SPTIBusinessEntityBase,
        /// not by the EntryNo used by the other helpers.
        /// </summary>
        private IEnumerable<T> PackageTransactions<T>(Expression<Func<T, bool>> where) where T : SPTIBusinessEntityBase, new()
        {
            lock (Locker)
            {
                return Table<T>().Where(where).ToList().OrderBy(x => x.entryNo);
            }
        }

        public IEnumerable<T> GetSysPackage<T>() where T : SPIBusinessEntityBase, new() => Packages<T>(i => true);
        /// <summary>
        /// GetSysPackageFor_EntryNo and GetSysPackagePerEntryNo on the next line run the same
        /// filter. Each gives an empty sequence when no package has that entry number.
        /// </summary>
        public IEnumerable<T> GetSysPackageFor_EntryNo<T>(int entryNo) where T : SPIBusinessEntityBase, new() => Packages<T>(i => i.EntryNo == entryNo);
        public IEnumerable<T> GetSysPackagePerEntryNo<T>(int entryNo) where T : SPIBusinessEntityBase, new() => Packages<T>(i => i.EntryNo == entryNo);
        public IEnumerable<T> GetSysPackagePerStatus<T>(int status) where T : SPIBusinessEntityBase, new() => Packages<T>(i => i.Status == status);
        public IEnumerable<T> GetSysPackageTransactions<T>() where T : SPTIBusinessEntityBase, new() => PackageTransactions<T>(i => true);
        public IEnumerable<T> GetSysPackageTransactionsPerLinkedEntryNo<T>(int linkedEntryNo) where T : SPTIBusinessEntityBase, new() => PackageTransactions<T>(i => i.linkedEntryNo == linkedEntryNo);
        /// <summary>
        /// Counts in memory after loading and sorting every linked transaction, unlike the SQL
        /// COUNT(*) queries above.
        /// </summary>
        public int GetSysPackageTransactionsCountPerLinkedEntryNo<T>(int linkedEntryNo) where T : SPTIBusinessEntityBase, new() => PackageTransactions<T>(i => i.linkedEntryNo == linkedEntryNo).Count();
        public IEnumerable<T> GetSysPackageTransactionsFor_LinkedDataTaskEntryNo<T>(int linkedDataTaskEntryNo) where T : SPTIBusinessEntityBase, new() => PackageTransactions<T>(i => i.LinkedDataTaskEntryNo == linkedDataTaskEntryNo);

        /// <summary>
        /// True when GetMapping (and so GetTableConstructor) finds a runtime mapping under this name.
        /// </summary>
        public bool CheckTableExistInMapping(string tableName) => GetMapping(tableName) != null;

        /// <summary>
        /// Searches the connection's TableMappings by Name under the lock. The first match wins if
        /// several share a name, and null comes back when none matches.
        /// </summary>
        public TableMapping GetMappingPerTechnicalName(string technicalName)
        {
            lock (Locker)
            {
                return TableMappings.FirstOrDefault(x => x.Name == technicalName);
            }
        }

        /// <summary>
        /// Deletes the row given by its column values straight from the table (no trace, no package).
        /// </summary>
        public int DeleteDirect(ref Dictionary<string, object> row, ref TableMapping mapping)
        {
            // Holding Locker serialises the delete with the reads above. row and mapping are
            // passed by ref straight into Delete, whose int result is returned unchanged.
            lock (Locker)
            {
                return Delete(ref row, ref mapping);
            }
        }
    }
}
