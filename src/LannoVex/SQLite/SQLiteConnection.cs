using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using NetSqlite = SQLite;
using Sqlite3Statement = SQLitePCL.sqlite3_stmt;
using Column = LannoVex.SQLite.TableMapping.Column;

namespace LannoVex.SQLite
{
    /// <summary>
    /// sqlite-net connection extended by the project: typed tables with composite keys (own
    /// attributes), runtime tables built from server definitions (TableObject/TableMapping) with
    /// dictionary rows and DataRow reads, and the raw helpers the data layer calls.
    /// </summary>
    internal class SQLiteConnection : NetSqlite.SQLiteConnection
    {
        private static readonly IntPtr Transient = new IntPtr(-1);
        private static readonly ConcurrentDictionary<Type, TypedTable> TypedTables = new ConcurrentDictionary<Type, TypedTable>();

        /// <summary>
        /// Runtime mappings by technical name and by company suffix + virtual table name.
        /// </summary>
        private readonly Dictionary<string, TableMapping> _runtimeMappings = new Dictionary<string, TableMapping>();

        private bool _disposed;

        public SQLiteConnection(string databasePath, bool storeDateTimeAsTicks) : base(databasePath, storeDateTimeAsTicks)
        {
        }

        public bool ConnectionIsOpen => !_disposed;

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            _disposed = true;
        }

        protected override NetSqlite.SQLiteCommand NewCommand()
        {
            return new SQLiteCommand(this);
        }

        public new SQLiteCommand CreateCommand(string cmdText, params object[] ps)
        {
            return (SQLiteCommand)base.CreateCommand(cmdText, ps);
        }

        #region transactions

        public void TransactionBegin()
        {
            BeginTransaction();
        }

        /// <summary>
        /// Commits the open transaction, or rolls it back when rollback is true.
        /// </summary>
        public void TransactionEnd(bool rollback = false)
        {
            if (rollback)
                Rollback();
            else
                Commit();
        }

        public void TransactionRollback()
        {
            Rollback();
        }

        #endregion

        #region schema

