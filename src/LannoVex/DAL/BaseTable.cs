using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using LannoVex.BL;
using LannoVex.Package_Management;
using LannoVex.SQLite;
using LannoVex.Helper;
using LannoVex.THC;
using LannoVex.TL;
using TableMapping = LannoVex.SQLite.TableMapping;
using LannoVex.DL;

namespace LannoVex.DAL
{
    /// <summary>
    /// Per-instance cursor over one table: filters, sort index, paging pointer, current row and its
    /// snapshot, plus registration of changes for server transfer.
    /// </summary>
    internal class BaseTable : TableManagerHelper
    {
        /// <summary>
        /// Access codes of DataRow[column, access]: the formatted value or the raw database value.
        /// </summary>
        private const int INTERNAL_VALUE = VirtualColumnAccess.DataSpecialFormatValue;
        private const int DBVALUE = VirtualColumnAccess.DbValue;

        private readonly object _tblLocker = new object();
        internal readonly object CurrentOperationLock = new object();

        public BaseTable(string tableName)
        {
            // _tblLocker is per instance, so the lock only orders work within this constructor,
            // not between separate tables.
            lock (_tblLocker)
            {
                TableName = tableName;
                GetPerTableInternalId = true;
                TableConstructor = CheckTableExist(tableName);
               
                RowLimit = TableConstructor.RowLimit;
                if (TableConstructor.Indexes != null &&
                    TableConstructor.Indexes.Any())
                    CurrentIndex = 0;
            }
        }

        public BaseTable(int tableId)
        {
            lock (_tblLocker)
            {
                // Table id 0 is rejected. This constructor sets no TableConstructor, so it relies
                // on the base class to resolve the table from the id.
                if (tableId == 0)
                    throw new Exception("table no. cannot be 0");

                GetPerTableInternalId = true;
                TableInternalId = tableId;
                AddReferenceCounter();
            }
        }
        private void CheckForDisallowedTable(String modifier)
        {
            if (this.TableName == "ACF Brararia Page")
                throw new System.NotSupportedException(modifier + " on " + this.TableName + " is not allowed");
        }

        /// <summary>
        /// Sets a filter range based on a given column virtual name or name and a filter string.
        /// </summary>
        /// <param name="columnVirtualName">The virtual name or name of the column to apply the filter on.</param>
        /// <param name="filter">The actual filter range to be applied.</param>
        public void SetFilter(string columnVirtualName, String filter = "", object value0 = null,object value1=null,object value2=null ,object value3=null,object value4=null,object value5=null,object value6=null,object value7=null,object value8=null)
        {
            try
            {
                lock (CurrentOperationLock)
                {
                    // The counter is taken from the shared table instance plus one, so the filter
                    // key changes and any context with the same filter gets new table data instead
                    // of a cached result.
                    RowFilterSetCount = GetTblInstance().CurrentFilterSetCounter + 1; //RowFilterSetCount must be incremented, because any change to the filterObjects should change the key in BaseTableHelper. With this, any table in any context who has the same filter as here, will get a new table and new data as well
                    
                    if (String.IsNullOrEmpty(columnVirtualName))
                    {
                        throw new Exception("columnName cannot be empty");
                    }
                    var realColName = this.GetRealSQLiteColumnName(TableConstructor, columnVirtualName);
                    // Changing the filter invalidates the row pointer. Next and FindFirst rebuild
                    // it from a new Count.
                    CurrentRowPointer = null;

                    if (RowFilter == null)
                        RowFilter = new Dictionary<string, List<filterObject>>();

                    // An empty filter string removes the filter for this column only; the other
                    // column filters stay.
                    if (String.IsNullOrEmpty(filter))
                    {
                        if (!RowFilter.Any() || RowFilter.All(x => x.Key != realColName))
                            return;

                        RowFilter.Remove(RowFilter.FirstOrDefault(x => x.Key == realColName).Key);
                        CurrentFilter = null;
                        return;
                    }

                    // The literal "%1" is forwarded to SetRange with the first two values as its
                    // bounds, so the other values are ignored.
                    if (filter == "%1")
                    {
                        SetRange(columnVirtualName, value0, value1);
                        return;
                    }
                        
                    var virtualColumnType = SingleColumn(TableConstructor, columnVirtualName).VirtualColumnType;
                    object[] values = { value0, value1, value2, value3, value4, value5, value6, value7, value8 };
                    // DateTime arguments must be local time. CheckKindIsLocal is called on each
                    // one before the filter is parsed.
                    if (virtualColumnType == (int)OptionDateTimeType.DateTime)
                    {
                        foreach (var value in values)
                        {
                            if (value is DateTime)
                            {
                                DateTimeHelper.CheckKindIsLocal((DateTime)value);
                            }
                        }
                    }

                    // The column name is quoted so names with spaces or reserved words still work
                    // in the generated SQL.
                    var orgFilterValues = SetFilterHelper.ParseNavFilter(virtualColumnType, "\"" + realColName + "\"" ,filter, values);
                    // The parser must return exactly two elements, the SQL fragment and its
                    // argument list; any other length is treated as a failure.
                    if (orgFilterValues.Length == 2)
                    {
                        // DateTime tick arguments are read as local time, converted to UTC and
                        // stored in NAV tick format so they compare with the stored column values.
                        if(virtualColumnType == (int)OptionDateTimeType.DateTime && orgFilterValues[1] is List<object>)
                        {
                            var list = (List<object>)orgFilterValues[1];
                            for (int i = 0; i < list.Count; i++)
                            {
                                if(list[i] is long)
                                    list[i] = DateTimeHelperGlobal.NAVTicks(DateTimeHelper.TryConvertDateTimeToUtc(DateTime.SpecifyKind(new DateTime((long)list[i]), DateTimeKind.Local) , virtualColumnType));
                            }
                        }
                        
                        List<filterObject> orgFilter = null;
                        if (RowFilter != null)
                            RowFilter.TryGetValue(realColName, out orgFilter);
                        else
                            RowFilter = new Dictionary<string, List<filterObject>>();

                        // Dictionary entries are structs, so FirstOrDefault returns a default pair
                        // with a null Key when the column is missing; the Key null check relies on
                        // this.
                        var existingRows = RowFilter.FirstOrDefault(x => x.Key == realColName); //FirstOrDefault equals with null if nothing was found!
                        var filterObjList = new List<filterObject>()
                        {
                            new filterObject
                            {
                                columnVirtualName = columnVirtualName,
                                columnRealName = realColName,
                                SQLiteOperator = (String)orgFilterValues[0],
                                Value = orgFilterValues[1],
                                includeCompleteStatement = true,
                                orgFilterValues = new object[] { filter, value0, value1, value2, value3, value4, value5, value6, value7, value8 },
                                orgFilterSettedBySETRANGE = false
                            }
                        };

                        
                        if (existingRows.Key != null)
                            RowFilter[realColName] = filterObjList;
                        else
                            RowFilter.Add(realColName, filterObjList);
                    

                        CurrentFilter = null;
                    }
                    else
                    {
                        throw new Exception("the result from SetFilter was null!");
                    }
                }
            }
            catch (Exception e)
            {
                // All errors, including the empty column name, are logged and reach the caller, as
                // in SetRange. A bad filter leaves RowFilter in its last state.
                Debugger.WriteLine("Table-> SetFilter, exception:" + e.Message);
                throw;
            }
        }

        /// <summary>
        /// Sets a range filter on a specified column.
        /// </summary>
        /// <param name="columnVirtualName">The virtual name of the column.</param>
        /// <param name="value0">The first value of the range.</param>
        /// <param name="value1">The second value of the range.</param>
        /// <exception cref="Exception">Thrown when the columnName is empty or the first value for SETRANGE is empty.</exception>
        public void SetRange(string columnVirtualName, object value0 = null, object value1 = null)
        {
            lock (CurrentOperationLock)
            {
                RowFilterSetCount = GetTblInstance().CurrentFilterSetCounter + 1; //see comment in SetFilter

                if (String.IsNullOrEmpty(columnVirtualName))
                {
                    throw new Exception("columnName cannot be empty");
                }

                // An upper bound without a lower bound is rejected. A null lower bound with a null
                // upper bound instead clears the range.
                if (value0 == null && value1 != null)
                {
                    throw new Exception("the first value for SETRANGE cannot be empty");
                }
                CurrentRowPointer = null;

                if (RowFilter == null)
                    RowFilter = new Dictionary<string, List<filterObject>>();

                // xRec1 and xRec2 keep the caller's values for display, except for Option and Time
                // columns, where the converted values replace them.
                object xRec1 = value0;
                object xRec2 = value1;
                var virtualColumnType = SingleColumn(TableConstructor, columnVirtualName).VirtualColumnType;
                if (value0 != null)
                {
                    if (value0 is DateTime && virtualColumnType == (int)OptionDateTimeType.DateTime)
                    {
                        DateTimeHelper.CheckKindIsLocal((DateTime)value0);
                    }

                    // ReplaceValue turns the value into its stored form, so the SQL compares it
                    // with what is stored in the column.
                    value0 = SetFilterHelper.ReplaceValue(virtualColumnType, value0, true);
                    if (virtualColumnType == (int)OptionDateTimeType.Option || virtualColumnType == (int)OptionDateTimeType.Time)
                        xRec1 = value0;
                }

                if (value1 != null)
                {
                    if (value1 is DateTime && virtualColumnType == (int)OptionDateTimeType.DateTime)
                    {
                        DateTimeHelper.CheckKindIsLocal((DateTime)value1);
                    }

                    value1 = SetFilterHelper.ReplaceValue(virtualColumnType, value1, true);
                    if (virtualColumnType == (int)OptionDateTimeType.Option || virtualColumnType == (int)OptionDateTimeType.Time)
                        xRec2 = value1;
                }

                // With one value the range becomes an equality; with two it becomes ">=" lower AND
                // "<=" upper. For example, SetRange(col, 10, 20) gives col >= 10 and col <= 20.
                List<object> args = new[] { value0, value1 }.Where(x => x != null).Select(x => x).ToList();
                var realColName = this.GetRealSQLiteColumnName(TableConstructor, columnVirtualName);
                // SetRange with no values removes the existing filter for this column, whether it
                // came from SetFilter or SetRange.
                if (value0 == null && RowFilter.Count > 0)
                {
                    if (RowFilter.Any(x => x.Key == realColName))
                    {
                        var dict = RowFilter;
                        var existingRows = RowFilter.FirstOrDefault(x => x.Key == realColName);
                        dict.Remove(existingRows.Key);

                        CurrentFilter = null;
                    }
                    return;
                }
                var existingRows1 = RowFilter.FirstOrDefault(x => x.Key == realColName);//maybe complex filter e.g. <>0
                // An existing entry for this column, which may be a complex SetFilter expression,
                // is replaced completely rather than merged.
                if (existingRows1.Key != null)
                {
                    var dict = new List<filterObject>() {
                        new filterObject() { columnRealName =  realColName,
                            columnVirtualName = columnVirtualName,
                            SQLiteOperator = args.Count == 2 ? ">=" : "=" ,
                            Value = value0 ,
                            includeCompleteStatement = false,
                            orgFilterValues = new object[] { xRec1, xRec2 },
                            orgFilterSettedBySETRANGE = true,
                        }
                    };
                    if (args.Count == 2)
                    {
                        dict.Add(new filterObject()
                        {
                            columnRealName = realColName,
                            columnVirtualName = columnVirtualName,
                            SQLiteOperator = "<=",
                            Value = value1,
                            includeCompleteStatement = false,
                            orgFilterValues = new object[] { xRec1, xRec2 },
                            orgFilterSettedBySETRANGE = true
                        });
                    }
                    RowFilter[realColName] = dict;
                }
                else if (args.Count > 0)
                {
                    var dict = new List<filterObject>()
                    {
                        new filterObject()
                        {
                            columnRealName = realColName,
                            columnVirtualName = columnVirtualName,
                            SQLiteOperator = args.Count == 2 ? ">=" : "=",
                            Value = value0,
                            includeCompleteStatement = false,
                            orgFilterValues = new object[]{xRec1 , xRec2},
                            orgFilterSettedBySETRANGE = true
                        }
                    };

                    if (args.Count == 2)
                    {
                        dict.Add(new filterObject()
                        {
                            columnRealName = realColName,
                            columnVirtualName = columnVirtualName,
                            SQLiteOperator = "<=",
                            Value = value1,
                            includeCompleteStatement = false,
                            orgFilterValues = new object[]{xRec1 , xRec2},
                            orgFilterSettedBySETRANGE = true
                        });
                    }

                    RowFilter.Add(realColName,
                        dict
                        );
                }

                // Clearing the cached WHERE makes CreateWhere rebuild it from RowFilter on next
                // use.
                CurrentFilter = null;
            }
        }

