using System.Linq;
using static Brararia.Tests.DeviceProgram;

namespace Brararia.Tests
{
    /// <summary>
    /// The server stand-in's texts, the password change of the application menu and the About page as a user meets them:
    /// the device program (its own process) against the server stand-in's sample app, one run a test (two devices for the
    /// password change).
    /// </summary>
    public class AppMenuScreenTests
    {
        [Fact]
        public void MenuCardMailAndLogoutQuestionShowTheServersTextsInEnglishAndInGerman()
        {
            var server = Server();
            try
            {
                // After the switch to Deutsch, the menu has to show German entries, and leaving
                // the main menu with two backs has to raise the German logout question.
                var shown = OnMainMenu(server, "tap Customers", "wait \"Name Trey Research\"", "tap \"Name Trey Research\"", "wait Details", "back", "back",
                    "menu Menu", "tap \"Emergency data export\"", "tap \"per EMail\"", "wait \"no data\"", "tap OK",
                    "menu Menu", "tap \"Change language\"", "tap Deutsch", "wait 1000", "menu Menu", "wait Abmelden", "back", "back", "wait \"Möchten Sie\"");

                // No shown text may be the marker of a text constant that could not be looked up.
                Assert.DoesNotContain("constant not found", shown);
                Assert.Contains("CardCaptionTextView \"Last Visit\"\n  TextView \"(empty)\"", shown);
                Assert.Contains("-- dialog:  | There is no data to export.", shown);
                Assert.Contains("TextView \"Notfall-Datenexport\"\n  TextView \"Kennwort ändern\"\n  TextView \"Abmelden\"", shown);
                Assert.Contains("-- dialog:  | Möchten Sie sich abmelden?", Last(shown));
            }
            finally
            {
                server.Stop();
            }
        }

        /// <summary>The application menu's password change: the entries of its dialogs, then the message it ends with.</summary>
        static string[] ChangePassword(params string[] entries) => new[] { "menu Menu", "tap \"Change password\"" }
            .Concat(entries.SelectMany(x => new[] { "type EditText " + x, "tap OK" })).Concat(new[] { "wait \"-- dialog:  | The\"", "tap OK" }).ToArray();

        [Fact]
        public void PasswordChangeRefusesWrongSameShortAndUnmatchedPasswordsAndTheServerTakesAValidOneForEveryDevice()
        {
            var server = Server();
            try
            {
                // Four refused changes come first; the fifth changes demo to secret, and after a
                // logout the old password has to be refused and the new one accepted.
                var shown = OnMainMenu(server, ChangePassword("wrong").Concat(ChangePassword("demo", "demo")).Concat(ChangePassword("demo", "abc"))
                    .Concat(ChangePassword("demo", "secret", "secrex")).Concat(new[] { "menu Menu", "tap \"Change password\"", "type EditText demo", "tap OK",
                        "type EditText secret", "tap OK", "type EditText secret", "tap OK", "wait 3000", "menu Menu", "tap Logout", "wait \"Manage Accounts\"",
                        "type Password demo", "tap Login", "wait \"Wrong user\"", "tap OK", "type Password secret", "tap Login", "wait Customers" }).ToArray());

                // x[14..] drops the 14-character prefix "-- dialog:  | ", and each message gets a
                // "|" after it, so the refusals are compared in the order the changes were tried.
                var refused = string.Concat(shown.Split('\n').Where(x => x.StartsWith("-- dialog:  | The")).Select(x => x[14..] + "|"));
                // The refusals, in order: "wrong" as the old password, "demo" again as the new
                // one, the short "abc", and the unmatched "secret"/"secrex".
                Assert.Equal("The password is wrong.|The new password must differ from the old one.|The new password does not meet the requirements.|"
                    + "The passwords do not match.|", refused);
                Assert.DoesNotContain("constant not found", shown);
                Assert.StartsWith("== MainMenuPageActivity", Last(shown));

                // a first login on another device: the old password is refused, the new one taken
                var login = Login(server);
                // The first seven login steps run, then the refusal is dismissed and "secret"
                // typed, and the login's steps from the fifth on run again.
                var other = Run(NewDevice(), login.Take(7).Concat(new[] { "wait \"Wrong user\"", "tap OK", "type Password secret" }).Concat(login.Skip(4)));
                Assert.StartsWith("== MainMenuPageActivity", Last(other));
            }
            finally
            {
                server.Stop();
            }
        }

        [Fact]
        public void AboutPageRunsScriptsOnItsRecordAfterAFailedScript()
        {
            var server = Server();
            try
            {
                // The script with an unknown code has to fail with a dialog, and the one run after
                // it must still reach its record.
                var shown = OnMainMenu(server, "tap About", "wait WebViewDataLoaded", "js RunScriptOnRecord NOSUCHCODE C0001", "wait \"could not find Script\"", "tap OK",
                    "js RunScriptOnRecord PICKED C0003", "wait \"Picked C0003\"");

                Assert.Contains("-- dialog:  | Error: could not find Script for Action Code NOSUCHCODE", shown);
                Assert.Contains("-- dialog:  | Picked C0003", Last(shown));
            }
            finally
            {
                server.Stop();
            }
        }
    }
}
