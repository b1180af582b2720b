namespace QuadeRix
{
	/// <summary>
	/// The component that owns a connection and raises the connection's events as its own:
	/// As2Message hands its connected, disconnected, error, redirect, cookie, transfer and SSL
	/// events to its owner through these members.
	/// </summary>
	public abstract class BaseConnection
	{
		internal abstract void Ys(int code, string description);

		internal abstract void YC(int code, string description);

		internal abstract void YM(string location, bool[] accept);

		internal abstract void N(string name, string value, string expires, string domain, string path, bool secure);

		internal abstract void uC(int direction, long bytesTransferred, int percentDone, byte[] text);

		internal abstract void YN(int code, string description);

		/// <summary>The SSL status and server certificate go to the owner's IClientSession members.</summary>
		internal void uN(string text)
		{
			((IClientSession)this).uN(text);
		}

		internal void J(byte[] certificate, string subject, string issuer, string status, bool[] accept)
		{
			((IClientSession)this).J(certificate, subject, issuer, status, accept);
		}
	}
}
