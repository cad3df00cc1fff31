/*
 * Uploads a zip file to a fixed HTTP endpoint and reports progress, the server's answer, or
 * cancellation through caller-supplied callbacks, optionally deleting the file afterwards. A
 * WebClient subclass turns off keep-alive, write buffering and timeouts for each request. The
 * active client is held in a property so CancelUpload can reach it; the completion handler
 * disposes and clears it on every path that reaches it. The server answers with JSON holding a
 * "success" flag and a base64-encoded "message".
 */
using System;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using LannoVex.SQLite;
using LannoVex.UI;
using Newtonsoft.Json.Linq;

namespace LannoVex.Extensions
{
    /// <summary>
    /// Result object passed to the uploadResult and cancelingDone callbacks.
    /// </summary>
    public class UploadResult
    {
        public bool Success { get; set; }
        public string Message { get; set; }
    }

    /// <summary>
    /// Adjusts every request this client creates.
    /// </summary>
    internal class HttpUploaderToBrarariaNavWebClient : WebClient
    {
        protected override WebRequest GetWebRequest(Uri address)
        {
            var request = base.GetWebRequest(address);
            if (request is HttpWebRequest httpRequest)
            {
                httpRequest.KeepAlive = false;
                // Streams the body instead of buffering the whole file in memory first.
                httpRequest.AllowWriteStreamBuffering = false;
                // -1 is an infinite timeout, so neither the connection nor reads and writes ever
                // time out.
                httpRequest.ReadWriteTimeout = (httpRequest.Timeout = -1);
            }
            return request;
        }
    }

    public class HttpFileToBrarariaNavUploader
    {
        /// <summary>The support upload service (app data and crash report archives).</summary>
        public static string UploadUrl = "https://appdata.example/AppData/Upload.aspx";

        /// <summary>
        /// One client per uploader instance; starting a second upload replaces the reference to the
        /// first.
        /// </summary>
        private HttpUploaderToBrarariaNavWebClient WebClient { get; set; }

        public void CancelUpload()
        {
            // Does nothing when no upload is active. A cancelled upload finishes through
            // UploadFileCompleted with Cancelled set.
            WebClient?.CancelAsync();
        }

        public void UploadFileToBrarariaNav(HttpUploadFileSubtype httpUploadFileSubtype, string filePathName, Action<string> currentGuiUploadProgress, Action<UploadResult> uploadResult, Action<UploadResult> cancelingDone, string uploadingProcessText,
            string cancelFinishedText, bool purgeFile = true, string bodyText = "empty")
        {
            // Highest percentage reported so far. It is shared with the progress handler, so the
            // GUI sees each percentage at most once and never a lower one.
            long guiUploadPercentage = -1;
            try
            {
                // Checks only that the name contains ".zip" anywhere, so "a.zip.bak" passes. The
                // exception is reported through uploadResult by the outer catch.
                if (!Path.GetFileName(filePathName).Contains(".zip"))
                    throw new Exception("upload file type can only be zip!");

                WebClient = new HttpUploaderToBrarariaNavWebClient();

                WebClient.Headers.Add("UploadSubtype", httpUploadFileSubtype.ToString());
                WebClient.Headers.Add("OS", "Android");
                // The body text travels base64-encoded in a header; the default is "empty".
                WebClient.Headers.Add("BODY", Convert.ToBase64String(Encoding.UTF8.GetBytes(bodyText)));
                WebClient.UploadFileAsync(new Uri(UploadUrl), filePathName);
                // Throws for a missing file, which lands in the outer catch. The length also
                // serves as the progress divisor when the client reports no total.
                var fileLength = new FileInfo(filePathName).Length;

                WebClient.UploadProgressChanged += (sender, e) =>
                {
                    try
                    {
                        if (currentGuiUploadProgress != null)
                        {
                            // Integer division floors the result. For example, 5,000 of 20,000
                            // bytes gives 25, which is inserted into uploadingProcessText at {0}.
                            var percentage = e.BytesSent * 100 /
                                             (e.TotalBytesToSend > 0 ? e.TotalBytesToSend : fileLength);
                            if (percentage > guiUploadPercentage)
                            {
                                guiUploadPercentage = percentage;
                                currentGuiUploadProgress(string.Format(uploadingProcessText, percentage));
                            }
                        }
                    }
                    catch
                    {
                    }
                };

                WebClient.UploadFileCompleted += (sender, e) =>
                {
                    try
                    {
                        // Cancellation goes only to cancelingDone, with the current time filling
                        // {0} of cancelFinishedText, and it returns before the shared cleanup at
                        // the end.
                        if (e.Cancelled)
                        {
                            cancelingDone?.Invoke(new UploadResult
                            {
                                Success = false,
                                Message = string.Format(cancelFinishedText, DateTime.Now.ToLongTimeString())
                            });
                            WebClient?.Dispose();
                            WebClient = null;
                            if (purgeFile)
                                DeleteZipFile(filePathName);
                            return;
                        }

                        // "success" is parsed as a bool and "message" is decoded from base64 as
                        // UTF-8. A null result triggers no callback.
                        if (e.Result != null)
                        {
                            JObject brarariaRemoteServer = JObject.Parse(Encoding.UTF8.GetString(e.Result));
                            uploadResult?.Invoke(new UploadResult
                            {
                                Success = bool.Parse(brarariaRemoteServer["success"].ToString()),
                                Message = Encoding.UTF8.GetString(
                                    Convert.FromBase64String(brarariaRemoteServer["message"].ToString()))
                            });
                            if (purgeFile)
                                DeleteZipFile(filePathName);
                        }
                    }
                    catch (TargetInvocationException ex)
                    {
                        if (uploadResult != null)
                        {
                            if (ex.InnerException != null)
                            {
                                // For network errors, the message combines the WebException status
                                // with its inner exception text.
                                if (ex.InnerException is WebException wEx)
                                {
                                    uploadResult(new UploadResult
                                    {
                                        Success = false,
                                        Message = $"{wEx?.Status}; {wEx.InnerException}"
                                    });
                                }
                                else
                                {
                                    uploadResult(new UploadResult
                                    {
                                        Success = false,
                                        Message = ex.InnerException.Message
                                    });
                                }
                            }
                            else
                            {
                                uploadResult(new UploadResult { Success = false, Message = ex.Message });
                            }
                        }
                        if (purgeFile)
                            DeleteZipFile(filePathName);
                    }
                    catch (WebException wEx)
                    {
                        // Reports only the status name, for example "ConnectFailure".
                        uploadResult?.Invoke(new UploadResult { Success = false, Message = wEx.Status.ToString() });
                        if (purgeFile)
                            DeleteZipFile(filePathName);
                    }
                    catch (Exception exe)
                    {
                        uploadResult?.Invoke(new UploadResult { Success = false, Message = exe.Message });
                        if (purgeFile)
                            DeleteZipFile(filePathName);
                    }
                    // Releases the client after success or any handled error, so a later
                    // CancelUpload finds nothing to cancel.
                    WebClient?.Dispose();
                    WebClient = null;
                };
            }
            catch (Exception ex)
            {
                // Covers failures before the upload starts, such as the zip-name check or a
                // missing file.
                uploadResult.Invoke(new UploadResult
                {
                    Success = false,
                    Message = ex.Message
                });
            }
        }

        /// <summary>
        /// Any deletion error is swallowed so cleanup never replaces the upload result already
        /// reported.
        /// </summary>
        private void DeleteZipFile(string filePathName)
        {
            try
            {
                if (File.Exists(filePathName))
                {
                    File.Delete(filePathName);
                }
            }
            catch
            {
            }
        }
    }
}
