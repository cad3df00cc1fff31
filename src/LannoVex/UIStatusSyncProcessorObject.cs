/*
 * Holds sync progress state: sending count, download and processing progress as floats with active
 * flags, a percentage mode, the request subtype, the last download value, a request type to check,
 * and flags for finished sending, cancelling, TCP close and successful completion.
 */
namespace LannoVex
{
    internal class UIStatusSyncProcessorObject
    {
        public int Sending { get; set; }

        public float Downloading { get; set; }
        public bool IsDownloading { get; set; }

        public float Processing { get; set; }
        public bool IsProcessing { get; set; }

        public bool IsInCanceling { get; set; }

        public bool ProcessingAsPercentage { get; set; }

        public string RequestSubType { get; set; }

        public bool SendingFinished { get; set; }

        public bool CancelCalled { get; set; }

        public bool TcpCloseEventWasCalled { get; set; }
    
        public bool SyncCompleteProcessedSuccessful { get; set; }

        public long LastDownload { get; set; }
    
        public int RequestTypeNeedStatusCheck { get; set; }

    }
}
