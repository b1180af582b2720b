namespace FenreNix
{
	/// <summary>
	/// Handles the events of a secure connection; the connections pass it on to their channel.
	/// </summary>
	internal abstract class EntryCache
	{
		internal static string SubstringFrom<T0>(T0 text, int start, char key1, int key2) where T0 : class {
			return ((string) (object) text).Substring(start);
		}
	}
}
