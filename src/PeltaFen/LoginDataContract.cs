/*
 * Holds a client ID, device version information and an auth token.
 */
using LannoVex.Version_Management;


namespace PeltaFen
{
    class LoginDataContract
    {
        public string ClientId { get; set; }
        public DeviceVersionInformation DeviceVersionInfos { get; set; }
        public string AuthToken { get; set; }
    }
}
