using System.Collections;

namespace FenreNix
{
	/// <summary>
	/// The list reader that the lists and stacks of this part call.
	/// </summary>
	internal static class Ob
	{
		internal static object K<T0>(T0 list, int index, int key1, int key2) where T0 : ArrayList {
			return list[index];
		}
	}
}
