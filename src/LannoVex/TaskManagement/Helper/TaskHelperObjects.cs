/*
 * Holds shared helpers and types for task messaging. These are a random process-id generator, a
 * map from long JSON property names to the short names used by MessageObject.DataObject, and the
 * enums for task status, type, subtype and channel. The DTO classes carry the short names, and
 * JsonDataObject names the list property of MessageObject.
 */
using System;
using System.Linq;
using LannoVex.Helper;
namespace LannoVex.TaskManagement.Helper
{
    internal class HttpChannelEventArgs : EventArgs
    {
        public int Direction { get; set; }

        public HttpChannelEventArgs(int direction)
        {
            Direction = direction;
        }
    }

    internal class TaskHelperObjects
    {
        private static Random random = new Random();

        public const string JsonDataObject = "dataObj";

        internal static string BuildRandomProcessId(int maxLength = 18, bool toUpper = false)
        {
            const string chars = "ABCDEFGHJKLMNOPQRSTUVWXYZabcdefghijkmnopqrstuvwxyz0123456789";
            // Random is not thread-safe, so draws are taken under a lock on the shared instance.
            string s1;
            lock (random) {
                s1 = new string(Enumerable.Repeat(chars, maxLength).Select(s => s[random.Next(s.Length)]).ToArray());
            }
            if (!toUpper) {
                return s1;
            }
            else {
                return s1.ToUpper();
            }            
        }

        /// <summary>
        /// Case-sensitive map from a long property name to the short name used as a DataObject
        /// property; for example, "entryNo" becomes "eN". Any name not listed, including
        /// differently cased ones such as "EntryNo", yields an empty string rather than an error.
        /// </summary>
        internal static string PropertyMapper(string propName)
        {
            switch (propName) {
                case "success":
                    return "su";
                case "entryNo":
                    return "eN";
                case "status":
                    return "s";
                case "type":
                    return "T";                   
                case "linkedTaskEntryNo":
                    return "lTEN";
                case "linkedTaskType":
                    return "lTT";
                case "channel":
                    return "c";
                case "subType":
                    return "sT";
                case "processID":
                    return "pID";
                case "filename":
                    return "fN";
                case "message":
                    return "Msg";
                case "parameters":
                    return "Pm";
                case "description1":
                    return "D1";
                case "description2":
                    return "D2";
                case "parameters2":
                    return "Pm2";
                case "parameters3":
                    return "Pm3";
                case "company":
                    return "COMP";                       
                default:
                    return "";
            }
        }

        internal class DeleteServerFileResponseObject
        {
            public int dc { get; set; }

            public bool su { get; set; }

            public int eN { get; set; }
        }

        /// <summary>
        /// Values are compared numerically elsewhere. Status &gt; Open means any status other than
        /// Open, Reseted included, counts as ready to send.
        /// </summary>
        public enum TaskStatus
        {
            Open = 0,
            Released = 1,
            HeaderSent = 2,
            /// <summary>
            /// Sending task of a GROUPTASK: not sent on its own (only Released is sent) until
            /// UNGROUPTASKS releases it; HeaderSent is never set on sending tasks.
            /// </summary>
            WAITING_FOR_GROUP = 2,
            HeaderReceived = 3,
            DataOnBrarariaServer = 4,
            DataReceived = 5,
            Processing = 6,
            ProcessedError = 7,
            ProcessedOK = 8,
            Reseted = 100
        }

        /// <summary>
        /// SVR and INTERNAL sit far above the other values. DocumentReceivingProcessStyle.Transfer
        /// is defined from Data, so both equal 1.
        /// </summary>
        public enum TaskType
        {
            System = 0,
            Data = 1,
            Notification = 2,
            OnlineFieldRequest = 10,
            Undefined = 1000,
            SVR = 10000000,
            INTERNAL = 10000001,
        }

        /// <summary>
        /// These numbers are unrelated to TaskSubTypeIncoming even where names repeat: SYNCDATA is
        /// 10001 here and 5 there. Values must not be cast between the two enums. SendingTask
        /// parses these names from strings.
        /// </summary>
        public enum TaskSubType
        {
            INITREQ = 10000,
            SYNCDATA = 10001,
            DOAS = 10002,
            SYNCREQ = 10003,
            GROUPTASK = 10004,
            ONLINEFIELDUPDATE = 10005,

            ACK = 20000,
            PROCESSED = 20002,

            REQ_TENTRY_D = 30000,
            ProcessTaskEntryNotifyError = 30003,

            ERROR = 30004,

            PWCHANGEREQ = 40000,
            RESETREQ = 50000,
            RECONNECT = 60000,
            SENDRECVONLY = 70000,
            CHECK = 2,
            DELSRVFL = 3,
            ProcessError = 100000,
            RENEWDB = 100001

        }

        public enum TaskSubTypeIncoming
        {
            SYNCCOMP = 0,
            INITCOMP = 1,
            RESET = 2,
            TABLEINIT = 3,
            TABLEUPDATE = 4,
            SYNCDATA = 5,
            ERROR = 6,
            DOAS = 7,
            REQ_TENTRY_D = 8,
            REQ_TENTRY_N = 9,
            PROCESSING = 10,
            PROCESSED = 11,
            UNGROUPTASKS = 12,
            TASKCOMMAND = 13,


        }

        public enum TaskChannel
        {
            TCP = 0,
            HTTP = 1,
        }

        public enum DocumentReceivingProcessStyle
        {
            Transfer = (int)TaskType.Data,
        }

        public enum ReceivingTaskProcessingStatus
        {
            Undefined = 0,
            ReadyForProcessing = 1,
            AlreadyProcessed = 2,
        }
        /// <summary>
        /// The constructor fills dataObj with an empty list, so a fresh message can be appended to
        /// without a null check. The property name equals JsonDataObject.
        /// </summary>
        internal class MessageObject
        {
            public MessageObject()
            {
                this.dataObj = new System.Collections.Generic.List<TaskHelperObjects.MessageObject.DataObject>();
            }

            public int dc { get; set; }

            public System.Collections.Generic.List<TaskHelperObjects.MessageObject.DataObject> dataObj { get; set; }

            /// <summary>
            /// The property names are the values PropertyMapper returns, one property for each of
            /// its mappings.
            /// </summary>
            internal class DataObject
            {
                public bool su { get; set; }

                public int eN { get; set; }

                public int s { get; set; }

                public int T { get; set; }

                public int lTEN { get; set; }

                public int lTT { get; set; }

                public int c { get; set; }

                public string sT { get; set; }

                public string pID { get; set; }

                public string fN { get; set; }

                public string Msg { get; set; }

                public string Pm { get; set; }

                public string D1 { get; set; }

                public string D2 { get; set; }

                public string Pm2 { get; set; }

                public string Pm3 { get; set; }

                public string COMP { get; set; }
            }
        }
    }
}
