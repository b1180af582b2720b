namespace FenreNix
{
	/// <summary>
	/// Reads a decimal number.
	/// </summary>
	internal static class IntParser
	{
		internal static int y<T0>(T0 text, char key1, int key2) where T0 : class {
			return int.Parse((string) (object) text);
		}
	}
}
