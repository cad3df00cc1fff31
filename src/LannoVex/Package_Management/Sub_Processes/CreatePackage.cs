/*
 * Stores batches of PackageManagerObj changes in the main local database as one SysPackage header
 * plus SysPackageTransactions rows linked to it by entry number. It then turns new packages into
 * sending tasks. CreateSendingPackage takes the next entry number and writes the header with
 * descriptions built from the batch. It then writes one transaction per entry, or one per
 * trace-table row for DeleteAll and ModifyAll. ReleaseExplicitPackage marks new packages as ready
 * in entry order, writes a task for each one, and then deletes the header and its transactions.
 * ReleaseOpenSendingPackages separately bulk-moves open SYNCDATA and GROUPTASK sending tasks to
 * released or group-waiting states.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

using LannoVex.BL;
using LannoVex.DAL;
using LannoVex.DL;
using LannoVex.internalTable;
using LannoVex.SQLite;
using LannoVex.TaskManagement.Helper;
using LannoVex.THC;
using LannoVex.Version_Management;

using Newtonsoft.Json;

namespace LannoVex.Package_Management.Sub_Processes
{
    class CreatePackage
    {
        /// <summary>
        /// The lock object belongs to each instance, so it only serializes ReleaseExplicitPackage
        /// calls made on the same CreatePackage object.
        /// </summary>
        readonly object _locker = new object();

        internal void CreateSendingPackage(List<PackageManagerObj> currentEntries)
        {
            // This locks the caller's list instance, so it only excludes other code that locks the
            // same list.
            lock (currentEntries)
            {
                // An empty batch throws before anything is written, so no header without
                // transactions is created here.
                if (currentEntries.Count == 0)
                {
                    throw new Exception("createSendingPackage was called with Entries > 0 but final method has no Entries. Threading problem?");
                }

                // After the emptiness check this is null only if the list's first element is null.
                // In that case the fallbacks below store MainAction 0 and "undefined user action".
                PackageManagerObj packageFirstEntry = currentEntries.FirstOrDefault();
                // The new entry number is the stored maximum plus one; for example, a maximum of
                // 41 gives 42. It is read and saved in two separate calls.
                int lastEntryNo = LocalDatabaseSwitch.GetInstance(DatabaseType.Main).GetSysPackageMaxEntryNo() + 1;
                LocalDatabaseSwitch.GetInstance(DatabaseType.Main).SaveItem(new SysPackage
                {
                    CompanyName = UpgradeDbHelper.ConvertCompanyNameFromBase64(Session.GetInstance().companyName),
                    EntryNo = lastEntryNo,
                    Status = 0,            // 0:new
                    MainAction = (packageFirstEntry != null ? (int)packageFirstEntry.subAction : 0),
                    Description = (packageFirstEntry != null ? BuildPackageDescription(currentEntries) : "undefined user action"),
                    Description2 = (packageFirstEntry != null ? BuildPackageDescription2(currentEntries) : "undefined user action")
                });

                // Each simple entry contributes the result of its SaveItem call, and each
                // multi-record entry contributes 1. For example, 3 entries where one save returns
                // 0 sum to 2, and the method throws. The header saved above stays in the database.
                int totalCreated = currentEntries.Sum(singleEntry => CreateTransactionPackage(singleEntry, lastEntryNo));
                if (currentEntries.Count != totalCreated)
                {
                    throw new Exception("could not create sending package");
                }

                if (packageFirstEntry != null && (packageFirstEntry.subAction == PackageManagerObj.SubAction.DeleteAll || packageFirstEntry.subAction == PackageManagerObj.SubAction.ModifyAll))
                {
                    //we look for the number of package rows that are created b/c of the multirecord action - for this reason we are limited to one entryNo per multirecord action
                    try
                    {
                        // This counts every transaction row linked to this entry number, meaning
                        // one per trace-table row written by CreateTransactionPackage.
                        int transactionsCount = LocalDatabaseSwitch.GetInstance(DatabaseType.Main).GetSysPackageTransactionsCountPerLinkedEntryNo<SysPackageTransactions>(lastEntryNo);
                        SysPackage temp = LocalDatabaseSwitch.GetInstance(DatabaseType.Main).GetSysPackagePerEntryNo<SysPackage>(lastEntryNo).FirstOrDefault();
                        if (temp != null)
                        {
                            // A resulting description looks like "Customer | Multiple Records:
                            // 12".
                            temp.Description += $" | Multiple Records: {transactionsCount}";
                            LocalDatabaseSwitch.GetInstance(DatabaseType.Main).UpdateItem(temp);
                        }
                        return;
                    }
                    catch (Exception exc)
                    {
                        // A failure while updating the description is only logged. The package and
                        // its transactions stay stored and the method returns normally.
                        Debugger.WriteLine(LoggingType.Package_Management_General, "CreatePackage->update Description for:{0}, exception:{1}", packageFirstEntry.subAction, exc.Message);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Runs up to three bulk status updates on SysSendingTask. Entries marked IsWhere form the
        /// filter, and the single entry without it is the new Status value. The count query passed
        /// as the second argument uses the same filter.
        /// </summary>
        internal static void ReleaseOpenSendingPackages()
        {
            // Open SYNCDATA data tasks with empty Parameters become Released.
            LocalDatabaseSwitch.GetInstance(DatabaseType.Main).SimpleBulkUpdate(typeof(SysSendingTask),
                LocalDatabaseSwitch.GetInstance(DatabaseType.Main).GetItemsSendingTaskCountFor_Type_SubType_Status_Parameters<SysSendingTask>((int)TaskHelperObjects.TaskType.Data, TaskHelperObjects.TaskSubType.SYNCDATA.ToString(), (int)TaskHelperObjects.TaskStatus.Open, ""),
                new List<BulkUpdateObjValues>() {
                    new BulkUpdateObjValues(){
                        IsWhere=true,
                        Name="SubType",
                        Value=TaskHelperObjects.TaskSubType.SYNCDATA.ToString()
                    },
                    new BulkUpdateObjValues(){
                        IsWhere=true,
                        Name="Status",
                        Value=(int)TaskHelperObjects.TaskStatus.Open
                    },
                    new BulkUpdateObjValues(){
                        IsWhere=true,
                        Name="Parameters",
                        Value=""
                    },
                    new BulkUpdateObjValues(){
                        Name="Status",
                        Value=(int)TaskHelperObjects.TaskStatus.Released
                    }
                }, true);

            // Only when protocol feature prot_1_0_9_18 is active do open SYNCDATA tasks with
            // Parameters "G" move to WAITING_FOR_GROUP instead of being released.
            if (VersionManager.CheckForFeatureActivatingWithProtocolVersion(ProtocolVersionType.prot_1_0_9_18))
            {
                LocalDatabaseSwitch.GetInstance(DatabaseType.Main).SimpleBulkUpdate(typeof(SysSendingTask),
                    LocalDatabaseSwitch.GetInstance(DatabaseType.Main).GetItemsSendingTaskCountFor_Type_SubType_Status_Parameters<SysSendingTask>((int)TaskHelperObjects.TaskType.Data, TaskHelperObjects.TaskSubType.SYNCDATA.ToString(), (int)TaskHelperObjects.TaskStatus.Open, "G"),
                    new List<BulkUpdateObjValues>() {
                    new BulkUpdateObjValues(){
                        IsWhere=true,
                        Name="SubType",
                        Value=TaskHelperObjects.TaskSubType.SYNCDATA.ToString()
                    },
                    new BulkUpdateObjValues(){
                        IsWhere=true,
                        Name="Status",
                        Value=(int)TaskHelperObjects.TaskStatus.Open
                    },
                    new BulkUpdateObjValues(){
                        IsWhere=true,
                        Name="Parameters",
                        Value="G"
                    },
                    new BulkUpdateObjValues(){
                        Name="Status",
                        Value=(int)TaskHelperObjects.TaskStatus.WAITING_FOR_GROUP
                    }
                    }, true);
            }

            // Under the same protocol check, every open GROUPTASK task becomes Released. This
            // filter uses only SubType and Status, not Parameters.
            if (VersionManager.CheckForFeatureActivatingWithProtocolVersion(ProtocolVersionType.prot_1_0_9_18))
            {
                LocalDatabaseSwitch.GetInstance(DatabaseType.Main).SimpleBulkUpdate(typeof(SysSendingTask),
                    LocalDatabaseSwitch.GetInstance(DatabaseType.Main).GetSysSendingTasksCountFor_SubType_Status(TaskHelperObjects.TaskSubType.GROUPTASK.ToString(), (int)TaskHelperObjects.TaskStatus.Open),
                    new List<BulkUpdateObjValues>() {
                        new BulkUpdateObjValues(){
                            IsWhere=true,
                            Name="SubType",
                            Value=TaskHelperObjects.TaskSubType.GROUPTASK.ToString()
                        },
                        new BulkUpdateObjValues(){
                            IsWhere=true,
                            Name="Status",
                            Value=(int)TaskHelperObjects.TaskStatus.Open
                        },
                        new BulkUpdateObjValues(){
                            Name="Status",
                            Value=(int)TaskHelperObjects.TaskStatus.Released
                        }
                    }, true);
            }

        }

        /// <summary>
        /// When processCallIsSyncReq is true the method returns at once, and no package is turned
        /// into a task for that call.
        /// </summary>
        internal void ReleaseExplicitPackage(bool processCallIsSyncReq = false)
        {
            if (processCallIsSyncReq)
            {
                return;
            }
            try
            {
                lock (_locker)      //Lock must be set to prevent double package creation (call save in foreach loop)
                {
                    List<int> toDel = new List<int>();
                    // Packages are read once. Any package created after this query stays New until
                    // the next call.
                    List<SysPackage> packages = LocalDatabaseSwitch.GetInstance(DatabaseType.Main)
                        .GetSysPackagePerStatus<SysPackage>((int)SysPackage.packageStatus.New)
                        .OrderBy(x => x.EntryNo)
                        .Select(x => x)
                        .ToList();                                      //<- we need entries in order
                    foreach (SysPackage currentPackageEntry in packages)
                    {
                        // The status is saved as packageReady before the task is written, so the
                        // package is no longer New even if WriteTaskPackage throws.
                        currentPackageEntry.Status = (int)SysPackage.packageStatus.packageReady;
                        LocalDatabaseSwitch.GetInstance(DatabaseType.Main).UpdateItem(currentPackageEntry);
                        CreatePackageTask createPackageTaskObj = new CreatePackageTask();
                        createPackageTaskObj.WriteTaskPackage(currentPackageEntry.EntryNo);
                        // Deleting is deferred until every selected package has its task written.
                        // Removing rows while writing tasks could remove data a later task still
                        // needs.
                        toDel.Add(currentPackageEntry.EntryNo);
                    }
                    //clean up
                    foreach (int entry in toDel)
                    {
                        // The header is removed first, then every transaction row carrying the
                        // same entry number in linkedEntryNo.
                        LocalDatabaseSwitch.GetInstance(DatabaseType.Main).DeleteItem(
                            LocalDatabaseSwitch.GetInstance(DatabaseType.Main).GetSysPackageFor_EntryNo<SysPackage>(entry).FirstOrDefault());

                        List<SysPackageTransactions> transactions = LocalDatabaseSwitch.GetInstance(DatabaseType.Main)
                            .GetSysPackageTransactionsPerLinkedEntryNo<SysPackageTransactions>(entry).ToList();
                        foreach (SysPackageTransactions currentPackage in transactions)
                        {
                            LocalDatabaseSwitch.GetInstance(DatabaseType.Main).DeleteItem(currentPackage);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The message and stack trace are logged, and the exception is rethrown so the
                // caller still sees the failure. Rows already updated or deleted stay changed.
                Debugger.WriteLine("createTaskFromPackage Exception:{0}:{1}", ex.Message, ex.StackTrace);
                throw;
            }
        }

        /// <summary>
        /// Builds the header's first description from the entry chosen by
        /// FindPageForDescriptionAction. Insert, Modify and Delete give "Table | KeyCol:value, ..."
        /// using virtual names and formatted key values. DeleteAll and ModifyAll give only the
        /// table name. SetValue and Validate match no case and keep "could not parse action".
        /// </summary>
        private static string BuildPackageDescription(IReadOnlyCollection<PackageManagerObj> currEntries)
        {
            string description = "could not parse action";
            try
            {
                PackageManagerObj currentPage = FindPageForDescriptionAction(currEntries);
                switch (currentPage.subAction)
                {
                    case PackageManagerObj.SubAction.Insert:
                    case PackageManagerObj.SubAction.Modify:
                    case PackageManagerObj.SubAction.Delete:
                        using (BaseTable tbl = new BaseTable(currentPage.virtualTableName))
                        {
                            description = tbl.GetVirtualTableName() + " | " + string.Join(", ", currentPage.pkObj
                                    .Select(x => tbl.GetVirtualColumnNameByColumnName(x.columnName) + ":" +
                                        TableHelperCls.FormatSysPackageDescriptionValue(tbl, x.columnName, x.Value, true)?.ToString()).ToArray());
                        }
                        break;
                    case PackageManagerObj.SubAction.Rename:
                        // Rename returns before the length cap is applied.
                        return "Rename is not supported";
                    case PackageManagerObj.SubAction.DeleteAll:
                    case PackageManagerObj.SubAction.ModifyAll:
                        using (BaseTable tbl = new BaseTable(currentPage.virtualTableName))
                        {
                            description = tbl.GetVirtualTableName();
                        }
                        break;
                }
            }
            catch (Exception e)
            {
                // On failure the exception text is appended to whatever description was reached,
                // usually the default text.
                description += ",exception:" + e.Message;
            }
            // Strings of up to 250 characters are kept whole; longer ones are cut to their first
            // 249. For example, 300 characters become 249.
            return description.Length <= 250 ? description : description.Substring(0, 249);
        }

        /// <summary>
        /// Builds the second description, which shows values rather than keys. Delete and Insert
        /// get fixed text. DeleteAll and ModifyAll list every main entry that has a column and an
        /// after value, as raw ToString output without formatting.
        /// </summary>
        private static string BuildPackageDescription2(IReadOnlyCollection<PackageManagerObj> currEntries)
        {
            string description = "could not parse action";
            try
            {
                PackageManagerObj currentPage = FindPageForDescriptionAction(currEntries);
                switch (currentPage.subAction)
                {
                    case PackageManagerObj.SubAction.Delete:
                        return "Delete Record";
                    case PackageManagerObj.SubAction.Insert:
                        return "New Record";
                    case PackageManagerObj.SubAction.Modify:
                    case PackageManagerObj.SubAction.SetValue:
                    case PackageManagerObj.SubAction.Validate:
                        using (BaseTable tbl = new BaseTable(currentPage.virtualTableName))
                        {
                            // Only secondary (SetValue or Validate) entries with a column and an
                            // after value qualify. A Modify batch with no such entry keeps "could
                            // not parse action".
                            var tempPage = currEntries.FirstOrDefault(x => x != null && !x.IsMain && x.valueAfter != null && !string.IsNullOrEmpty(x.columnID));
                            if (tempPage != null)
                            {
                                description = tbl.GetVirtualColumnNameByColumnName(tempPage.columnID) +
                                ":" + TableHelperCls.FormatSysPackageDescriptionValue(tbl, tempPage.columnID, tempPage.valueAfter, true)?.ToString();
                            }
                        }

                        break;
                    case PackageManagerObj.SubAction.Rename:
                        return "Rename is not supported";
                    case PackageManagerObj.SubAction.DeleteAll:
                    case PackageManagerObj.SubAction.ModifyAll:
                        using (BaseTable tbl = new BaseTable(currentPage.virtualTableName))
                        {
                            description = string.Join(", ", currEntries.Where(x => x != null && x.IsMain && x.valueAfter != null && !string.IsNullOrEmpty(x.columnID)).Select(x => tbl.GetVirtualColumnNameByColumnName(x.columnID) + ":" + x.valueAfter?.ToString()).ToArray());
                        }
                        break;
                }
            }
            catch (Exception e)
            {
                description += ",exception:" + e.Message;
            }
            return description.Length <= 250 ? description : description.Substring(0, 249);
        }

        /// <summary>
        /// Returns the first IsMain entry, or the first entry if none is main. Returns null for an
        /// empty collection.
        /// </summary>
        private static PackageManagerObj FindPageForDescriptionAction(IEnumerable<PackageManagerObj> currEntries)
        {
            return currEntries.Any(x => x.IsMain) ? currEntries.FirstOrDefault(x => x.IsMain) : currEntries.FirstOrDefault();
        }

        /// <summary>
        /// Returns the number of transactions recorded for one entry, as counted by
        /// CreateSendingPackage. DeleteAll and ModifyAll write one row per trace-table row and
        /// report 1 for the whole entry. Every other action writes a single row and returns
        /// SaveItem's result.
        /// </summary>
        private static int CreateTransactionPackage(PackageManagerObj singleEntry, int linkedEntryNo)
        {
            switch (singleEntry.subAction)
            {
                case PackageManagerObj.SubAction.ModifyAll:
                case PackageManagerObj.SubAction.DeleteAll:
                    if (string.IsNullOrEmpty(singleEntry.TraceTblName))
                    {
                        // Multi-record actions need the trace table, because it is what lists the
                        // affected records.
                        throw new Exception("TraceTblName in register changes cannot be empty ");
                    }
                    int dbOrgRows;
                    int idbAffectedRows = 0;
                    using (BaseTable dbOrgtbl = new BaseTable(singleEntry.TraceTblName))
                    {
                        using (BaseTable newTbl = new BaseTable(singleEntry.virtualTableName))
                        {
                            // The row count is taken before iterating. An empty trace table makes
                            // FindFirst false, leaves 0 saved rows, passes the check below and
                            // still returns 1.
                            dbOrgRows = dbOrgtbl.Count();
                            if (dbOrgtbl.FindFirst())
                            {
                                do
                                {
                                    // Keys come from the current trace row, not from the entry,
                                    // because each trace row stands for a different affected
                                    // record.
                                    List<pkColRealNameObject> pkObject = dbOrgtbl.GetCurrentPkColumnsWithValueAndRealColName();
                                    idbAffectedRows += LocalDatabaseSwitch.GetInstance(DatabaseType.Main).SaveItem(new SysPackageTransactions
                                    {
                                        linkedEntryNo = linkedEntryNo,
                                        subAction = (int)singleEntry.subAction,
                                        tableName = singleEntry.virtualTableName,
                                        tableID = singleEntry.tableID,
                                        pkXml = System.Text.Encoding.UTF8.GetBytes(BuildPkXmlForCreateTransactionPackage(pkObject, singleEntry, false, dbOrgtbl)),
                                        columnName = (singleEntry.subAction == PackageManagerObj.SubAction.ModifyAll ? singleEntry.virtualColumnName : ""),
                                        columnID = (singleEntry.subAction == PackageManagerObj.SubAction.ModifyAll ? singleEntry.columnID : ""),
                                        valueBefore = (singleEntry.subAction == PackageManagerObj.SubAction.ModifyAll && dbOrgtbl.GetRawDbValue("valueBefore") != null ? GetValue(dbOrgtbl.GetRawDbValue("valueBefore"), newTbl, singleEntry.subAction == PackageManagerObj.SubAction.ModifyAll ? singleEntry.virtualColumnName : "") : null),
                                        valueAfter = (singleEntry.subAction == PackageManagerObj.SubAction.ModifyAll && dbOrgtbl.GetRawDbValue("valueAfter") != null ? FormatValueAfterForTransport(dbOrgtbl.GetRawDbValue("valueAfter")) : null),
                                        orgRec = System.Text.Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(dbOrgtbl.GetCurrentRowAsDict())),
                                        modBy = (singleEntry.modBy == PackageManagerObj.modifyBy.script ? "script" : "user"),
                                        pkJson = System.Text.Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(pkObject)),
                                        runTrigger = singleEntry.RunTrigger
                                    });
                                }
                                while (dbOrgtbl.Next(0) != 0);
                            }
                        }
                    }
                    // For example, 10 trace rows with only 9 saves reported throw here. The rows
                    // already saved stay in place.
                    if (dbOrgRows != idbAffectedRows)
                    {
                        throw new Exception("could not create successful createTransactionPackage");
                    }
                    return 1;
                case PackageManagerObj.SubAction.Insert:
                case PackageManagerObj.SubAction.Modify:
                case PackageManagerObj.SubAction.Delete:
                case PackageManagerObj.SubAction.Rename:
                case PackageManagerObj.SubAction.SetValue:
                case PackageManagerObj.SubAction.Validate:
                // Any other subAction takes the same single-row path as the listed ones.
                default:
                    return LocalDatabaseSwitch.GetInstance(DatabaseType.Main).SaveItem(new SysPackageTransactions
                    {
                        linkedEntryNo = linkedEntryNo,
                        subAction = (int)singleEntry.subAction,
                        tableName = singleEntry.virtualTableName,
                        tableID = singleEntry.tableID,
                        pkXml = System.Text.Encoding.UTF8.GetBytes(BuildPkXmlForCreateTransactionPackage(singleEntry.pkObj, singleEntry, true)),
                        columnName = singleEntry.virtualColumnName,
                        columnID = singleEntry.columnID,
                        valueBefore = (singleEntry.valueBefore != null ? FormatValueAfterForTransport(singleEntry.valueBefore) : null),
                        valueAfter = (singleEntry.valueAfter != null ? FormatValueAfterForTransport(singleEntry.valueAfter) : null),
                        orgRec = System.Text.Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(singleEntry.orgRecObj)),
                        modBy = (singleEntry.modBy == PackageManagerObj.modifyBy.script ? "script" : "user"),
                        pkJson = System.Text.Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(singleEntry.pkObj)),
                        runTrigger = singleEntry.RunTrigger
                    });
            }
        }

        /// <summary>
        /// Builds a pkObj element with one col element per key column. Each col has an ID attribute
        /// for the column name and the raw value as CDATA, for example &lt;pkObj&gt;&lt;col
        /// ID="No"&gt;&lt;![CDATA[1000]]&gt;&lt;/col&gt;&lt;/pkObj&gt;. A pkt attribute is added
        /// when the table has a PKT column. The default path takes that from the entry; the trace
        /// path reads it from the current trace row.
        /// </summary>
        private static string BuildPkXmlForCreateTransactionPackage(IEnumerable<pkColRealNameObject> pkObject, PackageManagerObj singleEntry, bool isDefault, BaseTable currentTraceTbl = null)
        {
            if (isDefault)
            {
                return (singleEntry.PKTColumnExist == false ? new XElement("pkObj", pkObject.Select(x => new XElement("col",
                     new XAttribute("ID", x.columnName),
                     new XCData(x.rawValue.ToString())))).ToString()
                    : new XElement("pkObj", new XAttribute("pkt", singleEntry.PKTValue), pkObject.Select(x => new XElement("col",
                     new XAttribute("ID", x.columnName),
                     new XCData(x.rawValue.ToString())))).ToString()
                    );
            }
            else
            {
                return (currentTraceTbl != null && currentTraceTbl.TableHasPktColumn() ? new XElement("pkObj", new XAttribute("pkt", currentTraceTbl.GetPktColumnValue()), pkObject.Select(x => new XElement("col",
                     new XAttribute("ID", x.columnName),
                     new XCData(x.rawValue.ToString())))).ToString() :
                     new XElement("pkObj", pkObject.Select(x => new XElement("col",
                     new XAttribute("ID", x.columnName),
                     new XCData(x.rawValue.ToString())))).ToString());
            }
        }

        /// <summary>
        /// Byte arrays are returned unchanged. Anything else becomes the UTF-8 bytes of its
        /// ToString. Callers check for null first.
        /// </summary>
        private static byte[] FormatValueAfterForTransport(object val)
        {
            if (val is byte[])
            {
                return val as byte[];
            }
            else
            {
                return System.Text.Encoding.UTF8.GetBytes(val.ToString());
            }
        }

        /// <summary>
        /// With a column name, this looks up the first column in tbl with that virtual name and
        /// stores blob columns as empty bytes, matching how FormatValue blanks blob before-values.
        /// First throws if no column matches.
        /// </summary>
        private static byte[] GetValue(object val, BaseTable tbl, string virtualColumnName)
        {
            if (!string.IsNullOrEmpty(virtualColumnName))
            {
                return System.Text.Encoding.UTF8.GetBytes(tbl.GetColumns().First(x => x.VirtualColumnName == virtualColumnName).VirtualColumnType == (int)TableMapping.Column.ValueType.Blob ? "" : val.ToString());
            }
            else
            {
                return System.Text.Encoding.UTF8.GetBytes(val.ToString());
            }
        }
    }
}
