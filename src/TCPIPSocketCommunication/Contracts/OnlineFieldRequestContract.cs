using System;
using LannoVex.Helper;
using LannoVex;
using LannoVex.SQLite;
using Newtonsoft.Json;

namespace TCPIPSocketCommunication.Contracts
{
	class OnlineFieldRequestContract : BaseMessageContract
	{
		/// <summary>
		/// This contract is sent with dc 10.
		/// </summary>
		public int dc { get; set; } = 10;
		public TaskContract[] dataObj = new TaskContract[1];

		public OnlineFieldRequestContract(ref TcpTransferParameter content)
		{
			// Data is compressed without a null check, so null Data throws. No file name is sent.
			this.dataObj[0] = new TaskContract(ref content)
			{
				Tk = Convert.ToBase64String(content.Data.CompressStringToByteArray()),
				fN = string.Empty
			};
		}
	}
}
