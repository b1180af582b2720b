/*
 * Wraps Windows IP Helper calls that release or renew an adapter's address, resolve a host's
 * hardware address, and collect DNS and network settings. Adapter and DNS data come from helper
 * objects that walk native linked lists. ReleaseOrRenewAdapter and ResolveMacAddress pass native
 * pointers taken from those objects into the P/Invoke entry points, and any nonzero return code is
 * thrown as a CSystemException. ResolveMacAddress relies on FillAdapterList to choose the
 * interface it resolves through. DNS server text is built by walking a chain of DnsServerNode
 * objects.
 */
using nsoftware.Sys.Internal.Public;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Versioning;
using System.Text;

namespace AS2Connector34y
{
	[EditorBrowsable(EditorBrowsableState.Never)]
	internal sealed class IpHelper
	{
		/// <summary>
		/// Plain holder for two hash algorithms, a label, salt, digest, buffer and length; it has
		/// no logic of its own, and each field starts as null or zero.
		/// </summary>
		internal sealed class HashState
		{
			internal HashAlgorithm PrimaryHasher = null;

			internal HashAlgorithm SecondaryHasher = null;

			internal string Label = null;

			internal byte[] Salt = null;

			internal byte[] Digest = null;

			internal byte[] Buffer = null;

			internal int Length = 0;

			internal HashState()
			{
			}
		}

		/// <summary>
		/// These IP Helper functions return a Win32 error code, 0 on success; the size arguments
		/// passed by ref let a call report the buffer size it needs.
		/// </summary>
		[DllImport("IPHlpAPI.dll", EntryPoint = "GetNetworkParams", CharSet = CharSet.Auto)]
		internal static extern int GetNetworkParams(IntPtr p0, ref int p1);

		[DllImport("IPHlpAPI.dll", EntryPoint = "GetAdaptersInfo", CharSet = CharSet.Auto)]
		internal static extern int GetAdaptersInfo(IntPtr p0, ref int p1);

		[DllImport("IPHlpAPI.dll", EntryPoint = "GetAdaptersAddresses", CharSet = CharSet.Auto)]
		internal static extern uint GetAdaptersAddresses(uint p0, uint p1, IntPtr p2, IntPtr p3, ref uint p4);

		[DllImport("IPHlpAPI.dll", EntryPoint = "IpReleaseAddress", CharSet = CharSet.Auto)]
		internal static extern int IpReleaseAddress(IntPtr p0);

		[DllImport("IPHlpAPI.dll", EntryPoint = "GetPerAdapterInfo", CharSet = CharSet.Auto)]
		internal static extern int GetPerAdapterInfo(int p0, IntPtr p1, ref int p2);

		[DllImport("IPHlpAPI.dll", EntryPoint = "IpRenewAddress", CharSet = CharSet.Auto)]
		internal static extern int IpRenewAddress(IntPtr p0);

		[DllImport("IPHlpAPI.dll", EntryPoint = "SendARP", CharSet = CharSet.Auto)]
		internal static extern int SendARP(int p0, int p1, byte[] p2, ref int p3);

		[DllImport("IPHlpAPI.dll", EntryPoint = "ResolveIpNetEntry2", CharSet = CharSet.Auto)]
		internal static extern int ResolveIpNetEntry2(IntPtr p0, IntPtr p1);

		[DllImport("IPHlpAPI.dll", EntryPoint = "GetInterfaceInfo", CharSet = CharSet.Auto)]
		internal static extern int GetInterfaceInfo(IntPtr p0, ref int p1);

		public IpHelper()
		{
		}