        /// <summary>
        /// Gets the count of rows in the current table based on the current filter.
        /// </summary>
        /// <returns>The count of rows.</returns>
        public int Count()
        {
            var nonsense = CreateWhere();
            // CreateWhere returns two elements (clause and args) when a filter exists and an empty
            // array otherwise.
            if (nonsense.Length != 2)
                return GetTableRowCountWithoutFilter(TableConstructor);

            return GetTableRowCountWithFilter(TableConstructor, nonsense);
        }

        /// <summary>
        /// Checks if the current table has any rows based on the current filter.
        /// </summary>
        /// <returns>True if the table has rows, false otherwise.</returns>
        public bool IsEmpty()
        {
            var nonsense = CreateWhere();
            if (nonsense.Length != 2)
                return CheckTableHasRowsWithoutFilter(TableConstructor);

            return CheckTableHasRowsWithFilter(TableConstructor, nonsense);
        }
        /// <summary>
        /// Finds the first or last row in the current table based on the specified filter.
        /// </summary>
        /// <param name="which">Specifies whether to find the first or last row. Use "-" for the first row and "+" for the last row.</param>
        /// <returns>True if a row is found, false otherwise.</returns>
        public bool Find(string which = "")
        {
            switch (which)
            {
                case "-":
                    return FindFirst();
                case "+":
                    return FindLast();
                default:
                    throw new Exception("support only for + and -");
            }
        }

        /// <summary>
        /// Resets the current state of the table, clearing any existing data and filters.
        /// </summary>
        public void Reset()
        {
            RowFilterSetCount = GetTblInstance().CurrentFilterSetCounter + 1; //see comment in SetFilter

            // Reset clears filters, sort order, dirty flags, pending change entries and the row
            // snapshot. The index is set to -999, which the code elsewhere uses when no index is
            // selected.
            CurrentRow = CreateEmptyRowWithInitialDataValues(TableConstructor)[0];
            RowFilter = new Dictionary<string, List<filterObject>>();
            this.TableInstanceExtension.SetExplicitDescending = false;
            this.TableInstanceExtension.CurrentIndex = -999;
            CurrentFilter = null;
            this.TableInstanceExtension.ExplicitSortColumn = null;
            DirtyColumns = new List<string>();
            RowChangeEntries = new List<PackageManagerObj>();
            ClearRowSnapshot();
        }
        
        /// <summary>
        /// Initializes the table by creating an empty row with initial data values.
        /// </summary>
        public void Init()
        {
            CurrentRow = CreateEmptyRowWithInitialDataValues(TableConstructor)[0];
            // Tables with a "pkt" column get that column set to 1 on every new row.
            if (TableConstructor.Columns.Any(x => x.Name == "pkt"))
            {
                CurrentRow[GetPkTColumn(TableConstructor), 1] = 1;
            }
        }

        /// <summary>
        /// Inserts a new row into the current table based on the current data values.
        /// </summary>
        /// <param name="runTrigger">Flag indicating whether to run the trigger script or not.</param>
        /// <param name="scriptHandleException">Flag indicating whether to handle exceptions in script or not.</param>
        /// <returns>True if the insertion was successful, false otherwise.</returns>
        public bool Insert(bool runTrigger = false, bool scriptHandleException = false)
        {
            try
            {
                CheckForDisallowedTable("insert");

                // HasImportantChangesForRemoteTransfer decides whether the operation is recorded
                // for sending to the server; tables marked IgnoreChanges are not sent.
                HasImportantChangesForRemoteTransfer = !TableConstructor.IgnoreChanges;
                if (runTrigger)
                {
                    // The trigger script runs before the row is written, so it can still change
                    // CurrentRow fields.
                    var trigger = (TableTrigger)TableConstructor.TableTrigger;
                    if (!string.IsNullOrEmpty(trigger.OnInsert))
                    {
                        Debugger.WriteLine(LoggingType.ScriptEngineRunScript, "OnInsert ({0})", trigger.OnInsert);
                        ScriptController.RunTriggerScript(BuildCompleteScript(trigger.OnInsert), new List<CurrentObj>()
                                    {
                                         new CurrentObj { Id = TableInternalId, Typ = ObjType.CuSTbl, CurrentUsing = 0 }
                                    });
                    }
                }

                if (TableConstructor.Columns.Any(x => x.Name == "pkt"))
                {
                    // This is set again after the trigger so a script cannot leave pkt at another
                    // value when the row is inserted.
                    CurrentRow[GetPkTColumn(TableConstructor), 1] = 1;
                }

                if (InsertNewRow(TableConstructor, CurrentRow, scriptHandleException))
                {
                    // The change is recorded and the event fired before ReleaseRegisteredChanges.
                    // On failure or an exception, UndoRegisteredChanges discards whatever was
                    // registered.
                    RegisterChanges(PackageManager.BuildPackageManagerObj(this, null, PackageManagerObj.SubAction.Insert, null, null, true, "", runTrigger));
                    FireTableContentChanged(new ContentChangedEventArgs(null,
                                                                        CurrentCallerMethod.INSERT,
                                                                         GetCurrentPkColumnsWithValueAndRealColNameAndWithOptionTranslation(),
                                                                         DirtyColumns,
                                                                         -1));
                    ReleaseRegisteredChanges();
                    return true;
                }

                UndoRegisteredChanges();
                return false;
            }
            catch (Exception e)
            {
                Debugger.WriteLine("INSERT: Exception {0}", e.Message);

                UndoRegisteredChanges();
                throw;
            }
        }
        
        /// <summary>
        /// Deletes the current row from the table.
        /// </summary>
        /// <param name="runTrigger">Determines whether to run the trigger script or not.</param>
        /// <param name="scriptHandleException">Determines whether to handle exceptions in the script.</param>
        /// <returns>True if the deletion was successful, otherwise false.</returns>
        public bool Delete(bool runTrigger = false, bool scriptHandleException = false)
        {
            try
            {
                HasImportantChangesForRemoteTransfer = !TableConstructor.IgnoreChanges;

                if (runTrigger)
                {
                    var trigger = (TableTrigger)TableConstructor.TableTrigger;
                    if (!string.IsNullOrEmpty(trigger.OnDelete))
                    {
                        Debugger.WriteLine(LoggingType.ScriptEngineRunScript, "OnDelete ({0})", trigger.OnDelete);
                        ScriptController.RunTriggerScript(BuildCompleteScript(trigger.OnDelete), new List<CurrentObj>()
                                    {
                                        new CurrentObj { Id = TableInternalId, Typ = ObjType.CuSTbl, CurrentUsing = 0 } 
                                    });
                    }
                }

                // Unlike Insert, Delete has no disallowed-table check.
                if (DeleteCurrentRow(TableConstructor, CurrentRow, scriptHandleException))
                {
                    RegisterChanges(PackageManager.BuildPackageManagerObj(this, null, PackageManagerObj.SubAction.Delete, null, null, true, "", runTrigger));
                    FireTableContentChanged(new ContentChangedEventArgs(null,
                                                                        CurrentCallerMethod.DELETE,
                                                                        GetCurrentPkColumnsWithValueAndRealColNameAndWithOptionTranslation(),
                                                                        DirtyColumns,
                                                                        -1));
                    ReleaseRegisteredChanges();
                    return true;
                }

                UndoRegisteredChanges();
                return false;
            }
            catch (Exception e)
            {
                Debugger.WriteLine("DELETE: Exception {0}", e.Message);

                UndoRegisteredChanges();
                throw;
            }
        }
        /// <summary>
        /// Deletes all Table data
        /// </summary>
        /// <param name="runTrigger"></param>
        internal bool DeleteAll(bool runTrigger = false, bool scriptHandleException = false)
        {
            try
            {
                HasImportantChangesForRemoteTransfer = !TableConstructor.IgnoreChanges;
                
                // The WHERE clause is captured before the trigger runs, so filter changes made by
                // the trigger do not affect which rows are deleted.
                var where = CreateWhere();

                    if (runTrigger)
                    {
                        var trigger = (TableTrigger)TableConstructor.TableTrigger;
                        if (!string.IsNullOrEmpty(trigger.OnDelete))
                        {
                            Debugger.WriteLine(LoggingType.ScriptEngineRunScript, "OnDeleteAll ({0})", trigger.OnDelete);
                            ScriptController.RunTriggerScript(BuildCompleteScript(trigger.OnDelete), new List<CurrentObj>()
                                    {
                                        new CurrentObj { Id = TableInternalId, Typ =   ObjType.CuSTbl, CurrentUsing = 0 }
                                    });
                        }
                    }

                    // The tick value makes the clone table name unique for this call so concurrent
                    // runs do not collide.
                    TableConstructor.TraceTableNameExtension = DateTime.Now.Ticks;
                    // A clone table and a source trigger are created so the deleted rows are
                    // captured for the change package. They are dropped again on every path,
                    // including exceptions.
                    PrepareSqLiteTableAndTrigger(true);



                    if (DeleteAllRows(TableConstructor,
                                      where,
                                      scriptHandleException))
                    {
                        // The clone table name is passed to the package so the recorded deletion
                        // can refer to the captured rows.
                        RegisterChanges(PackageManager.BuildPackageManagerObj(this, null, PackageManagerObj.SubAction.DeleteAll, null, null, true, LocalDatabaseSwitch.GetInstance(TableConstructor.DatabaseTarget).BuildCloneName(TableConstructor, true), runTrigger));

                        FireTableContentChanged(new ContentChangedEventArgs(null, CurrentCallerMethod.DELETEALL, null, DirtyColumns, -1));
                        ReleaseRegisteredChanges();
                        UndoSqLiteTableAndTrigger(true);
                        UndoRegisteredChanges();
                        return true;
                    }
                    else
                    {
                        UndoSqLiteTableAndTrigger(true);
                        UndoRegisteredChanges();
                        return false;
                    }
            }
            catch (Exception e)
            {
                Debugger.WriteLine("DELETEALL: Exception {0}", e.Message);
                UndoRegisteredChanges();
                UndoSqLiteTableAndTrigger(true);
                throw;
            }
        }
        /// <summary>
        /// Modifies all rows in the table with the specified column and new value. 
        /// </summary>
        /// <param name="columnVirtualName">The virtual name of the column to modify.</param>
        /// <param name="newValue">The new value to set for the specified column.</param>
        /// <param name="runTrigger">Determines whether to run the trigger script or not. Default is false.</param>
        /// <param name="scriptHandleException">Determines whether to handle exceptions in the script or not. Default is false.</param>
        /// <returns>True if the modification was successful, false otherwise.</returns>
        internal bool ModifyAll(string columnVirtualName, object newValue, bool runTrigger = false, bool scriptHandleException = false)
        {
            try
            {
                var realColumnName = GetRealSQLiteColumnName(TableConstructor, columnVirtualName);
                
                var where = CreateWhere();
                // Primary key columns cannot be bulk-modified because that would change row
                // identity for every matched row.
                if (TableConstructor.PKs.Any(pk => pk.Name == realColumnName))
                {
                    throw new Exception("PK modifying is not allowed!");
                }
                
                if (runTrigger)
                {
                    var trigger = (TableTrigger)TableConstructor.TableTrigger;
                    if (!string.IsNullOrEmpty(trigger.OnModify))
                    {
                        Debugger.WriteLine(LoggingType.ScriptEngineRunScript, "OnModifyAll ({0})", trigger.OnModify);
                        ScriptController.RunTriggerScript(BuildCompleteScript(trigger.OnModify), new List<CurrentObj>()
                                    {
                                        new CurrentObj { Id = TableInternalId, Typ = ObjType.CuSTbl, CurrentUsing = 0 }
                                    });
                    }
                }
                
                var column = SingleColumn(TableConstructor, columnVirtualName);
                // The value is formatted for the column type before the SQL update. The same
                // formatter with null produces the "old" default value recorded below.
                newValue = TableHelperCls.FormatValue(column.VirtualColumnType, ref newValue, false);
                TableConstructor.TraceTableNameExtension = DateTime.Now.Ticks;
                // For ModifyAll only the named column is traced, so the clone and trigger track
                // just that column.
                PrepareSqLiteTableAndTrigger(false, realColumnName);

                if (UpdateAllRows(TableConstructor, realColumnName, newValue, where, scriptHandleException))
                {
                    // Column-level and table-level IgnoreChanges both suppress registration, but
                    // the update and the event still happen.
                    if (!column.IgnoreChanges && !TableConstructor.IgnoreChanges)
                    {
                        HasImportantChangesForRemoteTransfer = true;
                        object tmpDef = null;
                        RegisterChanges(PackageManager.BuildPackageManagerObj(this,
                                                          column,
                                                          PackageManagerObj.SubAction.ModifyAll,
                                                          TableHelperCls.FormatValue(column.VirtualColumnType, ref tmpDef,false),
                                                          newValue,
                                                          true,
                                                          LocalDatabaseSwitch.GetInstance(TableConstructor.DatabaseTarget).BuildCloneName(TableConstructor, false),
                                                          runTrigger));
                    }

                    FireTableContentChanged(new ContentChangedEventArgs(columnVirtualName, CurrentCallerMethod.MODIFYALL, null, DirtyColumns, -1));
                    ReleaseRegisteredChanges();
                    UndoSqLiteTableAndTrigger(false);
                    UndoRegisteredChanges();
                    return true;
                }
                else
                {
                    UndoSqLiteTableAndTrigger(false);
                    UndoRegisteredChanges();
                    return false;
                }
            }
            catch (Exception e)
            {
                Debugger.WriteLine("MODIFYALL: Exception {0}", e.Message);
                UndoSqLiteTableAndTrigger(false);
                UndoRegisteredChanges();
                throw;
            }
        }

