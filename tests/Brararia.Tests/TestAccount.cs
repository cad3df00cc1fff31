using System.IO;
using System.Linq;
using Xunit.Abstractions;
using LannoVex.BL;
using LannoVex.DL;

[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: TestCollectionOrderer("Brararia.Tests.AppStartLastOrderer", "Brararia.Tests")]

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

    /// <summary>
    /// The app model can be initialised once per process: the tests that start the whole app (ScriptTests, then
    /// AndroidAppTests) run after the ones that log in through the login page.
    /// </summary>
    public class AppStartLastOrderer : ITestCollectionOrderer
    {
        public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> testCollections) =>
            testCollections.OrderBy(c => c.DisplayName.EndsWith(".ScriptTests") ? 1 : c.DisplayName.EndsWith(".AndroidAppTests") ? 2 : 0).ThenBy(c => c.DisplayName);
    }
}
