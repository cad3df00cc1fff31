/*
 * Subclasses the SQLite connection so that building an instance opens either the main or the sync
 * database file, creates that file's tables, sending-task trigger and extra indices, and then
 * offers helpers for queries, counts, trace tables and generic row edits. The central flow is
 * TransferIntoSyncDb. Under both database lockers and both transactions it copies every sending
 * task from this store into the sync store. It checks the copies first by a row count and then by
 * OrgEntryRowId, deletes the originals and finally reconciles backup file data. Trace support
 * pairs a clone table named by BuildCloneName with an AFTER DELETE or AFTER UPDATE trigger that
 * copies OLD rows into it. Most members take the instance Locker, so callers on different threads
 * are serialized on this one connection.
 */
using LannoVex.FileManager;
using LannoVex.internalTable;
using LannoVex.SQLite;
using LannoVex.THC;
using System;
using System.Collections.Generic;
using System.Linq;
using Debugger = LannoVex.Debugger;

namespace LannoVex.DL
{
  internal partial class BaseDatabase : SQLiteConnection
  {
    /// <summary>
    /// Main selects the main database file path; any other DatabaseType value selects the sync file
    /// path.
    /// </summary>
    internal BaseDatabase(DatabaseType dbType) : base(dbType == DatabaseType.Main ? SQLite.DatabasePathBuilding.MainDatabaseFilePathComplete : SQLite.DatabasePathBuilding.SyncDatabaseFilePathComplete, true)
    {
      if (dbType == DatabaseType.Main)
      {
        // Only the main store gets the Sys* setup, object, package, error-mirror and backup
        // tables; both stores get the three transfer tables.
        CreateTable<SysUserSetup>();
        CreateTable<SysObject>();
        CreateTable<SysPackage>();
        CreateTable<SysPackageTransactions>();
        CreateTable<SysReceivingErrorTaskMirror>();
        CreateTable<SysBackupSendingTaskData>();
        InitCommonTransferTables();
        // Both trigger names are dropped before the definition runs again. The check that follows
        // confirms the definition produced TR_SendingTask_EntryNo; otherwise construction throws
        // and no instance is returned.
        DropTrigger("SendingTask_EntryNo");
        DropTrigger("TR_SendingTask_EntryNo");
        ExecuteNonQuery(SysSendingTaskTriggerDefinition.DbTableTrigger);
        if (!CheckTriggerExists("TR_SendingTask_EntryNo"))
        {
          throw (new Exception("could not find Trigger on table SysSendingTask"));
        }

      }
      else
      {
        // The sync store gets only the common transfer tables and the sending-task trigger
        // definition, checked the same way.
        InitCommonTransferTables();
        ExecuteNonQuery(SysSendingTaskTriggerDefinition.DbTableTrigger);
        if (!CheckTriggerExists("TR_SendingTask_EntryNo"))
        {
          throw (new Exception("could not find Trigger on table SysSendingTask"));
        }
      }
      // create additional indices in the current db
      foreach (var index in SysSendingReceivingTaskIndicesCollection.AdditionalIndices)
      {
        // These index statements run on every construction and for both database types.
        ExecuteNonQuery(index);
      }
    }

    /// <summary>
    /// create main and sync database tables
    /// </summary>
    public void InitCommonTransferTables()
    {
      CreateTable<SysSendingTask>();
      CreateTable<SysReceivingTask>();
      CreateTable<SysTransferTracking>();
    }