		internal static void ReleaseOrRenewAdapter(string adapterName, bool release)
		{
			AdapterCollection adapters = new AdapterCollection();
			// The requested name and each adapter name both pass through
			// GetTaskCommand.TransformString, so they are compared in the same form.
			adapterName = GetTaskCommand.TransformString(adapterName, 'ư', 'Ɗ');
			int i = 0;
			while (i < adapters.j())
			{
				object adapter = adapters.s()[i];
				// The first adapter for which StringIndexer.b returns a nonnegative index is used,
				// and only that adapter is released or renewed.
				if (StringIndexer.b(GetTaskCommand.TransformString(((NamedAdapter)adapter).Q(), 'ç', 'Ý'), adapterName, 290, 261) >= 0)
				{
					int result = 0;
					if (release)
					{
						// The adapter object is cast through StructBase to IntPtr to supply the
						// native argument.
						result = IpReleaseAddress((IntPtr)(StructBase)adapter);
					}
					else
					{
						result = IpRenewAddress((IntPtr)(StructBase)adapter);
					}
					if (result != 0)
					{
						throw new CSystemException(result);
					}
					return;
				}
				i++;
			}
			// Reached only when no adapter matches, including when the collection is empty.
			throw new Exception("Could not find an adapter matching the given name.");
		}

		/// <summary>
		/// Accepts a literal IP or a host name for the target; a null or empty source means no
		/// source address is used.
		/// </summary>
		internal static string ResolveMacAddress(string address, string sourceAddress)
		{
			IPAddress target, source;
			if (!(IPAddress.TryParse(address, out target)))
				target = null;
			if (!(sourceAddress != null && sourceAddress.Length != 0 && IPAddress.TryParse(sourceAddress, out source)))
				source = null;
			if (target == null)
			{
				IPHostEntry entry = Dns.GetHostEntry(address);
				if (entry.AddressList.Length == 0)
					throw new Exception("Cannot resolve IP address \"" + address + "\".");
				// Only the first DNS result is used, so for a host with both IPv4 and IPv6 records
				// the family depends on the resolver's order.
				target = entry.AddressList[0];
			}
			// The 32-byte buffer holds the address; length is overwritten with the real byte count
			// on success.
			int length = 32;
			byte[] mac = new byte[length];
			int result = 0;
			if (Environment.OSVersion.Version.Major > 5)
			{
				AdapterSelector selector = new AdapterSelector();
				IList adapters = new ArrayList();
				FillAdapterList(adapters, false);
				// With no source, the first adapter in the list is chosen; with a source, the
				// first adapter whose IPv4 or IPv6 text equals it. If none matches, selector.H is
				// never called.
				foreach (AdapterInfo adapter in adapters)
				{
					if (source != null)
					{
						if (source.AddressFamily == AddressFamily.InterNetwork)
						{
							if (adapter.IpAddress != source.ToString())
								continue;
						}
						else if (adapter.IpV6Address != source.ToString())
						{
							continue;
						}
					}
					selector.H((short)adapter.Index);
					break;
				}
				selector.k(target);
				IntPtr sourcePointer = IntPtr.Zero;
				if (source != null)
				{
					sourcePointer = AdapterItem.V(source);
				}
				result = ResolveIpNetEntry2(selector.p, sourcePointer);
				if (sourcePointer != IntPtr.Zero)
				{
					// The source pointer is freed whether or not the resolve call succeeded.
					RtlLib.FreeGlobalMemory(sourcePointer, 980, 909);
				}
				if (result == 0)
				{
					length = selector.O();
					Array.Copy(selector.C(), mac, length);
				}
			}
			else
			{
				// This branch runs only when the OS major version is 5 or below, where SendARP
				// supports only IPv4 targets.
				if (target.AddressFamily == AddressFamily.InterNetwork)
				{
					int destination = (int)AddressToUint.K(target, '\u0086', 226);
					int origin = 0;
					if (source != null)
					{
						origin = (int)AddressToUint.K(source, '͇', 803);
					}
					result = SendARP(destination, origin, mac, ref length);
				}
				else
				{
					throw new Exception("IPv6 MAC address resolution is only supported in Windows 6 (Vista) and higher.");
				}
			}
			if (result != 0)
			{
				throw new CSystemException(result);
			}
			StringBuilder builder = new StringBuilder();
			// The X format drops leading zeros, so a "0" is prepended below 16: bytes 0x0A and
			// 0x1B become "0A-1B". A zero length yields an empty string.
			if (length > 0)
			{
				builder.Append(string.Format("{0}{1:X}", (mac[0] < 16 ? "0" : ""), mac[0]));
				for (int index = 1; index < length; index++)
				{
					builder.Append(string.Format("-{0}{1:X}", (mac[index] < 16 ? "0" : ""), mac[index]));
				}
			}
			return builder.ToString();
		}

