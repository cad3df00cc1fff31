using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Brararia.Stubs.Server;
using Newtonsoft.Json.Linq;
using static Brararia.Tests.DeviceProgram;

namespace Brararia.Tests
{
    /// <summary>
    /// Biometric login and the push registration as a user meets them: the device program (its own process, a device with a
    /// fingerprint sensor) against the server stand-in, which also plays the push service; two starts of the app on the same
    /// device folder.
    /// </summary>
    public class BiometricPushScreenTests
    {
        [Fact]
        public void BiometricLoginActivatedOnTheMainMenuLogsInAfterTheNextStartsPromptAndACancelledPromptDoesNot()
        {
            var server = Server();
            try
            {
                var device = NewDevice();
                File.WriteAllText(Path.Combine(device, "features.txt"), "android.hardware.fingerprint");
                var first = Run(device, Login(server).Concat(new[] { "menu Menu", "tap \"Activate biometric login\"", "menu Menu", "tap Logout", "wait \"Manage Accounts\"" }));
                // the password is kept encrypted in the app's preferences, under user and instance
                string Preferences() => string.Concat(Directory.GetFiles(Path.Combine(device, "shared_prefs")).Select(File.ReadAllText));
                var preferences = Preferences();
                Assert.True(preferences.Contains("\"demo_demo:127.0.0.1:" + server.TcpPort + "\": ") && !preferences.Contains("\"demo\""), first + preferences);

                var second = Run(device, new[] { "wait \"Manage Accounts\"", "next Password", "wait Fingerprint", "tap Cancel", "wait 500", "screen",
                    "next Password", "wait Fingerprint", "tap Fingerprint", "wait Customers",
                    "menu Menu", "tap \"Deactivate biometric login\"", "menu Menu", "tap Logout", "wait \"Manage Accounts\"" });

                var cancelled = After(second, "screen");
                cancelled = cancelled.Substring(0, cancelled.IndexOf("> next Password"));
                Assert.True(cancelled.StartsWith("> screen\n== LoginPageActivity") && !cancelled.Contains("-- dialog"), second);
                Assert.True(After(second, "tap Fingerprint").Contains("== MainMenuPageActivity"), second);
                // deactivated: the login page shows no biometric button
                Assert.True(Last(second).StartsWith("== LoginPageActivity") && Last(second).Contains("EditText (Password)\n  TextView gone"), second);

                // activated again with the same password, the stored value differs (a fresh IV each time)
                var key = "\"demo_demo:127.0.0.1:" + server.TcpPort + "\": ";
                var before = preferences.Split(key)[1].Split('"')[1];
                Run(device, new[] { "type Password demo", "tap Login", "wait Customers", "menu Menu", "tap \"Activate biometric login\"", "wait 500" });
                var again = Preferences().Split(key)[1].Split('"')[1];
                Assert.True(again != before && again.Length == before.Length, before + " " + again);
            }
            finally
            {
                server.Stop();
            }
        }

        [Fact]
        public void StartRegistersThePushTokenARefreshedOneIsRegisteredAgainAndTheCrashReportCarriesIt()
        {
            var log = new ConcurrentQueue<string>();
            var server = new StandInServer(new StandInSettings { TcpPort = 0, HttpPort = 0, Log = log.Enqueue }).Start();
            try
            {
                var device = NewDevice();
                var title = "Brararia " + typeof(Brararia.AndroidApp.App).Assembly.GetName().Version.ToString(3);
                Run(device, new[] { "wait 1000", "token", "wait 1000", "tap \"Manage accounts\"", "tap About", $"tap \"{title}\"", "tap OK" },
                    "--push", $"http://127.0.0.1:{server.HttpPort}/json/1.3/registerDevice");

                // the app's id from its manifest, the device's android id masked
                var hwid = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(File.ReadAllText(Path.Combine(device, "android_id"))))).ToLowerInvariant();
                var tokens = log.Where(x => x.StartsWith("push registerDevice ")).Select(x => x.Split(' ')).ToList();
                Assert.True(tokens.Count == 2 && tokens.All(x => x[2] == "XXXXX-XXXXX" && x[4] == hwid) && tokens[0][6] != tokens[1][6], string.Join("\n", log));
                var report = JObject.Parse(File.ReadAllText(Directory.GetFiles(device, "brararia_crashreport_*.json").Single()));
                Assert.Equal(tokens[1][6], (string)report["Header"]["DeviceNotificationToken"]);
            }
            finally
            {
                server.Stop();
            }
        }
    }
}
