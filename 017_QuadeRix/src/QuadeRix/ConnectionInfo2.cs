namespace QuadeRix
{
	/// <summary>
	/// Holds the shared state table that ConnectionWrapper6, ConnectionForwarder and ObjectStack read
	/// their next states from; null until assigned.
	/// </summary>
	internal static class ConnectionInfo2
	{
		internal static int[] Table;
	}
}
