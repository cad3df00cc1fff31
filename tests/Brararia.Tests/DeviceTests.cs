using System.Diagnostics;
using System.IO;
using Brararia.Stubs.Server;

namespace Brararia.Tests
{
    /// <summary>
    /// The device program as a user runs it (its own process: the app it starts is one per process), against the
    /// server stand-in, driven by a command script.
    /// </summary>
    public class DeviceTests
    {
        [Fact]
        public void ScriptAddsTheAccountAndReachesTheMainMenuWithTheServedTiles()
        {
            var data = Path.Combine(Path.GetTempPath(), "brararia-tests", Guid.NewGuid().ToString("n"));
            Directory.CreateDirectory(data);
            var server = new StandInServer(new StandInSettings { TcpPort = 0, HttpPort = 0 }).Start();
            string shown;
            try
            {
                var script = Path.Combine(data, "login.txt");
                File.WriteAllLines(script, new[] { "type Server 127.0.0.1", "type 7020 " + server.TcpPort, "type User DEMO", "type Password demo",
                    "tap Login", "wait Yes", "tap Yes", "wait Customers", "quit" });
                var start = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet") { RedirectStandardOutput = true };
                foreach (var arg in new[] { Path.Combine(AppContext.BaseDirectory, "Brararia.Device.dll"), script, "--data", data })
                    start.ArgumentList.Add(arg);
                // a fresh device: no crash reports of earlier runs in its temp folder
                start.Environment["TMPDIR"] = data;
                using var device = Process.Start(start);
                shown = device.StandardOutput.ReadToEnd();
                Assert.True(device.WaitForExit(30000), shown);
            }
            finally
            {
                server.Stop();
            }

            var last = shown.Substring(shown.LastIndexOf("== "));
            Assert.True(!shown.Contains("\n! ") && !shown.Contains("crash: ") && last.StartsWith("== MainMenuPageActivity")
                && last.Contains("\"Customers\"") && last.Contains("\"About\""), shown);
        }
    }
}