        private void PrepareSqLiteTableAndTrigger(bool isDeleteTrace, string modifyColumnName = "")
        {
            if (!LocalDatabaseSwitch.GetInstance(TableConstructor.DatabaseTarget).CreateSqLiteCloneTable(TableConstructor, isDeleteTrace, modifyColumnName))
            {
                throw new Exception("could not prepare Table clone for " + TableConstructor.VirtualTableName);
            }
            if (!LocalDatabaseSwitch.GetInstance(TableConstructor.DatabaseTarget).CreateSqLiteSourceTableTrigger(TableConstructor, isDeleteTrace, modifyColumnName))
            {
                throw new Exception("could not prepare Trigger for " + TableConstructor.VirtualTableName);
            }
        }

        private void UndoSqLiteTableAndTrigger(bool isDeleteTrace)
        {
            if (!LocalDatabaseSwitch.GetInstance(TableConstructor.DatabaseTarget).DropSqLiteSourceTableTrigger(TableConstructor, isDeleteTrace))
            {
                throw new Exception("could not delete Trigger for " + TableConstructor.VirtualTableName);
            }
            if (!LocalDatabaseSwitch.GetInstance(TableConstructor.DatabaseTarget).DropSqLiteCloneTable(TableConstructor, isDeleteTrace))
            {
                throw new Exception("could not delete Table clone for " + TableConstructor.VirtualTableName);
            }
        }

        /// <summary>
        /// Modifies the current table with the provided parameters.
        /// </summary>
        /// <param name="runTrigger">Flag indicating whether to run the trigger script or not.</param>
        /// <param name="scriptHandleException">Flag indicating whether to handle exceptions in the script or not.</param>
        /// <param name="calledFromScript">Flag indicating whether the method is called from a script or not.</param>
        /// <returns>True if the modification is successful, false otherwise.</returns>
        public bool Modify(bool runTrigger = false, bool scriptHandleException = false, bool calledFromScript = true)
        {
            try
            {
                // When called from a script on an IgnoreChanges table, the flag is cleared, so
                // the changes are not sent. Otherwise it keeps the value set by earlier
                // SetValue or Validate calls.
                if (HasImportantChangesForRemoteTransfer & calledFromScript)
                {
                    if (TableConstructor.IgnoreChanges)
                        HasImportantChangesForRemoteTransfer = false;
                }
                
                if (runTrigger)
                {
                    var trigger = (TableTrigger)TableConstructor.TableTrigger;
                    if (!string.IsNullOrEmpty(trigger.OnModify))
                    {
                        Debugger.WriteLine(LoggingType.ScriptEngineRunScript, "OnModify ({0})", trigger.OnModify);
                        ScriptController.RunTriggerScript(BuildCompleteScript(trigger.OnModify), new List<CurrentObj>()
                                    {
                                        new CurrentObj { Id = TableInternalId, Typ = ObjType.CuSTbl, CurrentUsing = 0 }
                                    });
                    }
                }
                
                if (UpdateRow(TableConstructor, CurrentRow, scriptHandleException))
                {
                    // Only changes marked as important are registered for server transfer; a plain
                    // update of ignored columns is written locally only.
                    if (HasImportantChangesForRemoteTransfer)
                    {
                        RegisterChanges(PackageManager.BuildPackageManagerObj(this, null, PackageManagerObj.SubAction.Modify, null, null, calledFromScript, "", runTrigger));
                    }

                    FireTableContentChanged(new ContentChangedEventArgs(null,
                                                                         CurrentCallerMethod.MODIFY,
                                                                         GetCurrentPkColumnsWithValueAndRealColNameAndWithOptionTranslation(),
                                                                         DirtyColumns,
                                                                         -1));
                    ReleaseRegisteredChanges();
                    return true;
                }

                UndoRegisteredChanges();
                // With scriptHandleException the missing row is reported as an exception naming
                // the table and primary key values; otherwise false is returned.
                if (scriptHandleException)
                    throw new Exception("Table:'" + TableConstructor.VirtualTableName + "', Pk:[" + string.Join(", ", GetCurrentPkColumnsWithValueAndRealColNameAndWithOptionTranslation().Select(x => string.Format("'{0}':'{1}'", x.columnVirtualName, x.Value))) + "] doesn't exist ");
                return false;
            }
            catch (Exception)
            {
                UndoRegisteredChanges();
                throw;
            }
        }

        private List<object> PkValueToInternalSqLiteValues(List<object> orgValues)
        {
            // Each primary key value is converted in place by position to its stored form (UTC
            // ticks for date/time columns) before it is used in the lookup.
            foreach (var pkObj in this.TableConstructor.PKs.Select((pkObj, i) => new { pkObj, i }))
            {
                orgValues[pkObj.i] = DateTimeHelper.TryConvertDateTimeToUtcTicks(orgValues[pkObj.i], pkObj.pkObj.VirtualColumnType);
            }
            return orgValues;
        }

        /// <summary>
        /// Gets the row from the table based on the provided primary key values.
        /// </summary>
        /// <param name="value0">Primary key value 0.</param>
        /// <param name="value1">Primary key value 1.</param>
        /// <param name="value2">Primary key value 2.</param>
        /// <param name="value3">Primary key value 3.</param>
        /// <param name="value4">Primary key value 4.</param>
        /// <param name="value5">Primary key value 5.</param>
        /// <param name="value6">Primary key value 6.</param>
        /// <param name="value7">Primary key value 7.</param>
        /// <param name="value8">Primary key value 8.</param>
        /// <param name="value9">Primary key value 9.</param>
        /// <param name="value10">Primary key value 10.</param>
        /// <param name="value11">Primary key value 11.</param>
        /// <param name="value12">Primary key value 12.</param>
        /// <param name="value13">Primary key value 13.</param>
        /// <param name="value14">Primary key value 14.</param>
        /// <param name="value15">Primary key value 15.</param>
        /// <param name="value16">Primary key value 16.</param>
        /// <param name="value17">Primary key value 17.</param>
        /// <param name="value18">Primary key value 18.</param>
        /// <param name="value19">Primary key value 19.</param>
        /// <param name="avoidUndoRegisteredChanges">Flag indicating whether to avoid undoing registered changes or not.</param>
        /// <returns>True if the row is found, false otherwise.</returns>
        public bool Get(object value0 = null,
                        object value1 = null,
                        object value2 = null,
                        object value3 = null,
                        object value4 = null,
                        object value5 = null,
                        object value6 = null,
                        object value7 = null,
                        object value8 = null,
                        object value9 = null,
                        object value10 = null,
                        object value11 = null,
                        object value12 = null,
                        object value13 = null,
                        object value14 = null,
                        object value15 = null,
                        object value16 = null,
                        object value17 = null,
                        object value18 = null,
                        object value19 = null,
                         bool avoidUndoRegisteredChanges = false)
        {
            // Pending registered changes from the previous row are discarded unless the caller
            // asks to keep them.
            if (!avoidUndoRegisteredChanges)
            {
                UndoRegisteredChanges();
            }

            var intParams = new[] { value0, value1, value2, value3, value4, value5, value6, value7, value8, value9, value10, value11, value12, value13, value14, value15, value16, value17, value18, value19 };
            // Null arguments are dropped, so the remaining values fill the key columns from the
            // first onwards. A null in the middle shifts later values one key to the left.
            List<object> args = intParams
                .Where(x => x != null)
                .Select(x => x).ToList();

            if (TableConstructor.PKs.Length != args.Count)
            {
                // Missing key values are filled with the column defaults of the keys whose
                // argument slot was null. For a 3-column key with only value0 given, the defaults
                // of keys 1 and 2 are appended.
                args.AddRange(TableConstructor.PKs.Where((t, i) => intParams[i] == null).Select(t => t.DefaultValue));
            }
            //we have to cast to the Internal values per column first
            args = this.PkValueToInternalSqLiteValues(args);
            ResetCurrentRow();
            Dictionary<string, List<filterObject>> orgRowFilter = RowFilter;
            // The lookup must match by primary key only. The user filter is saved and put back
            // afterwards so a Get never changes RowFilter.
            RowFilter = new Dictionary<string, List<filterObject>>(); //only for this method here, the filter should be empty. !Changes on RowFilter are not possible otherwise
            CurrentRows = GetSingleRowWithPkFilter(TableConstructor, args);
            RowFilter = orgRowFilter;

            // A row is chosen only when exactly one row matches. Otherwise CurrentRow stays null
            // from ResetCurrentRow and Get returns false.
            if (CurrentRows.Count == 1)
            {
                CurrentRow = CurrentRows[0];

                // The snapshot taken here is the xRec state that XGetValue and trigger scripts
                // compare against.
                CreateXClone();
            }
            return CurrentRow != null;
        }
        
        /// <summary>
        /// Sets the value of a specific column in the current row of the database table.
        /// </summary>
        /// <param name="columnVirtualName">The virtual name of the column to set the value for.</param>
        /// <param name="val">The value to set for the column.</param>
        /// <exception cref="Exception">Thrown when the current row or column is null, or when the value exceeds the maximum allowed length.</exception>
        public void SetValue(string columnVirtualName, object val)
        {
            try
            {
                if (CurrentRow == null)
                {
                    throw new Exception("could not find the selected row with columnName:"
                         + columnVirtualName + " in function:SETVALUE");
                }


                var column = SingleColumn(TableConstructor, columnVirtualName);
                // String columns other than Blob reject null and values longer than
                // MaxStringLength. Non-string columns are not checked here.
                if (GetRealColumnType(columnVirtualName) == typeof(String) && GetVirtualColumnType(columnVirtualName) != (int)OptionDateTimeType.Blob)
                {
                    if (val == null)
                    {
                        throw new Exception("value cannot be null for column name:"
                            + columnVirtualName + " in function:SETVALUE");
                    }
                    if (val.ToString().Length > column.MaxStringLength)
                    {
                        throw new Exception($"max string length is {column.MaxStringLength}, for column name:{columnVirtualName} in function:SETVALUE");
                    }
                }

                // The old value is read before the row is changed so the change entry holds both
                // the previous and the new value.
                if (!column.IgnoreChanges)
                {
                    HasImportantChangesForRemoteTransfer = true;
                    RegisterChanges(PackageManager.BuildPackageManagerObj(this,
                                                                          column,
                                                                          PackageManagerObj.SubAction.SetValue,
                                                                          GetRawValue(columnVirtualName),
                                                                          val is byte[] ? val : DateTimeHelper.TryConvertDateTimeToUtc(val, column.VirtualColumnType),
                                                                          true, "", false));
                }

                // Date/time values are stored in UTC and converted to the column's storage type.
                CurrentRow[column, INTERNAL_VALUE] = ChangeValueType(column.VirtualColumnType, column.ColumnType, DateTimeHelper.TryConvertDateTimeToUtc(val, column.VirtualColumnType));
                SetColumnIsDirty(columnVirtualName);
                FireColumnContentChanged(this, new ContentChangedEventArgs(columnVirtualName,
                                                                         CurrentCallerMethod.SETVALUE,
                                                                         GetCurrentPkColumnsWithValueAndRealColNameAndWithOptionTranslation(),
                                                                         DirtyColumns,
                                                                         RowId()));

            }
            catch (Exception)
            {
                // On failure the registered change and the dirty flag are rolled back. The row
                // value may already have been written if the event handler threw.
                UndoRegisteredChanges();
                RemoveColumnIsDirty(columnVirtualName);
                throw;
            }
        }
        public bool CheckColumnVirtualNameIsPkColumn(string columnVirtualName)
        {
            return TableConstructor.PKs.Any(x => x.VirtualColumnName.ToLower() == columnVirtualName.ToLower());
        }

