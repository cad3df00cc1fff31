/*
 * Holds task list rows. The base row holds entry number, process ID, type, status, subtype, linked
 * entry, descriptions, exception details and channel. The error variant adds processing time and
 * parameters, and the other variant adds master type and main action.
 */
using System;

namespace LannoVex
{
    public class UIReceivingTaskDataAccess
    {
        public int EntryNo { get; set; }
        public string ProcessID { get; set; }
        public int Type { get; set; }
        public int Status { get; set; }
        public string SubType { get; set; }
        public DateTime ProcessConfirmed { get; set; }
        public int LinkedTaskEntryNo { get; set; }
        public string Description1 { get; set; }
        public string Description2 { get; set; }
        public string ExceptionMessage { get; set; }
        public DateTime ExceptionDT { get; set; }
        public int Channel { get; set; }
    }


    public class UIReceivingErrorTaskDataAccess : UIReceivingTaskDataAccess
    {
        public DateTime Processed { get; set; }
        public string Parameters { get; set; }
    }


    public class UIOpenSeningDataAccess : UIReceivingTaskDataAccess
    {
        public int MasterType { get; set; }
        public int MainAction { get; set; }
    }
}
