/*
 * Exercises the support features end to end on a freshly prepared account. Device defines the
 * script tables, sets the device information, writes one log entry and one Documents file, and
 * points TMPDIR into the account's folder. The session test starts the support client with
 * SslTcpClient.RunSupport against a local server object. It then sends numbered requests through
 * that server and checks the JSON of each answer. The extraction test turns the callback APIs into
 * tasks and inspects the compressed JSON file and the per-table text files. Both tests put TMPDIR
 * back in finally, whether or not an assertion failed.
 */
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Brararia.Stubs.Server;
using EldeNo;
using LannoVex.Helper;
using LannoVex.UI;
using LannoVex.Version_Management;
using Newtonsoft.Json.Linq;
using PeltaFen;

namespace Brararia.Tests
{
    /// <summary>
    /// The core's support entries for the app's support tooling: the remote-support session (SslTcpClient.RunSupport
    /// against the support server stand-in) and the extraction files (UIAppSupport.StartExtraction, UIDBSystemTableSnapshot).
    /// </summary>
    public class SupportTests
    {
        /// <summary>A fresh account with tasks in its tables, the platform's device information, a log line and a file; the
        /// temp folder (TMPDIR) is the account's own "tmp" folder until the returned action restores it.</summary>
        static (string Home, Action Restore) Device()
        {
            var home = TestAccount.NewSession();
            // The previous value, possibly null, is kept for the returned action; setting a
            // variable to null removes it again.
            var tmpDir = Environment.GetEnvironmentVariable("TMPDIR");
            // Temporary files written by the code under test then land inside this account's
            // folder, which is where the extraction assertions look for them.
            Environment.SetEnvironmentVariable("TMPDIR", Directory.CreateDirectory(Path.Combine(home, "tmp")).FullName);
            // Define runs a TABLEINIT through receiving-task processing and opens the account on
            // first use, so the task tables hold the TABLEINIT row that both the snapshot and the
            // extraction must contain.
            TestTables.Define(TestTables.ScriptTables);
            // as App.OnCreate does: the constructor hands the information to the support calls
            PlatformVariables.Info = new DeviceVersionInformation { OS = "Android", Model = "Stand-in" };
            // Both tests match this entry with EndsWith(":support log line"), so the stored entry
            // carries a prefix ending in a colon; the extraction file holds it Base64-encoded.
            ExceptionHandling.HandleLogMessage(Encoding.UTF8.GetBytes("support log line"));
            // The folder listing and the extraction must both report this file as a FileInfo.Name
            // token.
            File.WriteAllText(Path.Combine(home, "Documents", "note.txt"), "note");
            return (home, () => Environment.SetEnvironmentVariable("TMPDIR", tmpDir));
        }

        [Fact]
        public void SupportSessionAnswersTheServersRequests()
        {
            var (home, restore) = Device();
            var server = new StandInSupportServer().Start();
            try
            {
                // The requests below are sent after this call returns, so the support session
                // keeps running in the background until EndSupport.
                SslTcpClient.RunSupport("127.0.0.1", server.Port);
                // the keep-alive timer: an unasked Alive 5 s after the handshake without incoming traffic (the wait leaves room for a slow handshake)
                server.Next(3, TimeSpan.FromSeconds(15));

                // Ask(1) with no payload returns the client's answer, and the registration
                // credentials are in its SubContract.
                var register = server.Ask(1)["SubContract"];
                Assert.Equal(("YOUR_CLIENT_ID", "1234"), ((string)register["ClientId"], (string)register["AuthToken"]));
                // The answer echoes the sub-contract type in SubContractTypeName, and its device
                // model comes from the PlatformVariables.Info set in Device.
                var registered = server.Ask(2, "PeltaFen.LoginDataContract", new { ClientId = "YOUR_CLIENT_ID" });
                Assert.Equal(("PeltaFen.LoginDataContract", "Stand-in"), ((string)registered["SubContractTypeName"], (string)registered["SubContract"]["DeviceVersionInfos"]["Model"]));
                Assert.Equal(1, (int)server.Ask(3)["Direction"]);

                // Each request from here on carries its own RequestedSupporterId, and each answer
                // must echo it, which ties the reply to that request rather than to an earlier
                // one.
                var version = server.Ask(7, "PeltaFen.DeviceVersionContract", new { RequestedSupporterId = "S7" })["SubContract"];
                Assert.Equal(("S7", "Stand-in"), ((string)version["RequestedSupporterId"], (string)version["DeviceVersionInfos"]["Model"]));
                var files = server.Ask(8, "PeltaFen.FileFolderInformationContract", new { RequestedSupporterId = "S8" })["SubContract"];
                Assert.Equal("S8", (string)files["RequestedSupporterId"]);
                // The recursive path "$..FileInfo.Name" matches at any depth, so the check does
                // not depend on where Documents sits in the folder tree.
                Assert.Contains("note.txt", files.SelectTokens("$..FileInfo.Name").Select(x => (string)x));
                var tables = server.Ask(100, "PeltaFen.TransferTableSnapshotContract", new { RequestedSupporterId = "S100" })["SubContract"];
                Assert.Equal("S100", (string)tables["RequestedSupporterId"]);
                Assert.Contains("TABLEINIT", tables["TableSnapshot"]["SystemReceivingTasks"].Select(x => (string)x["SubType"]));
                Assert.NotEmpty(tables["TableSnapshot"]["SystemSendingTasks"]);
                // The snapshot's Setup takes the session language set by TestTables.EnsureAccount
                // (langCode ENU).
                Assert.Equal("ENU", (string)tables["TableSnapshot"]["Setup"]["langCode"]);
                var log = server.Ask(101, "PeltaFen.DeviceLogContract", new { RequestedSupporterId = "S101" })["SubContract"];
                Assert.Equal("S101", (string)log["RequestedSupporterId"]);
                Assert.Contains(log["Entries"], x => ((string)x).EndsWith(":support log line"));
            }
            finally
            {
                // The client session ends before the server stops, and TMPDIR is restored last,
                // even when an assertion above failed.
                SslTcpClient.EndSupport();
                server.Stop();
                restore();
            }
        }

