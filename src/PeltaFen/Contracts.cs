/*
 * Plain data contracts. BaseContract wraps a request with a sub-contract held as object, plus its
 * type name and direction. Each specific contract inherits RequestedSupporterId from
 * CommunicationRequestContract and adds one payload, such as a table snapshot, log entries,
 * version info or a file tree.
 */
using PeltaFen.ClassExtenions;
using LannoVex.Version_Management;
using System;
using System.Collections.Generic;

namespace PeltaFen
{
    class BaseContract
    {
        public ContractRequest Request { get; set; }
        /// <summary>
        /// SubContract is untyped, so SubContractTypeName is the only record here of what it holds.
        /// </summary>
        public object SubContract { get; set; }
        public String SubContractTypeName { get; set; }
        public ContractDirection Direction { get; set; }
    }

    class SupporterConnectedContract : CommunicationRequestContract
    {
        public String Name { get; set; }
    }

    class TransferTableSnapshotContract: CommunicationRequestContract
    {
        public SystemTransferTableExtractions TableSnapshot { get; set; }
    }

    class CommunicationRequestContract
    {
        public string RequestedSupporterId { get; set; }
    }

    class ExceptionContract: CommunicationRequestContract
    {

        public string Message { get; set; }
        public string Stack { get; set; } 
    }

    class DeviceLogContract: CommunicationRequestContract
    {
        public List<String> Entries { get; set; }
    }

    class DeviceVersionContract: CommunicationRequestContract
    {        
        public DeviceVersionInformation DeviceVersionInfos { get; set; }
    }

    class FileFolderInformationContract: CommunicationRequestContract
    {
        public DeviceFileSystemTreeNode LocalFileSystemTree { get; set; }
    }

}
