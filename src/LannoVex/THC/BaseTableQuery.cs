/*
 * Abstract base that gives derived queries a nested Ordering type pairing a column name with a
 * sort direction.
 */
using System.Linq.Expressions;
using LannoVex.SQLite;

namespace LannoVex.THC
{
    internal abstract class BaseTableQuery
    {
        protected BaseTableQuery()
        {
        }

        protected class Ordering
        {
            public string ColumnName { get; set; }
            public bool Ascending { get; set; }
        }
    }
}
