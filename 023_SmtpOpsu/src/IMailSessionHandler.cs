namespace SmtpOpsu
{
	/// <summary>
	/// Receives the certificate store events a MailSession forwards.
	/// </summary>
	internal interface IMailSessionHandler
	{
		void OnDataTransfer(byte[] data, string subject, string issuer, string status, int code, int flags);

		void OnSecureData(byte[] data, string subject, string issuer, string status, bool accept);

		void OnStatusCode(int code, string description);

		void OnEvent(string text, int code, string detail, int flags);

		void OnLine(string line);
	}
}
