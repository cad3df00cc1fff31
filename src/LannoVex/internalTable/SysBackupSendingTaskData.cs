/*
 * Stores backed-up sending-task data as bytes, keyed by file name, together with a registration
 * time.
 */
using LannoVex.SQLite;

namespace LannoVex.internalTable
{
    internal class SysBackupSendingTaskData : IBackupSendingTaskDataEntity
    {
        [LannoVex.SQLite.PrimaryKey]
        public string FileName { get; set; }

        public byte[] Data { get; set; }

        public long RegisteredAt { get; set; }
    }
}
