/*
 * Turns host names or address literals into an IPAddress and converts an address to a four-byte
 * array. Name lookups prefer an IPv4 result, and an empty answer raises HostUnknownException.
 */
namespace EltaFen {
    using System.Net;
    using System.Net.Sockets;

    internal sealed class DnsResolver {
        internal static IPAddress Resolve(string host) {
            // A null name is mapped to an empty one, so the lookup asks for the local machine's
            // own addresses.
            if (host == null || host.Length == 0) {
                host = "";
            }
            return GetHostAddress (host, false) as IPAddress;
        }

        internal static IPAddress ResolveStrict(string host) {
            if (host.Length == 0) {
                throw new HostUnknownException();
            }
            return GetHostAddress (host, false);
        }

        /// <summary>
        /// Address literals are returned without a DNS query. Otherwise the first address of the
        /// wanted family wins, falling back to the first address of any family.
        /// </summary>
        private static IPAddress GetHostAddress (string host, bool useIPv6) {
            IPAddress ipAddress;
            if (IPAddress.TryParse (host, out ipAddress))
                return ipAddress;
            var hostEntry = Dns.GetHostEntry (host);
            if (hostEntry != null && hostEntry.AddressList.Length > 0) {
                foreach (var addr in hostEntry.AddressList) {
                    if (addr.AddressFamily == (useIPv6 ? AddressFamily.InterNetworkV6 : AddressFamily.InterNetwork)) {
                        return addr;
                    }
                }

                return hostEntry.AddressList[0];
            } else
                throw new HostUnknownException ();        
        }

        internal static IPAddress ResolveLocalHost() {
            // The empty name resolves to this machine.
            return Resolve("");
        }

        /// <summary>
        /// Takes the low eight bits four times, least significant byte first, so an Address of
        /// 0x0201A8C0 yields C0, A8, 01, 02. The uint cast keeps only the low 32 bits.
        /// </summary>
        internal static byte[] GetAddressBytes(IPAddress addr) {
            var bytes = new byte[4];
            var value = (uint)addr.Address;
            for (int i = 0; i < 4; i++) {
                bytes[i] = (byte)value;
                value >>= 8;
            }

            return bytes;    
        }
    }
}
