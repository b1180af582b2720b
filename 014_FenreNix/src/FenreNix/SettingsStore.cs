namespace FenreNix
{
	/// <summary>
	/// The settings of a ProxiedTcpClient: the wait mode W, the firewall data H, the remote port C
	/// and host x, the listener (P), custom queue (Q), reuse-session (J) and keep-alive (n) flags,
	/// the connect retries A, the command dispatcher B, the file stream o, the certificate T, the
	/// TLS event handler V and the certificate source Y, the header writer G.
	/// </summary>
	internal sealed class SettingsStore
	{
		internal int W;

		internal byte[] H;

		internal int C;

		internal string x;

		internal bool P;

		internal bool Q;

		internal CommandDispatcher B;

		internal bool n;

		internal ByteSink o;

		internal Certificate T;

		internal EntryCache V;

		internal Certificate Y;

		internal int A;

		internal bool J;

		internal IHeaderWriter G;
	}
}
