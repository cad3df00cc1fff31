using System;
using LannoVex.BL;
using LannoVex;
using LannoVex.SQLite;
using LannoVex.Version_Management;
using Newtonsoft.Json;

namespace TCPIPSocketCommunication.Contracts
{
	class TaskContract
	{
		public int ENo { get; set; }
		public int LETT { get; set; }
		public int C { get; set; }
		public int LENo { get; set; }
		public int T { get; set; }
		public string sT { get; set; }
		public string PID { get; set; }
		public string Tk { get; set; }
		public string fN { get; set; }
		public string Pm { get; set; }
		public string Pm2 { get; set; }
		public string Pm3 { get; set; }
		public string COMP { get; set; }
		public string D1 { get; set; }
		public string D2 { get; set; }
		public string INB64 { get; set; }

		/// <summary>
		/// The text fields are sent Base64-encoded, and empty ones as "".
		/// </summary>
		public TaskContract(ref TcpTransferParameter content)
		{
			this.ENo = content.EntryNo;
			this.LETT = content.LinkedTaskType;
			this.C = content.Channel;
			this.LENo = content.LinkedTaskEntryNo;
			this.T = content.Type;
			this.sT = content.SubType;
			this.PID = content.ProcessId;
			this.Pm = !string.IsNullOrEmpty(content.Parameters) ? TCPMessageManager.EncodeToBase64(content.Parameters) : "";
			this.Pm2 = !string.IsNullOrEmpty(content.Parameters2) ? TCPMessageManager.EncodeToBase64(content.Parameters2) : "";
			this.Pm3 = !string.IsNullOrEmpty(content.Parameters3) ? TCPMessageManager.EncodeToBase64(content.Parameters3) : "";
			// Company is sent as plain text when protocol feature 2 is active, and Base64-encoded
			// otherwise.
			this.COMP = !string.IsNullOrEmpty(content.Company) ? VersionManager.CheckForFeatureActivatingWithProtocolVersion(2) ? content.Company : TCPMessageManager.EncodeToBase64(content.Company) : "";
			this.D1 = !string.IsNullOrEmpty(content.Description1) ? TCPMessageManager.EncodeToBase64(content.Description1) : "";
			this.D2 = !string.IsNullOrEmpty(content.Description2) ? TCPMessageManager.EncodeToBase64(content.Description2) : "";
			this.INB64 = TCPMessageManager.EncodeToBase64(Session.GetInstance().InstanceName);
		}
	}
}
