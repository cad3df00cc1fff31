/*
 * Describes a table: names, company suffix, whether data is kept per company, version, indexes
 * keyed by number, columns keyed by name, triggers, captions, row limit, ignore flag and target
 * database.
 */
using System;
using System.Collections.Generic;

namespace LannoVex.SQLite
{

    internal class TableObject : ICloneable
    {
        /// <summary>
        /// MemberwiseClone is shallow, so the clone shares the Indexes, Columns, trigger and
        /// caption objects with the original.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }



        public string Name { get; set; }
        public string OrgName { get; set; }

        public string TechnicalCompanySuffix { get; set; }

        public bool DataPerCompany { get; set; }

        public double Version { get; set; }

        public Dictionary<int, IndexObject> Indexes { get; set; }
        public Dictionary<string, ColumnObject> Columns { get; set; }

        public TableTrigger TableTrigger { get; set; }

        public string VirtualTableName { get; set; }

        public List<CaptionMultiLanguage> CaptionML { get; set; }

        public int RowLimit { get; set; } = 0;

        public bool IgnoreChanges { get; set; } = false;
        public DatabaseType DatabaseTarget { get; set; }
    }
}
