/*
 * Tests for UITable record access, run against a Customer table that is defined from XML and
 * loaded with seven rows plus a stored trigger script. Each test first calls LoadCustomers, which
 * starts a new session, defines the tables and then loads the rows. After that, the test drives
 * one or more UITable instances over the same data. The tests cover filters, sort keys and
 * direction across pages of three rows, then insert, read, modify and delete for each column type
 * with captions in two languages. The last test covers VALIDATE_MODIFY, which runs the Lua
 * OnValidate trigger on Name.
 */
using System.Linq;
using LannoVex.UI;

namespace Brararia.Tests
{
    /// <summary>
    /// Record access as pages and scripts use it (UITable), on tables created by a TABLEINIT and filled by a SYNCDATA.
    /// </summary>
    public class UITableTests
    {
        /// <summary>
        /// Every name, caption and script in the definitions and rows goes through TestTables.B64.
        /// </summary>
        static string B64(string text) => TestTables.B64(text);

        /// <summary>Customer (t18 per company, 3 rows a page): a column of each type, keys No. and Name, an OnValidate trigger on Name.</summary>
        static readonly string Customer = $@"<Table name=""t18"" tableName=""{B64("Customer")}"" version=""1"" todo=""0"" dataPerCompany=""true"" rowLimit=""3"" protocolVersion=""3"">
  <tCaptionML><L code=""ENU"" ID=""1033"">{B64("Customer")}</L><L code=""DEU"" ID=""1031"">{B64("Debitor")}</L></tCaptionML>
  <Indexes><Index name=""t18_f1"" isUnique=""true""><Column name=""f1""/></Index><Index name=""t18_f2"" isUnique=""false""><Column name=""f2""/></Index></Indexes>
  <Columns>
    <Column name=""f1"" fieldName=""{B64("No.")}"" type=""12"" isPK=""true"" length=""20""><fCaptionML><L code=""ENU"" ID=""1033"">{B64("No.")}</L><L code=""DEU"" ID=""1031"">{B64("Nr.")}</L></fCaptionML></Column>
    <Column name=""f2"" fieldName=""{B64("Name")}"" type=""3"" length=""30""><fCaptionML><L code=""ENU"" ID=""1033"">{B64("Name")}</L></fCaptionML><Trigger><OnValidate>CUST-NAME</OnValidate></Trigger></Column>
    <Column name=""f3"" fieldName=""{B64("Balance")}"" type=""7""/>
    <Column name=""f4"" fieldName=""{B64("Blocked")}"" type=""10""/>
    <Column name=""f5"" fieldName=""{B64("Type")}"" type=""13""><optCaption><L code=""ENU"" ID=""1033""><V iV=""0"">{B64("Person")}</V><V iV=""1"">{B64("Company")}</V></L></optCaption></Column>
    <Column name=""f6"" fieldName=""{B64("Visits")}"" type=""11""/>
    <Column name=""f7"" fieldName=""{B64("Last Visit")}"" type=""17""/>
    <Column name=""f8"" fieldName=""{B64("Since")}"" type=""4""/>
    <Column name=""f9"" fieldName=""{B64("Points")}"" type=""14""/>
    <Column name=""f11"" fieldName=""{B64("Opens")}"" type=""5""/>
    <Column name=""f10"" fieldName=""{B64("Note")}"" type=""9""/>
  </Columns>
</Table>";

        /// <summary>
        /// Builds one Data payload: ct is the row count, data_member is the encoded table name, and
        /// dataObj is the rows joined into a JSON array. Doubled braces in the interpolated string
        /// are written out as literal braces.
        /// </summary>
        static string Rows(string table, params string[] rows) =>
            $@"<Data ct=""{rows.Length}"" protocolVersion=""{TestTables.Protocol}"">{{""data_member"":""{B64(table)}"",""dataObj"":[{string.Join(",", rows)}]}}</Data>";

        /// <summary>Seven customers: (No., Name, Balance).</summary>
        static void LoadCustomers()
        {
            TestAccount.NewSession();
            // The Customer definition is sent together with TestTables.ScriptTables, before any
            // rows are loaded.
            TestTables.Define(Customer + TestTables.ScriptTables);
            // The rows are in neither No. nor Name order, so later reads show the key and sort in
            // use rather than load order. Balance is written with the invariant culture so that
            // 5.5 stays a JSON number. The t90 row is keyed CUST-NAME, which is the name the Name
            // column's OnValidate trigger refers to.
            var customers = new[] { ("C30", "Cherry", 7.0), ("C10", "Berry", 5.5), ("C70", "C", 4.0), ("C20", "Apple", 1.0), ("C50", "Date", 2.0), ("C40", "Banana", 3.0), ("C60", "Avocado", 9.0) };
            // the trigger's action code: Lua that ends without a line break, as a stored script may
            TestTables.Load(Rows(TestTables.Company + "t18", customers.Select(c => $@"{{""f1"":""{c.Item1}"",""f2"":""{c.Item2}"",""f3"":{c.Item3.ToString(System.Globalization.CultureInfo.InvariantCulture)},""rTD"":0}}").ToArray())
                + Rows("t90", $@"{{""f1"":""CUST-NAME"",""f2"":0,""f3"":""{B64("if Record(RTObj.CurrSTblId):GETVALUE_STRING(\"Name\") == \"\" then error(\"Name must not be empty\") end")}"",""rTD"":0}}"));
        }

