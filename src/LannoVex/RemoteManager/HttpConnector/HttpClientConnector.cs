/*
 * Connects local sending tasks and async data requests to the HTTPS server, creating one
 * CustomContentTransferClient per call. Every request carries the same session credential set:
 * user name plain and base64, password, base64 instance name and message type. Uploads send these
 * as a compressed JSON list in a POST body, and downloads send them as GET query parameters. Group
 * tasks are first bundled into a deflate-compressed XML temp file, which is read and then deleted.
 * Results come back through the caller's callbacks, either from the transfer client or from the
 * catch blocks here when setup fails.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using LannoVex.BL;
using LannoVex.DL;
using LannoVex.Extensions.Contracts;
using LannoVex.Extensions.Contracts.Base;
using LannoVex.FileManager;
using LannoVex.Helper;
using LannoVex.internalTable;
using LannoVex.SQLite;
using LannoVex.TaskManagement;
using LannoVex.TaskManagement.BackgroundProcessingQueue;
using LannoVex.TaskManagement.Helper;
using LannoVex.TaskManagement.Sub_Processes;
using Newtonsoft.Json;
using System.Net;
using System.Xml;
using LannoVex.Extensions;
using TCPIPSocketCommunication;

namespace LannoVex.RemoteManager.HttpConnector
{
	class HttpClientConnector
	{
		/// <summary>
		/// ResetClient is raised for a 205 reply.
		/// </summary>
		public enum HttpState
		{
			Success,
			Failure,
			ResetClient
		}

		public enum MsgType
		{
			File,
			Async,
			XmlBody
		}

		/// <summary>
		/// Serialized as a JSON object with the properties "parm" and "val".
		/// </summary>
		private class TransferParms
		{
			public string parm { get; set; }
			public object val { get; set; }
		}

		#region static
		static string GetHttpServerAddress()
		{
			var server = Session.GetInstance().ServerName;
			if (server.Contains(":"))
			{
				server = (server.StartsWith("[") ? "" : "[") + server + (server.EndsWith("]") ? "" : "]");
			}
			return $"https://{server}:{Session.GetInstance().HttpServerPort}{Session.GetInstance().ServerInstanceName}{Session.GetInstance().TenantId}";
		}
		#endregion


		/// <summary>
		/// The five session entries always come first and the extra entries follow in their given
		/// order. A null or empty extension adds nothing, and a List allows repeated names.
		/// </summary>
		private static List<TransferParms> AddTransferParameter(MsgType type, IReadOnlyCollection<TransferParms> extendedParameter)
		{

			var transferList = (new List<TransferParms> { new TransferParms{parm = "un_base64",	val = Convert.ToBase64String(Encoding.UTF8.GetBytes(Session.GetInstance().UN)) },
				new TransferParms { parm = "un", val = Session.GetInstance().UN },
				new TransferParms { parm = "pw", val = Session.GetInstance().PW },
				new TransferParms{ parm = "INB64".ToLower(), val = TCPMessageManager.EncodeToBase64(Session.GetInstance().InstanceName ) },
				new TransferParms{ parm = "type", val = type.ToString().ToLower() }
			});

			if (extendedParameter != null && extendedParameter.Any())
			{
				transferList.AddRange(extendedParameter);
			}
			return transferList;
		}

		/// <summary>
		/// The whole file is read into memory and base64-encoded before the POST starts.
		/// Synchronous errors, such as a missing file, reach finalAction as Failure here. Errors
		/// during the send are reported by the client's own callback.
		/// </summary>
		internal void PutRemoteData(string orgFilePathName, string serverUploadFileName, MsgType type, Action<HttpState, Exception, CustomContentTransferClient> finalAction)
		{
			var transferClient = new CustomContentTransferClient(CustomContentTransferClientType.Post);
			try
			{
				transferClient.FinalActionUpload = finalAction;
				if (!transferClient.IsCanceled)
					transferClient.PostAsync(new Uri(GetHttpServerAddress()), ByteArrayHelper.CompressStringToByteArray(JsonConvert.SerializeObject(AddTransferParameter(type, new List<TransferParms>
				{
					new TransferParms{ parm = "name", val = serverUploadFileName },
					new TransferParms{ parm = "content", val = Convert.ToBase64String(File.ReadAllBytes(orgFilePathName)) },
				}))));
			}
			catch (Exception ex)
			{
				finalAction.Invoke(HttpState.Failure, ex, transferClient);
			}
		}

		/// <summary>
		/// Uploads the sending task whose EntryNo equals transfer.LinkedTaskEntryNo. Group tasks
		/// are bundled from several SYNCDATA tasks; any other task sends its own data.
		/// </summary>
		internal void PutRemoteData(SysTransferTracking transfer,MsgType type, Action<HttpState, Exception, CustomContentTransferClient> finalAction)
		{
			var transferClient = new CustomContentTransferClient(CustomContentTransferClientType.Post);
			try
			{
				var fileName = transfer.FileName;
                transferClient.FinalActionUpload = finalAction;
                var sourceTask = LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).GetItemsTasks<SysSendingTask>().FirstOrDefault(x => x.EntryNo == transfer.LinkedTaskEntryNo && x.Type == (int)TaskManager.TaskType.SendingTask);
                // No match becomes a Failure callback through the catch below.
                if (sourceTask == null)
                    throw new Exception("source task cannot be null");
                
				var parm = AddTransferParameter(type, new List<TransferParms>
				{
					new TransferParms { parm = "name", val = fileName },
				});
                if (sourceTask.SubType == TaskHelperObjects.TaskSubType.GROUPTASK.ToString())
                {
                    // Parameters2 must parse as an int upper EntryNo bound, otherwise the
                    // FormatException becomes Failure. Example: a group task with EntryNo 10 and
                    // Parameters2 "13" bundles tasks 11, 12 and 13.
                    var fn = CreateSendingFile(sourceTask.EntryNo, int.Parse(sourceTask.Parameters2), fileName);
                    if (transferClient.IsCanceled == false)
                    {
                        parm.Add(new TransferParms
                        {
                            parm = "content",
                            val = Convert.ToBase64String(File.ReadAllBytes(fn)),
                        });
                        // The file bytes are already in parm, so deleting the temp file right
                        // after this call does not affect the body.
                        transferClient.PostAsync(new Uri(GetHttpServerAddress()), ByteArrayHelper.CompressStringToByteArray(JsonConvert.SerializeObject(parm)));
                    }
                    // Runs whether or not the upload was started.
                    transferClient.DeleteTempFile(fn);
                }
                else
                {
                    if (transferClient.IsCanceled) return;
                    parm.Add(new TransferParms
                    {
                        parm = "content",
                        val = Convert.ToBase64String(ByteArrayHelper.CompressStringToByteArray(Encoding.UTF8.GetString(FileManagement.HandleDataPerFile(sourceTask))))
                    });
                    transferClient.PostAsync(new Uri(GetHttpServerAddress()), ByteArrayHelper.CompressStringToByteArray(JsonConvert.SerializeObject(parm)));
                    
                }
			}
			catch (Exception ex)
			{
				finalAction.Invoke(HttpState.Failure, ex, transferClient);
			}
		}

		/// <summary>
		/// Dictionary.Add throws on a repeated key, so extended keys must not repeat the five base
		/// keys, and a client must only be filled once.
		/// </summary>
		private static void AddQueryParameter(MsgType type, ref CustomContentTransferClient transferClient, Dictionary<string, object> extendedParameter)
		{
			transferClient.QueryParameter.Add("un_base64", Convert.ToBase64String(Encoding.UTF8.GetBytes(Session.GetInstance().UN)));
			transferClient.QueryParameter.Add("un", Session.GetInstance().UN);
			transferClient.QueryParameter.Add("pw", Session.GetInstance().PW);
			transferClient.QueryParameter.Add("INB64".ToLower(), TCPMessageManager.EncodeToBase64(Session.GetInstance().InstanceName));
			transferClient.QueryParameter.Add("type", type.ToString().ToLower());

			if (extendedParameter == null || !extendedParameter.Any()) return;
			foreach (var keyValuePair in extendedParameter)
			{
				transferClient.QueryParameter.Add(keyValuePair.Key,keyValuePair.Value);
			}
		}

		/// <summary>
		/// The callback is attached before the query is built so the client can report the GET
		/// result.
		/// </summary>
		internal void GetRemoteFile(SysTransferTracking transfer, MsgType type, Action<HttpState, DownloadDataCompletedEventArgs, Exception, CustomContentTransferClient> finalAction)
		{
			try
			{
				var fileName = transfer.FileName;
				Debugger.WriteLine(LoggingType.HttpClientGet, "Start new Http Client for Filename:{0}", fileName);
				var transferClient = new CustomContentTransferClient(CustomContentTransferClientType.Get)
				{
					FinalActionDownload = finalAction
				};


                AddQueryParameter(type, ref transferClient, new Dictionary<string, object>
				{
					{ "name", fileName },
				});

				if (transferClient.IsCanceled) return;
			    // The UI is notified before the request starts.
			    GUITaskStatusProcessor.SendUiTaskDownload(false);
				transferClient.GetAsync(new Uri(GetHttpServerAddress()));
			}
			catch (WebException httpRequestException)
			{
				// transferClient was declared inside the try, so the callback receives null as the
				// client. The WebException is also raised as a download-completed event carrying
				// the transfer as user state.
				finalAction(HttpState.Failure, null, httpRequestException, null);
				CommunicationController.Instance.FireHttpDownloadDataCompletedEvent(null, new CustomDownloadDataCompletedEventArgs { Error = httpRequestException, UserState = transfer });

			}
			catch (Exception ex)
			{
				finalAction.Invoke(HttpState.Failure, null, ex, null);
			}
		}

        /// <summary>
        /// Any failure queues a ProcessError sending task, with the message both inside a CDATA
        /// error element and as plain text. It is then rethrown with its stack, so PutRemoteData
        /// reports Failure.
        /// </summary>
        private string CreateSendingFile(int fromEntryNo, int toEntryNo, string fileName)
        {
            try
            {
                return AsyncCreateSendingFile(fromEntryNo, toEntryNo, fileName);
            }
            catch (Exception ex)
            {
                TaskManager.CreateSendingTask(TaskHelperObjects.TaskSubType.ProcessError, new RequestObject
                {
                    ProcessId = "",
                    Data = Encoding.UTF8.GetBytes(string.Format("<errorMessage><![CDATA[ERROR HttpConnector createSendingFile from EntryNo:{0} : to EntryNo{1} Exception:{2}]]></errorMessage>", fromEntryNo, toEntryNo,GetExceptionMessage(ex) )),
                    Message = String.Format("ERROR HttpConnector createSendingFile from EntryNo:{0} : to EntryNo{1} Exception:{2}", fromEntryNo, toEntryNo, GetExceptionMessage(ex))
                }, null, null, PqMsgPriority.None, true, null);
                throw ;
            }
        }

        /// <summary>
        /// Prefers the inner exception's message, looking one level deep only.
        /// </summary>
        private string GetExceptionMessage(Exception orgException)
        {
            try
            {
                return orgException.InnerException != null ? orgException.InnerException.Message : orgException.Message;
            }
            catch { }
            return orgException.Message;
        }


        private string AsyncCreateSendingFile(int fromEntryNo, int toEntryNo, string fileName)
        {
            // Only SYNCDATA sending tasks with EntryNo in (fromEntryNo, toEntryNo] are selected,
            // in ascending order. The query is enumerated by the foreach below.
            var list = LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).GetItemsTasks<SysSendingTask>().Where(x => x.EntryNo > fromEntryNo && x.EntryNo <= toEntryNo && x.Type == (int)TaskManager.TaskType.SendingTask && x.SubType == TaskHelperObjects.TaskSubType.SYNCDATA.ToString()).OrderBy(x => x.EntryNo).Select(x => x);
            // FileMode.Create overwrites an earlier file with the same name in the
            // TaskDocumentCache temp folder.
            var tmpPath = Path.Combine(new FileManagement().GetTempFilePath("TaskDocumentCache"), fileName);

            // Nested usings close the XmlWriter first, then the DeflateStream, then the file. That
            // way buffered XML is flushed and the deflate stream is finished before the file
            // closes.
            using (var fileStream = new FileStream(tmpPath, FileMode.Create))
            {
                using (var compressionStream = new System.IO.Compression.DeflateStream(fileStream, System.IO.Compression.CompressionMode.Compress))
                {
                    using (XmlWriter writer = XmlWriter.Create(compressionStream))
                    {
                        writer.WriteStartDocument();
                        writer.WriteStartElement("root");

                        // The user element holds the device id and the base64 UTF-8 internal user
                        // name.
                        writer.WriteStartElement("User");
                        writer.WriteAttributeString("AUDID", LannoVex.BL.Session.GetInstance().BrarariaUserDeviceID);
                        writer.WriteAttributeString("UN", Convert.ToBase64String(Encoding.UTF8.GetBytes(LannoVex.BL.Session.GetInstance().BrarariaInternalUser)));
                        writer.WriteEndElement();

                        writer.WriteStartElement("Tasks");

                        // An empty selection still produces an empty Tasks element.
                        foreach (var item in list)
                        {
                            writer.WriteStartElement("Task");
                            {
                                writer.WriteAttributeString("EntryNo", item.EntryNo.ToString());
                                writer.WriteAttributeString("ProcessID", item.ProcessID);
                                // Null or empty values become empty attributes; the others are
                                // base64-encoded, company names through the protocol-version-1
                                // helper.
                                writer.WriteAttributeString("Company", string.IsNullOrEmpty(item.Company) ? "" : UpgradeDbHelper.ConvertCompanyNameToBase64ProtocolVersion1(item.Company));
                                writer.WriteAttributeString("Description1", string.IsNullOrEmpty(item.Description1) ? "" : Convert.ToBase64String(Encoding.UTF8.GetBytes(item.Description1)));
                                writer.WriteAttributeString("Description2", string.IsNullOrEmpty(item.Description2) ? "" : Convert.ToBase64String(Encoding.UTF8.GetBytes(item.Description2)));
                                // Each task's payload is its base64 data inside a CDATA section.
                                writer.WriteCData(ConvertSingleTaskDataToBase64ForGroupTask(item));
                            }
                            writer.WriteEndElement();
                        }
                        writer.WriteEndElement();

                        writer.WriteEndElement();
                        writer.WriteEndDocument();
                    }
                }

            }
            return tmpPath;
        }

        private string ConvertSingleTaskDataToBase64ForGroupTask(SysSendingTask singleOpenTask)
        {
            try
            {
                var data = FileManagement.HandleDataPerFile(singleOpenTask);
                return Convert.ToBase64String(data);
            }
            catch (Exception ex)
            {
                // The new exception carries no inner exception, so GetExceptionMessage in
                // CreateSendingFile returns this composed text, including the original message.
                throw new Exception($"ConvertSingleTaskDataToBase64ForGroupTask, EntryNo:{singleOpenTask.EntryNo} ,Type: {singleOpenTask.Type}, SubType: {singleOpenTask.SubType}, Exception Message:{GetExceptionMessage(ex)}");
            }
        }

		/// <summary>
		/// The callback and contract are stored on the client, so its result callback returns the
		/// same contract instance.
		/// </summary>
		internal void GetRemoteFileForAsyncDataDownload(AsyncDataDownloadContract asyncDataDownloadContract, Action<HttpState, byte[], Exception, AsyncDataDownloadContract> finalAction)
		{
			try
			{
				var transferClient = new CustomContentTransferClient(CustomContentTransferClientType.Get)
				{
					FinalActionAsyncDownload = finalAction,
					AsyncDataDownloadContract = asyncDataDownloadContract
				};

				var type = MsgType.Async;
				
				AddQueryParameter(type, ref transferClient, new Dictionary<string, object>
				{
					{ "companyName", string.IsNullOrEmpty(asyncDataDownloadContract.CompanyName) ? LannoVex.BL.Session.GetInstance().companyName : asyncDataDownloadContract.CompanyName},
					{ "aguid", LannoVex.BL.Session.GetInstance().BrarariaUserDeviceID },
					{
						"datacontract", JsonConvert.SerializeObject(OutgoingMessage.Process(new BaseContract
						{
							SubContract = new AsyncDataDownloadContract
							{
								FieldId = asyncDataDownloadContract.FieldId,
								PkBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(asyncDataDownloadContract.Pk)),
								TableId = asyncDataDownloadContract.TableId,
								UserDeviceId = asyncDataDownloadContract.UserDeviceId,
								VirtualFieldName = asyncDataDownloadContract.VirtualFieldName
							}
						}))
					}
				});
				
				if (transferClient.IsCanceled) return;
				transferClient.GetAsync(new Uri(GetHttpServerAddress()));
			}
			catch (WebException httpRequestException)
			{
				// WebExceptions are dropped while async downloads are inactive or when they belong
				// to another execution id.
				if (!AsyncDownloadManagement.Active)
				{
					return;
				}
				
				if (!AsyncDownloadManagement.ExecutionId.Equals(asyncDataDownloadContract.ExecutionId))
				{
					return;
				}
				finalAction(HttpState.Failure, null, httpRequestException, asyncDataDownloadContract);
			}
			catch (Exception ex)
			{
				// Other exceptions are dropped only when downloads are inactive, without an
				// execution id check.
				if (!AsyncDownloadManagement.Active)
				{
					return;
				}
				
				finalAction.Invoke(HttpState.Failure, null, ex, asyncDataDownloadContract);
			}
		}
	}
}