        [Fact]
        public void ExtractionsWriteTheirFiles()
        {
            var (home, restore) = Device();
            try
            {
                var extraction = new TaskCompletionSource<string[]>();
                // The two callbacks complete the TaskCompletionSource, so the callback API becomes
                // a task that can be awaited with a timeout.
                UIAppSupport.StartExtraction(x => extraction.SetResult(x), x => extraction.SetException(new Exception(x)));
                // WaitAsync bounds the wait at 20 seconds (Result then throws an
                // AggregateException), and Assert.Single requires exactly one file path.
                var file = Assert.Single(extraction.Task.WaitAsync(TimeSpan.FromSeconds(20)).Result);
                Assert.Equal(Path.Combine(home, "tmp"), Path.GetDirectoryName(file));
                // The file holds compressed UTF-8 JSON with the table extractions, the device
                // information, the file listing and the Base64 log entries checked below.
                var data = JObject.Parse(Encoding.UTF8.GetString(ByteArrayHelper.DecompressByteArrayToByteArray(File.ReadAllBytes(file))));
                Assert.Contains("TABLEINIT", data["SystemTransferTableExtractions"]["SystemReceivingTasks"].Select(x => (string)x["SubType"]));
                Assert.Equal("Stand-in", (string)data["DeviceVersionInformation"]["Model"]);
                Assert.Contains("note.txt", data.SelectTokens("$..FileInfo.Name").Select(x => (string)x));
                Assert.Contains(data["Log"], x => Encoding.UTF8.GetString(Convert.FromBase64String((string)x)).EndsWith(":support log line"));

                // the four task and setup tables, one tab-separated file each (a failure would leave a file out)
                var snapshot = new TaskCompletionSource<string[]>();
                // TrySetException does not throw when the source is already completed, so a
                // failure reported after the result leaves that result in place.
                new UIDBSystemTableSnapshot().CreateSnapshotPerFiles(x => snapshot.SetResult(x), x => snapshot.TrySetException(new Exception(x)));
                var tables = snapshot.Task.WaitAsync(TimeSpan.FromSeconds(20)).Result;
                // Each file name starts with its table name followed by an underscore, and the
                // order is fixed; the indexes 1 (receiving tasks) and 3 (user setup) used below
                // depend on it.
                Assert.Equal(new[] { "SendingTask", "ReceivingTask", "TransferTask", "UserSetup" }, tables.Select(x => Path.GetFileName(x).Split('_')[0]));
                Assert.All(tables, x => Assert.Equal(Path.Combine(home, "tmp", "TaskDocumentCache"), Path.GetDirectoryName(x)));
                // Skip(1) drops the header row; the third tab-separated column of a receiving-task
                // row must hold TABLEINIT for at least one row.
                Assert.Contains(File.ReadAllLines(tables[1]).Skip(1), x => x.Split('\t')[2] == "TABLEINIT");
                // Column 12 (zero-based) of the first data row in the user-setup file must be the
                // session language.
                Assert.Equal("ENU", File.ReadAllLines(tables[3])[1].Split('\t')[12]);
            }
            finally
            {
                // No server was started here, so only TMPDIR needs restoring.
                restore();
            }
        }
    }
}
