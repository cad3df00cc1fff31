/*
 * Entity contract that holds only a settable long RegisteredAt value.
 */
namespace LannoVex.internalTable
{
    internal interface IBackupSendingTaskDataEntity
    {
        long RegisteredAt { get; set; }
    }
}
