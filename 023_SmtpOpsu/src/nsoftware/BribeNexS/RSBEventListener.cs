using System;

namespace nsoftware.BribeNexS
{
	/// <summary>
	/// The SMTP component's events, implemented by the operations that use it (Expand,
	/// VerifyAddress); MailSender raises them on the owner it was given.
	/// </summary>
	public interface RSBEventListener
	{
		void FireConnectionStatus(String connectionEvent, int statusCode, String description);

		void FireEndTransfer(int direction);

		void FireError(int errorCode, String description);

		void FireExpand(String address);

		void FirePITrail(int direction, String message);

		void FireStartTransfer(int direction);

		void FireTransfer(int direction, long bytesTransferred, int percentDone);

		void FireSSLServerAuthentication(byte[] certEncoded, string subject, string issuer, string status, bool[] accept);

		void FireSSLStatus(String status);
	}
}
