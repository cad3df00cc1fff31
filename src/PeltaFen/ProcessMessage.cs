/*
 * Decodes framed messages from the support server, answers the requests it understands, and frames
 * the replies the same way. A frame is UTF-8 JSON, compressed, Base64-encoded and followed by an
 * "<EOF>" marker. Incoming frames are decoded into a BaseContract in two passes: the outer
 * contract first, then its SubContract as the concrete type named in SubContractTypeName, chosen
 * only from a fixed list. Requests go to ProcessDataContract, which either replies at once or
 * starts a SystemAccessHelper job whose callbacks send the reply later from a pool thread. Every
 * reply repeats the request kind, and supporter-targeted replies carry the requesting supporter's
 * id back, including on failure.
 */
using PeltaFen.Helper;
using LannoVex;
using LannoVex.BL;
using LannoVex.DL;
using LannoVex.Helper;
using LannoVex.internalTable;
using LannoVex.SQLite;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Text;

namespace PeltaFen
{
    public class ProcessMessage
    {
        private const string Token = "1234";

        /// <summary>
        /// Only these types can be instantiated from an incoming SubContractTypeName. A name not in
        /// this list leaves the sub-contract as the generic value from the first deserialization
        /// pass.
        /// </summary>
        private static readonly Type[] SubContractTypes =
        {
            typeof(LoginDataContract),
            typeof(TransferTableSnapshotContract),
            typeof(SupporterConnectedContract),
            typeof(DeviceLogContract),
            typeof(DeviceVersionContract),
            typeof(FileFolderInformationContract),
            typeof(ExceptionContract)
        };

        /// <summary>
        /// Compares only the part before the first comma, so an assembly-qualified name such as
        /// "Ns.Type, Asm, Version=..." is reduced to "Ns.Type" and matched against FullName. Null
        /// or empty names return null.
        /// </summary>
        private static Type ResolveSubContractType(string typeName)
        {
            if (string.IsNullOrEmpty(typeName)) return null;
            string fullName = typeName.Split(',')[0].Trim();
            return SubContractTypes.FirstOrDefault(t => t.FullName == fullName);
        }
        internal static void ProcessIncomingMessage(string compressedMsg)
        {
            // Removes every "<EOF>" marker, then reverses the outgoing framing: Base64 to bytes,
            // decompress, UTF-8 to JSON, then deserialize. Bad Base64 or bad JSON throws to the
            // caller, and a null input throws before any decoding.
            var msg = JsonConvert.DeserializeObject<BaseContract>(
                Encoding.UTF8.GetString(
                    ByteArrayHelper.DecompressByteArrayToByteArray(Convert.FromBase64String(compressedMsg.Replace("<EOF>", "")))));

            if (msg.SubContract != null)
                try
                {
                    // This second pass relies on ToString of the first-pass value giving its JSON
                    // text, which is then parsed again as the resolved type so that the pattern
                    // matches in ProcessDataContract can succeed.
                    Type subContractType = ResolveSubContractType(msg.SubContractTypeName);
                    if (subContractType != null)
                        msg.SubContract = JsonConvert.DeserializeObject(msg.SubContract.ToString(), subContractType);
                }
                catch (Exception e)
                {
                    // The exception is logged and then rethrown, so the caller still sees the
                    // failure.
                    Console.WriteLine(e);
                    throw;
                }

            // Frames marked as anything other than Request, such as answers, are decoded and then
            // dropped.
            if (msg.Direction == ContractDirection.Request)
                ProcessDataContract(msg);
        }

