using System;

// ReSharper disable once CheckNamespace
namespace LannoVex
{
    // ReSharper disable once InconsistentNaming
    internal class OnlineFieldDefinitions
    {
        /// <summary>
        /// Das Datum des letzten Updates dieser einzelnen Spalte (bei einem update abfrage, bei initialwert kommt der RowRequest ts)
        /// </summary>
        public DateTime LastOnlineUpdate { get; set; }

        /// <summary>
        /// FieldDef is a struct, so reading this property returns a copy; setting a member on that
        /// copy leaves the stored value unchanged.
        /// </summary>
        public FieldDef FieldDefinition { get; set; }

        internal struct FieldDef
        {
            public string FieldName { get; set; }
            /// <summary>
            /// Compared against LastOnlineUpdate in seconds; 0 makes the field stale as soon as its
            /// update time has passed.
            /// </summary>
            public long ExpiresAfterSec { get; set; }
        }
    }
}
