using System;
using System.Collections.Generic;
using System.Linq;

using System.Text;
using LannoVex.BL;
using LannoVex.DAL;
using LannoVex.DL;
using LannoVex.Extensions.Contracts;
using LannoVex.RemoteManager.HttpConnector;
using LannoVex.SQLite;
using LannoVex.TaskManagement.BackgroundProcessingQueue;
using EldeNo.Model;
using Newtonsoft.Json;

namespace LannoVex.Extensions
{
    internal static class AsyncDownloadManagement
    {
        /// <summary>
        /// Key suffix in an incoming row dictionary that flags a field for deferred download, for
        /// example "Photo_async" for the field "Photo".
        /// </summary>
        private const string ColumnIdentifier = "_async";

        internal const string AcfDownloadManagementTableName = "ACF Download Management";

        //This is: ACF Download Management
        private const string AcfDownloadManagementTableNameAsBase64 = "QUNGIERvd25sb2FkIE1hbmFnZW1lbnQ=";

        /// <summary>
        /// Volatile because it is written by the single-field update path and read by queued steps
        /// and HTTP callbacks, which may run on other threads.
        /// </summary>
        private static volatile bool _updateDbIsInProgress = false;

        /// <summary>
        /// Set by StartDownloadTasks; cleared by StopDownloadTasks, when no entries remain, or when
        /// the server answers ResetClient. Each processing pass checks it first, so clearing it
        /// stops the loop at the next queued pass.
        /// </summary>
        internal static bool Active = false;
        /// <summary>
        /// Regenerated on each start and sent with every download contract, so requests from one
        /// run share a value.
        /// </summary>
        internal static string ExecutionId;

        public static void ProcessRowForSingleFieldUpdate(int todo, ref Dictionary<string, object> dictObj,
            ref TableMapping sourceTableMap)
        {
            try
            {
                // Set before any early return and cleared in finally. While it is true, every
                // queued download step below puts itself back in the queue, so downloads pause
                // during a single-field update.
                _updateDbIsInProgress = true;
                if (todo < 2 || todo > 3)
                {
                    return;
                }

                // A row with no "_async" key has nothing to queue or remove.
                if (!dictObj.Any(x => x.Key.EndsWith(ColumnIdentifier)))
                {
                    return;
                }

                // Without a mapping for the management table, the entries cannot be stored, so the
                // row is skipped silently.
                if(!LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).CheckTableExistInMapping(AcfDownloadManagementTableName))
                {
                    return;
                }

                var acfDownloadManagementTableMapping =
                    LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).GetTableConstructor(AcfDownloadManagementTableName);

                // Maps each column's virtual name to its physical name, so callers can look up
                // names such as "Field Id" or "PK". ToDictionary throws if two columns share a
                // virtual name.
                var acfDownloadManagementTableColumns = acfDownloadManagementTableMapping.Columns.ToDictionary(
                    (TableMapping.Column column) => column.VirtualColumnName,
                    (TableMapping.Column column) => column.Name);

                // The primary key values are copied from the row and serialized to JSON, and this
                // string identifies the row in the PK column. A key column missing from dictObj
                // throws here and is logged below.
                var dictPk = new Dictionary<string, object>();
                foreach (var tableMappingColumn in sourceTableMap.PKs)
                {
                    dictPk.Add(tableMappingColumn.Name, dictObj[tableMappingColumn.Name]);
                }

