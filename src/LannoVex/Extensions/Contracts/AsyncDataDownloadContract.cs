/*
 * Request payload for a data download: table, field and key identifiers plus device, company and
 * execution ids. AsyncDownloadUserState pairs such a contract with a callback.
 */
using System;
using System.Net;
using LannoVex.Extensions.Contracts.Base;
using LannoVex.RemoteManager.HttpConnector;

namespace LannoVex.Extensions.Contracts
{
    public class AsyncDataDownloadContract : BaseSubContract
    {
        public string TableId { get; set; }
        public string FieldId { get; set; }
        public string Pk { get; set; }
        public string PkBase64 { get; set; }
        public string UserDeviceId { get; set; }
        public string VirtualFieldName { get; set; }
        public string CompanyName { get; set; }
        public string ExecutionId { get; set; }
    }

    internal class AsyncDownloadUserState
    {
        public AsyncDataDownloadContract Contract { get; set; }
        /// <summary>
        /// The callback receives the HTTP state, a string, an exception, a status code and the
        /// contract it was paired with.
        /// </summary>
        public Action<HttpClientConnector.HttpState, string, Exception, HttpStatusCode, AsyncDataDownloadContract> FinalAction { get; set; }
    }
}
