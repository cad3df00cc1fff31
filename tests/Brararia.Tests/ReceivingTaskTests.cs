/*
 * Sends table definitions and data files through TestTables.Define, Load and Receive into a new
 * session's main database. It then checks the result in two ways: through UITable, which finds a
 * table by its virtual name, and through the database itself, where a per-company table is named
 * with the TestTables.Company prefix. Item is the shared per-company definition, and Vendor builds
 * a second one, optionally with an extra column. Rows builds data files. Each test calls
 * TestAccount.NewSession first, so it starts from a fresh session.
 */
using System.Linq;
using LannoVex.DL;
using LannoVex.SQLite;
using LannoVex.UI;

namespace Brararia.Tests
{
    /// <summary>
    /// Table definition files (TABLEINIT/TABLEUPDATE) and data files (SYNCDATA) as the receiving-task processing applies them.
    /// </summary>
    public class ReceivingTaskTests
    {
        /// <summary>Item (t27, per company): key No., an index on Description, captions in two languages, a column of each stored type.</summary>
        const string Item = @"<Table name=""t27"" tableName=""SXRlbQ=="" version=""1"" todo=""0"" dataPerCompany=""true"" protocolVersion=""3"">
  <tCaptionML><L code=""ENU"" ID=""1033"">SXRlbQ==</L><L code=""DEU"" ID=""1031"">QXJ0aWtlbA==</L></tCaptionML>
  <Indexes><Index name=""t27_k1"" isUnique=""false""><Column name=""f3""/></Index></Indexes>
  <Columns>
    <Column name=""f1"" fieldName=""Tm8u"" type=""12"" isPK=""true"" length=""20""><fCaptionML><L code=""ENU"" ID=""1033"">Tm8u</L></fCaptionML></Column>
    <Column name=""f3"" fieldName=""RGVzY3JpcHRpb24="" type=""3"" length=""50""/>
    <Column name=""f8"" fieldName=""VHlwZQ=="" type=""13""><optCaption><L code=""ENU"" ID=""1033""><V iV=""0"">SW52ZW50b3J5</V><V iV=""1"">U2VydmljZQ==</V></L></optCaption></Column>
    <Column name=""f9"" fieldName=""UGljdHVyZQ=="" type=""9""/>
    <Column name=""f10"" fieldName=""VW5pdCBQcmljZQ=="" type=""7""/>
    <Column name=""f11"" fieldName=""QmxvY2tlZA=="" type=""10""/>
    <Column name=""f12"" fieldName=""TGFzdCBEYXRl"" type=""4""/>
    <Column name=""f13"" fieldName=""TGFzdCBUaW1l"" type=""5""/>
    <Column name=""f14"" fieldName=""TW9kaWZpZWQ="" type=""17""/>
  </Columns>
</Table>";

        [Fact]
        public void TableDefinitionCreatesTableWithKeysIndexesAndCaptions()
        {
            TestAccount.NewSession();
            TestTables.Define(Item);

            var db = LocalDatabaseSwitch.GetInstance(DatabaseType.Main);
            // Item sets dataPerCompany to true, so both the table name and its index name carry
            // the company prefix.
            Assert.True(db.CheckTableExists(TestTables.Company + "t27"));
            Assert.True(db.CheckIndexExist(TestTables.Company + "t27", TestTables.Company + "t27_k1") > 0);
            using var item = new UITable("Item");
            Assert.Equal(new[] { "No." }, item.GetCurrentPkColumns().Select(x => x.columnVirtualName));
            Assert.Equal("Item", item.GETTABLECAPTION());
            Assert.Equal("No.", item.GETCOLUMNCAPTION("No."));
            Assert.Equal("Service", item.GetNAVOptionMLCaptionMapping("Type")[1]);
            // captions follow the session's language, falling back to English (1033)
            LannoVex.BL.Session.GetInstance().langID = 1031;
            // The table caption has an entry for 1031, but the column caption has only a 1033 one,
            // so this pair shows one translated value and one fallback value.
            Assert.Equal(("Artikel", "No."), (item.GETTABLECAPTION(), item.GETCOLUMNCAPTION("No.")));
        }

        /// <summary>
        /// Wraps JSON rows in a Data element. ct is the row count the receiver checks against the
        /// rows it gets, and data_member is the Base64 form of the prefixed table name. Each row's
        /// rTD picks the action that the second Load below exercises: 0 inserts, 1 replaces, 2
        /// deletes and 3 updates fields.
        /// </summary>
        static string Rows(int ct, params string[] rows) =>
            $"<Data ct=\"{ct}\" protocolVersion=\"3\" t=\"Item\">{{\"data_member\":\"{TestTables.B64(TestTables.Company + "t27")}\",\"dataObj\":[{string.Join(",", rows)}]}}</Data>";

