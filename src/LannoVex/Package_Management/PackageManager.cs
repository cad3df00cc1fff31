/*
 * Turns a single table-row change into a PackageManagerObj and passes a batch of them on to be
 * stored as an outgoing package. BuildPackageManagerObj reads the table name, key values, current
 * row and trace data from the given BaseTable, and runs the before and after values through
 * FormatValue. WriteChangesInDb hands the batch to CreatePackage and then queues the UI
 * sending-task notification on the main background queue. The batch must not be empty, because
 * CreateSendingPackage throws on an empty list.
 */
using System;
using System.Collections.Generic;

using LannoVex.DAL;
using LannoVex.DL;
using LannoVex.internalTable;
using LannoVex.Package_Management.Sub_Processes;
using LannoVex.SQLite;
using LannoVex.TaskManagement.BackgroundProcessingQueue;
using LannoVex.THC;

using Newtonsoft.Json;

namespace LannoVex.Package_Management
{
    internal static class PackageManager
    {
        /// <summary>
        /// cm may be null for row-level actions; column name and ID then become empty strings and
        /// ignoreChanges becomes false.
        /// </summary>
        internal static PackageManagerObj BuildPackageManagerObj(BaseTable currTbl, TableMapping.Column cm,
            PackageManagerObj.SubAction sA, object valBefore, object valAfter, bool calledFromScript = false, string traceTblName = "", bool runTrigger = false)
        {
            return new PackageManagerObj
            {
                currentMemTableID = currTbl.TableInternalId,
                subAction = sA,
                IsMain = !(sA == PackageManagerObj.SubAction.SetValue || sA == PackageManagerObj.SubAction.Validate),
                virtualTableName = currTbl.GetTableConstructor().VirtualTableName,
                tableID = UpgradeDbHelper.ConvertTechnicalCompanySuffixFromBase64(currTbl.GetTableConstructor().Name,currTbl.GetTableConstructor().TechnicalCompanySuffix),
                virtualColumnName = (cm != null ? cm.VirtualColumnName : ""),
                columnID = (cm != null ? cm.Name : ""),
                pkObj = currTbl.GetCurrentPkColumnsWithValueAndRealColName(),
                valueBefore = FormatValue(valBefore, cm, true),
                valueAfter = FormatValue(valAfter),
                orgRecObj = currTbl.GetCurrentRowAsDict(),
                modBy = (calledFromScript == true ? PackageManagerObj.modifyBy.script : PackageManagerObj.modifyBy.user),
                ignoreChanges = cm?.IgnoreChanges ?? false,
                TraceTblName = traceTblName,
                PKTColumnExist = currTbl.TableHasPktColumn(),
                PKTValue = currTbl.GetPktColumnValue(),
                RunTrigger = runTrigger
            };
        }

        internal static object FormatValue(object val, TableMapping.Column col = null, bool isValueBefore = false)
        {
            // A blob's previous content is replaced by an empty string, but only for valueBefore
            // with a known column. Calls without a column leave blobs unchanged.
            if (isValueBefore && col != null && col.VirtualColumnType == (int)TableMapping.Column.ValueType.Blob)
            {
                return "";
            }
            if (val == null)
            {
                return null;
            }
            if (val is DateTime time)
            {
                // DateTime values are converted with NAVTicks and are not stored as DateTime.
                return DateTimeHelperGlobal.NAVTicks(time);
            }
            if (val is double value)
            {
                // ToString uses the current culture, so the comma is swapped for a period. For
                // example, 1.5 printed as "1,5" under a comma-decimal culture is stored as "1.5".
                return value.ToString().Replace(",", ".");
            }
            return val;
        }

        internal static void WriteChangesInDb(List<PackageManagerObj> releaseChanges)
        {
            // The package rows are written synchronously before the notification is queued, so the
            // counts raised later already include this package.
            new CreatePackage().CreateSendingPackage(releaseChanges);

            // The event method is passed as a delegate to the background queue at medium priority
            // and is not invoked inline here.
            TaskBackgroundSwitch.GetInstance(DatabaseType.Main).SaveProcessInQueue(
                UiPackageManagerAccess.FireSendingUpdateTaskCreatedEvent,
                PqMsgPriority.Medium);
        }
    }
}
