/*
 * Each test starts a fresh account holding a customer table, a customer log table and a set of Lua
 * action codes, runs one or more codes against a customer record, and then checks the database,
 * the page's own table, the UI commands queued and the dialogs shown. Load defines the tables,
 * loads three customers and the scripts, and then makes sure the app model exists. That model is a
 * process-wide singleton, so later tests reuse it on their new session. Queued pauses the app's UI
 * queue so a test can inspect what a script queued; it then takes those commands off again and
 * restores the pause flag. Dialog tests run the script on a worker task and answer its dialogs
 * from the test thread.
 */
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using EldeNo;
using EldeNo.Model;
using EldeNo.Queueing;
using EldeNo.Script;
using LannoVex;
using LannoVex.DL;
using LannoVex.internalTable;
using LannoVex.SQLite;
using LannoVex.UI;
using UglyToad.PdfPig;

namespace Brararia.Tests
{
    /// <summary>
    /// Lua scripts as the app runs them (AppModel.RunScript -> UiScriptAction.RunScriptAction -> ScriptController), their
    /// record access, and their page, dialog, sync and PDF requests reaching the app model through LSGUIControllerBridge.
    /// </summary>
    public class ScriptTests
    {
        /// <summary>
        /// Table names, field names and script bodies pass through this helper wherever they appear
        /// in definitions and rows.
        /// </summary>
        static string B64(string text) => TestTables.B64(text);

        /// <summary>Customer (t18) with an OnValidate trigger on Name, Customer Log (t19) and the action code tables.</summary>
        static readonly string Tables = $@"<Table name=""t18"" tableName=""{B64("Customer")}"" version=""1"" todo=""0"" dataPerCompany=""true"" protocolVersion=""3"">
  <Columns>
    <Column name=""f1"" fieldName=""{B64("No.")}"" type=""12"" isPK=""true"" length=""20""/>
    <Column name=""f2"" fieldName=""{B64("Name")}"" type=""3"" length=""50""><Trigger><OnValidate>CUST-NAME</OnValidate></Trigger></Column>
    <Column name=""f3"" fieldName=""{B64("Balance")}"" type=""7""/>
  </Columns>
</Table>
<Table name=""t19"" tableName=""{B64("Customer Log")}"" version=""1"" todo=""0"" dataPerCompany=""true"" protocolVersion=""3"">
  <Columns>
    <Column name=""f1"" fieldName=""{B64("Entry No.")}"" type=""11"" isPK=""true""/>
    <Column name=""f2"" fieldName=""{B64("Customer No.")}"" type=""12"" length=""20""/>
    <Column name=""f3"" fieldName=""{B64("Text")}"" type=""3"" length=""250""/>
    <Column name=""f4"" fieldName=""{B64("Date")}"" type=""17""/>
    <Column name=""f5"" fieldName=""{B64("Document")}"" type=""9""/>
  </Columns>
</Table>" + "\n" + TestTables.ScriptTables;

        /// <summary>The name trigger: logs the validated name, with the field the page validated and the balance of C20, through other records.</summary>
        const string NameTrigger = @"
local cust = Record(RTObj.CurrSTblId)
local other = Record('Customer')
other:GET('C20')
local log = Record('Customer Log')
local no = log:COUNT() + 1
log:INIT()
log:SETVALUE('Entry No.', no)
log:SETVALUE('Customer No.', cust:GETVALUE_STRING('No.'))
log:SETVALUE('Text', CurrPageFieldName .. ': ' .. cust:GETVALUE_STRING('Name') .. ', C20 has ' .. other:GETVALUE_DOUBLE('Balance'))
log:INSERT()";

        /// <summary>
        /// Builds a Data element in which ct is the row count, data_member is the encoded table
        /// name and dataObj holds the JSON rows joined by commas; for example, Rows("t19", a, b)
        /// gives ct="2" and [a,b]. Doubled braces produce literal braces in the interpolated
        /// string.
        /// </summary>
        static string Rows(string table, params string[] rows) =>
            $@"<Data ct=""{rows.Length}"" protocolVersion=""{TestTables.Protocol}"">{{""data_member"":""{B64(table)}"",""dataObj"":[{string.Join(",", rows)}]}}</Data>";

