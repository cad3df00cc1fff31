/*
 * Records one change to a table or column: the sub action, table and column names and IDs, key
 * values, values before and after, the original record, whether a script or a user made it, and
 * flags for ignoring changes, the trace table, the PKT column and value, trigger running and the
 * main entry.
 */
using System.Collections.Generic;

namespace LannoVex.SQLite
{
    internal class PackageManagerObj
    {
        public enum SubAction
        {
            Insert,
            Modify,
            ModifyAll,
            Delete,
            Rename,
            SetValue,
            Validate,
            DeleteAll
        }

        public enum modifyBy
        {
            script,
            user
        }

        public SubAction subAction { get; set; }
        public string virtualTableName { get; set; }
        public string tableID { get; set; }
        public List<pkColRealNameObject> pkObj { get; set; }
        public string virtualColumnName { get; set; }
        public string columnID { get; set; }
        public object valueBefore { get; set; }
        public object valueAfter { get; set; }
        /// <summary>
        /// Declared dynamic, so member access on it is resolved at run time.
        /// </summary>
        public dynamic orgRecObj { get; set; }
        public modifyBy modBy { get; set; }

        public int currentMemTableID { get; set; }

        public bool ignoreChanges { get; set; }

        public string TraceTblName { get; set; }

        public bool PKTColumnExist { get; set; } = false;

        public int PKTValue { get; set; }

        public bool RunTrigger { get; set; }

        public bool IsMain { get; set; } = false;
    }
}
