using System;

namespace QuadeRix
{
	/// <summary>
	/// Splits a text at any of the given characters.
	/// </summary>
	internal static class SearchRange
	{
		internal static string[] SplitText<T0>(T0 text, char[] separators, StringSplitOptions options, int key1, int key2) where T0 : class
		{
			return (text as string).Split(separators, options);
		}
	}
}
