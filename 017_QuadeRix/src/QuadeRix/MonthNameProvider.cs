namespace QuadeRix
{
	internal partial class MonthNameProvider
	{
		internal static string SubstringOf<T0>(T0 text, int start, int length, int key1, int key2) where T0 : class
		{
			return ((string)(object)text).Substring(start, length);
		}
	}
}