        /// <summary>
        /// Direction selects the switch table. Incoming handles requests from the server. Outgoing
        /// is used by local code, such as the keep-alive timer, to send a message of its own. A
        /// request whose sub-contract has the wrong type falls through with a break and gets no
        /// reply.
        /// </summary>
        internal static void ProcessDataContract(BaseContract baseContract, Direction direction = Direction.Incoming)
        {
            switch (direction)
            {
                case Direction.Incoming:
                    switch (baseContract.Request)
                    {
                        case ContractRequest.Register:
                            {
                                // The server asks for registration with an empty sub-contract, and
                                // the client answers with its id and token. A Register frame that
                                // already carries a sub-contract is ignored.
                                if (baseContract.SubContract != null) break;
                                ProcessOutgoingMessage(new BaseContract { Request = ContractRequest.Register, SubContract = new LoginDataContract { ClientId = SslTcpClient.ClientId, AuthToken = Token } });
                                return;
                            }

                        case ContractRequest.Registered:
                            // After registration the client reports its platform information,
                            // which is gathered asynchronously. The device id is added only when a
                            // session instance exists. Otherwise the field keeps whatever the
                            // platform delegate returned.
                            if (baseContract.SubContract is LoginDataContract loginDataContract)
                            {
                                SystemAccessHelper.GetDeviceVersionInformation(
                                                                                        information =>
                                                                                        {
                                                                                            if (Session.CheckSessionInstanceIsNull() == false)
                                                                                            {
                                                                                                information.BrarariaUserDeviceId = Session.GetInstance().BrarariaUserDeviceID;
                                                                                            }

                                                                                            ProcessOutgoingMessage(new BaseContract
                                                                                                                   {
                                                                                                                       Request = baseContract.Request,
                                                                                                                       SubContract = new LoginDataContract { DeviceVersionInfos = information, ClientId = SslTcpClient.ClientId }
                                                                                                                   });
                                                                                        },
                                                                                        exception => ProcessOutgoingMessage(new BaseContract
                                                                                                                            {
                                                                                                                                Request = baseContract.Request,
                                                                                                                                SubContract = new ExceptionContract { Message = exception.Message, Stack = exception.StackTrace }
                                                                                                                            }));
                            }

                            break;

                        case ContractRequest.Alive:
                            // Answers a server keep-alive with a bare Alive that has no
                            // sub-contract.
                            ProcessOutgoingMessage(new BaseContract
                                                   {
                                                       Request = ContractRequest.Alive
                                                   });
                            break;

                        case ContractRequest.TransferTableSnapshot:
                            // The snapshot contract is reused in both directions. The incoming one
                            // only supplies the supporter id, and the outgoing one also carries
                            // the table data.
                            if (!(baseContract.SubContract is TransferTableSnapshotContract transferTableSnapshotContract)) break;
                            SystemAccessHelper.CreateTransferTableSnapShot
                                (
                                    systemTableSnapshot =>
                                    {
                                        ProcessOutgoingMessage(new BaseContract
                                                               {
                                                                   Request = baseContract.Request,
                                                                   SubContract = new TransferTableSnapshotContract { RequestedSupporterId = transferTableSnapshotContract.RequestedSupporterId, TableSnapshot = systemTableSnapshot }
                                                               });
                                    },
                                    exception => ProcessOutgoingMessage(new BaseContract
                                                                        {
                                                                            Request = baseContract.Request,
                                                                            SubContract = new ExceptionContract { Message = exception.Message, Stack = exception.StackTrace, RequestedSupporterId = transferTableSnapshotContract.RequestedSupporterId }
                                                                        }));
                            break;

                        case ContractRequest.SupporterConnected:
                            if (!(baseContract.SubContract is SupporterConnectedContract supporterConnectedContract)) break;
                            // The supporter name arrives Base64-encoded UTF-8 and is only printed.
                            // Nothing is sent back.
                            Console.WriteLine("Connect from :{0}", Encoding.UTF8.GetString(Convert.FromBase64String(supporterConnectedContract.Name)));
                            break;

                        case ContractRequest.LogSnapshot:
                            if (!(baseContract.SubContract is DeviceLogContract deviceLogContract)) break;
                            // Log entries are raw bytes and are decoded as UTF-8 strings one by
                            // one. If the delegate returns null, Select throws inside finished,
                            // and the helper's catch turns that into an ExceptionContract reply.
                            SystemAccessHelper.GetAllUiGetMessages
                                (
                                    logEntries =>
                                    {
                                        ProcessOutgoingMessage(new BaseContract
                                                               {
                                                                   Request = baseContract.Request,
                                                                   SubContract = new DeviceLogContract { RequestedSupporterId = deviceLogContract.RequestedSupporterId, Entries = logEntries.Select(x => Encoding.UTF8.GetString(x)).ToList() }
                                                               });
                                    },
                                    exception => ProcessOutgoingMessage(new BaseContract
                                                                        {
                                                                            Request = baseContract.Request,
                                                                            SubContract = new ExceptionContract { Message = exception.Message, Stack = exception.StackTrace, RequestedSupporterId = deviceLogContract.RequestedSupporterId }
                                                                        }));
                            break;

                        case ContractRequest.DeviceVersion:
                            // Answers with the same platform information as registration, but
                            // addressed to the requesting supporter.
                            if (!(baseContract.SubContract is DeviceVersionContract deviceVersionContract)) break;
                            SystemAccessHelper.GetDeviceVersionInformation
                                (
                                    information =>
                                    {
                                        ProcessOutgoingMessage(new BaseContract
                                                               {
                                                                   Request = baseContract.Request,
                                                                   SubContract = new DeviceVersionContract
                                                                                 {
                                                                                     DeviceVersionInfos = information,
                                                                                     RequestedSupporterId = deviceVersionContract.RequestedSupporterId
                                                                                 }
                                                               });
                                    },
                                    exception => ProcessOutgoingMessage(new BaseContract
                                                                        {
                                                                            Request = baseContract.Request,
                                                                            SubContract = new ExceptionContract { Message = exception.Message, Stack = exception.StackTrace, RequestedSupporterId = deviceVersionContract.RequestedSupporterId }
                                                                        }));
                            break;

                        case ContractRequest.FileFolderInformation:
                            {
                                // Sends the whole tree of the personal and temp folders, holding
                                // file names, sizes and times but no file contents.
                                if (!(baseContract.SubContract is FileFolderInformationContract folderInformationContract)) break;
                                SystemAccessHelper.GetFilesAsJsonTree
                                    (
                                        tree =>
                                        {
                                            ProcessOutgoingMessage(new BaseContract
                                                                   {
                                                                       Request = baseContract.Request,
                                                                       SubContract = new FileFolderInformationContract { LocalFileSystemTree = tree, RequestedSupporterId = folderInformationContract.RequestedSupporterId }
                                                                   });
                                        },
                                        exception => ProcessOutgoingMessage(new BaseContract
                                                                            {
                                                                                Request = baseContract.Request,
                                                                                SubContract = new ExceptionContract { Message = exception.Message, Stack = exception.StackTrace, RequestedSupporterId = folderInformationContract.RequestedSupporterId }
                                                                            }));
                                break;
                            }
                        // These notifications are recognised and need no reply.
                        case ContractRequest.CurrentConnectedClients:
                            break;
                        case ContractRequest.SupporterDisconnected:
                            break;
                    }

                    break;

                // Outgoing requests are sent on the client's own behalf. Register sends nothing
                // here because it is answered only when the server asks for it.
                case Direction.Outgoing:
                    switch (baseContract.Request)
                    {
                        case ContractRequest.Register: break;
                        case ContractRequest.Alive:
                            ProcessOutgoingMessage(new BaseContract { Request = baseContract.Request });
                            break;

                        case ContractRequest.LogEntryReqistered:
                            // Forwards the given sub-contract unchanged, so its type name is
                            // filled in by ProcessOutgoingMessage.
                            ProcessOutgoingMessage(new BaseContract { Request = baseContract.Request, SubContract = baseContract.SubContract });
                            break;
                    }

                    break;
            }
        }

        /// <summary>
        /// Marks every message it sends as Answer, including keep-alives started locally. The type
        /// name stored is FullName without the assembly, which is the form ResolveSubContractType
        /// matches on the receiving side.
        /// </summary>
        private static void ProcessOutgoingMessage(BaseContract baseContract)
        {
            baseContract.Direction = ContractDirection.Answer;
            if (baseContract.SubContract != null)
                baseContract.SubContractTypeName = baseContract.SubContract.GetType().FullName;
            string jsonString = JsonConvert.SerializeObject(baseContract);

            // Frames the message in the reverse of the incoming decoding. The marker can be found
            // without ambiguity because Base64 text never contains '<'.
            SslTcpClient.SendMessageToServer(Encoding.UTF8.GetBytes(Convert.ToBase64String(ByteArrayHelper.CompressStringToByteArray(jsonString)) + "<EOF>"));
        }

        /// <summary>
        /// Selects which switch table ProcessDataContract uses. The numbering starts at 1, so
        /// default(Direction) matches no case.
        /// </summary>
        public enum Direction
        {
            Incoming = 1,
            Outgoing = 2,
        }
    }
}
