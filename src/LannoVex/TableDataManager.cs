/*
 * Gives callers a per-object handle onto table state that lives in two static registries shared by
 * every TableDataManager: TableInstance objects keyed by an integer id, and OnlineFieldRequest
 * objects keyed by an instance's TableNameWithCompany. Nearly every property and event accessor
 * resolves its TableInstance through GetTblInstance. That method either looks up TableInternalId
 * or, when GetPerTableInternalId is false, allocates a new id and registers a fresh instance.
 * Lifetime follows a reference count: AddReferenceCounter raises it, and Dispose lowers it; at
 * zero, Dispose clears and removes the instance and drops the online field entry once no other
 * instance has that table name. Static methods push online field updates to every registered
 * instance of a table through its column-changed event, and ClearInstance resets both registries.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using LannoVex.DAL;
using LannoVex.SQLite;

namespace LannoVex
{
    class TableDataManager:IDisposable
    {
        /// <summary>
        /// Guards the lazy creation of _tblInstance in the constructor; the other members lock on
        /// the _tblInstance dictionary itself instead.
        /// </summary>
        private readonly object _tableInstanceLocker = new object();
        /// <summary>
        /// Guards lazy creation, the reset in ClearInstances and the get-or-add path for
        /// _onlineFieldTableInstances; the static members lock on the dictionary object instead.
        /// </summary>
        private readonly object _onlineFieldTableInstanceLocker = new object();

        private bool _disposed = false; // allow multiple calls to DISPOSE with no exeption.

        /// <summary>
        /// Shared id counter. GetTblInstance increments it before use, so the first id handed out
        /// is 1001 and 0 never names a registered instance. Dispose(false) relies on this to skip
        /// managers that never got an id.
        /// </summary>
        private static int _nextId = 1000;
        /// <summary>
        /// Registry of every live TableInstance keyed by TableInternalId; being static, all
        /// managers and the static online field methods see the same entries.
        /// </summary>
        private static ConcurrentDictionary<int, TableInstance> _tblInstance;
        /// <summary>
        /// One OnlineFieldRequest per TableNameWithCompany value, so managers whose instances share
        /// that value share a single request entry.
        /// </summary>
        private static ConcurrentDictionary<string, OnlineFieldRequest> _onlineFieldTableInstances;

        /// <summary>
        /// TableInstance identifier for table rows.
        /// </summary>
        public int TableInternalId { get; set; }
        

        #region EventHandler
        /// <summary>
        /// Subscribes on the resolved TableInstance, so the handler stays attached to that shared
        /// instance rather than to this manager. Adding throws when GetPerTableInternalId is true
        /// and TableInternalId is not registered.
        /// </summary>
        public event EventHandler<ContentChangedEventArgs> ColumnContentChanged
        {
            add
            {
                GetTblInstance().ColumnContentChanged += value;
            }
            remove
            {
                // Removal swallows the exception GetTblInstance throws for an unregistered id, so
                // unsubscribing after the instance was disposed or cleared does nothing instead of
                // failing.
                try
                {
                    GetTblInstance().ColumnContentChanged -= value;
                }
                catch { }
            }
        }

        /// <summary>
        /// This event will be raised when this table class instance has changed due refresh etc..
        /// </summary>
        public event EventHandler<ContentChangedEventArgs> TableContentChanged
        {
            add
            {
                GetTblInstance().TableContentChanged += value;
            }
            remove
            {
                try
                {
                    GetTblInstance().TableContentChanged -= value;
                }
                catch { }
            }
        }

        /// <summary>
        /// Raised on the shared instance with this manager as sender, so handlers attached through
        /// any manager of that instance receive it.
        /// </summary>
        public void FireTableContentChanged(ContentChangedEventArgs args)
        {
            GetTblInstance().FireTableContentChanged(this, args);
        }

        /// <summary>
        /// The sender argument is not forwarded; the shared instance is always told this manager is
        /// the sender.
        /// </summary>
        public void FireColumnContentChanged(object sender, ContentChangedEventArgs args)
        {
            GetTblInstance().FireColumnContentChanged(this, args);
        }

        /// <summary>
        /// Returns or sets a value if instance should retrieve data table no. or a and internal pseudo identification no (used for global variables).
        /// </summary>
        public bool GetPerTableInternalId
            {
            get;
            set;
        }
        #endregion

        /// <summary>
        /// Gets or sets the name of the currently used SQLite table.
        /// </summary>
        public string TableName
        {
            // Like the other delegating accessors, each get or set calls GetTblInstance afresh.
            // With GetPerTableInternalId false, every access allocates and registers another
            // TableInstance and moves TableInternalId to it.
            get
            {
                return GetTblInstance().TableName;
            }
            set
            {
                GetTblInstance().TableName = value;
            }
        }

        /// <summary>
        /// Fired through FireTableInstanceIsDisposed, which ClearInstanceVariables and
        /// DisposeTablesExplicit call before the instance leaves the registry.
        /// </summary>
        public event EventHandler IsDisposed
        {
            add
            {
                GetTblInstance().IsDisposed += value;
            }
            remove
            {
                try
                {
                    GetTblInstance().IsDisposed -= value;
                }
                catch { }
            }
        }

        /// <summary>
        /// Gets or sets the SQLite table constructor.
        /// </summary>
        public TableMapping TableConstructor
        {
            get
            {
                return GetTblInstance().TableConstructor;
            }
            set
            {
                GetTblInstance().TableConstructor = value;
            }
        }


        /// <summary>
        /// Global table rows
        /// 
        /// Gets or sets the currently retrieved SQLite table rows.
        /// </summary>
        public Dictionary<int, DataRow> CurrentRows
        {
            get
            {
                return GetTblInstance().CurrentRows;
            }
            set
            {
                GetTblInstance().CurrentRows = value;
            }
        }

        /// <summary>
        /// Gets or sets the current SQLite table row.
        /// </summary>
        public DataRow CurrentRow
        {
            get
            {
                return GetTblInstance().CurrentRow;
            }
            set
            {
                GetTblInstance().CurrentRow = value;
            }
        }

        /// <summary>
        /// Gets or sets the current SQLite table row snapshot. This is used for backup and restore functions.
        /// </summary>
        public DataRow CurrentRowSnapshot
        {
            get
            {
                return GetTblInstance().CurrentRowSnapshot;
            }
            set
            {
                GetTblInstance().CurrentRowSnapshot = value;
            }
        }

        /// <summary>
        /// Returns or sets a value if table instance has created a snap shot.
        /// </summary>
        public bool CurrentRowSnapshotCreated
        {
            get
            {
                return GetTblInstance().CurrentRowSnapshotCreated;
            }
            set
            {
                GetTblInstance().CurrentRowSnapshotCreated = value;
            }
        }


        public DataRow XCurrentRow
        {
            get
            {
                return GetTblInstance().XCurrentRow;
            }
            set
            {
                GetTblInstance().XCurrentRow = value;
            }
        }

        public int RowLimit
        {
            get
            {
                return GetTblInstance().RowLimit;
            }
            set
            {
                GetTblInstance().RowLimit = value;
            }
        }

        public int _rowOffset
        {
            get
            {
                return GetTblInstance().RowOffset;
            }
            set
            {
                GetTblInstance().RowOffset = value;
            }
        }

        /// <summary>
        /// Gets or sets the SQLite table filter set counter.
        /// </summary>

        public long RowFilterSetCount
        {
            // Backed by CurrentFilterSetCounter on the shared instance.
            get
            {
                return GetTblInstance().CurrentFilterSetCounter;
            }
            set
            {
                GetTblInstance().CurrentFilterSetCounter = value;
            }
        }


        /// <summary>
        /// Gets or sets the SQLite table filter (current).
        /// </summary>
        /// 
        public Dictionary<string, List<filterObject>> RowFilter
        {
            // The slot index comes from CurrentFilterGroup, so changing the group changes which
            // dictionary of the instance's RowFilter array this getter and setter address.
            get
            {
                return GetTblInstance().RowFilter[CurrentFilterGroup];
            }
            set
            {
                GetTblInstance().RowFilter[CurrentFilterGroup] = value;
            }
        }

        /// <summary>
        /// Used for remote sever synchronization, e.g. TCP/IP
        /// </summary>
        public List<string> DirtyColumns
        {
            get
            {
                return GetTblInstance().DirtyColumns;
            }
            set
            {
                GetTblInstance().DirtyColumns = value;
            }
        }

        /// <summary>
        /// Returns the multi dimensional filter array, e.g. used for nested filter operations.
        /// </summary>
        public Dictionary<string, List<filterObject>>[] RowFilterMultiDimensions
        {
            get
            {
                // Exposes the whole array, one filter dictionary per group index, which RowFilter
                // addresses through CurrentFilterGroup.
                return GetTblInstance().RowFilter;
            }
        }

      

        /// <summary>
        /// Gets or sets the SQLite table filter.
        /// </summary>
        public object[] CurrentFilter
        {
            get
            {
               return GetTblInstance().CurrentFilter;
            }
            set
            {
                GetTblInstance().CurrentFilter = value;
            }
        }

        /// <summary>
        /// CurrentSql extension property for table instance
        /// </summary>
        public TableInstanceExtension TableInstanceExtension
        {
            get
            {
                return GetTblInstance().TableInstanceExtension;
            }
        }

        /// <summary>
        /// Gets or sets the current SQLite table row index.
        /// </summary>
        public int CurrentIndex
        {
            get
            {
                // Kept on the TableInstanceExtension object together with ExplicitSortColumn, not
                // on the TableInstance directly.
                return GetTblInstance().TableInstanceExtension.CurrentIndex;
            }
            set
            {
                GetTblInstance().TableInstanceExtension.CurrentIndex = value;
            }
        }

        /// <summary>
        /// returns the current sort column
        /// </summary>
        public string ExplicitSortColumn
        {
            get
            {
                return GetTblInstance().TableInstanceExtension.ExplicitSortColumn;
            }
            set
            {
                GetTblInstance().TableInstanceExtension.ExplicitSortColumn = value;
            }
        }


        /// <summary>
        /// Gets or sets the filter stack index.
        /// </summary>
        public int CurrentFilterGroup
        {
            get
            {
                return GetTblInstance().CurrentFilterGroup;
            }
            // Setting a new group redirects RowFilter to a different slot of
            // RowFilterMultiDimensions without touching the filters already stored.
            set
            {
                GetTblInstance().CurrentFilterGroup = value;
            }
        }

        /// <summary>
        /// Gets or sets the primary key pointer array filter referenced by filter number index (0..15).
        /// </summary>
        public int[] CurrentRowPointer
        {
            get
            {
                return GetTblInstance().CurrentRowPointer;
            }
            set
            {
                GetTblInstance().CurrentRowPointer = value;
            }
        }


        /// <summary>
        /// Returns or sets important changes to the row values so client can trigger actions for remote substantiation.
        /// </summary>
        public bool HasImportantChangesForRemoteTransfer
        {
            get
            {
                return GetTblInstance().HasImportantChangesForRemoteTransfer;
            }
            set
            {
                GetTblInstance().HasImportantChangesForRemoteTransfer = value;
            }
        }

        /// <summary>
        /// Dispose removes the shared instance only when this counter reaches zero, and a new
        /// instance starts at 1. Example: one call here makes 2; two managers disposing once each
        /// bring it to 1 and then 0, and only the second disposal removes it.
        /// </summary>
        public void AddReferenceCounter()
        {
            GetTblInstance().ReferenceCounter += 1;
        }

        /// <summary>
        /// Holds references to the "PackageManager.db" Database enties that pool all data changes in order to sent those changes to the server.
        /// </summary>
        public List<PackageManagerObj> RowChangeEntries
        {
            get
            {
                return GetTblInstance().RowChangeEntries;

            }
            set
            {
                GetTblInstance().RowChangeEntries = value;
            }
        }

        /// <summary>
        /// Reads the counter that AddReferenceCounter raises and Dispose lowers.
        /// </summary>
        internal int GetCurrentReferences()
        {
          return GetTblInstance().ReferenceCounter;
        }

        
        public IReadOnlyDictionary<string, List<OptionValues>> CurrentColumnOptionMlValues(int forLanguage)
        {
            
            // Only columns with at least one caption entry are included. Each column uses
            // forLanguage if it has a caption in that language, otherwise 1033. The first caption
            // in the chosen language supplies the mapping, or null if the column has none in 1033
            // either. Example: captions in 1031 and 1033 with forLanguage 1036 give the 1033
            // mapping. ToDictionary throws if two columns share a VirtualColumnName.
            return GetTblInstance().TableConstructor.Columns.Where(xx => xx.NavOptionMlCaption.Any())
                .ToDictionary(col => col.VirtualColumnName,
                col => col.NavOptionMlCaption.Where(x => x.langID == (col.NavOptionMlCaption.Any(xx => xx.langID == forLanguage) ? forLanguage : 1033)).Select(x => x.optionMapping).FirstOrDefault());
        }

        /// <summary>
        /// Resolves the shared request for this instance's TableNameWithCompany on every read,
        /// creating it if absent.
        /// </summary>
        internal OnlineFieldRequest OnlineFieldRequests
        {
            get
            {
                return GetOrAddTableOnlineFieldRequest();
            }
        }

        /// <summary>
        /// Each of the three calls resolves the same entry by TableNameWithCompany, creating it on
        /// the first call if needed; the request's table name is copied from TableName at this
        /// moment.
        /// </summary>
        internal void SetExtendedInformation(List<OnlineFieldDefinitions> onlineFields, int tableNo)
        {
            GetOrAddTableOnlineFieldRequest().OnlineFieldBase = onlineFields;
            GetOrAddTableOnlineFieldRequest().TableNo = tableNo;
            GetOrAddTableOnlineFieldRequest().VirtualTableName = TableName;
        }

        /// <summary>
        /// Not testet jet. Disposes tables listed by OnlineField or for database refresh
        /// </summary>
        /// <param name="omitTableIDs"></param>
        internal void DisposeTablesExplicit(List<int> omitTableIDs)
        {
            // Removes every registered instance except those whose ids are in omitTableIDs, or all
            // of them when the list is null, firing each one's disposed event first. Unlike
            // Dispose, it ignores ReferenceCounter and neither runs ClearInstanceVariables nor
            // removes online field entries. Example: with ids 1001 and 1002 and omit list [1001],
            // only 1002 is removed. Managers still holding a removed id throw from GetTblInstance
            // afterwards when GetPerTableInternalId is true.
            lock (_tblInstance)
            {
                try
                {
                    if (_tblInstance != null)
                    {
                        // Keys are copied to an array first so removals inside the loop do not run
                        // against the live enumeration.
                        foreach (int id in _tblInstance.Select(x => x.Key).ToArray())
                        {
                            if (omitTableIDs != null)
                            {
                                if(!omitTableIDs.Contains(id))
                                {
                                    Debugger.WriteLine("DisposeTablesExplicit-> Dispose TableID:{0}", id);


                                    if (_tblInstance.TryGetValue(id, out TableInstance outInstance))
                                    {
                                        outInstance.FireTableInstanceIsDisposed(this, EventArgs.Empty);

                                    }
                                   
                                    // A failed removal only logs; the loop moves on to the next
                                    // id.
                                    if (!_tblInstance.TryRemove(id, out TableInstance removedInstance))
                                    {
                                        Debugger.WriteLine(string.Format("TableDataManager -> could not remove TableInstance:{0}", id));
                                    }
                                }
                            }
                            else
                            {
                                Debugger.WriteLine("DisposeTablesExplicit-> Dispose TableID:{0}", id);
                                if (_tblInstance.TryGetValue(id, out TableInstance outInstance))
                                {
                                    outInstance.FireTableInstanceIsDisposed(this, EventArgs.Empty);

                                }

                                if (!_tblInstance.TryRemove(id, out TableInstance removedInstance))
                                {
                                    Debugger.WriteLine(string.Format("TableDataManager -> could not remove TableInstance:{0}", id));
                                }
                            }
                        }
                    }
                }
                catch(Exception e)
                {
                    // An exception ends the loop and is only logged, so instances handled before
                    // it stay removed.
                    Debugger.WriteLine("DisposeTablesExplicit-> Exception:{0}", e.Message);
                }
            }
        }

        internal void PrintCurrentInstances()
        {
            // Logs each registered id with its table name, or "null" when the entry holds no
            // instance; exceptions are only logged.
            lock (_tblInstance)
            {
                try
                {
                    if (_tblInstance != null)
                    {
                        foreach (var pair in _tblInstance)
                        {
                            Debugger.WriteLine("CurrentInstance TableId:{0}  TableName:{1}", pair.Key, pair.Value != null ? pair.Value.TableName : "null");
                        }
                    }
                }
                catch(Exception e)
                {
                    Debugger.WriteLine("TableDataManager-> Exception:{0}", e.Message);
                }
            }
        }

        internal static void ClearInstance()
        {
            // A throwaway manager provides the instance context ClearInstances needs, and its
            // constructor makes sure both registries exist. It never receives an id, so its
            // finalizer's Dispose(false) returns at the TableInternalId == 0 check without
            // touching the registry.
            TableDataManager instance = new TableDataManager();
            instance.ClearInstances();
        }

        private void ClearInstances()
        {
            lock (_tblInstance)
            {
                // Each instance fires its disposed event and drops its data and listeners before
                // the registry empties, so subscribers learn of the reset first.
                foreach (KeyValuePair<int, TableInstance> pair in _tblInstance)
                {
                    ClearInstanceVariables(pair.Value);
                }

                // After the registry is emptied and replaced, managers still holding old ids throw
                // from GetTblInstance when GetPerTableInternalId is true.
                _tblInstance.Clear();
                _tblInstance = new ConcurrentDictionary<int, TableInstance>();
                // Ids keep counting after this, so an id kept from before the reset cannot match a
                // newly created instance.
            }

            lock (_onlineFieldTableInstanceLocker)
            {
                // Online field requests are dropped as well, since no TableInstance remains to
                // refer to them.
                _onlineFieldTableInstances.Clear();
                _onlineFieldTableInstances = new ConcurrentDictionary<string, OnlineFieldRequest>();
            }



        }

        /// <summary>
        /// Resolves the TableInstance this manager stands for, under the registry lock. With
        /// GetPerTableInternalId true, it only looks up TableInternalId and throws if that id is
        /// absent. With it false, it takes the next shared id, stores it in TableInternalId and
        /// registers a new instance whose ReferenceCounter starts at 1. Example: with _nextId at
        /// 1000, a call with the flag false yields id 1001.
        /// </summary>
        internal TableInstance GetTblInstance()
        {
            lock (_tblInstance)
            {
                TableInstance outInstance;
                if (GetPerTableInternalId)
                {
                    if (_tblInstance.TryGetValue(TableInternalId, out outInstance))
                    {
                        return outInstance;
                    }
                    else
                    {
                        throw new Exception(string.Format("table no.:{0} does not exist", TableInternalId));
                    }
                }
                else
                {
                    _nextId += 1;
                    // TableInternalId is overwritten here, so whatever id this manager held before
                    // is no longer reachable through it.
                    TableInternalId = _nextId;
                    if(!_tblInstance.TryAdd(TableInternalId, new TableInstance() { ReferenceCounter = 1 }))
                    {
                        throw new Exception(string.Format("TableDataManager -> could not store instance for table no.:{0}", TableInternalId));
                    }

                    if (_tblInstance.TryGetValue(TableInternalId, out outInstance))
                    {
                        return outInstance;

                    }
                    else
                    {
                        throw new Exception(string.Format("table no.:{0} does not exist", TableInternalId));
                    }
                }
            }
        }


        private OnlineFieldRequest GetOrAddTableOnlineFieldRequest()
        {
            // The key is read from the instance before the lock is taken. A newly created request
            // copies that name and TableTechnicalCompanySuffix from the same instance.
            string tableNameWithCompanyBase = GetTblInstance().TableNameWithCompany;
            lock (_onlineFieldTableInstanceLocker)
            {
                if(_onlineFieldTableInstances.TryGetValue(tableNameWithCompanyBase, out OnlineFieldRequest gotInstance))
                {
                    return gotInstance;
                }
                else
                {
                    OnlineFieldRequest addInstance = new OnlineFieldRequest()
                    {
                        TableNameWithCompany = tableNameWithCompanyBase,
                        TableTechnicalCompanySuffix =GetTblInstance().TableTechnicalCompanySuffix
                    };
                    _onlineFieldTableInstances.TryAdd(tableNameWithCompanyBase, addInstance);
                    return addInstance;
                }
            }
        }

        /// <summary>
        /// Handles a change to a row's online field values. If a request exists for the table and
        /// tracks the row, the row's RequestDt is reset to DateTime.MinValue and
        /// ColumnLastOnlineUpdate records the dirty columns with the ilou timestamp. Then every
        /// registered instance with the same TableNameWithCompany gets a column-changed event
        /// tagged ONLINEFIELDUPDATE, carrying the row id and dirty columns. Each stage logs its own
        /// exceptions, so a failure in the first does not skip the notifications.
        /// </summary>
        internal static void OnlineFieldRowUpdated(string tableNameWithCompanyBase, long rowId, List<string> dirtyColumns, DateTime ilou)
        {
            // The dictionary is null only before any manager has been constructed; in that case
            // the request stage is skipped.
            if (_onlineFieldTableInstances !=null)
            {
                lock (_onlineFieldTableInstances)
                {
                    try
                    {
                        if (_onlineFieldTableInstances.ContainsKey(tableNameWithCompanyBase))
                        {
                            if(_onlineFieldTableInstances[tableNameWithCompanyBase].OnlineRows.ContainsKey(rowId))
                            {
                                OnlineRow ofr = _onlineFieldTableInstances[tableNameWithCompanyBase].OnlineRows[rowId];
                                if (ofr != null)
                                {
                                    ofr.RequestDt = DateTime.MinValue;
                                    ofr.ColumnLastOnlineUpdate(dirtyColumns, ilou);
                                }
                            }

                        }
                    }
                    catch(Exception e)
                    {
                        Debugger.WriteLine(LoggingType.OnlineFieldRequest, "TableDataManager->OnlineFieldRowUpdated, exception:{0}", e.Message);
                    }
                }
            }

            lock (_tblInstance)
            {
                try
                {
                    if (_tblInstance != null)
                    {
                        // ToArray fixes the set of notified instances before any handler runs; the
                        // sender is null because this method is static.
                        foreach (KeyValuePair<int, TableInstance> currentInstance in _tblInstance.Where(x => x.Value.TableNameWithCompany == tableNameWithCompanyBase).ToArray())
                        {
                            //notify registered tables for synchronisation
                            currentInstance.Value.FireColumnContentChanged(null, new ContentChangedEventArgs()
                                {
                                    CurrentCallerMethod = CurrentCallerMethod.ONLINEFIELDUPDATE,
                                    CurrentDirtyColumns = dirtyColumns,
                                    RowId = rowId
                                });
                        }
                    }

                }
                catch (Exception e)
                {
                    Debugger.WriteLine(LoggingType.OnlineFieldRequest, "TableDataManager->OnlineFieldRowUpdated, exception: {0}", e.Message);
                }
            }
        }

        /// <summary>
        /// Returns a list of all OnlineFieldRequest instances.
        /// </summary>
        internal static List<OnlineFieldRequest> OnlineFieldRequestInstances
        {
            get 
            {

                // The values are copied into a new list under the lock, so callers can iterate it
                // without holding the lock.
                lock (_onlineFieldTableInstances)
                {
                    return _onlineFieldTableInstances.Select(x => x.Value).ToList();
                }
            }
        }

        /// <summary>
        /// Returns true if OnlineFiledRequestInstances enumaration contains objects for online field processing.
        /// </summary>
        internal static bool OnlineFieldRequestHasActiveInstances
        {
            get
            {
                lock (_onlineFieldTableInstances)
                {
                    // An entry counts as active only when it is non-null and its
                    // DataUpdateProcessIsEnabled flag is set; OnlineFieldRequestActiveInstances
                    // applies the same test.
                    return _onlineFieldTableInstances.Any(x => x.Value != null && x.Value.DataUpdateProcessIsEnabled);
                }
            }
        }

        /// <summary>
        /// Returns all active OnlineFieldRequest enumeration instances.
        /// 
        /// Use OnlineFieldRequestHasActiveInstances to check before calling.
        /// </summary>
        internal static List<OnlineFieldRequest> OnlineFieldRequestActiveInstances
        {
            get
            {

                lock (_onlineFieldTableInstances)
                {
                    return _onlineFieldTableInstances.Where(x => x.Value != null && x.Value.DataUpdateProcessIsEnabled).Select(x => x.Value).ToList();
                }
            }
        }

        /// <summary>
        /// Returns true if instance for a specific table was found in the OnlineFieldRequest active instance list. 
        /// </summary>
        /// <param name="tableNameWithCompanyBase"></param>
        /// <returns></returns>
        internal static bool TableInstanceIsListedForOnlineFieldUpdate(string tableNameWithCompanyBase)
        {
            // Returns false before any manager has created the dictionary; after that, it matches
            // on the key alone and does not look at DataUpdateProcessIsEnabled.
            if(_onlineFieldTableInstances==null)
            {
                return false;
            }

            lock (_onlineFieldTableInstances)
            {
                return _onlineFieldTableInstances.Any(x => x.Key == tableNameWithCompanyBase);
            }
        }

        /// <summary>
        /// Uses the same notification path as the second stage of OnlineFieldRowUpdated, but tagged
        /// ONLINEFIELDINVALID and carrying a list of row ids; no OnlineFieldRequest state is
        /// changed.
        /// </summary>
        internal static void OnlineFieldRequestInstancesSendInvalidColumnsForRowIds(string tableNameWithCompanyBase, List<long> rowIds, List<string> dirtyColumns)
        {

            lock (_tblInstance)
            {
                try
                {
                    if (_tblInstance != null)
                    {
                        foreach (KeyValuePair<int, TableInstance> currentInstance in _tblInstance.Where(x => x.Value.TableNameWithCompany == tableNameWithCompanyBase).ToArray())
                        {
                            //notify registered tables for synchronisation
                            currentInstance.Value.FireColumnContentChanged(null, new ContentChangedEventArgs()
                            {
                                CurrentCallerMethod = CurrentCallerMethod.ONLINEFIELDINVALID,
                                CurrentDirtyColumns = dirtyColumns,
                                RowIds = rowIds
                            });
                        }
                    }

                }
                catch (Exception e)
                {
                    Debugger.WriteLine(LoggingType.OnlineFieldRequest, "TableDataManager->OnlineFieldRowUpdated, exception: {0}", e.Message);
                }

            }
        }

        /// <summary>
        /// http://stackoverflow.com/questions/538060/proper-use-of-the-idisposable-interface
        /// Implement IDisposable.
        /// Do not make this method virtual.
        /// A derived class should not be able to override this method.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);

            // This object will be cleaned up by the Dispose method.
            // Therefore, you should call GC.SupressFinalize to
            // take this object off the finalization queue
            // and prevent finalization code for this object
            // from executing a second time.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose(bool disposing) executes in two distinct scenarios.
        /// If disposing equals true, the method has been called directly
        /// or indirectly by a user's code. Managed and unmanaged resources
        /// can be disposed.
        /// If disposing equals false, the method has been called by the
        /// runtime from inside the finalizer and you should not reference
        /// other objects. Only unmanaged resources can be disposed.
        /// </summary>
        /// <param name="disposing"></param>
        public void Dispose(bool disposing)
        {
            // Both branches release the same way: they lower the shared instance's
            // ReferenceCounter and, at zero, clear and remove the instance. They also drop the
            // table's online field request when no other instance shares its TableNameWithCompany.
            // The finalizer branch additionally returns early when TableInternalId is 0. Any
            // exception is logged and not rethrown.
            try
            {
                lock (_tblInstance)
                {
                    TableInstance outInstance;
                    if (disposing)
                    {
                        // _disposed makes a repeated call on the same manager return here, so one
                        // manager lowers the counter at most once.
                        if (_disposed)
                        {
                            return;
                        }
                        // Release managed resources.
                        if (!_tblInstance.TryGetValue(TableInternalId, out outInstance))
                        {
                            // An id no longer in the registry, for example after
                            // DisposeTablesExplicit or ClearInstance, returns here without setting
                            // _disposed.
                            return;
                        }

                        outInstance.ReferenceCounter -= 1;
                        if (outInstance.ReferenceCounter == 0)
                        {

                            string tableNameWithCompanyBase = outInstance.TableNameWithCompany;
                            // Counted before TryRemove, so the count still includes this instance,
                            // and 1 means no other registered instance shares the name. Example:
                            // two instances for one table give 2 on the first release, keeping the
                            // online field request, and 1 on the second, removing it.
                            int openInstances = _tblInstance.Count(x => x.Value.TableNameWithCompany == outInstance.TableNameWithCompany);

                            // Runs before removal, so the disposed event fires while the instance
                            // is still registered.
                            ClearInstanceVariables(outInstance);

                            if (!_tblInstance.TryRemove(TableInternalId, out TableInstance removedInstance))
                            {
                                Debugger.WriteLine(string.Format("TableDataManager -> could not remove TableInstance:{0}", TableInternalId));
                            }

                            if (openInstances == 1)
                            {
                                ClearOnlineFieldInstance(tableNameWithCompanyBase);
                            }
                        }

                        // Set whenever the lookup succeeded, even when other references keep the
                        // instance alive.
                        _disposed = true;
                    }
                    else
                    {
                        if (_disposed)
                        {
                            return;
                        }
                        // Release unmanaged resources. If disposing is false,  
                        // only the following code is executed.

                        if (TableInternalId == 0 || !_tblInstance.ContainsKey(TableInternalId))
                        {
                            // Id 0 is never handed out, so this skips managers that never resolved
                            // an instance, such as the one ClearInstance creates.
                            return;
                        }

                        if (!_tblInstance.TryGetValue(TableInternalId, out outInstance))
                        {
                            return;
                        }

                        outInstance.ReferenceCounter -= 1;
                        if (outInstance.ReferenceCounter == 0)
                        {


                            
                            string tableNameWithCompanyBase = outInstance.TableNameWithCompany;
                            int openInstances = _tblInstance.Count(x => x.Value.TableNameWithCompany == outInstance.TableNameWithCompany);

                            ClearInstanceVariables(outInstance);

                            if (!_tblInstance.TryRemove(TableInternalId, out TableInstance removedInstance))
                            {
                                Debugger.WriteLine(string.Format("TableDataManager -> Dispose could not remove TableInstance:{0}", TableInternalId));
                            }

                            if (openInstances == 1)
                            {
                                ClearOnlineFieldInstance(tableNameWithCompanyBase);
                            }
                        }

                        _disposed = true;
                    }
                }
                
            }
            catch (Exception outerException)
            {
                Debugger.WriteLine("TableDataManager -> Dispose,  Exception:{0}, Stack:{1}", outerException.Message, outerException.StackTrace);
            }
        }

    
        /// <summary>
        /// Fires the disposed event first, while listeners are still attached, and calls
        /// ResetEventListeners last, so subscribers hear of the disposal before being detached. In
        /// between, rows, dirty columns and multi-language option values are emptied in place where
        /// present. The row, snapshot and filter references are nulled, and the filter group
        /// returns to 0.
        /// </summary>
        private void ClearInstanceVariables(TableInstance instance)
        {
            {
                instance.FireTableInstanceIsDisposed(this, EventArgs.Empty);

                if (instance.CurrentRows != null)
                {
                    instance.CurrentRows.Clear();
                }

                instance.CurrentRow = null;
                instance.CurrentFilter = null;
                instance.RowFilter = null;
                instance.XCurrentRow = null;
                instance.CurrentRowSnapshot = null;


                instance.CurrentFilterGroup = 0;
                instance.CurrentFilter = null;
                if (instance.CurrentColumnOptionMultiLanguageValues != null)
                {
                    instance.CurrentColumnOptionMultiLanguageValues.Clear();
                }

                if (instance.DirtyColumns != null)
                {
                    instance.DirtyColumns.Clear();
                }

                instance.ResetEventListeners();
            }
        }

        /// <summary>
        /// Removes the request stored under the given table name if there is one; a failed removal
        /// only logs.
        /// </summary>
        private void ClearOnlineFieldInstance(string tableNameWithCompanyBase)
        {
            lock (_onlineFieldTableInstances)
            {

                if (_onlineFieldTableInstances.ContainsKey(tableNameWithCompanyBase))
                {
                    if (!_onlineFieldTableInstances.TryRemove(tableNameWithCompanyBase, out OnlineFieldRequest removed))
                    {
                        Debugger.WriteLine(LoggingType.OnlineFieldRequest, "TableDataManager -> Dispose,  could not remove OnlineFieldTableInstance:{0}", tableNameWithCompanyBase);
                    }
                }
            }
        }

        #region Finalizer

        // Use C# destructor syntax for finalization code.
        // This destructor will run only if the Dispose method
        // does not get called.
        // It gives your base class the opportunity to finalize.
        // Do not provide destructors in types derived from this class.
        ~TableDataManager()
        {
            // Do not re-create Dispose clean-up code here.
            Dispose(false); 
        }
        #endregion

        /// <summary>
        /// Creates the shared registries on first construction; later constructions leave the
        /// existing dictionaries and their contents in place.
        /// </summary>
        public TableDataManager()
        {
            lock (_tableInstanceLocker)
            {
                if (_tblInstance == null)
                {
                    _tblInstance = new ConcurrentDictionary<int, TableInstance>();
                }
            }

            lock (_onlineFieldTableInstanceLocker)
            {
                if (_onlineFieldTableInstances == null)
                {
                    _onlineFieldTableInstances = new ConcurrentDictionary<string, OnlineFieldRequest>();
                }
            }
        }     
    }
}
