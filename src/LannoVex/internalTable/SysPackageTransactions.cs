using LannoVex.DL;
using LannoVex.SQLite;

namespace LannoVex.internalTable
{
    internal class SysPackageTransactions : SPTBusinessEntityBase
    {
        public SysPackageTransactions()
        {
            DBVersion = UpgradeDb.CurrentUserDbVersion;
        }
        // subAction - Add (create), Change (modify), Delete
        public int subAction { get; set; }

        // tableName
        [MaxLength(255)]
        public string tableName { get; set; }

        // tableIDVal
        [Indexed("rebuildRow", 0, 1)]
        public string tableID { get; set; }

        // detailed xml package for complex packages return values
        public byte[] pkXml { get; set; }

        // ColumnName
        [MaxLength(255)]
        public string columnName { get; set; }

        /// <summary>
        /// A column ID is a unique identifier of a column.In opposition to the columnName that can change in any time,the columnID is constant.
        /// In brararia a columnID is generated from the object name combined with an incremental counter of the objects fields
        /// </summary>
        [Indexed("rebuildRow", 0, 2)]
        [MaxLength(255)]
        public string columnID { get; set; }

        // Value before change
        public byte[] valueBefore { get; set; }

        // Value after change
        public byte[] valueAfter { get; set; }

        // original record to verify 
        public byte[] orgRec { get; set; }

        /// <summary>
        /// default - user that synced from device
        /// </summary>
        [MaxLength(255)]
        public string modBy { get; set; }

        //json from NAV
        [Indexed("rebuildRow", 0, 3)]
        public byte[] pkJson { get; set; }

        /// <summary>
        /// remoteProcessed leads the rebuildRow index, followed by tableID, columnID and pkJson.
        /// </summary>
        [Indexed("rebuildRow", 0, 0)]
        public bool remoteProcessed { get; set; }

        /*** Internal Fields used for DL operations***/
        public int DBVersion { get; set; }
        /// <summary>
        /// Only the runTrigger column name is shown, and it is still serialised into outgoing
        /// packages because it is not excluded.
        /// </summary>
        public bool runTrigger { get; set; }

    }

    internal abstract class SPTBusinessEntityBase : SPTIBusinessEntityBase
    {
        //entryNo - PK  - Internal (only here) 
        [PrimaryKey]
        [AutoIncrement]
        [Indexed("SysPackageTransactions_Index_linkedEntryNo_entryNo", 0, 1)]
        public int entryNo { get; set; }

        /// <summary>
        /// Paired with entryNo in the index so a package's records can be read in insertion order.
        /// </summary>
        [Indexed("SysPackageTransactions_Index_linkedEntryNo_entryNo", 0, 0)]
        public int linkedEntryNo { get; set; }

        /// <summary>
        /// Stays 0 until the record is packaged; afterwards it holds the sending task entry number.
        /// </summary>
        public int LinkedDataTaskEntryNo { get; set; }
    }

}