        /// <summary>
        /// Walks every row the table's current filters, key and direction allow, from FINDFIRST
        /// until NEXT returns 0. If FINDFIRST finds nothing, the list comes back empty.
        /// </summary>
        static List<string> Names(UITable table)
        {
            var names = new List<string>();
            if (table.FINDFIRST())
                do names.Add(table.GETVALUE_STRING("Name")); while (table.NEXT() != 0);
            return names;
        }

        [Fact]
        public void FilterAndSortGiveTheMatchingRowsInOrderAcrossPages()
        {
            LoadCustomers();
            using var customer = new UITable("Customer");

            // With no key set, rows come in No. order: C10 Berry, C20 Apple, C30 Cherry, C40
            // Banana, C50 Date, C60 Avocado, C70 C. Seven rows at three a page means the walk
            // crosses pages.
            Assert.Equal(new[] { "Berry", "Apple", "Cherry", "Banana", "Date", "Avocado", "C" }, Names(customer));
            // A* matches Apple and Avocado, and B..C matches Banana, Berry and C. Cherry sorts
            // after C and Date is out of both, which leaves 5 rows.
            customer.SETFILTER("Name", "A*|B..C");
            customer.SETCURRENTKEY("Name");
            Assert.Equal(5, customer.COUNT());
            Assert.Equal(new[] { "Apple", "Avocado", "Banana", "Berry", "C" }, Names(customer));

            // The lowercase pattern still matches Apple, Avocado and Cherry. Sorting descending by
            // Name then gives Cherry first.
            customer.SETFILTER("Name", "a*|cherry");
            customer.ASCENDING(false);
            Assert.Equal(new[] { "Cherry", "Avocado", "Apple" }, Names(customer));

            // a list page sorting by a column header, with the filter a filter field gives
            customer.SetSortBySingleColumnName("Balance");
            customer.ASCENDING(true);
            // %1 is replaced by Banana, so only Banana is dropped. By Balance ascending the rest
            // run Apple 1.0, Date 2.0, C 4.0, Berry 5.5, Cherry 7.0, Avocado 9.0.
            customer.SETFILTER("Name", "<>%1", "Banana");
            // a filter without a column name is refused, and the filter set before stays
            Assert.ThrowsAny<Exception>(() => customer.SETFILTER("", "A*"));
            Assert.Equal(new[] { "Apple", "Date", "C", "Berry", "Cherry", "Avocado" }, Names(customer));
            Assert.True(customer.FINDLAST());
            Assert.Equal("Avocado", customer.GETVALUE_STRING("Name"));
            // NEXT(-1) steps back one row from the last match and returns -1.
            Assert.Equal(-1, customer.NEXT(-1));
            Assert.Equal("Cherry", customer.GETVALUE_STRING("Name"));

            // An empty filter clears the Name filter, so only the Balance range decides the count.
            customer.SETFILTER("Name", "");
            // The range includes both ends: Date 2.0, Banana 3.0, C 4.0 and Berry 5.5 give 4 rows.
            customer.SETRANGE("Balance", 2.0, 5.5);
            Assert.Equal(4, customer.COUNT());
            // SETRANGE with no values removes the range, so all 7 rows count again.
            customer.SETRANGE("Balance");
            Assert.Equal(7, customer.COUNT());
        }

