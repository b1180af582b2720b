using System.Net;

namespace QuadeRix
{
	/// <summary>
	/// The OLAP (BW cube) session of RemoteSession, on an SAP connection. It also holds the
	/// host-entry helper that address resolution calls (AddressResolver, TraceClient,
	/// SocketServer).
	/// </summary>
	internal class OlapCubeCommand : RfcConnection2
	{
		internal sealed class OlapCommandState {
			internal string CubeName, DataSetId, Dimensions, Measures, Variables;
			internal UntypedList Options;
			internal int Position;
		}
		public OlapCubeCommand(object owner, object context)
			: base(owner, context)
		{
		}

		/// <summary>
		/// The addresses of a resolved host entry; the two marks are ignored.
		/// </summary>
		internal static IPAddress[] GetHostAddresses<T0>(T0 entry, char mark, char check) where T0 : IPHostEntry
		{
			return entry.AddressList;
		}
	}
}
