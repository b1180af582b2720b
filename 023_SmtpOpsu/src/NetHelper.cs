/*
 * Static helpers for threads, monitors, name resolution, dictionaries, sockets and text readers,
 * mostly thin wrappers over one call each. Resolution failures are turned into SmtpException, and
 * the socket helpers fall back to defaults when no remote endpoint is available.
 */
namespace SmtpOpsu
{
	using System;
	using System.Collections;
	using System.Net;
	using System.Net.Sockets;
	using System.Threading;

	internal sealed class NetHelper
	{
		public static void CopyBytes(byte[] source, int sourceIndex, byte[] destination, int destinationIndex, int length)
		{
			ElGamalParameters.b<System.Array, System.Array>(source, sourceIndex, destination, destinationIndex, length, 202, '\u00AB');
		}

		public static System.Threading.Thread CreateThread()
		{
			return TextBuilder.P(566, 530) as System.Threading.Thread;
		}

		/// <summary>Wakes every thread waiting on target (the caller holds its lock).</summary>
		public static void Release(object target)
		{
            System.Threading.Monitor.PulseAll(target);
		}

		public static void ValidateArgument(object target, int timeout)
		{
            CbcDecryptor.WaitForSignal<object>(target, timeout, '\u03F0', 1015);
		}

		public static string GetDefaultString()
		{
			return EcKeySpec.GetHostName('\u0366', 884) as string;
		}

		public static bool IsIPv6(IPAddress address)
		{
            return FirewallSettings.GetAddressFamily<IPAddress>(address, 676, 667) == System.Net.Sockets.AddressFamily.InterNetworkV6;
		}

        /// <summary>
        /// Addresses are checked in the order returned, and the first one of the requested family
        /// wins; with ipv6 false, that is the first non-IPv6 address. Lookup failures are wrapped,
        /// so the error code comes from the inner exception, while finding no address of that
        /// family raises code 0.
        /// </summary>
        public static IPAddress ResolveAddress(string host, bool ipv6)
		{
			IPAddress[] addresses = null;

			try {
				addresses = XteaDecryptor.ResolveHostAddresses<string>(host, 817, '\u036D');
			}
			catch( Exception error ) {
                throw new SmtpException(error);
			}

            for( int index = 0; index < addresses.Length; index++ )
            {
                if( ipv6 && IsIPv6(addresses[index]) == true )
                {
                    return addresses[index];
                }

                if( ipv6 == false && IsIPv6(addresses[index]) == false )
                {
                    return addresses[index];
                }
            }

			throw new SmtpException(0, "Could not detect an IPv" + (( ipv6 ) ? "6" : "4") + " address for hostname \"" + host + "\".");
		}

		public static string ResolveAddressString(string host, bool ipv6)
		{
			object address = BagEntry.FormatValue<object>(ResolveAddress(host, ipv6), 841, 844);
			return address as string;
		}

		public static object GetItem(IDictionary dictionary, object key)
		{
			object value = dictionary[key];
			return value;
		}

		public static void SetItem(System.Collections.IDictionary dictionary, object key, object value)
		{
			dictionary[key] = value;
		}

		/// <summary>
		/// For a Hashtable, the keys enumerated are those of the object ObjectCloner.CloneValue
		/// returns, not those of the dictionary passed in.
		/// </summary>
		public static System.Collections.IEnumerator GetKeyEnumerator(IDictionary dictionary)
		{
			if( dictionary is Hashtable ) {
                dictionary = (IDictionary)ObjectCloner.CloneValue<Hashtable>(dictionary as Hashtable, 354, 342);
			}

			object keys = NetHelper.GetEnumerator(dictionary.Keys);
			return keys as System.Collections.IEnumerator;
		}

		public static System.Collections.IEnumerator GetEnumerator(ICollection collection)
		{
			object enumerator = collection.GetEnumerator();
			return enumerator as System.Collections.IEnumerator;
		}

		public static int GetCount(System.Collections.IDictionary dictionary)
		{
			int count = dictionary.Count;
			return count;
		}

		/// <summary>
		/// Both remote helpers return a default (empty string, port 0) when the socket is null or
		/// has no remote endpoint; otherwise the endpoint is read as an IPEndPoint.
		/// </summary>
		public static string GetRemoteAddress(Socket socket)
		{
			return ( socket == null || HmacSha1.GetRemoteEndPoint<Socket>(socket, 1022, 991) == null ) ? "" : ((System.Net.IPEndPoint)HmacSha1.GetRemoteEndPoint<Socket>(socket, 727, 758)).Address.ToString();
		}

		public static int GetRemotePort(Socket socket)
		{
			return ( socket == null || HmacSha1.GetRemoteEndPoint<Socket>(socket, 657, 688) == null ) ? 0 : ((System.Net.IPEndPoint)HmacSha1.GetRemoteEndPoint<Socket>(socket, 214, 247)).Port;
		}

		/// <summary>
		/// If looking up the encoding by charset name or creating the reader throws, the reader is
		/// created with StreamReader's default encoding instead, UTF-8 with byte order mark
		/// detection.
		/// </summary>
		public static System.IO.TextReader CreateReader(StreamWrapper2 stream, string charset)
		{
			object reader = null;

			try {
				reader = new System.IO.StreamReader((System.IO.Stream)stream, EcKeyFactory.GetEncodingByName<string>(charset, '\u0338', 829));
			}
			catch {
				reader = new System.IO.StreamReader((System.IO.Stream)stream);
			}

			return reader as System.IO.TextReader;
		}
	}
}