    /// <summary>
    /// compares the info in the sync db for sending with the main db and copies back and deletes sending tasks in the main task
    /// </summary>
    /// <param name="withNewSendObj"></param>
    public void TransferIntoSyncDb(SysSendingTask withNewSendObj = null)
    {
      // If sync processing cannot be activated, an optional new task is still saved, but directly
      // into this store, and nothing is transferred. SaveItem must report exactly one row or the
      // call throws.
      if (!UpgradeDb.CanActivateProcessingWithSynchronisationDb)
      {
        Debugger.WriteLine("TransferIntoSyncDB is not executed");
        if (withNewSendObj != null)
        {
          if (SaveItem(withNewSendObj) != 1)
          {
            throw (new System.Exception("could not save new Sending task"));
          }
        }
        return;
      }

      // The lockers are always taken in the order main, then sync. Code elsewhere that takes them
      // in the opposite order could deadlock against this method.
      lock (MainDatabase.DbLocker)
      {
        BaseDatabase baseDatabase = LocalDatabaseSwitch.GetInstance(DatabaseType.Sync);

        lock (SyncDatabase.DbLocker)
        {
          // Records whether each connection was already in a transaction. The method then begins,
          // commits or rolls back only the transactions it opened itself and leaves an outer
          // caller's transaction to that caller.
          bool wasInMainTransaction = IsInTransaction;
          bool wasInSyncTransaction = baseDatabase.IsInTransaction;

          try
          {
            if (!wasInMainTransaction)
            {
              TransactionBegin();
            }
            if (!wasInSyncTransaction)
            {
              baseDatabase.TransactionBegin();
            }
            if (withNewSendObj != null)
            {
              // Saving the new task inside the transaction means it is read back by GetTasks below
              // and moved to the sync store in this same pass.
              if (SaveItem(withNewSendObj) != 1)
              {
                throw (new System.Exception("could not save new Sending task"));
              }
            }
            List<SysSendingTask> allSysSendingTasks = GetTasks<SysSendingTask>().ToList();
            if (allSysSendingTasks.Any() == true)
            {
              // The counter starts at the number of source tasks, and each sync SaveItem subtracts
              // the rows it wrote. With 3 tasks each saving 1 row the counter ends at 0; one save
              // returning 0 leaves 1, which throws and rolls back.
              int transferRowCheck = allSysSendingTasks.Count();
              List<SysSendingTask> newSevTask = new();
              foreach (var sysSendingTask in allSysSendingTasks)
              {
                var parameters2 = sysSendingTask.Parameters2;
                // For group tasks Parameters2 is rebuilt from the sync store's max EntryNo for the
                // Transfer type. That value is queried again per task, so it already reflects
                // copies saved earlier in this loop. A task with neither a GroupTaskId nor a
                // numeric Parameters2 keeps its value unchanged.
                if (sysSendingTask.SubType == LannoVex.TaskManagement.Helper.TaskHelperObjects.TaskSubType.GROUPTASK.ToString())
                {
                  var maxEntryNoSysTaskTable = baseDatabase.GetSysSendingTasksMaxEntryNoFor_Type((int)LannoVex.TaskManagement.Helper.TaskHelperObjects.DocumentReceivingProcessStyle.Transfer);

                  if (!string.IsNullOrEmpty(sysSendingTask.GroupTaskId))
                  {
                    var countExistingGroupTaskEntries = allSysSendingTasks.Count(x => x.GroupTaskId == sysSendingTask.GroupTaskId);
                    // The offset is the number of source tasks sharing this GroupTaskId. For
                    // example, a max of 40 and a group of 3 tasks gives "43".
                    parameters2 = (maxEntryNoSysTaskTable + countExistingGroupTaskEntries).ToString();
                  }
                  else if (int.TryParse(parameters2, out int parent))
                  {
                    // The offset counts source tasks whose EntryNo lies between this task's
                    // EntryNo and the parsed parent, inclusive. For example, EntryNo 10, parent 12
                    // and tasks 10, 11, 12 give 3, so a max of 40 becomes "43".
                    var countExistingGroupTaskEntries = allSysSendingTasks.Count(x => x.EntryNo >= sysSendingTask.EntryNo && x.EntryNo <= parent);
                    parameters2 = (maxEntryNoSysTaskTable + countExistingGroupTaskEntries).ToString();
                  }
                }
                if (sysSendingTask.OrgEntryRowId == 0)
                {
                  // OrgEntryRowId is the key later used to find each copy in the sync store, so a
                  // zero value is replaced. The new value is the hash of two concatenated GUID
                  // strings; this only changes the in-memory source object.
                  sysSendingTask.OrgEntryRowId = string.Format("{0:n}{1:n}", Guid.NewGuid(), Guid.NewGuid()).GetHashCode();
                }

                // EntryNo is reset to 0 instead of copied, so the source number is not carried
                // across. A Status of 0 becomes 1, and every other field is copied as is.
                var newSendingTask = new SysSendingTask
                {
                  EntryNo = 0,
                  OrgEntryRowId = sysSendingTask.OrgEntryRowId,
                  Type = sysSendingTask.Type,
                  SubType = sysSendingTask.SubType,
                  Status = sysSendingTask.Status == 0 ? 1 : sysSendingTask.Status,
                  ProcessID = sysSendingTask.ProcessID,
                  LinkedTaskType = sysSendingTask.LinkedTaskType,
                  LinkedTaskEntryNo = sysSendingTask.LinkedTaskEntryNo,
                  HeaderReceived = sysSendingTask.HeaderReceived,
                  DataOnBrarariaServer = sysSendingTask.DataOnBrarariaServer,
                  DataReceived = sysSendingTask.DataReceived,
                  Processed = sysSendingTask.Processed,
                  ResendAfter = sysSendingTask.ResendAfter,
                  ResendCount = sysSendingTask.ResendCount,
                  ExceptionMessage = sysSendingTask.ExceptionMessage,
                  ExceptionDT = sysSendingTask.ExceptionDT,
                  Data = sysSendingTask.Data,
                  DataLength = sysSendingTask.DataLength,
                  Description1 = sysSendingTask.Description1,
                  Description2 = sysSendingTask.Description2,
                  FileName = sysSendingTask.FileName,
                  Channel = sysSendingTask.Channel,
                  Parameters = sysSendingTask.Parameters,
                  Parameters2 = parameters2,
                  Parameters3 = sysSendingTask.Parameters3,
                  Company = sysSendingTask.Company,
                  DBVersion = sysSendingTask.DBVersion,
                  GroupTaskId = sysSendingTask.GroupTaskId
                };
                newSevTask.Add(newSendingTask);
                transferRowCheck -= baseDatabase.SaveItem(newSendingTask);
              }
              // Any throw here reaches the catch below, which rolls back both transactions if this
              // method opened them.
              if (transferRowCheck != 0)
              {
                throw (new System.Exception("Transferred row check is not equal to source sending task count"));
              }
              // This second check rereads the sync store. Every copy must have a row there with
              // the same OrgEntryRowId; otherwise the missing rows are logged field by field and
              // the method throws.
              var allSysSendingTasksSyncDb = baseDatabase.GetTasks<SysSendingTask>().ToList();
              var diffSysSendingTasks = newSevTask.Where(sysSendingTask => !allSysSendingTasksSyncDb.Exists(x => x.OrgEntryRowId == sysSendingTask.OrgEntryRowId)).ToList();
              if (diffSysSendingTasks.Any() == true)
              {
                foreach (var entry in diffSysSendingTasks)
                {
                  Debugger.WriteLine(string.Format("Database->TransferIntoSyncDb, Row not found in SyncDb EntryNo:{0}, Type:{1}, SubType:{2}, Description1:{3}, Description2:{4}, OrgEntryRowId:{5}", entry.EntryNo, entry.Type, entry.SubType, entry.Description1, entry.Description2, entry.OrgEntryRowId));
                }
                throw (new System.Exception("Transferred row check is not equal to source sending task count"));
              }

              newSevTask.Clear();
              // The originals are deleted only after both checks pass, and inside the same
              // transaction, so a failure leaves them in place.
              DeleteItems<SysSendingTask>(allSysSendingTasks);
              // Backup file data is reconciled on this connection with no tick filter, within the
              // still-open transaction.
              CheckExistingFileContent();
            }

            if (!wasInMainTransaction)
            {
              TransactionEnd(false);
            }
            if (!wasInSyncTransaction)
            {
              baseDatabase.TransactionEnd(false);
            }
          }
          catch (System.Exception ex)
          {
            // Only transactions opened by this call are rolled back; a caller's outer transaction
            // is left open for the caller to handle.
            if (!wasInMainTransaction)
            {
              TransactionRollback();
            }
            if (!wasInSyncTransaction)
            {
              baseDatabase.TransactionRollback();
            }
            Debugger.WriteLine("MainDatabase->TransferIntoSyncDB, exception:{0}, stack:{1}", ex.Message, ex.StackTrace);
            // The exception is logged and rethrown, also when the main store was already in a
            // transaction.
            throw;
          }
        }
      }
    }

