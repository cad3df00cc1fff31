/*
 * Task entity: type, entry number, string subtype and parameters, status with a process ID, and
 * the linked task's entry number and type.
 */
using System;

namespace LannoVex.internalTable
{
    internal interface ITaskIBusinessEntity 
    {
        int Type { get; set; }
        int EntryNo { get; set; }

        string SubType { get; set; }
        string Parameters { get; set; }

        int Status { get; set; }
        string ProcessID { get; set; }

        int LinkedTaskEntryNo { get; set; }
        int LinkedTaskType { get; set; }
    }
}
