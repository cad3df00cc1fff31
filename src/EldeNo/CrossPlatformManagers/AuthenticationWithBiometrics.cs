/*
 * Holds the biometric state the device reports and delegates to turn biometric login on or off.
 */
using System;

namespace EldeNo.CrossPlatformManagers
{
	public class AuthenticationWithBiometrics
	{
		public enum DetectedBiometric
		{
			None,
			Any
		}

		public DetectedBiometric DeviceDetectedBiometric { get; set; }
		public Func<string, string, string, bool> ActivateBiometricLogin;
		public Func<string, string, bool, bool> DeactivateBiometricLogin;

		/// <summary>
		/// Joins the parts with colons and lowercases the result, so "User","Srv",443 gives
		/// "user:srv:443".
		/// </summary>
		public static string BuildInstanceName(string userName, string server, int port)
		{
			return $"{userName}:{server}:{port}".ToLower();
		}

		public static string BuildInstanceName(string userName, string server, string port)
		{
			return $"{userName}:{server}:{port}".ToLower();
		}
	}
}
