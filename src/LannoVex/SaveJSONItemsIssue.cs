/*
 * Records an issue found for a data member and row, together with that row's key values.
 */
using System.Collections.Generic;

namespace LannoVex
{
    public class SaveJSONItemsIssue
    {
        public string DataMember { get; set; }
        public int RowToDo { get; set; }
        public string Issue { get; set; }
        public List<LannoVex.SQLite.pkColRealNameObject> PKValues { get; set; }
    }
}
