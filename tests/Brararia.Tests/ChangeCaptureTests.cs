using System.Linq;
using System.Text;
using System.Xml.Linq;
using LannoVex.BL;
using LannoVex.DL;
using LannoVex.FileManager;
using LannoVex.internalTable;
using LannoVex.Package_Management.Sub_Processes;
using LannoVex.SQLite;
using LannoVex.TaskManagement.Helper;
using LannoVex.UI;

namespace Brararia.Tests
{
    /// <summary>
    /// Change capture: record changes through UITable become SysPackage/SysPackageTransactions rows and, released,
    /// SYNCDATA sending tasks carrying the package XML.
    /// </summary>
    public class ChangeCaptureTests
    {
        /// <summary>
        /// Table names and field names in definitions and data members travel Base64-encoded, so
        /// every name written into the XML goes through this helper.
        /// </summary>
        static string B64(string text) => TestTables.B64(text);

        /// <summary>Item (t27, synchronised, per company; OnValidate of Description), Item Log (t28, ignoreChanges) and the action code tables.</summary>
        static readonly string Tables = $@"<Table name=""t27"" tableName=""{B64("Item")}"" version=""1"" todo=""0"" dataPerCompany=""true"" protocolVersion=""3"">
  <Columns>
    <Column name=""f1"" fieldName=""{B64("No.")}"" type=""12"" isPK=""true"" length=""20""/>
    <Column name=""f2"" fieldName=""{B64("Description")}"" type=""3"" length=""30""><Trigger><OnValidate>ITEM-DESC</OnValidate></Trigger></Column>
    <Column name=""f3"" fieldName=""{B64("Unit Price")}"" type=""7""/>
  </Columns>
</Table>
<Table name=""t28"" tableName=""{B64("Item Log")}"" version=""1"" todo=""0"" dataPerCompany=""false"" protocolVersion=""3"" ignoreChanges=""true"">
  <Columns>
    <Column name=""f1"" fieldName=""{B64("Entry No.")}"" type=""11"" isPK=""true""/>
    <Column name=""f2"" fieldName=""{B64("Text")}"" type=""3"" length=""50""/>
  </Columns>
</Table>" + "\n" + TestTables.ScriptTables;

        static BaseDatabase Db => LocalDatabaseSwitch.GetInstance(DatabaseType.Main);