    public void CreateSendingDataBackupEntryInSycDb(string fileName, byte[] data)
    {
      // RegisteredAt stores the current UTC time as ticks; CheckExistingFileContent compares the
      // stored bytes with the file and uses this value in its filtered query.
      SaveItem(new SysBackupSendingTaskData
      {
        Data = data,
        FileName = fileName,
        RegisteredAt = DateTime.UtcNow.Ticks
      });
    }
    /// <summary>
    /// Each backup row's bytes are compared with the file through FileManagement.CheckFileContent.
    /// A match deletes the row; a mismatch keeps it and refreshes RegisteredAt to now.
    /// </summary>
    public void CheckExistingFileContent(bool withCompareTicks = false)
    {
      List<SysBackupSendingTaskData> allSysSendingTaskData;
      if (withCompareTicks == false)
      {
        allSysSendingTaskData = GetTasksBackupSendingTaskData<SysBackupSendingTaskData>().ToList();
      }
      else
      {
        // With withCompareTicks, the ticks of now minus 15 seconds are passed to a query that
        // filters on RegisteredAt. For example, at 12:00:30 UTC the cutoff is 12:00:15.
        DateTime dtCompare = DateTime.UtcNow;
        dtCompare = dtCompare.AddSeconds(-15);
        allSysSendingTaskData = GetTasksBackupSendingTaskDataExceptRegisteredAt<SysBackupSendingTaskData>(dtCompare.Ticks).ToList();
      }
      if (allSysSendingTaskData.Any() == true)
      {
        foreach (var sysSendingTaskData in allSysSendingTaskData)
        {
          var isEqual = FileManagement.CheckFileContent(sysSendingTaskData.FileName, sysSendingTaskData.Data);
          if (isEqual == true)
          {
            DeleteItem(sysSendingTaskData);
          }
          else
          {
            // The refreshed time is the one the tick-filtered query compares against on later
            // calls.
            sysSendingTaskData.RegisteredAt = DateTime.UtcNow.Ticks;
            UpdateItem(sysSendingTaskData);
          }
        }
      }

    }