        /// <summary>A new account with customers C10 Berry (5.5), C20 Apple (1.0), C30 Cherry (7.0) and the given action codes.</summary>
        static void Load(params (string Code, string Script)[] actionCodes)
        {
            // A new session comes before Define and Load, so every test starts from the same three
            // customers and an empty log.
            TestAccount.NewSession();
            TestTables.Define(Tables);
            // Customer rows go under the company-prefixed table name, while action codes go under
            // plain t90. CUST-NAME is appended to every set, so the OnValidate trigger on Name
            // always finds its script; each code's script is stored encoded in f3, with f2 set to
            // 0.
            TestTables.Load(Rows(TestTables.Company + "t18",
                    @"{""f1"":""C10"",""f2"":""Berry"",""f3"":5.5,""rTD"":0}", @"{""f1"":""C20"",""f2"":""Apple"",""f3"":1.0,""rTD"":0}", @"{""f1"":""C30"",""f2"":""Cherry"",""f3"":7.0,""rTD"":0}")
                + Rows("t90", actionCodes.Append((Code: "CUST-NAME", Script: NameTrigger)).Select(a => $@"{{""f1"":""{a.Code}"",""f2"":0,""f3"":""{B64(a.Script)}"",""rTD"":0}}").ToArray()));
            // Runs after the data is loaded; when a singleton already exists, it is simply
            // returned for the new session.
            App();
        }

        /// <summary>The app model as App.OnCreate builds it (once per process).</summary>
        static AppModel App()
        {
            // The model can only be built once per process, so every later call returns the
            // existing one.
            if (AppModel.Singleton != null)
                return AppModel.Singleton;
            // Must be set before Init, which is the first point where the model can ask which
            // thread it is on.
            PlatformVariables.IsUiThread = () => false;
            return AppModel.Init(_ => { }, CultureInfo.GetCultureInfo("en-US"), new CustomConfigModel());
        }

        /// <summary>A button's action on the record the table points at, as RecordDataModel runs it.</summary>
        static void RunOnRecord(string actionCode, UITable record) =>
            App().RunScript(actionCode, null, record, record, null, false, ScriptType.Undefined, null, null, true);

