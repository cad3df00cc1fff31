using System.IO;

namespace LannoVex.SQLite
{
    /// <summary>
    /// Database files of the logged-in account: "dbName.db3" and "dbName_sync.db3" in the app's
    /// private folder (the names UserManager deletes).
    /// </summary>
    internal static class DatabasePathBuilding
    {
        public static string DatabaseFilePath => FileManager.FileManagement.DocumentPath;

        public static string MainDatabaseFilePathComplete => Path.Combine(DatabaseFilePath, BL.Session.GetInstance().dbName + ".db3");

        public static string SyncDatabaseFilePathComplete => Path.Combine(DatabaseFilePath, BL.Session.GetInstance().dbName + "_sync.db3");
    }
}
