using LannoVex.DL;
using LannoVex.SQLite;

namespace LannoVex.internalTable
{
    internal class SysPackage : SPBusinessEntityBase
    {
        public enum packageStatus { New, packageReady }

        /// <summary>
        /// Every new package row is stamped with the current user DB schema version.
        /// </summary>
        public SysPackage()
        {
            DBVersion = UpgradeDb.CurrentUserDbVersion;
        }

        public int MainAction { get; set; }

        [MaxLength(255)]
        public string Description { get; set; }

        [MaxLength(255)]
        public string Description2 { get; set; }

        [MaxLength(255)]
        public string CompanyName { get; set; }

        ///*** Internal Fields used for DL operations***/
        public int DBVersion { get; set; }
    }

    /// <summary>
    /// EntryNo is not auto-increment, so callers have to assign a unique value.
    /// </summary>
    internal abstract class SPBusinessEntityBase : SPIBusinessEntityBase
    {
        //EntryNo - PK  - Internal (only here) 
        [PrimaryKey]
        public int EntryNo { get; set; }

        // STATUS -  unprocessed, processed - means it is created and queued for sending or created by received package
        [Indexed("SysPackage_Index_Status", 0, 0)]
        public int Status { get; set; }
    }
}
