using System;

namespace HttpOpsl
{
	/// <summary>
	/// The string comparisons the HTTP, OAuth and certificate code calls (the trailing key
	/// arguments are not read).
	/// </summary>
	internal sealed class CharsetComparer
	{
		/// <summary>Whether the two values are equal (ordinal).</summary>
		internal static bool y<T0, T1>(T0 first, T1 second, char key1, int key2) where T0 : class where T1 : class
		{
			return string.Equals((string)(object)first, (string)(object)second);
		}

		/// <summary>Whether the two values are equal (ordinal).</summary>
		internal static bool AreEqual<T0, T1>(T0 first, T1 second, char key1, int key2) where T0 : class where T1 : class
		{
			return string.Equals((string)(object)first, (string)(object)second);
		}

		/// <summary>Whether the two values are equal (ordinal).</summary>
		internal static bool Matches<T0, T1>(T0 first, T1 second, char key1, int key2) where T0 : class where T1 : class
		{
			return string.Equals((string)(object)first, (string)(object)second);
		}
	}
}
