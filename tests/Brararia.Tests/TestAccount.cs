using System.IO;
using LannoVex.BL;
using LannoVex.DL;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Brararia.Tests
{
    /// <summary>Points the app's data folder at a fresh temporary folder and starts a session for a new account.</summary>
    internal static class TestAccount
    {
        public static string NewSession()
        {
            TestTables.WaitForQueues();
            LocalDatabaseSwitch.CloseDataBase();
            Session.CloseSession();
            var home = Path.Combine(Path.GetTempPath(), "brararia-tests", Guid.NewGuid().ToString("n"));
            Directory.CreateDirectory(Path.Combine(home, "Documents"));
            Environment.SetEnvironmentVariable("HOME", home);
            Session.GetInstance().dbName = Guid.NewGuid().ToString("n");
            return home;
        }
    }
}
