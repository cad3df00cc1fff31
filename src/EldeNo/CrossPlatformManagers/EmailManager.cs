/*
 * Passes email requests unchanged to the Android app's email handler, so this class adds no logic
 * of its own.
 */
using System;

namespace EldeNo.CrossPlatformManagers
{
//class device dependent code
	public class EmailManager
	{
		public static void SendEmail(string recipient, string cc = "", string bcc = "", string subject = "", string body = "", string attachment = "", Action<Object> setResultDelegate = null, string[] attachments = null)
		{
			Brararia.AndroidApp.PlatformRequests.EmailHandling.SendEmail(recipient, cc, bcc, subject, body, attachment, setResultDelegate, attachments);
		}
	}
}
