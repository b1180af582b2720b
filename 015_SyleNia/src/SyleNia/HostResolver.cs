/*
 * Turns a host name or address text into one IPAddress. Resolve substitutes a value from
 * SystemInfo.GetHostInfo when the host is null or empty, while ResolveStrict rejects an empty host
 * with HostUnknownException. Both then call Lookup, which accepts literal addresses directly and
 * otherwise queries DNS.
 */
using nsoftware.Sys.Internal.Public;
using System.Net;
using System.Net.Sockets;

namespace SyleNia
{
	internal sealed class HostResolver
	{
		static HostResolver()
		{
			AsnResolverElement.RegisterResolver();
		}
		internal static IPAddress Resolve(string host)
		{
			if (host == null || host.Length == 0)
			{
				host = SystemInfo.GetHostInfo('˲', 726);
			}
			return Lookup(host, false);
		}
		internal static IPAddress ResolveStrict(string host)
		{
			if (host.Length == 0)
			{
				throw new HostUnknownException();
			}
			return Lookup(host, false);
		}
		private static IPAddress Lookup(string host, bool preferIPv6)
		{
			IPAddress result;
			// Literal address text is parsed without any DNS query.
			if (!IPAddress.TryParse(host, out result))
			{
				IPHostEntry entry = Dns.GetHostEntry(host);
				IPAddress[] addresses = entry.AddressList;
				if (addresses == null || addresses.Length == 0)
				{
					throw new HostUnknownException();
				}
				result = null;
				// Both callers pass false, so the IPv4 family is the one sought.
				AddressFamily family = preferIPv6 ? AddressFamily.InterNetworkV6 : AddressFamily.InterNetwork;
				for (int i = 0; i < addresses.Length; i++)
				{
					IPAddress address = addresses[i];
					if (address.AddressFamily == family)
					{
						result = address;
						break;
					}
				}
				if (result == null)
				{
					// No address of the wanted family was found, so the first entry of any family
					// is used.
					result = addresses[0];
				}
			}
			return result;
		}
		internal static IPAddress GetLocalHost()
		{
			return Resolve("");
		}
		internal static byte[] GetAddressBytes(IPAddress address)
		{
			// The lowest byte of the Address value is taken first and the value is shifted right
			// eight bits per step, so bytes[0] holds the least significant byte.
			byte[] bytes = new byte[4];
			uint num = (uint)address.Address;
			for (int i = 0; i < 4; i++)
			{
				bytes[i] = (byte)(num & 255u);
				num >>= 8;
			}
			return bytes;
		}
		public HostResolver()
		{
		}
		internal static string FindOidName(uint keyType, byte[] key, int groupId, int check1, int check2)
		{
			return WinSSL.CryptFindOIDInfoReturnString(keyType, key, groupId);
		}
	}
}
