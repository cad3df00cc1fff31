/*
 * Serializes the whole contract object to JSON, returned as UTF-8 bytes.
 */
using Newtonsoft.Json;

namespace TCPIPSocketCommunication.Contracts
{
	class BaseMessageContract
	{
		public byte[] GetJsonMessageAsByteArray()
		{
			return System.Text.Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(this));
		}
	}
}
