/*
 * Dispatches JSON messages from the server and builds the JSON byte payloads the client sends.
 * Incoming text passes through ProcessServerMessage, which restores a missing opening brace, then
 * ProcessMessage, which splits concatenated objects at "}{", reads the dc code and either changes
 * session and connection state directly or queues work on the sync background queue. Outgoing
 * messages come from BuildMessageForContract, which picks a contract class from the DataContract
 * value and the transfer parameter's subtype and serializes it. Processing exceptions are logged
 * and swallowed unless the dc 2006 branch marks them for rethrow.
 */
using System;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using LannoVex;
using LannoVex.BL;
using LannoVex.DL;
using LannoVex.Extensions;
using LannoVex.FileManager;
using LannoVex.Helper;
using LannoVex.RemoteManager;
using LannoVex.RemoteManager.HttpConnector;
using LannoVex.Shared.RemoteManager.BrarariaOAuthentication;
using LannoVex.SQLite;
using LannoVex.TaskManagement;
using LannoVex.TaskManagement.BackgroundProcessingQueue;
using LannoVex.TaskManagement.Helper;
using LannoVex.UserManagement;
using LannoVex.Version_Management;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace TCPIPSocketCommunication
{
	public class TCPMessageManager
	{
		/// <summary>
		/// Matches the JSON property name the contracts use for the Base64-encoded instance name.
		/// </summary>
		internal const string InstanceNameProperty = "INB64";


		/// <summary>
		/// Prepends '{' when the first character is not one, so "dc":2} becomes {"dc":2}; an empty
		/// string throws IndexOutOfRangeException here, outside ProcessMessage's catch.
		/// </summary>
		internal static void ProcessServerMessage(string msg)
		{
			if (msg[0] != '{')
			{
				msg = "{" + msg;
			}

			ProcessMessage(msg);
		}


		private static void ProcessMessage(string inputMessage)
		{
			// Only the dc 2006 branch sets this to false, and the catch rethrows only then; every
			// other exception is logged and dropped.
			var throwException = true;
			try
			{
				// Several objects can arrive in one string; splitting {"dc":2}{"dc":3} yields
				// {"dc":2 and "dc":3}, and each piece gets its missing brace back below.
				if (inputMessage.Contains("}{"))
				{
					var messages = inputMessage.Split(new string[] { "}{" }, StringSplitOptions.None);
					for (var i = 0; i < messages.Length; i++)
					{
						var message = messages[i];
						// Each piece re-enters through ProcessServerMessage, so it is parsed and
						// dispatched as a single message; an empty piece throws on message[0] and
						// is caught and logged.
						ProcessServerMessage((message[0] != '{' ? "{" : "") + message + (message[message.Length - 1] != '}' ? "}" : ""));
					}
					// The joined input itself is never deserialized once split.
					return;
				}

				var msgObject = JsonConvert.DeserializeObject<TaskHelperObjects.MessageObject>(inputMessage);
				// Null when dataObj is empty; the cases that read dataObject then throw
				// NullReferenceException, which the catch logs.
				var dataObject = msgObject.dataObj.FirstOrDefault();
				var dc = msgObject.dc;
				Debugger.WriteLine(LoggingType.TcpClient, "Process data contract:{0}", dc);
				switch (dc)
				{
					case -1000:
						Debugger.WriteLine("Server exception:{0}", inputMessage);
						return;

					// These codes are accepted without any action.
					case 2:
					case 1000:
					case 2003:
					case 2004:
						break;

					case 3:
						// The full message is deserialized a second time into the delete-response
						// type rather than using msgObject.
						TaskManager.ProcessDeleteServerFileResponse(JsonConvert.DeserializeObject<TaskHelperObjects.DeleteServerFileResponseObject>(inputMessage));
						return;

					// Session is marked unauthenticated before the login contract is sent, so it
					// stays false until a dc 2001 reply sets it.
					case 2000: //login contract
						Session.GetInstance().IsAuthentificated = false;
						TcpConnection.SendMessage(TCPMessageManager.DataContract.Login);
						CommunicationController.Instance.FireTcpClientServerConnectionEvent(null, new TcpClientServerConnectionEventArgs() { Step = 100 });
						break;

					case 2001:
						// Login result: su decides authentication; reset, task sending and the
						// username update happen only when the main database is open.
						var IsAuthentificated = dataObject.su;
						Session.GetInstance().IsAuthentificated = IsAuthentificated;
						if (IsAuthentificated)
						{
							CommunicationController.Instance.FireTcpClientServerConnectionEvent(null, new TcpClientServerConnectionEventArgs() { Step = 101 });
							CommunicationController.Instance.FireTcpClientServerConnectionEvent(null, new TcpClientServerConnectionEventArgs() { Step = 200 });
							if (LocalDatabaseSwitch.MainDbIsOpen)
							{
								Debugger.WriteLine("2001: reset all down/ upload tasks");
								// In-progress transfers are reset before the queued sendTasks
								// action runs, so tasks start again from a clean state.
								new HttpClientCommunicationManager().ResetAllInProgressMessages();
								Debugger.WriteLine("2001: saveProcessInQueue sendTasks");
								TaskBackgroundSwitch.GetInstance(DatabaseType.Sync).SaveProcessInQueue(new Action(() =>
								{
									Debugger.WriteLine("2001: ProcessInQueue start sendTasks");
									VersionManager.CheckErpProtocolVersionForLocalUpdate(dataObject);
									TaskManager.SendTasks(true);
									Debugger.WriteLine("2001: ProcessInQueue end sendTasks");
								}), PqMsgPriority.Medium);
							}

						}

						// With the main database closed only the internal login event fires, and
						// the name update and password change are skipped.
						if (!LocalDatabaseSwitch.MainDbIsOpen)
						{
							CommunicationController.Instance.FireInternalTcpLoginEvent(new TcpLoginEventArgs(IsAuthentificated, DecodeFromBase64(dataObject.Msg)));
						}
						else
						{
							var loginMessage = DecodeFromBase64(dataObject.Msg);
							CommunicationController.Instance.FireTcpLoginEvent(new TcpLoginEventArgs(IsAuthentificated, loginMessage));

							if (IsAuthentificated)
							{
								// The decoded Msg must itself be JSON with dataObj[0].fullname;
								// otherwise parsing throws and the catch logs it, skipping
								// ChangePassword.
								var loginResponse = JObject.Parse(loginMessage);
								var fullName = loginResponse["dataObj"][0]["fullname"].ToString();
								if (fullName != Session.fullname)
								{
									UserManager.UpdateUsername(fullName);
								}
								// Applies the pending password change before ClearChangeRequest
								// below removes it.
								Session.GetInstance().CredentialsUpdateAfterSuccessfulRemoteLogin?.ChangePassword();
							}
						}

						if (!IsAuthentificated)
						{
							TaskBackgroundSwitch.GetInstance(DatabaseType.Sync).SaveProcessInQueue(new Action(() =>
							{
								TcpConnectionManager.GetInstance().SetGeneralConnectionMode(TcpGeneralConnectionMode.Offline);
							}), PqMsgPriority.Medium);
							Session.GetInstance().CredentialsUpdateAfterSuccessfulRemoteLogin?.ShowError(DecodeFromBase64(dataObject.Msg));
						}

						// Runs for every 2001 reply, so a pending change request is used for one
						// login attempt only.
						Session.GetInstance().CredentialsUpdateAfterSuccessfulRemoteLogin?.ClearChangeRequest();
						break;

					case 2002: //Request Login
						TaskBackgroundSwitch.GetInstance(DatabaseType.Sync).SaveProcessInQueue(new Action(() =>
						{
							TcpConnectionManager.GetInstance().SetGeneralConnectionMode(TcpGeneralConnectionMode.Offline);
						}), PqMsgPriority.Medium);
						Session.GetInstance()?.CoreSynchronisation.FireTcpLoginCredentialsPromptEvent();
						break;
					case 2005:
						// The queued update and online-field processing run only when su is true;
						// otherwise nothing happens.
						if (dataObject.su)
						{
							TaskBackgroundSwitch.GetInstance(DatabaseType.Sync).SaveProcessInQueue(new Action(() =>
							{
								TaskManager.TechnicalUpdateSendingTask(dataObject, true);
								dataObject.Msg.ProcessOnlineFieldResponseXml();
							}), PqMsgPriority.Medium);
						}
						break;

					case 2006: //wrong server
						Debugger.WriteLine(LoggingType.TcpClient, "Server response wrong server for InstanceName:" + Session.GetInstance().InstanceName);

						// During the init process the wrong-server reply is reported as a login
						// result; otherwise it is raised as a connection-refused socket error.
						if (Session.GetInstance().IsInitProcess)
						{
							TcpConnection.SetConnectionMode(TcpGeneralConnectionMode.Offline, false);
							CommunicationController.Instance.FireTcpLoginEvent(new TcpLoginEventArgs(dataObject.su, DecodeFromBase64(dataObject.Msg)));
							break;
						}
						else
						{
							throwException = false;
							Debugger.WriteLine($"DC:{dc}, message: {dataObject.Msg}");
							// Rethrown by the catch because throwException is false; if this
							// message came within a "}{" batch, the outer call's catch still has
							// it true, so there it is only logged.
							throw new SocketException(10061); //Actively refused
						}

					case 2007: //password not match
						Session.GetInstance().IsAuthentificated = false;
						// Unlike 2009, offline mode is set immediately here instead of being
						// queued.
						TcpConnection.SetConnectionMode(TcpGeneralConnectionMode.Offline, false);
						CommunicationController.Instance.FireTcpLoginEvent(new TcpLoginEventArgs(dataObject.su, DecodeFromBase64(dataObject.Msg)));
						break;

					case 2008:
						// Set before the early return, so the flag is raised even while the OAuth
						// web client is running.
						Session.GetInstance().CurrentOAuthValues.ReceivedOauthUiInputRequestKeepTcpClientAliveWithHandshakeMessage = true;
						if (BrarariaOAuthWebClient.IsCurrentlyRunning)
							return; //received "keepAlive()"-Message from Brararia-API --> Do NOT try to create new OAuth Request!

						if (!string.IsNullOrEmpty(dataObject?.sT))
						{
							try
							{
								// sT holds Base64 of compressed text; it is decoded, decompressed,
								// stored back into sT and then parsed as OAuth properties.
								dataObject.sT = Convert.FromBase64String(dataObject.sT).DecompressByteArrayToString();
								var remoteOAuthProperties = JsonConvert.DeserializeObject<RemoteOAuthProperties>(dataObject.sT)?.CheckAllParameter();
								Session.GetInstance()?.CoreSynchronisation.FireOAuthTokenRequestEvent(remoteOAuthProperties);
							}
							catch (Exception ex)
							{
								// Any decode, decompress or parse failure queues offline mode and
								// reports the exception text as a failed login.
								TaskBackgroundSwitch.GetInstance(DatabaseType.Sync).SaveProcessInQueue(new Action(() =>
								{
									TcpConnectionManager.GetInstance().SetGeneralConnectionMode(TcpGeneralConnectionMode.Offline);
								}), PqMsgPriority.Medium);
								Debugger.WriteLine(LoggingType.OAuth, "RemoteOAuthProperties, exception:" + ex.Message + ", stack:" + ex.StackTrace);
								CommunicationController.Instance.FireTcpLoginEvent(new TcpLoginEventArgs(dataObject.su, "RemoteOAuthProperties, " + ex.Message));
							}
						}
						else
						{
							TaskBackgroundSwitch.GetInstance(DatabaseType.Sync).SaveProcessInQueue(new Action(() =>
							{
								TcpConnectionManager.GetInstance().SetGeneralConnectionMode(TcpGeneralConnectionMode.Offline);
							}), PqMsgPriority.Medium);
							// Without sT a failed login is reported with a fixed marker text
							// instead of a server message.
							CommunicationController.Instance.FireTcpLoginEvent(new TcpLoginEventArgs(false, "####20009####"));
						}
						break;

					case 2009: //token invalid --> wie 2007 password not match
						// Same as 2007 except that offline mode is queued on the sync background
						// queue.
						Session.GetInstance().IsAuthentificated = false;
						TaskBackgroundSwitch.GetInstance(DatabaseType.Sync).SaveProcessInQueue(new Action(() =>
						{
							TcpConnectionManager.GetInstance().SetGeneralConnectionMode(TcpGeneralConnectionMode.Offline);
						}), PqMsgPriority.Medium);
						CommunicationController.Instance.FireTcpLoginEvent(new TcpLoginEventArgs(dataObject.su, DecodeFromBase64(dataObject.Msg)));
						break;

					case 3001: //sending task
					case 3002: //sending task once
						TaskBackgroundSwitch.GetInstance(DatabaseType.Sync).SaveProcessInQueue(
							new Action(() =>
							{
								// The second argument is true only for dc 3002.
								TaskManager.TechnicalUpdateSendingTask(dataObject, dc == 3002);
							}), PqMsgPriority.Medium);
						break;

					case 30002: //recieving task (new Message --> download and process data)
						var rObj = new RequestObject
						{
							ProcessId = dataObject.pID,
							LinkedTaskType = dataObject.T,
							LinkedTaskEntryNo = dataObject.eN,
							SubType = dataObject.sT
						};
						// An ACK goes out before processing when the protocol version is below 5,
						// the linked type is nonzero, or the subtype is ERROR; with version 5, T 0
						// and subtype ACK none is sent.
						if (Session.GetInstance().EPRProtocolVersion < 5 || rObj.LinkedTaskType != 0 ||
							rObj.SubType == TaskHelperObjects.TaskSubType.ERROR.ToString())
						{
							TaskManager.CreateSendingTask(TaskHelperObjects.TaskSubType.ACK, rObj, null, null, PqMsgPriority.Low);
						}

						try
						{
							// An s of 1000 only fires a download event; any other value creates a
							// receiving task.
							if (dataObject.s.Equals(1000))
							{
								CommunicationController.Instance.FireMessageDownloadEvent(new TcpMessageDownloadEventArgs(false, dataObject.eN, 0, dataObject.T, true));
							}
							else
							{
								TaskManager.CreateReceivingTask(dc, dataObject);
							}
						}
						catch (Exception ex)
						{
							// On failure the original message is reparsed, the mapped message
							// property of dataObj[0] is set to the exception text, and it is sent
							// back as a ProcessError task.
							var jMsg = JObject.Parse(inputMessage);
							jMsg["dataObj"][0][TaskHelperObjects.PropertyMapper("message")] = ex.Message;
							TaskManager.CreateSendingTask(TaskHelperObjects.TaskSubType.ProcessError, jMsg, null, null, PqMsgPriority.None);
						}

						break;

					case 9998: //endpoint deleted
						TcpConnection.SetConnectionMode(TcpGeneralConnectionMode.Offline, false);
						CommunicationController.Instance.FireTcpLoginEvent(new TcpLoginEventArgs(dataObject.su, DecodeFromBase64(dataObject.Msg)));
						break;

					default:
						// Unknown codes are only logged with the raw message.
						Debugger.WriteLine(inputMessage);
						break;
				}
			}
			catch (Exception ex)
			{
				Debugger.WriteLine("TCPMessageManager->ProcessServerMessage,exception:{0}, stack:{1}", ex.Message,
					ex.StackTrace);
				// The bare throw keeps the original SocketException and its stack trace.
				if (!throwException) throw;
			}
		}

		/// <summary>
		/// Maps a DataContract value, and for Server also content.SubType, to a contract class and
		/// returns its UTF-8 JSON bytes; Login ignores content.
		/// </summary>
		internal static byte[] BuildMessageForContract(TCPMessageManager.DataContract dc, TcpTransferParameter content = null)
		{
			switch (dc)
			{
				case TCPMessageManager.DataContract.Server:
					if (content == null)
						throw new Exception("BuildMessageForContract content cannot be null");

					// Only the subtypes CHECK and DELSRVFL are handled; any other throws.
					switch (content.SubType)
					{
						case "CHECK":
							var handshakeContract = new Contracts.HandshakeContract()
							{
								INB64 = EncodeToBase64(Session.GetInstance().InstanceName)
							};
							return handshakeContract.GetJsonMessageAsByteArray();
						case "DELSRVFL":
							var deleteFileContract = new Contracts.DeleteFileContract()
							{
								eN = content.EntryNo,
								fln = content.FileName,
								INB64 = EncodeToBase64(Session.GetInstance().InstanceName)
							};
							return deleteFileContract.GetJsonMessageAsByteArray();
						default:
							throw new Exception("could not find message contract");
					}
				case TCPMessageManager.DataContract.Login:
					var loginContract = new Contracts.LoginContract();
					return loginContract.GetJsonMessageAsByteArray();
				case TCPMessageManager.DataContract.SendingTask:
					// SendingTask requires content and throws a NullReferenceException named after
					// this method when it is null.
					if (content == null)
						throw new NullReferenceException(MethodInfo.GetCurrentMethod().Name);
					var sendContract = new Contracts.SendingTaskContract(ref content);
					return sendContract.GetJsonMessageAsByteArray();
				case TCPMessageManager.DataContract.OnlineFieldRequest:
					var onlineFieldContract = new Contracts.OnlineFieldRequestContract(ref content);
					return onlineFieldContract.GetJsonMessageAsByteArray();
			}
			// Reached by Chat and ACK, which have no case above.
			throw new Exception("could not find message contract");
		}

		internal static string DecodeFromBase64(string encodedData)
		{
			// Convert.FromBase64String throws ArgumentNullException on null and FormatException on
			// malformed input; inside ProcessMessage both are caught and logged.
			return System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(encodedData));
		}

		internal static string EncodeToBase64(string toEncode)
		{
			// Null or empty input gives "", otherwise the UTF-8 bytes are Base64-encoded, so "ab"
			// becomes "YWI=".
			if (string.IsNullOrEmpty(toEncode)) return "";
			return Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(toEncode));
		}

		/// <summary>
		/// Only Login, SendingTask, Server and OnlineFieldRequest have a case in
		/// BuildMessageForContract.
		/// </summary>
		public enum DataContract
		{
			Login, Chat, SendingTask, ACK, Server, OnlineFieldRequest
		}
	}
}
