/*
 * Builds an encrypted export of open sending tasks and can upload a file over HTTP. On a new
 * thread, the export derives an AES key from the user device id and an IV from the user name, then
 * collects tasks with CollectAllDataTask. It writes them as XML through a Deflate stream into an
 * AES CryptoStream over a timestamped .mime file in the TaskDocumentCache temp folder. The path
 * goes to success, and any exception's message goes to failure.
 */
using System;
using System.Linq;
using System.IO;
using LannoVex.FileManager;
using LannoVex.DL;
using System.Collections.Generic;
using LannoVex.TaskManagement.Helper;
using LannoVex.internalTable;
using LannoVex.BL;
using LannoVex.Helper;
using LannoVex.RemoteManager.HttpConnector;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Xml;
using System.Text;

namespace LannoVex.UI
{
    public class UITaskEmergencyExtraction
    {
        /// <summary>
        /// The fourth entry pads short user names when the IV is built.
        /// </summary>
        protected string[] p = new string[4] { "PLACEHOLDER_PART_1", "PLACEHOLDER_PART_2", "PLACEHOLDER_PART_3", "PLACEHOLDER_PART_4" };

        public void CreateSendingFileFromOpenSyncDataTasks( Action<string> success, Action<string> failure)
        {
            CreateSendingFileFromOpenSyncDataTasks_internal(success, failure);
        }


        private void CreateSendingFileFromOpenSyncDataTasks_internal( Action<string> success, Action<string> failure)
        {
            // This runs on its own thread, so success and failure are invoked off the caller's
            // thread.
            new System.Threading.Thread(() =>
            {
                try
                {
                    var AUDID_TEXT = Session.GetInstance().BrarariaUserDeviceID;
                    // The key is the first 32 characters of the device id in Encoding.Default,
                    // copied into a zeroed 32-byte array. A shorter id leaves trailing zero bytes,
                    // and if the encoding yields more than 32 bytes, CopyTo throws.
                    byte[] key = new byte[32];

                    if (AUDID_TEXT.Length > 32)
                    {
                        AUDID_TEXT = AUDID_TEXT.Substring(0, 32);
                    }

                    System.Text.Encoding.Default.GetBytes(AUDID_TEXT).CopyTo(key, 0);


                    var UN_TEXT = Session.GetInstance().BrarariaInternalUser;
                    // BrarariaInternalUser is preferred, and the session's UN is used when it is
                    // null or empty, the same choice made for the UN attribute in the XML.
                    if (string.IsNullOrEmpty(UN_TEXT))
                    {
                        UN_TEXT = Session.GetInstance().UN;
                    }

                    //IV must be of 16 bytes
                    var IV_TEXT = UN_TEXT.Length < 16 ? UN_TEXT + p[3] : UN_TEXT;

                    // A name under 16 characters gets p[3] appended, then the text is cut to 16
                    // characters and up to 16 encoded bytes are copied, leaving the rest zero. For
                    // example, a 5-character ASCII name gives 5 name bytes followed by up to 11
                    // bytes from p[3].
                    byte[] iv = new byte[16];

                    if (IV_TEXT.Length > 16)
                    {
                        IV_TEXT = IV_TEXT.Substring(0, 16);
                    }

                    var ivBytes = System.Text.Encoding.Default.GetBytes(IV_TEXT);
                    Array.Copy(ivBytes, iv, Math.Min(ivBytes.Length, iv.Length));

                    var openSendingDataTask = CollectAllDataTask();

                    // No tasks, whether null or empty, ends in failure with the message "10000".
                    if (openSendingDataTask == null)
                    {
                        throw new Exception("10000");
                    }

                    if (!openSendingDataTask.Any())
                    {
                        throw new Exception("10000");
                    }

                    var destinationFilePath = Path.Combine(new FileManagement().GetTempFilePath("TaskDocumentCache"), string.Format("BrarariaMobileAppExport_{0:dd-MM-yyyy-hh-mm-ss}.mime", DateTime.Now));

                    using (AesManaged aesAlg = new AesManaged())
                    {
                        aesAlg.Key = key;
                        aesAlg.IV = iv;

                        // Create an encryptor to perform the stream transform.
                        var encryptor = aesAlg.CreateEncryptor(aesAlg.Key, aesAlg.IV);

                        // The streams are nested as file, then cipher, then compression. Disposing
                        // them inner first flushes the Deflate data, lets CryptoStream write its
                        // final padded block and then closes the file.
                        using (FileStream fileStream = new FileStream(destinationFilePath, FileMode.Create))
                        {
                            using (CryptoStream cryptoStream = new CryptoStream(fileStream, encryptor, CryptoStreamMode.Write))
                            {
                                using (DeflateStream deflateStream = new DeflateStream(cryptoStream, CompressionMode.Compress))
                                {
                                    WriteXmlInDeflateStream(openSendingDataTask, deflateStream);
                                }
                            }
                        }
                    }

                    success?.Invoke(destinationFilePath);
                }
                catch (Exception exception)
                {
                    failure?.Invoke(exception.Message);
                    Debugger.WriteLine("CreateSendingFileFromOpenSyncDataTasks_internal" + exception.Message);
                }
            }).Start();
        }
        
