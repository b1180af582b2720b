namespace MelmeTro.Formatters 
{
	/// <summary>
	/// Summary description for mathround.
	/// </summary>
	public class mathround:round
	{
		internal static void AddEntry<T0, T1, T2>(T2 table, T0 key, T1 value, char check, int salt) where T2 : System.Collections.Hashtable
		{
			table.Add(key, value);
		}
	}
}
