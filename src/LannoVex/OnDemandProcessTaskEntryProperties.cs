/*
 * Holds one task entry: entry number, type, process ID, status, linked task number and type,
 * subtype, channel, file name, three parameter strings, company, two descriptions and string data.
 */
namespace LannoVex
{
    public class OnDemandProcessTaskEntryProperties
    {
        public int EntryNo { get; set; }
        public int Type { get; set; }
        public string ProcessId { get; set; }
        public int Status { get; set; }
        public int LinkedTaskEntryNo { get; set; }

        public int LinkedTaskType { get; set; }
        public string SubType { get; set; }
        public int Channel { get; set; }
        public string FileName { get; set; }
        public string Parameters { get; set; }
        public string Parameters2 { get; set; }
        public string Parameters3 { get; set; }

        public string Company { get; set; }

        public string Description1 { get; set; }
        public string Description2 { get; set; }

        public string Data { get; set; }
    }
    
     public class TcpTransferParameter: OnDemandProcessTaskEntryProperties
    {
          /// <summary>
          /// This version number is the only member TcpTransferParameter adds; it inherits every
          /// other entry field.
          /// </summary>
          public int DBVersion { get; set; } 
    }
}
