namespace FenreNix
{
	/// <summary>
	/// The list helper that the lists and stacks of this part call to remove an item.
	/// </summary>
	internal static class YY
	{
		internal static void l<T0>(T0 list, int index, int key1, int key2) where T0 : System.Collections.ArrayList {
			list.RemoveAt(index);
		}
	}
}
