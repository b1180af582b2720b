using System.Collections;

namespace ZipOpsc
{
	/// <summary>The list helper the archive facades call with two extra key arguments they do not use.</summary>
	internal sealed class MatchEnumerator
	{
		/// <summary>The holder of ElGamalAlgorithm's generator.</summary>
		internal sealed class Holder
		{
			internal FenreNix.BigIntegerWrapper node;
		}

		internal static object GetItem<T0>(T0 list, int index, int key1, int key2) where T0 : ArrayList
		{
			return list[index];
		}
	}
}
