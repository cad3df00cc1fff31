using System.Linq;
using static Brararia.Tests.DeviceProgram;

namespace Brararia.Tests
{
    /// <summary>
    /// The main menu, the list page and the web-view page as a user meets them: the device program (its own process)
    /// against the server stand-in's sample app, one run a test.
    /// </summary>
    public class MenuListWebScreenTests
    {
        /// <summary>Logs in to the main menu and runs the commands; the printed screens.</summary>
        static string OnMainMenu(params string[] commands)
        {
            var server = Server();
            try
            {
                var shown = DeviceProgram.OnMainMenu(server, commands);
                // Any "log: " line in the transcript fails the test, and the whole transcript is
                // shown as the message.
                Assert.False(shown.Contains("\nlog: "), shown);
                return shown;
            }
            finally
            {
                server.Stop();
            }
        }

        [Fact]
        public void SyncButtonAndApplicationMenuOpenTheSyncWindowAndATileOpensItsPageWhosePageMenuRunsItsScript()
        {
            // The sync window is reached in two ways, through the Synchronize menu and through the
            // application menu's status entry. Each way ends with back before the list is opened.
            var shown = OnMainMenu("menu Synchronize", "wait \"Last sync\"", "back", "menu Menu", "tap \"Synchronisation status\"", "wait \"Last sync\"", "back",
                "tap Customers", "wait \"No. C0003\"", "wait 1000", "menu Menu", "tap \"Say hello\"", "wait Hello");

            Assert.True(After(shown, "menu Synchronize").Contains("-- dialog: Synchronization"), shown);
            var appMenu = After(shown, "menu Menu");
            Assert.True(appMenu.Contains("TextView \"Change language\"") && appMenu.Contains("TextView \"Logout\""), shown);
            Assert.True(After(shown, "tap \"Synchronisation status\"").Contains("-- dialog: Synchronization"), shown);
            // The last screen is the Customers list, with the script's hello dialog still open
            // over it.
            var list = Last(shown);
            Assert.True(list.StartsWith("== ListPageActivity \"Customers\"") && list.Contains("\"City Seattle\"")
                && list.Contains("-- dialog:  | Hello from the stand-in server"), shown);
        }

        [Fact]
        public void ListFiltersSortsAndOpensTheCardOfALongPressedRowFromItsLineMenu()
        {
            var shown = OnMainMenu("tap Customers", "wait \"Name Jane Doe\"", "menu Filter", "type Name> jane", "tap \"OK Desktop Window\"", "wait 500", "screen",
                "menu Filter", "tap Clear", "menu Sort", "tap Name", "tap Descending", "wait 500", "screen",
                "long \"Name Trey Research\"", "tap \"Open customer\"", "wait \"Details\"");

            var filtered = After(shown, "screen");
            // Cut at the next "> menu Filter" so that only the filtered list is checked, not the
            // sorted screens that come later.
            filtered = filtered.Substring(0, filtered.IndexOf("> menu Filter"));
            Assert.True(filtered.Contains("\"Name Jane Doe\"") && !filtered.Contains("Adatum") && !filtered.Contains("Trey"), shown);
            // "> screen" appears twice in the transcript. The last one shows the list sorted by
            // Name in descending order, so Trey comes before Jane, and Jane before Adatum.
            var sorted = shown.Substring(shown.LastIndexOf("> screen"));
            Assert.True(sorted.IndexOf("Trey Research") < sorted.IndexOf("Jane Doe") && sorted.IndexOf("Jane Doe") < sorted.IndexOf("Adatum"), shown);
            var card = Last(shown);
            Assert.True(card.StartsWith("== CardPageActivity") && card.Contains("\"C0003\""), shown);
        }