                switch (todo)
                {
                    case 2 : //Delete
                        // Delete removes entries for the whole row, so no field name is passed.
                        ProcessDeleteSingleRow(ref acfDownloadManagementTableMapping, ref acfDownloadManagementTableColumns, ref sourceTableMap,
                            JsonConvert.SerializeObject(dictPk));
                        break;
                    case 3 : //UpdateWithLock
                        // Every "_async" key becomes one entry. Its value is cast to int and
                        // stored as the minimum network speed, so a non-int value throws.
                        var columnEntriesToBeUpdated = dictObj.Where(dictCol => dictCol.Key.EndsWith(ColumnIdentifier))
                            .Select(dictCol => dictCol.Key)
                            .ToList();
                        if (columnEntriesToBeUpdated.Any())
                        {
                            foreach (var columnName in columnEntriesToBeUpdated)
                            {
                                // Replace strips every occurrence of the suffix to recover the
                                // field name, so "Photo_async" becomes "Photo". If one insert
                                // throws, the remaining fields are skipped and so is the key
                                // removal below.
                                ProcessUpdateSingleRow(ref acfDownloadManagementTableMapping, ref acfDownloadManagementTableColumns, ref sourceTableMap,
                                    columnName.Replace(ColumnIdentifier, ""), JsonConvert.SerializeObject(dictPk),
                                    (int)dictObj[columnName]);
                            }

                            // Removing the marker keys from the caller's dictionary (passed by
                            // ref) keeps them out of the later write.
                            foreach (var entry in columnEntriesToBeUpdated)
                            {
                                dictObj.Remove(entry);
                            }
                        }

                        break;
                }
            }
            catch (Exception e)
            {
                Debugger.WriteLine(LoggingType.AsyncDownloadManagement,
                    "ProcessRowForSingleFieldUpdate, exception:" + e.Message + ", stack:" + e.StackTrace);
            }
            finally
            {
                // Always cleared, including on early return or exception, so queued download steps
                // that are waiting on the flag can continue.
                _updateDbIsInProgress = false;
            }
        }

        /// <summary>
        /// Inserts one open entry for a field unless a matching entry already exists, so repeated
        /// updates of the same field do not add duplicates.
        /// </summary>
        static void ProcessUpdateSingleRow(ref TableMapping acfDownloadManagementTableMapping,
            ref Dictionary<string, string> acfDownloadManagementTableColumns, ref TableMapping sourceTableMap,
            string columnName, string jsonPk, int forNetwork)
        {
            if (string.IsNullOrEmpty(columnName))
            {
                return;
            }

            if (string.IsNullOrEmpty(jsonPk))
            {
                return;
            }

            var baseDb = LocalDatabaseSwitch.GetInstance(DatabaseType.Sync);

            // The duplicate check matches on field, JSON key and table, plus the company when the
            // table holds data per company.
            var dictObj = new Dictionary<string, object>
            {
                { acfDownloadManagementTableColumns.First(x => x.Key.Equals("Field Id")).Value, columnName },
                { acfDownloadManagementTableColumns.First(x => x.Key.Equals("PK")).Value, jsonPk },
                { acfDownloadManagementTableColumns.First(x => x.Key.Equals("Table Id")).Value, sourceTableMap.Name}
            };

            
            // Removes every "$" from the company suffix, so "$C1$" becomes "C1". A null suffix
            // stays null.
            var sourceTableNameCleared = sourceTableMap.TechnicalCompanySuffix?.Replace("$", "");

            if (sourceTableMap.DataPerCompany)
            {
                dictObj.Add(acfDownloadManagementTableColumns.First(x => x.Key.Equals("Company Name")).Value, sourceTableNameCleared);
            }

            try
            {

                // Counts entries that match the filter, with one "?" parameter per filter column,
                // in the order of the dictionary values.
                var numberOfRows = (int)baseDb.ExecuteScalarSqlScript("select count(*) from \"" + acfDownloadManagementTableMapping.Name + "\" where " + string.Join(" AND ", dictObj.Select(x => "\"" + x.Key + "\"=?").ToArray()), dictObj.Select(x => x.Value).ToArray());
                if (numberOfRows != 0)
                {
                    return;
                }
                // A new entry starts open with zero errors and a retry time of year 1, so it
                // passes the "Retry after" filter at once. The company name is always written
                // here, even when the duplicate check left it out.
                var dictInsert = new Dictionary<string, object>()
                {
                    {"f0", "0"}, //ID
                    { acfDownloadManagementTableColumns.First(x => x.Key.Equals("Field Id")).Value, columnName },
                    { acfDownloadManagementTableColumns.First(x => x.Key.Equals("Minimum Network Speed")).Value, forNetwork },
                    { acfDownloadManagementTableColumns.First(x => x.Key.Equals("PK")).Value, jsonPk },
                    { acfDownloadManagementTableColumns.First(x => x.Key.Equals("Status")).Value, "0" }, //Open
                    { acfDownloadManagementTableColumns.First(x => x.Key.Equals("Table Id")).Value, sourceTableMap.Name},
                    { acfDownloadManagementTableColumns.First(x => x.Key.Equals("Company Name")).Value, sourceTableNameCleared},
                    { acfDownloadManagementTableColumns.First(x => x.Key.Equals("Error Count")).Value, 0 },
                    {
                        acfDownloadManagementTableColumns.First(x => x.Key.Equals("Retry after")).Value,
                        new DateTime(1,1,1).Ticks //DateTime.MinValue
                    },
                    { acfDownloadManagementTableColumns.First(x => x.Key.Equals("Virtual Field Name")).Value,
                        Convert.ToBase64String(
                            Encoding.UTF8.GetBytes(
                                sourceTableMap.Columns
                                .First(x=>x.Name.Equals(columnName))
                                .VirtualColumnName))},
                    { acfDownloadManagementTableColumns.First(x => x.Key.Equals("Error Description")).Value, "" },
                    { "pkt", "1" }
                };

                dictObj = dictInsert;
                // Insert must report exactly one row; any other result throws, and the caller logs
                // it.
                if (1 != baseDb.Insert(ref dictObj, ref acfDownloadManagementTableMapping))
                {
                    throw new Exception("Could not insert new rec in table: " + AcfDownloadManagementTableName);
                }
            } finally
            {
                // Clears whichever dictionary dictObj refers to at that point: the filter on early
                // return, otherwise the insert values.
                dictObj.Clear();
            }
        }

        /// <summary>
        /// Removes the entries for a source row by table, JSON key and, for per-company tables,
        /// company. It does nothing when no entry matches.
        /// </summary>
        static void ProcessDeleteSingleRow(ref TableMapping acfDownloadManagementTableMapping,
            ref Dictionary<string, string> acfDownloadManagementTableColumns, ref TableMapping sourceTableMap,
            string jsonPk)
        {
            var baseDb = LocalDatabaseSwitch.GetInstance(DatabaseType.Sync);
            var dictObj = new Dictionary<string, object>
            {
                { acfDownloadManagementTableColumns.First(x => x.Key.Equals("PK")).Value, jsonPk },
                { acfDownloadManagementTableColumns.First(x => x.Key.Equals("Table Id")).Value, sourceTableMap.Name}
            };

            var sourceTableNameCleared = sourceTableMap.TechnicalCompanySuffix?.Replace("$", "");

            if (sourceTableMap.DataPerCompany)
            {
                dictObj.Add(acfDownloadManagementTableColumns.First(x => x.Key.Equals("Company Name")).Value, sourceTableNameCleared);
            }

            try
            {
                var numberOfRows = (int)baseDb.ExecuteScalarSqlScript("select count(*) from \"" + acfDownloadManagementTableMapping.Name + "\" where " + string.Join(" AND ", dictObj.Select(x => "\"" + x.Key + "\"=?").ToArray()), dictObj.Select(x => x.Value).ToArray());
                if (numberOfRows == 0)
                {
                    return;
                }

                // DeleteDirect must report exactly one row removed; any other count throws, and
                // the caller logs it.
                if (1 != baseDb.DeleteDirect(ref dictObj, ref acfDownloadManagementTableMapping))
                {
                    throw new Exception("Could not delete rec in table: " + AcfDownloadManagementTableName);
                }
            } finally
            {
                dictObj.Clear();
            }
        }


        /// <summary>
        /// A second call while Active is set does nothing, so only one processing loop is started.
        /// </summary>
        internal static void StartDownloadTasks()
        {
            if (Active)
            {
                return;
            }

            Active = true;
            // Format "N" gives 32 hex digits with no hyphens.
            ExecutionId = Guid.NewGuid().ToString("N");
            // Reset and first pass run together in one queued job, so entries left "in progress"
            // by an earlier run are reopened before any is picked.
            TaskBackgroundSwitch.GetInstance(DatabaseType.Sync).SaveProcessInQueue(() =>
            {
                ResetAllTask();
                ProcessOpenAsyncDownloadEntries();
            }, PqMsgPriority.Medium);
        }

        internal static void StopDownloadTasks()
        {
            Active = false;
        }

        /// <summary>
        /// Public reset; it refuses to run while the loop is active, because resetting Status would
        /// reopen entries whose downloads are still pending.
        /// </summary>
        internal static bool ResetAllTasks()
        {
            if (Active)
            {
                throw new Exception("Async download is currently running, please stop it first!");
            }

            return ResetAllTask();
        }

        static bool ResetAllTask()
        {
            using BaseTable bt = new BaseTable(AcfDownloadManagementTableName);
            // The && stops at the first ModifyAll that fails, so later columns then keep their
            // values and false is returned.
            return bt.ModifyAll("Error Count", 0) &&
                   bt.ModifyAll("Retry after", DateTime.MinValue) &&
                   bt.ModifyAll("Status", 0);
        }

        /// <summary>
        /// Status 0 marks an open entry.
        /// </summary>
        internal static int GetOpenDownloadCount()
        {
            using BaseTable bt = new BaseTable(AcfDownloadManagementTableName);
            bt.SetRange("Status", 0);
            return bt.Count();
        }

        /// <summary>
        /// Counts entries that have failed at least once, whatever their status.
        /// </summary>
        internal static int GetFailureDownloadCount()
        {
            using BaseTable bt = new BaseTable(AcfDownloadManagementTableName);
            bt.SetFilter("Error Count", ">%1", 0);
            return bt.Count();
        }

        internal static int GetAllDownloadCount()
        {
            try
            {
                // The existence check takes the Base64 form of the name and returns 0 on a missing
                // table or any exception instead of throwing.
                if (LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).CheckTableExist(AcfDownloadManagementTableNameAsBase64) ==
                    1)
                {
                    using var bt = new BaseTable(AcfDownloadManagementTableName);
                    return bt.Count();
                }

                Debugger.WriteLine(LoggingType.AsyncDownloadManagement,
                    "GetAllDownloadCount, could not find table:" + AcfDownloadManagementTableName);

            }
            catch (Exception e)
            {
                Debugger.WriteLine(LoggingType.AsyncDownloadManagement,
                    "GetAllDownloadCount, exception:" + e.Message + ", stack:" + e.StackTrace);
            }

            return 0;
        }


        /// <summary>
        /// One pass of the download loop. It re-queues itself while an update runs, starts at most
        /// two downloads, and each finished download queues the next pass.
        /// </summary>
        private static void ProcessOpenAsyncDownloadEntries()
        {
            if(!Active)
            {
                return;
            }

            // Deferring instead of waiting keeps the queue moving while
            // ProcessRowForSingleFieldUpdate holds the flag.
            if (_updateDbIsInProgress)
            {
                TaskBackgroundSwitch.GetInstance(DatabaseType.Sync).SaveProcessInQueue(ProcessOpenAsyncDownloadEntries, PqMsgPriority.Medium);
                return;
            }

            // Without a network provider there is no pass and no re-queue, so the loop ends here
            // until StartDownloadTasks is called again after a stop.
            if (AppModel.Singleton?.NetworkManager?.GetCurrentNetworkForAsyncDownload == null)
            {
                Debugger.WriteLine(LoggingType.AsyncDownloadManagement,
                    "ProcessOpenAsyncDownloadEntries, function: GetCurrentNetworkForAsyncDownload, is null");
                return;
            }
            try
            {
                var numberProcessedObj = 0;
                var currentNetwork = AppModel.Singleton.NetworkManager.GetCurrentNetworkForAsyncDownload();

                Debugger.WriteLine(LoggingType.AsyncDownloadManagement, string.Format("ProcessOpenAsyncDownloadEntries, start for available network: {0}", currentNetwork));
                using BaseTable bt = new BaseTable(AcfDownloadManagementTableName);
                // This count is sent to the main menu, and a value of zero ends the run by
                // clearing Active.
                bt.SetRange("Status");
                var currentCount = bt.Count();

                //Update nav shortcut
                TaskBackgroundSwitch.GetInstance(DatabaseType.Sync).SaveProcessInQueue(() =>
                {
                    AppModel.Singleton.SyncModel.UpdateMainMenuSimpleSyncOpenDownloadStatus(currentCount);
                }, PqMsgPriority.Medium);

                if (currentCount == 0)
                {
                    Active = false;
                    return;
                }

                bt.SetRange("Status",1);//In Progress
                var currentCountInProgress = bt.Count();
                // With two or more in progress this pass returns. The finishing downloads each
                // queue a new pass.
                if (currentCountInProgress >= 2)
                {
                    return;
                }

                // Candidates are open entries whose retry time has passed and whose "Minimum
                // Network Speed" value is at least the current network value.
                bt.SetRange("Status", 0); //Open
                bt.SetFilter("Retry after", "<%1", DateTime.Now);
                bt.SetFilter("Minimum Network Speed", ">=%1", currentNetwork);
                if (bt.FindFirst())
                {
                    do
                    {
                        // The contract is built inside the loop, so each queued step captures its
                        // own entry's values.
                        var contract = new AsyncDataDownloadContract()
                        {
                            FieldId = (string)bt.GetValue("Field Id"),
                            TableId = (string)bt.GetValue("Table Id"),
                            Pk = (string)bt.GetValue("PK"),
                            UserDeviceId = Session.GetInstance().BrarariaUserDeviceID,
                            VirtualFieldName = (string)bt.GetValue("Virtual Field Name"),
                            CompanyName = (string)bt.GetValue("Company Name"),
                            ExecutionId = ExecutionId
                        };

                        if (_updateDbIsInProgress)
                        {
                            TaskBackgroundSwitch.GetInstance(DatabaseType.Sync).SaveProcessInQueue(ProcessOpenAsyncDownloadEntries, PqMsgPriority.Medium);
                            return;
                        }

                        // The HTTP request is started from a separate queued step, so this loop
                        // only marks entries and does not wait on the network.
                        TaskBackgroundSwitch.GetInstance(DatabaseType.Sync).SaveProcessInQueue(StartDownloadStep, PqMsgPriority.Medium);
                        void StartDownloadStep()
                        {
                            if (_updateDbIsInProgress)
                            {
                                TaskBackgroundSwitch.GetInstance(DatabaseType.Sync).SaveProcessInQueue(StartDownloadStep, PqMsgPriority.Medium);
                                return;
                            }
                            Debugger.WriteLine(LoggingType.AsyncDownloadManagement, "Start download for TableId:" + contract.TableId + ", FieldId:" + contract.FieldId + ", Pk:" + contract.Pk);
                            //Start async download
                            new HttpClientConnector().GetRemoteFileForAsyncDataDownload(contract, (httpGeneralState,
                                bytes, exception, asyncDataDownloadContractResult) =>
                            {
                                // Both branches queue FinishDownloadStep; FinishDownloadStep
                                // checks the flag again itself before touching the table.
                                if (_updateDbIsInProgress)
                                {
                                    TaskBackgroundSwitch.GetInstance(DatabaseType.Sync).SaveProcessInQueue(FinishDownloadStep, PqMsgPriority.Medium);
                                    return;
                                }
                                //The download is finished (sucessfully or with error), continue to next entry
                                TaskBackgroundSwitch.GetInstance(DatabaseType.Sync).SaveProcessInQueue(FinishDownloadStep, PqMsgPriority.Medium);
                                void FinishDownloadStep()
                                {
                                    if (_updateDbIsInProgress)
                                    {
                                        TaskBackgroundSwitch.GetInstance(DatabaseType.Sync).SaveProcessInQueue(FinishDownloadStep, PqMsgPriority.Medium);
                                        return;
                                    }

                                    using BaseTable bt = new BaseTable(AcfDownloadManagementTableName);
                                    // The entry is found again by the field, table and key echoed
                                    // back in the result contract.
                                    bt.SetRange("Field Id", asyncDataDownloadContractResult.FieldId);
                                    bt.SetRange("Table Id", asyncDataDownloadContractResult.TableId);
                                    bt.SetRange("PK", asyncDataDownloadContractResult.Pk);
                                    if (bt.FindFirst()) //Set open
                                    {
                                        // The failure values are set first. On success the entry
                                        // is deleted, and any failure path saves them with Modify.
                                        var errorCount = (int)bt.GetValue("Error Count") + 1;
                                        bt.SetValue("Status", 0); //open
                                        bt.SetValue("Error Count", errorCount);

                                        // The backoff grows 30 seconds per error. The third
                                        // failure gives an error count of 3 and a retry 90 seconds
                                        // from now.
                                        var extensionMinutes = errorCount * 30;

                                        bt.SetValue("Retry after", DateTime.Now.AddSeconds(extensionMinutes));

                                        switch (httpGeneralState)
                                        {
                                            case HttpClientConnector.HttpState.Success: //Delete from table
                                                try
                                                {
                                                    var sourceMap =
                                                        LocalDatabaseSwitch.GetInstance(DatabaseType.Main).GetMappingPerTechnicalName(asyncDataDownloadContractResult.TableId);

                                                    // The stored JSON key becomes the update dictionary,
                                                    // and the downloaded bytes are added under the field
                                                    // name, giving key columns plus one field.
                                                    var pk = JsonConvert.DeserializeObject<Dictionary<string, object>>(asyncDataDownloadContractResult.Pk);
                                                    pk.Add(asyncDataDownloadContractResult.FieldId, bytes);
                                                    Debugger.WriteLine(LoggingType.AsyncDownloadManagement,
                                                        $"Download finished for TableId:{asyncDataDownloadContractResult.TableId}, FieldId:{asyncDataDownloadContractResult.FieldId}, PkJson:{asyncDataDownloadContractResult.Pk}, with received bytes: {bytes.Length}");
                                                    // The write goes to the database that the source
                                                    // mapping targets, which may differ from the Sync
                                                    // database this table lives in.
                                                    LocalDatabaseSwitch.GetInstance(sourceMap.DatabaseTarget).SingleFieldUpdateWithLock(ref pk, ref sourceMap);
                                                    pk.Clear();

                                                    // The entry is removed only after the field write
                                                    // returns; if the write throws, the catch keeps it
                                                    // open with the error.
                                                    bt.Delete(false, false);
                                                }
                                                catch (Exception e)
                                                {
                                                    if (!string.IsNullOrEmpty(e?.Message))
                                                    {
                                                        // Messages longer than 250 characters are cut to
                                                        // their first 249.
                                                        bt.SetValue("Error Description", e.Message.Length > 250 ? e.Message.Substring(0, 249) : e.Message);
                                                    }

                                                    bt.Modify(false, false);
                                                }
                                                break;
                                            case HttpClientConnector.HttpState.ResetClient:
                                                // Clearing Active makes the pass queued below return
                                                // at once, so the loop stops after this entry.
                                                Active = false;
                                                bt.SetValue("Error Description", "Brararia DLS, wrong server, sync is necessary");
                                                bt.Modify(false, false);
                                                break;
                                            case HttpClientConnector.HttpState.Failure:
                                                if (!string.IsNullOrEmpty(exception?.Message))
                                                {
                                                    bt.SetValue("Error Description", exception.Message.Length > 250 ? exception.Message.Substring(0,249) : exception.Message);
                                                }

                                                bt.Modify(false, false);
                                                break;
                                        }
                                    }

                                    // Queued even when the entry was not found, so each finished
                                    // download keeps the loop going.
                                    TaskBackgroundSwitch.GetInstance(DatabaseType.Sync).SaveProcessInQueue(ProcessOpenAsyncDownloadEntries, PqMsgPriority.Medium);
                                }
                            });
                        }

                        numberProcessedObj++;
                        // Marking the entry in progress takes it out of the Status 0 range, so the
                        // next FindFirst in the while test returns a different open entry.
                        bt.SetValue("Status", 1); //In progress
                        bt.Modify(false, false);


                        // At most two downloads are started per pass.
                        if (numberProcessedObj >= 2)
                        {
                            break;
                        }
                    } while (bt.FindFirst());
                }
                else
                {
                    Debugger.WriteLine(LoggingType.AsyncDownloadManagement,
                        "ProcessOpenAsyncDownloadEntries, no open entries found for download");
                }
            }
            catch (Exception e)
            {
                Debugger.WriteLine(LoggingType.AsyncDownloadManagement,
                    "ProcessRowForSingleFieldUpdate, exception:" + e.Message + ", stack:" + e.StackTrace);
            }
        }
    }
}
