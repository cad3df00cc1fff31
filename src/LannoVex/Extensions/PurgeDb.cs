/*
 * Clears sync and package bookkeeping rows from the local Main and Sync databases. PurgePackage
 * removes the package transactions linked to one data task and then their package.
 * PurgeSysTablesAfterSyncComp does a longer pass: it returns early while the SYNCCOMP query still
 * finds tasks. Otherwise it trims finished receiving and sending tasks of each type, deletes
 * transfer tracking rows, empties both package tables, moves status 3 sending tasks to 5 and
 * rebuilds the database. Every database call goes through LocalDatabaseSwitch.GetInstance for the
 * database type it needs.
 */
using LannoVex.DL;
using LannoVex.FileManager;
using LannoVex.internalTable;
using LannoVex.SQLite;
using LannoVex.UI;
using System;
using System.Linq;

namespace LannoVex.Extensions
{
    internal class PurgeDb
    {
        /// <summary>
        /// Deletes each transaction linked to the data task and keeps the linkedEntryNo of the last
        /// one visited; that number then selects the package to delete. If there are no
        /// transactions, linkedEntryNo stays 0 and the package lookup runs for entry number 0.
        /// </summary>
        internal void PurgePackage(int dataTaskEntryNo)
        {
            var linkedEntryNo = 0;
            var sysPackageTransactionsList = LocalDatabaseSwitch
                .GetInstance(DatabaseType.Main)
                .GetSysPackageTransactionsFor_LinkedDataTaskEntryNo<SysPackageTransactions>(dataTaskEntryNo).ToList();
            foreach (var sysPackageTransactions in sysPackageTransactionsList)
            {
                linkedEntryNo = sysPackageTransactions.linkedEntryNo;
                LocalDatabaseSwitch.GetInstance(DatabaseType.Main).DeleteItem(sysPackageTransactions);
            }

            // Any() is checked first, so FirstOrDefault on the same query passes an existing
            // package to DeleteItem. Only the first match is deleted.
            if (LocalDatabaseSwitch.GetInstance(DatabaseType.Main).GetSysPackageFor_EntryNo<SysPackage>(linkedEntryNo)
                .Any())
                LocalDatabaseSwitch.GetInstance(DatabaseType.Main)
                    .DeleteItem(LocalDatabaseSwitch.GetInstance(DatabaseType.Main)
                        .GetSysPackageFor_EntryNo<SysPackage>(linkedEntryNo).FirstOrDefault());
        }


        /// <summary>
        /// Runs every purge step in a fixed order. Any exception is caught and only its message is
        /// logged, so callers get no error back.
        /// </summary>
        internal void PurgeSysTablesAfterSyncComp()
        {
            try
            {
                // Nothing is purged while this Sync query, given status 7 and sub-type SYNCCOMP,
                // returns any receiving task.
                if (LocalDatabaseSwitch.GetInstance(DatabaseType.Sync)
                    .GetItemsTasksFor_lessStatus_SubType<SysReceivingTask>(7, "SYNCCOMP").Any())
                    return;

                // The user setup row holds the last received entry numbers that set the
                // receiving-task cut-offs; without it the purge stops here.
                var us = LocalDatabaseSwitch.GetInstance(DatabaseType.Main).GetItemsSysUserSetup<SysUserSetup>()
                    .FirstOrDefault();

                if (us == null)
                    return;

                Debugger.WriteLine("start purge process");

                // For receiving tasks of type 1 the query gets receivedLastDataEntryNo minus 50 as
                // its cut-off; for example, 120 gives 70. ToList takes the candidate set before
                // anything is deleted, and only tasks with Status 7 or higher are removed.
                if (LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).GetItemsTasksFor_Type<SysReceivingTask>(1).Any())
                {
                    var listRt = LocalDatabaseSwitch.GetInstance(DatabaseType.Sync)
                        .GetItemsTasksFor_lessEntryNo_Type<SysReceivingTask>(us.receivedLastDataEntryNo - 50, 1)
                        .ToList();
                    foreach (var rt in listRt)
                        if (rt.Status >= 7)
                        {
                            // Type 1 receiving tasks also have a file, which is deleted under
                            // FileName with ".xml" appended before the row itself is deleted.
                            if (!string.IsNullOrEmpty(rt.FileName))
                                FileManagement.TryToDeleteFile(rt.FileName + ".xml");
                            LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).Delete(rt);
                        }
                }

