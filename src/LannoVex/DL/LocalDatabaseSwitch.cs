/*
 * Routes requests for the main or sync database to the matching singleton, and opens or closes
 * both together. Until UpgradeDb.CanActivateProcessingWithSynchronisationDb is true, every
 * request, including one for Sync, gets the main instance. So before that point LoadDataBase
 * leaves the sync singleton unopened.
 */
using LannoVex.SQLite;
using System;

namespace LannoVex.DL
{
    static class LocalDatabaseSwitch
    {
        public static bool MainDbIsOpen => MainDatabase.IsConnected;
        public static bool SyncDbIsOpen => SyncDatabase.IsConnected;

        public static void CloseDataBase() {
            if (MainDbIsOpen)
                MainDatabase.CloseCurrentConnection();
            if (SyncDbIsOpen)
                SyncDatabase.CloseCurrentConnection();
            TableDataManager.ClearInstance();
        }

        public static void LoadDataBase() {
            if (!MainDbIsOpen) {
                LocalDatabaseSwitch.GetInstance(DatabaseType.Main);
            }
            if (!SyncDbIsOpen) {
                LocalDatabaseSwitch.GetInstance(DatabaseType.Sync);
            }
            // This throws only when neither database opened. Having just the main database open is
            // accepted.
            if (!MainDbIsOpen && !SyncDbIsOpen) {
                throw new Exception("could not open both Databases");
            }
        }


        public static BaseDatabase GetInstance(DatabaseType type) {
            if (!UpgradeDb.CanActivateProcessingWithSynchronisationDb) {
                return MainDatabase.GetInstance();

            } else {
                if (type == DatabaseType.Main) {
                    return MainDatabase.GetInstance();
                } else {
                    return SyncDatabase.GetInstance();
                }
            }
        }


    }
}
