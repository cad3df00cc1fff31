/*
 * Holds a success flag and a message from a remote authentication check.
 */
namespace LannoVex
{
    internal class RemoteAuthenticationResult
    {
        public bool Success { get; set; }
        public string Message { get; set; }
    }
}
