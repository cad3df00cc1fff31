/*
 * Checks the main local database of a new account: that setting it up creates the system tables
 * and the trigger that numbers sending tasks, and that rows keyed by type plus entry number are
 * numbered, updated and deleted per key. Each test starts with TestAccount.NewSession, sets the
 * database up with InitLocalDb or LoadDataBase, and then reaches it through
 * LocalDatabaseSwitch.GetInstance(DatabaseType.Main).
 */
using System.Linq;
using LannoVex.BL.LoginProcess;
using LannoVex.DL;
using LannoVex.internalTable;
using LannoVex.SQLite;

namespace Brararia.Tests
{
    public class MainDatabaseTests
    {
        [Fact]
        public void NewAccountDatabaseHasSystemTablesAndNumbersSendingTasksPerType()
        {
            TestAccount.NewSession();
            Assert.NotNull(DbMainProcess.InitLocalDb(true));
            var db = LocalDatabaseSwitch.GetInstance(DatabaseType.Main);

            foreach (var table in new[] { "SysUserSetup", "SysObject", "SysPackage", "SysPackageTransactions", "SysSendingTask", "SysReceivingTask", "SysTransferTracking" })
                Assert.True(db.CheckTableExists(table), table);
            Assert.True(db.CheckTriggerExists("TR_SendingTask_EntryNo"));

            // The trigger numbers entries within each type. Saving types 1, 0, 1, 1 gives type 1
            // the entry numbers 1, 2, 3 and type 0 the number 1, and each SaveItem reports one
            // row.
            foreach (var type in new[] { 1, 0, 1, 1 })
                Assert.Equal(1, db.SaveItem(new SysSendingTask { Type = type, SubType = "SYNCDATA" }));

            Assert.Equal(new[] { 1, 2, 3 }, db.GetItemsTasksFor_Type<SysSendingTask>(1).Select(t => t.EntryNo));
            Assert.Equal(new[] { 1 }, db.GetItemsTasksFor_Type<SysSendingTask>(0).Select(t => t.EntryNo));
        }

        [Fact]
        public void UpdateAndDeleteOfACompositeKeyRowTouchOnlyThatRow()
        {
            TestAccount.NewSession();
            LocalDatabaseSwitch.LoadDataBase();
            var db = LocalDatabaseSwitch.GetInstance(DatabaseType.Main);
            foreach (var type in new[] { 1, 1, 0 })
                db.SaveItem(new SysSendingTask { Type = type, SubType = "SYNCDATA", Status = 1 });

            // The three saves give the keys (type 1, entry 1), (type 1, entry 2) and (type 0,
            // entry 1). The query takes the entry number first and the type second, so this picks
            // the second type-1 row.
            var second = db.GetItemsTasksFor_EntryNo_Type<SysSendingTask>(2, 1).Single();
            second.Status = 5;
            Assert.Equal(1, db.UpdateItem(second));
            int StatusOf(int entryNo, int type) => db.GetItemsTasksFor_EntryNo_Type<SysSendingTask>(entryNo, type).Single().Status;
            // Only the row with key (1, 2) changes. Entry 1 exists for both types and keeps status
            // 1 in each.
            Assert.Equal((1, 5, 1), (StatusOf(1, 1), StatusOf(2, 1), StatusOf(1, 0)));

            Assert.Equal(1, db.DeleteItem(db.GetItemsTasksFor_EntryNo_Type<SysSendingTask>(1, 1).Single()));
            var left = db.GetItemsTasks<SysSendingTask>().Select(t => (t.Type, t.EntryNo)).OrderBy(k => k).ToArray();
            // Once (1, 1) is deleted, the pairs left, sorted by type and then entry, are (0, 1)
            // and (1, 2).
            Assert.Equal(new[] { (0, 1), (1, 2) }, left);
        }
    }
}
