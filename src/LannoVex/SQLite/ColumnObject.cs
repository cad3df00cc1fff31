/*
 * Describes one table column: name, .NET type, key and auto-increment flags, collation, string
 * length limit, capitalisation flag, default value, validate trigger, captions per language,
 * virtual name and type, option captions, and online expiry settings.
 */
using System;
using System.Collections.Generic;

namespace LannoVex.SQLite
{

    internal class ColumnObject
    {
        public string Name { get; set; }

        public Type ColumnType { get; set; }

        public bool IsPK { get; set; }

        public string Collation { get; set; }

        public int MaxStringLength { get; set; }

        public bool IsAutoInc { get; set; }

        public bool InputWithCapitalLetter { get; set; }

        public object DefaultValue { get; set; }

        /// <summary>
        /// Holds the OnValidate trigger text for this column.
        /// </summary>
        public TableFieldTrigger TblFieldTrigger { get; set; }

        public List<CaptionMultiLanguage> CaptionML { get; set; }

        public string VirtualColumnName { get; set; }

        public int VirtualColumnType { get; set; }

        public bool IgnoreChanges { get; set; }

        public List<OptionMLCaption> DynNAVOptionML { get; set; }

        public bool IsOnline { get; set; } = false;

        public long ExpiresAfterSec { get; set; } = 0;
    }
}