        /// <summary>
        /// Writes a root with a User element (AUDID and Base64 UTF-8 user name) and a Tasks element
        /// holding one Task per sending task. Company goes through
        /// ConvertCompanyNameToBase64ProtocolVersion1, descriptions are Base64 UTF-8, and empty
        /// values become empty attributes.
        /// </summary>
        private static void WriteXmlInDeflateStream(IEnumerable<SysSendingTask> openSendingDataTask, DeflateStream deflateStream)
        {
            using (XmlWriter writer = XmlWriter.Create(deflateStream))
            {

                writer.WriteStartDocument();
                writer.WriteStartElement("root");

                #region root
                writer.WriteStartElement("User");

                writer.WriteAttributeString("AUDID", Session.GetInstance().BrarariaUserDeviceID);

                //UN
                writer.WriteAttributeString("UN", Convert.ToBase64String(Encoding.UTF8.GetBytes((string.IsNullOrEmpty(Session.GetInstance().BrarariaInternalUser) ? Session.GetInstance().UN : Session.GetInstance().BrarariaInternalUser))));
                writer.WriteEndElement();

                //-----------------------------------------------------------------------------------------
                writer.WriteStartElement("Tasks");

                foreach (var sendingTask in openSendingDataTask)
                {
                    writer.WriteStartElement("Task");

                    writer.WriteAttributeString("EntryNo", sendingTask.EntryNo.ToString());
                    writer.WriteAttributeString("ProcessID", sendingTask.ProcessID);
                    writer.WriteAttributeString("Subtype", sendingTask.SubType);
                    writer.WriteAttributeString("Company", string.IsNullOrEmpty(sendingTask.Company) ? "" : UpgradeDbHelper.ConvertCompanyNameToBase64ProtocolVersion1(sendingTask.Company));
                    writer.WriteAttributeString("Description1", string.IsNullOrEmpty(sendingTask.Description1) ? "" : Convert.ToBase64String(Encoding.UTF8.GetBytes(sendingTask.Description1)));
                    writer.WriteAttributeString("Description2", string.IsNullOrEmpty(sendingTask.Description2) ? "" : Convert.ToBase64String(Encoding.UTF8.GetBytes(sendingTask.Description2)));


                    // Only SYNCDATA tasks carry a payload: the bytes from
                    // FileManagement.HandleDataPerFile, Base64-encoded, as CDATA inside Task.
                    if (sendingTask.SubType == TaskHelperObjects.TaskSubType.SYNCDATA.ToString())
                    {

                        writer.WriteCData(System.Convert.ToBase64String(FileManagement.HandleDataPerFile(sendingTask)));
                    }

                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
                //-----------------------------------------------------------------------------------------

                writer.WriteEndElement();
                #endregion

                writer.WriteEndDocument();
            }
        }

 
        /// <summary>
        /// Hands the file to HttpClientCommunicationManager.PutFileDirect and passes both callbacks
        /// through unchanged.
        /// </summary>
        public void UploadFilePerHttpToCustomerServer(string filePathName, Action<string> success, Action<string> failure)
        {
            new HttpClientCommunicationManager().PutFileDirect(filePathName, success, failure);
        }

        private List<SysSendingTask> CollectAllDataTask()
        {
            List<SysSendingTask> openSendingDataTask = new List<SysSendingTask>();

            // From protocol version 5 on, pending data is first moved into the sync database when
            // enabled. Tasks are then read from the sync database only, with
            // GetItemsTasksFor_Type_lessEqualStatus(1, 5).
            if (Session.GetInstance().EPRProtocolVersion >= 5)
            {
                if (UpgradeDb.CanActivateProcessingWithSynchronisationDb)
                {
                    Package_Management.Sub_Processes.CreatePackage.ReleaseOpenSendingPackages();
                    LocalDatabaseSwitch.GetInstance(SQLite.DatabaseType.Main).TransferIntoSyncDb();
                }

                var syncdataTasks = LocalDatabaseSwitch.GetInstance(SQLite.DatabaseType.Sync).GetItemsTasksFor_Type_lessEqualStatus<SysSendingTask>(1, 5);

                if (syncdataTasks != null)
                {
                    openSendingDataTask.AddRange(syncdataTasks);
                }
            }
            else
            {
                // Below version 5, GetItemsTasksFor_lessEqualStatus_SubType with 5 and SYNCDATA is
                // queried on the sync database when enabled and always on the main database, and
                // the two results are concatenated.
                if (UpgradeDb.CanActivateProcessingWithSynchronisationDb)
                {
                    openSendingDataTask.AddRange(LocalDatabaseSwitch.GetInstance(SQLite.DatabaseType.Sync).GetItemsTasksFor_lessEqualStatus_SubType<SysSendingTask>(5, TaskHelperObjects.TaskSubType.SYNCDATA.ToString()));
                }

                openSendingDataTask.AddRange(LocalDatabaseSwitch.GetInstance(SQLite.DatabaseType.Main).GetItemsTasksFor_lessEqualStatus_SubType<SysSendingTask>(5, TaskHelperObjects.TaskSubType.SYNCDATA.ToString()));
            }

            return openSendingDataTask;
        }
    }
}
