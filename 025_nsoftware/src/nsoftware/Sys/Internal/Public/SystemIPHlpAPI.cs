/*
 * Forwards DHCP release or renew, adapter listing, DNS server lookup, MAC address resolution and
 * network parameter queries to zalvodor.IpAddressHelper, and keeps no state. Three extra helpers
 * perform one marshalling, enumeration or address conversion only when the tag and key arguments
 * XOR to the expected value; otherwise they return a fixed fallback.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;

namespace nsoftware.Sys.Internal.Public
{
    using DWORD = System.UInt32;

    internal class SystemIPHlpAPI
    {

        public static void DHCPReleaseRenew(string adapterName, bool release)
        {
            zalvodor.IpAddressHelper.ReleaseRenewDhcp(adapterName, release);
        }

        /// <summary>
        /// The method returns nothing, so the caller reads the results from the adapters list it
        /// passed in.
        /// </summary>
        public static void GetAdapterInfo(IList adapters, bool useOldApi)
        {
            zalvodor.IpAddressHelper.GetAdapters(adapters, useOldApi);
        }

        public static string GetDnsServer()
        {
            return zalvodor.IpAddressHelper.GetDnsServer();
        }

        public static string GetMacAddress(string ipAddress, string sourceAddress)
        {
            return zalvodor.IpAddressHelper.GetMacAddress(ipAddress, sourceAddress);
        }

        public static NetworkParameters GetNetworkParams()
        {
            return zalvodor.IpAddressHelper.GetNetworkParams();
        }

        /// <summary>
        /// Returns null, not an empty string, when key XOR tag is anything other than 102.
        /// </summary>
        internal static string PtrToAnsiString(IntPtr pointer, int tag, short key)
        {
            if ((key ^ tag) - 102 == 0)
            {
                return Marshal.PtrToStringAnsi(pointer);
            }
            return null;
        }

        internal static IEnumerator GetItemEnumerator<T>(T list, int tag, int key) where T : ArrayList
        {
            if ((tag ^ key) - 53 == 0)
            {
                return list.GetEnumerator();
            }
            return null;
        }

        /// <summary>
        /// Returns IPAddress.Address when tag XOR key is 45, and the constant 11 otherwise. That
        /// fallback cannot be told apart from an address whose value is 11.
        /// </summary>
        internal static long ToAddressLong<T>(T address, short tag, int key) where T : System.Net.IPAddress
        {
            if ((tag ^ key) - 45 == 0)
            {
                return address.Address;
            }
            return 11L;
        }
    }
}
