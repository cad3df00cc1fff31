using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Android.App;
using Brararia.AndroidApp.ViewLayer.Presenter;
using Brararia.Stubs.Server;
using Newtonsoft.Json.Linq;
using static Brararia.Tests.DeviceProgram;

namespace Brararia.Tests
{
    /// <summary>
    /// The login page's hidden upload screen and the crash reports as a user meets them: the device program against the
    /// server stand-in, which also plays the support upload service.
    /// </summary>
    public class UploadCrashScreenTests
    {
        static string[] UploadTo(StandInServer server) => new[] { "--upload", $"http://127.0.0.1:{server.HttpPort}/AppData/Upload.aspx" };

        /// <summary>
        /// IsType fails the test outright when nothing was received under that name, before the
        /// archive is opened.
        /// </summary>
        static ZipArchive Zip(byte[] file) => new ZipArchive(new MemoryStream(Assert.IsType<byte[]>(file)));

        [Fact]
        public void LogoHeldOverFiveSecondsOpensTheUploadWhichSendsTheZippedDataFolder()
        {
            var server = Server();
            try
            {
                var device = NewDevice();
                // The 1000 ms press stays below five seconds, so only the 5200 ms press may open
                // the upload screen.
                var shown = Run(device, new[] { "long ImageView 1000", "long ImageView 5200", "tap Upload", "wait \"Upload Complete\"" }, UploadTo(server));
                // a shorter press is a tap on the logo
                Assert.DoesNotContain("UploadActivity", After(shown, "long ImageView 1000").Split("> long ImageView 5200")[0]);
                var name = Regex.Match(shown, "Filename for the support: (\\w+\\.zip)").Groups[1].Value;
                using var zip = Zip(server.SupportUpload(name));
                var entries = zip.Entries.Select(e => e.FullName).ToList();
                Assert.True(entries.Contains("android_id") && entries.Any(e => e.EndsWith("XMLDocuments/User.xml")), string.Join("\n", entries));
                // the archive was written into the data folder and is gone after the upload
                Assert.Empty(Directory.GetFiles(device, "*.zip"));
            }
            finally
            {
                server.Stop();
            }
        }

        [Fact]
        public void CrashFromTheAboutDialogIsOfferedAtTheNextStartAndSentWithTheContactInfo()
        {
            var server = Server();
            try
            {
                var device = NewDevice();
                var title = "Brararia " + typeof(Brararia.AndroidApp.App).Assembly.GetName().Version.ToString(3);
                // Tapping the version title in the About dialog crashes the app; the name typed in
                // the app settings first becomes the report's contact info.
                var shown = Run(device, new[] { "tap \"Manage accounts\"", "tap About", "tap \"App settings\"", "type Name \"Jane Roe\"", "tap OK",
                    "tap About", $"tap \"{title}\"", "tap OK" }, UploadTo(server));
                Assert.Contains("-- dialog: \n  TextView \"" + title + "\"", shown);
                // CrashActivity wrote the report into the device's temp folder and ended the process
                Assert.Single(Directory.GetFiles(device, "brararia_crashreport_*.json"));
                // Output ending at the last step shows the process stopped there.
                Assert.EndsWith("> tap OK\n", shown);

                // A second run on the same device folder is the next start, where the stored
                // report is offered.
                shown = Run(device, new[] { "wait \"Log send mail\"", "tap \"Send Log once next time\"", "wait \"Save data once\"",
                    "tap \"Save data once to help customer service\"", "wait 2000" }, UploadTo(server));
                using var zip = Zip(server.SupportUpload("crashreport_Json.zip"));
                var entry = Assert.Single(zip.Entries);
                Assert.StartsWith("brararia_crashreport_", entry.Name);
                var report = JObject.Parse(new StreamReader(entry.Open()).ReadToEnd());
                Assert.Equal("user created crash for log purpose", (string)report["ExceptionMessage"]);
                Assert.Equal("Jane Roe", (string)report["ContactInfo"]["Name"]);
                Assert.Empty(Directory.GetFiles(device, "brararia_crashreport_*"));
            }
            finally
            {
                server.Stop();
            }
        }

        [Fact]
        public void UploadCancelledWhileZippingLeavesNoArchive()
        {
            var data = NewDevice();
            // Five files give zipping several steps, so a cancel after the first file lands
            // mid-archive.
            for (var i = 0; i < 5; i++)
                File.WriteAllText(Path.Combine(data, $"file{i}.txt"), "data");
            // The uploader works on the global data folder, so it is swapped here and restored in
            // finally.
            var dataDir = AndroidSystem.DataDir;
            AndroidSystem.DataDir = data;
            if (Application.Context == null)
                new Application();
            var upload = UploaderWrapper.Instance;
            var zipped = 0;
            var ended = new ManualResetEventSlim();
            // Cancel is called on the first Zip message only; ended is set once the cancel message
            // is shown and the uploader has stopped.
            EventHandler<EventArgs> changed = (s, e) =>
            {
                // the user cancels when the first file is packed
                if (upload.LastMessage.StartsWith("Zip:") && ++zipped == 1)
                    upload.Cancel();
                if (upload.LastMessage.StartsWith("cancel by User") && !upload.Running)
                    ended.Set();
            };
            upload.StateChanged += changed;
            try
            {
                upload.StartCompleteExport();
                Assert.True(ended.Wait(10000), upload.LastMessage);
                Assert.Equal(1, zipped);
                Assert.Empty(Directory.GetFiles(data, "*.zip"));
            }
            finally
            {
                // The uploader instance is shared, so the handler is removed to keep it from
                // acting in later tests.
                upload.StateChanged -= changed;
                AndroidSystem.DataDir = dataDir;
            }
        }
    }
}
