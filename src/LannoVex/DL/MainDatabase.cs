/*
 * Holds the process-wide main BaseDatabase. GetInstance creates it on first use and
 * CloseCurrentConnection discards it, both under DbLocker, which UpgradeDb also holds during its
 * migration. The constructor always throws, so the cached instance is a plain BaseDatabase of type
 * Main.
 */
using LannoVex.SQLite;
using System;

namespace LannoVex.DL
{
    class MainDatabase : BaseDatabase
    {
        internal static readonly object DbLocker = new object();
        private static BaseDatabase _dataBase = null;
        public static bool IsConnected => _dataBase != null;

        public MainDatabase() : base(DatabaseType.Unknown) {
            throw new NotImplementedException("you cannot use the constructor");
        }

        public static BaseDatabase GetInstance() {
            lock (DbLocker) {
                if (_dataBase != null) {
                    return _dataBase;
                } else {
                    _dataBase = new BaseDatabase(DatabaseType.Main);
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
