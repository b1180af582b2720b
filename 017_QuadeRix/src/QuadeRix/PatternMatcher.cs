/*
 * Runs a regular-expression test on arguments that are passed as generic reference types.
 */
using System.Text.RegularExpressions;

namespace QuadeRix
{
	internal sealed class PatternMatcher : BitStringDecoder
	{
		public PatternMatcher()
		{
		}

		internal static bool IsMatch<T0, T1>(T0 input, T1 pattern, RegexOptions options, char key1, int key2) where T0 : class where T1 : class
		{
			// Both arguments are cast to string, so any other type throws InvalidCastException.
			return Regex.IsMatch((string)(object)input, (string)(object)pattern, options);
		}
	}
}