    // Remote DB transfer

    /// <summary>
    /// Initialising all remote link and modify tables
    /// </summary>
    /// <param name="isLocalInit">if true then it's called internally if false then it's called remotely</param>
    public void InitRemoteTablesFromObjectTable(bool isLocalInit = true)
    {
      // Delegates to CreateTables; isLocalInit is passed through unchanged.
      CreateTables(isLocalInit);
    }

    internal void CreateTables(bool isLocalInit = true)
    {
      // A new TableHelperCls is built on each call and does the table creation.
      TableHelperCls tableHelperCls = new();
      tableHelperCls.CreateTables(isLocalInit);
    }
    /// <summary>
    /// parameter[0] is either a table name or a TableMapping and picks the table. The whole array
    /// is then passed by reference to GetRecord, which may change it.
    /// </summary>
    public Dictionary<int, DataRow> GetItems(ref object[] parameter)
    {
      lock (Locker)
      {
        if (parameter[0] is string)
        {
          return Table((string)parameter[0]).GetRecord(ref parameter);
        }
        else
        {
          return Table((TableMapping)parameter[0]).GetRecord(ref parameter);
        }
      }
    }

    /// <summary>
    /// Returns a blob value from an select sql query statement
    /// </summary>
    /// <param name="statement">select sql query statement like SELECT BlobColumnValue FROM table WHERE IntColumn=5894</param>
    /// <param name="parameter">can be null</param>
    /// <returns>blob byte array</returns>
    public byte[] GetBlobValue(ref string statement, ref object[] parameter)
    {
      lock (Locker)
      {
        // The statement runs with the given parameters, and the first column of the first row is
        // returned as a byte array.
        return CreateCommand(statement, parameter).ExecuteScalar<byte[]>();
      }
    }

    public string GetSQLiteVersion()
    {
      lock (Locker)
      {
        return CreateCommand("SELECT sqlite_version() AS 'SQLite Version';").ExecuteScalar<string>();
      }
    }