        [Fact]
        public void RecordIsInsertedReadModifiedAndDeletedWithEachColumnTypeAndCaption()
        {
            LoadCustomers();
            using var customer = new UITable("Customer");
            // Last Visit is type 17 and comes back with the full date, time and seconds.
            var visit = new DateTime(2026, 3, 4, 10, 30, 15, DateTimeKind.Local);
            customer.INIT();
            customer.SETVALUE("No.", "C80");
            customer.SETVALUE("Name", "Fig");
            customer.SETVALUE("Balance", 12.25);
            customer.SETVALUE("Blocked", true);
            customer.SETVALUE("Type", 1);
            customer.SETVALUE("Visits", 3);
            customer.SETVALUE("Last Visit", visit);
            // Since is type 4 and reads back as the date alone, without the 13:00.
            customer.SETVALUE("Since", new DateTime(2020, 1, 2, 13, 0, 0));
            customer.SETVALUE("Points", 1234567890123L);
            // Opens is type 5, and only its time of day is checked on read.
            customer.SETVALUE("Opens", new DateTime(1, 1, 1, 8, 15, 0));
            customer.SETVALUE("Note", "a long note");
            Assert.True(customer.INSERT());
            // A second INSERT with the same No. returns false.
            Assert.False(customer.INSERT());

            // A separate UITable reads what the first one inserted.
            using var other = new UITable("Customer");
            Assert.True(other.GET("C80"));
            Assert.Equal("Fig", other.GETVALUE_STRING("Name"));
            Assert.Equal(12.25, other.GETVALUE_DOUBLE("Balance"));
            Assert.Equal(true, other.GETVALUE("Blocked"));
            Assert.Equal(1, other.GETVALUE_INT("Type"));
            Assert.Equal(3, other.GETVALUE_INT("Visits"));
            Assert.Equal(visit, other.GETVALUE_DATETIME("Last Visit"));
            Assert.Equal(new DateTime(2020, 1, 2), other.GETVALUE_DATETIME("Since"));
            Assert.Equal(new TimeSpan(8, 15, 0), other.GETVALUE_DATETIME("Opens").TimeOfDay);
            // Points comes back through GETVALUE as a long, just as Blocked comes back as a bool.
            Assert.Equal(1234567890123L, other.GETVALUE("Points"));
            Assert.Equal("a long note", other.GETVALUE_STRING("Note"));
            Assert.Equal(("Customer", "No."), (other.GETTABLECAPTION(), other.GETCOLUMNCAPTION("No.")));
            // With 1031, captions that have a DEU text switch to it. Name has only ENU, so it
            // keeps "Name".
            LannoVex.BL.Session.GetInstance().langID = 1031; // German, English where a caption has no German text
            Assert.Equal(("Debitor", "Nr.", "Name"), (other.GETTABLECAPTION(), other.GETCOLUMNCAPTION("No."), other.GETCOLUMNCAPTION("Name")));
            // Type holds 1, which the ENU option captions map to Company even under 1031.
            Assert.Equal("Company", other.GETOPTION_ML_VALUE("Type"));
            Assert.Equal(new Dictionary<int, string> { { 0, "Person" }, { 1, "Company" } }, other.GetNAVOptionMLCaptionMapping("Type"));

            other.SETVALUE("Balance", 0.5);
            other.SETVALUE("Blocked", false);
            Assert.True(other.MODIFY());
            // Customer re-reads C80 to see the change that other made with MODIFY.
            Assert.True(customer.GET("C80"));
            Assert.Equal((0.5, false), (customer.GETVALUE_DOUBLE("Balance"), (bool)customer.GETVALUE("Blocked")));
            // 7 loaded rows plus C80.
            Assert.Equal(8, customer.COUNT());

            Assert.True(customer.DELETE());
            // After customer deletes C80, other can no longer GET it.
            Assert.False(other.GET("C80"));
            Assert.Equal(7, other.COUNT());
        }

        [Fact]
        public void ValidateModifyRunsTheOnValidateTriggerAndKeepsTheValueWhenItFails()
        {
            LoadCustomers();
            // Creates the Lua engine before VALIDATE_MODIFY runs the trigger script.
            LannoVex.TL.ModifyLuaScriptExecuteBehavior.CreateNewLuaEngine(); // as the app model does at start
            using var customer = new UITable("Customer");
            // Stored re-reads the record, so the assertions check what was written, not customer's
            // buffer.
            using var stored = new UITable("Customer");
            Assert.True(customer.GET("C10"));

            // The trigger passes for a non-empty name, and the new value is written.
            Assert.True(customer.VALIDATE_MODIFY("Name", "Blueberry"));
            Assert.True(stored.GET("C10"));
            Assert.Equal("Blueberry", stored.GETVALUE_STRING("Name"));

            // The script's error text is carried in the exception message.
            var error = Assert.ThrowsAny<Exception>(() => customer.VALIDATE_MODIFY("Name", ""));
            Assert.Contains("Name must not be empty", error.Message);
            // After the failed validation, customer still holds Blueberry and the stored row is
            // unchanged.
            Assert.Equal("Blueberry", customer.GETVALUE_STRING("Name"));
            Assert.True(stored.GET("C10"));
            Assert.Equal("Blueberry", stored.GETVALUE_STRING("Name"));
            // The same instance can still validate and modify after a failure.
            Assert.True(customer.VALIDATE_MODIFY("Name", "Cranberry"));
        }
    }
}
