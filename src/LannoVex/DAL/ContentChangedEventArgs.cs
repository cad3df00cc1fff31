/*
 * Event data for a content change: the column, the calling operation, the primary key values, the
 * columns marked dirty, and either one row id or a list of row ids.
 */
using LannoVex.SQLite;
using System;
using System.Collections.Generic;

namespace LannoVex.DAL
{
    public class ContentChangedEventArgs : EventArgs
    {
        public string ColumnName { get; set; }
        public CurrentCallerMethod CurrentCallerMethod { get; set; }
        public List<pkColumnObject> CurrentPk { get; set; }
        public List<string> CurrentDirtyColumns { get; set; }

        public long RowId { get; set; }
        public List<long> RowIds { get; set; }

        /// <summary>
        /// If the caller leaves them out, RowId is set to -1 and RowIds to null.
        /// </summary>
        public ContentChangedEventArgs(string columnName, CurrentCallerMethod currentCallerMethod, List<pkColumnObject> currentPk, List<string> currentDirtyColumns, long rowId = -1, List<long> rowIds = null)
        {
            ColumnName = columnName;
            CurrentCallerMethod = currentCallerMethod;
            CurrentPk = currentPk;
            CurrentDirtyColumns = currentDirtyColumns;
            RowId = rowId;
            RowIds = rowIds;
        }

        public ContentChangedEventArgs()
        {
        }
    }
}