    public string GetRowIdColumnName(TableMapping map)
    {
      lock (Locker)
      {
        // The table name is inserted into the SQL text inside double quotes, not bound as a
        // parameter.
        return CreateCommand("select rowid from \"" + map.Name + "\"").ExecuteGetRowIdColumnName();
      }
    }

    public int GetTableRowCount(object[] args)
    {
      lock (Locker)
      {
        // With one argument the whole table is counted. Otherwise args[1] is SQL text appended
        // after the table name and args[2] is a List<object> of parameters. For example, {map,
        // "where Type = ?", [5]} gives select count(*) from "Name" where Type = ?.
        if (args.Length == 1)
        {
          return CreateCommand("select count (*) from \"" + ((TableMapping)args[0]).Name + "\"").ExecuteScalar<int>();
        }
        else
        {
          List<object> list = (List<object>)args[2];
          return CreateCommand(string.Format("select count(*) from \"{0}\" {1}", ((TableMapping)args[0]).Name, args[1]), list.ToArray()).ExecuteScalar<int>();
        }
      }
    }

    public long GetLastInsertTableRowId()
    {
      lock (Locker)
      {
        return CreateCommand("select last_insert_rowid()").ExecuteScalar<long>();
      }
    }

    public bool CheckTableHasRows(object[] args)
    {
      lock (Locker)
      {
        // The one-argument form reads the rowid of the first row, and the filtered form counts
        // matching rows. In both cases the result is true exactly when the scalar equals 0.
        if (args.Length == 1)
        {
          return CreateCommand("SELECT rowid FROM \"" + ((TableMapping)args[0]).Name + "\" limit 0,1;").ExecuteScalar<int>() == 0;
        }
        else
        {
          List<object> list = (List<object>)args[2];
          return CreateCommand(string.Format("SELECT count(*) FROM \"{0}\" {1}  limit 0,1;", ((TableMapping)args[0]).Name, args[1]), list.ToArray()).ExecuteScalar<int>() == 0;
        }
      }
    }

    public int CheckTableExist(string tableName)
    {
      lock (Locker)
      {
        // Table and index names are unique in sqlite_master, so this and CheckIndexExist return 1
        // when present and 0 otherwise; names are bound as parameters.
        return CreateCommand("select count(*) from sqlite_master WHERE type='table' AND name = ?", new object[] { tableName }).ExecuteScalar<int>();
      }
    }

    public int CheckIndexExist(string tableName, string indexName)
    {
      lock (Locker)
      {
        return CreateCommand("select count(*) from sqlite_master WHERE type='index' and  tbl_name = ? AND name = ?", new object[] { tableName, indexName }).ExecuteScalar<int>();
      }
    }

    /// <summary>
    /// GetRowIds builds the ordered row-id list from args. IndexOf then gives the zero-based
    /// position of findRowId, or -1 if it is not in the list.
    /// </summary>
    public int GetRowPosition(long findRowId, object[] args)
    {
      lock (Locker)
      {
        List<long> rowIds;
        if (args[0] is string)
        {
          rowIds = Table((string)args[0]).GetRowIds(ref args, ref findRowId);
        }
        else
        {
          rowIds = Table((TableMapping)args[0]).GetRowIds(ref args, ref findRowId);
        }
        int index = rowIds.IndexOf(findRowId);
        rowIds.Clear();
        return index;
      }
    }

    public void SetStatementLogging(bool value)
    {
      // One flag switches both Trace and TimeExecution; the getter below reports only Trace.
      Trace = TimeExecution = value;
    }

    public bool GetStatementLoggingIsActive
    {
      get { return Trace; }
    }

    public void RebuildDb()
    {
      // SQLite cannot VACUUM inside an open transaction, so the call returns without doing
      // anything.
      if (IsInTransaction == true)
      {
        // this is not supported by ado.net
        return;
      }
      CreateCommand("VACUUM").ExecuteNonQuery();
    }

    public string IntegrityCheckDb()
    {
      if (IsInTransaction == true)
      {
        // this is not supported by ado.net
        return "error: IsInTransaction";
      }
      // integrity_check returns "ok" when the database is healthy. Only the first result row is
      // read, so later problem rows are not returned.
      return CreateCommand("PRAGMA integrity_check;").ExecuteScalar<string>();
    }

