namespace QuadeRix
{
	/// <summary>
	/// Holds the shared table that Cookie2 and ConnectionWrapper6 read their next states and separators from; null until assigned.
	/// </summary>
	internal static class ElementEnumerator
	{
		internal static char[] Separators;
	}
}
