/*
 * Plain record pairing an entry number with a type value.
 */
namespace LannoVex.TaskManagement.Sub_Processes
{
    class QueueingTasks
    {
        public int EntryNo { get; set; }
        public int Type { get; set; }
    }
}
