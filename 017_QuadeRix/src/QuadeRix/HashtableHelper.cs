namespace QuadeRix
{
	/// <summary>
	/// Table call of PdfObject: u removes an entry. The last two arguments are not used.
	/// </summary>
	internal sealed class HashtableHelper
	{
		internal static void u<T0, T1>(T0 table, T1 key, char check1, char check2) where T0 : System.Collections.Hashtable
		{
			table.Remove(key);
		}
	}
}