        /// <summary>
        /// Runs action with the app's queue paused (as App.OnCreate starts it) and returns the commands it queued. They are
        /// taken off again: no page or window of them exists here.
        /// </summary>
        static List<QueueCommand> Queued(Action action)
        {
            // Reflection reads the manager's private _commandQueue field, so this helper depends
            // on that field name and type.
            var queue = App().Queue;
            var commands = (Queue<QueueCommand>)typeof(QueueManager).GetField("_commandQueue", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(queue);
            // The pause flag and a snapshot of the commands already waiting are taken before
            // pausing, so the finally block can restore both.
            var paused = queue.PauseQueueUi;
            var before = commands.ToList();
            queue.PauseQueueUi = true;
            try
            {
                action();
                // Except leaves only the commands the action added; it compares references, so
                // earlier commands are excluded even when an equal-looking one is queued again.
                return commands.Except(before).ToList();
            }
            finally
            {
                // The queue is rebuilt with just the commands that were present before, in their
                // original order. Because this runs even when the action throws, a failing script
                // leaves none of its commands behind.
                var keep = commands.Where(before.Contains).ToList();
                commands.Clear();
                keep.ForEach(commands.Enqueue);
                queue.PauseQueueUi = paused;
            }
        }

        /// <summary>
        /// Asserting the GET means a missing customer number fails the test rather than returning
        /// an empty record; the caller disposes the table.
        /// </summary>
        static UITable Customer(string no)
        {
            var customer = new UITable("Customer");
            Assert.True(customer.GET(no));
            return customer;
        }

        /// <summary>
        /// Reads the log from FINDFIRST and follows NEXT until it returns 0, giving "customer no.
        /// text" per row, or an empty list when the log has no rows.
        /// </summary>
        static List<string> LogTexts()
        {
            using var log = new UITable("Customer Log");
            var texts = new List<string>();
            if (log.FINDFIRST())
                do texts.Add(log.GETVALUE_STRING("Customer No.") + " " + log.GETVALUE_STRING("Text")); while (log.NEXT() != 0);
            return texts;
        }

        [Fact]
        public void OnValidateTriggerAndActionScriptReadAndWriteOtherRecords()
        {
            // Appends C20's name to the current record's name, adds C20's balance to its own,
            // saves, and deletes C20.
            Load(("CUST-MERGE", @"
local cust = Record(RTObj.CurrSSRecTblId)
local other = Record('Customer')
if not other:GET('C20') then ERROR('C20 missing') end
cust:SETVALUE('Name', cust:GETVALUE_STRING('Name') .. ' & ' .. other:GETVALUE_STRING('Name'))
cust:SETVALUE('Balance', cust:GETVALUE_DOUBLE('Balance') + other:GETVALUE_DOUBLE('Balance'))
cust:MODIFY()
other:DELETE()"));
            using var customer = Customer("C10");

            // a card page's field edit (RecordDataModel.ValidateData) runs the field's trigger
            Assert.True(customer.VALIDATE_MODIFY("Name", "Blueberry", false, new Dictionary<string, object> { { "CurrPageFieldName", "\"Customer Name\"" } }));
            // The page field name is passed as a quoted Lua literal, so it reaches the script as
            // Customer Name. C20's balance of 1.0 is concatenated as "1".
            Assert.Equal(new[] { "C10 Customer Name: Blueberry, C20 has 1" }, LogTexts());

            // Runs on the same table that the trigger just modified, in the way a page button runs
            // on its record.
            RunOnRecord("CUST-MERGE", customer);

            // the page's own table shows the script's changes, the database holds them
            Assert.Equal(("Blueberry & Apple", 6.5), (customer.GETVALUE_STRING("Name"), customer.GETVALUE_DOUBLE("Balance")));
            // Worked numbers: 5.5 + 1.0 = 6.5, and "Blueberry" + " & " + "Apple"; a second,
            // freshly read table proves the values were stored and not only held in the page's
            // table.
            using var stored = Customer("C10");
            Assert.Equal(("Blueberry & Apple", 6.5), (stored.GETVALUE_STRING("Name"), stored.GETVALUE_DOUBLE("Balance")));
            // The script's DELETE removed C20 from the database.
            Assert.False(stored.GET("C20"));
        }

        [Fact]
        public void ScriptErrorSurfacesAsScriptExceptionAndLeavesTheRecordUnchanged()
        {
            // CUST-FAIL inserts a log row, saves a changed balance and sets a new name before
            // ERROR; CUST-BAD fails inside Lua itself; CUST-PAGE asks for a page command the model
            // does not have.
            Load(("CUST-FAIL", @"
local cust = Record(RTObj.CurrSSRecTblId)
local log = Record('Customer Log')
log:INIT()
log:SETVALUE('Entry No.', 1)
log:INSERT()
cust:SETVALUE('Balance', 0)
cust:MODIFY()
cust:SETVALUE('Name', 'Blueberry')
ERROR('Customer ' .. cust:GETVALUE_STRING('No.') .. ' is blocked')"), ("CUST-BAD", "local x = nil; x.y = 1"), ("CUST-PAGE", "PAGE('SHOWME')"));
            using var customer = Customer("C10");

            // Declared outside the lambda so the exception can be inspected after Queued has
            // cleaned up the queue.
            ScriptException error = null;
            // Running the call inside Queued makes the page reload command visible and then
            // removes it from the paused queue.
            var queued = Queued(() => error = Assert.Throws<ScriptException>(() => RunOnRecord("CUST-FAIL", customer)));
            Assert.Equal("Customer C10 is blocked", error.Message);
            // what the script wrote is rolled back, what it only set is taken back from the page's row, the page reloads
            using (var stored = Customer("C10"))
                Assert.Equal(("Berry", 5.5), (stored.GETVALUE_STRING("Name"), stored.GETVALUE_DOUBLE("Balance")));
            // The log row inserted before ERROR is gone as well, so the rollback covers other
            // tables and not only the current record.
            Assert.Empty(LogTexts());
            Assert.Equal("Berry", customer.GETVALUE_STRING("Name"));
            // The reload is aimed at the active page, which is the page whose row the script
            // changed.
            Assert.Contains(queued, c => c.Type == QueueCommandType.PageReload && c.ExecuteOnPageId == App().PageModels.ActivePageId);

            // a Lua runtime error, a page command the app model does not know, and an unknown action code
            Queued(() =>
            {
                Assert.Contains("index a nil value", Assert.Throws<ScriptException>(() => RunOnRecord("CUST-BAD", customer)).Message);
                Assert.Equal("Unknown Command: SHOWME", Assert.Throws<ScriptException>(() => RunOnRecord("CUST-PAGE", customer)).Message);
                // NOPE is not among the loaded codes; ThrowsAny leaves the exception type open and
                // checks only that the message names the code.
                Assert.Contains("NOPE", Assert.ThrowsAny<Exception>(() => RunOnRecord("NOPE", customer)).Message);
            });
        }

        [Fact]
        public void PageOpenReachesTheAppModelAndQueuesThePage()
        {
            // Opens the card on a record other than the one the action runs on.
            Load(("CUST-OPEN", @"
local other = Record('Customer')
other:GET('C30')
PAGE_OPEN('Customer Card', other)"));
            using var customer = Customer("C10");
            var queued = Queued(() => RunOnRecord("CUST-OPEN", customer));

            // Exactly two commands, in this order: building the page model and then showing its
            // window.
            Assert.Equal(new[] { QueueCommandType.LoadBrarariaPageModel, QueueCommandType.ShowPageWindow }, queued.Select(c => c.Type));
            var page = (QueueCommand.QueueParamsBuildBrarariaPageModel)queued[0].Parameter;
            // The show command's parameter is the page id that the build command created, which
            // links the two.
            Assert.Equal(page.PageId, queued[1].Parameter);
            Assert.Equal("CUSTOMER CARD", page.PageCode);
            Assert.Equal("C30", page.PageTable.GETVALUE_STRING("No."));
            // The page opens on C30's row, and its table is still usable after the script ends, so
            // the script's record is handed over to the page rather than disposed.
            Assert.Equal(page.PageTable.RowId, page.OpenWithRowId);
            Assert.False(page.PageTable.IsDisposed);
        }

        [Fact]
        public void MessageAndConfirmAppearAsDialogsAndTheAnswerReturnsToTheScript()
        {
            Load(("CUST-CLEAR", @"
local cust = Record(RTObj.CurrSSRecTblId)
MESSAGE('%1 owes %2', cust:GETVALUE_STRING('Name'), '' .. cust:GETVALUE_DOUBLE('Balance'))
if CONFIRM('Clear the balance of %1?', cust:GETVALUE_STRING('No.')) then
  cust:SETVALUE('Balance', 0)
  cust:MODIFY()
end"));
            using var customer = Customer("C10");
            // The dialog manager shared by the script's MESSAGE and CONFIRM calls and by the test
            // that answers them.
            var dialogs = App().Dialogs;

            DialogManager.Dialog Next()
            {
                // Polls up to 500 times at 10 ms intervals, about 5 s, and returns null if no
                // dialog appears in that time.
                for (int i = 0; i < 500 && dialogs.CurrentDialog.Get() == null; i++)
                    Thread.Sleep(10);
                return dialogs.CurrentDialog.Get();
            }

            // No is answered first so the balance stays 5.5; if Yes came first, the second run's
            // message would read 0 rather than 5.5.
            foreach (var yes in new[] { false, true })
            {
                // The script waits for each answer, so running it on the test thread would never
                // return.
                var run = Task.Run(() => RunOnRecord("CUST-CLEAR", customer));
                var message = Next();
                Assert.Equal((DialogManager.DialogType.Info, "Berry owes 5.5"), (message.Type, message.Message));
                // The script is still waiting for the message to be dismissed before it reaches
                // CONFIRM.
                Assert.False(run.IsCompleted);
                message.DismissButton.SetAsAnswer(dialogs, message);

                var confirm = Next();
                Assert.Equal((DialogManager.DialogType.Confirm, "Clear the balance of C10?"), (confirm.Type, confirm.Message));
                (yes ? confirm.YesButton : confirm.NoButton).SetAsAnswer(dialogs, confirm);
                // Wait returns false after 10 s, which turns a script that hangs into a failed
                // assertion.
                Assert.True(run.Wait(10000));
                Assert.Null(dialogs.CurrentDialog.Get());

                using var stored = Customer("C10");
                // No keeps 5.5, while Yes saves 0 through MODIFY.
                Assert.Equal(yes ? 0 : 5.5, stored.GETVALUE_DOUBLE("Balance"));
            }
        }

        [Fact]
        public void SyncDbStartsASynchronisationAndNativeDbGivesTheSessionValues()
        {
            // Row 1 logs the session values and the last successful sync, row 2 logs the work date
            // after the script changes it, and SYNC_DB then requests a sync.
            Load(("SYNC-START", @"
local log = Record('Customer Log')
log:INIT()
log:SETVALUE('Entry No.', 1)
log:SETVALUE('Text', ANVEOUSERID() .. '|' .. COMPANYNAME() .. '|' .. GLOBALLANGUAGECODE() .. '|' .. GLOBALLANGUAGE())
log:SETVALUE('Date', GETLASTSUCCESSSYNC())
log:INSERT()
WORKDATE('2026-03-05')
log:INIT()
log:SETVALUE('Entry No.', 2)
log:SETVALUE('Date', WORKDATE())
log:INSERT()
SYNC_DB('SYNC-OK', 'SYNC-FAILED', 'SENDONLY', 'Customer', '1')"));
            // The internal user and the last sync time are written to the session and the user
            // setup before the script runs, because the script reads these values.
            LannoVex.BL.Session.GetInstance().BrarariaInternalUser = "MOBILE1";
            var main = LocalDatabaseSwitch.GetInstance(DatabaseType.Main);
            var setup = main.GetItemsSysUserSetup<SysUserSetup>().First();
            var lastSync = new DateTime(2026, 3, 4, 10, 30, 0, DateTimeKind.Local);
            setup.Last_InitSyncComp_Message = lastSync;
            main.UpdateItem(setup);

            App().RunScript("SYNC-START", null, null, null, null, true, ScriptType.Undefined, null, null, true);
            // Waits for the queues so the sync request has become a sending task before the sync
            // database is read.
            TestTables.WaitForQueues();

            using (var log = new UITable("Customer Log"))
            {
                Assert.True(log.GET(1));
                Assert.Equal("MOBILE1|CRONUS|ENU|1033", log.GETVALUE_STRING("Text"));
                Assert.Equal(lastSync, log.GETVALUE_DATETIME("Date"));
                Assert.True(log.GET(2));
                // A work date given without a time is stored at local midnight.
                Assert.Equal(new DateTime(2026, 3, 5, 0, 0, 0, DateTimeKind.Local), log.GETVALUE_DATETIME("Date"));
            }
            // Exactly one SYNCREQ task is expected; its two parameters carry SYNC_DB's third and
            // fourth arguments.
            var request = Assert.Single(LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).GetItemsTasksFor_SubType<SysSendingTask>("SYNCREQ"));
            Assert.Equal(("SENDONLY", "Customer"), (request.Parameters, request.Parameters2));
        }

        /// <summary>A 2x2 PNG (red, green / blue, white).</summary>
        const string Png = "iVBORw0KGgoAAAANSUhEUgAAAAIAAAACCAIAAAD91JpzAAAAEklEQVR4nGP4z8DAAMIM/4EAAB/uBfsL2WiLAAAAAElFTkSuQmCC";

        [Fact]
        public void ScriptBuildsAPdfWithTextImageAndBarcode()
        {
            // Builds a PDF entirely through PAGE calls: PDF_NEW creates objects, PDF_GET reads
            // properties, PDF_SET writes them and PDF_RUN calls methods; the Export result is
            // stored in the log's Document field.
            Load(("CUST-PDF", @"
local cust = Record(RTObj.CurrSSRecTblId)
local doc = PAGE('PDF_NEW', 'PdfFixedDocument')
local page = PAGE('PDF_RUN', PAGE('PDF_GET', doc, 'Pages'), 'Add')
PAGE('PDF_SET', page, 'Width', 400)
local g = PAGE('PDF_GET', page, 'Graphics')
local font = PAGE('PDF_NEW', 'PdfStandardFont', 'HelveticaBold', 14)
local brush = PAGE('PDF_NEW', 'PdfBrush', PAGE('PDF_NEW', 'PdfRgbColor', 0, 0, 128))
PAGE('PDF_RUN', g, 'DrawString', 'Statement for ' .. cust:GETVALUE_STRING('Name'), font, brush, 40, 40)
local image = PAGE('PDF_NEW', 'PdfImage', GETBYTESFROMBASE64(logo))
PAGE('PDF_RUN', g, 'DrawImage', image, 40, 80, 100, 50)
PAGE('PDF_RUN', g, 'DrawImage', PAGE('PDF_NEW', 'PdfImage', GETBYTESFROMBASE64(photo)), 160, 80, 100, 100)
PAGE('PDF_RUN', g, 'DrawBarcode', PAGE('PDF_NEW', 'PdfCode128BBarcode', cust:GETVALUE_STRING('No.')), 40, 160)
PAGE('PDF_RUN', g, 'CompressAndClose')
local log = Record('Customer Log')
log:INIT()
log:SETVALUE('Entry No.', 1)
log:SETVALUE('Document', PAGE('PDF_RUN', doc, 'Export'))
log:INSERT()"));
            using var customer = Customer("C10");

            // A 4x2 image, so its aspect ratio differs from the square PNG's.
            using var photo = new SkiaSharp.SKBitmap(4, 2); // any other format than PNG is taken through the platform's bitmap
            photo.Erase(SkiaSharp.SKColors.Orange);
            var jpeg = Convert.ToBase64String(SkiaSharp.SKImage.FromBitmap(photo).Encode(SkiaSharp.SKEncodedImageFormat.Jpeg, 80).ToArray());

            // The dictionary defines the Lua globals logo and photo; each value is wrapped in
            // single quotes so it arrives as a Lua string literal.
            App().RunScript("CUST-PDF", null, customer, customer, null, false, ScriptType.Undefined, null, null, true,
                new Dictionary<string, object> { { "logo", $"'{Png}'" }, { "photo", $"'{jpeg}'" } });

            using var log = new UITable("Customer Log");
            Assert.True(log.GET(1));
            using var pdf = PdfDocument.Open((byte[])log.GETVALUE("Document"));
            var page = pdf.GetPage(1);
            // The width comes from the script's PDF_SET on the page.
            Assert.Equal(400, page.Width);
            var words = page.GetWords().Select(w => w.Text).ToList();
            // The first three words come from DrawString; C10 comes from the barcode drawn for the
            // customer number.
            Assert.Equal(new[] { "Statement", "for", "Berry", "C10" }, words);
            // each fitted into its box keeping its aspect
            Assert.Equal(new[] { (2, 2, 50.0, 50.0), (4, 2, 100.0, 50.0) },
                page.GetImages().Select(i => (i.WidthInSamples, i.HeightInSamples, Math.Round(i.Bounds.Width), Math.Round(i.Bounds.Height))).OrderBy(i => i.WidthInSamples));
        }
    }
}
