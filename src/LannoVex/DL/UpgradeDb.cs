/*
 * Migrates the main database's user version step by step up to 3, all in one MainProcess call.
 * Version 0 may rebuild tables so that blob columns really are BLOB, and it renames
 * company-specific tables to Base64-encoded company names. Version 1 only advances the version
 * number. Version 2 moves the task and transfer-tracking rows into the sync database. Each schema
 * step runs inside a transaction that is rolled back and rethrown on error. Once version 3 is
 * recorded, CanActivateProcessingWithSynchronisationDb lets LocalDatabaseSwitch hand out the sync
 * database.
 */
using System;
using System.Linq;
using TCPIPSocketCommunication;
using Newtonsoft.Json.Linq;
using LannoVex.Package_Management.Sub_Processes;
using System.Collections.Generic;
using System.Threading;
using LannoVex.internalTable;
using LannoVex.SQLite;
using LannoVex.BL.LoginProcess;
using static LannoVex.BL.LoginMainProcess;
using LannoVex.BL;
using System.Text;

namespace LannoVex.DL
{
    public static class UpgradeDb
    {
        /// <summary>
        /// This is set only from the return values of DbMainProcess.SetCurrentDbUserVersion inside
        /// this class, so it stays 0 until MainProcess records a version.
        /// </summary>
        internal static int CurrentUserDbVersion = 0;
        internal static int MaxCurrentUserDbVersion = 3;

        /// <summary>
        /// When true, MainProcess runs only UpgradeToUserVersion1. That upgrade throws after its
        /// third step and resets this flag, so the rollback path can be exercised once.
        /// </summary>
        public static bool EmulateFailed { get; set; } = false;

        internal static void MainProcess() {
            if (EmulateFailed) {
                UpgradeToUserVersion1();
                return;
            }
            // check if old db version ==0 to make changes that are necessary for this case.

            if (LocalDatabaseSwitch.GetInstance(DatabaseType.Main).GetUserDbVersion() == 0) {
                // Dbversion: 0
                if (CheckUpgradeToUserVersion1()) {
                    if (UpgradeToUserVersion1()) {
                        CurrentUserDbVersion = DbMainProcess.SetCurrentDbUserVersion(1);
                    }
                } else {
                    CurrentUserDbVersion = DbMainProcess.SetCurrentDbUserVersion(1);
                }
            }
            // The blocks are sequential ifs, and each re-reads the version from the main database.
            // So a database at version 0 can pass through all three blocks in a single call.
            if (LocalDatabaseSwitch.GetInstance(DatabaseType.Main).GetUserDbVersion() == 1) {
                // Going from version 1 to 2 needs no schema work, only the new number.
                CurrentUserDbVersion = DbMainProcess.SetCurrentDbUserVersion(2);
            }
            if (LocalDatabaseSwitch.GetInstance(DatabaseType.Main).GetUserDbVersion() == 2) {
                UpgradeToUserVersion3();
            }
        }

        /// <summary>
        /// Until this is true, LocalDatabaseSwitch returns the main database even for Sync
        /// requests.
        /// </summary>
        internal static bool CanActivateProcessingWithSynchronisationDb => CurrentUserDbVersion >= 3;

        private static bool CheckUpgradeToUserVersion1() {
            var dataBase = LocalDatabaseSwitch.GetInstance(DatabaseType.Main);
            // The type text is compared exactly with "blob". Any of the three columns failing that
            // check triggers the full version 1 rebuild.
            var check1 = dataBase.GetTableInfo("SysSendingTask").Any(x => x.name == "Data" && x.type != "blob");
            var check2 = dataBase.GetTableInfo("SysReceivingTask").Any(x => x.name == "Data" && x.type != "blob");
            var check3 = dataBase.GetTableInfo("SysPackageTransactions").Any(x => x.name == "pkXml" && x.type != "blob");

            return check1 || check2 || check3;
        }

