namespace QuadeRix
{
	internal partial class PrivateKeyCodec
	{
		internal static System.Collections.IDictionaryEnumerator OpenEntries<T0>(T0 table, int key1, int key2) where T0 : System.Collections.Hashtable
		{
			return table.GetEnumerator();
		}
	}
}
