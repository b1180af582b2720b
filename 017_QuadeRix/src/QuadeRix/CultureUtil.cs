using System.Globalization;

namespace QuadeRix
{
	/// <summary>
	/// The invariant culture, and numbers parsed in it.
	/// </summary>
	internal static class CultureUtil
	{
		internal static CultureInfo GetInvariantCulture(int key1, int key2)
		{
			return CultureInfo.InvariantCulture;
		}

		internal static long ParseLong<T0>(T0 text, NumberStyles styles, int key1, int key2) where T0 : class
		{
			return long.Parse(text as string, styles, CultureInfo.InvariantCulture);
		}
	}
}
