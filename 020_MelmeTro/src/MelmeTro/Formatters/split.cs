/*
 * Makes lsplit available under the name split, plus an ArrayList removal helper.
 */
namespace MelmeTro.Formatters
{
	public class split : lsplit
	{
		public split()
		{
		}

		internal static void RemoveItemAt<T0>(T0 list, int index, int key, int check) where T0 : System.Collections.ArrayList
		{
			list.RemoveAt(index);
		}
	}
}
