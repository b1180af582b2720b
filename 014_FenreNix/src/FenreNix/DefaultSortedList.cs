/*
 * Parameterless sorted list built on SortedListHelper that adds no members of its own.
 */
namespace FenreNix
{
	internal sealed class DefaultSortedList : SortedListHelper
	{
		public DefaultSortedList() {
		}
	}
}
