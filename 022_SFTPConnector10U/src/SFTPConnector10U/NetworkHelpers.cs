/*
 * Static helpers that wrap the clock, array copying, socket polling and DNS lookup.
 */
using System;
using System.Net;
using System.Net.Sockets;
using nsoftware.Sys.Internal.Public;
using SFTPConnector10U;

namespace SFTPConnector10U
{
    internal sealed class NetworkHelpers
	{
		internal static long GetUnixTimeMilliseconds()
		{
			long milliseconds;
			DateTime now = HmacMd5Hash.ComputeTimestamp(336, 307);
			// The value from ComputeTicks is treated as 100-nanosecond ticks. A fixed offset is
			// subtracted, and dividing by 10000 turns the remainder into whole milliseconds.
			milliseconds = (CSystemException.ComputeTicks(ref now, 930, 922) - 621355968000000000L) / 10000L;
			return milliseconds;
		}

		internal static void CopyArray(Array source, int sourceIndex, Array destination, int destinationIndex, int length)
		{
			// A length of zero or less skips the copy call entirely, so nothing is checked or
			// moved.
			bool hasItems = length > 0;
			if (hasItems)
			{
				MdnMessage.S<Array, Array>(source, sourceIndex, destination, destinationIndex, length, 347, 323);
			}
		}

		public NetworkHelpers()
		{
		}

		internal static bool PollSocket<T0>(T0 socket, int microseconds, SelectMode mode, char key1, short key2) where T0 : Socket
		{
			return socket.Poll(microseconds, mode);
		}

		internal static IPAddress[] ResolveHostAddresses<T0>(T0 host, char key1, int key2) where T0 : class
		{
			// host is cast to string before the lookup.
			return Dns.GetHostAddresses((string)(object)host);
		}
	}
}