    internal IEnumerable<TableMapping> GetAllTableMappings()
    {
      return TableMappings;
    }

    public TableMapping GetTableConstructor(string tableName)
    {
      return GetMapping(tableName);
    }

    public int CreateDbSingleTable(TableObject tableObjects)
    {
      lock (Locker)
      {
        return CreateTable(tableObjects);
      }
    }

    /// <summary>
    /// Used by the trigger builder; it returns the first column of the first result row as an int
    /// rather than a count of affected rows.
    /// </summary>
    public int Execute(string query)
    {
      lock (Locker)
      {
        return CreateCommand(query).ExecuteScalar<int>(); // here we need ExecuteScalar otherwise sqlite defines the full script and does not execute the current query
      }
    }
    /// <summary>
    /// Runs a statement that returns no rows; the constructor uses it for the trigger definition
    /// and index statements.
    /// </summary>
    public int ExecuteNonQuery(string query)
    {
      lock (Locker)
      {
        return CreateCommand(query).ExecuteNonQuery();
      }
    }

    public int CreateDbTables(IEnumerable<TableObject> tableObjects)
    {
      lock (Locker)
      {
        foreach (var map in tableObjects)
        {
          CreateTable(map);
        }
        // Each CreateTable result is discarded, and the method returns 0 whatever happens.
        return 0;
      }
    }

    internal string BuildCloneName(TableMapping tableConstructor, bool isDeleteTrace)
    {
      // The name is the table name, the trace suffix and the extension, with every "$" removed
      // from the whole result. For example, Orders with extension "$1" and a delete trace gives
      // Orders_DELETETRACE1.
      return string.Format("{0}{1}{2}", tableConstructor.Name, isDeleteTrace == true ? "_DELETETRACE" : "_MODIFYTRACE", tableConstructor.TraceTableNameExtension).Replace("$", "");
    }

    internal bool CreateSqLiteCloneTable(TableMapping tableConstructor, bool isDeleteTrace, string modifyColumnName = "")
    {
      // Any existing clone table is dropped first, so rows it already recorded are lost on
      // re-creation.
      DropSqLiteCloneTable(tableConstructor, isDeleteTrace);
      var clonedTableName = BuildCloneName(tableConstructor, isDeleteTrace);
      if (isDeleteTrace == true)
      {
        CreateDbSingleTable(
           new TableObject
           {
             RowLimit = 10,
             VirtualTableName = clonedTableName,
             Name = clonedTableName,
             DatabaseTarget = tableConstructor.DatabaseTarget,
             Columns = tableConstructor.Columns.ToDictionary(
               x => x.Name,
               x => new ColumnObject() { Name = x.Name, ColumnType = x.ColumnType, IsPK = x.IsPk, MaxStringLength = x.MaxStringLength, IsAutoInc = x.IsAutoInc, VirtualColumnName = x.VirtualColumnName, VirtualColumnType = x.VirtualColumnType }
           ),
             Indexes = new()
           }
           );
      }
      else
      {
        TableObject tableObject = new()
        {
          RowLimit = 10,
          VirtualTableName = clonedTableName,
          Name = clonedTableName,
          DatabaseTarget = tableConstructor.DatabaseTarget,
          Columns = tableConstructor.Columns.ToDictionary(
               x => x.Name,
               x => new ColumnObject() { Name = x.Name, VirtualColumnName = x.VirtualColumnName, VirtualColumnType = x.VirtualColumnType, ColumnType = x.ColumnType, IsPK = x.IsPk, MaxStringLength = x.MaxStringLength, IsAutoInc = x.IsAutoInc }
           ),
          Indexes = new()
        };
        // valueBefore and valueAfter copy the type settings of the column named modifyColumnName.
        // First throws if no column has that name, so a modify trace needs a valid column.
        tableObject.Columns.Add(
          "valueBefore",
          tableConstructor.Columns.Where(x => x.Name == modifyColumnName).Select(x => new ColumnObject() { Name = "valueBefore", VirtualColumnName = "valueBefore", VirtualColumnType = x.VirtualColumnType, ColumnType = x.ColumnType, IsPK = x.IsPk, MaxStringLength = x.MaxStringLength, IsAutoInc = x.IsAutoInc }).First()
        );
        tableObject.Columns.Add(
          "valueAfter",
          tableConstructor.Columns.Where(x => x.Name == modifyColumnName).Select(x => new ColumnObject() { Name = "valueAfter", VirtualColumnName = "valueAfter", VirtualColumnType = x.VirtualColumnType, ColumnType = x.ColumnType, IsPK = x.IsPk, MaxStringLength = x.MaxStringLength, IsAutoInc = x.IsAutoInc }).First()
        );
        CreateDbSingleTable(tableObject);
      }
      // The result reports whether the clone table exists afterwards, not the CreateTable return
      // value.
      return CheckTableExists(clonedTableName);
    }

