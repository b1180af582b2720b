/*
 * Keeps a count that Increment raises by one, alongside static wrappers that clone a Hashtable and
 * set a ToolStripItem's name.
 */
using System.Collections;

namespace shared30E
{
	internal sealed class Counter
	{
		public Counter()
		{
		}

		public void Increment()
		{
			Value++;
		}

		/// <summary>
		/// Value starts at 1, so one Increment gives 2.
		/// </summary>
		public int Value = 1;

		internal static object CloneSource<T0>(T0 source, int key1, int key2) where T0 : Hashtable
		{
			return source.Clone();
		}

		internal static void SetItemName<T0, T1>(T0 item, T1 name, short key1, short key2) where T0 : System.Windows.Forms.ToolStripItem where T1 : class
		{
			item.Name = (string)(object)name;
		}
	}
}
