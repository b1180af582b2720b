namespace FenreNix
{
	/// <summary>
	/// Splits a header line of a proxy reply: P gives the name before the colon, C the value after
	/// it with the space that follows the colon dropped.
	/// </summary>
	internal sealed class ArrayReverser
	{
		internal static string P(string line) {
			int index = line.IndexOf(':');
			return index < 0 ? line.Trim() : line.Substring(0, index).Trim();
		}

		internal static string C(string line) {
			int index = line.IndexOf(':');
			return index < 0 ? "" : line.Substring(index + 1).Trim();
		}
	}
}