    internal bool CreateSqLiteSourceTableTrigger(TableMapping tableConstructor, bool isDeleteTrace, string modifyColumnName = "")
    {
      // The trigger is named TR_ plus the clone name, the same name DropSqLiteSourceTableTrigger
      // removes before re-creation.
      var clonedTableName = BuildCloneName(tableConstructor, isDeleteTrace);
      DropSqLiteSourceTableTrigger(tableConstructor, isDeleteTrace);
      string strColumnNamesCloneTable = string.Join(", ", tableConstructor.Columns.Select(x => "[" + x.Name + "]").ToArray());
      string strVirtualCreateSQL = "";
      if (isDeleteTrace == true)
      {
        // After each delete, the OLD values of every source column are inserted into the clone
        // table in the same column order.
        strVirtualCreateSQL = "CREATE TRIGGER [TR_" + clonedTableName + "]" + Environment.NewLine +
      "AFTER DELETE ON [" + tableConstructor.Name + "]" + Environment.NewLine +
      "FOR EACH ROW" + Environment.NewLine +
      "	BEGIN" + Environment.NewLine +
      "		INSERT INTO [" + clonedTableName + "] (" + strColumnNamesCloneTable + ")" + Environment.NewLine +
      "		SELECT " + string.Join(", ", tableConstructor.Columns.Select(x => "OLD." + x.Name)) + ";" + Environment.NewLine +
      "	END;";
      }
      else
      {
        // After each update, the OLD row plus OLD and NEW of the modify column are inserted. For
        // columns Id and Qty with Qty modified, the SELECT is OLD.Id, OLD.Qty,OLD.Qty,NEW.Qty.
        strVirtualCreateSQL = "CREATE TRIGGER [TR_" + clonedTableName + "]" + Environment.NewLine +
        "AFTER UPDATE ON [" + tableConstructor.Name + "]" + Environment.NewLine +
        "FOR EACH ROW" + Environment.NewLine +
        "	BEGIN" + Environment.NewLine +
        "		INSERT INTO [" + clonedTableName + "] (" + strColumnNamesCloneTable + ",[valueBefore],[valueAfter])" + Environment.NewLine +
        "		SELECT " + string.Join(", ", tableConstructor.Columns.Select(x => "OLD." + x.Name)) + ",OLD." + modifyColumnName + ",NEW." + modifyColumnName + ";" + Environment.NewLine +
        "	END;";
      }
      Execute(strVirtualCreateSQL);
      // Success is judged by whether the trigger exists, not by the Execute result.
      return CheckTriggerExists("TR_" + clonedTableName);
    }

    internal bool DropSqLiteCloneTable(TableMapping tableConstructor, bool isDeleteTrace)
    {
      lock (Locker)
      {
        return DropTable(BuildCloneName(tableConstructor, isDeleteTrace));
      }
    }

    internal bool DropSqLiteSourceTableTrigger(TableMapping tableConstructor, bool isDeleteTrace)
    {
      lock (Locker)
      {
        return DropTrigger("TR_" + BuildCloneName(tableConstructor, isDeleteTrace));
      }
    }

    public int UpdateItem(Dictionary<string, object> item, TableMapping map, bool scriptHandleException = false)
    {
      try
      {
        lock (Locker)
        {
          // A failure returns 0 without logging unless scriptHandleException asks for the
          // exception to be rethrown.
          return Update(ref item, ref map);
        }
      }
      catch (Exception)
      {
        if (scriptHandleException == true) { throw; }
      }
      return 0;
    }

