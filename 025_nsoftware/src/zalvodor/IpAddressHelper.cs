namespace zalvodor
{
	using System;
	using System.Collections;
	using System.Net;
	using System.Net.NetworkInformation;
	using System.Runtime.InteropServices;
	using nsoftware.Sys.Internal.Public;

	/// <summary>
	/// The adapter, DNS, MAC address and DHCP queries of SystemIPHlpAPI, read through the
	/// framework's network information classes; DHCP release and renewal call iphlpapi.dll
	/// (Windows only).
	/// </summary>
	internal sealed class IpAddressHelper
	{
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		private struct AdapterIndexMap
		{
			public int Index;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
			public string Name;
		}

		[DllImport("iphlpapi.dll")]
		private static extern int GetInterfaceInfo(IntPtr table, ref int size);

		[DllImport("iphlpapi.dll")]
		private static extern int IpReleaseAddress(ref AdapterIndexMap adapter);

		[DllImport("iphlpapi.dll")]
		private static extern int IpRenewAddress(ref AdapterIndexMap adapter);

		/// <summary>
		/// Releases or renews the DHCP lease of the adapter whose name ends with adapterName.
		/// </summary>
		internal static void ReleaseRenewDhcp(string adapterName, bool release)
		{
			int size = 0;
			GetInterfaceInfo(IntPtr.Zero, ref size);
			IntPtr table = Marshal.AllocHGlobal(size);
			try
			{
				int result = GetInterfaceInfo(table, ref size);
				if (result != 0) throw new CSystemException(result);
				int count = Marshal.ReadInt32(table);
				int entrySize = Marshal.SizeOf(typeof(AdapterIndexMap));
				for (int index = 0; index < count; index++)
				{
					AdapterIndexMap adapter = (AdapterIndexMap)Marshal.PtrToStructure(IntPtr.Add(table, 4 + index * entrySize), typeof(AdapterIndexMap));
					if (!adapter.Name.EndsWith(adapterName, StringComparison.OrdinalIgnoreCase)) continue;
					result = release ? IpReleaseAddress(ref adapter) : IpRenewAddress(ref adapter);
					if (result != 0) throw new CSystemException(result);
					return;
				}
				throw new CSystemException(1168);
			}
			finally
			{
				Marshal.FreeHGlobal(table);
			}
		}

		/// <summary>
		/// Replaces the list's items with the machine's network interfaces.
		/// </summary>
		internal static void GetAdapters(IList adapters, bool useOldApi)
		{
			adapters.Clear();
			foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
			{
				adapters.Add(adapter);
			}
		}

		private static ArrayList GetDnsServers()
		{
			ArrayList servers = new ArrayList();
			foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
			{
				if (adapter.OperationalStatus != OperationalStatus.Up) continue;
				foreach (IPAddress server in adapter.GetIPProperties().DnsAddresses)
				{
					if (!servers.Contains(server.ToString())) servers.Add(server.ToString());
				}
			}
			return servers;
		}

		/// <summary>
		/// The first DNS server of the adapters that are up, or "" when there is none.
		/// </summary>
		internal static string GetDnsServer()
		{
			ArrayList servers = GetDnsServers();
			return servers.Count == 0 ? "" : (string)servers[0];
		}

		/// <summary>
		/// The MAC address (hex digits separated by '-') of the local adapter that has ipAddress;
		/// "" when no adapter of this machine has it.
		/// </summary>
		internal static string GetMacAddress(string ipAddress, string sourceAddress)
		{
			IPAddress address = IPAddress.Parse(ipAddress);
			foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
			{
				foreach (UnicastIPAddressInformation unicast in adapter.GetIPProperties().UnicastAddresses)
				{
					if (!unicast.Address.Equals(address)) continue;
					byte[] mac = adapter.GetPhysicalAddress().GetAddressBytes();
					return BitConverter.ToString(mac);
				}
			}
			return "";
		}

		internal static NetworkParameters GetNetworkParams()
		{
			IPGlobalProperties properties = IPGlobalProperties.GetIPGlobalProperties();
			NetworkParameters parameters = new NetworkParameters();
			parameters.hostName = properties.HostName;
			parameters.domainName = properties.DomainName;
			parameters.nodeType = (int)properties.NodeType;
			parameters.scopeId = properties.DhcpScopeName;
			parameters.proxyEnabled = properties.IsWinsProxy;
			parameters.routingEnabled = properties.GetIPv4GlobalStatistics().ForwardingEnabled;
			ArrayList servers = GetDnsServers();
			parameters.dnsEnabled = servers.Count > 0;
			parameters.dnsServer = servers.Count == 0 ? "" : (string)servers[0];
			servers.Remove(parameters.dnsServer);
			parameters.otherDNSServers = string.Join(" ", (string[])servers.ToArray(typeof(string)));
			return parameters;
		}

		/// <summary>
		/// The rest of the text from startIndex on.
		/// </summary>
		internal static string u(string text, int startIndex, int unused1, int unused2)
		{
			return text.Substring(startIndex);
		}
	}

	internal sealed class AdapterInfo
	{
		/// <summary>
		/// Whether the token differs from the expected one (a null token differs).
		/// </summary>
		internal static bool p(string token, string expected, char unused1, char unused2)
		{
			return token != expected;
		}
	}
}
