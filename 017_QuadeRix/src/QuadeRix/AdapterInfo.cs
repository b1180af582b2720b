using System;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace QuadeRix
{
	/// <summary>
	/// One network adapter as NetworkAdapterManager lists it, read from the framework's
	/// NetworkInterface (the list NetworkAdapterReader.QueryAdapterInfo fills). Address lists are
	/// space separated; what the platform does not report stays at its default.
	/// </summary>
	internal sealed class AdapterInfo
	{
		public int ComboIndex = 0;
		public string AdapterName = "";
		public string Description = "";
		public string PhysicalAddress = "";
		public int Index = 0;
		public string AdapterType = "";
		public bool DhcpEnabled = false;
		public string IpAddress = "";
		public string IpV6Address = "";
		public string SubnetMask = "";
		public string OtherIPAddresses = "";
		public string Gateways = "";
		public string DhcpServers = "";
		public string DnsServers = "";
		public bool UsesWINS = false;
		public string PrimaryWINSServer = "";
		public string SecondaryWINSServer = "";
		public string LeaseObtained = new DateTime(621355968000000000L).ToString();
		public string LeaseExpires = new DateTime(621355968000000000L).ToString();
		public int ZoneId = 0;
		public string DadState = "";
		public string IpV6DadState = "";
		public string OtherDadStates = "";

		public AdapterInfo(NetworkInterface adapter)
		{
			AdapterName = adapter.Id;
			Description = adapter.Description;
			AdapterType = adapter.NetworkInterfaceType.ToString();
			PhysicalAddress = BitConverter.ToString(adapter.GetPhysicalAddress().GetAddressBytes());
			IPInterfaceProperties properties = adapter.GetIPProperties();
			foreach (UnicastIPAddressInformation address in properties.UnicastAddresses)
			{
				if (address.Address.AddressFamily == AddressFamily.InterNetwork && IpAddress.Length == 0)
				{
					IpAddress = address.Address.ToString();
					SubnetMask = address.IPv4Mask == null ? "" : address.IPv4Mask.ToString();
					DadState = address.DuplicateAddressDetectionState.ToString();
				}
				else if (address.Address.AddressFamily == AddressFamily.InterNetworkV6 && IpV6Address.Length == 0)
				{
					IpV6Address = address.Address.ToString();
					ZoneId = (int)address.Address.ScopeId;
					IpV6DadState = address.DuplicateAddressDetectionState.ToString();
				}
				else
				{
					OtherIPAddresses = Join(OtherIPAddresses, address.Address.ToString());
					OtherDadStates = Join(OtherDadStates, address.DuplicateAddressDetectionState.ToString());
				}
			}
			foreach (GatewayIPAddressInformation gateway in properties.GatewayAddresses)
			{
				Gateways = Join(Gateways, gateway.Address.ToString());
			}
			foreach (System.Net.IPAddress server in properties.DnsAddresses)
			{
				DnsServers = Join(DnsServers, server.ToString());
			}
			try
			{
				foreach (System.Net.IPAddress server in properties.DhcpServerAddresses)
				{
					DhcpServers = Join(DhcpServers, server.ToString());
				}
				IPv4InterfaceProperties ipv4 = properties.GetIPv4Properties();
				if (ipv4 != null)
				{
					Index = ipv4.Index;
					ComboIndex = ipv4.Index;
					DhcpEnabled = ipv4.IsDhcpEnabled;
					UsesWINS = ipv4.UsesWins;
				}
				if (properties.WinsServersAddresses.Count > 0)
				{
					PrimaryWINSServer = properties.WinsServersAddresses[0].ToString();
				}
				if (properties.WinsServersAddresses.Count > 1)
				{
					SecondaryWINSServer = properties.WinsServersAddresses[1].ToString();
				}
			}
			catch (Exception)
			{
				// DHCP and WINS are not reported on every platform.
			}
		}

		private static string Join(string list, string item)
		{
			return list.Length == 0 ? item : list + " " + item;
		}
	}
}