        /// <summary>
        /// Starts a fresh session, defines the tables and loads two items, one log row and the
        /// ITEM-DESC OnValidate script. The Lua engine is created last, after the script row is in
        /// place.
        /// </summary>
        static void LoadItems()
        {
            TestAccount.NewSession();
            TestTables.Define(Tables);
            // ct must equal the number of rows in each data file (here 2, 1 and 1). Item is per
            // company, so its data member carries the company prefix; Item Log is not, so its
            // member is the bare "t28".
            TestTables.Load($@"<Data ct=""2"" protocolVersion=""{TestTables.Protocol}"">{{""data_member"":""{B64(TestTables.Company + "t27")}"",""dataObj"":[{{""f1"":""I1"",""f2"":""Bolt"",""f3"":1.5,""rTD"":0}},{{""f1"":""I2"",""f2"":""Nut"",""f3"":0.5,""rTD"":0}}]}}</Data>"
                + $@"<Data ct=""1"" protocolVersion=""{TestTables.Protocol}"">{{""data_member"":""{B64("t28")}"",""dataObj"":[{{""f1"":1,""f2"":""loaded"",""rTD"":0}}]}}</Data>"
                + $@"<Data ct=""1"" protocolVersion=""{TestTables.Protocol}"">{{""data_member"":""{B64("t90")}"",""dataObj"":[{{""f1"":""ITEM-DESC"",""f2"":0,""f3"":""{B64("if Record(RTObj.CurrSTblId):GETVALUE_STRING(\"Description\") == \"\" then error(\"Description must not be empty\") end")}"",""rTD"":0}}]}}</Data>");
            LannoVex.TL.ModifyLuaScriptExecuteBehavior.CreateNewLuaEngine();
        }

        static List<SysSendingTask> SyncDataTasks() => Db.GetItemsTasksFor_SubType<SysSendingTask>("SYNCDATA").ToList();

        /// <summary>The body a SYNCDATA task sends (kept in a file, FileManagement.HandleDataPerFile).</summary>
        static XElement PackageXml(SysSendingTask task) => XElement.Parse(Encoding.UTF8.GetString(FileManagement.HandleDataPerFile(task)));

        /// <summary>
        /// valueBefore and valueAfter hold Base64 when isBase64="true" and plain text otherwise;
        /// this returns the text in both cases.
        /// </summary>
        static string Value(XElement value) => (bool?)value.Attribute("isBase64") == true ? Encoding.UTF8.GetString(Convert.FromBase64String(value.Value)) : value.Value;

        [Fact]
        public void ModifyIsCapturedAsAPackageAndTheReleasedPackageBecomesASyncDataTaskWithThePackageXml()
        {
            LoadItems();
            using (var item = new UITable("Item"))
            {
                Assert.True(item.GET("I1"));
                item.SETVALUE("Description", "Big Bolt");
                Assert.True(item.MODIFY());
            }

            var package = Db.GetSysPackage<SysPackage>().Single();
            Assert.Equal(("Item | No.:I1", "Description:Big Bolt"), (package.Description, package.Description2));
            var transactions = Db.GetSysPackageTransactions<SysPackageTransactions>().ToList();
            // A MODIFY of one field is captured as two transactions in this order. First a
            // SetValue with the old and new bytes of f2, then a Modify with no column and null
            // values.
            Assert.Equal(new[] { (PackageManagerObj.SubAction.SetValue, "f2", "Bolt", "Big Bolt"), (PackageManagerObj.SubAction.Modify, "", null, null) },
                transactions.Select(t => ((PackageManagerObj.SubAction)t.subAction, t.columnID, t.valueBefore == null ? null : Encoding.UTF8.GetString(t.valueBefore), t.valueAfter == null ? null : Encoding.UTF8.GetString(t.valueAfter))));
            // Both transactions point back to the single package through linkedEntryNo.
            Assert.All(transactions, t => Assert.Equal(package.EntryNo, t.linkedEntryNo));
            // Capturing creates no sending task; only a release does.
            Assert.Empty(SyncDataTasks());

            // released as after a script action (UIScriptAction): one SYNCDATA task in the open group task
            new CreatePackage().ReleaseExplicitPackage(false);
            var task = SyncDataTasks().Single();
            var group = Db.GetItemsTasksFor_SubType<SysSendingTask>("GROUPTASK").Single();
            Assert.Equal((1, (int)TaskHelperObjects.TaskStatus.Open, "G", group.GroupTaskId, 0, "Item | No.:I1", "Description:Big Bolt"),
                (task.Type, task.Status, task.Parameters, task.GroupTaskId, task.Channel, task.Description1, task.Description2));
            // The group task stays OPEN and its Parameters2 holds the entry number of the SYNCDATA
            // task it carries.
            Assert.Equal(("OPEN", task.EntryNo.ToString()), (group.Parameters, group.Parameters2));

            var xml = PackageXml(task);
            // DataLength counts the UTF-8 bytes of the XML, not its characters.
            Assert.Equal(task.DataLength, Encoding.UTF8.GetByteCount(xml.ToString()));
            // Away from protocol zero the company name is sent Base64-encoded and the root carries
            // protocolVersion "6".
            Assert.Equal(("SysPackage", B64("CRONUS"), "6"), (xml.Name.LocalName, (string)xml.Attribute("companyName"), (string)xml.Attribute("protocolVersion")));
            var sent = xml.Elements("SysPackageTransactions").ToList();
            // subAction is sent as its numeric code; comparing with the captured rows above, 5 is
            // SetValue and 1 is Modify.
            Assert.Equal(new[] { "5", "1" }, sent.Select(t => t.Element("subAction").Value));
            // Changes made through UITable outside a page edit carry modBy "script"; a page edit
            // carries "user".
            Assert.All(sent, t => Assert.Equal(("script", "Item", TestTables.Company + "t27", "I1"), ((string)t.Attribute("modBy"), t.Element("tableName").Value, t.Element("tableID").Value, t.Element("pkObj").Elements("col").Single(c => (string)c.Attribute("ID") == "f1").Value)));
            Assert.Equal(("Description", "f2", "Bolt", "Big Bolt"), (sent[0].Element("columnName").Value, sent[0].Element("columnID").Value, Value(sent[0].Element("valueBefore")), Value(sent[0].Element("valueAfter"))));
            // The local bookkeeping fields never go out, and modBy goes only as an attribute,
            // never as an element.
            Assert.Empty(sent.Elements().Where(e => new[] { "linkedEntryNo", "LinkedDataTaskEntryNo", "pkJson", "remoteProcessed", "modBy" }.Contains(e.Name.LocalName)));

            // a sync request moves the tasks into the sync database: the group goes out first, the SYNCDATA waits for it, then the SYNCREQ
            RemotingTasks.CreateSyncRequestMessage();
            // The sync request is processed by queues, so the test waits for them before reading
            // either database.
            TestTables.WaitForQueues();
            Assert.Empty(Db.GetItemsTasks<SysSendingTask>());
            // INITREQ tasks at the head of the queue are skipped, leaving only the three tasks
            // this test created.
            var queued = LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).GetItemsTasksFor_Type<SysSendingTask>(1).SkipWhile(t => t.SubType == "INITREQ").ToList();
            Assert.Equal(new[] { ("GROUPTASK", (int)TaskHelperObjects.TaskStatus.Released), ("SYNCDATA", (int)TaskHelperObjects.TaskStatus.WAITING_FOR_GROUP), ("SYNCREQ", (int)TaskHelperObjects.TaskStatus.Released) },
                queued.Select(t => (t.SubType, t.Status)));
            // In the sync database the group's Parameters2 is rewritten to the SYNCDATA task's new
            // entry number there.
            Assert.Equal(queued[1].EntryNo.ToString(), queued[0].Parameters2);
            // The package body moves to the sync database unchanged.
            Assert.Equal(xml.ToString(), PackageXml(queued[1]).ToString());
        }

        [Fact]
        public void InsertAndDeleteAreCapturedAndAPageEditIsReleasedAtOnce()
        {
            LoadItems();
            using (var item = new UITable("Item"))
            {
                item.INIT();
                item.SETVALUE("No.", "I3");
                item.SETVALUE("Description", "Washer");
                Assert.True(item.INSERT());
                Assert.True(item.GET("I2"));
                Assert.True(item.DELETE());
                // INSERT and DELETE each make their own package, in the order they ran, and
                // neither is released yet.
                Assert.Equal(new[] { "New Record", "Delete Record" }, Db.GetSysPackage<SysPackage>().Select(p => p.Description2));

                // a page edit (RecordDataModel.ValidateData) releases every package straight away, oldest first
                Assert.True(item.GET("I1"));
                // This page edit releases all three packages, not only its own.
                Assert.True(item.VALIDATE_MODIFY("Unit Price", 2.75));
            }

            var tasks = SyncDataTasks();
            Assert.Equal(new[] { "Item | No.:I3", "Item | No.:I2", "Item | No.:I1" }, tasks.Select(t => t.Description1));
            // The last transaction of each package is its main action.
            var actions = tasks.Select(t => PackageXml(t).Elements("SysPackageTransactions").Select(x => (PackageManagerObj.SubAction)int.Parse(x.Element("subAction").Value)).Last()).ToList();
            Assert.Equal(new[] { PackageManagerObj.SubAction.Insert, PackageManagerObj.SubAction.Delete, PackageManagerObj.SubAction.Modify }, actions);
            var edit = PackageXml(tasks[2]).Elements("SysPackageTransactions").ToList();
            // In a page edit the column change is recorded with code 6, not the 5 a plain MODIFY
            // uses.
            Assert.Equal(new[] { ("6", "user"), ("1", "user") }, edit.Select(x => (x.Element("subAction").Value, (string)x.Attribute("modBy"))));
            Assert.Equal(("f3", "1.5", "2.75"), (edit[0].Element("columnID").Value, Value(edit[0].Element("valueBefore")), Value(edit[0].Element("valueAfter"))));
            // The delete package still carries the key of the removed row.
            Assert.Equal("I2", PackageXml(tasks[1]).Element("SysPackageTransactions").Element("pkObj").Element("col").Value);
        }

        [Fact]
        public void AFailedPageEditLeavesNoPackageAndNothingForTheNextOne()
        {
            LoadItems();
            using var item = new UITable("Item");
            Assert.True(item.GET("I1"));
            // The OnValidate script's error aborts the edit, so neither a package nor a task is
            // left.
            Assert.Contains("Description must not be empty", Assert.ThrowsAny<Exception>(() => item.VALIDATE_MODIFY("Description", "")).Message);
            Assert.Empty(Db.GetSysPackage<SysPackage>());
            Assert.Empty(SyncDataTasks());

            Assert.True(item.VALIDATE_MODIFY("Unit Price", 2.75));
            var sent = PackageXml(SyncDataTasks().Single()).Elements("SysPackageTransactions");
            // Only the Unit Price change is sent; the failed Description edit left no SetValue
            // behind for this package to pick up.
            Assert.Equal(new[] { "f3", "" }, sent.Select(x => x.Element("columnID").Value));
        }

        [Fact]
        public void ChangesOfATableThatIgnoresChangesAndFailedChangesAreNotCaptured()
        {
            // Item Log has ignoreChanges="true", so its insert, modify and delete below must
            // record nothing.
            LoadItems();
            using (var itemLog = new UITable("Item Log"))
            {
                itemLog.INIT();
                itemLog.SETVALUE("Entry No.", 2);
                itemLog.SETVALUE("Text", "new");
                Assert.True(itemLog.INSERT());
                Assert.True(itemLog.GET(1));
                itemLog.SETVALUE("Text", "changed");
                Assert.True(itemLog.MODIFY());
                Assert.True(itemLog.GET(2));
                Assert.True(itemLog.DELETE());
            }
            using (var item = new UITable("Item"))
            {
                item.INIT();
                item.SETVALUE("No.", "I9");
                item.SETVALUE("Description", "missing");
                // MODIFY of a key that does not exist returns false and records nothing.
                Assert.False(item.MODIFY());
            }

            Assert.Empty(Db.GetSysPackage<SysPackage>());
            Assert.Empty(Db.GetSysPackageTransactions<SysPackageTransactions>());
        }

        [Fact]
        public void AtProtocolZeroThePackageIsNotGroupedAndCarriesPlainValues()
        {
            LoadItems();
            Session.GetInstance().EPRProtocolVersion = 0;
            using (var item = new UITable("Item"))
            {
                Assert.True(item.GET("I1"));
                Assert.True(item.VALIDATE_MODIFY("Description", "Bolt\nM8"));
            }

            var task = SyncDataTasks().Single();
            Assert.Empty(Db.GetItemsTasksFor_SubType<SysSendingTask>("GROUPTASK"));
            // At protocol zero there is no group task: Parameters is empty and GroupTaskId is null
            // or empty.
            Assert.Equal(("", ""), (task.Parameters, task.GroupTaskId ?? ""));
            var xml = PackageXml(task);
            // At protocol zero the company name is plain and there is no protocolVersion
            // attribute.
            Assert.Equal(("CRONUS", null), ((string)xml.Attribute("companyName"), (string)xml.Attribute("protocolVersion")));
            var validate = xml.Elements("SysPackageTransactions").First();
            // text goes as it is; a value with control characters (here a line break) goes as Base64
            Assert.Equal((null, "Bolt"), ((string)validate.Element("valueBefore").Attribute("isBase64"), validate.Element("valueBefore").Value));
            Assert.Equal(("true", "Bolt\nM8"), ((string)validate.Element("valueAfter").Attribute("isBase64"), Value(validate.Element("valueAfter"))));

            // Releases the open sending packages; the SYNCDATA task ends up Released.
            CreatePackage.ReleaseOpenSendingPackages();
            Assert.Equal((int)TaskHelperObjects.TaskStatus.Released, SyncDataTasks().Single().Status);
        }

        [Fact]
        public void ModifyAllAndDeleteAllCaptureOneTransactionPerAffectedRow()
        {
            LoadItems();
            using (var item = new UITable("Item"))
            {
                // Only I1 (1.5) passes ">1"; I2 (0.5) does not.
                item.SETFILTER("Unit Price", ">1");
                Assert.True(item.MODIFYALL("Description", "Cheap"));
                item.SETFILTER("Unit Price", "");
                Assert.True(item.DELETEALL());
                Assert.Equal(0, item.COUNT());
            }
            // The description gives the number of affected rows: 1 for MODIFYALL and 2 for
            // DELETEALL.
            Assert.Equal(new[] { "Item | Multiple Records: 1", "Item | Multiple Records: 2" }, Db.GetSysPackage<SysPackage>().Select(p => p.Description));
            // the trace tables and triggers that collected the rows are gone
            Assert.Equal(0, Db.ExecuteScalar<int>("SELECT COUNT(*) FROM sqlite_master WHERE name LIKE '%TRACE%'"));

            new CreatePackage().ReleaseExplicitPackage(false);
            var sent = SyncDataTasks().Select(t => PackageXml(t).Elements("SysPackageTransactions").ToList()).ToList();
            // One transaction, for I1 alone, because the filter matched a single row.
            var modified = sent[0].Single();
            Assert.Equal(("2", "I1", "f2", "Bolt", "Cheap"), (modified.Element("subAction").Value, modified.Element("pkObj").Element("col").Value,
                modified.Element("columnID").Value, Value(modified.Element("valueBefore")), Value(modified.Element("valueAfter"))));
            // DELETEALL records one transaction per deleted row, I1 and then I2.
            Assert.Equal(new[] { ("7", "I1"), ("7", "I2") }, sent[1].Select(x => (x.Element("subAction").Value, x.Element("pkObj").Element("col").Value)));
        }
    }
}
