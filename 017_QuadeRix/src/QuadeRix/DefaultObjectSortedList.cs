namespace QuadeRix
{
	/// <summary>
	/// Concrete ObjectSortedList that uses default key ordering.
	/// </summary>
	internal sealed class DefaultObjectSortedList : ObjectSortedList
	{
		public DefaultObjectSortedList()
		{
		}
	}
}
