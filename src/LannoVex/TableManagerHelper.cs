/*
 * Builds SQL text and argument lists for reading, counting, updating, deleting and inserting rows
 * of a mapped table, and hands each request to the database instance that LocalDatabaseSwitch
 * returns for the mapping's DatabaseTarget. Every row read goes through the private GetItems,
 * which first registers expiry settings for online columns and fills in a missing RowIdColumnName.
 * The class also keeps per-table state from TableDataManager: a list of dirty column names,
 * pending change entries that ReleaseRegisteredChanges passes to PackageManager and then clears
 * along with the row snapshot, and a snapshot of CurrentRow that can be restored. It also puts
 * together the script bytes for an action code and its libraries, and reads the last-online-update
 * ticks stored in companion columns.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.IO;
using System.Text;
using LannoVex.SQLite;
using LannoVex.Package_Management;
using LannoVex.DL;
using LannoVex.UI;
using LannoVex.BL;
using System.Linq.Expressions;
using System.Diagnostics.Contracts;
using LannoVex.RemoteManager;
using System.Collections.ObjectModel;

namespace LannoVex
{
    /// <summary>
    /// Relies on inherited members such as TableInternalId, TableConstructor, CurrentRow,
    /// DirtyColumns, RowChangeEntries and OnlineFieldRequests, which the methods below read and
    /// reset.
    /// </summary>
    internal class TableManagerHelper : TableDataManager
    {
        /// <summary>
        /// Suffix added to a real column name to find the companion column that holds that column's
        /// last online update ticks, so "Price" becomes "Price_ilou".
        /// </summary>
        internal const string OnlineFieldColumnExtension = "_ilou";

        internal int GetTableId()
        {
            return TableInternalId;
        }

        internal Dictionary<int, DataRow> GetSingleRowWithPkFilter(TableMapping tableConstructor, List<object> args)
        {
            // Every query request has the same three-slot shape {mapping, SQL text, parameter
            // list}, and GetItems reads slot 0 back as the mapping.
            var s = new object[] { tableConstructor, tableConstructor.BuildGetStatementExceptBobColumns(), args };
            return GetItems(s);
        }

        /// <summary>
        /// where is a two-slot array: where[0] is a raw SQL fragment placed right after the quoted
        /// table name, so it carries its own keyword, and where[1] holds its parameters. It is
        /// indexed directly, so it must not be null here.
        /// </summary>
        internal Dictionary<int, DataRow> GetAllRowsWithSpecifyWhere(TableMapping tableConstructor, object[] where, int rowLimit, int rowOffset, TableInstanceExtension tblInstanceExtension)
        {
            // Paging follows the ORDER BY from CreateOrderBy: with rowLimit 50 and rowOffset 100,
            // rows 101 to 150 of that order come back, and with no sort the order is whatever
            // SQLite returns.
            var s = new object[] { tableConstructor, $"select {tableConstructor.BuildSelectAllColumnsExceptBobColumns()} from \"{tableConstructor.Name}\" {where[0]} {CreateOrderBy(tableConstructor, tblInstanceExtension)} limit {rowLimit} offset {rowOffset}", where[1] };
            return GetItems(s);
        }

        internal Dictionary<int, DataRow> GetRowPerRowId(TableMapping tableConstructor, long rowId)
        {
            // The rowid is bound as a parameter and not written into the SQL text.
            var s = new object[] { tableConstructor, "select " + tableConstructor.BuildSelectAllColumnsExceptBobColumns() + " from \"" + tableConstructor.Name + "\" WHERE \"rowid\" = ?", new List<object> { rowId } };
            return GetItems(s);
        }

        internal Dictionary<int, DataRow> GetAllRowsWithoutFilter(TableMapping tableConstructor, int rowLimit, int rowOffset, TableInstanceExtension tblInstanceExtension)
        {
            var s = new object[] { tableConstructor, $"select {tableConstructor.BuildSelectAllColumnsExceptBobColumns()} from \"{tableConstructor.Name}\" {CreateOrderBy(tableConstructor, tblInstanceExtension)} limit {rowLimit} offset {rowOffset}", new List<object>() };
            return GetItems(s);
        }

        /// <summary>
        /// Selects only rowid in the current sort order. Unlike the paged readers, a null where is
        /// accepted and gives an unfiltered query with an empty parameter list.
        /// </summary>
        internal Dictionary<int, DataRow> GetAllRowsWithSpecifyWhereOnlyPkValues(TableMapping tableConstructor, object[] where, TableInstanceExtension tblInstanceExtension)
        {
            var s = where != null ? new object[] { tableConstructor, $"select rowid from \"{tableConstructor.Name}\" {where[0]} {CreateOrderBy(tableConstructor, tblInstanceExtension)} ", where[1] } : new object[] { tableConstructor, $"select rowid from \"{tableConstructor.Name}\" {CreateOrderBy(tableConstructor, tblInstanceExtension)} ", new List<object>() };
            return GetItems(s);
        }

        internal int GetRowIdPosition(long findRowIdPos, TableMapping tableConstructor, object[] where, TableInstanceExtension tblInstanceExtension)
        {
            // Builds the same rowid query as GetAllRowsWithSpecifyWhereOnlyPkValues and asks the
            // database instance where findRowIdPos falls in that ordered result.
            var s = where != null ? new object[] { tableConstructor, $"select rowid from \"{tableConstructor.Name}\" {where[0]} {CreateOrderBy(tableConstructor, tblInstanceExtension)} ", where[1] } : new object[] { tableConstructor, $"select rowid from \"{tableConstructor.Name}\" {CreateOrderBy(tableConstructor, tblInstanceExtension)} ", new List<object>() };
            return LocalDatabaseSwitch.GetInstance(tableConstructor.DatabaseTarget).GetRowPosition(findRowIdPos, s);
        }

        internal Dictionary<int, DataRow> GetLastRowWithFilter(TableMapping tableConstructor, object[] where, TableInstanceExtension tblInstanceExtension, int rowLimit, int rowOffset)
        {
            // Apart from a trailing semicolon, the SQL matches GetAllRowsWithSpecifyWhere; which
            // row counts as last depends entirely on the sort, limit and offset the caller passes.
            var s = new object[] { tableConstructor, $"select {tableConstructor.BuildSelectAllColumnsExceptBobColumns()} from \"{tableConstructor.Name}\" {where[0]} {CreateOrderBy(tableConstructor, tblInstanceExtension)} limit {rowLimit} offset {rowOffset};", where[1] };
            return GetItems(s);
        }

        internal Dictionary<int, DataRow> GetLastRowWithoutFilter(TableMapping tableConstructor, TableInstanceExtension tblInstanceExtension, int rowLimit, int rowOffset)
        {
            var s = new object[] { tableConstructor, $"select {tableConstructor.BuildSelectAllColumnsExceptBobColumns()} from \"{tableConstructor.Name}\" {CreateOrderBy(tableConstructor, tblInstanceExtension)} limit {rowLimit} offset {rowOffset};", new List<object>()};
            return GetItems(s);
        }

        internal int GetTableRowCountWithFilter(TableMapping tableConstructor, object[] where)
        {
            // new[] infers object[] here. The three-slot form {mapping, where SQL, where params}
            // carries the filter, while the one-slot form below counts the whole table.
            var s = new[] { tableConstructor, where[0], where[1] };
            return LocalDatabaseSwitch.GetInstance(tableConstructor.DatabaseTarget).GetTableRowCount(s);
        }

        internal int GetTableRowCountWithoutFilter(TableMapping tableConstructor)
        {
            var s = new object[] { tableConstructor };
            return LocalDatabaseSwitch.GetInstance(tableConstructor.DatabaseTarget).GetTableRowCount(s);
        }

        internal bool CheckTableHasRowsWithFilter(TableMapping tableConstructor, object[] where)
        {
            // Same request shapes as the row count methods, but only asks whether at least one row
            // matches.
            var s = new[] { tableConstructor, where[0], where[1] };
            return LocalDatabaseSwitch.GetInstance(tableConstructor.DatabaseTarget).CheckTableHasRows(s);
        }

        internal bool CheckTableHasRowsWithoutFilter(TableMapping tableConstructor)
        {
            var s = new object[] { tableConstructor };
            return LocalDatabaseSwitch.GetInstance(tableConstructor.DatabaseTarget).CheckTableHasRows(s);
        }

        internal bool UpdateRow(TableMapping tableConstructor, DataRow currentUpdateRow, bool scriptHandleException)
        {
            // Sends every mapped column as real name to value from slot 0 of the row. ToDictionary
            // throws if two columns share a Name, and any non-zero affected count counts as
            // success.
            var nope = LocalDatabaseSwitch.GetInstance(tableConstructor.DatabaseTarget).UpdateItem(tableConstructor.Columns.ToDictionary(x => x.Name, x => currentUpdateRow[x, 0]), tableConstructor, scriptHandleException);
            return nope != 0;
        }

        internal bool UpdateAllRows(TableMapping tableConstructor, string realColumnName, object newValue, object[] @where, bool scriptHandleException)
        {
            // The new value goes first so its placeholder binds before the where parameters.
            var args = new List<object>();
            args.Add(newValue);
            // With an empty where array the parameter list holds only newValue and the update has
            // no filter.
            if (@where.Length == 0)
            {
                return LocalDatabaseSwitch.GetInstance(tableConstructor.DatabaseTarget).UpdateAllItems(ref tableConstructor, new object[] { realColumnName, args, @where }, scriptHandleException) > 0;
            }
            // where[1] must be a List<object>, otherwise this cast throws InvalidCastException.
            args.AddRange((List<object>)@where[1]);
            return LocalDatabaseSwitch.GetInstance(tableConstructor.DatabaseTarget).UpdateAllItems(ref tableConstructor, new object[] { realColumnName, args, @where }, scriptHandleException) > 0;
        }

        internal bool DeleteAllRows(TableMapping tableConstructor, object[] where, bool scriptHandleException)
        {
            // Success means the instance reported a non-zero count of affected rows.
            return LocalDatabaseSwitch.GetInstance(tableConstructor.DatabaseTarget).DeleteAllItems(tableConstructor, where, scriptHandleException) != 0;
        }

        internal bool DeleteCurrentRow(TableMapping tableConstructor, DataRow currentRow, bool scriptHandleException)
        {
            return LocalDatabaseSwitch.GetInstance(tableConstructor.DatabaseTarget).DeleteItem(currentRow, tableConstructor, scriptHandleException) != 0;
        }

        internal Dictionary<int, DataRow> CreateEmptyRowWithInitialDataValues(TableMapping map)
        {
            // The new row is filled with each column's DefaultValue and returned under key 0, the
            // same shape GetItems returns, so callers can treat it as a one-row result.
            var newDataRow = new DataRow(map.DatabaseTarget, map.Name);
            foreach (TableMapping.Column x in map.Columns)
            {
                newDataRow[x, 0] = x.DefaultValue;
            }
            var result = new Dictionary<int, DataRow>();
            result.Add(0, newDataRow);
            return result;
        }

        internal object GetDefaultValue(TableMapping tableConstructor, string virtualColumnName)
        {
            if (string.IsNullOrEmpty(virtualColumnName))
                throw new Exception("column name cannot be empty");

            // Looks up by VirtualColumnName, not by real column Name, and throws both for an empty
            // name and for an unknown column.
            var col = tableConstructor.Columns.Where(x => x.VirtualColumnName == virtualColumnName).Select(x => x).FirstOrDefault();
            if (col == null)
                throw new Exception("could not find column " + virtualColumnName);
            return col.DefaultValue;
        }

        internal bool InsertNewRow(TableMapping tableConstructor, DataRow currentNewRow, bool scriptHandleException)
        {
            // currentNewRow and tableConstructor are passed by ref, so the insert call may replace
            // either reference.
            var success = LocalDatabaseSwitch.GetInstance(tableConstructor.DatabaseTarget).InsertNewItem(ref currentNewRow, ref tableConstructor, scriptHandleException) > 0;
            if (success)
                CurrentRow[CreateTempRequestColumnFromString("rowid"), 0] = LocalDatabaseSwitch.GetInstance(tableConstructor.DatabaseTarget).GetLastInsertTableRowId();
            return success;
        }

        internal string GetSQLiteVersion()
        {
            // Always asks the Main database, whatever table this helper manages.
            return LocalDatabaseSwitch.GetInstance(DatabaseType.Main).GetSQLiteVersion();
        }

        internal string GetRealSQLiteColumnName(TableMapping tableConstructor, string virtualColumnName)
        {
            if (string.IsNullOrEmpty(virtualColumnName))
                throw new Exception("column name cannot be empty");

            // Maps a virtual column name to its real SQLite column name, using the same lookup and
            // exceptions as GetDefaultValue.
            var col = tableConstructor.Columns.FirstOrDefault(x => x.VirtualColumnName == virtualColumnName);
            if (col == null)
                throw new Exception("could not find column " + virtualColumnName);
            return col.Name;
        }

        internal TableMapping.Column SingleColumn(TableMapping tableConstructor, string virtualColumnName)
        {
            if (string.IsNullOrEmpty(virtualColumnName))
                throw new Exception("column name cannot be empty");

            TableMapping.Column col = tableConstructor.Columns.FirstOrDefault(x => x.VirtualColumnName == virtualColumnName);
            if (col == null)
                throw new Exception("could not find column " + virtualColumnName);
            return col;
        }

        /// <summary>
        /// Same lookup as SingleColumn, but matches the real Name rather than VirtualColumnName.
        /// </summary>
        internal TableMapping.Column SingleColumnPerRealColumnName(TableMapping tableConstructor, string columnName)
        {
            if (string.IsNullOrEmpty(columnName))
                throw new Exception("column name cannot be empty");

            TableMapping.Column col = tableConstructor.Columns.FirstOrDefault(x => x.Name == columnName);
            if (col == null)
                throw new Exception("could not find column " + columnName);
            return col;
        }

        internal TableMapping.Column GetPkTColumn(TableMapping tableConstructor)
        {
            // Returns null when the table has no "pkt" column; the match is exact and
            // case-sensitive.
            return tableConstructor.Columns.FirstOrDefault(x => x.Name == "pkt");
        }

        internal bool CheckIndexExist(string tableName, string indexName)
        {
            // The database is picked from the table name, and any positive count means the index
            // exists.
            return LocalDatabaseSwitch.GetInstance(GetTableDatabaseTarget(tableName)).CheckIndexExist(tableName, indexName) > 0;
        }

        /// <summary>
        /// Resolves the mapping for a table name and checks SQLite only the first time. The
        /// AlreadyCheckOnSqLite flag is stored on the mapping itself, so later calls that get the
        /// same mapping skip the check, and a missing table throws.
        /// </summary>
        internal static TableMapping CheckTableExist(string tableName)
        {
            if (string.IsNullOrEmpty(tableName))
                throw new Exception("table name cannot be empty");

            var tableTarget = GetTableDatabaseTarget(tableName);
            var map = LocalDatabaseSwitch.GetInstance(tableTarget).GetTableConstructor(tableName);

            if (!map.AlreadyCheckOnSqLite)
            {
                if (LocalDatabaseSwitch.GetInstance(tableTarget).CheckTableExist(map.Name) == 0)
                    throw new Exception("could not find table in sqlite");
            }
            map.AlreadyCheckOnSqLite = true;
            return map;
        }

        internal static DatabaseType GetTableDatabaseTarget(string virtualTableName)
        {
            // Only this exact, case-sensitive name goes to the Sync database; every other name
            // goes to Main.
            if (virtualTableName == "ACF Download Management")
            {
                return DatabaseType.Sync;
            }
            return DatabaseType.Main;
        }

        internal static bool CheckTableExistInMapping(string tableName)
        {
            // Checks the mapping held by the database instance chosen by name, not the SQLite
            // schema.
            return LocalDatabaseSwitch.GetInstance(GetTableDatabaseTarget(tableName)).CheckTableExistInMapping(tableName);
        }

        /// <summary>
        /// Returns "" when the mapping has no indexes, even if an explicit sort column is set.
        /// CurrentIndex &gt;= 0 sorts by that index's columns; -999 with no explicit column sorts
        /// by index 0; otherwise an explicit column sorts by that column. One direction applies to
        /// all columns, so index columns ["No","Date"] with SetExplicitDescending give ` order by
        /// "No" DESC , "Date" DESC `.
        /// </summary>
        private static string CreateOrderBy(TableMapping tableConstructor, TableInstanceExtension tblInstanceExtension)
        {

            if (tableConstructor.Indexes == null)
                return "";

            // A non-negative CurrentIndex that is missing from Indexes, or mapped to null, yields
            // "" and never falls through to the explicit sort column.
            if (tblInstanceExtension.CurrentIndex >= 0)
            {
                if (tableConstructor.Indexes.TryGetValue(tblInstanceExtension.CurrentIndex, out IndexObject index) && index != null)
                {
                    var orderBy = string.Join(", ", index.ColumnNames.Select(x => $"\"{x}\"" + (tblInstanceExtension.SetExplicitDescending ? " DESC " : " ASC ")).ToArray());
                    return " order by " + orderBy;
                }
            }
            else if (tblInstanceExtension.CurrentIndex == -999 && string.IsNullOrEmpty(tblInstanceExtension.ExplicitSortColumn))
            {
                if (tableConstructor.Indexes.TryGetValue(0, out IndexObject index) && index != null)
                {
                    var orderBy = string.Join(", ", index.ColumnNames.Select(x => $"\"{x}\"" + (tblInstanceExtension.SetExplicitDescending ? " DESC " : " ASC ")).ToArray());
                    return " order by " + orderBy;
                }
            }
            else if (!string.IsNullOrEmpty(tblInstanceExtension.ExplicitSortColumn))
            {
                // Embedded double quotes are doubled, so a column named a"b becomes "a""b" in the
                // SQL.
                return " order by \"" + tblInstanceExtension.ExplicitSortColumn.Replace("\"", "\"\"") + "\"" + (tblInstanceExtension.SetExplicitDescending ? " DESC " : " ASC ");
            }
            return "";
        }

        /// <summary>
        /// checks if column is element of sort index or explicit sort column
        /// </summary>
        /// <param name="internalColumnName"></param>
        /// <param name="tableConstructor"></param>
        /// <param name="tblInstanceExtention"></param>
        /// <returns>true if column is element of current active sort </returns>
        internal static bool ColumnIsElementOfCurrentSort(string internalColumnName, TableMapping tableConstructor, TableInstanceExtension tblInstanceExtention)
        {
            // Follows the CurrentIndex and explicit-column rules of CreateOrderBy, except that the
            // -999 case with no explicit column is not matched and returns false.
            if (tblInstanceExtention.CurrentIndex >= 0)
            {
                if (tableConstructor.Indexes.TryGetValue(tblInstanceExtention.CurrentIndex, out IndexObject index) && index != null)
                {
                    return index.ColumnNames.Contains(internalColumnName);
                }
            }
            else if (!string.IsNullOrEmpty(tblInstanceExtention.ExplicitSortColumn))
            {
                return tblInstanceExtention.ExplicitSortColumn == internalColumnName;
            }
            return false;
        }

        /// <summary>
        /// Guards changes to DirtyColumns within this instance; HasDirtyColumns reads the list
        /// without taking it.
        /// </summary>
        readonly object _dirtyColumnsLocker = new object();

        internal void SetColumnIsDirty(string columnName)
        {
            lock (_dirtyColumnsLocker)
            {
                // The list is created on first use with its first entry, and later adds skip names
                // already present, so each name appears at most once.
                if (DirtyColumns == null)
                {
                    DirtyColumns = new List<string>() { columnName };
                    return;
                }

                if (!DirtyColumns.Contains(columnName))
                    DirtyColumns.Add(columnName);
            }
        }

        internal bool HasDirtyColumns
        {
            get
            {
                // A null list and an empty list both count as no dirty columns.
                return DirtyColumns != null && DirtyColumns.Any();
            }
        }

        internal void RemoveColumnIsDirty(string columnName)
        {
            lock (_dirtyColumnsLocker)
            {
                // Removing from a list that was never created leaves an empty list instead of
                // null.
                if (DirtyColumns == null)
                {
                    DirtyColumns = new List<string>();
                    return;
                }

                // Removes every entry equal to the name; the comparison is exact and
                // case-sensitive.
                DirtyColumns.RemoveAll(dirtyColumns => dirtyColumns == columnName);
            }
        }


        internal void ResetDirtyColumnsAfterProcessed()
        {
            lock (_dirtyColumnsLocker)
            {
                DirtyColumns = new List<string>();
            }
        }


        /// <summary>
        /// Guards RowChangeEntries and HasImportantChangesForRemoteTransfer across register,
        /// release and undo.
        /// </summary>
        readonly object _locker = new object();

        internal void RegisterChanges(PackageManagerObj rowChanges)
        {
            lock (_locker)
            {
                // Entries are kept in registration order and duplicates are not filtered.
                if (RowChangeEntries == null)
                    RowChangeEntries = new List<PackageManagerObj>();

                RowChangeEntries.Add(rowChanges);

            }
        }

        internal void ReleaseRegisteredChanges()
        {
            lock (_locker)
            {
                // Without the important-changes flag the pending entries are dropped first, so
                // nothing is written in that case.
                if (!HasImportantChangesForRemoteTransfer)
                {
                    RowChangeEntries = new List<PackageManagerObj>();
                }

                if (RowChangeEntries == null)
                    RowChangeEntries = new List<PackageManagerObj>();

                if (RowChangeEntries.Any())
                {
                    // WriteChangesInDb gets its own copy, so clearing RowChangeEntries in
                    // UndoRegisteredChanges afterwards cannot empty the list it was given.
                    List<PackageManagerObj> rowChanges = new List<PackageManagerObj>();
                    rowChanges.AddRange(RowChangeEntries);
                    PackageManager.WriteChangesInDb(rowChanges);
                }

                // Re-entering _locker on the same thread is allowed by Monitor, so this call
                // clears the entries and the flag inside the same lock.
                UndoRegisteredChanges();

                // Releasing also ends any snapshot, so a later RestoreRowSnapshot has nothing to
                // restore.
                ClearRowSnapshot();

            }
        }

        internal void UndoRegisteredChanges()
        {
            lock (_locker)
            {
                // Leaves an empty, non-null list and resets the flag that ReleaseRegisteredChanges
                // checks.
                if (RowChangeEntries == null)
                    RowChangeEntries = new List<PackageManagerObj>();
                else
                    RowChangeEntries.Clear();

                HasImportantChangesForRemoteTransfer = false;
            }
        }

        /// <summary>
        /// virtualColumnTyp picks special handling: 9 turns strings into bytes, and 4 and 5 trim
        /// DateTime values. Any other value falls through to Convert.ChangeType to t, which throws
        /// if val cannot convert.
        /// </summary>
        internal object ChangeValueType(int virtualColumnTyp, Type t, object val)
        {
            // A null value becomes a new instance of t, which is zero or default for value types;
            // reference types need a parameterless constructor.
            if (val == null)
                return Activator.CreateInstance(t);

            // A string whose type code is not 9 skips the switch and reaches Convert.ChangeType
            // below.
            if ((val).GetType().Name == "String")
            {
                var valSTR = (string)val;
                switch (virtualColumnTyp)
                {
                    case 9: //blob
                        // The string is encoded as UTF-8, and an empty string gives a zero-length
                        // array rather than null.
                        if (!string.IsNullOrEmpty(valSTR))
                            return UTF8Encoding.UTF8.GetBytes(valSTR);
                        else
                            return new byte[0];
                }

            }
            if (val.GetType().Name == "DateTime")
            {
                var valDT = (DateTime)val;

                switch (virtualColumnTyp)
                {
                    case 4: //date
                        // Keeps only the date part, so 14:30 on a day becomes midnight of that
                        // day.
                        return new DateTime(valDT.Year, valDT.Month, valDT.Day);
                    case 5: //time
                        //nav uses 1753 as min datetime
                        if (valDT.Year == 1753)
                        {
                            return new DateTime(valDT.Year, valDT.Month, valDT.Day, valDT.Hour, valDT.Minute, valDT.Second, valDT.Millisecond);
                        }
                        else
                        {
                            // Keeps only the time, moved to 1 January of
                            // DateTimeDefaults.NotNullYear, so 14:30:15.250 on any day outside
                            // year 1753 becomes 14:30:15.250 on that fixed day.
                            return new DateTime(DateTimeDefaults.NotNullYear, 1, 1, valDT.Hour, valDT.Minute, valDT.Second, valDT.Millisecond);
                        }
                    default:
                        return valDT;
                }

            }

            return Convert.ChangeType(val, t);
        }

        #region "row snapshot"

        /// <summary>
        /// Raised only after a snapshot has been copied back into CurrentRow.
        /// </summary>
        public event EventHandler<EventArgs> SnapShotRestored;

        /// <summary>
        /// Gives the snapshot a default-filled row of the same mapping before values are copied
        /// into it.
        /// </summary>
        void CreateEmptyRowForSnapshot()
        {
            CurrentRowSnapshot = CreateEmptyRowWithInitialDataValues(TableConstructor)[0];
        }

        internal void CreateRowSnapshot()
        {
            try
            {
                // Only the first call captures values; later calls do nothing until
                // RestoreRowSnapshot or ClearRowSnapshot resets the flag.
                if (CurrentRowSnapshotCreated)
                    return;

                CreateEmptyRowForSnapshot();
                CurrentRowSnapshotCreated = true;

                foreach (TableMapping.Column x in TableConstructor.Columns)
                {
                    CurrentRowSnapshot[x, 0] = CurrentRow[x, 0];
                }
            }
            catch (Exception)
            {
                // A failed copy discards the partial snapshot before rethrowing, so a half-filled
                // snapshot is never restored.
                CurrentRowSnapshotCreated = false;
                CurrentRowSnapshot = null;

                throw;
            }


        }

        internal void RestoreRowSnapshot()
        {
            // With no snapshot this returns quietly and the event is not raised.
            if (CurrentRowSnapshot == null)
                return;

            foreach (TableMapping.Column x in TableConstructor.Columns)
            {
                CurrentRow[x, 0] = CurrentRowSnapshot[x, 0];
            }
            // Restoring consumes the snapshot, so the next CreateRowSnapshot captures fresh
            // values.
            CurrentRowSnapshotCreated = false;
            CurrentRowSnapshot = null;
            SnapShotRestored?.Invoke(this, EventArgs.Empty);
        }


        internal void ClearRowSnapshot()
        {
            CurrentRowSnapshotCreated = false;
            CurrentRowSnapshot = null;
        }

        #endregion

        internal Dictionary<string, object> GetCurrentRowAsDict()
        {
            // When a "pkt" column exists, it is left out of the dictionary along with the
            // valueBefore and valueAfter columns.
            var col = TableConstructor.Columns.FirstOrDefault(x => x.Name == "pkt");
            if (col != null)
                return TableConstructor.Columns.Where(x => x.VirtualColumnName != "valueBefore" && x.VirtualColumnName != "valueAfter" && x.VirtualColumnName != col.VirtualColumnName).Select(x => x).ToDictionary(x => x.Name, x => PackageManager.FormatValue(CurrentRow[x, 0], x, true));

            return TableConstructor.Columns.Where(x => x.VirtualColumnName != "valueBefore" && x.VirtualColumnName != "valueAfter").Select(x => x).ToDictionary(x => x.Name, x => PackageManager.FormatValue(CurrentRow[x, 0], x, true));
        }


        internal object GetNavOptionMlCaption(string columnName, object value, int getLanguageExplicit = 0)
        {
            IReadOnlyDictionary<string, List<OptionValues>> values;
            // A non-zero getLanguageExplicit overrides the session language when fetching option
            // captions.
            if (getLanguageExplicit != 0)
                values = CurrentColumnOptionMlValues(getLanguageExplicit);
            else
                values = CurrentColumnOptionMlValues(Session.GetInstance().langID);

            // Only type 13 columns with a boxed int value are translated; otherwise the value
            // comes back as it is. SingleColumn throws for an unknown virtual name.
            if (SingleColumn(TableConstructor, columnName).VirtualColumnType != 13 || values == null || value.GetType() != typeof(int)) return value;
            // On a dictionary with no such key FirstOrDefault gives a default pair with a null
            // Value, which the next line treats as no options, not as an error.
            var column = values.FirstOrDefault(x => x.Key == columnName);
            if (column.Value == null) return value;
            // With options (0,"Open") and (1,"Released"), a value of 1 returns "Released" and a
            // value of 5 throws.
            if (column.Value.Any(xx => xx.intValue == (int)value))
            {
                return column.Value.Where(xx => xx.intValue == (int)value).Select(xx => xx.caption).FirstOrDefault();
            }
            throw new Exception(string.Format("could not find option caption for column name:{0} with value:{1}", columnName, value));
        }

        /// <summary>
        /// Gathers the action code and every library it pulls in, then joins their script bytes
        /// from the deepest Level down to the root. For A using B and B using C the levels are 0, 1
        /// and 2, so the bytes run C, B, A.
        /// </summary>
        internal static byte[] BuildCompleteScript(string fnCode)
        {
            List<SingleScript> collectedScripts = new List<SingleScript>();
            try
            {

                GetAllScriptCodesWithLevel(fnCode, 0, ref collectedScripts);
                // Only an empty collection throws here; a missing root code has already thrown
                // inside GetAllScriptCodesWithLevel.
                if (!collectedScripts.Any())
                    throw new Exception("Script cannot be empty for Action Code " + fnCode);

                using (var ms = new MemoryStream())
                using (UITable tblFn = new UITable("ACF Action Code"))
                {
                    // OrderByDescending is stable, so codes with equal levels keep their discovery
                    // order.
                    foreach (var script in collectedScripts.OrderByDescending(x => x.Level))
                    {
                        if (tblFn.GET(script.ScriptCode))
                        {
                            var scriptBytes = tblFn.GETVALUE("Script") as byte[];
                            // A code whose Script value is missing or empty fails the whole build
                            // instead of being skipped.
                            if (scriptBytes == null || scriptBytes.Length == 0)
                                throw new Exception("Script cannot be empty for Action Code " + fnCode);
                            ms.Write(scriptBytes, 0, scriptBytes.Length);
                        }
                    }
                    return ms.ToArray();
                }
            }
            finally
            {
                collectedScripts.Clear();
            }
        }

        class SingleScript
        {
            public string ScriptCode { get; set; }
            public int Level { get; set; }
        }

        /// <summary>
        /// Walks library references depth first. A code already collected is not added again, and
        /// its stored level only rises to the deepest one seen, which also stops loops between
        /// codes.
        /// </summary>
        private static void GetAllScriptCodesWithLevel(string fnCode, int level, ref List<SingleScript> collectedScripts)
        {
            if (string.IsNullOrEmpty(fnCode))
                return;

            var existingScript = collectedScripts.FirstOrDefault(x => x.ScriptCode.Equals(fnCode));
            if (existingScript != null)
            {
                // Only this entry's level is raised; the libraries it references keep the levels
                // they were given before.
                if (existingScript.Level < level)
                    existingScript.Level = level;
                return;
            }

            using (UITable tblFn = new UITable("ACF Action Code"))
            {
                if (!tblFn.GET(fnCode))
                    throw new Exception("could not find Script for Action Code " + fnCode);

                collectedScripts.Add(new SingleScript() { Level = level, ScriptCode = fnCode });


                using (UITable tblScrLib = new UITable("ACF Brararia Script Library"))
                {
                    tblScrLib.SETRANGE("Type", 0);
                    tblScrLib.SETRANGE("Code", fnCode);
                    // No library rows means this code has no dependencies.
                    if (!tblScrLib.FINDFIRST()) return;

                    do
                    {
                        var innerFn = tblScrLib.GETVALUE("Library Code").ToString();
                        if (!string.IsNullOrEmpty(innerFn))
                        {
                            // level is incremented before each call and never reset, so sibling
                            // libraries get rising levels: under A at 0, B gets 1 and C gets 2,
                            // putting C's bytes before B's.
                            GetAllScriptCodesWithLevel(innerFn, ++level, ref collectedScripts);
                        }
                    }
                    while (tblScrLib.NEXT(0) != 0);
                }
            }
        }

        #region online Fields

        internal List<string> OnlineFieldNames
        {
            get
            {
                // Read from the mapping on every access, so it can be null for tables without
                // online fields.
                return TableConstructor.OnlineFields;
            }
        }

        private Dictionary<int, DataRow> GetItems(object[] args)
        {
            // args keeps the {mapping, SQL, parameters} shape; a slot 0 that is not a TableMapping
            // sends the request to the Main database.
            var map = args[0] as TableMapping;

            if (map?.OnlineFields != null && map.OnlineFields.Any())
            {
                //set expired columns as update timestamp default
                SetExtendedInformation(map.Columns.Where(x => x.IsOnline && x.ExpiresAfterSec > 0).Select(x => new OnlineFieldDefinitions() { FieldDefinition = new OnlineFieldDefinitions.FieldDef() { ExpiresAfterSec = x.ExpiresAfterSec, FieldName = x.Name } }).ToList(), int.Parse(map.OrgName.Replace("t", "")));
            }

            if (map != null)
            {
                //sometimes it does not mapped correctly
                if (string.IsNullOrEmpty(map.RowIdColumnName))
                {
                    // The row id column name is looked up on the instance and stored on the
                    // mapping, so later reads reuse it.
                    map.RowIdColumnName = LocalDatabaseSwitch.GetInstance(map.DatabaseTarget).GetRowIdColumnName(map);
                }
                // args is passed by ref, so the instance may replace the array.
                return LocalDatabaseSwitch.GetInstance(map.DatabaseTarget).GetItems(ref args);
            }
            return LocalDatabaseSwitch.GetInstance(DatabaseType.Main).GetItems(ref args);

        }

        /// <summary>
        /// Does nothing unless the table has online fields and at least one field is visible. The
        /// row is re-read from the database by rowId, and its stored update ticks, not
        /// CurrentRow's, are what gets registered.
        /// </summary>
        public void RegisterRowIdForOnlineUpdateRequest(long rowId, ref List<string> currentVisibleFields)
        {

            if (OnlineFieldNames != null && OnlineFieldNames.Any() && currentVisibleFields.Any())
            {
                var row = GetRowPerRowId(TableConstructor, rowId).FirstOrDefault();
                if (row.Value != null)
                {
                    // A row whose pkt equals TriggerType.OnInsert is not registered (only tables with a pkt
                    // column have such rows). The cast needs pkt to be stored as int, which
                    // CreateTempRequestColumnFromString provides.
                    if (TableConstructor.Columns.Any(x => x.Name == "pkt") && (int)row.Value[CreateTempRequestColumnFromString("pkt"), 0] == (int)TriggerType.OnInsert)
                    {
                        //skip
                        Debugger.WriteLine(LoggingType.OnlineFieldRequest, "cannot register rowId :{0} for temporary row", rowId);
                        return;
                    }

                    var currentColUpdateStampDict = new Dictionary<string, long>();
                    // Whether a field has a companion column is checked on CurrentRow, while its
                    // ticks are read from the reloaded row.
                    foreach (var x in currentVisibleFields.Where(x => !string.IsNullOrEmpty(x) && CurrentRow.ExistColumnName(x + OnlineFieldColumnExtension)))
                    {
                        if (!currentColUpdateStampDict.ContainsKey(x))
                            currentColUpdateStampDict.Add(x, Convert.ToInt64(row.Value[CreateTempRequestColumnFromString(x + OnlineFieldColumnExtension), 0]));
                        else
                        {
                            Debugger.WriteLine(LoggingType.OnlineFieldRequest, "RegisterRowIdForOnlineUpdateRequest->column name:" + x + " already exists for OnlineFieldRequest");
                        }
                    }

                    // The polling timer is enabled only after OnlineFieldRequests accepts the row;
                    // a refusal is logged and the method returns.
                    if (!OnlineFieldRequests.TryToAddNewRow(rowId, currentColUpdateStampDict))
                    {
                        Debugger.WriteLine(LoggingType.OnlineFieldRequest, "could not register rowId :{0}", rowId);
                        return;
                    }
                    // Passing true enables the online field request timer now that at least one
                    // row is registered.
                    RemotingBGHelper.EnableOnlineFieldRequestTimer(true);
                }
                else
                {
                    Debugger.WriteLine(LoggingType.OnlineFieldRequest, "could not register rowId :{0}", rowId);
                }
            }
        }

        public void UnregisterRowIdForOnlineUpdateRequest(long rowId)
        {
            // Tables without online fields never registered rows, so there is nothing to remove.
            if (OnlineFieldNames == null || !OnlineFieldNames.Any())
                return;

            // A failed removal is only logged and does not throw.
            if (!OnlineFieldRequests.TryToRemoveRow(rowId))
            {
                Debugger.WriteLine(LoggingType.OnlineFieldRequest, "could not unregister rowId :{0}", rowId);
            }
        }

        /// <summary>
        /// current row columns marked as miss match when last download timestamp is older than expected expiration configuration
        /// </summary>
        /// <returns></returns>
        public ReadOnlyDictionary<string, bool> GetOnlineColumnsDataIsUpToDateState()
        {

            if (CurrentRow != null && OnlineFieldRequests != null && OnlineFieldNames != null)
            {
                // Builds field name to stored ticks for every online field that has a companion
                // column in CurrentRow, and lets OnlineFieldRequests judge each one up to date or
                // not.
                return OnlineFieldRequests.GetOnlineColumnsDataIsUpToDateState(OnlineFieldNames.Where(x => CurrentRow.ExistColumnName(x + OnlineFieldColumnExtension)).ToDictionary(x => x, x => Convert.ToInt64(CurrentRow[CreateTempRequestColumnFromString(x + OnlineFieldColumnExtension), 0])));
            }
            // Null, not an empty dictionary, when the current row, the request tracker or the
            // field list is missing.
            return null;
        }



        /// <summary>
        /// try to get last timestamp date time when requested online field has latest data from server
        /// </summary>
        /// <param name="virtualColumnName"></param>
        /// <returns></returns>
        public DateTime GetLastOnlineUpdateUtc(string virtualColumnName)
        {
            // The source value is already UTC-kind, so ToUniversalTime returns it unchanged.
            return GetOnlineColumnLastOnlineDataUpdate(virtualColumnName).ToUniversalTime();
        }

        public DateTime GetLastOnlineUpdateLocal(string virtualColumnName)
        {
            // Converts the stored UTC moment to the machine's local time zone.
            return GetOnlineColumnLastOnlineDataUpdate(virtualColumnName).ToLocalTime();
        }


        private DateTime GetOnlineColumnLastOnlineDataUpdate(string virtualColumnName)
        {
            // Each missing prerequisite throws its own message, checked in this order: row, field
            // list, request tracker, column, companion column.
            if (CurrentRow == null)
                throw new Exception("current row is null");

            if (OnlineFieldNames == null)
                throw new Exception("table has no registered OnlineFieldNames");

            if (OnlineFieldRequests == null)
                throw new Exception("table has no registered OnlineFieldRequests");

            // The caller passes a virtual column name, but the companion column is built from the
            // real Name.
            var col = TableConstructor.Columns.FirstOrDefault(x => x.VirtualColumnName == virtualColumnName);
            if (col == null)
                throw new Exception("could not find column name:" + virtualColumnName);

            if (!CurrentRow.ExistColumnName(col.Name + OnlineFieldColumnExtension))
                throw new Exception("column: " + virtualColumnName + " has no last online update extension");

            // The _ilou value holds UTC ticks (written from DateTime.UtcNow).
            return new DateTime((long)CurrentRow[CreateTempRequestColumnFromString(col.Name + OnlineFieldColumnExtension), 0], DateTimeKind.Utc);
        }

        /// <summary>
        /// Builds a throwaway column used only as a key into a DataRow. "pkt" in any letter case is
        /// typed Integer and int; every other name is BigInt and long, which matches the long ticks
        /// and rowids read through it.
        /// </summary>
        internal static TableMapping.Column CreateTempRequestColumnFromString(string columnName)
        {
            if (columnName.ToLower() == "pkt")
            {
                return new TableMapping.Column(columnName, (int)TableMapping.ColumnType.Integer, typeof(int), 0);
            }
            return new TableMapping.Column(columnName, (int)TableMapping.ColumnType.BigInt, typeof(long), 0);
        }

        #endregion

    }
}