        /// <summary>
        /// Validates the modification of a specific column in the table and applies the changes.
        /// </summary>
        /// <param name="columnVirtualName">The virtual name of the column to modify.</param>
        /// <param name="val">The new value for the column.</param>
        /// <param name="suppressModify">Flag indicating whether to suppress the modification.</param>
        /// <returns>True if the modification is successful, false otherwise.</returns>
        /// <exception cref="Exception">Thrown when the maximum string length is exceeded for the column.</exception>
        public bool ValidateAndModify(string columnVirtualName, object val = null, bool suppressModify = false, List<CurrentObj> runtimeProperties = null)
        {
            bool updateRes = false;
            Exception delegateResultException = null;
            try
            {
                if (GetRealColumnType(columnVirtualName) == typeof(String) && GetVirtualColumnType(columnVirtualName) != (int)OptionDateTimeType.Blob)
                    if (val != null)
                    {
                        var column = SingleColumn(TableConstructor, columnVirtualName);
                        if (val.ToString().Length > column.MaxStringLength)
                        {
                            throw new Exception($"max string length is {column.MaxStringLength}, for column name:{columnVirtualName}");
                        }
                    }

                // The work runs on the main background processing queue, and this thread blocks
                // until the delegate signals. Calling this from that queue's own thread would wait
                // forever.
                var callWait = new ManualResetEvent(false);
                TaskManagement.BackgroundProcessingQueue.TaskBackgroundSwitch.GetInstance(DatabaseType.Main).SaveProcessInQueue(delegate
                {
                    try
                    {

                        // Validate, Modify and package creation run in one transaction, so a
                        // failing OnValidate or OnModify script rolls back all of them.
                        LocalDatabaseSwitch.GetInstance(this.TableConstructor.DatabaseTarget).TransactionBegin();
                        this.Validate(columnVirtualName, val, false, runtimeProperties);
                        if (!suppressModify)
                        {
                            // calledFromScript is false here, so Modify does not clear
                            // HasImportantChangesForRemoteTransfer on IgnoreChanges tables.
                            updateRes = this.Modify(true, true, false);
                            new Package_Management.Sub_Processes.CreatePackage().ReleaseExplicitPackage(false);
                        }
                        LocalDatabaseSwitch.GetInstance(this.TableConstructor.DatabaseTarget).TransactionEnd(false);

                        callWait.Set();
                    }
                    catch (Exception e)
                    {
                        // The exception is stored and rethrown on the calling thread after the
                        // wait, because exceptions inside the queued delegate would otherwise be
                        // lost.
                        delegateResultException = e;
                        LocalDatabaseSwitch.GetInstance(this.TableConstructor.DatabaseTarget).TransactionRollback();
                        callWait.Set();
                    }
                }, TaskManagement.BackgroundProcessingQueue.PqMsgPriority.Medium);
                callWait.WaitOne();
                if (delegateResultException != null)
                {
                    throw delegateResultException;
                }
                return updateRes;
            }
            finally
            {
                // The change event fires in finally and only after a successful modify. It is
                // skipped when suppressModify is set, because updateRes then stays false.
                if (updateRes)
                {
                    FireColumnContentChanged(this, new ContentChangedEventArgs(columnVirtualName,
                        CurrentCallerMethod.VALIDATE_MODIFY,
                                                                             GetCurrentPkColumnsWithValueAndRealColNameAndWithOptionTranslation(),
                                                                             DirtyColumns,
                                                                             RowId()));
                }
            }
        }

        /// <summary>
        /// Validates the specified column value against the column constraints and updates the row accordingly.
        /// </summary>
        /// <param name="columnVirtualName">The virtual name of the column.</param>
        /// <param name="val">The value to be validated and updated.</param>
        /// <param name="calledByScript">Indicates whether the method is called by a script.</param>
        public void Validate(string columnVirtualName, object val = null, bool calledByScript = false, List<CurrentObj> runtimeProperties = null)
        {
            if (CurrentRow == null)
            {
                throw new Exception("could not find the selected row with columnName:" + columnVirtualName + " in function:VALIDATE");
            }
            var column = SingleColumn(TableConstructor, columnVirtualName);
            // The length check runs before registering, so an overlong value never leaves a
            // dangling change entry.
            if (GetRealColumnType(columnVirtualName) == typeof(String) && GetVirtualColumnType(columnVirtualName) != (int)OptionDateTimeType.Blob)
                if (val != null)
                    if (val.ToString().Length > column.MaxStringLength)
                    {
                        throw new Exception($"max string length is {column.MaxStringLength}, for column name:{columnVirtualName}");
                    }
            try
            {
                if (!column.IgnoreChanges)
                {
                    this.HasImportantChangesForRemoteTransfer = true;
                    RegisterChanges(PackageManager.BuildPackageManagerObj(this,
                                                                          column,
                                                                          PackageManagerObj.SubAction.Validate,
                                                                          GetRawValue(columnVirtualName),
                                                                          val is byte[] ? val : DateTimeHelper.TryConvertDateTimeToUtc(val, column.VirtualColumnType),
                                                                          calledByScript,
                                                                          "",
                                                                          true));
                }

                // The value is written and marked dirty before OnValidate runs, so the script sees
                // the new value in the current row.
                CurrentRow[column, INTERNAL_VALUE] = ChangeValueType(column.VirtualColumnType, column.ColumnType, DateTimeHelper.TryConvertDateTimeToUtc(val, column.VirtualColumnType));
                SetColumnIsDirty(columnVirtualName);

                var trigger = (TableFieldTrigger)column.ColumnTrigger;
                if (!String.IsNullOrEmpty(trigger.OnValidate))
                {
                    Debugger.WriteLine(LoggingType.ScriptEngineRunScript, "OnValidate ({0})", trigger.OnValidate);
                    var currObjs = new List<CurrentObj>()
                                    {
                                        new CurrentObj
                                            { Id = TableInternalId, Typ = ObjType.CuSTbl, CurrentUsing = 0 },
                                        new CurrentObj
                                            {Typ = (int)CurrentObjValueTypes.String, Name = "CurrTableFieldName", Value = $"\"{column.VirtualColumnName}\""}
                                    };
                    if(runtimeProperties != null)
                        currObjs.AddRange(runtimeProperties);
                    ScriptController.RunTriggerScript(BuildCompleteScript(trigger.OnValidate), currObjs);
                }

                FireColumnContentChanged(this, new ContentChangedEventArgs(columnVirtualName,
                                                                         CurrentCallerMethod.VALIDATE,
                                                                         GetCurrentPkColumnsWithValueAndRealColNameAndWithOptionTranslation(),
                                                                         DirtyColumns,
                                                                         -1));

            }
            catch (Exception)
            {
                RemoveColumnIsDirty(columnVirtualName);
                UndoRegisteredChanges();
                throw;
            }
        }

        /// <summary>
        /// Clears the value of a specified column in the current row of the table.
        /// </summary>
        /// <param name="columnVirtualName">The virtual name of the column to clear.</param>
        /// <exception cref="Exception">Thrown if the current row is null.</exception>
        public void Clear(string columnVirtualName)
        {
            if (CurrentRow == null)
            {
                throw new Exception("could not find the selected row with columnName:"
                        + columnVirtualName + " in function:CLEAR");
            }
            // Clear writes the default into the DB value slot, not the internal value, and
            // registers no change.
            CurrentRow[SingleColumn(TableConstructor, columnVirtualName), DBVALUE]
                = GetDefaultValue(TableConstructor, columnVirtualName);
        }

        /// <summary>
        /// Finds the last row in the database table based on the specified filter and sorting criteria.
        /// </summary>
        /// <returns>True if a row is found, otherwise false.</returns>
        public bool FindLast()
        {
            lock (CurrentOperationLock)
            {
                UndoRegisteredChanges();
                // The pointer array has one slot per row matching the current filter, and the slot
                // holding 1 marks the current row; it is rebuilt here because the count may have
                // changed since the last move.
                CurrentRowPointer = new int[Count()];
                ResetCurrentRow();
                var where = CreateWhere();
                // The page offset is Count minus RowLimit. With 250 matching rows and a RowLimit
                // of 100, rows 150 to 249 are loaded. With fewer rows than RowLimit the offset is
                // negative.
                CurrentRows = where.Length == 2 ? GetLastRowWithFilter(TableConstructor, where, TableInstanceExtension, RowLimit, CurrentRowPointer.Length - RowLimit)
                    : GetLastRowWithoutFilter(TableConstructor, TableInstanceExtension, RowLimit, CurrentRowPointer.Length - RowLimit);
                if (!CurrentRows.Any())
                {
                    return false;
                }
                // The last slot is marked without checking the page, so the pointer always claims
                // the final position once any row was loaded.
                CurrentRowPointer[CurrentRowPointer.Length - 1] = 1;
                CurrentRow = CurrentRows.Last().Value;
                CreateXClone();
                return CurrentRow != null;
            }
        }

        /// <summary>
        /// Finds the first row in the table based on the current filter and row limit.
        /// </summary>
        /// <returns>True if a row is found, false otherwise.</returns>
        public bool FindFirst()
        {
            lock (CurrentOperationLock)
            {
                UndoRegisteredChanges();
                // Count() runs before the zero check, so an empty result returns false and leaves
                // CurrentRowPointer as an empty array instead of null.
                CurrentRowPointer = new int[Count()];
                // FindFirst always restarts paging at offset 0; Next relies on _rowOffset matching
                // the page held in CurrentRows.
                _rowOffset = 0;
                if (CurrentRowPointer.Length == 0)
                {
                    return false;
                }
                ResetCurrentRow();
                var where = CreateWhere();
                CurrentRows = where.Length == 2 ? GetAllRowsWithSpecifyWhere(TableConstructor, where, RowLimit, _rowOffset, TableInstanceExtension) :
                    GetAllRowsWithoutFilter(TableConstructor, RowLimit, _rowOffset, TableInstanceExtension);
                if (CurrentRows.Count != 0)
                {
                    CurrentRow = CurrentRows.First().Value;
                    CurrentRowPointer[0] = 1;
                }
                if (CurrentRow != null)
                {
                    CreateXClone();
                }

                return CurrentRow != null;
            }
        }
        /// <summary>
        /// Checks if all primary key columns of the current record have only initialization values.
        /// </summary>
        /// <returns>True if all primary key columns have only initialization values, otherwise false.</returns>
        public bool CheckRecordPkHasOnlyInitValues()
        {
            if (CurrentRow == null)
                return false;
            // A key counts as "init only" when every primary key column equals the value in a
            // freshly initialised empty row. This is true for a row that has not been given a key
            // yet.
            var initDataRow = CreateEmptyRowWithInitialDataValues(TableConstructor)[0];
            var pkColumns = GetPkColumns();
            var mode = 0;
            foreach (TableMapping.Column col in pkColumns)
            {
                mode += Equals(CurrentRow[col, DBVALUE], initDataRow[col, DBVALUE])
                    ? 1
                    : 0;
            }
            return mode == pkColumns.Count();
        }

