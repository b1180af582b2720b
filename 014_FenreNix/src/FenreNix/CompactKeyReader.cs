/*
 * Builds a DSA key from a length-prefixed packet buffer. It also holds small helpers that make one
 * library call only when two integer arguments XOR to a fixed value, and otherwise return a
 * default.
 */
#region

using System;
using System.IO;
using System.Text;

#endregion

namespace FenreNix
{
	internal sealed class CompactKeyReader : DsaKeyBase
	{
		/// <summary>
		/// Reads p, g, q and y as length-prefixed blocks; the order matters, since each read
		/// advances the shared buffer.
		/// </summary>
		public CompactKeyReader(PacketBuffer rsa, string p)
		{
			// Any exception from the four reads is replaced by CodecException 280, and the
			// original exception is dropped.
			try
			{
				Prime = new BigIntegerWrapper(1, rsa.ReadLengthPrefixedBytes());
				Generator = new BigIntegerWrapper(1, rsa.ReadLengthPrefixedBytes());
				Subprime = new BigIntegerWrapper(1, rsa.ReadLengthPrefixedBytes());
				PublicValue = new BigIntegerWrapper(1, rsa.ReadLengthPrefixedBytes());
			}
			catch (Exception)
			{
				throw new CodecException(280, "Error decoding key: password was incorrect.");
			}
			// InitializeDsaKey runs only after all four values are set, and the string p is passed
			// to it unchanged.
			InitializeDsaKey(p);
		}

		internal static Encoding GetEncodingByName<T0>(T0 arg0, short arg1, short arg2) where T0 : class
		{
			Encoding result = null;
			// The encoding is looked up only when arg1 XOR arg2 is 16 (for example 20 and 4);
			// otherwise null is returned.
			if ((arg1 ^ arg2) - 16 == 0)
			{
				result = Encoding.GetEncoding(arg0 as string);
			}
			return result;
		}

		internal static void CloseReader<T0>(
			T0 arg0,
			short arg1,
			short arg2
			) where T0 : TextReader
		{
			if ((arg2 ^ arg1) - 13 == 0)
			{
				arg0.Close();
			}
		}

		internal static DateTime AddYearsValue(ref DateTime arg0, int arg1, short arg2, int arg3)
		{
			DateTime result = default(DateTime);
			// When arg3 XOR arg2 is not 53, default(DateTime) is returned instead of the shifted
			// date.
			if ((arg3 ^ arg2) - 53 == 0)
			{
				result = arg0.AddYears(arg1);
			}
			return result;
		}
	}
}
