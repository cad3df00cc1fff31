// Stand-in for the barcode scanner plug-in (ZXing.Mobile): no camera; the device stand-in program supplies the scanned text.
using System.Threading.Tasks;

namespace ZXing.Mobile
{
    public class MobileBarcodeScanner
    {
        static TaskCompletionSource<Result> _pending;
        static string _queued;

        /// <summary>Raised when the app opens the scanner; the device program then calls <see cref="Feed"/>.</summary>
        public static event Action ScanRequested;

        /// <summary>True while a scan waits for its text.</summary>
        public static bool IsScanning => _pending != null;

        public static void Initialize(Android.App.Application application)
        {
        }

        /// <summary>Completes when the device program feeds a text; null text is a cancelled scan (result null).</summary>
        public Task<Result> Scan()
        {
            if (_queued != null)
            {
                var text = _queued;
                _queued = null;
                return Task.FromResult(ToResult(text));
            }
            _pending = new TaskCompletionSource<Result>(TaskCreationOptions.RunContinuationsAsynchronously);
            var task = _pending.Task;
            ScanRequested?.Invoke();
            return task;
        }

        /// <summary>Hook for the device program: the scanned text (null = cancel). Fed before a scan, it answers the next one.</summary>
        public static void Feed(string text)
        {
            var pending = _pending;
            _pending = null;
            if (pending != null)
                pending.SetResult(ToResult(text));
            else
                _queued = text;
        }

        static Result ToResult(string text) => text == null ? null : new Result(text, null, null, BarcodeFormat.QR_CODE);
    }
}