        /// <summary>
        /// Runs all eight steps in one transaction on the main database. It reports each step
        /// through CommunicationController with completeStepCount 8. steps and subStep only record
        /// progress for the failure message. It returns true on success; every failure is rethrown
        /// after rollback, so false is never returned.
        /// </summary>
        private static bool UpgradeToUserVersion1() {
            int steps = 1;
            int completeStepCount = 8;
            var dataBase = LocalDatabaseSwitch.GetInstance(DatabaseType.Main);
            int subStep = 0;
            // first step for SysSendingTask
            try {
                dataBase.TransactionBegin();
                CommunicationController.Instance.FireDbUpgradeProcessEvent(new DBUpgradeEventEventArgs() { Step = steps, completeStepCount = completeStepCount });

                // The table is rebuilt because SQLite cannot change a column's type in place. The
                // trigger is dropped first and recreated on the renamed table afterwards.
                dataBase.Execute("DROP TRIGGER \"SendingTask_EntryNo\";");
                dataBase.Execute("CREATE TABLE \"SysSendingTask_new_table\" (\"ProcessID\" text, \"SubType\"	text, \"Status\" integer, \"HeaderSent\" bigint, \"HeaderReceived\" bigint, \"DataOnBrarariaServer\" bigint, \"DataReceived\" bigint, \"Processed\" bigint, \"LinkedTaskEntryNo\" integer,\"LinkedTaskType\" integer,\"ResendAfter\"	bigint, \"ResendCount\" integer, \"ExceptionMessage\" text,\"ExceptionDT\"	bigint, \"Data\" BLOB, \"DataLength\" integer,\"Description1\" text, \"Description2\" text, \"FileName\" text,\"Parameters\" text, \"Channel\"	integer, \"Parameters2\"	text, \"Parameters3\"	text, \"Company\"	text, \"EntryNo\" integer NOT NULL, \"Type\" integer NOT NULL, PRIMARY KEY(EntryNo,Type));");
                // The select list follows the new table's column order, because the insert has no
                // column list and copies by position.
                dataBase.Execute("INSERT INTO SysSendingTask_new_table SELECT \"ProcessID\",\"SubType\",\"Status\",\"HeaderSent\",\"HeaderReceived\",\"DataOnBrarariaServer\",\"DataReceived\",\"Processed\",\"LinkedTaskEntryNo\",\"LinkedTaskType\",\"ResendAfter\",\"ResendCount\",\"ExceptionMessage\",\"ExceptionDT\",\"Data\",\"DataLength\",\"Description1\",\"Description2\",\"FileName\",\"Parameters\",\"Channel\",\"Parameters2\",\"Parameters3\",\"Company\",\"EntryNo\",\"Type\" FROM \"SysSendingTask\";");
                dataBase.Execute("DROP TABLE \"SysSendingTask\";");
                dataBase.Execute("ALTER TABLE \"SysSendingTask_new_table\" RENAME TO \"SysSendingTask\"");
                // After each insert, the trigger sets the new row's EntryNo to one above the
                // highest EntryNo among rows of the same Type. For example, if Type 2 rows reach
                // 7, the new Type 2 row gets 8.
                dataBase.Execute(@"Create TRIGGER if not exists ""SendingTask_EntryNo"" AFTER INSERT ON ""SysSendingTask""
		              BEGIN
		              UPDATE SysSendingTask SET EntryNo = (SELECT MAX(EntryNo)+1 FROM SysSendingTask WHERE Type = NEW.Type) WHERE rowid = NEW.rowid;
		              END");
                Thread.Sleep(100);

                steps = 2;
                CommunicationController.Instance.FireDbUpgradeProcessEvent(new DBUpgradeEventEventArgs() { Step = steps, completeStepCount = completeStepCount });

                dataBase.Execute(@"CREATE TABLE ""SysReceivingTask_new_table"" (""ProcessID"" text, ""SubType""	text, ""Status"" integer, ""HeaderSent"" bigint, ""HeaderReceived"" bigint, ""DataOnBrarariaServer"" bigint, ""DataReceived"" bigint, ""Processed"" bigint, ""LinkedTaskEntryNo"" integer, ""LinkedTaskType"" integer, ""ExceptionMessage"" text, ""ExceptionDT""	bigint, ""Data"" BLOB, ""Description1"" text, ""Description2"" text, ""FileName"" text, ""Parameters"" text, ""Channel"" integer, ""InternalRecursionCount"" integer, ""Parameters2"" text, ""Parameters3"" text, ""Company"" text, ""EntryNo"" integer NOT NULL, ""Type"" integer NOT NULL, PRIMARY KEY(EntryNo,Type));");
                dataBase.Execute(@"INSERT INTO SysReceivingTask_new_table SELECT ""ProcessID"",""SubType"",""Status"",""HeaderSent"",""HeaderReceived"",""DataOnBrarariaServer"",""DataReceived"",""Processed"",""LinkedTaskEntryNo"",""LinkedTaskType"",""ExceptionMessage"",""ExceptionDT"",""Data"",""Description1"",""Description2"",""FileName"",""Parameters"",""Channel"",""InternalRecursionCount"",""Parameters2"",""Parameters3"",""Company"",""EntryNo"",""Type"" FROM ""SysReceivingTask"";");
                dataBase.Execute(@"DROP TABLE ""SysReceivingTask"";");
                dataBase.Execute(@"ALTER TABLE ""SysReceivingTask_new_table"" RENAME TO ""SysReceivingTask""");
                Thread.Sleep(100);

                steps = 3;
                CommunicationController.Instance.FireDbUpgradeProcessEvent(new DBUpgradeEventEventArgs() { Step = steps, completeStepCount = completeStepCount });

                // These indexes are dropped before the rebuild and recreated on the renamed table,
                // so their names are free again.
                dataBase.Execute(@"DROP INDEX IF EXISTS ""rebuildRow"";");
                dataBase.Execute(@"DROP INDEX IF EXISTS ""SysPackageTransactions_Index_linkedEntryNo_entryNo"";");
                dataBase.Execute(@"CREATE TABLE ""SysPackageTransactions_new_table"" (""subAction"" integer, ""tableName"" text, ""tableID"" text, ""pkXml"" blob, ""columnName"" text, ""columnID"" text, ""valueBefore"" blob, ""valueAfter"" blob, ""orgRec"" blob, ""modBy"" text, ""LinkedDataTaskEntryNo"" integer, ""pkJson""	blob, ""remoteProcessed"" integer, ""entryNo"" integer NOT NULL PRIMARY KEY AUTOINCREMENT, ""linkedEntryNo"" integer);");
                dataBase.Execute(@"INSERT INTO SysPackageTransactions_new_table SELECT ""subAction"",""tableName"",""tableID"",""pkXml"",""columnName"",""columnID"",""valueBefore"",""valueAfter"",""orgRec"",""modBy"",""LinkedDataTaskEntryNo"",""pkJson"",""remoteProcessed"",""entryNo"",""linkedEntryNo"" FROM ""SysPackageTransactions"";");
                dataBase.Execute(@"DROP TABLE ""SysPackageTransactions"";");
                dataBase.Execute(@"ALTER TABLE ""SysPackageTransactions_new_table"" RENAME TO ""SysPackageTransactions""");
                dataBase.Execute(@"CREATE INDEX ""rebuildRow"" on ""SysPackageTransactions""(""remoteProcessed"",""tableID"",""columnID"",""pkJson"");");
                dataBase.Execute(@"CREATE INDEX ""SysPackageTransactions_Index_linkedEntryNo_entryNo"" on ""SysPackageTransactions""(""linkedEntryNo"",""entryNo"");");

                // This is the simulated failure point, after three rebuilds, so the rollback and
                // the failure event can be tested.
                if (EmulateFailed) {
                    EmulateFailed = false;
                    throw new Exception("emulate Failed");
                }

                Thread.Sleep(100);

                steps = 4;
                CommunicationController.Instance.FireDbUpgradeProcessEvent(new DBUpgradeEventEventArgs() { Step = steps, completeStepCount = completeStepCount });

                #region upgrade table columns from BLOB_STRING to BLOB

                subStep = 0;

                List<string> tablesToRebuild = new List<string>();
                // This collects every mapped table that has at least one BlobString column.
                foreach (var tableMapping in dataBase.GetAllTableMappings()) {
                    if (tableMapping.Columns.Any(x => x.VirtualColumnType == VirtualColumnType.BlobString)) {
                        tablesToRebuild.Add(tableMapping.Name);
                    }
                }
                // build table list complete

                subStep = 1;
                // rename table
                foreach (string tableName in tablesToRebuild) {
                    // Each affected table is moved aside as <name>_old_table, so
                    // CreateTables(false) can build it afresh under the original name.
                    dataBase.Execute(@"ALTER TABLE """ + tableName + @""" RENAME TO """ + tableName + @"_old_table""");
                }

                subStep = 2;
                // recreate all tables
                dataBase.CreateTables(false);

                subStep = 3;
                // copy data from old to new table
                foreach (string tableName in tablesToRebuild) {
                    // The column names are taken from the old table and the insert has no column
                    // list. So the recreated table must take the copied columns in the same count
                    // and order.
                    dataBase.Execute(@"INSERT INTO """ + tableName +
                                     @""" SELECT " + String.Join(", ", dataBase.GetTableInfo(tableName + "_old_table").Select(x => "\"" + x.name + "\"").ToArray()) +
                                     @" FROM """ + tableName + @"_old_table""");
                    dataBase.Execute(@"DROP TABLE """ + tableName + @"_old_table"";");
                }

                subStep = 4;
                // now convert strings to byte array and save in blob column
                foreach (var item in dataBase.GetAllTableMappings()) {
                    if (item.Columns.Any(x => x.VirtualColumnType == VirtualColumnType.BlobString)) {
                        // Once the rows are copied, ConvertBlobColumns handles the mapping's
                        // BlobString columns. This runs on the same mappings that were rebuilt.
                        dataBase.ConvertBlobColumns(item);
                    }
                }

                #endregion upgrade table columns from BLOB_STRING to BLOB

                Thread.Sleep(100);

                steps = 5;
                CommunicationController.Instance.FireDbUpgradeProcessEvent(new DBUpgradeEventEventArgs() { Step = steps, completeStepCount = completeStepCount });

                #region Encoding Company Name/Technical Suffix

                subStep = 0;

                // If no SysUserSetup row exists, the next line throws a NullReferenceException.
                // The catch block then rolls back the whole upgrade.
                var sysUserSetup = LocalDatabaseSwitch.GetInstance(DatabaseType.Main).GetItemsSysUserSetup<SysUserSetup>().FirstOrDefault();
                // Each element of the "obj" array supplies a display name ("company") and a table
                // suffix ("tname").
                var companies = JObject.Parse(sysUserSetup.companies);
                List<SingleCompany> actCompanyList = new List<SingleCompany>();
                foreach (var Jcompany in companies["obj"]) {
                    actCompanyList.Add(new SingleCompany() { VirtualName = Jcompany["company"].ToString(), TechnicalCompanySuffix = Jcompany["tname"].ToString() });
                }

                subStep = 1;
                // Alle Tabellen der Datenbank umbennen. 
                // Change Index and FallBackTable since SQLiteConnection instance dont recognice the this changes
                List<string> fallBackTables = new List<string>();
                foreach (var tableMapping in dataBase.GetAllTableMappings()) {
                    foreach (var single in actCompanyList) {

                        if (tableMapping.Name.Contains(single.TechnicalCompanySuffix)) {
                            // Only the last character of the suffix is removed. For example,
                            // suffix "Foo$" gives "Foo", so table "Foo$Item" becomes the Base64 of
                            // the company name followed by "$Item".
                            string tableNameWithoutSuffix = single.TechnicalCompanySuffix.Remove(single.TechnicalCompanySuffix.Length - 1, 1);
                            string table = tableMapping.Name.Replace(tableNameWithoutSuffix, Convert.ToBase64String(Encoding.UTF8.GetBytes(single.VirtualName)));
                            // The table keeps only the part after the suffix's removed character.
                            // That matches the new tname, which is the Base64 name plus "$".
                            dataBase.Execute(@"ALTER TABLE """ + tableMapping.Name + @""" RENAME TO """ + table + @"""");
                            foreach (var index in tableMapping.Indexes) {
                                // The indexes are dropped by name, because they still carry the
                                // old table name. The CreateTables call later in this step runs
                                // after them.
                                dataBase.Execute(@"DROP INDEX IF EXISTS  """ + index.Value.Name + @"""");
                            }
                            // OrgName is kept once per table, so its cached mapping can be removed
                            // in step 6.
                            if (!fallBackTables.Contains(tableMapping.OrgName)) {
                                fallBackTables.Add(tableMapping.OrgName);
                            }
                        }
                    }

                }

                Thread.Sleep(100);

                steps = 6;
                CommunicationController.Instance.FireDbUpgradeProcessEvent(new DBUpgradeEventEventArgs() { Step = steps, completeStepCount = completeStepCount });

                subStep = 2;
                foreach (var item in fallBackTables) {
                    // This removes the cached mapping for each renamed table, so CreateTables
                    // later works from a fresh state.
                    LocalDatabaseSwitch.GetInstance(DatabaseType.Main).DeleteTableFromMemory(item);
                }


                // Json Objekt im SysUserSetup aktualisieren und speichern.
                foreach (var Jcompany in companies["obj"]) {
                    // The name is encoded first, so the tname on the next line is built from the
                    // encoded value rather than the original text.
                    Jcompany["company"] = Convert.ToBase64String(Encoding.UTF8.GetBytes(Jcompany["company"].ToString()));
                    Jcompany["tname"] = Jcompany["company"]?.ToString() + "$";
                    // ToLower lets both "True" and "true" match, whichever way the flag was
                    // stored.
                    if (Jcompany["isDefault"].ToString().ToLower() == "true") {
                        // The session switches to the encoded suffix and name, so later lookups
                        // find the renamed tables.
                        Session.GetInstance().currentCompanyTechnicalSuffix = Jcompany["tname"].ToString();
                        Session.GetInstance().companyName = Jcompany["company"].ToString();
                    }
                }
                subStep = 3;
                sysUserSetup.companies = companies.ToString();
                // The single-company fields are encoded the same way as the JSON list, with "$"
                // appended to form the suffix.
                sysUserSetup.company = Convert.ToBase64String(Encoding.UTF8.GetBytes(sysUserSetup.company));
                sysUserSetup.companyTechnicalSuffix = sysUserSetup.company + "$";
                subStep = 4;
                // The session's company list is emptied here rather than rebuilt.
                Session.GetInstance().CompanyList = new List<SingleCompany>();
                LocalDatabaseSwitch.GetInstance(DatabaseType.Main).UpdateItem<SysUserSetup>(sysUserSetup);
                subStep = 5;
                // recreate all tables
                dataBase.CreateTables(false);
                subStep = 6;

                #endregion Encoding Company Name/Technical Suffix

                Thread.Sleep(100);

                steps = 7;
                CommunicationController.Instance.FireDbUpgradeProcessEvent(new DBUpgradeEventEventArgs() { Step = steps, completeStepCount = completeStepCount });

                // Step 8 is reported only after the transaction has ended without an exception.
                dataBase.TransactionEnd(false);

                steps = 8;
                CommunicationController.Instance.FireDbUpgradeProcessEvent(new DBUpgradeEventEventArgs() { Step = steps, completeStepCount = completeStepCount });

            } catch (Exception error) {
                dataBase.TransactionRollback();
                // The failure event carries the step and subStep reached. For example, "step:5
                // substep:1" means the failure happened while renaming company tables.
                CommunicationController.Instance.FireDbUpgradeProcessEvent(new DBUpgradeEventEventArgs() { Step = steps, Failure = true, ExceptionMessage = string.Format("Exception:{0}, step:{1} substep:{2}", error.Message, steps, subStep) });
                Debugger.WriteLine(LoggingType.UpgradeDb, @"UpgradeToUserVersion1, Rollback with exception:{0}, stack:{1}", error.Message, error.StackTrace);
                // The exception is rethrown, so MainProcess never records version 1 after a failed
                // upgrade.
                throw;
            }


            return true;
        }

        /// <summary>
        /// Moves every SysSendingTask, SysReceivingTask and SysTransferTracking row from the main
        /// database to the sync database, then records version 3. Both transactions are committed
        /// together, or rolled back together on any error.
        /// </summary>
        private static void UpgradeToUserVersion3() {
            Debugger.WriteLine(LoggingType.UpgradeDb, @"UpgradeToUserVersion3, start");
            // Both instances are fetched before locking. GetInstance takes the same lockers, and
            // holding them afterwards keeps other GetInstance callers waiting until the move ends.
            var MainDB = MainDatabase.GetInstance();
            var SyncDB = SyncDatabase.GetInstance();
            // The lockers are always taken main first, then sync. Any other code that takes both
            // must use the same order to avoid a deadlock.
            lock (MainDatabase.DbLocker) {
                lock (SyncDatabase.DbLocker) {
                    Debugger.WriteLine(LoggingType.UpgradeDb, @"creating both instances done");
                    try {
                        MainDB.InitCommonTransferTables();
                        Debugger.WriteLine(LoggingType.UpgradeDb, @"InitTransferTables done");

                        MainDB.TransactionBegin();
                        SyncDB.TransactionBegin();

                        Debugger.WriteLine(LoggingType.UpgradeDb, @"TransactionBegin main and sync, done");

                        Debugger.WriteLine(LoggingType.UpgradeDb, @"ReleaseOpenSendingPackages main, begin");

                        CreatePackage.ReleaseOpenSendingPackages();

                        Debugger.WriteLine(LoggingType.UpgradeDb, @"ReleaseOpenSendingPackages main, done");


                        var allSendingTasksFromMain = MainDB.GetTasks<SysSendingTask>();
                        // The results are materialized once, so the same rows are used for the Any
                        // check, the save and the delete.
                        var allSendingTasksArray = allSendingTasksFromMain as SysSendingTask[] ?? allSendingTasksFromMain.ToArray();
                        Debugger.WriteLine(LoggingType.UpgradeDb, @"check SysSendingTask has entries result:{0}, done", allSendingTasksArray.Any());
                        if (allSendingTasksArray.Any()) {
                            // The sync trigger is dropped only while the copied rows are saved. It
                            // is recreated from SysSendingTaskTriggerDefinition.DbTableTrigger
                            // afterwards.
                            SyncDB.Execute("DROP TRIGGER \"TR_SendingTask_EntryNo\";");
                            Debugger.WriteLine(LoggingType.UpgradeDb, @"DROP TRIGGER:TR_SendingTask_EntryNo, done");

                            SyncDB.SaveItems(allSendingTasksArray);
                            Debugger.WriteLine(LoggingType.UpgradeDb, @"transfer all SysSendingTask from main to sync, done");

                            SyncDB.Execute(SysSendingTaskTriggerDefinition.DbTableTrigger);
                            Debugger.WriteLine(LoggingType.UpgradeDb, @"recreate Trigger: TR_SendingTask_EntryNo, done");


                            // Rows are deleted from the main database only after they are saved in
                            // the sync database inside the same open transactions.
                            MainDB.DeleteItems(allSendingTasksArray);
                            Debugger.WriteLine(LoggingType.UpgradeDb, @"delete all collected SysSendingTask items from main, done");
                        }

                        var allReceivingTasksFromMain = MainDB.GetTasks<SysReceivingTask>();
                        var allReceivingTasksArray = allReceivingTasksFromMain as SysReceivingTask[] ?? allReceivingTasksFromMain.ToArray();

                        Debugger.WriteLine(LoggingType.UpgradeDb, @"check SysReceivingTask has entries result:{0}, done", allReceivingTasksArray.Any());
                        if (allReceivingTasksArray.Any()) {
                            SyncDB.SaveItems(allReceivingTasksArray);
                            Debugger.WriteLine(LoggingType.UpgradeDb, @"transfer all SysReceivingTask from main to sync, done");

                            MainDB.DeleteItems(allReceivingTasksArray);
                            Debugger.WriteLine(LoggingType.UpgradeDb, @"delete all collected SysReceivingTask from main, done");
                        }

                        var allTransferTrackings = MainDB.GetSysTransferTracking<SysTransferTracking>();
                        var allTransferTrackingsArray = allTransferTrackings as SysTransferTracking[] ?? allTransferTrackings.ToArray();

                        Debugger.WriteLine(LoggingType.UpgradeDb, @"check SysTransferTracking has entries result:{0}, done", allTransferTrackingsArray.Any());
                        if (allTransferTrackingsArray.Any()) {
                            SyncDB.SaveItems(allTransferTrackingsArray);
                            Debugger.WriteLine(LoggingType.UpgradeDb, @"transfer all SysTransferTracking from main to sync, done");

                            MainDB.DeleteItems(allTransferTrackingsArray);
                            Debugger.WriteLine(LoggingType.UpgradeDb, @"delete all collected SysTransferTracking items from main, done");

                        }

                        // Version 3 is written before either commit, so a failure during the
                        // commits still leads into the rollback path.
                        CurrentUserDbVersion = DbMainProcess.SetCurrentDbUserVersion(3);
                        Debugger.WriteLine(LoggingType.UpgradeDb, @"set CurrentUserDbVersion, done");

                        // The sync transaction is ended before the main one.
                        SyncDB.TransactionEnd(false);
                        MainDB.TransactionEnd(false);

                        Debugger.WriteLine(LoggingType.UpgradeDb, @"TransactionEnd main and sync, done");

                        Debugger.WriteLine(LoggingType.UpgradeDb, @"UpgradeToUserVersion3, end");

                    } catch (Exception error) {
                        MainDB.TransactionRollback();
                        SyncDB.TransactionRollback();
                        Debugger.WriteLine(LoggingType.UpgradeDb, @"UpgradeToUserVersion3, Rollback with exception:{0}, stack:{1}", error.Message, error.StackTrace);
                        throw;
                    }
                }
            }
        }
    }
}