        /// <summary>
        /// Moves the current row forward or backward by the specified number of steps.
        /// </summary>
        /// <param name="steps">The number of steps to move; negative values move backward. Default value 0 is treated as 1.</param>
        /// <returns>The number of steps actually moved.</returns>
        public int Next(int steps = 0)
        {
            lock (CurrentOperationLock)
            {
                UndoRegisteredChanges();
                
                if (CurrentRowPointer == null)
                {
                    // A null pointer means no navigation has happened yet on this filter
                    // (SetFilter, SetRange and GetRowPerPosition clear it). If a row is already
                    // selected, for example by Get, its position is found by searching its rowid
                    // among all matching rows in the current sort order.
                    CurrentRowPointer = new int[Count()];
                    if (CurrentRow != null)
                    {
                        var where = CreateWhere();
                        var ind = Array.IndexOf(
                            (from item in (GetAllRowsWithSpecifyWhereOnlyPkValues(TableConstructor, @where.Length == 2 ? @where : null, TableInstanceExtension)).Select(x => x.Value).ToArray() select item[CreateTempRequestColumnFromString("rowid"), DBVALUE]).ToArray(),
                            (long)CurrentRow[CreateTempRequestColumnFromString("rowid"), DBVALUE]);
                        // IndexOf returns -1 when the current row no longer matches the filter;
                        // then no slot is marked.
                        if (ind >= 0)
                            CurrentRowPointer[ind] = 1;
                    }
                }
                // This is -1 when no slot is marked, which happens for a freshly built pointer
                // with no current row.
                var oldIndex = Array.IndexOf(CurrentRowPointer, 1);

                // A step of 0 is treated as 1, so Next() with no argument moves one row forward.
                if (steps == 0)
                {
                    steps = 1;
                }
                if (steps >= 0)
                {
                    if (oldIndex == -1)
                    {
                        // With no current position, a single step forward selects the first row.
                        if (steps == 1)
                        {
                            return FindFirst() ? 1 : 0;
                        }
                        else if (steps + oldIndex > CurrentRowPointer.Length)
                        {
                            if (CurrentRowPointer[CurrentRowPointer.Length - 1] == 1)
                            {
                                return 0;
                            }
                            return FindLast() ? steps : 0;
                        }
                        else
                        {
                            // Page index = steps / RowLimit. For RowLimit 100 and steps 250, page
                            // 2 (rows 200 to 299) is loaded unless it is already the current page.
                            if (steps / RowLimit != _rowOffset)
                            {
                                _rowOffset = steps / RowLimit;
                                var where = CreateWhere();
                                CurrentRows = where.Length == 2 ? GetAllRowsWithSpecifyWhere(TableConstructor, where, RowLimit, _rowOffset * RowLimit, TableInstanceExtension) :
                                    GetAllRowsWithoutFilter(TableConstructor, RowLimit, _rowOffset * RowLimit, TableInstanceExtension);
                            }
                            else if (CurrentRows == null)
                            {
                                var where = CreateWhere();
                                CurrentRows = where.Length == 2 ? GetAllRowsWithSpecifyWhere(TableConstructor, where, RowLimit, _rowOffset * RowLimit, TableInstanceExtension) :
                                    GetAllRowsWithoutFilter(TableConstructor, RowLimit, _rowOffset * RowLimit, TableInstanceExtension);
                            }

                            CurrentRowPointer[steps] = 1;
                            // Position within the page = steps mod RowLimit. For steps 250 and
                            // RowLimit 100 this is 50.
                            var ps = steps - ((steps / RowLimit) * RowLimit);
                            var firstOrDefault = CurrentRows.Skip(ps).FirstOrDefault();
                            CurrentRow = firstOrDefault.Value;
                            if (CurrentRow != null)
                            {
                                CreateXClone();
                            }
                            return steps;
                        }
                    }
                    else
                    {
                        // Once the last row is current, any further forward move reports 0 steps
                        // and the selection does not change.
                        if ((steps + oldIndex >= CurrentRowPointer.Length) && CurrentRowPointer[CurrentRowPointer.Length - 1] == 1)
                        {
                            return 0;
                        }

                        var newIndex = oldIndex + steps;

                        if (newIndex < CurrentRowPointer.Length)
                        {
                            // The page holding the target is always reloaded here, even if it is
                            // the page already in CurrentRows.
                            _rowOffset = newIndex / RowLimit;
                            var where = CreateWhere();
                            CurrentRows = where.Length == 2 ? GetAllRowsWithSpecifyWhere(TableConstructor, where, RowLimit, _rowOffset * RowLimit, TableInstanceExtension) :
                                GetAllRowsWithoutFilter(TableConstructor, RowLimit, _rowOffset * RowLimit, TableInstanceExtension);
                            CurrentRowPointer[oldIndex] = 0;
                            CurrentRowPointer[newIndex] = 1;
                            // Position within the page. For newIndex 205 and RowLimit 100 this is
                            // 5.
                            var pos = newIndex - ((newIndex / RowLimit) * RowLimit);
                            CurrentRow = CurrentRows[pos];
                            if (CurrentRow != null)
                            {
                                CreateXClone();
                            }
                            // The return value is the distance actually moved, which callers
                            // compare with the requested steps.
                            return newIndex - oldIndex;
                        }
                        else
                        {
                            if (FindLast())
                            {
                                // When the target lies past the end, the move is clamped to the
                                // last row and this distance is reported.
                                return CurrentRowPointer.Length - oldIndex;
                            }
                            else
                            {
                                return 0;
                            }
                        }
                    }
                }
                else
                {
                    if (CurrentRowPointer == null)
                    {
                        CurrentRowPointer = new int[Count()];
                    }
                    if (oldIndex == -1)
                    {
                        // A backward move with no current position selects the first row but
                        // reports 0 steps.
                        FindFirst();
                        return 0;
                    }

                    // Reaching or passing index 0 is clamped to the first row. If already on the
                    // first row, 0 is reported.
                    if (oldIndex + steps <= 0)
                    {
                        if (CurrentRowPointer[0] == 1)
                        {
                            return 0;
                        }

                        return FindFirst() ? 1 : 0;
                    }
                    else
                    {
                        var newIndex = oldIndex + steps;
                        var offset = newIndex / RowLimit;
                        _rowOffset = offset;
                        var where = CreateWhere();
                        CurrentRows = where.Length == 2 ? GetAllRowsWithSpecifyWhere(TableConstructor, where, RowLimit, _rowOffset * RowLimit, TableInstanceExtension) :
                            GetAllRowsWithoutFilter(TableConstructor, RowLimit, _rowOffset * RowLimit, TableInstanceExtension);
                        CurrentRowPointer[oldIndex] = 0;
                        CurrentRowPointer[newIndex] = 1;
                        var pos = newIndex - ((newIndex / RowLimit) * RowLimit);
                        CurrentRow = CurrentRows[pos];
                        if (CurrentRow != null)
                        {
                            CreateXClone();
                        }
                        return newIndex - oldIndex;
                    }
                }
            }
        }

        /// <summary>
        /// Sets the sorting order of the data in ascending or descending order.
        /// </summary>
        /// <param name="setAscending">Flag indicating whether to set the sorting order to ascending (true) or descending (false).</param>
        /// <returns>True if the sorting order is set to ascending, false otherwise.</returns>
        public bool Ascending(bool setAscending = true)
        {
            this.TableInstanceExtension.SetExplicitDescending = !setAscending;
            return !TableInstanceExtension.SetExplicitDescending;
        }

        public void CreateSortingSnapshot()
        {
            this.TableInstanceExtension.CreateSortSnapshot();
        }

        public void TryToRestoreSortingSnapshot()
        {
            this.TableInstanceExtension.TryToRestoreSortingSnapshot();
        }

        /// <summary>
        /// Sets the current key for the specified table based on the column names provided.
        /// </summary>
        /// <param name="columnName0">The name of the first column.</param>
        /// <param name="columnName1">The name of the second column.</param>
        /// <param name="columnName2">The name of the third column.</param>
        /// <param name="columnName3">The name of the fourth column.</param>
        /// <param name="columnName4">The name of the fifth column.</param>
        /// <param name="columnName5">The name of the sixth column.</param>
        /// <param name="columnName6">The name of the seventh column.</param>
        /// <param name="columnName7">The name of the eighth column.</param>
        /// <param name="columnName8">The name of the ninth column.</param>
        /// <param name="columnName9">The name of the tenth column.</param>
        /// <param name="columnName10">The name of the eleventh column.</param>
        /// <param name="columnName11">The name of the twelfth column.</param>
        /// <param name="columnName12">The name of the thirteenth column.</param>
        /// <param name="columnName13">The name of the fourteenth column.</param>
        /// <param name="columnName14">The name of the fifteenth column.</param>
        /// <param name="columnName15">The name of the sixteenth column.</param>
        /// <param name="columnName16">The name of the seventeenth column.</param>
        /// <param name="columnName17">The name of the eighteenth column.</param>
        /// <param name="columnName18">The name of the nineteenth column.</param>
        /// <exception cref="Exception">Thrown when no column is selected or if the index cannot be found in the database.</exception>
        public void SetCurrentKey(
            string columnName0 = "", string columnName1 = "", string columnName2 = "", string columnName3 = "", string columnName4 = "",
            string columnName5 = "", string columnName6 = "", string columnName7 = "", string columnName8 = "", string columnName9 = "",
            string columnName10 = "", string columnName11 = "", string columnName12 = "", string columnName13 = "", string columnName14 = "",
            string columnName15 = "", string columnName16 = "", string columnName17 = "", string columnName18 = "")
        {
            if (string.IsNullOrEmpty(columnName0))
            {
                throw new Exception("no Column selected!");
            }

            var args = new[]
            {
                columnName0, columnName1, columnName2, columnName3, columnName4, columnName5,
                columnName6, columnName7, columnName8, columnName9, columnName10, columnName11, columnName12,
                columnName13, columnName14, columnName15, columnName16, columnName17, columnName18
            };


            var tblname = TableConstructor.Name;
            var indexName = tblname + "_" +
                            String.Join("_", args.Where(x => x != "").Select(x => SingleColumn(TableConstructor, x).Name).ToArray());

            // The index is looked up by its generated name, for example table "t18" with columns
            // f1 and f2 gives "t18_f1_f2", so the columns must be given in the index's column
            // order.
            foreach (var index in TableConstructor.Indexes.Where(x => x.Value.Name == indexName))
            {
                if (!CheckIndexExist(tblname, index.Value.Name))
                {
                    throw new Exception("could not find Index in database");
                }
                TableInstanceExtension.CurrentIndex = index.Key;
                return;
            }

            throw new Exception("could not find Index for selected columns");
        }

        private object GetRawValue(string columnVirtualName)
        {
            if (CurrentRow == null)
            {
                throw new Exception("selected row is null for GETVALUE with columnName:" +
                    columnVirtualName + " in function:GetRawValue");
            }

            return CurrentRow[SingleColumn(TableConstructor, columnVirtualName), INTERNAL_VALUE];
        }

        internal object GetRawDbValue(string columnVirtualName)
        {
            if (CurrentRow == null)
            {
                throw new Exception("selected row is null for GETVALUE with columnName:" +
                    columnVirtualName + " in function:GetRawValue");
            }

            return CurrentRow[SingleColumn(TableConstructor, columnVirtualName), DBVALUE];
        }

        /// <summary>
        /// Gets the value of a specific column in the current row of the table.
        /// </summary>
        /// <param name="columnVirtualName">The virtual name of the column.</param>
        /// <returns>The value of the specified column.</returns>
        /// <exception cref="Exception">Thrown when the selected row is null.</exception>
        public object GetValue(string columnVirtualName)
        {
            if (CurrentRow == null)
            {
                throw new Exception("selected row is null for GETVALUE with columnName:"
                + columnVirtualName + " in function:GETVALUE");
            }
            var col = SingleColumn(TableConstructor, columnVirtualName);

            if (col.VirtualColumnType == (int)OptionDateTimeType.Blob)
            {
                var blob = CurrentRow[col, INTERNAL_VALUE];
                // Blobs can be left empty by the select. The first read fills the snapshot too, so
                // XGetValue can use it afterwards.
                if (XCurrentRow != null && XCurrentRow.CheckBlobValueIsEmptyFilledFromSelect(col))
                {
                    XCurrentRow[col, DBVALUE] = blob;
                }
                return blob;
            }
            return DateTimeHelper.ConvertDateTimeToLocal(CurrentRow[col, INTERNAL_VALUE], col.VirtualColumnType);
        }

        public long RowId()
        {
            if (CurrentRow == null)
                return long.MinValue; //Actually an invalid rowid since rowid is maximum 64-bit integer long.MaxValue = 9223372036854775807, but minimum long.MinValue = -9223372036854775808

            if (!CurrentRow.HastRowId)
                return -1;

            return (long)CurrentRow[CreateTempRequestColumnFromString("rowid"), DBVALUE];
        }

