using System.Text.RegularExpressions;

namespace QuadeRix
{
	/// <summary>
	/// Whether a pattern matches a text, for the user agent and host key checks.
	/// </summary>
	internal static class LicenseData
	{
		internal static bool IsMatch<T0, T1>(T1 regex, T0 input, int key1, int key2) where T0 : class where T1 : Regex
		{
			return regex.IsMatch(input as string);
		}
	}
}