		internal static string GetDnsSuffix()
		{
			NetworkInfoSource info = new NetworkInfoSource();
			string suffix;
			// Prefers the first entry of the node from info.V(), falls back to info.F(), and
			// returns null when both are null.
			if (info.V() != null)
				suffix = info.V().F().D();
			else if (info.F() != null)
				suffix = info.F().F().D();
			else
				suffix = null;
			return suffix;
		}

		internal static NetworkParameters GetNetworkParameters()
		{
			NetworkInfoSource info = new NetworkInfoSource();
			NetworkParameters parameters = new NetworkParameters();
			parameters.hostName = info.b();
			parameters.domainName = info.M();
			parameters.nodeType = info.G();
			object node = info.V();
			if (node is DnsServerNode)
			{
				// The first server goes to dnsServer and the chain continues from the node after
				// it, so otherDNSServers holds the rest.
				parameters.dnsServer = ((DnsServerNode)node).F().D();
				node = ((DnsServerNode)node).e();
			}
			else
			{
				node = info.F();
				if (node is DnsServerNode)
					parameters.dnsServer = ((DnsServerNode)node).F().D();
				node = ((DnsServerNode)node).e();
			}
			parameters.otherDNSServers = GetDnsServerList(node as DnsServerNode);
			parameters.scopeId = info.H();
			parameters.routingEnabled = info.y();
			parameters.proxyEnabled = info.i();
			parameters.dnsEnabled = info.j();
			return parameters;
		}

		internal static void FillAdapterList(IList adapters, bool legacy)
		{
			// Major version 4 or below, or legacy, walks AddressNode records; otherwise it walks
			// UnicastAddressNode records. The list is cleared first.
			if (Environment.OSVersion.Version.Major <= 4 || legacy)
			{
				AddressNode node = new AddressNode();
				adapters.Clear();
				while (node != null)
				{
					// The starting node is always added, and each further node follows until the
					// next link is null.
					adapters.Add(AdapterFactory.x(node));
					node = node.D() as AddressNode;
				}
			}
			else
			{
				UnicastAddressNode node = new UnicastAddressNode();
				adapters.Clear();
				while (node != null)
				{
					adapters.Add(AdapterFactory.x(node));
					node = node.C() as UnicastAddressNode;
				}
			}
		}

		internal static string GetDnsServerList(DnsServerNode node)
		{
			return JoinDnsServers(node, true);
		}

		/// <summary>
		/// Joins server entries with single spaces. With includeFirst, entries A, B and C give "A B
		/// C"; without it they give "B C". A null node or a zero pointer gives "".
		/// </summary>
		internal static string JoinDnsServers(DnsServerNode node, bool includeFirst)
		{
			if (node == null || node.p == IntPtr.Zero)
				return "";
			StringBuilder builder = new StringBuilder();
			if (includeFirst && node.F() != null)
			{
				builder.Append(node.F().D());
			}
			// Stops when the next node is null or has the current node's pointer, so a self-linked
			// entry cannot loop forever.
			while (node.e() != null && node.e().p != node.p)
			{
				node = node.e();
				if (node.F() != null)
				{
					if (builder.Length > 0)
						builder.Append(" ");
					builder.Append(node.F().D());
				}
			}
			return builder.ToString();
		}
	}
}
