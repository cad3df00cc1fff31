using System.Diagnostics;
using System.IO;
using System.Linq;
using Brararia.Stubs.Server;

namespace Brararia.Tests
{
    /// <summary>
    /// The device program as a user runs it (its own process: the app it starts is one per process), driven by a command
    /// script, against the server stand-in's sample app.
    /// </summary>
    public static class DeviceProgram
    {
        public static StandInServer Server() => new StandInServer(new StandInSettings { TcpPort = 0, HttpPort = 0 }).Start();

        /// <summary>A fresh device folder (data and temp folder: no crash reports of earlier runs).</summary>
        public static string NewDevice() => Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "brararia-tests", Guid.NewGuid().ToString("n"))).FullName;

        /// <summary>The login page's steps on a fresh device up to the main menu.</summary>
        public static string[] Login(StandInServer server) => new[] { "type Server 127.0.0.1", "type 7020 " + server.TcpPort, "type User DEMO",
            "type Password demo", "tap Login", "wait Yes", "tap Yes", "wait Customers" };

        /// <summary>Opens the card of customer C0002 (Jane Doe) from the main menu.</summary>
        public static readonly string[] ToJanesCard = { "tap Customers", "wait \"Name Jane Doe\"", "tap \"Name Jane Doe\"", "wait Details" };

        /// <summary>Logs in on a fresh device and runs the commands from the main menu on; the printed screens.</summary>
        public static string OnMainMenu(StandInServer server, params string[] commands) => Run(NewDevice(), Login(server).Concat(commands));

        /// <summary>Runs the commands on the device in the given folder (further device program settings, e.g. --upload URL); the
        /// printed screens. A failed command or a crash fails the test.</summary>
        public static string Run(string device, IEnumerable<string> commands, params string[] settings)
        {
            var script = Path.Combine(device, "script.txt");
            File.WriteAllLines(script, commands.Append("quit"));
            var start = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet") { RedirectStandardOutput = true };
            foreach (var arg in new[] { Path.Combine(AppContext.BaseDirectory, "Brararia.Device.dll"), script, "--data", device }.Concat(settings))
                start.ArgumentList.Add(arg);
            start.Environment["TMPDIR"] = device;
            // no diagnostics socket of the runtime in the device's (temp and data) folder, which the app zips for support
            start.Environment["DOTNET_EnableDiagnostics"] = "0";
            using var process = Process.Start(start);
            var shown = process.StandardOutput.ReadToEnd();
            Assert.True(process.WaitForExit(30000), shown);
            Assert.False(shown.Contains("\n! ") || shown.Contains("crash: "), shown);
            return shown;
        }

        /// <summary>The last screen printed.</summary>
        public static string Last(string shown) => shown.Substring(shown.LastIndexOf("== "));

        /// <summary>The screens printed from the given command on.</summary>
        public static string After(string shown, string command) => shown.Substring(shown.IndexOf("> " + command + "\n"));
    }
}
