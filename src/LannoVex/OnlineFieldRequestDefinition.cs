/*
 * Lists tables, each with virtual and company-qualified names, company, table number, field names
 * and row IDs.
 */
using System.Collections.Generic;

namespace LannoVex
{
    internal class OnlineFieldRequestDefinition
    {
        internal class Table
        {
            public string VirtualTableName { get; set; }
            public string TableNameWithCompany { get; set; }
            public string Company { get; set; }
            public int TableNo { get; set; }
            /// <summary>
            /// Fields and RowIds start as null, so callers must assign both lists.
            /// </summary>
            public List<string> Fields { get; set; }
            public List<long> RowIds { get; set; }
        }

        public List<Table> Tables { get; set; }
    }
}
