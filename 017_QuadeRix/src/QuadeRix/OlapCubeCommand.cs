using System.Net;

namespace QuadeRix
{
	/// <summary>
	/// Holds the host-entry helper that address resolution calls (AddressResolver, TraceClient,
	/// SocketServer).
	/// </summary>
	internal class OlapCubeCommand
	{
		/// <summary>
		/// The addresses of a resolved host entry; the two marks are ignored.
		/// </summary>
		internal static IPAddress[] GetHostAddresses<T0>(T0 entry, char mark, char check) where T0 : IPHostEntry
		{
			return entry.AddressList;
		}
	}
}
