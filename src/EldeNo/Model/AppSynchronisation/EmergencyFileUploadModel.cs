/*
 * Uploads one file over HTTP for emergency support and shows its progress as text that grows line
 * by line in a view. ShowView sets the window and close-button captions, makes the view visible
 * and starts StartTransfer on a new task. StartTransfer clears the status text and then adds
 * start, success or failure lines through SetMessageText while UploadFilePerHttpToCustomerServer
 * reports back through its callbacks. Every outcome, including an exception thrown by the upload
 * call itself, ends by showing the close button. StarSingleFileTransfer runs the same upload
 * without touching any of this state and passes only the outcome to the caller's delegates.
 */
using System;
using LannoVex.UI;

namespace EldeNo.Model.AppSynchronisation
{
    public class EmergencyFileUploadModel : BaseModel
    {
        private string _uploadStatusText;
        public string UploadStatusText
        {
            get => _uploadStatusText;
            set
            {
                _uploadStatusText = value;
                NotifyPropertyChanged(nameof(UploadStatusText));
            }
        }

        private bool _emergencyFileUploadIsVisible;
        public bool EmergencyFileUploadIsVisible
        {
            get => _emergencyFileUploadIsVisible;
            private set
            {
                _emergencyFileUploadIsVisible = value;
                NotifyPropertyChanged(nameof(EmergencyFileUploadIsVisible));
            }
        }

        public string EmergencyFileUploadGridViewCloseButtonText { get; set; }
        public string EmergencyFileUploadGridViewWindowText { get; set; }

        private bool _emergencyFileUploadGridViewCloseButtonVisibility;

        public bool EmergencyFileUploadGridViewCloseButtonVisibility
        {
            get => _emergencyFileUploadGridViewCloseButtonVisibility;
            private set
            {
                _emergencyFileUploadGridViewCloseButtonVisibility = value;
                NotifyPropertyChanged(nameof(EmergencyFileUploadGridViewCloseButtonVisibility));
            }
        }

        /// <summary>
        /// Runs inside the task that ShowView starts, so the status lines and the close button
        /// change after ShowView has already returned.
        /// </summary>
        private void StartTransfer(string filePathAndName)
        {
            try
            {
                // Clearing first keeps only this run's lines. Because SetMessageText puts a
                // newline before each text, the status then begins with an empty line.
                UploadStatusText = "";
                SetMessageText($"#### Upload start: {DateTime.Now} ####");

                new UITaskEmergencyExtraction().UploadFilePerHttpToCustomerServer(filePathAndName,
                    transferredFileName =>
                    {
                        // The success callback gets the name the file was stored under, which is
                        // shown so it can be quoted to support.
                        SetMessageText($"#### Upload finished successful: {DateTime.Now} ####");
                        SetMessageText(Environment.NewLine);
                        SetMessageText("#### Important filename for the support: " + transferredFileName + " ####");
                        SetMessageText(Environment.NewLine);
                        EmergencyFileUploadGridViewCloseButtonVisibility = true;
                    },
                    exceptionMessage =>
                    {
                        SetMessageText("#### Upload not successful, message: " + exceptionMessage + " ####");
                        // A failure reported through the callback shows the close button the same
                        // way a success does, so the view can always be closed.
                        EmergencyFileUploadGridViewCloseButtonVisibility = true;
                    });
            }
            catch (Exception e)
            {
                // This catch handles exceptions thrown synchronously by the upload call and
                // reports them in the same format as the failure callback.
                SetMessageText("#### Upload not successful, message: " + e.Message + " ####");
                EmergencyFileUploadGridViewCloseButtonVisibility = true;
            }
        }

        public void ShowView(string filePathAndName)
        {
            EmergencyFileUploadGridViewCloseButtonText = Brararia.AppTranslation.DataBaseTextConstant.CLOSE;
            EmergencyFileUploadGridViewWindowText = Brararia.AppTranslation.DataBaseTextConstant.EMERGENCYDATAEXPORT;
            EmergencyFileUploadIsVisible = true;

            // The task is started and not awaited, so errors are seen only as status text and
            // never by the caller.
            new System.Threading.Tasks.Task(() => { StartTransfer(filePathAndName); }).Start();
        }

        /// <summary>
        /// Only hides the view. A running upload keeps going and its text stays until the next
        /// StartTransfer clears it.
        /// </summary>
        public void HideView()
        {
            EmergencyFileUploadIsVisible = false;
        }

        /// <summary>
        /// Each text is added after a newline. Starting from "", adding "A" and then "B" gives
        /// "\nA\nB", and a call with Environment.NewLine adds a blank line.
        /// </summary>
        private void SetMessageText(string text)
        {
            UploadStatusText = UploadStatusText + Environment.NewLine + text;
        }

        /// <summary>
        /// Fire and forget: the stored file name is thrown away before success is called, and a
        /// null success or failure delegate is skipped because of the ?.Invoke calls.
        /// </summary>
        public static void StarSingleFileTransfer(string filePathAndName, Action success, Action<string> failure)
        {
            new System.Threading.Tasks.Task(() =>
            {
                try
                {
                    new UITaskEmergencyExtraction().UploadFilePerHttpToCustomerServer(filePathAndName,
                        _ => { success?.Invoke(); },
                        exceptionMessage => { failure?.Invoke(exceptionMessage); });
                }
                catch (Exception e)
                {
                    failure?.Invoke(e.Message);
                }
            }).Start();
        }
    }
}
