using System;

namespace QuadeRix
{
	/// <summary>
	/// Array copying for the key encoders of RsaKeyFactory and DsaKeyFactory.
	/// </summary>
	internal static class ArrayCopier2
	{
		/// <summary>Array.Copy; the last two arguments are not used.</summary>
		internal static void o<T0, T1>(T0 source, int sourceIndex, T1 destination, int destinationIndex, int length, int check1, char check2)
		{
			Array.Copy((Array)(object)source, sourceIndex, (Array)(object)destination, destinationIndex, length);
		}
	}
}
