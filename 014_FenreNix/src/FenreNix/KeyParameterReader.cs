/*
 * Builds a full DSA key, including its private value, from a packet of bit-field blocks. It also
 * holds helpers that read a match count, connect a socket or fetch response headers only when two
 * arguments XOR to a fixed value.
 */
#region

using System;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;

#endregion

namespace FenreNix
{
	internal sealed class KeyParameterReader : DsaKeyBase
	{
		/// <summary>
		/// Reads two leading 32-bit words, which are discarded, then p, q, g, y and x as bit-field
		/// blocks, in that order.
		/// </summary>
		public KeyParameterReader(byte[] pfx, string p)
		{
			PacketBuffer wrap = new PacketBuffer(pfx);
			// Any exception from the reads becomes CodecException 280, so InitializeDsaKey is
			// reached only when all five values were read.
			try
			{
				wrap.ReadInt32();
				wrap.ReadInt32();
				Prime = new BigIntegerWrapper(1, wrap.ReadBitFieldBytes());
				Subprime = new BigIntegerWrapper(1, wrap.ReadBitFieldBytes());
				Generator = new BigIntegerWrapper(1, wrap.ReadBitFieldBytes());
				PublicValue = new BigIntegerWrapper(1, wrap.ReadBitFieldBytes());
				PrivateValue = new BigIntegerWrapper(1, wrap.ReadBitFieldBytes());
			}
			catch (Exception)
			{
				throw new CodecException(280, "Error decoding key: password was incorrect.");
			}
			InitializeDsaKey(p);
		}

		internal static int CountMatches<T0>(T0 arg0, short arg1, short arg2) where T0 : MatchCollection
		{
			// Returns 10 instead of the match count unless arg1 XOR arg2 is 80.
			if ((arg1 ^ arg2) - 80 != 0)
			{
				return 10;
			}
			int cnt = arg0.Count;
			return cnt;
		}

		internal static void ConnectSocket<ListPartType, ElementType>(
			ListPartType arg0,
			ElementType arg1,
			int arg2,
			short arg3
		) where ListPartType : Socket
			where ElementType : EndPoint
		{
			if ((arg2 ^ arg3) - 99 == 0)
			{
				arg0.Connect(arg1);
			}
		}

		internal static WebHeaderCollection GetResponseHeaders<ResponseType>(
			ResponseType arg0,
			char arg1,
			int arg2)
			where ResponseType : WebResponse
		{
			WebHeaderCollection result = null;
			// arg1 is widened to int before the XOR; the headers are read only when the result is
			// 75, and otherwise null is returned.
			if ((arg2 ^ arg1) - 75 == 0)
			{
				result = arg0.Headers;
			}
			return result;
		}
	}
}
