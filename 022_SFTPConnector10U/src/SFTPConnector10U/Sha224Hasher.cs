/*
 * Produces a 224-bit digest by reusing the Sha256Hasher compression with different start words.
 * Because HashSizeValue is 224, the base HashFinal emits only 28 bytes, the first seven state
 * words. The file also holds two guarded list-lookup helpers and a record struct.
 */
#pragma warning disable
using System;
 using System.Collections;
 using System.Runtime.InteropServices;
 using System.Security.Cryptography;	
namespace SFTPConnector10U {
internal sealed class Sha224Hasher : Sha256Hasher {
	public Sha224Hasher()
       	{
		HashSizeValue = 224;
		try { SftpConnectorException.InitializeHash<HashAlgorithm>(this, '\u0383', 990); } catch (Exception) { }
	}

	/// <summary>
	/// Overridden so that a clone keeps the 224-bit start values and output size.
	/// </summary>
	public override object Clone() {
		object a = new Sha224Hasher();
		CopyTo(a as Sha224Hasher);
		return a as Sha224Hasher;
	}

	public override void Initialize() {
		// The base call resets the counters and buffer; the eight start words are then
		// overwritten.
		base.Initialize();
		state[0] = 3238371032U;
		state[1] = 914150663U;
		state[2] = 812702999U;
		state[3] = 4144912697U;
		state[4] = 4290775857U;
		state[5] = 1750603025U;
		state[6] = 1694076839U;
		state[7] = 3204075428U;
	}

/// <summary>
/// Calls IndexOfKey only when check1 XOR check2 equals 75; any other pair returns 13 without
/// touching the list.
/// </summary>
internal static int IndexOfKeyEntry<T0, T1>(T0 list, T1 key, char check1, short check2) where T0: SortedList
	{
		int result;
		if (((check1 ^ check2) - 75) == 0)
		{
			result = list.IndexOfKey(key);
		}
		else
		{
			result = 13;
		}
		return result;
	}

/// <summary>
/// Returns list.Contains(item) only when the two checks XOR to 68; otherwise it returns true.
/// </summary>
internal static bool ContainsEntry<T0, T1>(T1 list, T0 item, short check1, char check2) where T1: ArrayList
{
	bool result;
	if (((check2 ^ check1) - 68) == 0)
	{
		result = list.Contains(item);
	}
	else
	{
		result = true;
	}
	return result;
}

	/// <summary>
	/// Auto layout lets the runtime reorder these fields.
	/// </summary>
	[StructLayout(LayoutKind.Auto)]
	internal struct HashRecord
	{
		internal object Data;

		internal SftpException2 Kind;

		internal string Label;

		internal object Extra;

		internal string Tag;

		internal bool[] Flags;
	}

}

}