        public Object GetOptionMultiLanguage(string columnVirtualName)
        {
            return GetNavOptionMlCaption(columnVirtualName, CurrentRow[SingleColumn(TableConstructor, columnVirtualName), INTERNAL_VALUE]);
        }
        /// <summary>
        /// Returns the length of the specified string column.
        /// </summary>
        /// <param name="columnVirtualName">The virtual name of the column.</param>
        /// <returns>The length of the specified string column.</returns>
        /// <exception cref="Exception">Thrown when the column does not have a field length type.</exception>
        public int GetColumnLength(string columnVirtualName)
        {
            if (GetRealColumnType(columnVirtualName) == typeof(String) && GetVirtualColumnType(columnVirtualName) != (int)OptionDateTimeType.Blob)
                return SingleColumn(TableConstructor, columnVirtualName).MaxStringLength;
            throw new Exception("column:" + columnVirtualName + " has no field length type");
        }
        /// <summary>
        /// Returns whether the column's input should be with capital letters or not.
        /// </summary>
        /// <param name="columnVirtualName">The virtual name of the column.</param>
        /// <returns>bool. true if the column's input should be with capital letters, false otherwise.</returns>
        /// <exception cref="Exception">Thrown when the column does not have a field for input with capital letters.</exception>
        public bool GetColumnInputWithCapitalLetters(string columnVirtualName)
        {
            if (GetRealColumnType(columnVirtualName) == typeof(String) && GetVirtualColumnType(columnVirtualName) != (int)OptionDateTimeType.Blob)
                return SingleColumn(TableConstructor, columnVirtualName).InputWithCapitalLetter;
            throw new Exception("column:" + columnVirtualName + " has no field -input With Capital Letter-");
        }

