/*
 * Task and maintenance queries against the SQLite connection, with nearly every member serialized
 * on the shared Locker. Generic task queries filter rows through Table<T>(), materialize them with
 * ToList() while the lock is held, then sort by EntryNo. Scalar queries use raw SQL wrapped in
 * IFNULL so that no matching rows yields 0. Schema helpers look up tables and indexes by LIKE
 * pattern in sqlite_master and drop them by name. Write helpers wrap Insert, Update and Delete,
 * and UpdateItem stamps DBVersion on several system types first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LannoVex.SQLite;
using LannoVex.internalTable;

namespace LannoVex.DL
{
    partial class BaseDatabase : SQLiteConnection
    {

        /// <summary>
        /// Returns tasks of Type 0 whose Parameters equal the device-deleted marker and whose
        /// SubType is "ERROR". ToList() runs the query inside the lock, and OrderBy then sorts that
        /// list by EntryNo after the lock is released.
        /// </summary>
        public IEnumerable<T> GetItemsTasksFor_DeviceDeleted<T>() where T : ITaskIBusinessEntity, new()
        {
            lock (Locker)
            {
                return Table<T>().Where(i => (((ITaskIBusinessEntity)i).Type == 0) && (((ITaskIBusinessEntity)i).Parameters == "#DEVICEDELETED#")
                    && (((ITaskIBusinessEntity)i).SubType == "ERROR")).ToList().OrderBy(x => x.EntryNo);
            }
        }

        /// <summary>
        /// Applies four filters together. Example: lessStatus 3 and notStatus 1 keep tasks with
        /// status 0 or 2 (and any negative status), provided EntryNo is at most lessEqualEntryNo
        /// and Type matches.
        /// </summary>
        public IEnumerable<T> GetItemsTasksFor_Type_less_equal_EntryNo_lessStatus_AndNotStatus<T>(int type, int lessEqualEntryNo, int lessStatus, int notStatus) where T : ITaskIBusinessEntity, new()
        {
            lock (Locker)
            {
                return Table<T>().Where(i => (((ITaskIBusinessEntity)i).EntryNo <= lessEqualEntryNo) && (((ITaskIBusinessEntity)i).Type == type)
                    && (((ITaskIBusinessEntity)i).Status < lessStatus) && (((ITaskIBusinessEntity)i).Status != notStatus)).ToList().OrderBy(x => x.EntryNo);
            }
        }


        /// <summary>
        /// Matches Type and ProcessID exactly, then returns the tasks sorted by EntryNo.
        /// </summary>
        public IEnumerable<T> GetItemsTasksPer_Type_ProcessID<T>(int type, string processId) where T : ITaskIBusinessEntity, new()
        {
            lock (Locker)
            {
                return Table<T>().Where(i => (((ITaskIBusinessEntity)i).Type == type) && (((ITaskIBusinessEntity)i).ProcessID == processId)).ToList().OrderBy(x => x.EntryNo);
            }
        }
        /// <summary>
        /// SUM over no rows gives NULL, so IFNULL turns an empty result into 0. Only rows with
        /// EntryNo strictly greater than entryNo are counted.
        /// </summary>
        public int GetSysSendingTasksGreaterThanEntryNoBuildSum(int entryNo)
        {
            lock (Locker)
            {
                return CreateCommand("SELECT  IFNULL(SUM(DataLength), 0) FROM \"SysSendingTask\" WHERE \"EntryNo\" > ?", entryNo).ExecuteScalar<int>();
            }
        }

        /// <summary>
        /// Every one of the four columns must match exactly. Parameters is compared as a whole
        /// string, not as a pattern.
        /// </summary>
        public IEnumerable<T> GetItemsTasksPer_Type_SubType_Status_Parameters<T>(int type, string subType, int status, string parameters) where T : ITaskIBusinessEntity, new()
        {
            lock (Locker)
            {
                return Table<T>().Where(i => (((ITaskIBusinessEntity)i).Type == type) && (((ITaskIBusinessEntity)i).SubType == subType)
                    && (((ITaskIBusinessEntity)i).Status == status) && (((ITaskIBusinessEntity)i).Parameters == parameters)).ToList().OrderBy(x => x.EntryNo);
            }
        }

        /// <summary>
        /// Returns the highest EntryNo among sending tasks of this type whose SubType is any of the
        /// three given values, or 0 if there are none.
        /// </summary>
        public int GetItemsSendingTasksPer_Type_SubType_MAX_ExtryNo(int type, string subTypeInitReq, string subTypeResetReq, string subTypeSyncReq)
        {
            lock (Locker)
            {
                return CreateCommand("SELECT  IFNULL(MAX(EntryNo), 0) FROM \"SysSendingTask\" WHERE \"Type\" = ? AND (\"SubType\" = ? OR \"SubType\" = ? OR \"SubType\" = ?)",
                    type, subTypeInitReq, subTypeResetReq, subTypeSyncReq).ExecuteScalar<int>();
            }
        }
        /// <summary>
        /// Returns the highest sending-task EntryNo for the type, or 0 when no rows match.
        /// </summary>
        public int GetItemsSendingTasksPer_Type_MAX_EntryNo(int type)
        {
            lock (Locker)
            {
                return CreateCommand("SELECT  IFNULL(MAX(EntryNo), 0) FROM \"SysSendingTask\" WHERE \"Type\" = ?", type).ExecuteScalar<int>();
            }
        }
        /// <summary>
        /// Only receiving tasks whose Status is at or above the given value count toward the
        /// maximum. The result is 0 when none qualify.
        /// </summary>
        public int GetItemsReceivingTasksPer_Type_GreaterEqualStatus_MAX_EntryNo(int type, int status)
        {
            lock (Locker)
            {
                return CreateCommand("SELECT  IFNULL(MAX(EntryNo), 0) FROM \"SysReceivingTask\" WHERE \"Type\" = ? AND \"Status\" >= ?",
                    type, status).ExecuteScalar<int>();
            }
        }

        /// <summary>
        /// Returns every row as a list, with no filter and no ordering.
        /// </summary>
        public IEnumerable<T> GetTasksBackupSendingTaskData<T>() where T : IBackupSendingTaskDataEntity, new()
        {
            lock (Locker)
            {
                return Table<T>().Select(i => i).ToList();
            }
        }

        /// <summary>
        /// The comparison is strict, so rows registered exactly at registeredAt are left out.
        /// </summary>
        public IEnumerable<T> GetTasksBackupSendingTaskDataExceptRegisteredAt<T>(long registeredAt) where T : IBackupSendingTaskDataEntity, new()
        {
            lock (Locker)
            {
                return Table<T>().Where(i => (((IBackupSendingTaskDataEntity)i).RegisteredAt < registeredAt)).ToList();
            }
        }
        

        /// <summary>
        /// The name is put in square brackets and each ']' is doubled, so it stays one identifier.
        /// For example, "a]b" becomes [a]]b]. Returns the value from Execute.
        /// </summary>
        internal int DropDbObject(bool isIndex, string objectName)
        {
            lock (Locker)
            {
                return Execute("DROP " + (isIndex ? "INDEX" : "TABLE") + " [" + objectName?.Replace("]", "]]") + "];");
            }
        }

        /// <summary>
        /// The leading '%' matches any table name that ends with technicalTableName. The
        /// per-company form needs a '$' right before it, so "Item" matches "X$Item". SQLite LIKE
        /// ignores ASCII case, and a '_' in the name matches any single character.
        /// </summary>
        internal IEnumerable<string> GetAllTechnicalTableNames(string technicalTableName, bool isDataPerCompany = false)
        {
            lock (Locker)
            {
                return isDataPerCompany
                        ? GetAllTechnicalTablesNames("SELECT tbl_name FROM sqlite_master WHERE type='table' and tbl_name Like ?", " tbl_name", "%$" + technicalTableName)
                        : GetAllTechnicalTablesNames("SELECT tbl_name FROM sqlite_master WHERE type='table' and tbl_name Like ?", " tbl_name", "%" + technicalTableName)
                    ;
            }
        }


        /// <summary>
        /// The pattern has '%' on both sides, so index names containing the name anywhere match.
        /// "sql IS NOT NULL" leaves out indexes that SQLite creates itself, which have no SQL text.
        /// </summary>
        internal IEnumerable<string> GetAllTechnicalIndizesNames(string technicalTableName, bool isDataPerCompany = false)
        {
            lock (Locker)
            {
                return isDataPerCompany
                       ? GetAllTechnicalTablesNames("SELECT name FROM sqlite_master WHERE type='index' AND name Like ? AND sql IS NOT NULL", " name", "%$" + technicalTableName + "%")
                       : GetAllTechnicalTablesNames("SELECT name FROM sqlite_master WHERE type='index' AND name Like ? AND sql IS NOT NULL", " name", "%" + technicalTableName + "%")
                   ;
            }
        }

        /// <summary>
        /// Passes the call on to DeleteTableFromInternalCatalog without taking Locker.
        /// </summary>
        internal void DeleteTableFromMemory(string orgName)
        {
            DeleteTableFromInternalCatalog(orgName);
        }


        /// <summary>
        /// Adds up the per-item Insert results while holding the lock once. SaveItem takes the same
        /// lock again, which works because a C# lock can be re-entered by the same thread.
        /// </summary>
        public int SaveItems<T>(IEnumerable<T> items)
        {
            var x = 0;
            lock (Locker)
            {
                foreach (var item in items)
                {
                    x += SaveItem(item);
                }
            }
            return x;
        }

        /// <summary>
        /// T has no constraint, so each cast goes through object. Only the eight listed types get
        /// DBVersion set to the current user database version before Update; any other type is
        /// updated unchanged. SaveItem does not stamp DBVersion.
        /// </summary>
        public int UpdateItem<T>(T item)
        {
            lock (Locker)
            {
                if (item is SysUserSetup)
                {
                    ((SysUserSetup) (object) item).DBVersion = UpgradeDb.CurrentUserDbVersion;
                }

                if (item is SysObject)
                {
                    ((SysObject) (object) item).DBVersion = UpgradeDb.CurrentUserDbVersion;
                }

                if (item is SysSendingTask)
                {
                    ((SysSendingTask) (object) item).DBVersion = UpgradeDb.CurrentUserDbVersion;
                }

                if (item is SysReceivingTask)
                {
                    ((SysReceivingTask) (object) item).DBVersion = UpgradeDb.CurrentUserDbVersion;
                }

                if (item is SysPackage)
                {
                    ((SysPackage) (object) item).DBVersion = UpgradeDb.CurrentUserDbVersion;
                }

                if (item is SysPackageTransactions)
                {
                    ((SysPackageTransactions) (object) item).DBVersion = UpgradeDb.CurrentUserDbVersion;
                }

                if (item is SysTransferTracking)
                {
                    ((SysTransferTracking) (object) item).DBVersion = UpgradeDb.CurrentUserDbVersion;
                }

                if (item is SysReceivingErrorTaskMirror)
                {
                    ((SysReceivingErrorTaskMirror) (object) item).DBVersion = UpgradeDb.CurrentUserDbVersion;
                }

                return Update(item);
            }
        }

        /// <summary>
        /// When checking is on, a count from SimpleBulkUpdates that differs from expectationUpdates
        /// throws, and otherwise expectationUpdates is returned. When checking is off, the actual
        /// count is returned.
        /// </summary>
        public int SimpleBulkUpdate(Type tbl, int expectationUpdates, List<BulkUpdateObjValues> objVal, bool checkUpdateResultCount = true)
        {
            lock (Locker)
            {
                if (checkUpdateResultCount)
                {
                    if (expectationUpdates != SimpleBulkUpdates(tbl, ref objVal))
                    {
                        throw new Exception("SimpleBulkUpdate expectation Updates not equal to SQLite Updates");
                    }
                }
                else
                {
                    return SimpleBulkUpdates(tbl, ref objVal);
                }

                return expectationUpdates;
            }
        }

        /// <summary>
        /// Returns the value from Insert, taken under the lock.
        /// </summary>
        public int SaveItem<T>(T item)
        {
            lock (Locker)
            {
                return Insert(item);
            }
        }

        public int DeleteItem<T>(T item)
        {
            lock (Locker)
            {
                return Delete(item);
            }
        }

        /// <summary>
        /// Sum() runs right away, so every Delete runs inside the lock, and the per-item counts are
        /// added up.
        /// </summary>
        public int DeleteItems<T>(IEnumerable<T> items)
        {
            lock (Locker)
            {
                return items.Sum(item => Delete(item));
            }
        }
    }
}
