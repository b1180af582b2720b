using System.Collections.Specialized;

namespace QuadeRix
{
	/// <summary>
	/// The number of entries of a name/value collection.
	/// </summary>
	internal static class SolviTiaorBase
	{
		internal static int CountEntries<T0>(T0 collection, int key1, int key2) where T0 : NameObjectCollectionBase
		{
			return collection.Count;
		}
	}
}
