/*
 * Serialized with dc 2 and the Base64-encoded instance name only.
 */
using Newtonsoft.Json;

namespace TCPIPSocketCommunication.Contracts
{
	//dc 2 - check connection
	class HandshakeContract : BaseMessageContract
	{
		public int dc { get; set; } = 2;
		public string INB64 { get; set; }
	}
}