        [Fact]
        public void EditModeEnterValidatesTheCellAndSelectsTheNextFieldOneBackValidatesAndClosesTheBarAndTheEditsAreSynced()
        {
            var server = Server();
            try
            {
                // Enter after "Hamburg" validates the Name cell and moves to the City cell, where
                // Berlin is waited for and replaced by Munich. Back then validates that cell and
                // closes the edit bar before the sync.
                var shown = DeviceProgram.OnMainMenu(server, "tap Customers", "wait \"Name Jane Doe\"", "menu \"Edit List\"", "wait 500", "tap \"Name Jane Doe\"",
                    "wait CustomEditText", "type \"Jane Doe\" \"Hamburg\\n\"", "wait CustomEditText \"Berlin\"", "type CustomEditText Munich", "back", "wait 500", "screen", "menu Synchronize", "wait 4000");

                Assert.False(shown.Contains("\nlog: "), shown);
                var afterBack = After(shown, "screen");
                Assert.True(afterBack.Contains("\"Name Hamburg\"") && afterBack.Contains("\"City Munich\"") && !afterBack.Contains("CustomEditText"), shown);
                // Rows reads the server's own copy, so C0002 holding both values proves that the
                // sync sent both edits.
                var row = server.Rows("Customer").First(r => (string)r["No."] == "C0002");
                Assert.True((string)row["Name"] == "Hamburg" && (string)row["City"] == "Munich", row.ToString());
            }
            finally
            {
                server.Stop();
            }
        }

        [Fact]
        public void StringMenuOfAScriptAnswersTheChosenOptionsNumberOrZeroWhenCancelled()
        {
            // The colour menu is opened twice: once to pick Blue and press OK, and once to cancel.
            var shown = OnMainMenu("tap Customers", "wait \"Name Jane Doe\"", "menu Menu", "tap \"Choose a colour\"", "wait Red", "screen", "tap Blue", "tap OK",
                "wait Chosen", "tap OK", "menu Menu", "tap \"Choose a colour\"", "wait Red", "tap Cancel", "wait Chosen");

            // The screen before any tap shows Green already marked.
            Assert.Contains("RadioButton \"Green\" [x]\n  RadioButton \"Blue\"\n", After(shown, "screen"));
            // Picking Blue answers 3, and cancelling answers 0, which the last dialog shows.
            Assert.Contains("-- dialog:  | Chosen 3", After(shown, "tap Blue"));
            Assert.Contains("-- dialog:  | Chosen 0", Last(shown));
        }

        [Fact]
        public void BackOnAPageWithACloseScriptRunsItAndItsCloseLeavesThePage()
        {
            var shown = OnMainMenu("tap Customers", "wait \"Name Jane Doe\"", "long \"Name Jane Doe\"", "tap \"Open note\"", "wait \"Customer note\"",
                "back", "wait \"Card closed\"", "tap OK", "wait 1000");

            // Back on the note ran its close script, which showed "Card closed". After OK, the
            // script's close left the page, so the list is back with no dialog.
            Assert.True(Last(shown).StartsWith("== ListPageActivity \"Customers\"") && !Last(shown).Contains("-- dialog"), shown);
        }

        [Fact]
        public void EmptyFilterShowsAllRows()
        {
            // OK is pressed without typing any filter value.
            var shown = OnMainMenu("tap Customers", "wait \"Name Jane Doe\"", "menu Filter", "tap \"OK Desktop Window\"", "wait 500", "screen");

            var list = Last(shown);
            Assert.True(list.Contains("\"Name Adatum Corporation\"") && list.Contains("\"Name Jane Doe\"") && list.Contains("\"Name Trey Research\""), shown);
        }

        [Fact]
        public void WebViewPageLoadsItsHtmlAndDataAndItsJavaScriptRunsAScriptOnTheRecordWithItsData()
        {
            // The js command calls the page's RunScriptOnRecord with the arguments PICKED and
            // C0002.
            var shown = OnMainMenu("tap About", "wait WebViewDataLoaded", "js RunScriptOnRecord PICKED C0002", "wait Picked");

            var page = After(shown, "js RunScriptOnRecord PICKED C0002");
            // The WebView line shows the HTML's text together with the WebViewDataLoaded call
            // carrying the customers data.
            Assert.True(page.Contains("WebView \"Brararia Served by the stand-in business server.\" js: WebViewDataLoaded(\"customers\"")
                && page.Contains("Adatum Corporation"), shown);
            Assert.Contains("-- dialog:  | Picked C0002", Last(shown));
        }
    }
}
