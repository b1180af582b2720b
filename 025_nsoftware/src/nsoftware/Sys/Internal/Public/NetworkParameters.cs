using System.ComponentModel;

namespace nsoftware.Sys.Internal.Public
{
	/// <summary>
	/// The machine's network settings (as GetNetworkParams reports them): names, NetBIOS node
	/// type, DNS servers and the routing, proxy and DNS switches.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	internal class NetworkParameters
	{
		internal string hostName;
		internal string domainName;
		internal int nodeType;
		internal string dnsServer;
		internal string otherDNSServers;
		internal string scopeId;
		internal bool routingEnabled;
		internal bool proxyEnabled;
		internal bool dnsEnabled;
	}
}
