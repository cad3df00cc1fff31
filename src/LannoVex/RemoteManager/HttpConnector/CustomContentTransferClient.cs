/*
 * Sends one POST or GET over its own HttpClient and reports the outcome only through the callback
 * properties, not through return values. PostAsync reports to FinalActionUpload. GetAsync builds a
 * query string from QueryParameter and reports to both download callbacks. A 205 response is
 * treated as a reset signal and passed on as HttpState.ResetClient. Callers set the callbacks and
 * query parameters before starting a request, and Dispose releases the underlying HttpClient.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Net;
using System.Net.Http;
using LannoVex;
using LannoVex.BL;
using LannoVex.Extensions.Contracts;
using LannoVex.FileManager;
using LannoVex.internalTable;

namespace LannoVex.RemoteManager.HttpConnector
{
	internal class CustomContentTransferClient
	{
		#region Private Fields

		/// <summary>
		/// Created once per instance with a handler that hands server-certificate checks to
		/// RemoteSslAuthentication.ValidateServerCertificate.
		/// </summary>
		private readonly HttpClient _transferClient;
		/// <summary>
		/// Only PostAsync stores its response here; GetAsync keeps its response in a local
		/// variable.
		/// </summary>
		private HttpResponseMessage _httpResponseMessage;
		/// <summary>
		/// Passed back unchanged as the last argument of FinalActionAsyncDownload.
		/// </summary>
		public AsyncDataDownloadContract AsyncDataDownloadContract;
		/// <summary>
		/// Milliseconds, so requests time out after two minutes; applied in the constructor and
		/// again before every GET.
		/// </summary>
		private const int Timeout = 120000;
		#endregion

		#region Public Fields

		/// <summary>
		/// Checked only after a response arrives. When true, the success callbacks are skipped, but
		/// the ResetClient and Failure callbacks still run.
		/// </summary>
		public bool IsCanceled;

		public Action<HttpClientConnector.HttpState, DownloadDataCompletedEventArgs, Exception, CustomContentTransferClient> FinalActionDownload { get; set; }
		public Action<HttpClientConnector.HttpState, byte[], Exception, AsyncDataDownloadContract> FinalActionAsyncDownload { get; set; }
		public Action<HttpClientConnector.HttpState, Exception, CustomContentTransferClient> FinalActionUpload { get; set; }

		public Dictionary<string, object> QueryParameter { get; }
		#endregion

		#region Constructor

		internal CustomContentTransferClient(CustomContentTransferClientType clientType)
		{
			QueryParameter = new Dictionary<string, object>();
			var clientHandler = new HttpClientHandler
			{
				ClientCertificateOptions = ClientCertificateOption.Manual,
				ServerCertificateCustomValidationCallback = RemoteSslAuthentication.ValidateServerCertificate
			};
			_transferClient = new HttpClient(clientHandler) { Timeout = TimeSpan.FromMilliseconds(Timeout) };
		}
		#endregion

		#region PostAsync

		internal async void PostAsync(Uri address, byte[] data)
		{
			try
			{
				// The whole body is wrapped in a MemoryStream. Any exception from sending or from
				// the status check lands in the catch below as Failure.
				_httpResponseMessage = await _transferClient.PostAsync(address, new StreamContent(new MemoryStream(data)));
				_httpResponseMessage.EnsureSuccessStatusCode();
				// 205 is a 2xx code, so it passes EnsureSuccessStatusCode and is caught here; both
				// callbacks are told to reset.
				if (_httpResponseMessage.StatusCode == (HttpStatusCode)205)
				{
					FinalActionDownload?.Invoke(HttpClientConnector.HttpState.ResetClient, null, null, this);
					FinalActionUpload?.Invoke(HttpClientConnector.HttpState.ResetClient, null, this);
				}
				else
				{
					if (IsCanceled) return;
					// Only 200 counts as Success; any other 2xx code, such as 204, is reported as
					// Failure.
					FinalActionUpload?.Invoke(_httpResponseMessage.StatusCode == HttpStatusCode.OK ? HttpClientConnector.HttpState.Success: HttpClientConnector.HttpState.Failure , null, this);
				}
			}
			catch (Exception ex)
			{
				FinalActionUpload?.Invoke(HttpClientConnector.HttpState.Failure, ex, this);
			}
		}


		#endregion

		#region GetAsync

		internal async void GetAsync(Uri address)
		{
			try
			{
				var urlQueryParameter = address.AbsoluteUri;
				// Example: QueryParameter {un: "a b", type: "file"} gives
				// "...?un=a%20b&type=file". Keys and values are escaped, values through their
				// string form, and an empty dictionary leaves a bare "?".
				urlQueryParameter += "?" + string.Join("&", QueryParameter.Select(x => $"{Uri.EscapeDataString(x.Key)}={Uri.EscapeDataString($"{x.Value}")}").ToArray());
				_transferClient.Timeout = TimeSpan.FromMilliseconds(Timeout);
				var httpResponseMessage = await _transferClient.GetAsync(new Uri(urlQueryParameter, UriKind.Absolute));
				httpResponseMessage.EnsureSuccessStatusCode();
				if (httpResponseMessage.StatusCode == (HttpStatusCode)205)
				{
					FinalActionDownload?.Invoke(HttpClientConnector.HttpState.ResetClient, null, null, this);
					FinalActionAsyncDownload?.Invoke(HttpClientConnector.HttpState.ResetClient, null, null, null);
				}
				else
				{
					var mByteArray = await httpResponseMessage
						.Content
						.ReadAsByteArrayAsync();

					if (IsCanceled) return;
					// ToArray copies the bytes, so each callback gets its own array.
					FinalActionDownload?.Invoke(HttpClientConnector.HttpState.Success, new DownloadDataCompletedEventArgs(mByteArray.ToArray(), null, false), null, this);
					FinalActionAsyncDownload?.Invoke(HttpClientConnector.HttpState.Success, mByteArray.ToArray(), null, AsyncDataDownloadContract);
				}
			}
			catch (Exception ex)
			{
				// An exception thrown inside a success callback also lands here, so the callbacks
				// can be invoked a second time with Failure.
				FinalActionDownload?.Invoke(HttpClientConnector.HttpState.Failure,null, ex, this);
				FinalActionAsyncDownload?.Invoke(HttpClientConnector.HttpState.Failure, null, ex, AsyncDataDownloadContract);
			}
		}

		/// <summary>
		/// A failed delete is logged under HttpGeneral and not rethrown, so callers carry on.
		/// </summary>
		internal void DeleteTempFile(string fileName)
		{
			try
			{
				File.Delete(fileName);
			}
			catch
			{
				Debugger.WriteLine(LoggingType.HttpGeneral, "could not delete file:{0}", fileName);
			}
		}

		#endregion

		public void Dispose()
		{
			_transferClient?.Dispose();
		}

	}
}
