using System.Linq;
using Brararia.Stubs.Server;
using static Brararia.Tests.DeviceProgram;

namespace Brararia.Tests
{
    /// <summary>
    /// The card page, the synchronisation window and the model's dialogs as a user meets them: the device program (its own
    /// process) against the server stand-in's sample app, one run a test.
    /// </summary>
    public class CardSyncDialogScreenTests
    {
        [Fact]
        public void CardFieldsValidatedByEnterAndByClosingAreSyncedToTheServerAndTheSyncEnds()
        {
            var server = Server();
            try
            {
                var shown = OnMainMenu(server, ToJanesCard.Concat(new[] { "type \"Jane Doe\" \"Jane Smith\\n\"", "wait 500", "screen",
                    "tap Details", "type Berlin Hamburg", "back", "wait \"City Hamburg\"", "tap \"Name Trey Research\"", "wait Details", "tap Details",
                    "type Atlanta Boston", "back", "wait \"City Boston\"", "menu Synchronize", "wait 8000", "menu Synchronize", "wait 8000" }).ToArray());
                // Enter validated the name: its undo button is gone
                Assert.Contains("> screen\n== CardPageActivity \"Customer\"", shown);
                var afterEnter = shown.Substring(shown.IndexOf("> screen"));
                Assert.Contains("CustomEditText \"Jane Smith\"\n  ImageButton gone\n", afterEnter);
                // closing the card validated the city; the sync sent both
                var row = server.Rows("Customer").First(r => (string)r["No."] == "C0002");
                Assert.True((string)row["Name"] == "Jane Smith" && (string)row["City"] == "Hamburg", shown);
                Assert.Equal("Boston", (string)server.Rows("Customer").First(r => (string)r["No."] == "C0003")["City"]);
                // the answer's data entry number meets a sending task the server processed: both syncs still end by themselves
                var firstSync = After(shown, "wait 8000");
                Assert.True(!firstSync.Substring(0, firstSync.IndexOf("> menu")).Contains("-- dialog") && !Last(shown).Contains("-- dialog"), shown);
            }
            finally
            {
                server.Stop();
            }
        }

        [Fact]
        public void FailingOnValidateShowsItsErrorAndRestoresTheField()
        {
            var server = Server();
            try
            {
                var shown = OnMainMenu(server, ToJanesCard.Concat(new[] { "select Person Company", "wait \"cannot become\"", "tap OK", "wait 500" }).ToArray());
                Assert.Contains("| A person cannot become a company", shown);
                var last = Last(shown);
                Assert.True(last.Contains("Spinner\n    TextView \"Person\"") && !last.Contains("-- dialog"), shown);
            }
            finally
            {
                server.Stop();
            }
        }

        [Fact]
        public void SyncWindowListsTheReceivingErrorAndDeletesIt()
        {
            var server = Server();
            server.FailNext = "SYNCREQ";
            try
            {
                var shown = OnMainMenu(server, "menu Menu", "tap \"Synchronisation status\"", "tap \"Go offline\"", "wait Offline", "wait 500", "menu Synchronize",
                    "wait \"refused SYNCREQ\"", "tap OK", "menu Menu", "tap \"Synchronisation status\"", "tap Messages", "wait \"refused SYNCREQ\"", "tap \"Delete all\"", "wait 500");
                var last = Last(shown);
                Assert.True(last.Contains("-- dialog: Synchronization") && !last.Contains("refused SYNCREQ") && !last.Contains("Messages"), shown);
            }
            finally
            {
                server.Stop();
            }
        }

        [Fact]
        public void ScriptMessageIsAnsweredTheCardReloadsAfterASyncAndBackClosesIt()
        {
            StandInServer server = null;
            // a user on the server moves Jane to Hamburg just as the device asks for a sync
            server = new StandInServer(new StandInSettings { TcpPort = 0, HttpPort = 0,
                Log = line => { if (line.Contains(" SYNCREQ ")) server.SetValue("Customer", "No.", "C0002", "City", "Hamburg"); } }).Start();
            try
            {
                var shown = OnMainMenu(server, ToJanesCard.Concat(new[] { "tap Details", "tap \"Say hello\"", "wait \"Hello from\"", "tap OK",
                    "menu Synchronize", "wait 3000", "tap Details", "wait Hamburg", "back", "wait \"Name Trey Research\"" }).ToArray());
                var last = Last(shown);
                Assert.True(last.StartsWith("== ListPageActivity") && !last.Contains("-- dialog"), shown);
            }
            finally
            {
                server.Stop();
            }
        }
    }
}
