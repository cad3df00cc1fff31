using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
#if __ANDROID__
using Android.Util;
#endif

// ReSharper disable once CheckNamespace
namespace LannoVex
{
    // ReSharper disable once InconsistentNaming
    internal class OnlineFieldRequest
    {
        private int _dataUpdateProcessCurrentFailureCount;
        private readonly int DataUpdateProcessMaxFailureCount = 5;

        public OnlineFieldRequest()
        {
            OnlineRows = new ConcurrentDictionary<long, OnlineRow>();
            RegisteredRows = new ConcurrentDictionary<long, int>();
        }



        // ReSharper disable once InconsistentNaming
        // ReSharper disable once CollectionNeverQueried.Global
        public List<OnlineFieldDefinitions> OnlineFieldBase { get; set; }
        public ConcurrentDictionary<long, OnlineRow> OnlineRows { get; set; }

        // Ist die Anzahl, wie oft eine bestimmte RowID angefragt wird, soll ermöglichen, dass
        // eine bestimmte RowID erst mit dem letzten Zugriff aus dem RowCachingSpace entfernt wird
        private ConcurrentDictionary<long, int> RegisteredRows { get; set; }

        public bool TryToAddNewRow(long rowId, Dictionary<string, long> currentVisibleFields)
        {
            if (currentVisibleFields.Count == 0)
                return false;

            RegisteredRows.AddOrUpdate(rowId, 1, (id, v) =>
            {
                v++;
                return v;
            });

            var newFieldRow = new OnlineRow
            {
                OnlineFields = OnlineFieldBase
                    .Where(x => currentVisibleFields.ContainsKey(x.FieldDefinition.FieldName))
                    .Select(x => new OnlineFieldDefinitions
                    {
                        FieldDefinition = new OnlineFieldDefinitions.FieldDef
                        {ExpiresAfterSec = x.FieldDefinition.ExpiresAfterSec, FieldName = x.FieldDefinition.FieldName},
                        LastOnlineUpdate = new DateTime(currentVisibleFields[x.FieldDefinition.FieldName],
                            DateTimeKind.Utc)
                    }).ToList()
            };

            if (OnlineRows.ContainsKey(rowId))
            {
                var exRow = OnlineRows[rowId];
                foreach (var field in newFieldRow.OnlineFields)
                {
                    if (exRow.OnlineFields.All(x => x.FieldDefinition.FieldName != field.FieldDefinition.FieldName))
                        exRow.OnlineFields.Add(field);
                }
            }

            return OnlineRows.TryAdd(rowId, newFieldRow);
        }

        /// <summary>
        /// Auf Basis des aktuell angezeigten RowID's und deren Felder erfolgt eine Statusabfrage
        /// (Es muss als Fragenparameter das Fields-Dictionary übergeben werden)
        /// </summary>
        /// <param name="currentVisibleFields"></param>
        /// <returns>True wenn Daten vorhanden, False wenn nicht </returns>
        public System.Collections.ObjectModel.ReadOnlyDictionary<string, bool> GetOnlineColumnsDataIsUpToDateState(
            Dictionary<string, long> currentVisibleFields)
        {

            if (OnlineFieldBase != null)
                return
                    new System.Collections.ObjectModel.ReadOnlyDictionary<string, bool>(
                        OnlineFieldBase.ToDictionary(x => x.FieldDefinition.FieldName,
                            x =>
                            {

                                var t = currentVisibleFields.FirstOrDefault(xx => xx.Key == x.FieldDefinition.FieldName);
                                var lastSync = new DateTime(t.Value, DateTimeKind.Utc);
                                return
                                    lastSync.AddSeconds(x.FieldDefinition.ExpiresAfterSec) >= DateTime.UtcNow;
                            }));
            return null;
        }

        public bool TryToRemoveRow(long key)
        {
            if (OnlineRows == null)
                return true;
            if (!OnlineRows.Any())
                return true;

            if (RegisteredRows.TryGetValue(key, out var x))
            {
                if (x - 1 == 0)
                    RegisteredRows.TryRemove(key, out x);
                else
                    return RegisteredRows.TryUpdate(key, x - 1, x);
            }

            return OnlineRows.TryRemove(key, out _);
        }


        public int TableNo { get; set; }
        public string VirtualTableName { get; set; }

        // ReSharper disable once InconsistentNaming
        public string TableNameWithCompany { get; set; }

        // ReSharper disable once InconsistentNaming
        // ReSharper disable once IdentifierTypo
        public string TableTechnicalCompanySuffix { get; set; }

        /// <summary>
        /// return value indicates if the update should still be processed
        /// </summary>
        /// <returns></returns>
        public bool DataUpdateProcessIsEnabled => _dataUpdateProcessCurrentFailureCount <= DataUpdateProcessMaxFailureCount;

        public void SetDataUpdateProcessCurrentFailureCount()
        {
            _dataUpdateProcessCurrentFailureCount++;
        }

        public void ResetDataUpdateProcessCurrentFailureCount()
        {
            _dataUpdateProcessCurrentFailureCount = 0;
        }
    }
}
