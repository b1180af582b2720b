namespace QuadeRix
{
	/// <summary>
	/// Formats a number by a .NET numeric format, such as "X" for upper-case hex.
	/// </summary>
	internal static class BotsParser
	{
		internal static string FormatValue<T0>(ref int value, T0 format, char key1, int key2) where T0 : class
		{
			return value.ToString(format as string);
		}
	}
}
