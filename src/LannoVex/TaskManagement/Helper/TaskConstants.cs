using static LannoVex.TaskManagement.Helper.TaskHelperObjects;

namespace LannoVex.TaskManagement.Helper
{
    /// <summary>
    /// Status of receiving and sending task rows, under the names of the processing code;
    /// the values are those of TaskHelperObjects.TaskStatus.
    /// </summary>
    internal static class TaskProcessingStatus
    {
        internal const int ReadyForSend = (int)TaskStatus.Released;
        /// <summary>Data on the server (DOAS), download running.</summary>
        internal const int Processing = (int)TaskStatus.DataOnBrarariaServer;
        /// <summary>Data is in the local database (channel 0 on arrival, channel 1 after the download).</summary>
        internal const int Downloaded = (int)TaskStatus.DataReceived, ProcessedInBackground = Downloaded;
        internal const int HasErrorsInProcessing = (int)TaskStatus.ProcessedError;
        internal const int Processed = (int)TaskStatus.ProcessedOK;
    }

    /// <summary>Same values as TaskProcessingStatus, as the HTTP transfer code names them.</summary>
    internal static class TaskState
    {
        internal const int Open = (int)TaskStatus.Open, ReadyToProcess = TaskProcessingStatus.Downloaded;
    }

    /// <summary>Task row type (T): 0 system, 1 data (sent requests and received data), 2 notification.</summary>
    internal static class TaskMessageType
    {
        internal const int System = (int)TaskType.System, Sending = (int)TaskType.Data, Receiving = (int)TaskType.Data;
        internal const int SendingForceNotificationKeepOpen = (int)TaskType.Notification;
    }

    /// <summary>SysTransferTracking.Status; 100 marks a transfer reset by the server.</summary>
    internal static class TransferState
    {
        internal const int New = 0, Processing = 1, Success = 2, ProcessingError = 3;
    }

    /// <summary>SysTransferTracking.Dicrection and the direction of HttpClientCommunicationManager.MainProcess.</summary>
    internal static class TransferDirection
    {
        internal const int Send = 10, Upload = Send, Receive = 20, Download = Receive, receiving = Receive;
    }

    /// <summary>Sending task channel whose body goes by HTTP and so needs a file name.</summary>
    internal static class ChannelType
    {
        internal const int Download = (int)TaskChannel.HTTP;
    }

    /// <summary>Lowest server protocol version (Session.EPRProtocolVersion) of a feature.</summary>
    internal static class ProtocolVersionType
    {
        /// <summary>Local changes are collected in a GROUPTASK ("G" tasks wait for their group).</summary>
        internal const int prot_1_0_9_18 = 1;
    }

    internal enum FeatureActivationWithProtocolVersion
    {
        /// <summary>Received data up to SYNCCOMP is applied in one transaction.</summary>
        BundlingPackagesWithLittleSize = 4
    }
}
