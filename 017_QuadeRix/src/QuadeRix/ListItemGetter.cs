using System.Collections;

namespace QuadeRix
{
	/// <summary>Reads an item of a list by its index.</summary>
	internal static class ListItemGetter
	{
		internal static object x<T0>(T0 list, int index, int key1, int key2) where T0 : ArrayList
		{
			return list[index];
		}

		internal static object GetItem<T0>(T0 list, int index, int key1, int key2) where T0 : ArrayList
		{
			return list[index];
		}

		internal static object GetItemAt<T0>(T0 list, int index, int key1, int key2) where T0 : ArrayList
		{
			return list[index];
		}

		internal static object GetValueAt<T0>(T0 list, int index, int key1, int key2) where T0 : ArrayList
		{
			return list[index];
		}
	}
}