    public int DeleteItem(DataRow currentRow, TableMapping map, bool scriptHandleException = false)
    {
      try
      {
        lock (Locker)
        {
          return SingleDelete(currentRow, map);
        }
      }
      catch (Exception e)
      {
        // With scriptHandleException set the exception propagates; otherwise it is logged and 0 is
        // returned.
        if (scriptHandleException == true) { throw; }
        Debugger.WriteLine("BaseDatabase->DeleteItem, exception, message:" + e.Message + ", stack:" + e.StackTrace);
      }
      return 0;
    }

    public int DeleteAllItems(TableMapping map, object[] args, bool scriptHandleException = false)
    {
      try
      {
        lock (Locker)
        {
          // With two arguments, args[0] is SQL text appended after the table name and args[1] is a
          // List<object> of parameters; any other length deletes every row.
          if (args.Length == 2)
          {
            return Execute(string.Format("delete from \"{0}\" {1}", map.Name, args[0]), ((List<object>)args[1]).ToArray());
          }
          else
          {
            return Execute("delete from \"" + map.Name + "\"", new object[0]);
          }
        }
      }
      catch (Exception e)
      {
        if (scriptHandleException == true) { throw; }
        Debugger.WriteLine("BaseDatabase->DeleteAllItems, exception, message:" + e.Message + ", stack:" + e.StackTrace);
      }
      return 0;
    }

    public int UpdateAllItems(ref TableMapping map, object[] args, bool scriptHandleException = false)
    {
      try
      {
        lock (Locker)
        {
          // args[0] is the column to set and args[1] the parameter list, whose first value binds
          // the SET placeholder. If args[2] is a non-empty object[], its first element is appended
          // as extra SQL, so {"Qty", [0, 7], ["where Id = ?"]} sets Qty to 0 where Id is 7.
          if (((object[])args[2]).Length != 0)
          {
            object[] addQueryParams = (object[])args[2];
            return Execute(string.Format("update \"{0}\" SET \"{1}\" = ? {2}", map.Name, args[0], addQueryParams[0]), ((List<object>)args[1]).ToArray());
          }
          else
          {
            return Execute(string.Format("update \"{0}\" SET \"{1}\" = ?", map.Name, args[0]), ((List<object>)args[1]).ToArray());
          }
        }
      }
      catch (Exception e)
      {
        if (scriptHandleException == true) { throw; }
        Debugger.WriteLine("BaseDatabase->UpdateAllItems, exception, message:" + e.Message + ", stack:" + e.StackTrace);
      }
      return 0;
    }

    public int InsertNewItem(ref DataRow item, ref TableMapping map, bool scriptHandleException = false)
    {
      lock (Locker)
      {
        // The insert command comes from the mapping, and values are gathered in map.Columns order
        // to match its placeholders.
        var cmd = map.GetInsertCommand(this, "");

        try
        {
          var vals = new object[map.Columns.Length];
          var i = 0;
          foreach (var c in map.Columns)
          {
            // Each value is read from the row at index 0 for its column.
            vals[i++] = item[c, 0];
          }
          return cmd.ExecuteNonQuery(ref vals);
        }
        catch (Exception e)
        {
          if (scriptHandleException == true) { throw; }
          Debugger.WriteLine("BaseDatabase->InsertNewItem, exception, message:" + e.Message + ", stack:" + e.StackTrace);
        }
        return 0;
      }
    }
    public IEnumerable<T> GetItems<T>(int type) where T : ObjBusinessEntityBase, new()
    {
      lock (Locker)
      {
        // The filtered query is returned without being materialized, unlike GetItemsSysUserSetup,
        // which builds its list while the lock is held.
        return (from i in Table<T>() where i.Type == type select i);
      }
    }

    public IEnumerable<T> GetItems<T>() where T : ObjBusinessEntityBase, new()
    {
      lock (Locker)
      {
        return Table<T>().Select(i => i);
      }
    }
    public IEnumerable<T> GetItemsSysUserSetup<T>() where T : ISysUserSetupIBusinessEntity, new()
    {
      lock (Locker)
      {
        // ToList runs inside the lock, so the rows are read before Locker is released.
        return Table<T>().Select(i => i).ToList();
      }
    }
  }
}
