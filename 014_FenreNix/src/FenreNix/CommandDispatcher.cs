using System.Collections;

namespace FenreNix
{
	/// <summary>
	/// The list helper that the archives and parsers call to empty their lists.
	/// </summary>
	internal static class CommandDispatcher
	{
		internal static void ClearCollection<T0>(T0 list, char key1, char key2) where T0 : ArrayList {
			list.Clear();
		}
	}
}
