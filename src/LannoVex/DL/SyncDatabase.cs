/*
 * Holds the process-wide sync BaseDatabase. GetInstance creates it lazily and
 * CloseCurrentConnection discards it, both under DbLocker, which UpgradeDb also holds while moving
 * data into it. The constructor always throws, so the cached instance is a plain BaseDatabase of
 * type Sync.
 */
using LannoVex.SQLite;
using System;

namespace LannoVex.DL
{
    class SyncDatabase : BaseDatabase
    {
        internal static readonly object DbLocker = new object();
        private static BaseDatabase _dataBase = null;
        public static bool IsConnected => _dataBase != null;

        public SyncDatabase() : base(DatabaseType.Unknown) {
            throw new NotImplementedException("you cannot use the constructor");
        }

        public static BaseDatabase GetInstance() {
            lock (DbLocker) {
                if (_dataBase != null) {
                    return _dataBase;
                } else {
                    _dataBase = new BaseDatabase(DatabaseType.Sync);
                    return _dataBase;
                }
            }
        }

        public static void CloseCurrentConnection() {
            lock (DbLocker) {
                // Nulling the field makes IsConnected false, and the next GetInstance opens a
                // fresh connection.
                _dataBase?.CloseConnection();
                _dataBase = null;
            }
        }
    }
}
