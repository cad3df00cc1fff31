using System;
using System.Collections.Generic;
using System.Linq;

// ReSharper disable once CheckNamespace
namespace LannoVex
{
    /// <summary>
    /// Ist das RowObjekt, welches die Columnstatus bzw die Tabellenrow hält
    /// </summary>
    internal class OnlineRow
    {
        public OnlineRow()
        {
            // MinValue means the row has never been requested.
            RequestDt = DateTime.MinValue;
        }

        public List<OnlineFieldDefinitions> OnlineFields { get; set; }
        public DateTime RequestDt { get; set; }

        /// <summary>
        /// Bezeichnet die UpdateAnforderungen der einzelenen Felder
        /// </summary>
        /// <value><c>true</c> if update required; otherwise, <c>false</c>.</value>
        public bool UpdateRequired => OnlineFields.Any(x => x.LastOnlineUpdate.AddSeconds(x.FieldDefinition.ExpiresAfterSec) < DateTime.UtcNow);

        /// <summary>
        /// A field is stale once LastOnlineUpdate plus ExpiresAfterSec lies before now in UTC, e.g.
        /// updated at 10:00:00 with 60 s expires after 10:01:00.
        /// </summary>
        public IEnumerable<OnlineFieldDefinitions> UpdateRequiredFields =>
            OnlineFields.Where(x => x.LastOnlineUpdate.AddSeconds(x.FieldDefinition.ExpiresAfterSec) < DateTime.UtcNow);

        /// <summary>
        /// The same staleness rule as UpdateRequiredFields, but only the field definitions are
        /// returned.
        /// </summary>
        public IEnumerable<OnlineFieldDefinitions.FieldDef> CompareRequiredFields =>
            OnlineFields.Where(x => x.LastOnlineUpdate.AddSeconds(x.FieldDefinition.ExpiresAfterSec) < DateTime.UtcNow).Select(x=>x.FieldDefinition);

        public void  ColumnLastOnlineUpdate(List<string> columns, DateTime dateTime)
        {
            // The list is locked while timestamps are written, so writers that also lock it cannot
            // interleave.
            lock (OnlineFields)
            {
                foreach (var field in OnlineFields)
                {
                    // Names match by exact, case-sensitive comparison.
                    if (columns.Contains(field.FieldDefinition.FieldName))
                        field.LastOnlineUpdate = dateTime;
                }
            }
        }
    }
}
