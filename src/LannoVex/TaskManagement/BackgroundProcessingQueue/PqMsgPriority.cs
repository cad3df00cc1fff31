/*
 * Queue message priorities from High to None; High is 0, so default(PqMsgPriority) is High.
 */
namespace LannoVex.TaskManagement.BackgroundProcessingQueue
{
    public enum PqMsgPriority
    {
        High,

        Medium,

        Low,

        None,
    }
}
