using System;

namespace EldeNo.CrossPlatformManagers
{
//class device dependent code
	public class EmailManager
	{
		/// <summary>
		/// The platform's e-mail handler (the Android app's EmailHandling.SendEmail); set by the platform while the
		/// Android app is not part of this build.
		/// </summary>
		public static Action<string, string, string, string, string, string, Action<Object>, string[]> PlatformSendEmail;

		/// <summary>
		/// Forwards every argument unchanged to the Android e-mail handler.
		/// </summary>
		public static void SendEmail(string recipient, string cc = "", string bcc = "", string subject = "", string body = "", string attachment = "", Action<Object> setResultDelegate = null, string[] attachments = null)
		{
			PlatformSendEmail?.Invoke(recipient, cc, bcc, subject, body, attachment, setResultDelegate, attachments);
		}
	}
}
