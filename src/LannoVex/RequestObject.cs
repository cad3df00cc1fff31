/*
 * Holds one request entry: process ID, type, status, subtype, linked task number and type,
 * descriptions, exception message and time, channel, three parameter strings, a binary payload, a
 * message and a file name, plus confirmation and processing times.
 */
using System;

namespace LannoVex
{
    public class RequestObject
    {
        public string ProcessId { get; set; }
        public int Type { get; set; }
        public int Status { get; set; }
        public string SubType { get; set; }

        public DateTime ProcessConfirmed { get; set; }
        public int LinkedTaskEntryNo { get; set; }
        public int LinkedTaskType { get; set; }
        public string Description1 { get; set; }
        public string Description2 { get; set; }
        public string ExceptionMessage { get; set; }

        public DateTime ExceptionDT { get; set; }
        public int Channel { get; set; }
        public DateTime Processed { get; set; }

        public string Parameters { get; set; }

        public string Parameters2 { get; set; }

        public string Parameters3 { get; set; }

        /// <summary>
        /// Data is a byte array here, while the task entry properties class holds Data as a string.
        /// </summary>
        public byte[] Data { get; set; }

        public string Message { get; set; }
        public string FileName { get; set; }
    }
}