                // Types 0 and 2 use the same margin of 50 and the same Status rule with their own
                // last-entry fields, but only rows are deleted, not files.
                if (LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).GetItemsTasksFor_Type<SysReceivingTask>(0).Any())
                {
                    var listRt = LocalDatabaseSwitch.GetInstance(DatabaseType.Sync)
                        .GetItemsTasksFor_lessEntryNo_Type<SysReceivingTask>(us.receivedLastSystemEntryNo - 50, 0)
                        .ToList();
                    foreach (var rt in listRt)
                        if (rt.Status >= 7)
                            LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).Delete(rt);
                }

                if (LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).GetItemsTasksFor_Type<SysReceivingTask>(2).Any())
                {
                    var listRt = LocalDatabaseSwitch.GetInstance(DatabaseType.Sync)
                        .GetItemsTasksFor_lessEntryNo_Type<SysReceivingTask>(us.receivedLastNotifyEntryNo - 50, 2)
                        .ToList();
                    foreach (var rt in listRt)
                        if (rt.Status >= 7)
                            LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).Delete(rt);
                }

                // For sending tasks the cut-off comes from the highest EntryNo of that type, not
                // from user setup. The Any() check keeps Max from running on an empty sequence,
                // where it would throw. For example, a maximum of 200 gives a cut-off of 150, and
                // only tasks with Status 5 or higher are deleted.
                var lastEntryNo = 0;
                if (LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).GetItemsTasksFor_Type<SysSendingTask>(1).Any())
                {
                    lastEntryNo = LocalDatabaseSwitch.GetInstance(DatabaseType.Sync)
                        .GetItemsTasksFor_Type<SysSendingTask>(1)
                        .Max(x => x.EntryNo);
                    // If the maximum is 0 or less, this type is skipped.
                    if (lastEntryNo > 0)
                    {
                        var listSt = LocalDatabaseSwitch.GetInstance(DatabaseType.Sync)
                            .GetItemsTasksFor_lessEntryNo_Type<SysSendingTask>(lastEntryNo - 50, 1).ToList();
                        foreach (var st in listSt)
                            if (st.Status >= 5)
                            {
                                // Type 1 sending files are deleted under FileName exactly as
                                // stored, with no extension added.
                                if (!string.IsNullOrEmpty(st.FileName))
                                    FileManagement.TryToDeleteFile(st.FileName);
                                LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).Delete(st);
                            }
                    }
                }

                if (LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).GetItemsTasksFor_Type<SysSendingTask>(2).Any())
                {
                    lastEntryNo = LocalDatabaseSwitch.GetInstance(DatabaseType.Sync)
                        .GetItemsTasksFor_Type<SysSendingTask>(2)
                        .Max(x => x.EntryNo);
                    if (lastEntryNo > 0)
                    {
                        var listSt = LocalDatabaseSwitch.GetInstance(DatabaseType.Sync)
                            .GetItemsTasksFor_lessEntryNo_Type<SysSendingTask>(lastEntryNo - 50, 2).ToList();
                        foreach (var st in listSt)
                            if (st.Status >= 5)
                                LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).Delete(st);
                    }
                }

                if (LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).GetItemsTasksFor_Type<SysSendingTask>(0).Any())
                {
                    lastEntryNo = LocalDatabaseSwitch.GetInstance(DatabaseType.Sync)
                        .GetItemsTasksFor_Type<SysSendingTask>(0)
                        .Max(x => x.EntryNo);
                    if (lastEntryNo > 0)
                    {
                        var listSt = LocalDatabaseSwitch.GetInstance(DatabaseType.Sync)
                            .GetItemsTasksFor_lessEntryNo_Type<SysSendingTask>(lastEntryNo - 50, 0).ToList();
                        foreach (var st in listSt)
                            if (st.Status >= 5)
                                LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).Delete(st);
                    }
                }

                // Types 10000001 and 10000000 use a smaller margin of 30 below their highest
                // EntryNo; for example, a maximum of 100 gives 70.
                if (LocalDatabaseSwitch.GetInstance(DatabaseType.Sync)
                    .GetItemsTasksFor_Type<SysSendingTask>(10000001).Any())
                {
                    lastEntryNo = LocalDatabaseSwitch.GetInstance(DatabaseType.Sync)
                        .GetItemsTasksFor_Type<SysSendingTask>(10000001)
                        .Max(x => x.EntryNo);
                    if (lastEntryNo > 0)
                    {
                        var listSt = LocalDatabaseSwitch.GetInstance(DatabaseType.Sync)
                            .GetItemsTasksFor_lessEntryNo_Type<SysSendingTask>(lastEntryNo - 30, 10000001)
                            .ToList();
                        foreach (var st in listSt)
                            if (st.Status >= 5)
                                LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).Delete(st);
                    }
                }

                if (LocalDatabaseSwitch.GetInstance(DatabaseType.Sync)
                    .GetItemsTasksFor_Type<SysSendingTask>(10000000).Any())
                {
                    lastEntryNo = LocalDatabaseSwitch.GetInstance(DatabaseType.Sync)
                        .GetItemsTasksFor_Type<SysSendingTask>(10000000)
                        .Max(x => x.EntryNo);
                    if (lastEntryNo > 0)
                    {
                        var listSt = LocalDatabaseSwitch.GetInstance(DatabaseType.Sync)
                            .GetItemsTasksFor_lessEntryNo_Type<SysSendingTask>(lastEntryNo - 30,
                                10000000).ToList();
                        foreach (var st in listSt)
                            if (st.Status >= 5)
                                LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).Delete(st);
                    }
                }

                // Transfer tracking rows returned for statuses 2 and 100 are all deleted, with no
                // entry-number margin.
                if (LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).GetSysTransferTrackingFor_Status_orStatus<SysTransferTracking>(2, 100).Any())
                {
                    var listTransfer = LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).GetSysTransferTrackingFor_Status_orStatus<SysTransferTracking>(2, 100).ToList();
                    foreach (var item in listTransfer)
                        LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).Delete(item);
                }

                // All package transactions, then all packages, are deleted from Main, whatever
                // data task they belong to; ToList takes a snapshot of the transactions before
                // deleting.
                foreach (var pt in LocalDatabaseSwitch.GetInstance(DatabaseType.Main)
                    .GetSysPackageTransactions<SysPackageTransactions>().ToList())
                    LocalDatabaseSwitch.GetInstance(DatabaseType.Main).DeleteItem(pt);

                foreach (var p in LocalDatabaseSwitch.GetInstance(DatabaseType.Main).GetSysPackage<SysPackage>()
                             .Select(x => x))
                    LocalDatabaseSwitch.GetInstance(DatabaseType.Main).DeleteItem(p);

                // Sending tasks at status 3 are moved to 5 only after the deletion passes. They
                // therefore survive this run and meet the Status 5 rule on the next one.
                var listValue = LocalDatabaseSwitch.GetInstance(DatabaseType.Sync)
                    .GetItemsTasksFor_Status<SysSendingTask>(3).ToList();
                foreach (var item in listValue)
                {
                    item.Status = 5;
                    LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).UpdateItem(item);
                }

                // The rebuild runs last, after every deletion and update on both databases.
                UISystemTableAccess.RebuildDb();

                Debugger.WriteLine("end purge process");
            }
            catch (Exception ex)
            {
                Debugger.WriteLine("Exception in methode purgeSysTablesAfterSyncComp:{0}", ex.Message);
            }
        }
    }
}
