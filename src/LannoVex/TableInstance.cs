/*
 * Holds one table's runtime state: its mapping, loaded and current rows, paging limits, filter
 * groups, a row snapshot, dirty columns, pending change entries and sort state. Setting
 * TableConstructor also copies the mapping's company suffix, which TableNameWithCompany puts in
 * front of TableName. Three events let callers react to table content changes, column content
 * changes and disposal, and ResetEventListeners detaches every subscriber at once.
 */
using System;
using System.Collections.Generic;
using LannoVex.DAL;
using LannoVex.SQLite;
using Newtonsoft.Json;

// ReSharper disable CheckNamespace

namespace LannoVex
{
    // ReSharper disable once InconsistentNaming
    internal class TableInstance
    {
        private TableMapping _tableConstructor;

        public TableInstance()
        {
            // Ten filter groups are created up front, each null until a dictionary is assigned;
            // index 10 or above throws.
            RowFilter = new Dictionary<string, List<filterObject>>[10];

            // The negative index makes TryToRestoreSortingSnapshot return without restoring until
            // CurrentIndex is set to zero or more.
            TableInstanceExtension = new TableInstanceExtension {CurrentIndex = -999};
        }

        public string TableName { get; set; }

        public TableMapping TableConstructor
        {
            get => _tableConstructor;
            // Value must not be null, because the suffix is read from it; the suffix has a private
            // setter, so this is the only place it changes.
            set
            {
                // With suffix "X_" and TableName "Items", TableNameWithCompany yields "X_Items".
                _tableConstructor = value;
                // ReSharper disable once IdentifierTypo
                TableTechnicalCompanySuffix = value.TechnicalCompanySuffix;
            }
        }

        public Dictionary<int, DataRow> CurrentRows { get; set; }

        public DataRow CurrentRow { get; set; }

        public DataRow CurrentRowSnapshot { get; set; }

        public bool CurrentRowSnapshotCreated { get; set; }

        public DataRow XCurrentRow { get; set; }

        public int RowLimit { get; set; }

        public int RowOffset { get; set; }

        public int[] CurrentRowPointer { get; set; }

        public int CurrentFilterGroup { get; set; }

        public Dictionary<string, List<filterObject>>[] RowFilter { get; set; }

        public object[] CurrentFilter { get; set; }

        public long CurrentFilterSetCounter { get; set; }

        public int ReferenceCounter { get; set; }

        public TableInstanceExtension TableInstanceExtension { get; set; }

        public Dictionary<string, List<OptionValues>> CurrentColumnOptionMultiLanguageValues { get; set; }

        public List<string> DirtyColumns { get; set; }

        // ReSharper disable once MemberHidesStaticFromOuterClass
        public List<PackageManagerObj> RowChangeEntries { get; set; }

        public bool HasImportantChangesForRemoteTransfer { get; set; }

        public event EventHandler<ContentChangedEventArgs> TableContentChanged;

        /// <summary>
        /// The null-conditional call makes firing with no subscribers a no-op.
        /// </summary>
        public void FireTableContentChanged(object sender, ContentChangedEventArgs args) =>
            TableContentChanged?.Invoke(sender, args);

        public void ResetEventListeners()
        {
            // After this, every Fire method does nothing until handlers subscribe again.
            ColumnContentChanged = TableContentChanged = null;
            IsDisposed = null;
        }

        public event EventHandler<ContentChangedEventArgs> ColumnContentChanged;

        public void FireColumnContentChanged(object sender, ContentChangedEventArgs args) =>
            ColumnContentChanged?.Invoke(sender, args);

        public event EventHandler IsDisposed;

        public void FireTableInstanceIsDisposed(object sender, EventArgs args) => IsDisposed?.Invoke(sender, args);

        // ReSharper disable once IdentifierTypo
        public string TableTechnicalCompanySuffix { get; private set; }

        // ReSharper disable once InconsistentNaming
        public string TableNameWithCompany => TableTechnicalCompanySuffix + TableName;
    }
}
