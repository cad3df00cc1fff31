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
            var server = DeviceProgram.Server();
            string shown;
            try
            {
                shown = DeviceProgram.OnMainMenu(server);
            }
            finally
            {
                server.Stop();
            }

            var last = DeviceProgram.Last(shown);
            Assert.True(last.StartsWith("== MainMenuPageActivity") && last.Contains("\"Customers\"") && last.Contains("\"About\""), shown);
        }
    }
}