        [Fact]
        public void DataFileRowsAreInsertedReplacedDeletedAndFieldUpdated()
        {
            TestAccount.NewSession();
            TestTables.Define(Item);
            // Dates travel as Ticks. This UTC value for the f14 column is read back as local time.
            var modified = new DateTime(2024, 5, 17, 13, 45, 30, DateTimeKind.Utc);
            var picture = new byte[] { 1, 2, 3, 250 };
            // The time column is sent as a DateTime on 1 January 1754, and it is read back with
            // that same date.
            TestTables.Load(Rows(3,
                $"{{\"f1\":\"A-1\",\"f3\":\"Bolt\",\"f8\":1,\"f9\":\"{Convert.ToBase64String(picture)}\",\"f10\":12.5,\"f11\":true,\"f12\":{new DateTime(2024, 5, 17).Ticks},\"f13\":{new DateTime(1754, 1, 1, 8, 30, 0).Ticks},\"f14\":{modified.Ticks},\"rTD\":0}}",
                "{\"f1\":\"B-2\",\"f3\":\"Nut\",\"rTD\":0}",
                "{\"f1\":\"C-3\",\"f3\":\"Washer\",\"rTD\":0}"));

            using (var item = new UITable("Item"))
            {
                Assert.Equal(3, item.COUNT());
                Assert.True(item.GET("A-1"));
                Assert.Equal("Bolt", item.GETVALUE("Description"));
                Assert.Equal(1, item.GETVALUE("Type"));
                Assert.Equal("Service", item.GETOPTION_ML_VALUE("Type"));
                Assert.Equal(picture, (byte[])item.GETVALUE("Picture"));
                Assert.Equal(12.5, item.GETVALUE("Unit Price"));
                Assert.Equal(true, item.GETVALUE("Blocked"));
                Assert.Equal(new DateTime(2024, 5, 17), item.GETVALUE("Last Date"));
                Assert.Equal(new DateTime(1754, 1, 1, 8, 30, 0), item.GETVALUE("Last Time"));
                Assert.Equal(modified.ToLocalTime(), item.GETVALUE("Modified"));
            }

            // a replace of a missing row inserts it, a field update of a missing row is counted but changes nothing
            TestTables.Load(Rows(5,
                "{\"f1\":\"A-1\",\"f3\":\"Hex bolt\",\"f8\":0,\"rTD\":1}",
                "{\"f1\":\"D-4\",\"f3\":\"Pin\",\"rTD\":1}",
                "{\"f1\":\"B-2\",\"rTD\":2}",
                "{\"f1\":\"C-3\",\"f10\":3.25,\"rTD\":3}",
                "{\"f1\":\"E-5\",\"f10\":1.0,\"rTD\":3}"));

            using (var item = new UITable("Item"))
            {
                // Three rows, plus D-4 inserted by the replace, minus B-2 deleted, gives 3. The
                // field update of E-5 adds no row.
                Assert.Equal(3, item.COUNT());
                Assert.False(item.GET("B-2"));
                Assert.False(item.GET("E-5"));
                Assert.True(item.GET("A-1"));
                Assert.Equal(("Hex bolt", 0), (item.GETVALUE("Description"), item.GETVALUE("Type")));
                Assert.True(item.GET("C-3"));
                // A field update changes only the columns it sends, so C-3 keeps its Description.
                Assert.Equal(("Washer", 3.25), (item.GETVALUE("Description"), item.GETVALUE("Unit Price")));
                Assert.True(item.GET("D-4"));
                Assert.Equal("Pin", item.GETVALUE("Description"));
            }
        }

        /// <summary>
        /// Vendor has dataPerCompany set to false. extraColumn is placed inside Columns, which lets
        /// a test send a changed version of the table.
        /// </summary>
        static string Vendor(string extraColumn = "") => $@"<Table name=""t23"" tableName=""VmVuZG9y"" version=""1"" todo=""0"" dataPerCompany=""false"" protocolVersion=""3"">
  <Columns><Column name=""f1"" fieldName=""Tm8u"" type=""12"" isPK=""true""/><Column name=""f2"" fieldName=""TmFtZQ=="" type=""3"" length=""50""/>{extraColumn}</Columns></Table>";

        [Fact]
        public void TableUpdateRecreatesChangedTablesAndDropsTablesMarkedForDeletion()
        {
            TestAccount.NewSession();
            TestTables.Define(Item + Vendor());
            TestTables.Load(Rows(1, "{\"f1\":\"A-1\",\"rTD\":0}"));

            TestTables.Receive("TABLEUPDATE", $"<root><Objects><Tables ct=\"2\">{Item.Replace("todo=\"0\"", "todo=\"2\"")}{Vendor(@"<Column name=""f5"" fieldName=""Q2l0eQ=="" type=""3""/>")}</Tables></Objects></root>");

            var db = LocalDatabaseSwitch.GetInstance(DatabaseType.Main);
            Assert.False(db.CheckTableExists(TestTables.Company + "t27"));
            Assert.False(UITable.CheckTableExistInMapping("Item"));
            using var vendor = new UITable("Vendor");
            Assert.True(vendor.CheckColumnExist("City"));
            // SysObject keeps an entry only for Vendor, and the entry holds the Base64 object
            // name.
            Assert.Equal(new[] { TestTables.B64("Vendor") }, db.GetItems<LannoVex.internalTable.SysObject>().Select(x => x.ObjectName));
        }

        [Fact]
        public void FilesWhoseCountDoesNotMatchAreRefusedAndLeaveNothingBehind()
        {
            TestAccount.NewSession();
            // Count says 2, but the file holds one table. The call throws, and no table is
            // created.
            Assert.Throws<InvalidOperationException>(() => TestTables.Define($"<root><Objects><Tables ct=\"2\">{Item}</Tables></Objects></root>"));
            Assert.False(LocalDatabaseSwitch.GetInstance(DatabaseType.Main).CheckTableExists(TestTables.Company + "t27"));

            // A new session so that the second case starts from a clean database.
            TestAccount.NewSession();
            TestTables.Define(Item);
            // A data file whose ct of 2 does not match its single row is refused as a whole, so
            // ISEMPTY shows that no row was inserted.
            var error = Assert.Throws<InvalidOperationException>(() => TestTables.Load(Rows(2, "{\"f1\":\"A-1\",\"rTD\":0}")));
            Assert.Contains("expectation Count", error.Message);
            using var item = new UITable("Item");
            Assert.True(item.ISEMPTY());
        }
    }
}
