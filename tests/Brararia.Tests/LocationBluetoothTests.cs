using System.Linq;
using static Brararia.Tests.DeviceProgram;

namespace Brararia.Tests
{
    /// <summary>
    /// GPS, network queries and the Bluetooth scanner as the customer card's page-menu scripts ask for them: the device
    /// program (its own process) feeds the fixes, pairs the scanner and sends its lines; one run a test.
    /// </summary>
    public class LocationBluetoothScreenTests
    {
        static string[] Menu(string entry, string answer) => new[] { "menu Menu", "tap \"" + entry + "\"", "wait \"" + answer + "\"", "tap OK" };

        [Fact]
        public void GpsFixRunsTheCallbackScriptAndNetworkQueriesAreAnswered()
        {
            var server = Server();
            try
            {
                var shown = OnMainMenu(server, ToJanesCard.Concat(Menu("GPS on", "GPS on every"))
                    .Concat(new[] { "gps 52.52 13.405", "wait \"Fix \"", "tap OK" }).Concat(Menu("Network", "Network ")).Concat(Menu("GPS off", "GPS active")).ToArray());
                // 120 s and 100 m from the script reach the location handler as 2 minutes and 100 m
                Assert.Contains("| GPS on every 2 min 100 m", shown);
                // the fed fix ran the callback action code, and GPS_GET gave it the position
                Assert.Contains("| Fix 52.52 13.405", After(shown, "gps 52.52 13.405"));
                Assert.Contains("| Network WIFI, 4G or better true, IMEI nil", shown);
                Assert.Contains("| GPS active false", shown);
            }
            finally
            {
                server.Stop();
            }
        }

        [Fact]
        public void ScannerLineRunsTheRegisteredScriptAndLogoutDisconnects()
        {
            var server = Server();
            // the status script names the scanner in lower case
            server.SetValue("ACF Action Code", "Code", "SCANNER_STATUS", "Script", "MESSAGE(\"Scanner connected \" .. tostring(PAGE(\"EXTERNAL\", \"apcrfid\", \"ISCONNECTED\")))");
            try
            {
                var shown = OnMainMenu(server, new[] { "pair ZCTTMMobilS0815" }.Concat(ToJanesCard).Concat(Menu("Connect scanner", "Scanner connected true"))
                    .Concat(new[] { "bt ZCTTMMobilS0815 4711", "wait Scanned", "tap OK", "bt ZCTTMMobilS0815 \"O'Neil\"", "wait \"Scanned O'Neil\"", "tap OK" }).Concat(Menu("Scanner status", "Scanner connected true"))
                    .Concat(new[] { "back", "wait Customers", "back", "wait \"Main Menu\"", "menu Menu", "tap Logout", "wait \"Manage Accounts\"",
                        "type Password demo", "tap Login", "wait Customers" }).Concat(ToJanesCard).Concat(Menu("Scanner status", "Scanner connected")).ToArray());
                Assert.Contains("| Scanned 4711", After(shown, "bt ZCTTMMobilS0815 4711"));
                Assert.Contains("| Scanned O'Neil", After(shown, "bt ZCTTMMobilS0815 \"O'Neil\""));
                Assert.Contains("| Scanner connected false", After(shown, "tap Logout"));
            }
            finally
            {
                server.Stop();
            }
        }

        [Fact]
        public void ConnectingWithoutABondedScannerFailsTheScript()
        {
            var server = Server();
            try
            {
                var shown = OnMainMenu(server, new[] { "pair Headset" }.Concat(ToJanesCard).Concat(new[] { "menu Menu", "tap \"Connect scanner\"", "wait Error" }).ToArray());
                Assert.Contains("| Error: is not enabled", shown);
                Assert.DoesNotContain("Scanner connected", shown);
            }
            finally
            {
                server.Stop();
            }
        }
    }
}
