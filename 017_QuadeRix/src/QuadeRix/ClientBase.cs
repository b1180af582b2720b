namespace QuadeRix
{
	/// <summary>
	/// The component that owns a FileSender and raises its events as its own: the sender hands
	/// its connection status, error, directory entry, transfer and protocol trail events to its
	/// owner (ConnectionFacade5) through these members, the SSL ones through IClientSession.
	/// </summary>
	internal abstract class ClientBase
	{
		internal abstract void ul(string name, int code, string text);

		internal abstract void ON(int code, string text);

		internal abstract void V(string name, string text, bool flag, long size, string details);

		internal abstract void Bs(int code);

		internal abstract void Ol(int code, string text);

		internal abstract void BC(int code);

		internal abstract void t(int code, long total, int percent, byte[] data);

		internal void uN(string message)
		{
			((IClientSession)this).uN(message);
		}

		internal void J(byte[] certificate, string subject, string issuer, string status, bool[] accept)
		{
			((IClientSession)this).J(certificate, subject, issuer, status, accept);
		}
	}
}
