using LannoVex.TaskManagement.Helper;

namespace LannoVex.TaskManagement.Sub_Processes
{
    /// <summary>
    /// Task row type as int, under the names of the sync checks and the HTTP transfer code:
    /// every one of them is the data type (1) of TaskHelperObjects.TaskType.
    /// </summary>
    internal static class TaskType
    {
        internal const int Data = (int)TaskHelperObjects.TaskType.Data, ReceivingTask = Data, Task = Data;
    }
}
