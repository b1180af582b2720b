namespace QuadeRix
{
	/// <summary>
	/// Holds the shared table that ConnectionForwarder reads its next states from; null until assigned.
	/// </summary>
	internal static class ByteTable
	{
		internal static byte[] XR;
	}
}
