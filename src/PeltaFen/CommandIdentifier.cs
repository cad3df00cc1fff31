/*
 * ContractRequest codes run from 1 to 8, then 100 to 102, with no zero member; ContractDirection
 * is 0 for a request and 1 for an answer.
 */
namespace PeltaFen
{
    internal enum ContractRequest
    {
        Register = 1,
        Registered = 2,
        Alive = 3,
        CurrentConnectedClients = 4,
        SupporterConnected = 5,
        SupporterDisconnected = 6,
        DeviceVersion = 7,
        FileFolderInformation = 8,
        TransferTableSnapshot = 100,
        LogSnapshot = 101,
        LogEntryReqistered = 102,
    }

    internal enum ContractDirection
    {
        Request = 0,
        Answer = 1,
    }
}
