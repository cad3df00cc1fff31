using System;
using System.Linq;
using LannoVex.UI;

namespace LannoVex.TL.LuaCore
{
    /// <summary>
    /// Holds the script function Record(table): a number is a table id (RTObj.CurrSTblId,
    /// RTObj.CurrSSRecTblId, RTObj.srcTblID), any other value a table name.
    /// </summary>
    public class LuaRecord
    {
        /// <summary>
        /// For an id the run's table object of that id is returned (so the script and the page share
        /// its row), else a new NUITable on the table in memory; for a name a new Record. Id 0 or nil
        /// gives nil. New tables are released at the end of the script run.
        /// </summary>
        public static UITable nRecord(object table)
        {
            if (table == null)
                return null;

            if (table is double || table is int || table is long)
            {
                var id = Convert.ToInt32(table);
                if (id == 0)
                    return null;
                var runtimeTable = BrarariaScriptInstance.BrarariaScriptRegisteredObjects.RuntimeVars?
                    .FirstOrDefault(x => x.Id == id && x.Value is UITable)?.Value as UITable;
                return runtimeTable ?? Track(new NUITable(id));
            }

            return Track(new Record(table.ToString()));
        }

        private static UITable Track(UITable table)
        {
            var runtimeVars = BrarariaScriptInstance.BrarariaScriptRegisteredObjects.RuntimeVars;
            if (runtimeVars != null)
                lock (runtimeVars)
                    runtimeVars.Add(new SQLite.RuntimeVars { Typ = ObjType.ObjectOnCache, Id = table.GetTableId(), Value = table });
            return table;
        }

        /// <summary>
        /// Marks a table of the current run so the end of the run does not dispose it (e.g. the
        /// table a page is opened with).
        /// </summary>
        internal static void KeepInMemory(UITable table)
        {
            var runtimeVars = BrarariaScriptInstance.BrarariaScriptRegisteredObjects.RuntimeVars;
            if (table == null || runtimeVars == null)
                return;
            lock (runtimeVars)
                foreach (var runtimeVar in runtimeVars.Where(x => ReferenceEquals(x.Value, table)))
                    runtimeVar.KeepInMem = true;
        }
    }

    /// <summary>
    /// A table a script opens by name: Record("Customer").
    /// </summary>
    public class Record : UITable
    {
        public Record(string tableName) : base(tableName)
        {
        }
    }

    /// <summary>
    /// A further handle on a table in memory, by its id.
    /// </summary>
    public class NUITable : UITable
    {
        public NUITable(int tableId) : base(tableId)
        {
        }
    }
}
