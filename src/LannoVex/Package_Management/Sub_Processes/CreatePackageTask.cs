/*
 * Turns a package's transaction rows into an XML sync-data payload and queues it as a sending
 * task. When protocol version 1 features are active, each payload is also tied to an open
 * GROUPTASK. ManageCreateCollectionTask reuses the open group task, or closes it and starts a new
 * one once the sum after its entry number passes 4194304. After the task is created, a callback
 * stamps the transactions with the new task's entry number and writes that number into the open
 * group task's Parameters2. _isMinimumVersion1 must be set before the group task is resolved,
 * because both that step and the callback read it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Linq;
using LannoVex.BL;
using LannoVex.internalTable;
using LannoVex.SQLite;
using LannoVex.TaskManagement;
using LannoVex.TaskManagement.Helper;
using LannoVex.Version_Management;
using static LannoVex.TaskManagement.Helper.TaskHelperObjects;
using LannoVex.DL;

namespace LannoVex.Package_Management.Sub_Processes
{
    internal class CreatePackageTask
    {
        /// <summary>
        /// Set again at the start of each WriteTaskPackage call, then read by
        /// ManageCreateCollectionTask and by the creation callback.
        /// </summary>
        private bool _isMinimumVersion1;
        internal void WriteTaskPackage(int sysPackageEntryNo)
        {
            // Must run before ManageCreateCollectionTask, which returns an empty group id when
            // this is false.
            _isMinimumVersion1 = VersionManager.CheckForFeatureActivatingWithProtocolVersion(1);
            var groupTask = ManageCreateCollectionTask();

            // Transactions whose linkedEntryNo equals the package entry number; each one becomes
            // one child element of the payload.
            var sysTransactions = LocalDatabaseSwitch.GetInstance(DatabaseType.Main).GetSysPackageTransactionsPerLinkedEntryNo<SysPackageTransactions>(sysPackageEntryNo);


            #region  Preparing data and creating Body
            var sysPackage = LocalDatabaseSwitch.GetInstance(DatabaseType.Main).GetSysPackagePerEntryNo<SysPackage>(sysPackageEntryNo).FirstOrDefault();

            // Falls back to an empty company name when no package row matches the entry number.
            string companyName = sysPackage == null ? "" : sysPackage.CompanyName;
            int _taskSubType = (int)TaskSubType.SYNCDATA;
            var syncDataObjectValues = new SyncDataObjectValues();
            syncDataObjectValues.Description = sysPackage.Description;
            syncDataObjectValues.Description2 = sysPackage.Description2;
            syncDataObjectValues.Company = companyName;
            // With protocol feature 2 active, the root also carries protocolVersion="6"; otherwise
            // only companyName is set. In both cases the children come from
            // BuildSysPackageTransactionElement.
            syncDataObjectValues.PackageValue = VersionManager.CheckForFeatureActivatingWithProtocolVersion(2) ?
                new XElement("SysPackage",
                    new XAttribute("companyName", companyName),
                    new XAttribute("protocolVersion", 6),
                    sysTransactions.Select(BuildSysPackageTransactionElement)
                ).ToString() :
                new XElement("SysPackage",
                    new XAttribute("companyName", companyName),
                    sysTransactions.Select(BuildSysPackageTransactionElement)
                ).ToString();
            syncDataObjectValues.GroupTaskId = groupTask;

            #endregion

            // The callback receives lastEntryNo and links the package's transactions and the open
            // group task to that task entry.
            TaskManager.CreateSendingTaskInternal((TaskSubType)_taskSubType, syncDataObjectValues, BuildRandomProcessId(18, false),
                (int lastEntryNo) =>
                {
                    // Sets LinkedDataTaskEntryNo to lastEntryNo on every transaction whose
                    // linkedEntryNo is this package, so the rows record which data task carried
                    // them.
                    LocalDatabaseSwitch.GetInstance(DatabaseType.Main).SimpleBulkUpdate(typeof(SysPackageTransactions), sysTransactions.Count(),
                        new List<BulkUpdateObjValues>()
                        {
                            new BulkUpdateObjValues() { IsWhere = true, Name = "linkedEntryNo",Value = sysPackageEntryNo},
                            new BulkUpdateObjValues(){ Name = "LinkedDataTaskEntryNo",Value = lastEntryNo}
                        }

                        ,true);

                    /// added for GROUPTask
                    /// adding last entryNO from Sending To Parameteres2 field of "GROUPTASK" with "OPEN" status

                    if (_isMinimumVersion1)
                    {

                        // Looks up the open group task again, using the same type, subtype, status
                        // and "OPEN" filter that ManageCreateCollectionTask uses; it throws if
                        // none matches.
                        SysSendingTask removeTaskParameters = LocalDatabaseSwitch.GetInstance(DatabaseType.Main)
                        .GetItemsTasksPer_Type_SubType_Status_Parameters<SysSendingTask>(
                        1,
                        TaskSubType.GROUPTASK.ToString(),
                        (int)TaskStatus.Open,
                        "OPEN").FirstOrDefault();

                        if (removeTaskParameters == null)
                            throw new Exception("writeTaskPackage Exception:  could not find expected open GROUPTASK");


                        // Parameters2 of the open group task holds the entry number of the most
                        // recent data task added to the group.
                        removeTaskParameters.Parameters2 = lastEntryNo.ToString();

                        LocalDatabaseSwitch.GetInstance(DatabaseType.Main).UpdateItem(removeTaskParameters);

                    }
                }, null);
        }

        /// <summary>
        /// Reads all public instance properties by reflection into a name/value map. The element
        /// gets modBy as an attribute and one child per remaining property, except the five
        /// excluded keys. Below protocol version 2, a JPG virtual column forces base64 for the
        /// value fields.
        /// </summary>
        private XElement BuildSysPackageTransactionElement(SysPackageTransactions openTransactionEntry)
        {
            var allProps = openTransactionEntry.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public)
                .ToDictionary(prop => prop.Name, prop => prop.GetValue(openTransactionEntry, null));
            var forceBase64Convert = false;
            //performance gain
            if (Session.GetInstance().EPRProtocolVersion < 2)
            {
                // The mapping lookup happens only when the row has a columnID; otherwise
                // forceBase64Convert stays false.
                var columnId = allProps.FirstOrDefault(x => x.Key == "columnID").Value;
                if (columnId != null)
                {
                    var tableName = allProps.FirstOrDefault(x => x.Key == "tableName").Value;

                    var tableMappingColumn = LocalDatabaseSwitch.GetInstance(DatabaseType.Main).GetMapping((string)tableName).Columns.FirstOrDefault(x => x.Name == (string)columnId);
                    if (tableMappingColumn != null)
                    {
                        forceBase64Convert = tableMappingColumn.VirtualColumnType == (int)VirtualColumnType.JPG;
                    }
                }
            }
            // linkedEntryNo, LinkedDataTaskEntryNo, pkJson and remoteProcessed are left out of the
            // payload, and modBy appears only as an attribute.
            return new XElement("SysPackageTransactions", new XAttribute("modBy", allProps["modBy"].ToString()), allProps.Where(x => x.Key != "linkedEntryNo" && x.Key != "modBy" && x.Key != "LinkedDataTaskEntryNo" && x.Key != "pkJson" && x.Key != "remoteProcessed").Select(x => CreateElement(x, forceBase64Convert)));
        }

        /// <summary>
        /// valueBefore and valueAfter go through base64/CDATA encoding, and null gives an empty
        /// element. pkXml is parsed and inserted as its own XML element under its own root name.
        /// Every other property becomes a text element, or an empty one when null.
        /// </summary>
        private XElement CreateElement(KeyValuePair<string, object> x, bool forceBase64Convert)
        {
            switch (x.Key)
            {
                case "valueBefore":
                case "valueAfter":
                    if (x.Value == null)
                    {
                        return new XElement(x.Key);
                    }
                    return CreateXElementFromByteArray(x, forceBase64Convert);
                case "pkXml":
                    return XElement.Parse(GetValueFromByteArray(x.Value));
                default:
                    return x.Value == null ? new XElement(x.Key) : new XElement(x.Key, GetValueFromByteArray(x.Value));
            }
        }

        /// <summary>
        /// Uses base64 inside CDATA with isBase64="true" when the session protocol is 2 or higher,
        /// when the UTF-8 text holds a control character, or when forced. For example, bytes for
        /// "a\tb" contain char 9, so they are sent as base64. Otherwise the UTF-8 text goes into
        /// CDATA unchanged.
        /// </summary>
        private static XElement CreateXElementFromByteArray(KeyValuePair<string, object> x, bool forceBase64Convert)
        {
            if (Session.GetInstance().EPRProtocolVersion >= 2
                || CheckInvalidCharacters(Encoding.UTF8.GetString(x.Value as byte[]))
                || forceBase64Convert)
            {
                return new XElement(x.Key, new XAttribute("isBase64", true), x.Value != null ? new XCData(Convert.ToBase64String(x.Value as byte[])) : null);
            }
            else
            {
                return new XElement(x.Key, x.Value != null ? new XCData(Encoding.UTF8.GetString(x.Value as byte[])) : null);
            }
        }

        /// <summary>
        /// byte[] is decoded as UTF-8, and a bool becomes lowercase "true"/"false" (true → "true").
        /// Anything else uses its own ToString.
        /// </summary>
        private string GetValueFromByteArray(object value)
        {
            if (value is byte[] byteValue)
            {
                return Encoding.UTF8.GetString(byteValue);
            }
            else if (value is bool boolValue)
            {
                return boolValue.ToString().ToLower();
            }
            else
            {
                return value.ToString();
            }
        }

        /// <summary>
        /// Returns the group task id the new data task belongs to, or "" when protocol version 1
        /// features are inactive. With no open group task, it creates one under a new random
        /// process id. With one open, it reuses that task's GroupTaskId unless the sum for tasks
        /// after its entry number exceeds 4194304.
        /// </summary>
        private string ManageCreateCollectionTask()
        {
            if (!_isMinimumVersion1)
                return "";

            if (LocalDatabaseSwitch.GetInstance(DatabaseType.Main).GetItemsSendingTaskCountFor_Type_SubType_Status_Parameters<SysSendingTask>(
                1,
                TaskSubType.GROUPTASK.ToString(),
                (int)TaskStatus.Open,
                "OPEN") == 0)
            {
                var groupTask = BuildRandomProcessId(18, false);

                if (!TaskManager.CreateSendingTaskInternal(TaskSubType.GROUPTASK, groupTask, null, null, null))
                {
                    throw new Exception("could not create GROUPTASK");
                }
                return groupTask;
            }
            else
            {
                var removeTaskParameters = LocalDatabaseSwitch.GetInstance(DatabaseType.Main)
                .GetItemsTasksPer_Type_SubType_Status_Parameters<SysSendingTask>(
                1,
                TaskSubType.GROUPTASK.ToString(),
                (int)TaskStatus.Open,
                "OPEN").FirstOrDefault();

                if (removeTaskParameters == null) throw new Exception("could not find open group task");
                // The threshold is strict: a sum of exactly 4194304 still reuses the current
                // group.
                if (LocalDatabaseSwitch.GetInstance(DatabaseType.Main).GetSysSendingTasksGreaterThanEntryNoBuildSum(removeTaskParameters.EntryNo) > 4194304)
                {
                    // Changing Parameters to "CLOSED" means the "OPEN" lookups here and in the
                    // creation callback no longer match the old group, so they find the newly
                    // created one.
                    removeTaskParameters.Parameters = "CLOSED";
                    LocalDatabaseSwitch.GetInstance(DatabaseType.Main).UpdateItem<SysSendingTask>(removeTaskParameters);

                    var groupTask = BuildRandomProcessId(18, false);

                    if (!TaskManager.CreateSendingTaskInternal(TaskSubType.GROUPTASK, groupTask, null, null, null))
                    {
                        throw new Exception("could not create GROUPTASK");
                    }

                    return groupTask;
                }
                return removeTaskParameters.GroupTaskId;
            }
        }

        /// <summary>
        /// Returns true if any character with code 0–31 is present, including tab, line feed and
        /// carriage return; an empty string returns false.
        /// </summary>
        private static bool CheckInvalidCharacters(string value)
        {
            for (int i = 0; i < 32; i++)
            {
                if (value.Contains((char)i))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
