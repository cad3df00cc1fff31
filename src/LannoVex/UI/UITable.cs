/*
 * Wraps one BaseTable per instance and passes calls through to it, mostly one call per member,
 * under upper-case script-style names and lower-case helpers for UI code. Construction subscribes
 * to four BaseTable events. Three of them are re-raised with this wrapper as sender, and the
 * fourth only marks the wrapper as disposed. Disposal removes all four subscriptions, clears the
 * wrapper's own event lists and drops the BaseTable reference, after which every forwarding member
 * fails with a NullReferenceException. A few members add behavior of their own: row snapshots
 * before value changes, a lock around moving the row pointer, and null guards in COPY and
 * HotfixGetValue.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using LannoVex;
using LannoVex.DAL;
using LannoVex.SQLite;
using MoonSharp.Interpreter;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace LannoVex.UI
{
	public class UITable : IDisposable
	{
		/// <summary>
		/// Column types of GetVirtualColumnType (server data type numbers).
		/// </summary>
		public enum ColumnType
		{
			/// <summary>
			/// Only these two type numbers are named. GetVirtualColumnType returns a plain int, so
			/// callers can get numbers that match neither member.
			/// </summary>
			TextVariable = 3,
			CodeVariable = 12
		}

		#region Init/Dispose

		/// <summary>
		/// Builds the table from its name and calls Init right away, which the id constructor does
		/// not do.
		/// </summary>
		public UITable(string tableName)
		{
			_table = new BaseTable(tableName);
			_table.Init();
			_table.ColumnContentChanged += HandleColumnContentChanged;
			_table.TableContentChanged += HandleTableContentChanged;
			_table.SnapShotRestored += HandleSnapShotRestored;
			// Each subscription made here has a matching removal in Dispose, so any handler added
			// in either constructor must also be removed there.
			_table.IsDisposed += Table_IsDisposed;
		}

		public UITable(int tableId)
		{
			_table = new BaseTable(tableId);
			_table.ColumnContentChanged += HandleColumnContentChanged;
			_table.TableContentChanged += HandleTableContentChanged;
			_table.SnapShotRestored += HandleSnapShotRestored;
			_table.IsDisposed += Table_IsDisposed;
		}

		public static bool CheckTableExists(string tableName)
		{
			// Any exception from the lookup is logged and turned into false, so false means either
			// that there is no physical table or that the check itself failed.
			try
			{
				// check whether sqlite physical table exists 
				return TableManagerHelper.CheckTableExist(tableName) != null;
			}
			catch (Exception ex)
			{
				Debugger.WriteLine("UITable->CheckTableExists, exception:" + ex.Message + ", stack:" + ex.StackTrace);
			}

			return false;
		}

		public static bool CheckTableExistInMapping(string tableName)
		{
			// Unlike CheckTableExists, nothing is caught here, so exceptions from the mapping
			// lookup reach the caller.
			return TableManagerHelper.CheckTableExistInMapping(tableName);
		}

		/// <summary>
		/// Set both by Dispose and by Table_IsDisposed when the BaseTable reports its own disposal.
		/// Only _disposed guards Dispose, so IsDisposed can be true while the event subscriptions
		/// are still in place.
		/// </summary>
		public bool IsDisposed;
		private bool _disposed;

		public void Dispose()
		{
			Dispose(true);
			// SuppressFinalize keeps the finalizer from running Dispose(false) again after a full
			// disposal.
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Repeated calls return at once. With disposing false, the finalizer path, the handlers
		/// are still removed but the BaseTable itself is not disposed. With true it is disposed as
		/// well.
		/// </summary>
		public void Dispose(bool disposing)
		{
			if (_disposed)
				return;
			if (_table != null)
			{
				_table.ColumnContentChanged -= HandleColumnContentChanged;
				_table.TableContentChanged -= HandleTableContentChanged;
				_table.SnapShotRestored -= HandleSnapShotRestored;
				// Clearing the wrapper's own events means listeners registered on this UITable get
				// no further calls and are no longer referenced by it.
				ColumnContentChanged = null;
				TableContentChanged = null;
				SnapShotRestored = null;
				_table.IsDisposed -= Table_IsDisposed;
				if (disposing)
					_table.Dispose(true);
			}

			// Set even when _table was already null, so any member called after this sees no table
			// and throws a NullReferenceException.
			_table = null;
			IsDisposed = _disposed = true;
		}

		~UITable()
		{
			Dispose(false);
		}

		/// <summary>
		/// This is the only object that is allowed and checked to exist beyond page closing. It is also used for then to decide if a table in memory is still needed or can be destroyed.
		/// </summary>
		private BaseTable _table;

		/// <summary>
		/// Runs when the BaseTable signals its disposal. It logs for tables outside the fixed name
		/// list in IsAcfTable, then flags this wrapper as disposed without unhooking anything.
		/// Dispose still does the unhooking later, since _disposed stays false.
		/// </summary>
		private void Table_IsDisposed(object sender, EventArgs e)
		{
			if (_table != null && !IsAcfTable())
				Debugger.WriteLine("disposed:{0}:{1}, table layer has no active base layer memory instance", _table.TableName, _table.TableInternalId);
			IsDisposed = true;
		}

		private bool IsAcfTable()
		{
			// A null _table gives a null name, which matches no case and yields false. Names must
			// match exactly, including case.
			switch (_table?.TableName)
			{
				case "ACF Menu":
				case "ACF Brararia Page":
				case "ACF Brararia Page Element Tab":
				case "ACF Brararia Page Element Menu":
				case "ACF Brararia Page Element Field":
				case "ACF Brararia Page Element":
				case "ACF Brararia Script Library":
				case "ACF Action Code":
				case "ACF Relation Code":
				case "ACF Multilanguage":
				case "ACF Text Constant":
					return true;
			}

			return false;
		}

		/// <summary>
		/// Raises the SnapShotRestored event.
		/// </summary>
		public event EventHandler<EventArgs> SnapShotRestored;

		/// <summary>
		/// These three handlers re-raise the BaseTable event with this UITable as sender, so
		/// listeners never see the BaseTable instance. The event args are passed on unchanged.
		/// </summary>
		private void HandleSnapShotRestored(object sender, EventArgs e)
		{
			SnapShotRestored?.Invoke(this, e);
		}

		/// <summary>
		/// Raises the TableContentChanged event.
		/// </summary>
		public event EventHandler<ContentChangedEventArgs> TableContentChanged;

		private void HandleTableContentChanged(object sender, ContentChangedEventArgs e)
		{
			TableContentChanged?.Invoke(this, e);
		}

		/// <summary>
		/// Raises the ColumnContentChanged event.
		/// </summary>
		public event EventHandler<ContentChangedEventArgs> ColumnContentChanged;

		private void HandleColumnContentChanged(object sender, ContentChangedEventArgs e)
		{
			ColumnContentChanged?.Invoke(this, e);
		}

		#endregion

		#region System

		public int GetTableId()
		{
			return _table.GetTableId();
		}

		public string GetTableName()
		{
			return _table.TableName;
		}

		public string GetVirtualTableName()
		{
			return _table.GetVirtualTableName();
		}

		public int GetRealTableNo()
		{
			return _table.GetRealTableNo();
		}

		public Dictionary<string, List<filterObject>> getCurrentFilters()
		{
			return _table.GetCurrentFilters();
		}

		public List<pkColumnObject> GetCurrentPkColumnsWithValueAndRealColNameAndWithOptionTranslation()
		{
			return _table.GetCurrentPkColumnsWithValueAndRealColNameAndWithOptionTranslation();
		}

		public bool TechnicalColumnNameIsNotPkColumn(string technicalColumnName)
		{
			return _table.TechnicalColumnNameIsNotPkColumn(technicalColumnName);
		}

		public List<pkColumnObject> GetCurrentPkColumns()
		{
			return _table.GetCurrentPkColumns();
		}

		#endregion
		#region SQLTable

		/// <summary>
		/// Reaches the same BaseTable methods as getCurrentFilterGroup and setNewFilterGroup
		/// further down. Only the naming differs.
		/// </summary>
		public int FILTERGROUP()
		{
			return _table.GetCurrentFilterGroup();
		}

		public int FILTERGROUP(int newGroupNo)
		{
			return _table.SetNewFilterGroup(newGroupNo);
		}

		public void SETFILTER(string columnName, string filter = "", object value0 = null, object value1 = null, object value2 = null, object value3 = null, object value4 = null, object value5 = null, object value6 = null, object value7 = null, object value8 = null)
		{
			// All nine values are passed on by position, with unused ones as null. How filter text
			// and values combine is decided by BaseTable.
			_table.SetFilter(columnName, filter, value0, value1, value2, value3, value4, value5, value6, value7, value8);
		}

		public void SETRANGE(string columnName, object value0 = null, object value1 = null)
		{
			_table.SetRange(columnName, value0, value1);
		}

		public System.Type GetRealColumnType(string columnName)
		{
			return _table.GetRealColumnType(columnName);
		}

		public string GetRealColumnName(string columnName)
		{
			return _table.GetRealColumnName(columnName);
		}


		public String GETCOLUMNCAPTION(string columnName)
		{
			return _table.GetVirtualColumnMl(columnName);
		}

		public String GETCOLUMNNAME(string columnName)
		{
			return _table.GetVirtualColumnName(columnName);
		}

		public String GETTABLECAPTION()
		{
			return _table.GetVirtualTableMl();
		}

		/// <summary>
		/// Same value as GetTableName, read straight from BaseTable.TableName.
		/// </summary>
		public String GETTABLENAME()
		{
			return _table.TableName;
		}

		public int GetVirtualColumnType(string columnName)
		{
			return _table.GetVirtualColumnType(columnName);
		}

		public int COUNT()
		{
			return _table.Count();
		}

		public void TRANSFERFIELDS(UITable fromRecord, bool initPrimaryKeyFields = true)
		{
			// Reads the source wrapper's private table directly. A null fromRecord, or a disposed
			// one whose _table is null, therefore ends in a NullReferenceException, unlike COPY,
			// which returns early on null.
			_table.TransferFields(fromRecord._table, initPrimaryKeyFields);
		}

		public bool ISEMPTY()
		{
			return _table.IsEmpty();
		}

		public void RESET()
		{
			_table.Reset();
		}

		public void INIT()
		{
			_table.Init();
		}

		public Boolean INSERT(bool runTrigger = true, bool scriptHandleException = false)
		{
			return _table.Insert(runTrigger, scriptHandleException);
		}

		public Boolean DELETE(bool runTrigger = true, bool scriptHandleException = false)
		{
			return _table.Delete(runTrigger, scriptHandleException);
		}

		public Boolean DELETEALL(bool runTrigger = true, bool scriptHandleException = false)
		{
			return _table.DeleteAll(runTrigger, scriptHandleException);
		}

		/// <summary>
		/// modify whole record.
		/// </summary>
		public Boolean MODIFY(bool runTrigger = true, bool scriptHandleException = false, bool calledFromScript = true)
		{
			return _table.Modify(runTrigger, scriptHandleException, calledFromScript);
		}

		public Boolean MODIFYALL(string columnName, object newValue, bool runTrigger = true, bool scriptHandleException = false)
		{
			return _table.ModifyAll(columnName, newValue, runTrigger, scriptHandleException);
		}

		public Boolean GET(object value0 = null, object value1 = null,
						   object value2 = null, object value3 = null,
						   object value4 = null, object value5 = null,
						   object value6 = null, object value7 = null,
						   object value8 = null, object value9 = null,
						   object value10 = null, object value11 = null,
						   object value12 = null, object value13 = null,
						   object value14 = null, object value15 = null,
						   object value16 = null, object value17 = null,
						   object value18 = null, object value19 = null)
		{
			// Twenty key values go through in order, with unused ones as null, followed by a fixed
			// false as the last argument.
			return _table.Get(value0, value1, value2, value3, value4, value5, value6, value7, value8, value9, value10, value11, value12, value13, value14, value15, value16, value17, value18, value19, false);
		}

		public Boolean FIND(string which = "")
		{
			return _table.Find(which);
		}

		public Boolean FINDFIRST()
		{
			return _table.FindFirst();
		}

		public bool GetRowPerPosition(int pos)
		{
			return _table.GetRowPerPosition(pos);
		}

		public bool GetRowPerRowId(long rowId)
		{
			return _table.GetRowPerRowId(rowId);
		}

		public void SetRowPointerPos(int rowPos)
		{
			// Only this member takes the BaseTable's operation lock. Other row movers such as
			// NEXT, FINDFIRST or GetRowPerPosition call through without it.
			lock (_table.CurrentOperationLock)
			{
				_table.SetRowPointerPos(rowPos);
			}
		}

		public Boolean FINDLAST()
		{
			return _table.FindLast();
		}

		public int NEXT(int steps = 0)
		{
			return _table.Next(steps);
		}

		public Boolean ASCENDING(bool setAscending = true)
		{
			return _table.Ascending(setAscending);
		}

		public void CreateSortingSnapshot()
		{
			_table.CreateSortingSnapshot();
		}

		public void TryToRestoreSortingSnapshot()
		{
			_table.TryToRestoreSortingSnapshot();
		}

		public void SETCURRENTKEY(string columnName0 = "", string columnName1 = "",
								  string columnName2 = "", string columnName3 = "",
								  string columnName4 = "", string columnName5 = "",
								  string columnName6 = "", string columnName7 = "",
								  string columnName8 = "", string columnName9 = "",
								  string columnName10 = "", string columnName11 = "",
								  string columnName12 = "", string columnName13 = "",
								  string columnName14 = "", string columnName15 = "",
								  string columnName16 = "", string columnName17 = "",
								  string columnName18 = "")
		{
			// Nineteen column names are passed in order, with empty strings as the default for
			// those not given.
			_table.SetCurrentKey(columnName0, columnName1, columnName2, columnName3, columnName4, columnName5, columnName6, columnName7, columnName8, columnName9, columnName10, columnName11, columnName12, columnName13, columnName14, columnName15, columnName16, columnName17, columnName18);
		}

		#endregion

		#region BaseTable

		public void ResetDirtyColumnsAfterProcessed()
		{
			_table.ResetDirtyColumnsAfterProcessed();
		}

		public bool HasDirtyColumns => _table.HasDirtyColumns;

		public Object GETVALUE(string columnName)
		{
			return _table.GetValue(columnName);
		}

		/// <summary>
		/// GETVALUE for the record data of a page: a field whose column the table lacks gives null
		/// instead of failing the whole record.
		/// </summary>
		public Object HotfixGetValue(string columnName)
		{
			return _table.CheckColumnExist(columnName) ? _table.GetValue(columnName) : null;
		}

		public long RowId => _table.RowId();

		public Object GETOPTION_ML_VALUE(string columnName)
		{
			return _table.GetOptionMultiLanguage(columnName);
		}

		public int GetColumnLength(string columnName)
		{
			return _table.GetColumnLength(columnName);
		}

		public bool GetColumnInputWithCapitalLetters(string columnName)
		{
			return _table.GetColumnInputWithCapitalLetters(columnName);
		}

		public int GETVALUE_INT(string columnName)
		{
			return _table.GetValueInt(columnName);
		}

		public String GETVALUE_STRING(string columnName)
		{
			return _table.GetValueString(columnName);
		}

		public DateTime GETVALUE_DATETIME(string columnName)
		{
			return _table.GetValueDateTime(columnName);
		}

		public Double GETVALUE_DOUBLE(string columnName)
		{
			return _table.GetValueDouble(columnName);
		}

		public TimeSpan GETVALUE_TIME(string columnName)
		{
			return _table.GetValueTimeSpan(columnName);
		}

		public void SETVALUE(string columnName, object val)
		{
			// A row snapshot is taken before each write, and RestoreRowSnapshot is the member that
			// returns to it.
			_table.CreateRowSnapshot();
			_table.SetValue(columnName, val);
		}

		public bool CheckColumnVirtualNameIsPkColumn(string columnVirtualName)
		{
			return _table.CheckColumnVirtualNameIsPkColumn(columnVirtualName);
		}

		public bool VALIDATE_MODIFY(string columnName, object val = null, bool suppressModify = false, IReadOnlyDictionary<string, object> runtimeProperties = null)
		{
			try
			{
				_table.CreateRowSnapshot();
				// Runtime properties become CurrentObj entries, one per key, with Typ fixed at 1.
				// A null dictionary passes null rather than an empty list. Example: {"Mode": 2}
				// becomes one entry with Name "Mode", Value 2 and Typ 1.
				return _table.ValidateAndModify(columnName, val, suppressModify, runtimeProperties?.Select(x => new CurrentObj { Name = x.Key, Value = x.Value, Typ = 1 }).ToList());
			}
			catch (Exception ex)
			{
				// On failure the row is reset to the snapshot taken above, and then the same
				// exception is rethrown. A partly applied validation therefore does not stay in
				// the record.
				Debugger.WriteLine("UITable->VALIDATE_MODIFY, exception:" + ex.Message + ", stack:" + ex.StackTrace);
				_table.RestoreRowSnapshot();
				throw;
			}
		}

		internal void VALIDATE(string columnName, object val = null, bool calledByScript = false)
		{
			// Takes a snapshot like VALIDATE_MODIFY but restores nothing on failure, so exceptions
			// leave the row as BaseTable left it. Runtime properties are always null here.
			_table.CreateRowSnapshot();
			_table.Validate(columnName, val, calledByScript, null);
		}

		public void CLEAR(string columnName)
		{
			_table.Clear(columnName);
		}

		public int xGETVALUE_INT(string columnName)
		{
			return _table.XGetValueInt(columnName);
		}

		public String xGETVALUE_STRING(string columnName)
		{
			return _table.XGetValueString(columnName);
		}

		public DateTime xGETVALUE_DATETIME(string columnName)
		{
			return _table.XGetValueDateTime(columnName);
		}

		public Double xGETVALUE_DOUBLE(string columnName)
		{
			return _table.XGetValueDouble(columnName);
		}

		public TimeSpan xGETVALUE_TIME(string columnName)
		{
			return _table.XGetValueTimeSpan(columnName);
		}

		public bool ColumnIsNAVOptionType(string columnName)
		{
			return _table.ColumnIsOptionType(columnName);
		}

		public Dictionary<int, string> GetNAVOptionMLCaptionMapping(string columnName)
		{
			return _table.GetOptionMlCaptionMapping(columnName);
		}

		public bool CheckColumnExist(string columnName)
		{
			return _table.CheckColumnExist(columnName);
		}

		public void SetAutoBestIndexForCurrentFilter()
		{
			_table.SetAutoBestIndexForCurrentFilter();
		}

		public void SetSortBySingleColumnName(string singleColumnName)
		{
			_table.SetSortBySingleColumnName(singleColumnName);
		}

		public object TryToConvertValue(string columnName, object val)
		{
			return _table.TryToConvertValue(columnName, val);
		}

		internal int GetReferenceCounter()
		{
			return _table.GetCurrentReferences();
		}

		internal void RestoreRowSnapshot()
		{
			_table.RestoreRowSnapshot();
		}

		// this is used for opens of the same page
		internal void AddReferenceCounterSetByOpenPageCall()
		{
			_table.AddReferenceCounter();
		}

		public List<pkColRealNameObject> CurrentPkColumnsWithValueAndRealColName()
		{
			return _table.GetCurrentPkColumnsWithValueAndRealColName();
		}

		public bool CurrentRowIsNotNull => _table.CurrentRowIsNotNull;

		public List<string> OnlineFieldNames => _table.OnlineFieldNames;

		public ReadOnlyDictionary<string, bool> GetOnlineColumnsDataIsUpToDateState()
		{
			return _table.GetOnlineColumnsDataIsUpToDateState();
		}

		public void RegisterRowIdForOnlineUpdateRequest(long rowId, List<string> currentVisibleFields)
		{
			// The list is passed by ref from this method's own parameter. If BaseTable assigns a
			// new list, the caller's variable still points at the old one.
			_table.RegisterRowIdForOnlineUpdateRequest(rowId, ref currentVisibleFields);
		}

		public void UnregisterRowIdForOnlineUpdateRequest(long rowId)
		{
			_table.UnregisterRowIdForOnlineUpdateRequest(rowId);
		}

		public UITable COPY(UITable fromRecord)
		{
			// A null source leaves this table untouched. Both paths return this, so calls can be
			// chained.
			if (fromRecord == null)
				return this;

			_table.TableCopy(fromRecord._table);
			return this;
		}

		public long FilterSetCount => _table.FilterSetCount;


		public int FindRowPosPerRowId(long findRowId)
		{
			return _table.FindRowPosPerRowId(findRowId);
		}

		public Dictionary<string, object> LoadJsonDataFromRecord(IEnumerable<WebViewColumn> selectedColumnIds = null)
		{
			return _table.LoadJsonDataFromRecord(selectedColumnIds);
		}

		public IEnumerable<WebViewColumn> LoadJsonColumnNames(IEnumerable<string> selectedColumnIds = null)
		{
			return _table.LoadJsonColumnNames(selectedColumnIds);
		}

		public IEnumerable<string> GetCurrentPkColumnIds()
		{
			return _table.GetCurrentPkColumnIds();
		}

		public bool hasTableConstructor()
		{
			return _table.TableConstructor != null;
		}

		public int getCurrentFilterGroup()
		{
			return _table.GetCurrentFilterGroup();
		}

		public int setNewFilterGroup(int newGroupNo)
		{
			return _table.SetNewFilterGroup(newGroupNo);
		}

		public int getTableRowLimit()
		{
			return _table.RowLimit;
		}

		public bool CheckRecordPKHasOnlyInitValues()
		{
			return _table.CheckRecordPkHasOnlyInitValues();
		}

		public bool ColumnIsElementOfCurrentFilter(string columnName)
		{
			return _table.ColumnIsElementOfCurrentFilter(columnName);
		}

		public bool TechnicalColumnNameIsPartOfSortOrFilter(string technicalColumnName)
		{
			return _table.TechnicalColumnNameIsPartOfSortOrFilter(technicalColumnName);
		}

		public void OverWriteWhere(string where, List<object> args)
		{
			_table.OverwriteWhere(where, args);
		}

		public DateTime GetLastOnlineUpdateUTC(string virtualColumnName)
		{
			return _table.GetLastOnlineUpdateUtc(virtualColumnName);
		}

		public DateTime GetLastOnlineUpdateLocal(string virtualColumnName)
		{
			return _table.GetLastOnlineUpdateLocal(virtualColumnName);
		}
		#endregion

	}
}
