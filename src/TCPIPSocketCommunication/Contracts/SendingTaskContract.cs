using System;
using LannoVex.FileManager;
using LannoVex.Helper;
using LannoVex;
using LannoVex.SQLite;
using Newtonsoft.Json;

namespace TCPIPSocketCommunication.Contracts
{
	//dc 3000 - sending task
	class SendingTaskContract : BaseMessageContract
	{
		public int dc { get; set; } = 3000;
		public TaskContract[] dataObj = new TaskContract[1];

		public SendingTaskContract(ref TcpTransferParameter content)
		{
			// The payload is encoded twice. The file data is Base64-encoded, that string is
			// compressed, and the compressed bytes are Base64-encoded again. Empty Data gives "".
			this.dataObj[0] = new TaskContract(ref content)
			{
				Tk = !string.IsNullOrEmpty(content.Data) ? Convert.ToBase64String(Convert.ToBase64String(FileManagement.HandleDataPerFile(content)).CompressStringToByteArray()) : "",
				fN = content.FileName
			};
		}
	}


}