        /// <summary>
        /// Checks if the specified column is an element of the current filter.
        /// </summary>
        /// <param name="columnVirtualName">The virtual name of the column.</param>
        /// <returns>True if the column is an element of the current filter, false otherwise.</returns>
        public bool ColumnIsElementOfCurrentFilter(string columnVirtualName)
        {
            if (string.IsNullOrEmpty(columnVirtualName))
            {
                throw new Exception("column name cannot be empty");
            }
            if (RowFilterMultiDimensions != null)
            {
                if (RowFilterMultiDimensions.Length != 0)
                {
                    var res = RowFilterMultiDimensions
                        .Where(rowFilterSingleDimension => rowFilterSingleDimension != null)
                        .Where(rowFilterSingleDimension => rowFilterSingleDimension.Count > 0)
                        .SelectMany(rowFilterSingleDimension => rowFilterSingleDimension, (rowFilterSingleDimension, singleFilter) => new { singleFilter })
                        .Any(singleFilter => singleFilter.singleFilter.Value.Any(x => x.columnVirtualName == columnVirtualName));
                    return res;
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// Determines whether the specified technical column name is an element of the current filter.
        /// </summary>
        /// <param name="technicalColumnName">The technical column name to check.</param>
        /// <returns>True if the technical column name is an element of the current filter; otherwise, false.</returns>
        private bool TechnicalColumnIsElementOfCurrentFilter(string technicalColumnName)
        {
            if (string.IsNullOrEmpty(technicalColumnName))
            {
                throw new Exception("column name cannot be empty");
            }
            if (RowFilterMultiDimensions != null)
            {
                if (RowFilterMultiDimensions.Length != 0)
                {
                    var res = RowFilterMultiDimensions
                        .Where(rowFilterSingleDimension => rowFilterSingleDimension != null)
                        .Where(rowFilterSingleDimension => rowFilterSingleDimension.Count > 0)
                        .SelectMany(rowFilterSingleDimension => rowFilterSingleDimension, (rowFilterSingleDimension, singleFilter) => new { singleFilter })
                        .Any(singleFilter => singleFilter.singleFilter.Value.Any(x => x.columnRealName == technicalColumnName));
                    return res;
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// Gets the integer value of a specified column in the current row of the table.
        /// </summary>
        /// <param name="columnVirtualName">The virtual name of the column.</param>
        /// <returns>The integer value of the specified column.</returns>
        public int GetValueInt(string columnVirtualName)
        {
            return (int)GetValue(columnVirtualName);
        }

        /// <summary>
        /// Retrieves the string value of the specified column.
        /// </summary>
        /// <param name="columnVirtualName">The virtual name of the column.</param>
        /// <returns>The string value of the specified column.</returns>
        public string GetValueString(string columnVirtualName)
        {
            var value = GetValue(columnVirtualName);
            if (value is byte[])
                return System.Text.Encoding.UTF8.GetString((byte[])value);
            return (string)value;
        }

        /// <summary>
        /// Retrieves the value of a specified column in the current row and returns it as a DateTime object.
        /// </summary>
        /// <param name="columnVirtualName">The virtual name of the column.</param>
        /// <returns>The value of the specified column as a DateTime object.</returns>
        public DateTime GetValueDateTime(string columnVirtualName)
        {
            return (DateTime)GetValue(columnVirtualName);
        }

        /// <summary>
        /// Retrieves the double value of a specified column in the current row.
        /// </summary>
        /// <param name="columnVirtualName">The virtual name of the column.</param>
        /// <returns>The double value of the specified column.</returns>
        public double GetValueDouble(string columnVirtualName)
        {
            return (double)GetValue(columnVirtualName);
        }

        /// <summary>
        /// Retrieves the time span value of a specified column in the current row.
        /// </summary>
        /// <param name="columnVirtualName">The virtual name of the column.</param>
        /// <returns>The time span value of the specified column.</returns>
        public TimeSpan GetValueTimeSpan(string columnVirtualName)
        {
            return (TimeSpan)GetValue(columnVirtualName);
        }
        /// <summary>
        /// Retrieves the value of the specified column from the current Xrow.
        /// </summary>
        /// <param name="columnVirtualName">The virtual name of the column.</param>
        /// <returns>The value of the specified column from the current Xrow.</returns>
        /// <exception cref="Exception">Thrown when the column value is null or undefined.</exception>
        private object XGetValue(string columnVirtualName)
        {
            if (XCurrentRow == null)
            {
                throw new Exception("could not find the selected row with columnName:"
                + columnVirtualName + " in function: xGETVALUE");
            }
            var col = SingleColumn(TableConstructor, columnVirtualName);
            if (col.VirtualColumnType == (int)OptionDateTimeType.Blob)
            {
                if (XCurrentRow.CheckBlobValueIsEmptyFilledFromSelect(col))
                {
                    // The snapshot blob is only filled after the field was read on the current
                    // record through GetValue.
                    throw new Exception("The xRec BLOB value cannot be used yet. Please use this field in the current Record first.");
                }
                return XCurrentRow[col, INTERNAL_VALUE];
            }
            return DateTimeHelper.ConvertDateTimeToLocal(XCurrentRow[col, INTERNAL_VALUE], col.VirtualColumnType);
        }

        /// <summary>
        /// Retrieves the integer value of a specified column from the XRow. 
        /// </summary>
        /// <param name="columnVirtualName">The virtual name of the column.</param>
        /// <returns>The integer value of the specified column.</returns>
        public int XGetValueInt(string columnVirtualName)
        {
            return (int)XGetValue(columnVirtualName);
        }

        /// <summary>
        /// Gets the string value of a column in the XRow.
        /// </summary>
        /// <param name="columnVirtualName">The virtual name of the column.</param>
        /// <returns>The string value of the specified column.</returns>
        public string XGetValueString(string columnVirtualName)
        {
            return (string)XGetValue(columnVirtualName);
        }

        /// <summary>
        /// Retrieves the value of a specified column from an Xrow and returns it as a DateTime.
        /// </summary>
        /// <param name="columnVirtualName">The virtual name of the column.</param>
        /// <returns>The value of the specified column as a DateTime.</returns>
        public DateTime XGetValueDateTime(string columnVirtualName)
        {
            return (DateTime)XGetValue(columnVirtualName);
        }

        /// <summary>
        /// Retrieves the value of the specified column from the XRow and returns it as a Double.
        /// </summary>
        /// <param name="columnVirtualName">The virtual name of the column.</param>
        /// <returns>The value of the specified column as a Double.</returns>
        public double XGetValueDouble(string columnVirtualName)
        {
            return (double)XGetValue(columnVirtualName);
        }

        /// <summary>
        /// Retrieves the value of the specified column from the XRow and returns it as a TimeSpan.
        /// </summary>
        /// <param name="columnVirtualName">The virtual name of the column.</param>
        /// <returns>The value of the specified column as a TimeSpan.</returns>
        public TimeSpan XGetValueTimeSpan(string columnVirtualName)
        {
            return (TimeSpan)XGetValue(columnVirtualName);
        }

        /// <summary>
        ///     Sets the best index for the current filter
        /// </summary>
        public void SetAutoBestIndexForCurrentFilter()
        {
            var filter = RowFilter;
            if (filter == null)
                return;
            if (!filter.Any())
                return;

            var columns = RowFilter.Select(x => x.Key).ToArray();
            var res = GetBestIndexName(columns);
            if (!String.IsNullOrEmpty(res))
            {
                TableInstanceExtension.CurrentIndex = TableConstructor.Indexes.Where(x => x.Value.Name == res).Select(x => x.Key)
                    .FirstOrDefault();
            }
        }

        /// <summary>
        /// Sets the sort order of the table by a single column name.
        /// </summary>
        /// <param name="columnVirtualName">The virtual name of the column.</param>
        public void SetSortBySingleColumnName(string columnVirtualName)
        {
            if (String.IsNullOrEmpty(columnVirtualName))
            {
                throw new Exception("column Name cannot be empty");
            }
            var realColName = this.GetRealSQLiteColumnName(TableConstructor, columnVirtualName);
            
            var bestInd = "";
            if (String.IsNullOrEmpty(bestInd))
            {
                // bestInd is always empty here, so sorting always goes through the explicit sort
                // column with no index (-999).
                TableInstanceExtension.CurrentIndex = -999;
                TableInstanceExtension.ExplicitSortColumn = realColName;
            }
            else
            {
                TableInstanceExtension.CurrentIndex = TableConstructor.Indexes.Where(x => x.Value.Name == bestInd).Select(x => x.Key).FirstOrDefault();
            }
        }
        /// <summary>
        /// Checks if the specified technical column name is part of the sort order or filter.
        /// </summary>
        /// <param name="technicalColumnName">The technical column name to check.</param>
        /// <returns>True if the technical column name is part of the sort order or filter; otherwise, false.</returns>
        public bool TechnicalColumnNameIsPartOfSortOrFilter(string technicalColumnName)
        {
            if (String.IsNullOrEmpty(technicalColumnName))
            {
                throw new Exception("technicalColumnName cannot be empty");
            }
            return ColumnIsElementOfCurrentSort(technicalColumnName, TableConstructor, TableInstanceExtension)
                || TechnicalColumnIsElementOfCurrentFilter(technicalColumnName);
        }
        /// <summary>
        /// Checks if the specified technical column name belongs to a primary key column of the table.
        /// </summary>
        /// <param name="technicalColumnName">The technical column name to be checked.</param>
        /// <returns>True if a primary key column has the given technical column name, otherwise false.</returns>
        public bool TechnicalColumnNameIsNotPkColumn(string technicalColumnName)
        {
            return GetPkColumns().Any(x => x.Name == technicalColumnName);
        }
        /// <summary>
        /// Retrieves the name of the best index for the specified columns in the current TableConstructor.
        /// </summary>
        /// <param name="columns">An array of column names.</param>
        /// <returns>The name of the best index for the specified columns.</returns>
        private string GetBestIndexName(string[] columns)
        {
            // Index names containing any filtered column are ranked by ContainsAnyWithPriority;
            // ties keep alphabetical order.
            return (TableConstructor.Indexes
                .Where(x => x.Value.Name.ContainsAny(columns))
                .Select(x => x.Value.Name)
                .OrderBy(x => x)
                .ToDictionary(x => x, p => p.ContainsAnyWithPriority(columns))
                .OrderByDescending(mH => mH.Value)
                ).FirstOrDefault().Key;
        }
        /// <summary>
        /// Tries to convert the value of a column to its appropriate data type in the Table.
        /// </summary>
        /// <param name="columnName">The name of the column.</param>
        /// <param name="val">The value to be converted.</param>
        /// <returns>The converted value.</returns>
        internal object TryToConvertValue(string columnName, object val)
        {
            return TableHelperCls.TryToConvertValue(this.SingleColumn(TableConstructor, columnName).VirtualColumnType, val);
        }

        private void CreateXClone()
        {
                XCurrentRow = new DataRow(TableConstructor.DatabaseTarget, TableConstructor.Name, CurrentRow);
        }

        private object[] CreateWhere()
        {
            // The WHERE clause is cached until a filter change sets CurrentFilter to null.
            // OverwriteWhere sets this same cache directly.
            if (CurrentFilter != null)
                return CurrentFilter;

            string sb = "";
            List<object> args = new List<object>();
            foreach (KeyValuePair<string, List<filterObject>> singleFilter in
                RowFilterMultiDimensions
                    .Where(rowFilterSingleDimension => rowFilterSingleDimension != null)
                    .Where(rowFilterSingleDimension => rowFilterSingleDimension.Count > 0)
                    .SelectMany(rowFilterSingleDimension => rowFilterSingleDimension, (rowFilterSingleDimension, singleFilter) => singleFilter))
            {
                if (!singleFilter.Value.Any(x => x.includeCompleteStatement))
                {
                    // A two-part SetRange entry becomes "(col >= ? AND col <= ?)"; a single entry
                    // becomes "col = ?".
                    if (singleFilter.Value.Count == 2)
                    {
                        sb += (String.IsNullOrEmpty(sb) ? "" : " AND ")
                              + "(" + String.Join(" AND ", singleFilter.Value.Select(x => "\"" + singleFilter.Key + "\"" + x.SQLiteOperator + " ?").ToArray()) + ")";
                    }
                    else
                    {
                        sb += (String.IsNullOrEmpty(sb) ? "" : " AND ")
                              + String.Join("", singleFilter.Value.Select(x => "\"" + singleFilter.Key + "\"" + x.SQLiteOperator + " ?").ToArray());
                    }

                    args.AddRange(singleFilter.Value.Select(x => x.Value).ToArray());
                }
                else
                {
                    // For SetFilter entries the operator field holds the whole parsed SQL
                    // expression, and its argument list is appended in order.
                    sb += (String.IsNullOrEmpty(sb) ? "" : " AND ") + "(" + singleFilter.Value.Select(x => x.SQLiteOperator).FirstOrDefault() + ")";
                    
                    //filterObject can't have two values with complete statement, so only the first value contains also the arguments
                    var values = (List<object>)singleFilter.Value.Select(x => x.Value).FirstOrDefault();
                    if (values != null)
                        args.AddRange(values);
                }
            }

            if (String.IsNullOrEmpty(sb))
                return new object[0];

            // The result is {"where ...", args}. Callers check Length == 2 to tell a filtered
            // query from an unfiltered one.
            CurrentFilter = new object[] { "where " + sb, args };
            return new object[] { "where " + sb, args };
        }

        /// <summary>
        /// Used from inside other Classes too (f.E. =>Bilanz) to make changes on the WHERE-Statement. Changes should only be temporarily and must be resetted after use!
        /// </summary>
        /// <param name="where"></param>
        /// <param name="args"></param>
        public void OverwriteWhere(string where, List<object> args)
        {
            this.CurrentFilter = new object[] { where, args };
        }
        
        /// <summary>
        /// Resets the current row and the current rows in the table.
        /// </summary>
        private void ResetCurrentRow()
        {
            CurrentRows = null;
            CurrentRow = null;
        }
        /// <summary>
        /// Gets the real column type of a specified column in the TableConstructor.
        /// </summary>
        /// <param name="columnVirtualName">The virtual name of the column.</param>
        /// <returns>The real column type.</returns>
        public Type GetRealColumnType(string columnVirtualName)
        {
            return SingleColumn(TableConstructor, columnVirtualName).ColumnType;
        }
        /// <summary>
        /// Retrieves the virtual column type of a specified column name.
        /// </summary>
        /// <param name="columnVirtualName">The virtual name of the column.</param>
        /// <returns>The virtual column type as an integer.</returns>
        public int GetVirtualColumnType(string columnVirtualName)
        {
            return SingleColumn(TableConstructor, columnVirtualName).VirtualColumnType;
        }
        /// <summary>
        /// Retrieves the real column name of a specified column in the TableConstructor.
        /// </summary>
        /// <param name="columnVirtualName">The virtual name of the column.</param>
        /// <returns>The real column name.</returns>
        public string GetRealColumnName(string columnVirtualName)
        {
            return SingleColumn(TableConstructor, columnVirtualName).Name;
        }
        /// <summary>
        /// Gets the virtual column name by column name.
        /// </summary>
        /// <param name="columnName">The column name.</param>
        /// <returns>The virtual column name.</returns>
        public string GetVirtualColumnNameByColumnName(string columnName)
        {
            return SingleColumnPerRealColumnName(TableConstructor, columnName).VirtualColumnName;
        }

        /// <summary>
        /// Gets the real table number of the current table.
        /// </summary>
        /// <returns>The real table number, or -1 if the table number could not be parsed.</returns>
        public int GetRealTableNo()
        {
            // Table numbers come from names like "t18" with the letters t removed; -1 means the
            // name is not numeric.
            if (int.TryParse(TableConstructor.OrgName.Replace("t", ""), out var realTblNo))
            {
                return realTblNo;
            }
            return -1;
        }

        /// <summary>
        /// Gets the virtual table name.
        /// </summary>
        /// <returns>The virtual table name.</returns>
        public string GetVirtualTableName()
        {
            return TableConstructor.VirtualTableName;
        }
        /// <summary>
        /// Retrieves the virtual column name for a given column virtual name.
        /// </summary>
        /// <param name="columnVirtualName">The virtual name of the column.</param>
        /// <returns>The virtual column name.</returns>
        public string GetVirtualColumnName(string columnVirtualName)
        {
            return SingleColumn(TableConstructor, columnVirtualName).VirtualColumnName;
        }
        /// <summary>
        /// Gets the virtual table multi language caption for the current table constructor.
        /// </summary>
        /// <returns>The virtual table multi language caption.</returns>
        public string GetVirtualTableMl()
        {
            // If there is no caption in the session language, the US caption is used; null is
            // returned if neither exists.
            if (!TableConstructor.CaptionMl.Any(x => x.langID == Session.GetInstance().langID))
            {
                return TableConstructor.CaptionMl.Where(x => x.langID == (int)WebLanguage.US).Select(x => x.caption).FirstOrDefault();
            }
            return TableConstructor.CaptionMl.Where(x => x.langID == Session.GetInstance().langID).Select(x => x.caption).FirstOrDefault();
        }
        /// <summary>
        /// Gets the virtual column multi-language caption for a specified column.
        /// </summary>
        /// <param name="columnVirtualName">The virtual name of the column.</param>
        /// <returns>The virtual column multi-language caption.</returns>
        public string GetVirtualColumnMl(string columnVirtualName)
        {
            var column = SingleColumn(TableConstructor, columnVirtualName);
            if (!column.CaptionMl.Any(x => x.langID == Session.GetInstance().langID))
            {
                return column.CaptionMl.Where(x => x.langID == (int)WebLanguage.US).Select(x => x.caption).FirstOrDefault();
            }
            return column.CaptionMl.Where(x => x.langID == Session.GetInstance().langID).Select(x => x.caption).FirstOrDefault();
        }

        /// <summary>
        /// Checks if the specified column is an option type.
        /// </summary>
        /// <param name="columnVirtualName">The virtual name of the column.</param>
        /// <returns>True if the column is an option type; otherwise, false.</returns>
        public bool ColumnIsOptionType(string columnVirtualName)
        {
            return SingleColumn(TableConstructor, columnVirtualName).VirtualColumnType == (int)OptionDateTimeType.Option;
        }
        /// <summary>
        /// Checks if a column exists in the table.
        /// </summary>
        /// <param name="columnVirtualName">The virtual name of the column.</param>
        /// <returns>True if the column exists, false otherwise.</returns>
        public bool CheckColumnExist(string columnVirtualName)
        {
            return TableConstructor.Columns.Any(x => x.VirtualColumnName == columnVirtualName);
        }
        /// <summary>
        /// Gets the option multi-language caption mapping based on a column virtual name.
        /// </summary>
        /// <param name="columnVirtualName">The virtual name of the column.</param>
        /// <returns>The option multi-language caption mapping.</returns>
        public Dictionary<int, string> GetOptionMlCaptionMapping(string columnVirtualName)
        {
            var column = SingleColumn(TableConstructor, columnVirtualName);
            if (column.VirtualColumnType != (int)OptionDateTimeType.Option)
                return null;
            return
            column.NavOptionMlCaption?
                .FirstOrDefault(x => x.langID == (column.NavOptionMlCaption.Count(xx => xx.langID == Session.GetInstance().langID) > 0 ? Session.GetInstance().langID : (int)WebLanguage.US))?
                .optionMapping
                .ToDictionary(
                    singleOpMl => singleOpMl.intValue,
                    singleOpMl => singleOpMl.caption);
        }

        /// <summary>
        /// Returns a dictionary containing the current filters.
        /// </summary>
        /// <returns>A dictionary containing the current filters.</returns>
        public Dictionary<string, List<filterObject>> GetCurrentFilters()
        {
            var newDict = new Dictionary<string, List<filterObject>>();
            if (this.RowFilter == null)
                return newDict;

            foreach (var item in this.RowFilter)
            {
                // The result is keyed by virtual column name, taken from the first filter entry,
                // while RowFilter itself is keyed by the real name.
                newDict.Add(item.Value[0].columnVirtualName, item.Value);
            }
            return newDict;
        }

        /// <summary>
        /// Retrieves the current primary key columns.
        /// </summary>
        /// <returns>A list of primary key columns.</returns>
        public List<pkColumnObject> GetCurrentPkColumns()
        {
            //don't translate option values to ml string in pkColumnObject value property. Since this is use to fill pk values for a new record (Method SetInitialPkValues) we also need the intValue
            return GetPkColumns().Select(x => new pkColumnObject { columnVirtualName = x.VirtualColumnName, Value = GetValue(x.VirtualColumnName), rawValue = GetRawValue(x.VirtualColumnName) }).ToList();
        }

        internal List<pkColumnObject> GetCurrentPkColumnsWithValueAndRealColNameAndWithOptionTranslation()
        {
            return GetPkColumns().Select(x => new pkColumnObject { columnVirtualName = x.VirtualColumnName, Value = GetNavOptionMlCaption(x.VirtualColumnName, GetValue(x.VirtualColumnName)), rawValue = GetRawValue(x.VirtualColumnName) }).ToList();
        }
        public List<pkColRealNameObject> GetCurrentPkColumnsWithValueAndRealColName()
        {
            return GetPkColumns().Select(x => new pkColRealNameObject { columnName = x.Name, Value = PackageManager.FormatValue(GetValue(x.VirtualColumnName), x), rawValue = PackageManager.FormatValue(GetRawValue(x.VirtualColumnName)) }).ToList();
        }
        /// <summary>
        /// Retrieves the current primary key column IDs.
        /// </summary>
        /// <returns>A list of primary key column IDs.</returns>
        public List<string> GetCurrentPkColumnIds()
        {
            return GetPkColumns().Select(x => x.Name).ToList();
        }

        /// <summary>
        /// Checks if the table has a "pkt" column.
        /// </summary>
        /// <returns>True if the table has a "pkt" column, otherwise false.</returns>
        public bool TableHasPktColumn()
        {
            return TableConstructor.Columns.Any(x => x.Name == "pkt");
        }

        /// <summary>
        /// Gets the value of the "pkt" column for the current row.
        /// </summary>
        /// <returns>The value of the "pkt" column.</returns>
        public int GetPktColumnValue()
        {
            if (TableConstructor.Columns.Any(x => x.Name == "pkt"))
            {
                var pkt = TableConstructor.Columns.FirstOrDefault(x => x.Name == "pkt");
                if (pkt != null)
                    return GetValueInt(pkt.VirtualColumnName);
            }
            return 0;
        }

        /// <summary>
        /// Retrieves the TableInternalId.
        /// This method is used to get the internal ID of the BaseTable.
        /// </summary>
        /// <returns>TableInternalId.</returns>
        internal int getTblID()
        {
            return this.TableInternalId;
        }

        internal int getCurrentInternalTableId()
        {
            return this.GetTableId();
        }

        /// <summary>
        /// Retrieves the SQLite version.
        /// </summary>
        /// <returns>The SQLite version.</returns>
        public String getSQLiteVersion()
        {
            return this.GetSQLiteVersion();
        }

        /// <summary>
        /// Retrieves the table constructor object.
        /// </summary>
        /// <returns>The table constructor object.</returns>
        public TableMapping GetTableConstructor()
        {
            return this.TableConstructor;
        }

        /// <summary>
        /// Gets the columns of the table.
        /// </summary>
        /// <returns>An array of columns.</returns>
        public TableMapping.Column[] GetColumns()
        {
            return TableConstructor.Columns.ToArray();
        }
        
        /// <summary>
        /// Retrieves the names of the columns in the table.
        /// </summary>
        /// <returns>An array of column names.</returns>
        public string[] getColumnNames()
        {
            return TableConstructor.Columns.Select(x => x.Name).ToArray();
        }

        /// <summary>
        /// Retrieves the primary key columns of the current table constructor.
        /// </summary>
        /// <returns>An array of primary key columns.</returns>
        public TableMapping.Column[] GetPkColumns()
        {
            return TableConstructor.PKs;
        }
        
        /// <summary>
        /// Sets the current filter group number.
        /// </summary>
        /// <param name="newGroupNo">The new group number to set.</param>
        /// <returns>The new group number.</returns>
        public int SetNewFilterGroup(int newGroupNo)
        {
            return this.CurrentFilterGroup = newGroupNo;
        }

        /// <summary>
        /// Gets the current filter group.
        /// </summary>
        /// <returns>The current filter group.</returns>
        public int GetCurrentFilterGroup()
        {
            return this.CurrentFilterGroup;
        }

        public bool CurrentRowIsNotNull
        {
            get { return this.CurrentRow != null; }
        }
        
        /// <summary>
        /// Transfers the fields from a source BaseTable to the current BaseTable.
        /// </summary>
        /// <param name="fromRecord">The source BaseTable.</param>
        /// <param name="initPrimaryKeyFields">Whether to initialize the primary key fields.</param>
        public void TransferFields(BaseTable fromRecord, bool initPrimaryKeyFields = true)
        {
            try
            {
                var baseTableFromRecord = (BaseTable)fromRecord;
                // Timestamp "ts" is only copied between records of the same table number.
                var onSameRecordRt = baseTableFromRecord.GetRealTableNo() == GetRealTableNo();
                if (CurrentRow == null)
                    Init();
                
                foreach (var fromRecordSingleColumn in baseTableFromRecord.TableConstructor.Columns.Where(x => x.VirtualColumnName != "pkt"))
                {
                    var column = TableConstructor.Columns.FirstOrDefault(x => x.Name == fromRecordSingleColumn.Name);
                    if (column == null)
                    {
                        //this is no error ==> column can be a field from another table
                        continue;
                    }
                    if (column.IsPk)
                    {
                        if (!initPrimaryKeyFields)
                            continue;
                    }
                    else if (fromRecordSingleColumn.VirtualColumnName == "ts")
                    {
                        if (!onSameRecordRt || !initPrimaryKeyFields)
                            continue;
                    }
                    TransferValue(fromRecordSingleColumn,column, baseTableFromRecord);
                }
            }
            catch (Exception e)
            {
                throw new Exception("TRANSFERFIELDS error:" + e.Message);
            }
        }
        private void TransferValue(TableMapping.Column fromRecordSingleColumn, TableMapping.Column toColumn, BaseTable fromRecord)
        {
            if (toColumn.ColumnType == typeof(string))
            {
                //optiontype and blob are also from type string in table
                var fieldValue = (string)fromRecord.CurrentRow[fromRecordSingleColumn, INTERNAL_VALUE];
                if (toColumn.MaxStringLength != fromRecordSingleColumn.MaxStringLength)
                {
                    // The string is cut to the target column's max length; the casing rule of the
                    // target is applied after that.
                    fieldValue = fieldValue.Substring(0, fieldValue.Length > toColumn.MaxStringLength ? toColumn.MaxStringLength : fieldValue.Length);
                }
                if (toColumn.InputWithCapitalLetter)
                    fieldValue = fieldValue.ToUpper();
                // Values go through SetValue, so each copied field registers a change and fires a
                // column event.
                SetValue(toColumn.VirtualColumnName, fieldValue);
            }
            else
            {
                SetValue(toColumn.VirtualColumnName, DateTimeHelper.ConvertDateTimeToLocalForTransferFields(fromRecord.CurrentRow[fromRecordSingleColumn, INTERNAL_VALUE], fromRecordSingleColumn.VirtualColumnType));
            }
            SetColumnIsDirty(toColumn.VirtualColumnName);
        }

        /// <summary>
        /// Copies the filters and selections from a source BaseTable to the target BaseTable.
        /// </summary>
        /// <param name="source">The source BaseTable.</param>
        /// <returns>The target BaseTable with copied filters and selections.</returns>
        public BaseTable TableCopy(BaseTable source)
        {
            lock (CurrentOperationLock)
            {
                // The references are shared, not copied, so later changes to the source's filter
                // dictionary or row also affect this table.
                this.RowFilter = source.RowFilter;
                this.TableInstanceExtension.CurrentIndex = source.TableInstanceExtension.CurrentIndex;
                this.TableInstanceExtension.ExplicitSortColumn = source.TableInstanceExtension.ExplicitSortColumn;
                this.CurrentFilterGroup = source.CurrentFilterGroup;
                this.CurrentRow = source.CurrentRow;
                this.CurrentRows = source.CurrentRows;
                this.CurrentRowPointer = source.CurrentRowPointer;
                return this;
            }
        }
        
        /// <summary>
        /// Retrieves the row at the specified position from the database based on the current filter and sorting criteria.
        /// </summary>
        /// <param name="pos">The position of the row to retrieve.</param>
        /// <returns>True if a row was found at the specified position, otherwise false.</returns>
        public bool GetRowPerPosition(int pos)
        {
            lock (CurrentOperationLock)
            {
                var where = CreateWhere();
                var value = where.Length == 2 ? GetAllRowsWithSpecifyWhere(TableConstructor, where, 1, pos, TableInstanceExtension) :
                    GetAllRowsWithoutFilter(TableConstructor, 1, pos, TableInstanceExtension);

                CurrentRow = value.Any() ? value.First().Value : null;
                bool result = CurrentRow != null;
                if (result)
                {
                    SetRowPointerPos(pos);
                }
                else
                {
                    CurrentRowPointer = null;
                }
                return result;
            }
        }
        
        /// <summary>
        /// Retrieves a row from the table based on the given rowId.
        /// </summary>
        /// <param name="rowId">The rowId of the row to retrieve.</param>
        /// <returns>True if the row is found, false otherwise.</returns>
        public bool GetRowPerRowId(long rowId)
        {
            Dictionary<int, DataRow> value = GetRowPerRowId(TableConstructor, rowId);

            CurrentRow = value.Any() ? value.First().Value : null;
            return CurrentRow != null;
        }
        
        /// <summary>
        /// Sets the position of the row pointer in the current row pointer array.
        /// </summary>
        /// <param name="pos">The position of the row pointer to set.</param>
        public void SetRowPointerPos(int pos)
        {

            if (CurrentRowPointer == null)
            {
                CurrentRowPointer = new int[Count()];
            }
            if (CurrentRowPointer != null && CurrentRowPointer.Length < pos + 1)
            {
                CurrentRowPointer = new int[Count()];
            }

            // The array is always recreated, so any previous mark is cleared and only pos is set.
            CurrentRowPointer = new int[CurrentRowPointer.Length];
            try
            {
                // A pos outside the recounted rows throws and is reported as no selectable record.
                CurrentRowPointer[pos] = 1;
            }
            catch (Exception e)
            {
                throw new Exception("No selectable record found on current page table, exception:" + e.Message);
            }
        }

        /// <summary>
        /// Gets the filter set count applied to the Table Instance.
        /// </summary>
        /// <value>The filter set count.</value>
        public long FilterSetCount => this.RowFilterSetCount;

        /// <summary>
        /// Finds the position of a row in the database based on its row ID.
        /// </summary>
        /// <param name="findRowId">The row ID of the row to find.</param>
        /// <returns>The position of the row in the database.</returns>
        public int FindRowPosPerRowId(long findRowId)
        {
            var where = CreateWhere();
            return where.Length != 2 ? this.GetRowIdPosition(findRowId, TableConstructor, null, TableInstanceExtension) :
                this.GetRowIdPosition(findRowId, TableConstructor, where, TableInstanceExtension);
        }
        
        /// <summary>
        /// Loads JSON data from the current database record.
        /// </summary>
        /// <returns>A dictionary containing JSON data.</returns>
        public Dictionary<string, object> LoadJsonDataFromRecord(IEnumerable<WebViewColumn> webViewColumns = null)
        {
            try
            {
                if (CurrentRow != null && webViewColumns != null)
                {
                    var jsonData = webViewColumns.ToDictionary(column => column.Source, column =>
                    {
                        var tableColumn = TableConstructor.Columns.First(x => x.Name == column.OrgName);
                        var data = CurrentRow[tableColumn, INTERNAL_VALUE];
                        if (ColumnIsOptionType(tableColumn.VirtualColumnName))
                        {
                            return GetOptionMlCaptionMapping(tableColumn.VirtualColumnName).FirstOrDefault(o => o.Key == (int)data).Value ?? data;
                        }

                        return data;
                    });

                    // add rowId for the webview record to be modified or deleted on the server side
                    jsonData.Add("rowId", Newtonsoft.Json.JsonConvert.SerializeObject(this.GetCurrentPkColumns().ToDictionary(x => x.columnVirtualName, x => x.rawValue)));
                    return jsonData;
                }
            }
            catch (Exception e)
            {
                Debugger.WriteLine("Table->LoadJsonDataFromRecord, exception:{0}, stack:{1}", e.Message, e.StackTrace);
            }

            return new Dictionary<string, object>();
        }

        /// <summary>
        /// Retrieves the column name of a specific field in the webview.
        /// </summary>
        /// <returns>The column name of the webview field.</returns>
        public IEnumerable<WebViewColumn> LoadJsonColumnNames(IEnumerable<string> selectedColumnIds = null)
        {
            try
            {
                if (CurrentRow != null)
                {
                    var allCurrentAccessibleDataRowColumnKeys = CurrentRow.DataColumns
                    .Where(x => x != "rowid" 
                    && !x.Contains(OnlineFieldColumnExtension)
                    && !x.Contains("pkt")).ToList();

                    if (selectedColumnIds == null)
                    {
                        return allCurrentAccessibleDataRowColumnKeys.Select(tableColumnName => new WebViewColumn
                        {
                            OrgName = tableColumnName,
                            Name = TableConstructor.Columns.First(x => x.Name == tableColumnName).VirtualColumnName,
                            Caption = this.GetVirtualColumnMl(TableConstructor.Columns.First(x => x.Name == tableColumnName).VirtualColumnName),
                            Source = tableColumnName.Replace("f", ""),
                            Type = TableConstructor.Columns.First(x => x.Name == tableColumnName).VirtualColumnType,
                            IsPk = TableConstructor.Columns.First(x => x.Name == tableColumnName).IsPk
                        });
                    }
                    else
                    {

                        // Column ids are matched after removing every "f" from the column name,
                        // for example "f12" gives "12".
                        return selectedColumnIds.Select(selectedColumnId => allCurrentAccessibleDataRowColumnKeys.FirstOrDefault(x => x.Replace("f", "").Equals(selectedColumnId)))
                            .Where(tableColumnName => tableColumnName != null)
                            .Select(tableColumnName => new WebViewColumn
                            {
                                OrgName = tableColumnName,
                                Name = TableConstructor.Columns.First(x => x.Name == tableColumnName).VirtualColumnName,
                                Caption = this.GetVirtualColumnMl(TableConstructor.Columns.First(x => x.Name == tableColumnName).VirtualColumnName),
                                Source = tableColumnName.Replace("f", ""),
                                Type = TableConstructor.Columns.First(x => x.Name == tableColumnName).VirtualColumnType,
                                IsPk = TableConstructor.Columns.First(x => x.Name == tableColumnName).IsPk
                            }).ToList();
                    }


                }
            }
            catch (Exception e)
            {
                Debugger.WriteLine("Table->LoadJsonDataFromRecord, exception:{0}, stack:{1}", e.Message, e.StackTrace);
            }

            return new List<WebViewColumn>();
        }
    }
}
