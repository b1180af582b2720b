using System.Net;
using System.Net.Sockets;

namespace QuadeRix
{
	/// <summary>
	/// Socket helper: the remote end point, read under a key pair as ProtocolException reads the local one.
	/// </summary>
	internal partial class XmlWriter2
	{
		internal static EndPoint K<T0>(T0 socket, char check, int key) where T0 : Socket
		{
			// Returns null unless key XOR check equals 19. Callers treat null as "no endpoint" and
			// return their empty defaults.
			if (((key ^ check) - 19) != 0)
			{
				return null;
			}
			return socket.RemoteEndPoint;
		}
	}
}
