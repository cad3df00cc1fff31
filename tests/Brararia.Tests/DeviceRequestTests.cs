using System.IO;
using System.Linq;
using static Brararia.Tests.DeviceProgram;

namespace Brararia.Tests
{
    /// <summary>
    /// Device requests of page scripts as a user meets them (camera, barcode, files, links, e-mail, sound, language) and the
    /// login page's QR account link: the device program (its own process) against the server stand-in's sample app; the
    /// customer card's page menu runs the scripts (DEV_*), which show what PAGE(...) answered.
    /// </summary>
    public class DeviceRequestScreenTests
    {
        /// <summary>Chooses the page menu entry, lets the device stand-in answer (none: no other app), waits for the script's message and closes it.</summary>
        static string[] Request(string entry, string answer, string message) =>
            new[] { "menu Menu", $"tap \"{entry}\"", "wait 500" }.Concat(answer == null ? new string[0] : new[] { answer, "wait 500" })
                .Concat(new[] { $"wait \"{message}\"", "tap OK" }).ToArray();

        static string OnJanesCard(Brararia.Stubs.Server.StandInServer server, string device, params string[][] requests) =>
            Run(device, Login(server).Concat(ToJanesCard).Concat(requests.SelectMany(r => r)));

        [Fact]
        public void CameraPictureAndScannedTextReachTheScriptCancelledOnesDoNot()
        {
            var server = Server();
            try
            {
                var device = NewDevice();
                var picture = Path.Combine(device, "photo.png");
                File.WriteAllBytes(picture, new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10, 0, 0 });
                var shown = OnJanesCard(server, device, Request("Take picture", "camera " + picture, "Picture "), Request("Take picture", "back", "No picture"),
                    Request("Scan barcode", "scan 4006381333931", "Scanned "), Request("Scan barcode", "scan", "Scan cancelled"));
                // the script got the bytes of the file the camera wrote (base64 "iVBORw0K" = 89 'PNG' CR LF 1A LF)
                Assert.Contains("| Picture iVBORw0K\n", shown);
                Assert.Contains("| Scanned 4006381333931\n", shown);
            }
            finally
            {
                server.Stop();
            }
        }

        [Fact]
        public void ScannedQrAccountLinkLogsInOnTheLoginPage()
        {
            var server = Server();
            try
            {
                var shown = Run(NewDevice(), new[] { "wait 1500", "tap \"Manage Accounts\"", "wait 500",
                    // the QR scan button is the one without text
                    "tap \"\"", "scan \"not a link\"", "wait Scanner-Error", "tap OK",
                    "tap \"\"", $"scan anveonav://DEMO:demo@127.0.0.1:{server.TcpPort}", "wait Yes", "tap Yes", "wait Customers" });
                Assert.Contains("| Scanner-Error: Invalid URI", shown);
                Assert.Contains("== MainMenuPageActivity", Last(shown));
            }
            finally
            {
                server.Stop();
            }
        }

        [Fact]
        public void FilesAreImportedExportedAndOpened()
        {
            var server = Server();
            try
            {
                var device = NewDevice();
                File.WriteAllText(Path.Combine(device, "in.txt"), "Hello file");
                var saved = Path.Combine(device, "saved.txt");
                var shown = OnJanesCard(server, device, Request("Import file", "file " + Path.Combine(device, "in.txt"), "Imported "),
                    Request("Import file", "back", "No file"), Request("Export file", "file " + saved, "Exported "), Request("Open file", "back", "Opened "));
                Assert.Contains("| Imported Hello file\n", shown);
                Assert.Contains("other app: android.intent.action.CREATE_DOCUMENT", shown);
                Assert.Contains("| Exported true\n", shown);
                Assert.Equal("Jane Doe", File.ReadAllText(saved));
                // the viewer gets the file provider's URI of a copy in files/sharedfiles
                var shared = Path.Combine(device, "files", "sharedfiles", "customer.txt");
                Assert.Contains("other app: android.intent.action.VIEW content://com.anveonav.provider" + shared, shown);
                Assert.Equal("Berlin", File.ReadAllText(shared));
                Assert.Contains("| Opened true\n", shown);
            }
            finally
            {
                server.Stop();
            }
        }

        [Fact]
        public void LinksMailSoundAndLanguageAreAnswered()
        {
            var server = Server();
            try
            {
                var device = NewDevice();
                var shown = OnJanesCard(server, device, Request("Website", "back", "Website "), Request("Call", "back", "Call "), Request("Map", "back", "Map "),
                    Request("Send mail", "back", "Mail "), Request("Sound and language", null, "Language "));
                // an empty URI opens nothing (false); the others start the app for their link
                Assert.Contains("other app: android.intent.action.VIEW https://example.com/\n", shown);
                Assert.Contains("| Website false true\n", shown);
                Assert.Contains("other app: android.intent.action.VIEW tel:+49301234\n", shown);
                Assert.Contains("| Call true\n", shown);
                Assert.Contains("other app: android.intent.action.VIEW geo:0,0?q=Berlin\n", shown);
                Assert.Contains("| Map true\n", shown);
                // the attachment was moved from the temp folder to files/sharedfiles for the mail app
                Assert.Contains("other app: android.intent.action.SEND_MULTIPLE", shown);
                Assert.Contains("| Mail true\n", shown);
                Assert.Equal("Jane Doe", File.ReadAllText(Path.Combine(device, "files", "sharedfiles", "jane.txt")));
                Assert.False(File.Exists(Path.Combine(device, "jane.txt")));
                // the sound played to its end; German formats numbers with a decimal comma
                Assert.Contains("| Language true 1,5\n", shown);
            }
            finally
            {
                server.Stop();
            }
        }
    }
}
