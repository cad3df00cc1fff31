using LannoVex.DL;
using LannoVex.SQLite;
using LannoVex.TaskManagement.Helper;
using System;
using static LannoVex.TaskManagement.Helper.TaskHelperObjects;

namespace LannoVex.internalTable
{
    internal class SysSendingTaskTriggerDefinition
    {
        /// <summary>
        /// EntryNo is numbered per Type: after each insert it becomes MAX(EntryNo)+1 within that
        /// Type, so the inserted value is overwritten.
        /// </summary>
        public static string DbTableTrigger = "\nCreate TRIGGER IF NOT EXISTS 'TR_SendingTask_EntryNo' AFTER INSERT ON 'SysSendingTask'\nBEGIN\n    UPDATE SysSendingTask SET EntryNo = (SELECT IFNULL(MAX(EntryNo), 0) + 1 FROM SysSendingTask WHERE Type = NEW.Type) WHERE rowid = NEW.rowid;\nEND";
    }
    /// <summary>
    /// Additional indices creation statements
    /// </summary>
    internal class SysSendingReceivingTaskIndicesCollection
    {
        public static System.Collections.Generic.List<string> AdditionalIndices = new System.Collections.Generic.List<string>
            {"CREATE INDEX IF NOT EXISTS \"SysSendingTask_EntryNo_Type_SubType\" ON \"SysSendingTask\"(\"EntryNo\",\"Type\", \"SubType\");"
            ,"CREATE INDEX IF NOT EXISTS \"SysSendingTask_Type_Status_SubType\" ON \"SysSendingTask\"(\"Type\", \"Status\", \"SubType\");"
            ,"CREATE INDEX IF NOT EXISTS \"SysSendingTask_Type_ReceivingTaskProcessingStatus_EntryNo\" ON \"SysSendingTask\"(\"Type\",\"ReceivingTaskProcessingStatus\", \"EntryNo\");"
            ,"CREATE INDEX IF NOT EXISTS \"SysReceivingTask_Type_Status_LinkedTaskEntryNo_LinkedTaskType_SubType\" ON \"SysReceivingTask\"(\"Type\", \"Status\", \"LinkedTaskEntryNo\", \"LinkedTaskType\",\"SubType\");"
            ,"CREATE INDEX IF NOT EXISTS \"SysSendingTask_Type_ReceivingTaskProcessingStatus_SubType\" ON \"SysSendingTask\"(\"Type\",\"ReceivingTaskProcessingStatus\", \"SubType\");"
            ,"CREATE INDEX IF NOT EXISTS \"SysReceivingTask_Type_SubType\" ON \"SysReceivingTask\"(\"Type\", \"SubType\");"
            ,"CREATE INDEX IF NOT EXISTS \"SysReceivingTask_Type_Status\" ON \"SysReceivingTask\"(\"Type\", \"Status\");"
            };
    }


    internal class SysSendingTask : SendingTaskBusinessEntityBase
    {

        public SysSendingTask()
        {
            DBVersion = UpgradeDb.CurrentUserDbVersion;

            // Only a hash of two GUIDs is kept, so OrgEntryRowId is a random int that can collide.
            string uniqEntryKey = string.Format("{0:n}{1:n}", Guid.NewGuid(), Guid.NewGuid());
            OrgEntryRowId = uniqEntryKey.GetHashCode();
        }

        public DateTime HeaderSent { get; set; }
        public DateTime HeaderReceived { get; set; }
        public DateTime DataOnBrarariaServer { get; set; }
        public DateTime DataReceived { get; set; }
        public DateTime Processed { get; set; }

        public DateTime ResendAfter { get; set; }

        public int ResendCount { get; set; }

        public string ExceptionMessage { get; set; }
        public DateTime ExceptionDT { get; set; }
        public byte[] Data { get; set; }

        public int DataLength { get; set; }

        public string Description1 { get; set; }
        public string Description2 { get; set; }
        public int ReceivingTaskProcessingStatus { get; set; }

