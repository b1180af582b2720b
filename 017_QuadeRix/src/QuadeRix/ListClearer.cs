using System.Collections;

namespace QuadeRix
{
	/// <summary>Empties a list.</summary>
	internal partial class ListClearer
	{
		internal static void ClearList<T0>(T0 list, int key1, int key2) where T0 : ArrayList
		{
			list.Clear();
		}

		internal static void j<T0>(T0 list, int key1, int key2) where T0 : ArrayList
		{
			list.Clear();
		}

		internal static void Clear<T0>(T0 list, int key1, int key2) where T0 : ArrayList
		{
			list.Clear();
		}
	}
}