        internal static string SqlType(Type type, int maxLength)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type == typeof(string))
                return maxLength > 0 ? "varchar(" + maxLength + ")" : "varchar";
            if (type == typeof(byte[]))
                return "blob";
            if (type == typeof(long) || type == typeof(DateTime) || type == typeof(ulong))
                return "bigint";
            if (type == typeof(double) || type == typeof(float) || type == typeof(decimal))
                return "float";
            if (type == typeof(Guid))
                return "varchar(36)";
            return "integer";
        }

        /// <summary>
        /// Creates the table, or adds the columns it lacks. A single auto-increment key becomes
        /// "integer primary key autoincrement", other keys one PRIMARY KEY (...) constraint.
        /// </summary>
        private int CreateOrMigrateTable(string tableName, IList<KeyValuePair<string, string>> columnDecls, IList<string> pkNames, string autoIncName)
        {
            var existing = GetTableInfo(tableName);
            if (existing.Count > 0)
            {
                foreach (var decl in columnDecls.Where(x => existing.All(e => !string.Equals(e.name, x.Key, StringComparison.OrdinalIgnoreCase))))
                    Execute("ALTER TABLE \"" + tableName + "\" ADD COLUMN " + decl.Value);
                return (int)NetSqlite.CreateTableResult.Migrated;
            }
            var autoInc = autoIncName != null && pkNames.Count == 1 && pkNames[0] == autoIncName;
            var decls = columnDecls.Select(x => autoInc && x.Key == autoIncName ? "\"" + x.Key + "\" integer primary key autoincrement" : x.Value).ToList();
            if (pkNames.Count > 0 && !autoInc)
                decls.Add("PRIMARY KEY (" + string.Join(", ", pkNames.Select(x => "\"" + x + "\"")) + ")");
            Execute("CREATE TABLE IF NOT EXISTS \"" + tableName + "\" (" + string.Join(", ", decls) + ")");
            return (int)NetSqlite.CreateTableResult.Created;
        }

        private void CreateIndex(string indexName, string tableName, bool unique, IEnumerable<string> columns)
        {
            Execute("CREATE " + (unique ? "UNIQUE " : "") + "INDEX IF NOT EXISTS \"" + indexName + "\" ON \"" + tableName + "\" (" + string.Join(", ", columns.Select(x => "\"" + x + "\"")) + ")");
        }

        /// <summary>
        /// Typed table from the LannoVex.SQLite attributes (PrimaryKey, AutoIncrement, MaxLength, Indexed).
        /// </summary>
        public new int CreateTable<T>()
        {
            var t = TypedTable.Get(typeof(T));
            var result = CreateOrMigrateTable(t.Name, t.Props.Select(p => new KeyValuePair<string, string>(p.Name, "\"" + p.Name + "\" " + SqlType(p.PropertyType, p.GetCustomAttribute<MaxLengthAttribute>(true)?.Value ?? 0))).ToList(),
                t.Pks.Select(p => p.Name).ToList(), t.AutoInc?.Name);
            foreach (var index in t.Props.SelectMany(p => p.GetCustomAttributes<IndexedAttribute>(true).Select(a => new { p.Name, a })).GroupBy(x => x.a.Name))
                CreateIndex(index.Key, t.Name, index.Any(x => x.a.Unique), index.OrderBy(x => x.a.Order).Select(x => x.Name));
            return result;
        }

        /// <summary>
        /// Runtime table from a server definition: the table, its indexes and its mapping.
        /// </summary>
        public int CreateTable(TableObject tableObject)
        {
            var map = new TableMapping(tableObject);
            var result = CreateOrMigrateTable(map.Name, map.Columns.Select(c => new KeyValuePair<string, string>(c.Name, c.SqlDecl)).ToList(),
                map.PKs.Select(c => c.Name).ToList(), map.Columns.FirstOrDefault(c => c.IsAutoInc)?.Name);
            foreach (var index in map.Indexes.Values)
                CreateIndex(index.Name, map.Name, index.IsUnique, index.ColumnNames);
            lock (_runtimeMappings)
            {
                _runtimeMappings[map.Name] = map;
                _runtimeMappings[map.TechnicalCompanySuffix + map.VirtualTableName] = map;
            }
            return result;
        }

        /// <summary>
        /// By technical name, or by virtual table name: a per-company table for the session's company.
        /// </summary>
        public TableMapping GetMapping(string tableName)
        {
            lock (_runtimeMappings)
            {
                return tableName != null && (_runtimeMappings.TryGetValue(tableName, out var map) || _runtimeMappings.TryGetValue(BL.Session.GetInstance().currentCompanyTechnicalSuffix + tableName, out map)) ? map : null;
            }
        }

        /// <summary>
        /// The runtime table mappings of this connection.
        /// </summary>
        public new IEnumerable<TableMapping> TableMappings
        {
            get
            {
                lock (_runtimeMappings)
                {
                    return _runtimeMappings.Values.Distinct().ToList();
                }
            }
        }

        /// <summary>
        /// Forgets the mappings of a table (all companies) whose tables were dropped.
        /// </summary>
        public void DeleteTableFromInternalCatalog(string orgName)
        {
            lock (_runtimeMappings)
            {
                foreach (var key in _runtimeMappings.Where(x => x.Value.OrgName == orgName).Select(x => x.Key).ToList())
                    _runtimeMappings.Remove(key);
            }
        }

        /// <summary>
        /// The columns of a table; the type in lower case as declared here (SQLite reports
        /// standard type names in upper case).
        /// </summary>
        public new List<TableColumnInfo> GetTableInfo(string tableName)
        {
            var columns = Query<TableColumnInfo>("pragma table_info(\"" + tableName + "\")");
            columns.ForEach(x => x.type = x.type?.ToLowerInvariant());
            return columns;
        }

        public bool CheckTableExists(string tableName)
        {
            return ExecuteScalar<int>("select count(*) from sqlite_master where type = 'table' and name = ?", tableName) > 0;
        }

        public bool CheckTriggerExists(string triggerName)
        {
            return ExecuteScalar<int>("select count(*) from sqlite_master where type = 'trigger' and name = ?", triggerName) > 0;
        }

        /// <summary>
        /// Drops the table if it exists; true when it is gone.
        /// </summary>
        public bool DropTable(string tableName)
        {
            Execute("DROP TABLE IF EXISTS \"" + tableName + "\"");
            return !CheckTableExists(tableName);
        }

        public bool DropTrigger(string triggerName)
        {
            Execute("DROP TRIGGER IF EXISTS \"" + triggerName + "\"");
            return !CheckTriggerExists(triggerName);
        }

        /// <summary>
        /// First column of every result row of the statement.
        /// </summary>
        public IEnumerable<string> GetAllTechnicalTablesNames(string sql, string column, string arg)
        {
            return QueryScalars<string>(sql, arg);
        }

        #endregion

        #region typed rows (composite keys)

        public new int Insert(object obj)
        {
            if (obj == null)
                return 0;
            var t = TypedTable.Get(obj.GetType());
            var cols = t.Props.Where(p => p != t.AutoInc).ToArray();
            var count = Execute("INSERT INTO \"" + t.Name + "\" (" + string.Join(", ", cols.Select(p => "\"" + p.Name + "\"")) + ") VALUES (" + string.Join(", ", cols.Select(p => "?")) + ")",
                cols.Select(p => p.GetValue(obj)).ToArray());
            if (t.AutoInc != null)
                t.AutoInc.SetValue(obj, Convert.ChangeType(NetSqlite.SQLite3.LastInsertRowid(Handle), t.AutoInc.PropertyType));
            return count;
        }

        /// <summary>
        /// Updates the row with the object's key values (all key columns).
        /// </summary>
        public new int Update(object obj)
        {
            if (obj == null)
                return 0;
            var t = TypedTable.Get(obj.GetType());
            var cols = t.Props.Where(p => !t.Pks.Contains(p)).ToArray();
            return Execute("UPDATE \"" + t.Name + "\" SET " + string.Join(", ", cols.Select(p => "\"" + p.Name + "\" = ?")) + " WHERE " + t.KeyWhere,
                cols.Concat(t.Pks).Select(p => p.GetValue(obj)).ToArray());
        }

        /// <summary>
        /// Deletes the row with the object's key values (all key columns).
        /// </summary>
        public new int Delete(object obj)
        {
            if (obj == null)
                return 0;
            var t = TypedTable.Get(obj.GetType());
            return Execute("DELETE FROM \"" + t.Name + "\" WHERE " + t.KeyWhere, t.Pks.Select(p => p.GetValue(obj)).ToArray());
        }

        /// <summary>
        /// One UPDATE of a typed table: entries with IsWhere form the WHERE part (with their
        /// Operator), the others the SET part.
        /// </summary>
        public int SimpleBulkUpdates(Type tbl, ref List<BulkUpdateObjValues> objVal)
        {
            var set = objVal.Where(x => !x.IsWhere).ToList();
            var where = objVal.Where(x => x.IsWhere).ToList();
            return Execute("UPDATE \"" + TypedTable.Get(tbl).Name + "\" SET " + string.Join(", ", set.Select(x => "\"" + x.Name + "\" = ?"))
                + (where.Count > 0 ? " WHERE " + string.Join(" AND ", where.Select(x => "\"" + x.Name + "\" " + x.Operator + " ?")) : ""),
                set.Concat(where).Select(x => x.Value).ToArray());
        }

        private sealed class TypedTable
        {
            public string Name;
            public PropertyInfo[] Props;
            public PropertyInfo[] Pks;
            public PropertyInfo AutoInc;
            public string KeyWhere;

            public static TypedTable Get(Type type)
            {
                return TypedTables.GetOrAdd(type, t =>
                {
                    var props = t.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanRead && p.GetSetMethod() != null).ToArray();
                    var pks = props.Where(p => p.IsDefined(typeof(PrimaryKeyAttribute), true)).ToArray();
                    return new TypedTable
                    {
                        Name = t.Name,
                        Props = props,
                        Pks = pks,
                        AutoInc = props.FirstOrDefault(p => p.IsDefined(typeof(AutoIncrementAttribute), true)),
                        KeyWhere = pks.Length == 0 ? null : string.Join(" AND ", pks.Select(p => "\"" + p.Name + "\" = ?"))
                    };
                });
            }
        }

        #endregion

        #region runtime rows (dictionaries)

        public RuntimeTableQuery Table(string tableName)
        {
            return new RuntimeTableQuery(this, GetMapping(tableName) ?? throw new Exception("could not find table mapping for " + tableName));
        }

        public RuntimeTableQuery Table(TableMapping map)
        {
            return new RuntimeTableQuery(this, map);
        }

        private static Column[] MapColumns(Dictionary<string, object> row, TableMapping map, bool withPks)
        {
            return map.Columns.Where(c => row.ContainsKey(c.Name) && (withPks || !c.IsPk)).ToArray();
        }

        private static string PkWhere(TableMapping map)
        {
            return string.Join(" AND ", map.PKs.Select(x => "\"" + x.Name + "\" = ?"));
        }

        /// <summary>
        /// Inserts the mapped columns of the row; columns the row lacks get their default value.
        /// </summary>
        public int Insert(ref Dictionary<string, object> row, ref TableMapping map)
        {
            var values = row;
            var cols = map.Columns.Where(c => values.ContainsKey(c.Name) || c.DefaultValue != null).ToArray();
            return Execute("INSERT INTO \"" + map.Name + "\" (" + string.Join(", ", cols.Select(c => "\"" + c.Name + "\"")) + ") VALUES (" + string.Join(", ", cols.Select(c => "?")) + ")",
                cols.Select(c => values.TryGetValue(c.Name, out var v) ? v : c.DefaultValue).ToArray());
        }

        /// <summary>
        /// Sets the non-key columns given in the row on the row with the row's key values; a row of key
        /// columns only has nothing to set and counts as updated when it exists.
        /// </summary>
        public int Update(ref Dictionary<string, object> row, ref TableMapping map)
        {
            var values = row;
            var cols = MapColumns(row, map, false);
            if (cols.Length == 0)
                return (int)ExecuteScalar<long>(map.RowCountByPrimaryKeySql, FillValuesCheckRowExistsSqlScript(ref row, map.PKs));
            return Execute("UPDATE \"" + map.Name + "\" SET " + string.Join(", ", cols.Select(c => "\"" + c.Name + "\" = ?")) + " WHERE " + PkWhere(map),
                cols.Select(c => values[c.Name]).Concat(FillValuesCheckRowExistsSqlScript(ref row, map.PKs)).ToArray());
        }

        /// <summary>
        /// Update of the fields given in the row (key values must be given too); one row only.
        /// </summary>
        public int SingleFieldUpdate(ref Dictionary<string, object> row, ref TableMapping map)
        {
            return Update(ref row, ref map);
        }

        public int Delete(ref Dictionary<string, object> row, ref TableMapping map)
        {
            return Execute("DELETE FROM \"" + map.Name + "\" WHERE " + PkWhere(map), FillValuesCheckRowExistsSqlScript(ref row, map.PKs));
        }

        /// <summary>
        /// Deletes the row with the key values of the DataRow.
        /// </summary>
        public int SingleDelete(DataRow row, TableMapping map)
        {
            return Execute("DELETE FROM \"" + map.Name + "\" WHERE " + PkWhere(map), map.PKs.Select(x => row[x, VirtualColumnAccess.DbValue]).ToArray());
        }

        /// <summary>
        /// The key values of the row in key order (parameters of RowCountByPrimaryKeySql etc.).
        /// </summary>
        public object[] FillValuesCheckRowExistsSqlScript(ref Dictionary<string, object> row, Column[] pks)
        {
            var values = row;
            return pks.Select(x => values.TryGetValue(x.Name, out var v) ? v : null).ToArray();
        }

        public List<pkColRealNameObject> FillPKValues(ref Dictionary<string, object> row, Column[] pks)
        {
            var values = row;
            return pks.Select(x =>
            {
                values.TryGetValue(x.Name, out var raw);
                var value = raw;
                return new pkColRealNameObject
                {
                    columnName = x.Name,
                    rawValue = raw,
                    Value = raw == null ? null : THC.TableHelperCls.FormatValue(x.VirtualColumnType, ref value, true)
                };
            }).ToList();
        }

        /// <summary>
        /// Names of the row's fields that are no column of the table, comma separated ("" if none).
        /// </summary>
        public string CheckColumnExistsForFieldUpdate(ref Dictionary<string, object> row, Column[] columns)
        {
            return string.Join(", ", row.Keys.Where(k => columns.All(c => c.Name != k)));
        }

        public long ExecuteScalarSqlScript(string sql, object[] args)
        {
            return ExecuteScalar<long>(sql, args);
        }

        public long ExecuteGetRowIdSqlScript(string sql, object[] args)
        {
            return ExecuteScalar<long>(sql, args);
        }

        /// <summary>
        /// Runs a query and returns its column names and raw values (long, double, string,
        /// byte[] or null).
        /// </summary>
        internal List<object[]> QueryRows(string sql, object[] args, out string[] names)
        {
            if (Trace)
                Tracer?.Invoke("Executing: " + sql);
            var stmt = NetSqlite.SQLite3.Prepare2(Handle, sql);
            try
            {
                for (var i = 0; i < args.Length; i++)
                    BindValue(stmt, i + 1, args[i]);
                var count = NetSqlite.SQLite3.ColumnCount(stmt);
                names = Enumerable.Range(0, count).Select(i => NetSqlite.SQLite3.ColumnName16(stmt, i)).ToArray();
                var rows = new List<object[]>();
                NetSqlite.SQLite3.Result r;
                while ((r = NetSqlite.SQLite3.Step(stmt)) == NetSqlite.SQLite3.Result.Row)
                {
                    var values = new object[count];
                    for (var i = 0; i < count; i++)
                    {
                        switch (NetSqlite.SQLite3.ColumnType(stmt, i))
                        {
                            case NetSqlite.SQLite3.ColType.Integer: values[i] = NetSqlite.SQLite3.ColumnInt64(stmt, i); break;
                            case NetSqlite.SQLite3.ColType.Float: values[i] = NetSqlite.SQLite3.ColumnDouble(stmt, i); break;
                            case NetSqlite.SQLite3.ColType.Text: values[i] = NetSqlite.SQLite3.ColumnString(stmt, i); break;
                            case NetSqlite.SQLite3.ColType.Blob: values[i] = NetSqlite.SQLite3.ColumnByteArray(stmt, i); break;
                        }
                    }
                    rows.Add(values);
                }
                if (r != NetSqlite.SQLite3.Result.Done)
                    throw NetSqlite.SQLiteException.New(r, NetSqlite.SQLite3.GetErrmsg(Handle));
                return rows;
            }
            finally
            {
                NetSqlite.SQLite3.Finalize(stmt);
            }
        }

        private static void BindValue(Sqlite3Statement stmt, int index, object value)
        {
            switch (value)
            {
                case null: NetSqlite.SQLite3.BindNull(stmt, index); break;
                case string s: NetSqlite.SQLite3.BindText(stmt, index, s, -1, Transient); break;
                case byte[] b: NetSqlite.SQLite3.BindBlob(stmt, index, b, b.Length, Transient); break;
                case bool b: NetSqlite.SQLite3.BindInt(stmt, index, b ? 1 : 0); break;
                case DateTime d: NetSqlite.SQLite3.BindInt64(stmt, index, d.Ticks); break;
                case double _:
                case float _:
                case decimal _: NetSqlite.SQLite3.BindDouble(stmt, index, Convert.ToDouble(value, CultureInfo.InvariantCulture)); break;
                case Enum e: NetSqlite.SQLite3.BindInt64(stmt, index, Convert.ToInt64(e, CultureInfo.InvariantCulture)); break;
                case IConvertible c when c.GetTypeCode() >= TypeCode.SByte && c.GetTypeCode() <= TypeCode.UInt64:
                    NetSqlite.SQLite3.BindInt64(stmt, index, Convert.ToInt64(c, CultureInfo.InvariantCulture)); break;
                default: NetSqlite.SQLite3.BindText(stmt, index, Convert.ToString(value, CultureInfo.InvariantCulture), -1, Transient); break;
            }
        }

        /// <summary>
        /// A raw value as the column's CLR type; NULL gives the type's empty value.
        /// </summary>
        internal static object ReadAs(object value, Type type)
        {
            if (type == typeof(string))
                return value == null ? "" : value as string ?? Convert.ToString(value, CultureInfo.InvariantCulture);
            if (type == typeof(byte[]))
                return value as byte[] ?? (value == null ? new byte[0] : System.Text.Encoding.UTF8.GetBytes(value.ToString()));
            if (value == null)
                return type != null && type.IsValueType ? Activator.CreateInstance(type) : null;
            if (type == typeof(bool))
                return Convert.ToInt64(value, CultureInfo.InvariantCulture) != 0;
            return type == null ? value : Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        #endregion
    }

    /// <summary>
    /// A command of the project's connection.
    /// </summary>
    internal class SQLiteCommand : NetSqlite.SQLiteCommand
    {
        private readonly SQLiteConnection _connection;

        public SQLiteCommand(SQLiteConnection conn) : base(conn)
        {
            _connection = conn;
        }

        /// <summary>
        /// Name of the first result column; for "select rowid" the name of the key column that is
        /// the rowid alias, if any.
        /// </summary>
        public string ExecuteGetRowIdColumnName()
        {
            var stmt = NetSqlite.SQLite3.Prepare2(_connection.Handle, CommandText);
            try
            {
                return NetSqlite.SQLite3.ColumnName16(stmt, 0);
            }
            finally
            {
                NetSqlite.SQLite3.Finalize(stmt);
            }
        }

        /// <summary>
        /// Runs the command text with the given values as parameters.
        /// </summary>
        public int ExecuteNonQuery(ref object[] values)
        {
            return _connection.Execute(CommandText, values);
        }
    }

    /// <summary>
    /// Queries of a runtime table returning DataRows.
    /// </summary>
    internal class RuntimeTableQuery
    {
        private readonly SQLiteConnection _connection;
        private readonly TableMapping _map;

        public RuntimeTableQuery(SQLiteConnection connection, TableMapping map)
        {
            _connection = connection;
            _map = map;
        }

        /// <summary>
        /// parameter: [0] table, [1] select statement (all columns when missing), [2] its parameters.
        /// </summary>
        private List<object[]> Run(object[] parameter, out string[] names)
        {
            var sql = parameter.Length > 1 ? (string)parameter[1] : "select " + _map.BuildSelectAllColumnsExceptBobColumns() + " from \"" + _map.Name + "\"";
            var args = parameter.Length > 2 ? parameter[2] : null;
            return _connection.QueryRows(sql, args switch
            {
                null => new object[0],
                object[] a => a,
                IEnumerable<object> e => e.ToArray(),
                _ => new[] { args }
            }, out names);
        }

        /// <summary>
        /// The result rows by position; columns of the table get their CLR type, others (rowid,
        /// pkt, ...) the type CreateTempRequestColumnFromString gives them.
        /// </summary>
        public Dictionary<int, DataRow> GetRecord(ref object[] parameter)
        {
            var rows = Run(parameter, out var names);
            var columns = names.Select(n => _map.Columns.FirstOrDefault(c => c.Name == n) ?? TableManagerHelper.CreateTempRequestColumnFromString(n)).ToArray();
            var rowIdColumn = TableManagerHelper.CreateTempRequestColumnFromString("rowid");
            var result = new Dictionary<int, DataRow>();
            foreach (var values in rows)
            {
                var row = new DataRow(_map.DatabaseTarget, _map.Name);
                for (var i = 0; i < columns.Length; i++)
                    row[columns[i], VirtualColumnAccess.DbValue] = _map.Columns.Contains(columns[i]) || values[i] is long ? SQLiteConnection.ReadAs(values[i], columns[i].ColumnType) : values[i];
                // "select rowid" of a table whose key is the rowid alias names the key column.
                if (!row.HastRowId && _map.RowIdColumnName != "rowid" && row.ExistColumnName(_map.RowIdColumnName))
                    row[rowIdColumn, VirtualColumnAccess.DbValue] = Convert.ToInt64(values[Array.IndexOf(names, _map.RowIdColumnName)]);
                result.Add(result.Count, row);
            }
            return result;
        }

        /// <summary>
        /// The row ids (first result column) of the statement, in result order.
        /// </summary>
        public List<long> GetRowIds(ref object[] args, ref long findRowId)
        {
            return Run(args, out _).Select(x => Convert.ToInt64(x[0], CultureInfo.InvariantCulture)).ToList();
        }
    }

    /// <summary>
    /// One row of "pragma table_info".
    /// </summary>
    internal class TableColumnInfo
    {
        public int cid { get; set; }
        public string name { get; set; }
        public string type { get; set; }
        public int notnull { get; set; }
        public string dflt_value { get; set; }
        public int pk { get; set; }
    }
}
