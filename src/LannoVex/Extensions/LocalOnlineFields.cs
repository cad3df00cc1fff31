/*
 * Builds requests for online field values. For each table request, it selects rows that need an
 * update and were not requested in the last 10 seconds, then groups rows whose
 * CompareRequiredFields match. Each group becomes one table entry; its rows are stamped with the
 * request time and reported to TableDataManager. All entries are then serialized to XML, with
 * base64 identifiers and primary-key values, and passed to RemotingTasks. The file also forwards
 * response XML for processing and deletes pending sending tasks of type 10 with status 1.
 */
using LannoVex;
using LannoVex.DL;
using LannoVex.Extensions;
using LannoVex.Helper;
using LannoVex.internalTable;
using LannoVex.SQLite;
using LannoVex.UI;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace LannoVex.Extensions
{
    internal static class LocalOnlineFields
    {
        public static void CreateOnlineRequestXml(IReadOnlyCollection<OnlineFieldRequest> onlineFieldRequests)
        {
            // A null or empty collection sends nothing.
            if (onlineFieldRequests == null)
                return;

            if (!onlineFieldRequests.Any())
                return;

            var onlineFieldRequestDefinition = new OnlineFieldRequestDefinition
            {
                Tables = new List<OnlineFieldRequestDefinition.Table>()
            };
            var comparer = new OnlineRowComparer();
            foreach (var onlineFieldRequest in onlineFieldRequests)
            {
                if (onlineFieldRequest.OnlineRows == null) continue;

                // A row qualifies if it was never requested (MinValue) or was last requested more
                // than 10 seconds ago. For example, a row stamped 12:00:00 UTC qualifies again
                // after 12:00:10.
                foreach (var rowGroup in onlineFieldRequest.OnlineRows
                             .Where(x => x.Value.UpdateRequired && (x.Value.RequestDt == DateTime.MinValue ||
                                                                    x.Value.RequestDt != DateTime.MinValue &&
                                                                    x.Value.RequestDt.AddSeconds(10d) < DateTime.UtcNow))
                             .GroupBy(x => x.Value, comparer))
                {
                    // The table name is base64-encoded twice. The company comes from the suffix
                    // with "$" removed. The field list comes from the group's first row.
                    onlineFieldRequestDefinition.Tables.Add(new OnlineFieldRequestDefinition.Table
                    {
                        TableNameWithCompany = ConvertToBase64(ConvertToBase64(onlineFieldRequest.TableNameWithCompany)),
                        Company = String.IsNullOrEmpty(onlineFieldRequest.TableTechnicalCompanySuffix) ? ""
                                : UpgradeDbHelper.ConvertCompanyNameFromBase64(onlineFieldRequest.TableTechnicalCompanySuffix.Replace("$", "")),
                        TableNo = onlineFieldRequest.TableNo,
                        Fields = rowGroup.FirstOrDefault().Value.UpdateRequiredFields.Select(x => x.FieldDefinition.FieldName).ToList(),
                        VirtualTableName = onlineFieldRequest.VirtualTableName,
                        RowIds = rowGroup.Select(x => x.Key).ToList()
                    });
                    // GroupBy has already buffered its source, so changing RequestDt here does not
                    // affect the grouping. The stamp keeps these rows out of requests for the next
                    // 10 seconds.
                    rowGroup.AsParallel().ForAll(obj =>
                    {
                        obj.Value.RequestDt = DateTime.UtcNow;
                    });

                    // Uses the row IDs of the table entry just added.
                    TableDataManager.OnlineFieldRequestInstancesSendInvalidColumnsForRowIds(
                        onlineFieldRequest.TableNameWithCompany, 
                        onlineFieldRequestDefinition.Tables.Last().RowIds,
                        rowGroup.FirstOrDefault().Value.UpdateRequiredFields.Select(x => x.FieldDefinition.FieldName).ToList());
                }
            }

            if (onlineFieldRequestDefinition.Tables.Any())
            {
                // Output shape: Tables holds one Tbl per entry with id, comp and no attributes, an
                // fld element per field, and a Row per found row. Each Row contains fld elements
                // named by column, whose text is the base64 of the value's string form.
                RemotingTasks.CreateOnlineFieldRequestMessage(new XElement("Tables", onlineFieldRequestDefinition.Tables.Select(
                    singleTable => new XElement("Tbl", new XAttribute("id", singleTable.TableNameWithCompany),
                                                        new XAttribute("comp", singleTable.Company),
                                                        new XAttribute("no", singleTable.TableNo),
                        singleTable.Fields.Select(fld => new XElement("fld", new XAttribute("id", fld))),
                        GetPkColumns(singleTable).Where(x => x != null).Select(r => new XElement("Row",
                        r.Select(rec => new XElement("fld", new XAttribute("id", rec.columnName), ConvertToBase64(rec.Value.ToString())))
                        ))))).ToString());

            }
        }

        /// <summary>
        /// Returns one list per row ID, or null where the row is not found. Those nulls are
        /// filtered out before serialization.
        /// </summary>
        private static IEnumerable<List<pkColRealNameObject>> GetPkColumns(OnlineFieldRequestDefinition.Table tbl)
        {
            using (var tempTbl = new UITable(tbl.VirtualTableName))
            {
                // ToList runs every lookup before the using block disposes the UITable; a lazy
                // query would run after disposal.
                return tbl.RowIds.Select(x =>
                {
                    if (!tempTbl.GetRowPerRowId(x))
                        return null;
                    return tempTbl.CurrentPkColumnsWithValueAndRealColName();
                }).ToList();
            }
        }

        /// <summary>
        /// UTF-8 bytes, then base64; for example, "abc" becomes "YWJj".
        /// </summary>
        private static string ConvertToBase64(string val)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(val));
        }

        internal static void ProcessOnlineFieldResponseXml(this string xmlBase64Sting)
        {
            TaskManagement.Sub_Processes.ProcessReceivingTask.ProcessOnlineFieldDataUpdate(xmlBase64Sting);
        }

        /// <summary>
        /// Deletes sending tasks whose Type is 10, Status is 1 and Parameters equal the given table
        /// name.
        /// </summary>
        internal static void RemoveAllOpenOnlineFiledRequestsFromSendingTask(string tableNameWithCompany)
        {
            var openRequestsForTable = DL.LocalDatabaseSwitch.GetInstance(DatabaseType.Sync)
                .GetItemsTasks<SysSendingTask>()
                .Where(x => x.Type == 10 && x.Status == 1 && x.Parameters == tableNameWithCompany);

            foreach (var sysSendingTask in openRequestsForTable)
            {
                DL.LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).Delete(sysSendingTask);
            }
        }

        /// <summary>
        /// Same as the overload above, but for every table.
        /// </summary>
        internal static void RemoveAllOpenOnlineFiledRequestsFromSendingTask()
        {
            var allOpenRequests = DL.LocalDatabaseSwitch.GetInstance(DatabaseType.Sync)
                .GetItemsTasks<SysSendingTask>().Where(x => x.Type == 10 && x.Status == 1);

            foreach (var sysSendingTask in allOpenRequests)
            {
                DL.LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).Delete(sysSendingTask);
            }
        }
    }

    internal class OnlineRowComparer : IEqualityComparer<OnlineRow>
    {
        public bool Equals(OnlineRow x, OnlineRow y)
        {
            // Rows are equal only if their CompareRequiredFields match element by element, in
            // order.
            return x.CompareRequiredFields.SequenceEqual(y.CompareRequiredFields);
        }

        public int GetHashCode(OnlineRow x)
        {
            // A constant hash places every row in one bucket, so Equals alone decides the
            // grouping.
            return 1;
        }
    }
}
