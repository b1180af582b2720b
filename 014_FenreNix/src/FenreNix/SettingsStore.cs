namespace FenreNix
{
	/// <summary>
	/// The settings of a ProxiedTcpClient.
	/// </summary>
	internal sealed class SettingsStore
	{
		internal int WaitMode;

		internal byte[] FirewallData;

		internal int RemotePort;

		internal string RemoteHost;

		internal bool IsListener;

		internal bool UseCustomQueue;

		internal CommandDispatcher Dispatcher;

		internal bool KeepAlive;

		internal ByteSink FileStream;

		internal Certificate Certificate;

		internal EntryCache TlsEventHandler;

		internal Certificate CertificateSource;

		internal int ConnectRetries;

		internal bool ReuseSession;

		internal IHeaderWriter HeaderWriter;
	}
}
