namespace QuadeRix
{
	/// <summary>
	/// The owner of a secure channel: the channel hands it the server's certificate to accept
	/// or reject (J: certificate bytes, subject, issuer, status, accept flag) and its status
	/// messages (uN).
	/// </summary>
	internal interface IClientSession
	{
		void J(byte[] certificate, string subject, string issuer, string status, bool[] accept);

		void uN(string message);
	}
}
