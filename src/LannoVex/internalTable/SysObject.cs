/*
 * Defines persisted object rows keyed by type, object name and version, a helper shape carrying
 * the same identity fields, and a list container of SysObject rows.
 */
using LannoVex.DL;
using LannoVex.SQLite;


namespace LannoVex.internalTable
{
    /*** define as helper classes*/

    internal class SysObjectHelper
    {
        public int Type { get; set; }

        public string ObjectName { get; set; }

        public int Version { get; set; }

        public int ToDo { get; set; }

        //also used for the dataTable name!!!!
        public string name { get; set; }

        public bool isDataPerCompany { get; set; }
    }

    internal class SysObject : ObjBusinessEntityBase
    {
        /// <summary>
        /// New instances are stamped with the current user database version, so freshly created
        /// rows record the schema they were written under.
        /// </summary>
        public SysObject()
        {
            DBVersion = UpgradeDb.CurrentUserDbVersion;
        }

        public byte[] MetaData { get; set; }

        public int DBVersion { get; set; }
    }

    internal abstract class ObjBusinessEntityBase : IObjIBusinessEntity
    {
        [PrimaryKey]
        public int Type { get; set; }

        /// <summary>
        /// The name is part of the three-column composite key, and its length is capped at 255.
        /// </summary>
        [PrimaryKey]
        [MaxLength(255)]
        public string ObjectName { get; set; }

        [PrimaryKey]
        public int Version { get; set; }
    }

    //should not be statefull !!
    internal class AppObjects
    {
        /// <summary>
        /// Starts with an empty list, so _AppObjects is non-null on a new instance.
        /// </summary>
        public AppObjects()
        {
            _AppObjects = new System.Collections.Generic.List<SysObject>();
        }

        public System.Collections.Generic.List<SysObject> _AppObjects { get; set; }
    }
}