        /// <summary>
        /// FileName variable is used to get or set the name of the file associated with the current instance.
        /// If a file name is provided, it will be used.
        /// If the sub type is data and the channel is download, a unique file name is generated.
        /// Otherwise, an empty string is used.
        /// </summary>
        public string FileName
        {
            get => _fileName;
            // An empty or null value is not stored as is: download data tasks get a 64-character
            // hex name and all others get "". SubType and Channel must already be set when this
            // runs.
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    if (SubType == TaskType.Data.ToString() && Channel == (int)ChannelType.Download)
                    {
                        _fileName = Guid.NewGuid().ToString("N") + Guid.NewGuid().ToString("N");
                    }
                    else
                    {
                        _fileName = "";
                    }
                }
                else
                {
                    _fileName = value;
                }
            }
        }

        public int Channel { get; set; }

        public string Parameters2 { get; set; }
        public string Parameters3 { get; set; }

        public string Company { get; set; }
        private string _fileName;

        ///*** Internal Fields used for DL operations***/
        public int DBVersion { get; set; }

        public string GroupTaskId { get; set; }
        public int OrgEntryRowId { get; set; }
    }

    internal abstract class SendingTaskBusinessEntityBase : ITaskIBusinessEntity
    {
        //entryNo - PK  - Internal (only here) 
        [PrimaryKey]
        public int EntryNo { get; set; }

        // ENUM => TYPE (x) subType(error,data,ping..)=> that is basically a batchType´ping´
        [PrimaryKey]
        [Indexed("SysSendingTask_Type_SubType_Status_Parameters", 0, 0)]
        public int Type { get; set; }

        [Indexed("SysSendingTask_Type_SubType_Status_Parameters", 0, 1)]
        public string SubType { get; set; }

        // Task Parameters/Settings // will be used for SyncType elegance V2.
        // in the old instance they associated a synctype with the ID of this task - supporting multiple task.
        // It us used supporting multiprocess setting
        [Indexed("SysSendingTask_Type_SubType_Status_Parameters", 0, 2)]
        public string Parameters { get; set; }

        //Task status - for example new, failed, completed or ignored
        [Indexed("SysSendingTask_Type_SubType_Status_Parameters", 0, 3)]
        public int Status { get; set; }

        public string ProcessID { get; set; }

        ///*** Internal Fields used for DL operations***/
        [Indexed("SysSendingTask_Index_LinkedTask", 0, 0)]
        public int LinkedTaskEntryNo { get; set; }

        [Indexed("SysSendingTask_Index_LinkedTask", 0, 1)]
        public int LinkedTaskType { get; set; }

    }

    /***************************************************** SYS RECEIVING TASK *****************************************************/

    internal class SysReceivingTask : TaskBusinessEntityBase
    {


        public SysReceivingTask()
        {
            DBVersion = UpgradeDb.CurrentUserDbVersion;
        }

        public DateTime HeaderSent { get; set; }
        public DateTime HeaderReceived { get; set; }
        public DateTime DataOnBrarariaServer { get; set; }
        public DateTime DataReceived { get; set; }
        public DateTime Processed { get; set; }

        public string ExceptionMessage { get; set; }
        public DateTime ExceptionDT { get; set; }

        public byte[] Data { get; set; }

        public string Description1 { get; set; }
        public string Description2 { get; set; }

        public string FileName { get; set; }
        public int Channel { get; set; }

        public int InternalRecursionCount { get; set; }

        public string Parameters2 { get; set; }
        public string Parameters3 { get; set; }

        public string Company { get; set; }

        ///*** Internal Fields used for DL operations***/
        public int DBVersion { get; set; }
    }

    internal class SysReceivingErrorTaskMirror : TaskBusinessEntityBase
    {
        public SysReceivingErrorTaskMirror()
        {
            DBVersion = UpgradeDb.CurrentUserDbVersion;
        }

        public DateTime HeaderSent { get; set; }
        public DateTime HeaderReceived { get; set; }
        public DateTime DataOnBrarariaServer { get; set; }
        public DateTime DataReceived { get; set; }
        public DateTime Processed { get; set; }

        public string ExceptionMessage { get; set; }
        public DateTime ExceptionDT { get; set; }

        /// <summary>
        /// Unlike SysReceivingTask, Data is kept as text here.
        /// </summary>
        public string Data { get; set; }

        public string Description1 { get; set; }
        public string Description2 { get; set; }

        public string FileName { get; set; }
        public int Channel { get; set; }

        public int InternalRecursionCount { get; set; }

        public string Parameters2 { get; set; }
        public string Parameters3 { get; set; }

        public string Company { get; set; }

        ///*** Internal Fields used for DL operations***/
        public int DBVersion { get; set; }
    }

    internal abstract class TaskBusinessEntityBase : ITaskIBusinessEntity
    {
        //entryNo - PK  - Internal (only here) 
        [PrimaryKey]
        public int EntryNo { get; set; }

        // ENUM => TYPE (x) subType(error,data,ping..)=> that is basically a batchType´ping´
        [PrimaryKey]
        public int Type { get; set; }

        public string SubType { get; set; }

        // Task Parameters/Settings // will be used for SyncType elegance V2.
        // in the old instance they associated a synctype with the ID of this task - supporting multiple task.
        // It us used supporting multiprocess setting
        public string Parameters { get; set; }

        //Task status - for example new, failed, completed or ignored
        public int Status { get; set; }

        public string ProcessID { get; set; }

        ///*** Internal Fields used for DL operations***/
        public int LinkedTaskEntryNo { get; set; }

        public int LinkedTaskType { get; set; }
    }


    internal class SysTransferTracking : SysTransferTrackingEntityBase
    {
        public SysTransferTracking()
        {
            DBVersion = UpgradeDb.CurrentUserDbVersion;
        }



        public string ProcessID { get; set; }
        public DateTime ProgressStart { get; set; }
        public DateTime ProgressEnd { get; set; }
        public byte[] Raw { get; set; }

        public string TmpLocalSourceFilePath { get; set; }

        public string ProcessError { get; set; }
        public int ProcessErrorCounter { get; set; }

        public DateTime RetryAfter { get; set; }

        ///*** Internal Fields used for DL operations***/
        public int DBVersion { get; set; }
    }

    /// <summary>
    /// A transfer is identified by direction, linked task and source entry together.
    /// </summary>
    internal abstract class SysTransferTrackingEntityBase : ISysTransTIBusinessEntity
    {
        [PrimaryKey]
        public int Dicrection { get; set; }

        [PrimaryKey]
        public int LinkedTaskEntryNo { get; set; }

        [PrimaryKey]
        public int SourceEntryNo { get; set; }

        public int Status { get; set; }

        public string FileName { get; set; }
    }
}
