using System.IO;
using System.Linq;
using static Brararia.Tests.DeviceProgram;

namespace Brararia.Tests
{
    /// <summary>
    /// Biometric login as a user meets it: the device program (its own process, a device with a fingerprint sensor)
    /// against the server stand-in; two starts of the app on the same device folder.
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
                var preferences = string.Concat(Directory.GetFiles(Path.Combine(device, "shared_prefs")).Select(File.ReadAllText));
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
            }
            finally
            {
                server.Stop();
            }
        }
    }
}
