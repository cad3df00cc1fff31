/*
 * Serialized as JSON with dc fixed at 3, plus entry number, file name and instance name.
 */
using Newtonsoft.Json;

namespace TCPIPSocketCommunication.Contracts
{
	//dc 3 - delete server file
	class DeleteFileContract : BaseMessageContract
	{
		public int dc { get; set; } = 3;
		public int eN { get; set; }
		public string fln { get; set; }
		public string INB64 { get; set; }
	}
}
